/*
 * Database tests for HelperClassStreamHelper's admin routines, each working through the base
 * class's Session. They cover three areas. First, whether the UTF-8 schema migration repeats its
 * dialogs on a second run and what it leaves in centralStorageEngine and information_schema.
 * Second, whether a course's title reaches the web database while the skip status is set. Third,
 * how GetFollowUpCourses picks a follow-up course within a course grouping. Several tests change
 * global singletons such as globaleWerte and publicProperties, and they put those values back in
 * finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using DevExpress.XtraSplashScreen;
using K3Daten;
using MySqlConnector;
using Xunit;

namespace K3DBALHelper.Tests
{
    public class AdminTests : DatabaseTest
    {
        public AdminTests(TestEnvironment environment) : base(environment) { }

        /// <summary>
        /// DocName values of centralStorageEngine rows. The migration test deletes them first so
        /// that SetUTF8Updates finds none of them, and afterwards it expects exactly these five.
        /// </summary>
        private static readonly string[] Markers = { "ProjectsChanges", "UTF8Columns", "UTF8Update1Docs", "UTF8Update1Again", "UTF8Update2" };

        /// <summary>
        /// Reads one metadata value of a column in the connected schema. Table and column are bound
        /// as parameters, but `what` is pasted into the SQL text, so it must be a column name of
        /// information_schema.COLUMNS. If no row matches, ExecuteScalar gives null and
        /// Convert.ToString turns that into an empty string.
        /// </summary>
        private string Column(string table, string column, string what)
        {
            using (var c = new MySqlConnection(TestEnvironment.MainConnection))
            {
                c.Open();
                // DATABASE() limits the lookup to the schema named in MainConnection, so
                // same-named tables in other schemas cannot match.
                var cmd = new MySqlCommand($"SELECT {what} FROM information_schema.COLUMNS WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME = @t AND COLUMN_NAME = @c", c);
                cmd.Parameters.AddWithValue("@t", table);
                cmd.Parameters.AddWithValue("@c", column);
                return Convert.ToString(cmd.ExecuteScalar());
            }
        }

        [Fact]
        public void The_utf8_migration_runs_once_and_reports_what_MariaDB_refuses()
        {
            // The rows are removed before the run. The first SetUTF8Updates call must then do the
            // whole migration, and the later order check proves it wrote every marker itself.
            foreach (var m in new XPQuery<centralStorageEngine>(Session).Where(x => Markers.Contains(x.DocName)).ToList())
                m.Delete();
            // The splash manager is closed in finally, so a failing assertion does not leave the
            // wait form open for later tests.
            var splash = new SplashScreenManager();
            int first, second;
            try
            {
                // Dialogs answers each dialog with OK. Its Answered count is read after each run,
                // and the difference shows how many dialogs the second run raised.
                using (var d = new Dialogs(DialogResult.OK))
                {
                    HelperClassStreamHelper.SetUTF8Updates(Session, splash, null);
                    first = d.Answered;
                    Assert.True(splash.IsSplashFormVisible);
                    // Second run with all markers now present. The test expects it to raise no
                    // dialog (second == 0), which is how "runs once" is checked.
                    HelperClassStreamHelper.SetUTF8Updates(Session, splash, null);
                    second = d.Answered - first;
                }
            }
            finally
            {
                splash.CloseWaitForm();
            }

            // OrderBy sorts the names alphabetically, so "UTF8Update1Again" comes before
            // "UTF8Update1Docs", unlike the order in Markers.
            Assert.Equal(new[] { "ProjectsChanges", "UTF8Columns", "UTF8Update1Again", "UTF8Update1Docs", "UTF8Update2" }, new XPQuery<centralStorageEngine>(Session).Where(x => Markers.Contains(x.DocName)).Select(x => x.DocName).OrderBy(x => x).ToArray());
            // The column type and the collation show that the migration really changed the schema,
            // not just that it wrote the markers.
            Assert.Equal("varchar(1000)", Column("tblkurstimeline", "ResourceIDs", "COLUMN_TYPE"));
            Assert.Equal("utf8mb4_unicode_ci", Column("centralgenerateddocuments", "RtfText", "COLLATION_NAME"));
            // The first run must raise exactly 17 dialogs. A change in the number of migration
            // steps that ask the user will show here.
            Assert.Equal(17, first);
            Assert.Equal(0, second);
        }

        /// <summary>
        /// Runs the same web copy twice. With the skip status set, the web row keeps the old title
        /// "Alt". Once the status is cleared, the renamed pool title "Neu" arrives.
        /// </summary>
        [Fact]
        public void Web_updates_of_a_course_wait_while_start_up_changes_are_skipped()
        {
            var raum = new tblKursortDetails(Session) { Raum = "Saal", refTotblKurstandorte = new tblKursstandorte(Session) { Standortname = "Ort" } };
            var pool = new tblKursPool(Session) { KursBezeichung = "Alt" };
            var kurs = new tblKursTimelineMainEntry(Session) { Kursname = "Alt", DisplayedKursName = "Alt", KursIDReftblKursPool = pool, KursRaumID = raum, Status = buchungsStatus.Ausgebucht };
            kurs.Save();
            // The web row is written through its own WebConnect session, the way the web side
            // stores it, and disposed at once.
            using (var web = globaleWerte.Instance().WebConnect.GetNewSession())
                new tblKursDetailsProc(web) { GuidKursID = kurs.GuidKursID.ToString(), DisplayedKursName = "Alt" }.Save();
            var props = K3.classes.publicProperties.Instance().PropertiesClass;
            var titel = props.nutzeUeberschreibmodusFuerKurstitelImWeb;
            // The title source is set to the course default, so the web title follows the pool's
            // KursBezeichung. Both this setting and NutzeWebShop are global and are restored in
            // finally.
            props.nutzeUeberschreibmodusFuerKurstitelImWeb = KursOrganizer.CProperties.kurstitelAnzeigenQuelle.ausKursStandard;
            globaleWerte.Instance().NutzeWebShop = true;
            // Opens a new session for every read. The value then comes from the web database and
            // not from a session that already holds the object.
            string WebTitle()
            {
                using (var web = globaleWerte.Instance().WebConnect.GetNewSession())
                    return web.FindObject<tblKursDetailsProc>(new BinaryOperator("GuidKursID", kurs.GuidKursID.ToString())).DisplayedKursName;
            }
            try
            {
                pool.KursBezeichung = "Neu";
                pool.Save();
                // While skip status is true, copyEintragWebListeAsync must leave the web row
                // alone. Wait() blocks until the copy finishes before the title is read.
                HelperClassStreamHelper.SetSkipStatus(true);
                K3.webHelpers.copyEintragWebListeAsync(kurs, null, false, null).Wait();
                Assert.Equal("Alt", WebTitle());
                HelperClassStreamHelper.SetSkipStatus(false);
                K3.webHelpers.copyEintragWebListeAsync(kurs, null, false, null).Wait();
                Assert.Equal("Neu", WebTitle());
            }
            finally
            {
                // Resets the skip status even if an assertion failed, so later tests are not
                // silently skipped.
                HelperClassStreamHelper.SetSkipStatus(false);
                globaleWerte.Instance().NutzeWebShop = false;
                props.nutzeUeberschreibmodusFuerKurstitelImWeb = titel;
            }
        }

        /// <summary>
        /// Creates a pool in the given grouping and a saved course whose name and number are both
        /// `nummer`. The course ends 28 days and 1 hour after it starts, e.g. 6 Jan 2031 18:00
        /// gives 3 Feb 2031 19:00. The room may be null.
        /// </summary>
        private tblKursTimelineMainEntry Kurs(string grouping, string nummer, DateTime start, tblKursortDetails raum = null)
        {
            var pool = new tblKursPool(Session) { KursBezeichung = nummer, CourseGroupingDetail = grouping };
            var k = new tblKursTimelineMainEntry(Session) { Kursname = nummer, Kursnummer = nummer, KursIDReftblKursPool = pool, KursRaumID = raum, StartTimePersistent = start, EndTimePersistent = start.AddDays(28).AddHours(1) };
            k.Save();
            return k;
        }

        [Fact]
        public void A_follow_up_is_a_later_course_of_the_group_with_the_same_number_ending()
        {
            string g = Unique("Gruppe");
            var start = new DateTime(2031, 1, 6, 18, 0, 0);
            // k1 is K31-101. K31-102 is later but ends in 102. K30-101 ends in 101 but is earlier.
            // So only K32-101 (k3), 35 days later, qualifies as its follow-up.
            var k1 = Kurs(g, "K31-101", start);
            Kurs(g, "K31-102", start.AddDays(35));
            var k3 = Kurs(g, "K32-101", start.AddDays(35));
            Kurs(g, "K30-101", start.AddDays(-35));
            // K30-555 has no later course ending in 555, so its follow-up must be Guid.Empty.
            var k5 = Kurs(g, "K30-555", start.AddDays(-35));

            // The random GUID names no course. It still gives a third result, with an empty
            // follow-up, as the three-element check below shows.
            var result = HelperClassStreamHelper.GetFollowUpCourses(new List<string> { k1.GuidKursID.ToString(), k5.GuidKursID.ToString(), Guid.NewGuid().ToString() }, Session);

            Assert.Equal(new[] { k1.GuidKursID, k5.GuidKursID }, result.Take(2).Select(r => r.GuidOriginalCourse).ToArray());
            Assert.Equal(new[] { k3.GuidKursID, Guid.Empty, Guid.Empty }, result.Select(r => r.GuidFollowUpCourse).ToArray());
            // A string that is not a GUID throws FormatException instead of being skipped.
            Assert.Throws<FormatException>(() => HelperClassStreamHelper.GetFollowUpCourses(new List<string> { "keine" }, Session));
        }

        [Fact]
        public void For_other_customers_a_follow_up_shares_location_time_and_weekdays()
        {
            string g = Unique("Gruppe");
            var ort = new tblKursstandorte(Session) { Standortname = "Ort" };
            var raum = new tblKursortDetails(Session) { Raum = "A", refTotblKurstandorte = ort };
            var other = new tblKursortDetails(Session) { Raum = "B", refTotblKurstandorte = new tblKursstandorte(Session) { Standortname = "Anders" } };
            var start = new DateTime(2031, 1, 6, 18, 0, 0);
            // 6 Jan 2031 is a Monday at 18:00. K2, 35 days later, is also a Monday at 18:00, and
            // its room C lies at the same location "Ort".
            var k1 = Kurs(g, "K1", start, raum);
            var next = Kurs(g, "K2", start.AddDays(35), new tblKursortDetails(Session) { Raum = "C", refTotblKurstandorte = ort });
            // Each distractor breaks one rule: K3 is at another location, K4 falls on a Tuesday,
            // and K5 starts an hour later.
            Kurs(g, "K3", start.AddDays(70), other);
            Kurs(g, "K4", start.AddDays(36), raum);
            Kurs(g, "K5", start.AddDays(35).AddHours(1), raum);

            // With the "cs" argument the rule differs from the number-ending rule above: location,
            // start time and weekday must match.
            var result = HelperClassStreamHelper.GetFollowUpCourses(new List<string> { k1.GuidKursID.ToString() }, Session, "cs");

            Assert.Equal(next.GuidKursID, Assert.Single(result).GuidFollowUpCourse);
        }
    }
}
