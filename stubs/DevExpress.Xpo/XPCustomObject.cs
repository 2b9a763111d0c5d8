// Stand-in for DevExpress XPO, which no registry serves here: the direct base of the model's persistent classes.
namespace DevExpress.Xpo
{
    public abstract class XPCustomObject : XPBaseObject
    {
        protected XPCustomObject(Session session) : base(session) { }
        protected XPCustomObject() : base() { }
    }
}
