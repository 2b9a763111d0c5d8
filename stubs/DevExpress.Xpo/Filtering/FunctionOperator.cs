// Stand-in for DevExpress XPO, which no registry serves here: the functions Contains(a, b) and IsNull(a).
using System.Linq;
using DevExpress.Xpo;

namespace DevExpress.Data.Filtering
{
    public class FunctionOperator : CriteriaOperator
    {
        readonly FunctionOperatorType type;
        readonly CriteriaOperator[] operands;

        public FunctionOperator(FunctionOperatorType type, params CriteriaOperator[] operands)
        {
            this.type = type;
            this.operands = operands;
        }

        internal override object Evaluate(object target)
        {
            var a = operands[0].Evaluate(target);
            // A second operand is ignored; in DevExpress, IsNull(a, b) returns a, or b when a is
            // null.
            if (type == FunctionOperatorType.IsNull)
                return a == null;
            var b = operands[1].Evaluate(target);
            return a != null && b != null && ValueComparer.StrContains(ValueComparer.Text(a), ValueComparer.Text(b));
        }

        public override string ToString() => type + "(" + string.Join(", ", operands.Select(o => o.ToString())) + ")";
    }
}
