using System.Collections.Generic;
using System.Xml.Serialization;

namespace K3Daten
{
    /// <summary>
    /// The root of the VAT table as stored in XML (rows "UmsatzsteuerDetails" under the root).
    /// </summary>
    public class DocumentElementUST
    {
        [XmlElement("UmsatzsteuerDetails")]
        public List<Posten> UmsatzsteuerDetails { get; set; } = new List<Posten>();

        public class Posten
        {
            public decimal UST { get; set; }
            public decimal NettoBetrag { get; set; }
            public decimal USTBetrag { get; set; }
            public decimal BruttoBetrag { get; set; }
        }
    }
}
