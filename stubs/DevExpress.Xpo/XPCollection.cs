// Stand-in for DevExpress XPO, which no registry serves here: the untyped collection, only declared by the files.
namespace DevExpress.Xpo
{
    public class XPCollection { }
}
