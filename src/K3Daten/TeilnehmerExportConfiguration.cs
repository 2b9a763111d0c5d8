using System.Collections.Generic;

namespace K3Daten
{
    /// <summary>
    /// Which contact kinds are exported for one kind of person.
    /// </summary>
    public class TeilnehmerExportConfiguration
    {
        public TeilnehmerArt TeilnehmerArt { get; set; }
        public List<string> KontaktArten { get; set; } = new List<string>();
    }
}
