/*
 * Tests the booking-history and course-history queries of procHelper against one participant.
 * Setup builds that participant with a current course booking, a waiting-list booking, an
 * interest-only booking, a course contract with two cash items and a separate subscription
 * contract. Each test calls Setup first and reads the results back through the queries. The
 * tariff-history query is expected to list contract rows first, then the waiting-list row, then
 * the interest row, and to mark a contract as cancelled only under the conditions the theory
 * enumerates.
 */
using System;
using System.Data;
using System.Linq;
using K3Daten;
using Xunit;
using static K3DBALHelper.Tests.ReportData;

namespace K3DBALHelper.Tests
{
    public class ParticipantHistoryTests : DatabaseTest
    {
        public ParticipantHistoryTests(TestEnvironment e) : base(e) { }

        /// <summary>
        /// Filled by Setup and shared by the assertions of the calling test, so every test must
        /// call Setup before reading these.
        /// </summary>
        private tblTeilnehmer p;
        private tblKursTimelineMainEntry kurs, wl, interesse;
        private tblTarifeTeilnehmer kursVertrag, abo;

        private void Setup()
        {
            p = Person(Session, Unique("Hist"));
            kurs = Course(Session, Unique("KH-"), DateTime.Today.AddDays(-5), DateTime.Today.AddDays(5));
            wl = Course(Session, Unique("WL-"), DateTime.Today.AddDays(10));
            interesse = Course(Session, Unique("IN-"), DateTime.Today.AddDays(20));
            Book(kurs, p);
            // The waiting-list booking carries a note so the test can check that it surfaces as
            // the history row's InternalNote.
            Book(wl, p, n => { n.WarteListe = true; n.UniqueNoteFromBooking = "bitte anrufen"; });
            Book(interesse, p, n => n.Unentschlossen = true);
            kursVertrag = Contract(Session, p, "Kurstarif", kurs);
            abo = Contract(Session, p, Unique("Abo"));
            // Two cash items on the course contract: 80 due in 30 days and 40 due today. The
            // history test expects the later-dated 80 as letzterVerkaufspreis, not the earlier 40.
            foreach (var (betrag, tage) in new[] { (80m, 30), (40m, 0) })
                new tblCashTermine(Session) { ReferenzTeilnehmerTarif = kursVertrag, CashBetrag = betrag, Ausfuehrungstermin = DateTime.Today.AddDays(tage) }.Save();
        }

        [Fact]
        public void The_booking_history_lists_contracts_then_waiting_list_and_interest()
        {
            Setup();
            var h = procHelper.dtMapTarifHistory(p.TNID, true, Session, "test");

            // Four rows: the two contracts, then the waiting-list booking, then the interest
            // booking. The bookings are read by index, so this order is part of what is tested.
            Assert.Equal(4, h.Count);
            var k = h.Single(x => x.AutoIDNMTeilnehmerTarife == kursVertrag.AutoIDNMTeilnehmerTarife);
            // In this overload the course label starts with a space. The course-only overload at
            // the end of this test expects the same label without it.
            Assert.Equal((" " + kurs.Kursnummer + " | " + kurs.DisplayedKursName, 80m, true, false), (k.Beschriftung, k.letzterVerkaufspreis, k.InvoiceGenerated, k.Storno));
            Assert.Equal(abo.RefIDToTarif.Description, h.Single(x => x.AutoIDNMTeilnehmerTarife == abo.AutoIDNMTeilnehmerTarife).Beschriftung);
            var w = h[2];
            Assert.Equal(("WL - " + wl.Kursnummer + " " + wl.DisplayedKursName, "bitte anrufen"), (w.Beschriftung, w.InternalNote));
            // A waiting-list row has no contract, so its id field holds the id of the
            // course-participant record of the course's first date.
            Assert.Equal(Dates(wl)[0].TeilnehmerDesKurses.Single().AutoIDNMKursTeilnehmer, w.AutoIDNMTeilnehmerTarife);
            // Unlike the waiting-list row, the interest row does not carry a booking id; the test
            // expects the fixed value 9999 there.
            Assert.Equal(("Interesse - " + interesse.Kursnummer + " " + interesse.DisplayedKursName, 9999), (h[3].Beschriftung, h[3].AutoIDNMTeilnehmerTarife));

            // This overload must return exactly the course contract: Single() fails if the
            // subscription or either booking shows up.
            var nurKurse = procHelper.dtMapTarifHistory(p.TNID, true, true, Session);
            Assert.Equal((kurs.Kursnummer + " | " + kurs.DisplayedKursName, 80m, "Zürich"), (nurKurse.Single().Beschriftung, nurKurse.Single().letzterVerkaufspreis, nurKurse.Single().LocationCity));
        }

        [Theory]
        [InlineData("Kursstorno", true, true)]
        [InlineData("Kursstorno", false, false)]
        [InlineData("Kursbuchung", true, false)]
        public void A_contract_counts_as_cancelled_only_when_expired_with_a_cancel_note(string vermerk, bool expired, bool storno)
        {
            Setup();
            kursVertrag.Buchungsvermerk = vermerk;
            kursVertrag.Expired = expired;
            kursVertrag.Save();
            // The contract was changed and saved through Session, so the history is read through a
            // new unit of work over the same data layer.
            using (var uow = new DevExpress.Xpo.UnitOfWork(Session.DataLayer))
                Assert.Equal(storno, procHelper.dtMapTarifHistory(p.TNID, false, uow, "test").Single(x => x.AutoIDNMTeilnehmerTarife == kursVertrag.AutoIDNMTeilnehmerTarife).Storno);
        }

        [Fact]
        public void Course_history_and_counts_of_a_participant()
        {
            Setup();
            DataTable t = procHelper.dtMapDistinctTeilnehmerHistory(p.TNID, Session);
            // One row per booked course: the regular course, the waiting-list course and the
            // interest course.
            Assert.Equal(3, t.Rows.Count);
            DataRow r = t.Rows.Cast<DataRow>().Single(x => (string)x["GuidKursID"] == kurs.GuidKursID.ToString());
            Assert.Equal(new object[] { p.Nachname, false, true, false, p.TNID, kurs.DisplayedKursName }, new[] { r["Nachname"], r["Teamleiter"], r["Teilnehmer"], r["Unentschlossen"], r["TNID"], r["DisplayedKursName"] });

            Assert.Equal(4, procHelper.countgetTermineDesTeilnehmers(p.TNID, Session));
            Assert.Equal(1, procHelper.countgetValideTarifeDesTeilnehmers(p.TNID, abo.RefIDToTarif.AutoIDMitgliedschaft, Session));
            var kind = Person(Session, Unique("Kind"));
            kind.ReferenceRepGuid = p.repGuid;
            kind.Save();
            // The child counts as a relation of p only after its ReferenceRepGuid points at p's
            // repGuid and is saved.
            Assert.Equal(1, procHelper.countgetBeziehungenDesTeilnehmers(p.repGuid, Session));
            Assert.Equal(4, procHelper.dtMapviewTeilnehmerHistorie(p.TNID, Session).Count);
            Assert.Equal(4, procHelper.dtMapviewTeilnehmerHistorie(p.TNID, Session, true).Count());
        }
    }
}
