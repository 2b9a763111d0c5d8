/*
 * Persistent registration from a web form, kept as flat strings: the course as GuidKurs text,
 * address, phone numbers, email, Krankenkasse and Zahlart, with no XPO reference to a course or
 * contact. Two separate flags, anmeldungGeladen and anmeldungVerarbeitet, record each
 * registration's progress.
 */
using DevExpress.Xpo;

namespace K3Daten
{
    /// <summary>
    /// A registration sent from the web form, waiting to be taken over.
    /// </summary>
    public class tblAnmeldeformular : XPCustomObject
    {
        public tblAnmeldeformular(Session session) : base(session) { }
        public tblAnmeldeformular() : base() { }

        public string GuidKurs { get; set; }
        public string Strasse { get; set; }
        public string Hausnummer { get; set; }
        public string Landeskennzeichen { get; set; }
        public string PLZ { get; set; }
        public string Wohnort { get; set; }
        public string Telefon { get; set; }
        public string Telefon2 { get; set; }
        public string Handy { get; set; }
        public string Email { get; set; }
        public string Krankenkasse { get; set; }
        public string Zahlart { get; set; }
        public bool anmeldungGeladen { get; set; }
        public bool anmeldungVerarbeitet { get; set; }
    }
}
