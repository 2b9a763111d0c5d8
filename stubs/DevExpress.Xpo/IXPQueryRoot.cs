// Stand-in for DevExpress XPO, which no registry serves here: the source of a query, as the rewriter replaces it.
using System.Linq;

namespace DevExpress.Xpo
{
    internal interface IXPQueryRoot : IQueryable
    {
        /// <summary>The current objects of the query's class, loaded into its session.</summary>
        IQueryable Load();
    }
}
