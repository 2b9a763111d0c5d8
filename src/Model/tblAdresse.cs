using System.Linq;
using DevExpress.Xpo;

namespace K3Daten
{
    /// <summary>
    /// A postal address of a contact.
    /// </summary>
    public class tblAdresse : XPCustomObject
    {
        public tblAdresse(Session session) : base(session) { }
        public tblAdresse() : base() { }

        [Key(true)]
        public int AutoIDAdr { get; set; }
        [Association("tblTeilnehmer-TeilnehmerAdresse")]
        public tblTeilnehmer RefToTblTeilnehmerAd { get; set; }
        public string Adressart { get; set; }
        public string ZusatzInfo { get; set; }
        public string Strasse { get; set; }
        public string Hausnummer { get; set; }
        public string Landeskennzeichen { get; set; }
        public string PLZ { get; set; }
        public string Ort { get; set; }
        public string repGuid { get; set; }

        /// <summary>
        /// The address as HTML lines: addition, street and number, postcode and town.
        /// </summary>
        public string htmlAdress => string.Join("<br />", new[] { ZusatzInfo, (Strasse + " " + Hausnummer).Trim(), (PLZ + " " + Ort).Trim() }.Where(x => !string.IsNullOrEmpty(x)));
    }
}
