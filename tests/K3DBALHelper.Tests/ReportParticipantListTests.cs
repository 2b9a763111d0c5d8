/*
 * Tests procHelper's participant lists for one course built by Setup. The course has a date a week
 * before and a week after today at 10:00, a participant with contract "Tarif A", a leader and a
 * waiting-list person. Every test calls Setup first and reads the fields it fills. Results are
 * checked by property, by column name or by column position. As the per-date counts 2 and 3 show,
 * the waiting person is booked only on the later date.
 */
using System;
using System.Data;
using System.Linq;
using K3Daten;
using Xunit;
using static K3DBALHelper.Tests.ReportData;

namespace K3DBALHelper.Tests
{
    public class ReportParticipantListTests : DatabaseTest
    {
        public ReportParticipantListTests(TestEnvironment e) : base(e) { }

        /// <summary>
        /// These fields are null until Setup runs, so each test has to call it before using them.
        /// </summary>
        private tblKursTimelineMainEntry kurs;
        private tblTeilnehmer anna, leiter, wart;
        private tblTarifeTeilnehmer vertrag;

        private void Setup()
        {
            // The later date falls exactly on today plus seven days at 10:00, which the date-range
            // checks below rely on.
            kurs = Course(Session, Unique("K44-"), DateTime.Today.AddDays(-7).AddHours(10), DateTime.Today.AddDays(7).AddHours(10));
            Book(kurs, anna = Person(Session, Unique("Anna")));
            Book(kurs, leiter = Person(Session, Unique("Leiter")), n => n.Teamleiter = true);
            Book(kurs, wart = Person(Session, Unique("Wart")), n => n.WarteListe = true, 1);
            vertrag = Contract(Session, anna, "Tarif A", kurs);
        }

        [Fact]
        public void The_participant_list_of_a_course_carries_roles_and_contract()
        {
            Setup();
            // A contract with no person on the same course must not add a row, so the count stays
            // at three.
            Contract(Session, null, "Ohne Person", kurs);
            var list = procHelper.dtMapDistinctTeilnehmer(kurs.GuidKursID, Session);

            Assert.Equal(3, list.Count);
            var a = list.Single(x => x.TNID == anna.TNID);
            Assert.True(a.Teilnehmer);
            Assert.Equal("Tarif A", a.Description);
            Assert.Equal(vertrag.AutoIDNMTeilnehmerTarife, a.AutoIDNMTeilnehmerTarife);
            // IDNMTable is expected to be the participant's booking id on the last course date.
            Assert.Equal(Dates(kurs).Last().TeilnehmerDesKurses.Single(n => n.RefIDtblTeilnehmer == anna).AutoIDNMKursTeilnehmer, a.IDNMTable);
            var l = list.Single(x => x.TNID == leiter.TNID);
            Assert.True(l.Teamleiter);
            // The leader has no contract, so the contract id comes back as 0.
            Assert.Equal(0, l.AutoIDNMTeilnehmerTarife);
            Assert.True(list.Single(x => x.TNID == wart.TNID).WarteListe);
        }

        [Fact]
        public void The_stored_procedures_list_participants_by_role_and_date()
        {
            Setup();
            string g = kurs.GuidKursID.ToString();
            var alle = Rows(procHelper.getqryDistinctTeilnehmer(Session, g));
            // Column 11 of the stored-procedure rows holds the TNID.
            Assert.Equal(new[] { anna.TNID, leiter.TNID, wart.TNID }.OrderBy(x => x), alle.Select(r => Convert.ToInt32(r[11])).OrderBy(x => x));
            var a = alle.Single(r => Convert.ToInt32(r[11]) == anna.TNID);
            // Columns in order: course GUID, salutation, surname, first name, then
            // leader/assistant/participant flags, tariff and booking note.
            Assert.Equal(new object[] { g, "Frau", anna.Nachname, "Eva", false, false, true, "Tarif A", "Kursbuchung" },
                new[] { a[0].ToString(), a[1], a[2], a[4], a[5], a[6], a[7], a[12], a[13] });

            Assert.DoesNotContain(Rows(procHelper.getqryDistinctTeilnehmerOhneTeamleiter(Session, g)), r => Convert.ToInt32(r[11]) == leiter.TNID);
            // Without the leader, the participant and the waiting person remain.
            Assert.Equal(2, Rows(procHelper.getqryDistinctTeilnehmerOhneTeamleiter(Session, g)).Length);

            // The booking mask adds a day to the end, the list without leaders takes the end as given.
            DateTime tag = DateTime.Today.AddDays(7);
            Assert.Equal(3, Rows(procHelper.getqryDistinctTeilnehmerDatumBookingMaske(Session, g, tag, tag)).Length);
            Assert.Empty(Rows(procHelper.getqryDistinctTeilnehmerOhneTeamleiterMitDatum(Session, g, tag, tag)));
            // Only when the end is pushed one day past the later date does the leader-free list
            // find its two rows.
            Assert.Equal(2, Rows(procHelper.getqryDistinctTeilnehmerOhneTeamleiterMitDatum(Session, g, tag, tag.AddDays(1))).Length);
            // The range from the first date to today covers only the first date, where the
            // participant is the only non-leader booked.
            Assert.Single(Rows(procHelper.getqryDistinctTeilnehmerOhneTeamleiterMitDatum(Session, g, DateTime.Today.AddDays(-7), DateTime.Today)));
        }

        [Fact]
        public void Course_details_and_counts_per_date()
        {
            Setup();
            // Column 0 is the course GUID, and column 3 the pool name, expected to be derived from
            // the course number.
            var row = Rows(procHelper.ExecviewKursDetails(Session)).Single(r => r[0].ToString() == kurs.GuidKursID.ToString());
            Assert.Equal(kurs.Kursnummer + "-Pool", row[3]);
            // For one participant, one leader and one waiting entry, columns 13 to 15 are expected
            // to read 1, 1 and 0.
            Assert.Equal(new[] { 1, 1, 0 }, new[] { row[13], row[14], row[15] }.Select(Convert.ToInt32));
            Assert.Equal(kurs.Kursnummer + "-Ort", row[17]);

            var perDate = Rows(procHelper.getCountAllePersonenPerKursDate(kurs.GuidKursID.ToString(), Session));
            // All persons per date, ordered by date: 2 on the first date (participant and leader)
            // and 3 on the second (plus the waiting person).
            Assert.Equal(new[] { 2L, 3L }, perDate.OrderBy(r => (DateTime)r[0]).Select(r => Convert.ToInt64(r[1])));
            // Counting plain participants only gives 1 on each date.
            Assert.Equal(new[] { 1L, 1L }, Rows(procHelper.getCountTeilnehmerPerKursDate(kurs.GuidKursID.ToString(), Session)).Select(r => Convert.ToInt64(r[1])));
            DataTable dt = procHelper.dtMapTeilnehmerJeKursDate(kurs.GuidKursID, false, 12);
            // A single row comes back for the later date, with 3 persons and the 12 passed in.
            Assert.Equal(new object[] { DateTime.Today.AddDays(7).AddHours(10), 3, 12 }, dt.Rows.Cast<DataRow>().Single().ItemArray);
        }

        [Fact]
        public void The_list_of_one_date_with_display_fields_and_booking_rows()
        {
            Setup();
            // The first date holds only the participant and the leader.
            var list = procHelper.dtMapDistinctTeilnehmerForSingleAppointment(kurs.GuidKursID, Dates(kurs)[0]);
            Assert.Equal(new[] { anna.TNID, leiter.TNID }, list.Select(x => x.TNID).OrderBy(x => x));
            // The participant cache is reloaded before conversion. The conversion numbers the rows
            // from 1 and fills the display fields.
            K3Daten.Data.centralTempDataStore.Instance().xpTeilnehmerLoad();
            procHelper.dtDistinctTeilnehmerConvert(list);
            Assert.Equal(new[] { 1, 2 }, list.Select(x => x.Nr));
            var a = list.Single(x => x.TNID == anna.TNID);
            Assert.Equal(("Tarif A", "Kursbuchung", true, "weiblich"), (a.Description, a.Vermerk, a.Teil, a.Geschlecht));

            var geladen = HelperClassStreamHelper.loadDistinctTeilnehmer(kurs.GuidKursID, true).Single(x => x.TNID == anna.TNID);
            Assert.Equal(("Kursbuchung", vertrag.AutoIDNMTeilnehmerTarife), (geladen.Buchungsvermerk, geladen.AutoIDNMTeilnehmerTarife));
            // The participant has one booking row per course date, so 2 in total.
            Assert.Equal(2, Rows(procHelper.getBookingInfos(Session, anna.TNID, kurs.GuidKursID)).Length);
            // Column 1 holds the date as text and is parsed back for the comparison.
            Assert.Equal(Dates(kurs).Select(d => d.StartTime), Rows(procHelper.getBookingInfosByDate(Session, anna.TNID, kurs.GuidKursID)).Select(r => Convert.ToDateTime(r[1].ToString())).OrderBy(d => d));
            Assert.Equal(Dates(kurs).Select(d => (object)d.StartTime), procHelper.dtMapqryKursDates(Session, kurs.GuidKursID.ToString()).Rows.Cast<DataRow>().Select(r => r["StartTime"]));
        }

        [Fact]
        public void The_list_without_leaders_takes_participants_and_makeup_persons_of_the_range()
        {
            Setup();
            var nach = Person(Session, Unique("Nach"));
            // The make-up person is booked only on the first date.
            Book(kurs, nach, n => n.Nachholer = true, 0);
            // Up to today only the first date counts: the participant and the make-up person. The
            // leader and the later-date waiting person are left out.
            DataTable dt = procHelper.dtMapDistinctTeilnehmerOhneTeamleiterMitDatum(kurs.GuidKursID, DateTime.MinValue, DateTime.Today, Session);
            Assert.Equal(new[] { anna.TNID, nach.TNID }.OrderBy(x => x), dt.Rows.Cast<DataRow>().Select(r => (int)r["TNID"]).OrderBy(x => x));
            Assert.Equal("Tarif A", dt.Rows.Cast<DataRow>().Single(r => (int)r["TNID"] == anna.TNID)["Description"]);

            new tblContactDetails(Session) { RefTotblTeilnehmerCD = anna, methodName = "eMail", itemContent = "anna@example.org" }.Save();
            // Gives the participant an address, and the row below expects it as street and number,
            // a <br /> tag, then postcode and city.
            HelperClassStreamHelper.setNewAdressData("CH", "8000", "Zürich", "Weg 1", anna);
            DataRow j = procHelper.mapStuffToDataTableForKundeJALTERIX(kurs.GuidKursID, DateTime.MinValue, DateTime.MaxValue, Session).Rows.Cast<DataRow>().Single(r => (int)r["TNID"] == anna.TNID);
            // No payment was recorded for the participant, so Zahlungseingang is expected as
            // "Nein".
            Assert.Equal(new object[] { "anna@example.org", "Weg  1<br />8000 Zürich", "Nein", "Tarif A" }, new[] { j["Email"], j["Anschrift"], j["Zahlungseingang"], j["Description"] });
        }
    }
}
