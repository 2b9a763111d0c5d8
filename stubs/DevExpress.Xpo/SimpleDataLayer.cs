// Stand-in for DevExpress XPO, which no registry serves here: a data layer on one MariaDB database.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DevExpress.Xpo.Metadata;
using MySqlConnector;

namespace DevExpress.Xpo
{
    /// <summary>
    /// A MariaDB database reached by a MySqlConnector connection string. Its sessions serialise their
    /// database access on SyncRoot. With DatabaseAndSchema the database is created when missing and every
    /// persistent class of the loaded program gets its table and missing columns.
    /// </summary>
    public class SimpleDataLayer : IDataLayer
    {
        readonly HashSet<string> prepared = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        internal readonly object SyncRoot = new object();

        /// <summary>
        /// Settable but read nowhere in this stub, so it changes nothing; in XPO, setting it turns
        /// off the data layer's checks against reentrant or cross-thread use.
        /// </summary>
        public static bool SuppressReentrancyAndThreadSafetyCheck { get; set; }

        /// <summary>
        /// XPO's SimpleDataLayer is built on an IDataStore. This stub instead takes a connection
        /// string and an AutoCreateOption. With DatabaseAndSchema it creates the database and
        /// prepares the tables of the persistent classes it finds, all before it returns.
        /// </summary>
        public SimpleDataLayer(string connectionString, AutoCreateOption autoCreateOption)
        {
            ConnectionString = connectionString;
            AutoCreateOption = autoCreateOption;
            if (autoCreateOption != AutoCreateOption.DatabaseAndSchema)
                return;
            CreateDatabase();
            using (var session = new Session(this))
                foreach (var type in PersistentTypes())
                    Prepare(XPClassInfo.Get(type), session);
        }

        public AutoCreateOption AutoCreateOption { get; }
        internal string ConnectionString { get; }

        void CreateDatabase()
        {
            try
            {
                using (var c = new MySqlConnection(ConnectionString))
                    c.Open();
            }
            catch (MySqlException e) when (e.Number == 1049)
            {
                var b = new MySqlConnectionStringBuilder(ConnectionString);
                var name = b.Database.Replace("`", "``");
                b.Database = "";
                using (var c = new MySqlConnection(b.ConnectionString))
                {
                    c.Open();
                    new MySqlCommand($"CREATE DATABASE IF NOT EXISTS `{name}` CHARACTER SET utf8mb4", c).ExecuteNonQuery();
                }
            }
        }

        /// <summary>The persistent classes of the loaded assemblies that use this stand-in and of the program assemblies they reference.</summary>
        static IEnumerable<Type> PersistentTypes()
        {
            var own = typeof(PersistentBase).Assembly;
            var seen = new Dictionary<string, Assembly>();
            var queue = new Queue<Assembly>(AppDomain.CurrentDomain.GetAssemblies());
            while (queue.Count > 0)
            {
                var a = queue.Dequeue();
                if (a.IsDynamic || seen.ContainsKey(a.FullName))
                    continue;
                seen[a.FullName] = a;
                foreach (var n in a.GetReferencedAssemblies())
                    if (!seen.ContainsKey(n.FullName) && !n.Name.StartsWith("System") && !n.Name.StartsWith("Microsoft") && !n.Name.StartsWith("Mono") && n.Name != "mscorlib")
                        try { queue.Enqueue(Assembly.Load(n)); } catch (Exception) { }
            }
            foreach (var a in seen.Values.Where(a => a != own && a.GetReferencedAssemblies().Any(n => n.Name == own.GetName().Name)))
            {
                Type[] types;
                try { types = a.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (var t in types)
                    if (t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters && typeof(PersistentBase).IsAssignableFrom(t))
                        yield return t;
            }
        }

        /// <summary>Creates the table of ci or adds its missing columns, once per data layer.</summary>
        internal void Prepare(XPClassInfo ci, Session session)
        {
            if (AutoCreateOption != AutoCreateOption.DatabaseAndSchema)
                return;
            lock (SyncRoot)
            {
                if (!prepared.Add(ci.TableName))
                    return;
                var existing = new HashSet<string>(session.Rows("SELECT COLUMN_NAME FROM information_schema.COLUMNS WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME = @p0", ci.TableName)
                    .Select(r => r[0].ToString()), StringComparer.OrdinalIgnoreCase);
                var columns = ci.Members.Select(m => (m.Name, Type: m.SqlType + (m.IsKey ? " NOT NULL" + (m.AutoGenerate && m.StorageType != typeof(Guid) ? " AUTO_INCREMENT" : "") : " NULL")))
                    .Append((Name: "GCRecord", Type: "INT NULL")).ToList();
                if (existing.Count == 0)
                    session.Execute($"CREATE TABLE IF NOT EXISTS `{ci.TableName}` ({string.Join(", ", columns.Select(c => $"`{c.Name}` {c.Type}"))}, PRIMARY KEY (`{ci.KeyProperty.Name}`))");
                else
                    foreach (var c in columns.Where(c => !existing.Contains(c.Name)))
                        session.Execute($"ALTER TABLE `{ci.TableName}` ADD COLUMN `{c.Name}` {c.Type}");
            }
        }

        public void Dispose() { }
    }
}
