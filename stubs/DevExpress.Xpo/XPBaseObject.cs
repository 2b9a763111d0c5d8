// Stand-in for DevExpress XPO, which no registry serves here: the persistent base between PersistentBase and XPCustomObject.
namespace DevExpress.Xpo
{
    public abstract class XPBaseObject : PersistentBase
    {
        protected XPBaseObject(Session session) : base(session) { }
        protected XPBaseObject() : base() { }
    }
}
