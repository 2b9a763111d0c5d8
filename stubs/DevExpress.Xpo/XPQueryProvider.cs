// Stand-in for DevExpress XPO, which no registry serves here: the query provider of XPQuery.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace DevExpress.Xpo
{
    internal class XPQueryProvider : IQueryProvider
    {
        internal XPQueryProvider(Session session) { Session = session; }

        internal Session Session { get; }

        public IQueryable<TElement> CreateQuery<TElement>(Expression expression) => new XPQuery<TElement>(this, expression);

        public IQueryable CreateQuery(Expression expression)
        {
            var element = expression.Type.GetInterfaces().Append(expression.Type)
                .First(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>)).GetGenericArguments()[0];
            return (IQueryable)Activator.CreateInstance(typeof(XPQuery<>).MakeGenericType(element),
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new object[] { this, expression }, null);
        }

        public TResult Execute<TResult>(Expression expression)
        {
            var rewritten = QueryRewriter.Rewrite(expression);
            // As XPO's SQL aggregate, Max or Min of no rows gives 0 (the default) instead of throwing.
            if (rewritten is MethodCallExpression call && call.Method.DeclaringType == typeof(Queryable) && (call.Method.Name == "Max" || call.Method.Name == "Min")
                && !((IEnumerable)Expression.Lambda(call.Arguments[0]).Compile().DynamicInvoke()).GetEnumerator().MoveNext())
                return default;
            return ((IQueryProvider)new EnumerableQuery<TResult>(rewritten)).Execute<TResult>(rewritten);
        }

        public object Execute(Expression expression)
        {
            var rewritten = QueryRewriter.Rewrite(expression);
            return ((IQueryProvider)new EnumerableQuery<object>(rewritten)).Execute(rewritten);
        }
    }
}
