// Stand-in for DevExpress XPO, which no registry serves here: the base of criteria, with parsing and evaluation.
using System.Linq;

namespace DevExpress.Data.Filtering
{
    /// <summary>A criterion that evaluates on an object as the SQL of XPO did on its row; ToString() gives text that Parse reads back.</summary>
    public abstract class CriteriaOperator
    {
        /// <summary>Parses criteria text; ? takes the parameters in order (none when the array is null); empty text gives null.</summary>
        public static CriteriaOperator Parse(string criteria, params object[] parameters) =>
            string.IsNullOrWhiteSpace(criteria) ? null : new CriteriaParser(criteria, parameters).Parse();

        /// <summary>All operands that are not null; null when none is left.</summary>
        public static CriteriaOperator And(params CriteriaOperator[] operands) => Group(GroupOperatorType.And, operands);
        public static CriteriaOperator Or(params CriteriaOperator[] operands) => Group(GroupOperatorType.Or, operands);

        static CriteriaOperator Group(GroupOperatorType type, CriteriaOperator[] operands)
        {
            var list = (operands ?? new CriteriaOperator[0]).Where(o => !(o is null)).ToArray();
            return list.Length == 0 ? null : list.Length == 1 ? list[0] : new GroupOperator(type, list);
        }

        /// <summary>The value of the operator for target: bool for conditions, the operand value otherwise.</summary>
        internal abstract object Evaluate(object target);

        internal bool Fit(object target) => Evaluate(target) is bool b && b;

        /// <summary>Whether target fits criteria; null criteria fits everything.</summary>
        internal static bool Fits(CriteriaOperator criteria, object target) => criteria is null || criteria.Fit(target);

        /// <summary>The operand as text, in parentheses when it is a condition of its own.</summary>
        internal static string Operand(CriteriaOperator op) =>
            op is OperandValue || op is OperandProperty || op is FunctionOperator || op is GroupOperator ? op.ToString() : "(" + op + ")";
    }
}
