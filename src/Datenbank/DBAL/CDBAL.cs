using System.IO;
using System.Text;
using DevExpress.Xpo;

namespace Datenbank.DBAL
{
    /// <summary>
    /// A database of the program: an XPO data layer on a MariaDB connection string that creates
    /// and extends the schema from the persistent classes. When the main database is opened, the
    /// model's SQL file (embedded resource K3Schema.sql: statements separated by lines holding
    /// only $$) is applied to it; the web database gets no SQL file.
    /// </summary>
    public class CDBAL
    {
        private readonly object sperre = new object();
        private IDataLayer dataLayer;

        public CDBAL(string connectionString, bool istWebDatenbank = false)
        {
            ConnectionString = connectionString;
            IstWebDatenbank = istWebDatenbank;
        }

        public string ConnectionString { get; }

        /// <summary>
        /// True for the web database, false for the main database.
        /// </summary>
        public bool IstWebDatenbank { get; }

        /// <summary>
        /// The data layer, opened on first use.
        /// </summary>
        public IDataLayer dbSessionDL()
        {
            lock (sperre)
            {
                if (dataLayer == null)
                {
                    IDataLayer layer = XpoDefault.GetDataLayer(ConnectionString, AutoCreateOption.DatabaseAndSchema);
                    if (!IstWebDatenbank)
                        sqlDateiAnwenden(layer);
                    dataLayer = layer;
                }
                return dataLayer;
            }
        }

        public Session GetNewSession()
        {
            return new Session(dbSessionDL());
        }

        public UnitOfWork GetNewUnitOfWork()
        {
            return new UnitOfWork(dbSessionDL());
        }

        private static void sqlDateiAnwenden(IDataLayer layer)
        {
            using (Stream stream = typeof(CDBAL).Assembly.GetManifestResourceStream("K3Schema.sql"))
            {
                if (stream == null) return;
                using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
                using (Session session = new Session(layer))
                {
                    StringBuilder anweisung = new StringBuilder();
                    string zeile;
                    while ((zeile = reader.ReadLine()) != null)
                    {
                        if (zeile.Trim() == "$$")
                        {
                            ausfuehren(session, anweisung);
                            continue;
                        }
                        anweisung.AppendLine(zeile);
                    }
                    ausfuehren(session, anweisung);
                }
            }
        }

        private static void ausfuehren(Session session, StringBuilder anweisung)
        {
            string sql = anweisung.ToString();
            anweisung.Clear();
            if (!string.IsNullOrWhiteSpace(sql))
                session.ExecuteQuery(sql);
        }
    }
}
