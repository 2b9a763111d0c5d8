/*
 * Database-backed xUnit tests that build courses, rooms, people and projects and check what the
 * calendar code makes of them: scheduler appointments and room resources, iCalendar export, the
 * internal course that holds internal appointments, and the project staff calendar. The code under
 * test reads shared static state (the centralTempDataStore caches,
 * SchedulerInitialzer.schedulerData, publicProperties, DataHelper's selected project and filter).
 * So each test first saves its rows, then reloads the caches, then rebuilds the scheduler data,
 * and only then asserts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraScheduler;
using K3.classes;
using K3Daten;
using K3Daten.Data;
using Xunit;

namespace K3DBALHelper.Tests
{
    /// <summary>
    /// xUnit makes a new instance for each test and calls Dispose after it, so the statics a test
    /// changes are reset before the next test.
    /// </summary>
    public class CalendarTests : DatabaseTest, IDisposable
    {
        public CalendarTests(TestEnvironment environment) : base(environment) { }

        /// <summary>
        /// Undoes the shared settings the tests change: properties are loaded again over any edited
        /// GuidInternalCourses, the selected project is cleared and the appointment filter goes
        /// back to AllDates.
        /// </summary>
        public void Dispose()
        {
            publicProperties.Instance().load();
            DataHelper.SelectedProject = null;
            DataHelper.FilterAppointments = DataHelper.AppoinmentsFilter.AllDates;
        }

        /// <summary>
        /// Creates a course starting inDays from today at 18:00, then reloads the cached course
        /// dates and rebuilds the scheduler data. An inDays of -1 gives yesterday at 18:00.
        /// </summary>
        private tblKursTimelineMainEntry LoadedCourse(string name, int inDays = 5)
        {
            var kurs = WebTests.Course(Session, name, DateTime.Today.AddDays(inDays).AddHours(18));
            centralTempDataStore.Instance().xpKursTermineLoad();
            SchedulerInitialzer.InitSchedulerData();
            return kurs;
        }

        /// <summary>
        /// Matches scheduler appointments to the course through their AutoIDKursDates custom field.
        /// Convert.ToInt32 turns a missing (null) field into 0, so such appointments match only a
        /// date whose id is 0.
        /// </summary>
        private static List<Appointment> AppointmentsOf(tblKursTimelineMainEntry kurs)
        {
            var ids = kurs.KursTimeLine.Select(d => d.AutoIDKursDates).ToList();
            return SchedulerInitialzer.schedulerData.Appointments.Items.Where(a => ids.Contains(Convert.ToInt32(a.CustomFields["AutoIDKursDates"]))).ToList();
        }

        [Fact]
        public void Course_calendar_shows_the_course_dates_under_active_rooms()
        {
            var kurs = WebTests.Course(Session, Unique("Kal"), DateTime.Today.AddDays(5).AddHours(18));
            var closed = WebTests.Course(Session, Unique("Zu"), DateTime.Today.AddDays(5).AddHours(18));
            // The second course's location is made inactive and saved before the reload, so its
            // room should drop out of the resources.
            closed.KursRaumID.tblKursstandorte.Aktiv = false;
            closed.KursRaumID.tblKursstandorte.Save();
            centralTempDataStore.Instance().xpKursTermineLoad();

            SchedulerInitialzer.InitSchedulerData();

            var appointments = AppointmentsOf(kurs);
            // The tests expect two dates for each course built by WebTests.Course.
            Assert.Equal(2, appointments.Count);
            Assert.All(appointments, a => Assert.Equal(kurs.GuidKursID, a.CustomFields["GuidkursID"]));
            Assert.All(appointments, a => Assert.Equal(kurs.Kursnummer, a.CustomFields["Kursnummer"]));
            // The resource list is read back as tblKursortDetails rows: the active room must be
            // there and the room of the inactive location must not.
            var rooms = ((IEnumerable<tblKursortDetails>)SchedulerInitialzer.schedulerData.Resources.DataSource).Select(r => r.IDtblStandortDetails).ToList();
            Assert.Contains(kurs.KursRaumID.IDtblStandortDetails, rooms);
            Assert.DoesNotContain(closed.KursRaumID.IDtblStandortDetails, rooms);
        }

        [Fact]
        public void Rooms_follow_the_sort_order_of_the_settings_file()
        {
            var zeta = WebTests.Course(Session, Unique("Z"), DateTime.Today.AddDays(1)).KursRaumID;
            var alpha = WebTests.Course(Session, Unique("A"), DateTime.Today.AddDays(1)).KursRaumID;
            // Location names starting with Alpha and Zeta make sorting by location put alpha's
            // room first.
            zeta.refTotblKurstandorte.Standortname = "Zeta " + zeta.Raum;
            alpha.refTotblKurstandorte.Standortname = "Alpha " + alpha.Raum;
            zeta.refTotblKurstandorte.Save(); alpha.refTotblKurstandorte.Save();
            // Writes a CProperties.xml next to the test binaries with location sorting and the
            // DisplayName caption. InitSchedulerData is expected to pick these settings up.
            var props = new KursOrganizer.CProperties { RaumSortierungInDerKursplanung = KursOrganizer.CProperties.sortierungRaeume.ROOM_SORT_STANDORT, KursplanungAnzeigeDerLocation = KursOrganizer.CProperties.KursOrtanzeige.DisplayName };
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CProperties.xml");
            using (var stream = File.Create(file))
                new System.Xml.Serialization.XmlSerializer(typeof(KursOrganizer.CProperties)).Serialize(stream, props);
            try
            {
                SchedulerInitialzer.InitSchedulerData();
            }
            finally
            {
                // Deleted in finally, so the file cannot affect other tests even when the rebuild
                // throws.
                File.Delete(file);
            }

            var rooms = ((IEnumerable<tblKursortDetails>)SchedulerInitialzer.schedulerData.Resources.DataSource).ToList();
            Assert.True(rooms.IndexOf(alpha) < rooms.IndexOf(zeta));
            Assert.Equal("DisplayName", SchedulerInitialzer.schedulerData.Resources.Mappings.Caption);
        }

        [Fact]
        public void Course_dates_export_as_icalendar_text()
        {
            var kurs = LoadedCourse(Unique("Ical"));
            var first = kurs.KursTimeLine.OrderBy(d => d.StartTime).First();

            string ics = SchedulerInitialzer.VKalenderExporter(kurs);

            Assert.StartsWith("BEGIN:VCALENDAR\r\n", ics);
            Assert.Contains("PRODID:-//Die Seminarverwaltung//k:3//DE", ics);
            // Splitting on a marker yields one more part than it has occurrences: two VEVENT
            // blocks give three parts, hence minus one.
            Assert.Equal(2, ics.Split(new[] { "BEGIN:VEVENT" }, StringSplitOptions.None).Length - 1);
            // The start is written in local time with no zone suffix, so a date at 18:00 appears
            // as ...T180000.
            Assert.Contains("DTSTART:" + first.StartTime.ToString("yyyyMMdd'T'HHmmss"), ics);
            Assert.Contains("SUMMARY:" + kurs.Kursnummer + " - " + kurs.DisplayedKursName + "\r\n", ics);
        }

        [Fact]
        public void A_participants_calendar_holds_the_booked_dates_ahead_and_a_course_calendar_all_of_them()
        {
            // Starting yesterday puts only some of the course's dates still ahead; the participant
            // is then booked on every date.
            var kurs = LoadedCourse(Unique("Teil"), -1);
            var tn = WebTests.Person(Session, Unique("Ical"));
            foreach (var date in kurs.KursTimeLine)
                new tblNMKurseTeilnehmer(Session) { RefIDtblTeilnehmer = tn, RefIDtblKursTimeline = date, Teilnehmer = true }.Save();
            var ahead = kurs.KursTimeLine.Max(d => d.StartTime);

            string all = SchedulerInitialzer.VKalenderExporter(tn);
            string course = SchedulerInitialzer.VKalenderExporter(tn, kurs);

            // The person-only export holds just the one date still ahead, the latest start. The
            // export for the person with the course holds both dates.
            Assert.Equal(1, all.Split(new[] { "BEGIN:VEVENT" }, StringSplitOptions.None).Length - 1);
            Assert.Contains("DTSTART:" + ahead.ToString("yyyyMMdd'T'HHmmss"), all);
            Assert.Equal(2, course.Split(new[] { "BEGIN:VEVENT" }, StringSplitOptions.None).Length - 1);
            var storage = SchedulerInitialzer.schedulerData;
            // With schedulerData cleared, the person-only export throws, which shows it reads the
            // shared scheduler data. The finally restores it for later tests.
            SchedulerInitialzer.schedulerData = null;
            try
            {
                Assert.ThrowsAny<NullReferenceException>(() => SchedulerInitialzer.VKalenderExporter(tn));
            }
            finally
            {
                SchedulerInitialzer.schedulerData = storage;
            }
        }

        [Fact]
        public void Internal_appointments_live_on_one_internal_course_created_on_first_use()
        {
            // A fresh guid means no internal course exists yet.
            publicProperties.Instance().PropertiesClass.GuidInternalCourses = Guid.NewGuid().ToString();

            // The first call creates the "Initial Eintrag" date under an "internal Appointments"
            // parent. The second call must return that same date, not a duplicate.
            var dates = DataHelper.refreshAppointments(null).ToList();
            var again = DataHelper.refreshAppointments(null).ToList();

            Assert.Equal("Initial Eintrag", Assert.Single(dates).DisplayedKursName);
            Assert.Equal(dates[0].AutoIDKursDates, Assert.Single(again).AutoIDKursDates);
            var main = DataHelper.GetParentInternalAppointment(Session);
            Assert.Equal("internal Appointments", main.DisplayedKursName);
            Assert.Equal(publicProperties.Instance().PropertiesClass.GuidInternalCourses, main.GuidKursID.ToString());
        }

        [Fact]
        public void Without_an_internal_course_guid_the_calendar_asks_for_one()
        {
            // With no guid configured, CalenderAppointments is expected to return null after one
            // dialog, answered with OK, and no internal parent course may be created.
            publicProperties.Instance().PropertiesClass.GuidInternalCourses = string.Empty;

            using (var window = new Form())
            using (var dialogs = new Dialogs(DialogResult.OK))
            {
                Assert.Null(DataHelper.CalenderAppointments(window));
                Assert.Equal(1, dialogs.Answered);
            }
            Assert.Null(DataHelper.GetParentInternalAppointment(Session));
        }

        [Fact]
        public void Staff_calendar_shows_the_selected_projects_dates_and_people()
        {
            publicProperties.Instance().PropertiesClass.GuidInternalCourses = Guid.NewGuid().ToString();
            var main = DataHelper.GetParentInternalAppointment(Session);
            var project = new Projects(Session);
            var otherProject = new Projects(Session);
            project.Save(); otherProject.Save();
            new ProjectsAppointment(Session) { GuidKursID = main, BaseProject = project, DisplayedKursName = "Planung", StartTime = DateTime.Today.AddHours(9), EndTime = DateTime.Today.AddHours(10) }.Save();
            new ProjectsAppointment(Session) { GuidKursID = main, BaseProject = otherProject, DisplayedKursName = "Anderes", StartTime = DateTime.Today.AddHours(11), EndTime = DateTime.Today.AddHours(12) }.Save();
            // A random group index of at least 100000 links the head, who alone references the
            // project, and the member.
            int group = new Random().Next(100000, int.MaxValue);
            var head = new tblTeilnehmer(Session) { Nachname = Unique("Leitung"), GroupIndex = group, ProjectReference = project };
            var member = new tblTeilnehmer(Session) { Nachname = Unique("Mitglied"), GroupIndex = group };
            head.Save(); member.Save();
            DataHelper.SelectedProject = project;
            centralTempDataStore.Instance().xpTeilnehmerLoad();

            // The project scheduler holds both projects' appointments. The ProjectsDates filter
            // narrows the list to the selected project's single "Planung" date, and the member is
            // listed among the resources through the shared group index.
            SchedulerInitialzer.InitProjectsSchedulerData();
            DataHelper.FilterAppointments = DataHelper.AppoinmentsFilter.ProjectsDates;
            var projectDates = DataHelper.CalenderAppointmentsProjects(null, Session).ToList();
            DataHelper.ReloadCalenderResources(Session);

            Assert.Equal(2, SchedulerInitialzer.projectsSchedulerData.Appointments.Items.Count);
            Assert.Equal("Planung", Assert.Single(projectDates).DisplayedKursName);
            Assert.Contains(DataHelper.CalendarResources, p => p.TNID == member.TNID);
        }
    }
}
