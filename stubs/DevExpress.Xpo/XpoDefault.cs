// Stand-in for DevExpress XPO, which no registry serves here: the default data layer and session.
namespace DevExpress.Xpo
{
    public static class XpoDefault
    {
        public static IDataLayer DataLayer { get; set; }

        /// <summary>The session of objects made with a parameterless constructor; the program sets it.</summary>
        public static Session Session { get; set; }

        /// <summary>Opens a data layer on a MySqlConnector connection string; DatabaseAndSchema creates the database, tables and missing columns.</summary>
        public static IDataLayer GetDataLayer(string connectionString, AutoCreateOption autoCreateOption) =>
            new SimpleDataLayer(connectionString, autoCreateOption);
    }
}
