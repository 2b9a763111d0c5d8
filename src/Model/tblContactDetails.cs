using DevExpress.Xpo;

namespace K3Daten
{
    /// <summary>
    /// A contact channel of a contact: methodName is the kind ("eMail", "Mobil", ...),
    /// itemContent the value.
    /// </summary>
    public class tblContactDetails : XPCustomObject
    {
        public tblContactDetails(Session session) : base(session) { }
        public tblContactDetails() : base() { }

        [Key(true)]
        public int AutoIDCD { get; set; }
        [Association("tblTeilnehmer-TeilnehmerKontaktDetails")]
        public tblTeilnehmer RefTotblTeilnehmerCD { get; set; }
        public string methodName { get; set; }
        public string itemContent { get; set; }
        /// <summary>
        /// The position among the contact's details (tblTeilnehmer.SetContactDetailsOrderFromConfig).
        /// </summary>
        public int Reihenfolge { get; set; }
        public string repGuid { get; set; }
    }
}
