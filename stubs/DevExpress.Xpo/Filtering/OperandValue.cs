// Stand-in for DevExpress XPO, which no registry serves here: a constant operand of criteria.
using System;
using System.Globalization;
using DevExpress.Xpo;

namespace DevExpress.Data.Filtering
{
    public class OperandValue : CriteriaOperator
    {
        public OperandValue(object value) { Value = value; }
        public object Value { get; set; }
        public static implicit operator OperandValue(string value) => new OperandValue(value);

        internal override object Evaluate(object target) => Value;

        public override string ToString()
        {
            var v = Value is PersistentBase p ? p.KeyValue : Value;
            switch (v)
            {
                case null: return "null";
                case string s: return "'" + s.Replace("'", "''") + "'";
                case bool b: return b ? "True" : "False";
                case DateTime d: return "#" + d.ToString(d.Ticks % TimeSpan.TicksPerSecond == 0 ? "yyyy-MM-dd HH:mm:ss" : "yyyy-MM-dd HH:mm:ss.fffffff", CultureInfo.InvariantCulture) + "#";
                case Guid g: return "{" + g.ToString("D") + "}";
                case Enum e: return Convert.ToInt64(e).ToString(CultureInfo.InvariantCulture);
                case long l: return l.ToString(CultureInfo.InvariantCulture) + "L";
                case decimal m: return m.ToString(CultureInfo.InvariantCulture) + "m";
                case double x: return x.ToString("R", CultureInfo.InvariantCulture);
                case float f: return f.ToString("R", CultureInfo.InvariantCulture) + "f";
                default: return Convert.ToString(v, CultureInfo.InvariantCulture);
            }
        }
    }
}
