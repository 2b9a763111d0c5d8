// Stand-in for DevExpress XPO, which no registry serves here: Not and Is Null.
namespace DevExpress.Data.Filtering
{
    public class UnaryOperator : CriteriaOperator
    {
        readonly UnaryOperatorType type;
        readonly CriteriaOperator operand;

        public UnaryOperator(UnaryOperatorType type, CriteriaOperator operand)
        {
            this.type = type;
            this.operand = operand;
        }

        internal override object Evaluate(object target) =>
            type == UnaryOperatorType.Not ? !operand.Fit(target) : operand.Evaluate(target) == null;

        public override string ToString() => type == UnaryOperatorType.Not ? "Not " + Operand(operand) : Operand(operand) + " Is Null";
    }
}
