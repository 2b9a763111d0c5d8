// Stand-in for DevExpress XPO, which no registry serves here: a session that writes its changes at CommitChanges().
namespace DevExpress.Xpo
{
    public class UnitOfWork : Session
    {
        public UnitOfWork() : base() { }
        public UnitOfWork(IDataLayer layer) : base(layer) { }

        internal override bool Deferred => true;

        /// <summary>Inserts the new objects of this unit of work and updates every changed or deleted one, saved or not.</summary>
        public void CommitChanges()
        {
            lock (SyncRoot)
                foreach (var o in Objects())
                {
                    Write(o);
                    if (!o.IsDeleted)
                        o.AddToAssociations();
                }
        }
    }
}
