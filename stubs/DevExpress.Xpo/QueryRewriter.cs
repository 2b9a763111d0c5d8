// Stand-in for DevExpress XPO, which no registry serves here: rewrites a LINQ query so that in-memory evaluation behaves as XPO's SQL.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace DevExpress.Xpo
{
    /// <summary>
    /// Replaces each XPQuery source by the objects loaded into its session and rewrites the lambdas:
    /// a member or method on a null row value gives the default instead of throwing; comparisons go
    /// through ValueComparer (a null on the path counts as NULL, persistent objects by key, strings
    /// without case), also list.Contains(x) of strings and objects; string Contains, StartsWith,
    /// EndsWith, CompareTo and OrderBy on strings ignore case; OrderBy on a persistent object orders by its key.
    /// </summary>
    internal class QueryRewriter : ExpressionVisitor
    {
        static readonly MethodInfo CompareMethod = Helper("Compare", 5);

        internal static Expression Rewrite(Expression e) => new QueryRewriter().Visit(e);

        static MethodInfo Helper(string name, int count) =>
            typeof(ValueComparer).GetMethods(BindingFlags.Static | BindingFlags.NonPublic).First(m => m.Name == name && m.GetParameters().Length == count);

        protected override Expression VisitConstant(ConstantExpression node) =>
            node.Value is IXPQueryRoot q && q.Expression == node
                ? Expression.Constant(q.Load(), typeof(IQueryable<>).MakeGenericType(q.ElementType))
                : node;

        protected override Expression VisitMember(MemberExpression node)
        {
            var instance = Visit(node.Expression);
            return Guard(node.Expression, instance, x => Expression.MakeMemberAccess(x, node.Member));
        }

        protected override Expression VisitMethodCall(MethodCallExpression node)
        {
            var m = node.Method;
            var args = node.Arguments;
            if (m.DeclaringType == typeof(string) && (Depends(node.Object) || args.Any(Depends)))
            {
                var name = m.IsStatic ? (m.Name == "Compare" && args.Count == 2 ? "StrCompareTo" : null)
                    : args.Count == 1 && args[0].Type == typeof(string) && new[] { "Contains", "StartsWith", "EndsWith", "CompareTo" }.Contains(m.Name) ? "Str" + m.Name : null;
                if (m.Name == "Equals" && args.Count == (m.IsStatic ? 2 : 1))
                    return Comparison(ExpressionType.Equal, m.IsStatic ? args[0] : node.Object, args.Last());
                if (name != null)
                    return Expression.Call(Helper(name, 2), m.IsStatic ? Visit(args[0]) : Visit(node.Object), Visit(args.Last()));
            }
            var item = args.LastOrDefault()?.Type;
            if (m.Name == "Contains" && m.DeclaringType != typeof(Queryable) && m.DeclaringType != typeof(string) && Depends(args.Last())
                && (item == typeof(string) || item == typeof(object) || typeof(PersistentBase).IsAssignableFrom(item))
                && (m.IsStatic ? args.Count == 2 : args.Count == 1 && typeof(IEnumerable).IsAssignableFrom(m.DeclaringType)))
                return Expression.Call(Helper("In", 2), Expression.Convert(Visit(m.IsStatic ? args[0] : node.Object), typeof(IEnumerable)), Box(args.Last()));
            if (!m.IsStatic && m.Name == "Equals" && args.Count == 1 && (Depends(node.Object) || Depends(args[0])))
                return Comparison(ExpressionType.Equal, node.Object, args[0]);
            var key = m.IsGenericMethod && m.GetGenericArguments().Length == 2 ? m.GetGenericArguments()[1] : null;
            if (m.DeclaringType == typeof(Queryable) && (m.Name.StartsWith("OrderBy") || m.Name.StartsWith("ThenBy")) && args.Count == 2 && (key == typeof(string) || typeof(PersistentBase).IsAssignableFrom(key)))
            {
                var withComparer = typeof(Queryable).GetMethods().First(x => x.Name == m.Name && x.GetParameters().Length == 3).MakeGenericMethod(m.GetGenericArguments());
                object comparer = key == typeof(string) ? StringComparer.InvariantCultureIgnoreCase : (object)ValueComparer.Instance;
                return Expression.Call(withComparer, Visit(args[0]), Visit(args[1]), Expression.Constant(comparer, typeof(IComparer<>).MakeGenericType(key)));
            }
            var instance = Visit(node.Object);
            var visitedArgs = Visit(args);
            return Guard(node.Object, instance, x => Expression.Call(x, m, visitedArgs));
        }

        protected override Expression VisitBinary(BinaryExpression node)
        {
            bool comparison = node.NodeType == ExpressionType.Equal || node.NodeType == ExpressionType.NotEqual || node.NodeType == ExpressionType.LessThan
                || node.NodeType == ExpressionType.LessThanOrEqual || node.NodeType == ExpressionType.GreaterThan || node.NodeType == ExpressionType.GreaterThanOrEqual;
            if (comparison && node.Type == typeof(bool) && (Depends(node.Left) || Depends(node.Right)))
                return Comparison(node.NodeType, node.Left, node.Right);
            return base.VisitBinary(node);
        }

        Expression Comparison(ExpressionType op, Expression left, Expression right) =>
            Expression.Call(CompareMethod, Expression.Constant(op), Box(left), Box(right), Expression.Constant(Depends(left)), Expression.Constant(Depends(right)));

        /// <summary>instance.member, or its default when instance is a null value read from the row.</summary>
        static Expression Guard(Expression original, Expression instance, Func<Expression, Expression> access)
        {
            if (instance == null || instance.Type.IsValueType && Nullable.GetUnderlyingType(instance.Type) == null || !Depends(original))
                return access(instance);
            var v = Expression.Variable(instance.Type);
            var body = access(v);
            return Expression.Block(body.Type, new[] { v }, Expression.Assign(v, instance),
                Expression.Condition(Expression.Equal(v, Expression.Constant(null, instance.Type)), Expression.Default(body.Type), body));
        }

        /// <summary>e as object; null when e or a row value on its path of members, methods and conversions is null.</summary>
        Expression Box(Expression e)
        {
            Expression inner = null;
            Func<Expression, Expression> step = null;
            if (e is MemberExpression m && Depends(m.Expression) && !(m.Member.Name == "HasValue" && Nullable.GetUnderlyingType(m.Expression.Type) != null))
            {
                inner = m.Expression;
                step = x => Expression.MakeMemberAccess(x, m.Member);
            }
            else if (e is MethodCallExpression c && c.Object != null && Depends(c.Object))
            {
                inner = c.Object;
                var args = Visit(c.Arguments);
                step = x => Expression.Call(x, c.Method, args);
            }
            else if (e is UnaryExpression u && (u.NodeType == ExpressionType.Convert || u.NodeType == ExpressionType.ConvertChecked) && u.Method == null && Depends(u.Operand))
            {
                inner = u.Operand;
                step = x => Expression.Convert(x, u.Type);
            }
            if (inner == null)
                return Expression.Convert(Visit(e), typeof(object));
            var v = Expression.Variable(typeof(object));
            return Expression.Block(typeof(object), new[] { v }, Expression.Assign(v, Box(inner)),
                Expression.Condition(Expression.Equal(v, Expression.Constant(null)), Expression.Constant(null),
                    Expression.Convert(step(Expression.Convert(v, inner.Type)), typeof(object))));
        }

        /// <summary>Whether e reads a lambda parameter (a row), not only captured values.</summary>
        static bool Depends(Expression e)
        {
            if (e == null)
                return false;
            var finder = new ParameterFinder();
            finder.Visit(e);
            return finder.Found;
        }

        class ParameterFinder : ExpressionVisitor
        {
            internal bool Found;

            protected override Expression VisitParameter(ParameterExpression node)
            {
                Found = true;
                return node;
            }
        }
    }
}
