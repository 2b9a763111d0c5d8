using System;
using Datenbank.DBAL;
using Datenbank.Login;
using DevExpress.Xpo;
using K3Daten;
using Xunit;

namespace K3DBALHelper.Tests
{
    /// <summary>
    /// The calling program's part for the tests: the main and web test databases (created empty by
    /// test.sh), the logged-in user and the settings, set up once for all tests.
    /// </summary>
    public sealed class TestEnvironment
    {
        /// <summary>The databases' name suffix: K3TEST_DB, "test" by default (k3main_test, k3web_test).</summary>
        public static readonly string Suffix = Environment.GetEnvironmentVariable("K3TEST_DB") ?? "test";
        public static readonly string MainConnection = "Server=127.0.0.1;Port=3306;Database=k3main_" + Suffix + ";User ID=k3test;Password=k3test;AllowUserVariables=True";
        public static readonly string WebConnection = "Server=127.0.0.1;Port=3306;Database=k3web_" + Suffix + ";User ID=k3test;Password=k3test;AllowUserVariables=True";
        public const string UserName = "tester";

        public TestEnvironment()
        {
            globaleWerte.Instance().dbConnect = new CDBAL(MainConnection);
            globaleWerte.Instance().WebConnect = new CDBAL(WebConnection, true);
            XpoDefault.DataLayer = globaleWerte.Instance().dbConnect.dbSessionDL();
            XpoDefault.Session = globaleWerte.Instance().dbConnect.GetNewSession();
            globaleWerte.Instance().WebConnect.dbSessionDL();
            frm_login.Instance().User = UserName;
            frm_login.Instance().DataBaseName = "k3main_" + Suffix;
            K3.classes.publicProperties.Instance().load();
        }
    }

    [CollectionDefinition("database")]
    public class DatabaseCollection : ICollectionFixture<TestEnvironment>
    {
    }

    /// <summary>
    /// Base of the tests that use the databases: each test starts on a fresh default session, so
    /// that no identity map carries objects from one test into the next.
    /// </summary>
    [Collection("database")]
    public abstract class DatabaseTest
    {
        protected DatabaseTest(TestEnvironment environment)
        {
            Session = globaleWerte.Instance().dbConnect.GetNewSession();
            XpoDefault.Session = Session;
        }

        protected Session Session { get; }

        /// <summary>A text that no other test uses, for names that a test looks its rows up by.</summary>
        protected static string Unique(string prefix)
        {
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 8);
        }
    }
}
