using DevExpress.Xpo;

namespace K3Daten
{
    /// <summary>
    /// A login, linked to its contact.
    /// </summary>
    public class tbl_login : XPCustomObject
    {
        public tbl_login(Session session) : base(session) { }
        public tbl_login() : base() { }

        public tblTeilnehmer LinkToAdresses { get; set; }
        public string repGuid { get; set; }
    }
}
