/*
 * Stores one web contact-form submission through DevExpress XPO: the sender's address and contact
 * data, the message, the chosen contact channels and newsletter wish, and flags that record
 * whether and by whom it was loaded and whether it was transferred.
 */
using DevExpress.Xpo;

namespace K3Daten
{
    /// <summary>
    /// A message sent from the web contact form.
    /// </summary>
    public class tblKontaktformular : XPCustomObject
    {
        public tblKontaktformular(Session session) : base(session) { }
        public tblKontaktformular() : base() { }

        /// <summary>
        /// Key(true) makes the database generate AutoID when the record is first saved.
        /// </summary>
        [Key(true)]
        public int AutoID { get; set; }
        public string GuidKurs { get; set; }
        public string Anrede { get; set; }
        public string Vorname { get; set; }
        public string Nachname { get; set; }
        public string Strasse { get; set; }
        public string Hausnummer { get; set; }
        public string Landeskennzeichen { get; set; }
        public string PLZ { get; set; }
        public string Wohnort { get; set; }
        public string Telefon { get; set; }
        public string Email { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string Mitteilung { get; set; }
        public bool BitteAnrufen { get; set; }
        public bool BittePost { get; set; }
        public bool Newsletter { get; set; }
        public bool anmeldungGeladen { get; set; }
        public string anmeldungGeladenVon { get; set; }
        public bool DatensatzUebertragen { get; set; }
    }
}
