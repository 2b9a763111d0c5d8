using System.Collections.Generic;
using System.Xml.Serialization;

namespace K3Daten
{
    /// <summary>
    /// The extra-cost table as stored in XML (rows "ExtraKostenTabelle" under the root).
    /// </summary>
    public class DocumentElementExtraKosten
    {
        [XmlElement("ExtraKostenTabelle")]
        public List<Posten> ExtraKostenTabelle { get; set; } = new List<Posten>();

        public class Posten
        {
            public string Beschreibung { get; set; }
            public bool Selected { get; set; }
        }
    }
}
