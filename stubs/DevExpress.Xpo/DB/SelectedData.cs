// Stand-in for DevExpress XPO, which no registry serves here: the result of raw SQL and stored procedures.
namespace DevExpress.Xpo.DB
{
    public enum SortingDirection { Ascending, Descending }

    /// <summary>One result per result set of the statement; SQL NULL is null, one value per column in column order.</summary>
    public class SelectedData
    {
        public SelectStatementResult[] ResultSet { get; set; }
    }

    public class SelectStatementResult
    {
        public SelectStatementResultRow[] Rows { get; set; }
    }

    public class SelectStatementResultRow
    {
        public object[] Values { get; set; }
    }
}
