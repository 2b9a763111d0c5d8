// Stand-in for DevExpress XPO, which no registry serves here: LINQ over the persistent objects of a session.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using DevExpress.Xpo.Metadata;

namespace DevExpress.Xpo
{
    /// <summary>
    /// Each run loads the non-deleted rows of T into the session and runs the query in memory over
    /// them, rewritten so that it behaves as the SQL of XPO (see QueryRewriter).
    /// </summary>
    public class XPQuery<T> : IOrderedQueryable<T>, IXPQueryRoot
    {
        readonly XPQueryProvider provider;

        public XPQuery(Session session)
        {
            provider = new XPQueryProvider(session);
            Expression = Expression.Constant(this);
        }

        internal XPQuery(XPQueryProvider provider, Expression expression)
        {
            this.provider = provider;
            Expression = expression;
        }

        public System.Type ElementType => typeof(T);
        public Expression Expression { get; }
        public IQueryProvider Provider => provider;

        public IEnumerator<T> GetEnumerator()
        {
            var rewritten = QueryRewriter.Rewrite(Expression);
            return ((IEnumerable<T>)new EnumerableQuery<T>(rewritten)).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        IQueryable IXPQueryRoot.Load() => provider.Session.LoadAll(XPClassInfo.Get(typeof(T))).Cast<T>().ToList().AsQueryable();
    }
}
