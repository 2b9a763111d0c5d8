// Stand-in for DevExpress XPO, which no registry serves here: And / Or of several conditions.
using System.Linq;

namespace DevExpress.Data.Filtering
{
    public class GroupOperator : CriteriaOperator
    {
        readonly GroupOperatorType type;
        readonly CriteriaOperator[] operands;

        public GroupOperator(GroupOperatorType type, params CriteriaOperator[] operands)
        {
            this.type = type;
            this.operands = operands.Where(o => !(o is null)).ToArray();
        }

        internal override object Evaluate(object target) =>
            type == GroupOperatorType.And ? operands.All(o => o.Fit(target)) : operands.Any(o => o.Fit(target));

        public override string ToString() => "(" + string.Join(type == GroupOperatorType.And ? " And " : " Or ", operands.Select(o => o.ToString())) + ")";
    }
}
