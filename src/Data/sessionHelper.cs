using DevExpress.Xpo;

namespace K3Daten.Data
{
    /// <summary>
    /// The unit of work in use on the main database.
    /// </summary>
    public static class sessionHelper
    {
        private static UnitOfWork actUnitOfWork;

        /// <summary>
        /// The current unit of work, opened on the main database on first use.
        /// </summary>
        public static UnitOfWork getActUnitOfWork()
        {
            if (actUnitOfWork == null)
            {
                actUnitOfWork = globaleWerte.Instance().dbConnect.GetNewUnitOfWork();
            }
            return actUnitOfWork;
        }
    }
}
