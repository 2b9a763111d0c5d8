// Stand-in for DevExpress XPO, which no registry serves here: the error of a statement that the database refused.
using System;

namespace DevExpress.Xpo.DB.Exceptions
{
    /// <summary>A statement failed in the database; InnerException is the provider's error, e.g. "Duplicate entry ...".</summary>
    public class SqlExecutionErrorException : Exception
    {
        public SqlExecutionErrorException(string sql, Exception innerException) : base("Executing Sql '" + sql + "' failed: " + innerException.Message, innerException) { }
    }
}
