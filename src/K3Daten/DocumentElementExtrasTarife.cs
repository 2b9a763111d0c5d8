using System.Collections.Generic;
using System.Xml.Serialization;

namespace K3Daten
{
    /// <summary>
    /// The price-detail table of a tariff as stored in XML (rows "PreisDetails" under the root).
    /// </summary>
    public class DocumentElementExtrasTarife
    {
        [XmlElement("PreisDetails")]
        public List<Posten> PreisDetails { get; set; } = new List<Posten>();

        public class Posten
        {
            public string Beschreibung { get; set; }
            public bool Selected { get; set; }
        }
    }
}
