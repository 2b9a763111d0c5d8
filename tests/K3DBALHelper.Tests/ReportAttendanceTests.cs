/*
 * Checks the attendance reports against a small course that Setup builds: three dates in the past,
 * and two people. The first is booked on all three dates but present only on the first two. The
 * second is present on all three, but the note on that person's contract marks the booking as
 * cancelled. Each test calls Setup itself, so it gets its own course and people, and RowOf picks
 * one person's row out of a returned table. The tests read the mapped attendance table, the stored
 * procedure rows with the billing flag, and the central store's attendance list after a reload.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using K3Daten;
using K3Daten.Data;
using Xunit;
using static K3DBALHelper.Tests.ReportData;

namespace K3DBALHelper.Tests
{
    public class ReportAttendanceTests : DatabaseTest
    {
        public ReportAttendanceTests(TestEnvironment e) : base(e) { }

        private tblKursTimelineMainEntry kurs;
        private tblTeilnehmer da, storno;
        private tblTarifeTeilnehmer vertrag;

        /// <summary>
        /// Unique names keep this run's rows apart from rows left by other runs. The three dates
        /// lie three, two and one day back, so the whole course lies before today.
        /// </summary>
        private void Setup()
        {
            kurs = Course(Session, Unique("K43-"), DateTime.Today.AddDays(-3), DateTime.Today.AddDays(-2), DateTime.Today.AddDays(-1));
            Book(kurs, da = Person(Session, Unique("Da")), n => n.Teilnehmer = n.Anwesend = true, 0, 1);
            Book(kurs, da, null, 2);
            Book(kurs, storno = Person(Session, Unique("Storno")), n => n.Teilnehmer = n.Anwesend = true);
            vertrag = Contract(Session, da, "Kurs", kurs);
            Contract(Session, storno, "Kurs", kurs, "Kursbuchung annuliert");
        }

        /// <summary>
        /// SingleOrDefault gives null when the person has no row and throws when there is more than
        /// one, so every caller relies on at most one row per person.
        /// </summary>
        private static DataRow RowOf(DataTable t, tblTeilnehmer p)
        {
            return t.Rows.Cast<DataRow>().SingleOrDefault(r => (int)r["RefIDtblTeilnehmer"] == p.TNID);
        }

        [Fact]
        public void Attended_dates_not_yet_billed_per_participant_and_contract()
        {
            Setup();
            DataTable t = procHelper.dtMapCountAnwesenheitAbwesenheit();

            DataRow r = RowOf(t, da);
            // Expected values: 2 attended out of 3 booked dates, the course id as text, the pool's
            // 2 certificate days, the contract id, and course number and name joined by " - ".
            Assert.Equal(new object[] { 2, 3, kurs.GuidKursID.ToString(), 2, vertrag.AutoIDNMTeilnehmerTarife, kurs.Kursnummer + " - " + kurs.Kursname },
                new[] { r["SummevonAnwesend"], r["AnzahlvonAnwesend"], r["GuidIDKurs"], r["BenoetigteZertifikatsTage"], r["AutoIDNMTeilnehmerTarife"], r["Produktbezeichnung"] });
            // The person whose booking note marks it as cancelled has no row at all, even though
            // present on every date.
            Assert.Null(RowOf(t, storno));
        }

        [Fact]
        public void The_stored_procedure_counts_attended_and_booked_dates_with_billing_flags()
        {
            Setup();
            // Marking the first date as billed through the tariff splits this person's counts by
            // that flag.
            var nm = Dates(kurs)[0].TeilnehmerDesKurses.Single(n => n.RefIDtblTeilnehmer == da);
            nm.mitTarifVerrechnet = true;
            nm.Save();

            // Ordered by column 8, the unbilled rest comes first: dates 1 and 2, one of them
            // attended, give "1 2 0 0". The billed first date gives "1 1 1 0".
            var rows = Rows(procHelper.getqryCountRENumb(Session)).Where(v => Convert.ToInt32(v[0]) == da.TNID).OrderBy(v => Convert.ToInt32(v[8])).ToArray();
            Assert.Equal(new[] { "1 2 0 0", "1 1 1 0" }, rows.Select(v => string.Join(" ", v[1], v[2], v[8], v[9])));

            DataTable t = procHelper.dtMapCountAnwesenheitAbwesenheit(Session);
            Assert.Equal(new[] { true, false }, t.Rows.Cast<DataRow>().Where(r => (int)r[0] == da.TNID).Select(r => (bool)r["mitTarifVerrechnet"]).OrderBy(b => !b));
            // This overload still lists the person of the cancelled booking, with 3 in its second
            // column, matching the three booked and attended dates.
            Assert.Equal(3, RowOf(t, storno)[1]);
        }

        [Fact]
        public void The_attendance_list_of_the_store_takes_the_limit_of_the_location()
        {
            Setup();
            var pool = kurs.KursIDReftblKursPool;
            // The per-location limit is stored on the pool as the XML of the limits object. Its 5
            // for the location of the course's room is what the list must show, not the pool-wide
            // 12.
            var limits = new abweichendeTeilnehmerAnzahlJeLocation();
            limits.ClientConfiguration.Add(new TeilnehmerAnzahlJeLocation { locID = kurs.KursRaumID.IDtblStandortDetails, anzahlTeilnehmer = 5 });
            var w = new StringWriter();
            new XmlSerializer(limits.GetType()).Serialize(w, limits);
            pool.AbweichendeMaxTeilnehmer = w.ToString();
            pool.TeilnehmerLimit = 12;
            pool.Save();

            // Both loads run after the saves, so the store's lists hold this test's new rows.
            centralTempDataStore.Instance().xpTeilnehmerLoad();
            centralTempDataStore.Instance().loadAnwesenheiten();

            var mine = centralTempDataStore.Instance().AnwesenheitsList.Where(a => a.TNID == da.TNID).OrderBy(a => a.StartTime).ToList();
            // Ordered by start time, the person attended the first two dates and not the third.
            Assert.Equal(new[] { true, true, false }, mine.Select(a => a.Anwesend));
            Assert.All(mine, a => Assert.Equal((kurs.Kursname, kurs.Kursnummer, 5), (a.Kursname, a.Kursnummer, a.MaxTeilnehmer)));
            Assert.Equal(da.DisplayName, mine[0].DisplayName);
        }
    }
}
