// Stand-in for DevExpress XPO, which no registry serves here: the kinds of criteria operators.
namespace DevExpress.Data.Filtering
{
    public enum BinaryOperatorType { Equal, NotEqual, Greater, Less, LessOrEqual, GreaterOrEqual, Like }
    public enum GroupOperatorType { And, Or }
    public enum UnaryOperatorType { Not, IsNull }
    public enum FunctionOperatorType { Contains, IsNull }
}
