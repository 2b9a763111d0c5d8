// Stand-in for DevExpress XPO, which no registry serves here: how saving and deleting an object updates the loaded association collections.
using DevExpress.Xpo.Metadata;

namespace DevExpress.Xpo
{
    internal interface IAssociationCollection
    {
        XPMemberInfo Member { get; }
        void Take(PersistentBase item);
        void Drop(PersistentBase item);
    }
}
