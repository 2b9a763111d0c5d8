using System.Collections.Generic;

namespace K3Daten
{
    /// <summary>
    /// The per-location participant limits of all active course templates.
    /// </summary>
    public class tnListAbweichendeLocaitons
    {
        public List<abwweichendeTNJeLocation> poTNJeLocaitonList { get; set; } = new List<abwweichendeTNJeLocation>();
    }
}
