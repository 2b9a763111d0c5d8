using System.Xml.Serialization;

namespace K3Daten
{
    /// <summary>
    /// A participant's course date (AutoIDNMTeilnehmerKurse) billed to a course leader, with the
    /// fee, commission and VAT.
    /// </summary>
    public class sonderTermineAbrechnung
    {
        public int AutoIDNMTeilnehmerKurse { get; set; }
        public decimal Abrechnungsbetrag { get; set; }
        public decimal AbrechnungsbetragProvision { get; set; }
        public decimal umsatzsteuer { get; set; }
        public int cashTerminGebietsleiterAbrechnung { get; set; }

        /// <summary>
        /// The booking of the course date, set when the list is read from its record.
        /// </summary>
        [XmlIgnore]
        public tblNMKurseTeilnehmer Data { get; set; }
    }
}
