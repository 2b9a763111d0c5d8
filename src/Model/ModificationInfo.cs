using DevExpress.Xpo;

namespace K3Daten
{
    /// <summary>
    /// One change of an audit entry.
    /// </summary>
    public class ModificationInfo : XPCustomObject
    {
        public ModificationInfo(Session session) : base(session) { }
        public ModificationInfo() : base() { }

        [Association("Audit-Modifications")]
        public Audit Audit { get; set; }
    }
}
