using DevExpress.Xpo;

namespace K3Daten
{
    /// <summary>
    /// A value list shared with the web side.
    /// </summary>
    public class tblPublicEnums : XPCustomObject
    {
        public tblPublicEnums(Session session) : base(session) { }
        public tblPublicEnums() : base() { }

        [Key(true)]
        public int ID { get; set; }
    }
}
