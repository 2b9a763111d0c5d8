using DevExpress.Xpo;

namespace K3Daten
{
    /// <summary>
    /// An audit entry with its changes.
    /// </summary>
    public class Audit : XPCustomObject
    {
        public Audit(Session session) : base(session) { }
        public Audit() : base() { }

        [Association("Audit-Modifications")]
        public XPCollection<ModificationInfo> Modifications => GetCollection<ModificationInfo>(nameof(Modifications));
    }
}
