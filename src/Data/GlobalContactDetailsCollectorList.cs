/*
 * Holds one static list of GlobalContactDetailsCollector objects, shared by every caller in the
 * process.
 */
using System.Collections.Generic;

namespace K3Daten.Data
{
    public class GlobalContactDetailsCollectorList
    {
        public static List<GlobalContactDetailsCollector> internalList = new List<GlobalContactDetailsCollector>();
    }
}
