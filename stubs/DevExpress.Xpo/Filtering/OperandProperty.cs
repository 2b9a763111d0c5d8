// Stand-in for DevExpress XPO, which no registry serves here: a property path operand of criteria.
using System;
using System.Reflection;
using DevExpress.Xpo;

namespace DevExpress.Data.Filtering
{
    /// <summary>A property or a dotted path through references; a null on the way gives null. GCRecord reads the soft-delete mark.</summary>
    public class OperandProperty : CriteriaOperator
    {
        public OperandProperty(string propertyName) { PropertyName = propertyName; }
        public string PropertyName { get; set; }
        public CriteriaOperator IsNull() => new UnaryOperator(UnaryOperatorType.IsNull, this);
        public CriteriaOperator IsNotNull() => new UnaryOperator(UnaryOperatorType.Not, IsNull());

        internal override object Evaluate(object target)
        {
            foreach (var part in PropertyName.Split('.'))
            {
                if (target == null)
                    return null;
                var p = target.GetType().GetProperty(part) ?? target.GetType().GetProperty(part, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (p != null && p.GetIndexParameters().Length == 0)
                    target = p.GetValue(target);
                else if (target is PersistentBase o && part == "GCRecord")
                    target = o.gcRecord;
                else if (target is PersistentBase k && part == k.ClassInfo.KeyProperty.Name)
                    target = k.KeyValue;
                else
                    throw new ArgumentException($"{target.GetType().Name} has no property {part}");
            }
            return target;
        }

        public override string ToString() => "[" + PropertyName + "]";
    }
}
