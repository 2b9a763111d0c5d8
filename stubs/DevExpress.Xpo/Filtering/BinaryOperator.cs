// Stand-in for DevExpress XPO, which no registry serves here: a comparison of two operands.
using System.Linq.Expressions;
using DevExpress.Xpo;

namespace DevExpress.Data.Filtering
{
    public class BinaryOperator : CriteriaOperator
    {
        readonly CriteriaOperator left, right;
        readonly BinaryOperatorType type;

        public BinaryOperator(string propertyName, object value) : this(propertyName, value, BinaryOperatorType.Equal) { }
        public BinaryOperator(string propertyName, object value, BinaryOperatorType type) : this(new OperandProperty(propertyName), new OperandValue(value), type) { }

        public BinaryOperator(CriteriaOperator left, CriteriaOperator right, BinaryOperatorType type)
        {
            this.left = left;
            this.right = right;
            this.type = type;
        }

        internal override object Evaluate(object target)
        {
            object a = left.Evaluate(target), b = right.Evaluate(target);
            switch (type)
            {
                case BinaryOperatorType.Like: return ValueComparer.Like(a, b);
                case BinaryOperatorType.Equal: return Compare(ExpressionType.Equal, a, b);
                case BinaryOperatorType.NotEqual: return Compare(ExpressionType.NotEqual, a, b);
                case BinaryOperatorType.Greater: return Compare(ExpressionType.GreaterThan, a, b);
                case BinaryOperatorType.Less: return Compare(ExpressionType.LessThan, a, b);
                case BinaryOperatorType.LessOrEqual: return Compare(ExpressionType.LessThanOrEqual, a, b);
                // Any operator type not listed above is compared as greater-or-equal, unlike
                // DevExpress, which evaluates arithmetic and bitwise operator types to computed
                // values.
                default: return Compare(ExpressionType.GreaterThanOrEqual, a, b);
            }
        }

        bool Compare(ExpressionType op, object a, object b) =>
            ValueComparer.Compare(op, a, b, !(left is OperandValue), !(right is OperandValue));

        public override string ToString()
        {
            var symbol = new[] { "=", "<>", ">", "<", "<=", ">=", "Like" }[(int)type];
            return Operand(left) + " " + symbol + " " + Operand(right);
        }
    }
}
