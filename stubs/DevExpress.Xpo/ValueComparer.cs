// Stand-in for DevExpress XPO, which no registry serves here: how values compare in criteria and queries (as SQL on MariaDB did).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq.Expressions;
using System.Text.RegularExpressions;

namespace DevExpress.Xpo
{
    /// <summary>
    /// Persistent objects compare by class and key (across sessions), strings and Guids without case,
    /// numbers and enums by value. A comparison with a null column value is false, except that
    /// "= null" is "is null" and "!= null" is "is not null".
    /// </summary>
    internal class ValueComparer : IComparer<object>
    {
        internal static readonly ValueComparer Instance = new ValueComparer();

        public int Compare(object a, object b) => a == null ? (b == null ? 0 : -1) : b == null ? 1 : Order(a, b);

        /// <summary>a op b; aColumn/bColumn tell whether a side is read from the row (not a given value).</summary>
        internal static bool Compare(ExpressionType op, object a, object b, bool aColumn, bool bColumn)
        {
            if (a == null || b == null)
            {
                if (op == ExpressionType.Equal)
                    return a == null && b == null;
                return op == ExpressionType.NotEqual && (a == null) != (b == null) && !(a == null ? aColumn : bColumn);
            }
            switch (op)
            {
                case ExpressionType.Equal: return Eq(a, b);
                case ExpressionType.NotEqual: return !Eq(a, b);
                case ExpressionType.LessThan: return Order(a, b) < 0;
                case ExpressionType.LessThanOrEqual: return Order(a, b) <= 0;
                case ExpressionType.GreaterThan: return Order(a, b) > 0;
                default: return Order(a, b) >= 0;
            }
        }

        internal static bool Eq(object a, object b)
        {
            if (ReferenceEquals(a, b))
                return true;
            if (a == null || b == null)
                return false;
            if (a is PersistentBase pa && b is PersistentBase pb)
                return pa.Persisted && pb.Persisted && pa.ClassInfo.TableName == pb.ClassInfo.TableName && Eq(pa.KeyValue, pb.KeyValue);
            a = Plain(a);
            b = Plain(b);
            if (IsNumber(a) && IsNumber(b))
                return Order(a, b) == 0;
            if (a is string || b is string || a is Guid || b is Guid)
                return string.Equals(Text(a), Text(b), StringComparison.OrdinalIgnoreCase);
            return a.Equals(b);
        }

        static int Order(object a, object b)
        {
            a = Plain(a);
            b = Plain(b);
            if (IsNumber(a) && IsNumber(b))
                return a is double || a is float || b is double || b is float
                    ? Convert.ToDouble(a).CompareTo(Convert.ToDouble(b))
                    : Convert.ToDecimal(a).CompareTo(Convert.ToDecimal(b));
            if (a is string || b is string)
                return string.Compare(Text(a), Text(b), StringComparison.InvariantCultureIgnoreCase);
            return ((IComparable)a).CompareTo(b);
        }

        static object Plain(object v) => v is PersistentBase p ? p.KeyValue : v;

        static bool IsNumber(object v) => v is Enum || v is bool || v is IConvertible c && c.GetTypeCode() >= TypeCode.SByte && c.GetTypeCode() <= TypeCode.Decimal;

        internal static string Text(object v) => v is Guid g ? g.ToString("D") : Convert.ToString(Plain(v), CultureInfo.InvariantCulture);

        internal static bool In(IEnumerable values, object item)
        {
            if (item == null || values == null)
                return false;
            foreach (var v in values)
                if (Eq(v, item))
                    return true;
            return false;
        }

        internal static bool Like(object value, object pattern) =>
            value != null && pattern != null && Regex.IsMatch(Text(value),
                "^" + Regex.Escape(Text(pattern)).Replace("%", ".*").Replace("_", ".") + "$", RegexOptions.IgnoreCase | RegexOptions.Singleline);

        internal static bool StrContains(string a, string b) => a != null && b != null && a.IndexOf(b, StringComparison.OrdinalIgnoreCase) >= 0;
        internal static bool StrStartsWith(string a, string b) => a != null && b != null && a.StartsWith(b, StringComparison.OrdinalIgnoreCase);
        internal static bool StrEndsWith(string a, string b) => a != null && b != null && a.EndsWith(b, StringComparison.OrdinalIgnoreCase);
        internal static int StrCompareTo(string a, string b) => string.Compare(a, b, StringComparison.InvariantCultureIgnoreCase);
    }
}
