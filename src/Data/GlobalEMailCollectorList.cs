/*
 * Holds one static list of GlobalEMailCollector objects shared across the whole process.
 */
using System.Collections.Generic;

namespace K3Daten.Data
{
    public class GlobalEMailCollectorList
    {
        public static List<GlobalEMailCollector> allEMailsList = new List<GlobalEMailCollector>();
    }
}
