using DevExpress.Xpo;

namespace K3Daten
{
    /// <summary>
    /// A stored form that is not tied to a contact.
    /// </summary>
    public class tblCommonStorages : XPCustomObject
    {
        public tblCommonStorages(Session session) : base(session) { }
        public tblCommonStorages() : base() { }

        [Key(true)]
        public int id { get; set; }
    }
}
