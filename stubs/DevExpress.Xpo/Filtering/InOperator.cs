// Stand-in for DevExpress XPO, which no registry serves here: an operand in a list of values.
using System.Collections;
using System.Linq;
using DevExpress.Xpo;

namespace DevExpress.Data.Filtering
{
    /// <summary>True when the operand equals one of the values; false for an empty (or null) list and a null operand.</summary>
    public class InOperator : CriteriaOperator
    {
        readonly CriteriaOperator left;
        readonly CriteriaOperator[] operands;

        public InOperator(string propertyName, IEnumerable values)
            : this(new OperandProperty(propertyName), (values ?? new object[0]).Cast<object>().Select(v => (CriteriaOperator)new OperandValue(v)).ToArray()) { }

        internal InOperator(CriteriaOperator left, CriteriaOperator[] operands)
        {
            this.left = left;
            this.operands = operands;
        }

        internal override object Evaluate(object target) => ValueComparer.In(operands.Select(o => o.Evaluate(target)), left.Evaluate(target));

        public override string ToString() => Operand(left) + " In (" + string.Join(", ", operands.Select(o => o.ToString())) + ")";
    }
}
