/*
 * Integration tests that create uniquely named courses, people, bookings, contracts and
 * instalments with the ReportData helpers, then call procHelper's report queries and compare the
 * rows by column name or by position. The queries read the whole database, so each test picks out
 * only its own rows by TNID, surname or id before asserting. The open-payments scenario runs in a
 * separate database that is dropped before and after it. The bank code tables are filled with
 * parameterised SQL inserts on a raw MySQL connection and then read back through the mapping
 * methods.
 */
using System;
using System.Data;
using System.Linq;
using K3Daten;
using MySqlConnector;
using Xunit;
using static K3DBALHelper.Tests.ReportData;

namespace K3DBALHelper.Tests
{
    /// <summary>
    /// Session and the connection settings come from the DatabaseTest base, which is built from the
    /// injected TestEnvironment.
    /// </summary>
    public class ReportEvaluationTests : DatabaseTest
    {
        public ReportEvaluationTests(TestEnvironment e) : base(e) { }

        /// <summary>
        /// Compares with object.Equals, so the boxed types must match: an int value never equals a
        /// long cell. Returns an empty array when nothing matches, and callers rely on that with
        /// Single or Assert.Empty.
        /// </summary>
        private static DataRow[] RowsOf(DataTable t, string column, object value)
        {
            return t.Rows.Cast<DataRow>().Where(r => Equals(r[column], value)).ToArray();
        }

        [Fact]
        public void The_waiting_list_holds_open_waiting_and_undecided_bookings()
        {
            var kurs = Course(Session, Unique("K46-"), DateTime.Today.AddDays(3), DateTime.Today.AddDays(4));
            tblTeilnehmer wart = Person(Session, Unique("Wart")), offen = Person(Session, Unique("Offen")), erledigt = Person(Session, Unique("Erl"));
            // Three bookings: an open waiting-list entry, an undecided one and a waiting-list
            // entry already marked processed.
            Book(kurs, wart, n => n.WarteListe = true);
            Book(kurs, offen, n => n.Unentschlossen = true, 0);
            Book(kurs, erledigt, n => n.WarteListe = n.WarteListeProcessed = true);
            // Only the waiting person gets a contract, and its description is checked later in the
            // list that includes cancellations.
            Contract(Session, wart, "Warteliste", kurs);

            DataTable t = procHelper.dtMapQryWarteListe(Session);
            DataRow w = RowsOf(t, "TNID", wart.TNID).Single();
            // The course GUID is compared as a string, so the query is expected to return it as
            // text. The two flags are expected as false and true.
            Assert.Equal(new object[] { kurs.Kursnummer, kurs.DisplayedKursName, kurs.KursIDReftblKursPool.IDKursPool, false, true, kurs.GuidKursID.ToString() },
                new[] { w["Kursnummer"], w["DisplayedKursName"], w["KursIDReftblKursPool"], w["Unentschlossen"], w["WarteListe"], w["GuidKursID"] });
            Assert.True((bool)RowsOf(t, "TNID", offen.TNID).Single()["Unentschlossen"]);
            // A processed waiting-list entry must not appear in the waiting list.
            Assert.Empty(RowsOf(t, "TNID", erledigt.TNID));

            // Over the full date range, this list is expected to hold the waiting and the
            // processed bookings but not the undecided one.
            DataTable k = procHelper.dtMapDistinctTeilnehmerOhneTeamleiterMitDatumMitStornos(kurs.GuidKursID, DateTime.MinValue, DateTime.MaxValue, Session);
            Assert.Equal(new[] { wart.TNID, erledigt.TNID }.OrderBy(x => x), k.Rows.Cast<DataRow>().Select(r => (int)r["TNID"]).OrderBy(x => x));
            Assert.Equal("Warteliste", RowsOf(k, "TNID", wart.TNID).Single()["Description"]);
        }

        [Fact]
        public void Members_with_valid_access_leave_out_expired_used_and_terminated_contracts()
        {
            // All five contracts below point to this one tariff, so every query can be limited to
            // it by its id.
            var m = new tblMitgliedschaft(Session) { Description = Unique("Abo"), aktiv = true, StrikteEinmalNutzung = true };
            m.Save();
            // Creates a contract for a new person, rebinds it to the test tariff and applies the
            // variation before saving it. The save after set is what stores the variation.
            tblTarifeTeilnehmer Vertrag(string name, Action<tblTarifeTeilnehmer> set)
            {
                var t = Contract(Session, Person(Session, Unique(name)), "x");
                t.RefIDToTarif = m;
                set(t);
                t.Save();
                return t;
            }
            // The valid contract has 4 dates left and ends in 30 days. Each of the other contracts
            // breaks exactly one condition: expired flag, end date yesterday, quit reason, or
            // marked as used for billing.
            var gueltig = Vertrag("Gueltig", t => { t.CountDatesLeft = 4; t.ToDate = DateTime.Now.AddDays(30); });
            var abgelaufen = Vertrag("Abgel", t => t.Expired = true);
            var vorbei = Vertrag("Vorbei", t => t.ToDate = DateTime.Today.AddDays(-1));
            var gekuendigt = Vertrag("Gekuend", t => t.ContractQuitReason = "Umzug");
            var genutzt = Vertrag("Genutzt", t => t.ZurVerrechnungGenutzt = true);

            // Both helpers sort the ids, so the comparisons do not depend on the order of the
            // query rows.
            int[] Ids(DataTable t) => t.Rows.Cast<DataRow>().Select(r => (int)r["AutoIDNMTeilnehmerTarife"]).OrderBy(x => x).ToArray();
            int[] Of(params tblTarifeTeilnehmer[] c) => c.Select(x => x.AutoIDNMTeilnehmerTarife).OrderBy(x => x).ToArray();

            // With the flag false, the query is expected to return the valid and the terminated
            // contract. The expired, past-end and used contracts are left out.
            DataTable valid = procHelper.dtMapShowMembersWithValidAccess(m.AutoIDMitgliedschaft, false, Session);
            Assert.Equal(Of(gueltig, gekuendigt), Ids(valid));
            DataRow r = RowsOf(valid, "AutoIDNMTeilnehmerTarife", gueltig.AutoIDNMTeilnehmerTarife).Single();
            // verbleibend is expected as 30 for a ToDate of now plus 30 days. CountDatesLeft comes
            // back as the 4 that was set.
            Assert.Equal(new object[] { m.Description, 4, 30, gueltig.RefToTeilnehmer.DisplayName, m.AutoIDMitgliedschaft },
                new[] { r["Description"], r["CountDatesLeft"], r["verbleibend"], r["DisplayName"], r["RefIDToTarif"] });
            // With the flag true, the expired and past-end contracts are added, but the contract
            // used for billing still is not.
            Assert.Equal(Of(gueltig, abgelaufen, vorbei, gekuendigt), Ids(procHelper.dtMapShowMembersWithValidAccess(m.AutoIDMitgliedschaft, true, Session)));
            // The ExcludingTerminated variant drops the contract with a quit reason under both
            // flag values.
            Assert.Equal(Of(gueltig), Ids(procHelper.dtMapShowMembersWithValidAccessExcludingTerminated(m.AutoIDMitgliedschaft, false, Session)));
            Assert.Equal(Of(gueltig, abgelaufen, vorbei), Ids(procHelper.dtMapShowMembersWithValidAccessExcludingTerminated(m.AutoIDMitgliedschaft, true, Session)));
            // The list overload is expected to give the same result as the single-id call.
            Assert.Equal(Of(gueltig, gekuendigt), Ids(procHelper.dtMapShowMembersWithValidAccess(new[] { m.AutoIDMitgliedschaft }.ToList(), false, Session)));
            // Once the tariff is marked AsDefinedByCourse, the list overload returns no rows for
            // it.
            m.AsDefinedByCourse = true;
            m.Save();
            Assert.Empty(Ids(procHelper.dtMapShowMembersWithValidAccess(new[] { m.AutoIDMitgliedschaft }.ToList(), false, Session)));
        }

        [Fact]
        public void Open_payments_list_unpaid_instalments_with_payer_contract_and_course()
        {
            // The evaluation reads every instalment of the database and expects complete contracts: own database.
            string name = "k3openpayments_" + TestEnvironment.Suffix;
            // Connects with the database name stripped from the main connection string, so the
            // drop works whether or not the per-test database exists. IF EXISTS keeps the first
            // call from failing.
            Action drop = () =>
            {
                using (var c = new MySqlConnection(TestEnvironment.MainConnection.Replace("Database=k3main_" + TestEnvironment.Suffix, "Database=")))
                {
                    c.Open();
                    new MySqlCommand("DROP DATABASE IF EXISTS `" + name + "`", c).ExecuteNonQuery();
                }
            };
            // Dropped first to clear leftovers of an earlier run, and again in finally so a failed
            // assertion still removes the database.
            drop();
            try
            {
                // The database name in the connection string is swapped for the per-test name. The
                // whole scenario runs on the session handed out by this CDBAL.
                OpenPayments(new Datenbank.DBAL.CDBAL(TestEnvironment.MainConnection.Replace("k3main_" + TestEnvironment.Suffix, name)).GetNewSession());
            }
            finally
            {
                drop();
            }
        }

        /// <summary>
        /// One payer has a course contract with three instalments of 100 and a contract without a
        /// course with one instalment of 50.
        /// </summary>
        private static void OpenPayments(DevExpress.Xpo.Session Session)
        {
            var kurs = Course(Session, Unique("OP-"), DateTime.Today);
            var p = Person(Session, Unique("Zahler"));
            var vertrag = Contract(Session, p, Unique("Tarif"), kurs);
            var ohneKurs = Contract(Session, p, Unique("Abo"));
            // Builds an instalment due today with two payments, lets the caller change it, then
            // saves it.
            tblCashTermine Rate(tblTarifeTeilnehmer t, decimal betrag, Action<tblCashTermine> set = null)
            {
                var c = new tblCashTermine(Session) { ReferenzTeilnehmerTarif = t, CashBetrag = betrag, OriginalNetto = betrag, Ausfuehrungstermin = DateTime.Today, AnzahlZahlungen = 2 };
                set?.Invoke(c);
                c.Save();
                return c;
            }
            // 30 of the first 100 is recorded as paid, the second instalment is processed and the
            // third is voided.
            var offen = Rate(vertrag, 100m, c => c.paymentAmountStatus = 30m);
            var bezahlt = Rate(vertrag, 100m, c => c.isProcessedCashTermine = true);
            var entwertet = Rate(vertrag, 100m, c => c.entwertet = true);
            Rate(ohneKurs, 50m);

            // Column 6 holds the payer's TNID, and two of the four instalments are expected as
            // open.
            var open = Rows(procHelper.getQryOffenePostenErweitert(Session)).Where(v => Convert.ToInt32(v[6]) == p.TNID).ToArray();
            Assert.Equal(2, open.Length);
            var o = open.Single(v => Convert.ToInt32(v[0]) == offen.AutoIDCashTermin);
            // Column 4 is the remaining amount, 100 - 30 = 70. Columns 9, 11 and 12 hold the
            // surname, the tariff description and the course name.
            Assert.Equal(new object[] { 70m, p.Nachname, vertrag.RefIDToTarif.Description, kurs.DisplayedKursName }, new[] { o[4], o[9], o[11], o[12] });

            DataTable t = procHelper.dtMapViewAuswertung(Session);
            DataRow[] mine = RowsOf(t, "Nachname", p.Nachname);
            // Three of the payer's four instalments appear in this view.
            Assert.Equal(3, mine.Length);
            // Picks the unprocessed course-contract row. Room and location are expected as built
            // from the course number, with the location text in the form "room (location)".
            DataRow k = mine.Single(r => (string)r["Description"] == vertrag.RefIDToTarif.Description && !(bool)r["isProcessedCashTermine"]);
            Assert.Equal(new object[] { kurs.DisplayedKursName, kurs.Kursnummer + "-Raum", kurs.Kursnummer + "-Raum (" + kurs.Kursnummer + "-Ort)", kurs.KursIDReftblKursPool.KursBezeichung },
                new[] { k["Kursname"], k["Raum"], k["Standort"], k["KursBezeichung"] });
            Assert.Equal(kurs.KursRaumID.refTotblKurstandorte.KursStandortID, k["KursOrtID"]);
            // A contract without a course shows "n.A." as its course name.
            Assert.Equal("n.A.", mine.Single(r => (string)r["Description"] == ohneKurs.RefIDToTarif.Description)["Kursname"]);

            // Column 16 is the surname, column 2 the amount and column 4 a flag. The single row
            // with the flag set carries the location name in column 25.
            var view = Rows(procHelper.getViewAuswertung(Session)).Where(v => (string)v[16] == p.Nachname).ToArray();
            Assert.Equal(new[] { 50m, 100m, 100m }, view.Select(v => (decimal)v[2]).OrderBy(x => x));
            Assert.Equal(kurs.Kursnummer + "-Ort", view.Single(v => (bool)v[4])[25]);
        }

        [Fact]
        public void Leaders_and_assistants_of_a_course_and_the_courses_of_a_leader()
        {
            var kurs = Course(Session, Unique("K49-"), DateTime.Today.AddDays(-1), DateTime.Today.AddDays(1));
            // The leader gets an explicit first name, which the Vorname check below expects.
            tblTeilnehmer leiter = Person(Session, Unique("Leiter"), "Lea"), assi = Person(Session, Unique("Assi")), co = Person(Session, Unique("Co"));
            leiter.CourseLeader = true;
            leiter.Save();
            assi.Assistent = true;
            assi.Save();
            // Four bookings: leader, assistant, co-trainer and a plain participant.
            Book(kurs, leiter, n => n.Teamleiter = true);
            Book(kurs, assi, n => n.Assistent = true, 1);
            Book(kurs, co, n => n.CoTrainer = true);
            Book(kurs, Person(Session, Unique("Tn")));
            string g = kurs.GuidKursID.ToString();

            // Only the leader and the assistant rows come back, which is why the count is 2. The
            // two role flags are rendered as True/False text.
            DataTable t = procHelper.dtMapqryKursBasisdatenMitTeamleiter(Session, g);
            Assert.Equal(new[] { "True False", "False True" }, new[] { leiter, assi }.Select(p => RowsOf(t, "Nachname", p.Nachname).Single()).Select(r => r["Teamleiter"] + " " + r["Assistent"]));
            DataRow l = RowsOf(t, "Nachname", leiter.Nachname)[0];
            Assert.Equal(new object[] { "Lea", kurs.StartTimePersistent, kurs.DisplayedKursName, kurs.Kursnummer + "-Raum", kurs.Kursnummer + "-Ort", g },
                new[] { l["Vorname"], l["StartTime"], l["DisplayedKursName"], l["Raum"], l["Standortname"], l["GuidIDKurs"] });
            Assert.Equal(2, t.Rows.Count);
            // From today onward, the query is expected to return the assistant as its only name
            // other than the leader.
            Assert.Equal(new[] { assi.Nachname }, procHelper.dtMapqryKursBasisdatenMitTeamleiterAbDatum(Session, g, DateTime.Today).Rows.Cast<DataRow>().Select(r => r["Nachname"]).Where(n => (string)n != leiter.Nachname));

            // Assistants and co-trainers come from separate id queries, each holding just its own
            // role.
            Assert.Equal(new[] { assi.TNID }, procHelper.getAssistenceIDsOfOneCourse(kurs.GuidKursID));
            Assert.Equal(new[] { co.TNID }, procHelper.getCoAssistenceIDsOfOneCourse(kurs.GuidKursID));
            // The leader dictionary is keyed by the course GUID as a string.
            Assert.Equal(leiter.TNID, procHelper.dictMapKursleiter(Session)[g]["TNID"]);
            Assert.Contains(procHelper.dtMapqryKursleiter(Session), c => c.TNID == leiter.TNID && c.DisplayName == leiter.DisplayName);
            Assert.DoesNotContain(procHelper.dtMapqryKursleiter(Session), c => c.TNID == assi.TNID);
            Assert.Contains(procHelper.dtMapQryAssistenten(Session), c => c.TNID == assi.TNID);

            // The leader has exactly one course, and KursID is the pool id.
            DataRow kl = procHelper.dtMapgetDistinctKurseKursleiter(Session, leiter.TNID).Rows.Cast<DataRow>().Single();
            Assert.Equal(new object[] { kurs.Kursname, leiter.DisplayName, kurs.KursIDReftblKursPool.IDKursPool }, new[] { kl["Kursname"], kl["DisplayName"], kl["KursID"] });
            var sp = Rows(procHelper.getDistinctKurseKursleiter(Session, leiter.TNID)).Single();
            // The stored procedure returns course name, first name, surname, display name, pool id
            // and repGuid, in that order.
            Assert.Equal(new object[] { kurs.Kursname, "Lea", leiter.Nachname, leiter.DisplayName, kurs.KursIDReftblKursPool.IDKursPool, leiter.repGuid }, sp);
            // The central participant cache is reloaded before the HTML helper is called. The
            // helper is expected to return the display name followed by a <br /> tag.
            K3Daten.Data.centralTempDataStore.Instance().xpTeilnehmerLoad();
            Assert.Equal(leiter.DisplayName + "<br />", HelperClassStreamHelper.getCoursleaderByNameFromGivenRepGuidAsHTMLString(leiter.repGuid));

            // Each deletion is expected to empty its part of the reports: without the assistant
            // one row is left, without the course none, and without the leader no courses are
            // listed.
            assi.Delete();
            Assert.Equal(1, procHelper.dtMapqryKursBasisdatenMitTeamleiter(Session, g).Rows.Count);
            kurs.Delete();
            Assert.Equal(0, procHelper.dtMapqryKursBasisdatenMitTeamleiter(Session, g).Rows.Count);
            leiter.Delete();
            Assert.Empty(Rows(procHelper.getDistinctKurseKursleiter(Session, leiter.TNID)));
        }

        [Fact]
        public void Contacts_of_a_course_location()
        {
            var ort = new tblKursstandorte(Session) { Standortname = Unique("Ort") };
            ort.Save();
            var p = Person(Session, Unique("Kontakt"));
            p.MultiplikatorBeschreibung = "Hauswart";
            p.Save();
            new tblContactDetails(Session) { RefTotblTeilnehmerCD = p, methodName = "eMail", itemContent = "hw@example.org" }.Save();
            // Links the person to the location as a contact. The link id is the last expected
            // column.
            var link = new tblNMStandortTeilnehmer(Session) { RefIDtblStandort = ort, RefIDtblTeilnehmer = p.TNID };
            link.Save();

            // The expected row also relies on the salutation and first name that the Person helper
            // gives by default.
            object[] expected = { ort.KursStandortID, ort.Standortname, "Frau", "Eva", p.Nachname, "Hauswart", p.TNID, link.AutoIDNMStandortAnsprechpartner };
            Assert.Equal(expected, procHelper.dtMapQryAnsprechpartnerKursort(ort.KursStandortID, Session).Rows.Cast<DataRow>().Single().ItemArray);
            // The overload without a session appends the email and an empty string column to the
            // same eight values.
            Assert.Equal(expected.Concat(new object[] { "hw@example.org", "" }), procHelper.dtMapQryAnsprechpartnerKursort(ort.KursStandortID).Rows.Cast<DataRow>().Single().ItemArray);
            // The stored procedure takes the location id as a string, and column 6 holds the
            // contact's TNID.
            Assert.Equal(p.TNID, Convert.ToInt32(Rows(procHelper.getQryAnsprechpartnerKursort(Session, ort.KursStandortID.ToString())).Single()[6]));
        }

        [Fact]
        public void Bank_code_tables_of_germany_and_switzerland()
        {
            string blz = Unique("B"), bank = Unique("Bank ");
            using (var c = new MySqlConnection(TestEnvironment.MainConnection))
            {
                c.Open();
                // The same code and name go into both the German and the Swiss table.
                foreach (string table in new[] { "tblbank", "tblbankSchweiz" })
                {
                    var cmd = new MySqlCommand("INSERT INTO " + table + " (BLZ, Bank) VALUES (@b, @n)", c);
                    cmd.Parameters.AddWithValue("@b", blz);
                    cmd.Parameters.AddWithValue("@n", bank);
                    cmd.ExecuteNonQuery();
                }
            }
            // The German table row is expected to have exactly two columns, code and name.
            Assert.Equal(new object[] { blz, bank }, RowsOf(procHelper.dtMaptblBank(Session), "BLZ", blz).Single().ItemArray);
            Assert.Single(RowsOf(procHelper.dtMaptblBank(), "BLZ", blz));
            object[] ch = RowsOf(procHelper.dtMaptblBankSchweiz(Session), "BLZ", blz).Single().ItemArray;
            Assert.Equal(bank, ch[1]);
            // The Swiss table has a third column, expected to be a positive int for the new row.
            Assert.True((int)ch[2] > 0);
            Assert.Single(RowsOf(procHelper.dtMaptblBankSchweiz(), "BLZ", blz));
        }
    }
}
