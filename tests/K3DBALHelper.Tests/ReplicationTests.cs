/*
 * Checks copying of records from the local database session to a separate web database session,
 * and the queue of replication entries. Each copy test builds records in the local Session and
 * writes them with dbMaps methods inside one web session. It then opens a new web session and
 * looks them up by repGuid, so the assertions see what was stored. The assertions show that
 * references such as participant, course date, tariff and origin payment point at the web copies
 * after copying. The queue tests switch global flags on globaleWerte and XPOExtensions, reset them
 * in finally blocks, and read replikationsStatus rows through a fresh session.
 */
using System;
using System.Linq;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using K3Daten;
using Xunit;

namespace K3DBALHelper.Tests
{
    public class ReplicationTests : DatabaseTest
    {
        /// <summary>
        /// Hands the shared test environment to the base class, which provides the Session and
        /// Unique used below.
        /// </summary>
        public ReplicationTests(TestEnvironment environment) : base(environment) { }

        /// <summary>
        /// Every record gets a fresh repGuid, since the web copies are found by this key.
        /// </summary>
        private static string G() => Guid.NewGuid().ToString();

        /// <summary>
        /// Finds a web record by its repGuid; FindObject gives null when nothing matches, so a
        /// missing copy surfaces as a null reference in the asserts.
        /// </summary>
        private static T Web<T>(Session web, string repGuid) => web.FindObject<T>(new BinaryOperator("repGuid", repGuid));

        /// <summary>A participant with address and e-mail, booked on one date of a course in a room.</summary>
        private tblNMKurseTeilnehmer Booking(string name)
        {
            // Each record is saved before the next one refers to it. The room is linked to its
            // location through both location fields.
            var tn = DocumentTests.Person(Session, name);
            tn.Vorname = "Eva";
            tn.Birthday = new DateTime(1990, 5, 17);
            tn.Save();
            new tblAdresse(Session) { RefToTblTeilnehmerAd = tn, Strasse = "Hauptstrasse", PLZ = "8000", Ort = "Zürich", repGuid = G() }.Save();
            new tblContactDetails(Session) { RefTotblTeilnehmerCD = tn, methodName = "eMail", itemContent = name + "@example.org", repGuid = G() }.Save();
            var ort = new tblKursstandorte(Session) { Standortname = "Zentrum", repGuid = G() };
            ort.Save();
            var raum = new tblKursortDetails(Session) { Raum = "Saal 1", refTotblKurstandorte = ort, tblKursstandorte = ort, repGuid = G() };
            raum.Save();
            var pool = new tblKursPool(Session) { KursBezeichung = "Yoga " + name, repGuid = G() };
            pool.Save();
            var main = new tblKursTimelineMainEntry(Session) { Kursname = "Yoga " + name, Kursnummer = "Y-001", KursIDReftblKursPool = pool, KursRaumID = raum, repGuid = G() };
            main.Save();
            var date = new tblKursTimeline(Session) { GuidKursID = main, KursIDReftblKursPool = pool, KursOrtID = ort, KursRaumID = raum, Kursname = main.Kursname, StartTime = new DateTime(2030, 3, 4, 18, 0, 0), EndTime = new DateTime(2030, 3, 4, 19, 30, 0), repGuid = G() };
            date.Save();
            var b = new tblNMKurseTeilnehmer(Session) { RefIDtblKursTimeline = date, RefIDtblTeilnehmer = tn, Teilnehmer = true, repGuid = G() };
            b.Save();
            return b;
        }

        private void CopyCourse(tblKursTimeline date, Session web)
        {
            // Referenced records are written before the records that point at them: location and
            // room, then the course template, the main entry and finally the date.
            dbMaps.KursOrtWriteNew(date.KursOrtID, web, Session, true);
            dbMaps.KursOrtDetailsWriteNew(date.KursRaumID, web, Session, true);
            dbMaps.tblKursPoolWriteNew(date.KursIDReftblKursPool, web, Session, false);
            dbMaps.tblKursTimelineMainWriteNew(date.GuidKursID, web, Session, false);
            dbMaps.tblKursTimelineWriteNew(date, web, Session, false);
        }

        [Fact]
        public void Each_copy_of_a_course_template_gets_a_replication_key_of_its_own()
        {
            var pool = new tblKursPool(Session) { KursBezeichung = Unique("Yoga"), repGuid = G() };
            pool.Save();

            // Two copies of the same template must get keys that differ from the source, from each
            // other and from the empty Guid, while the name is copied.
            var first = dbMaps.tblKursPoolCopy(pool, Session, Session);
            var second = dbMaps.tblKursPoolCopy(pool, Session, Session);

            Assert.Equal(pool.KursBezeichung, second.KursBezeichung);
            Assert.Equal(3, new[] { pool.repGuid, first.repGuid, second.repGuid }.Distinct().Count());
            Assert.NotEqual(Guid.Empty.ToString(), first.repGuid);
        }

        [Fact]
        public void A_participant_and_a_course_booking_are_copied_to_the_web_database()
        {
            DocumentTests.FieldList();
            var b = Booking(Unique("Muster"));
            var tn = b.RefIDtblTeilnehmer;
            var date = b.RefIDtblKursTimeline;

            using (var web = globaleWerte.Instance().WebConnect.GetNewSession())
            {
                // Participant, address and contact go first, then the course chain, and the
                // booking last, after everything it refers to.
                dbMaps.tblTeilnehmerWriteNew(tn, web, Session, true);
                dbMaps.tblAdresseWriteNew(tn.TeilnehmerAdresse.Single(), web, Session, true);
                dbMaps.tblContactWriteNew(tn.TeilnehmerKontaktDetails.Single(), web, Session, true);
                CopyCourse(date, web);
                dbMaps.tblNMTeilnehmerTermineWriteNew(b, web, Session, false);
            }

            using (var web = globaleWerte.Instance().WebConnect.GetNewSession())
            {
                var wtn = Web<tblTeilnehmer>(web, tn.repGuid);
                Assert.Equal(new[] { tn.Nachname, "Eva" }, new[] { wtn.Nachname, wtn.Vorname });
                Assert.Equal(new DateTime(1990, 5, 17), wtn.Birthday);
                Assert.Equal("Zürich", wtn.TeilnehmerAdresse.Single().Ort);
                Assert.Equal(tn.Nachname + "@example.org", wtn.TeilnehmerKontaktDetails.Single().itemContent);
                var wb = Web<tblNMKurseTeilnehmer>(web, b.repGuid);
                Assert.True(wb.Teilnehmer);
                // The web booking points at the web participant's TNID, the key of the web row.
                Assert.Equal(wtn.TNID, wb.RefIDtblTeilnehmer.TNID);
                var wdate = wb.RefIDtblKursTimeline;
                Assert.Equal(date.repGuid, wdate.repGuid);
                Assert.Equal(date.StartTime, wdate.StartTime);
                Assert.Equal("Saal 1", wdate.KursRaumID.Raum);
                Assert.Equal("Zentrum", wdate.KursOrtID.Standortname);
                // The main entry's GuidKursID carries over unchanged. Through it, the template and
                // the room's location resolve to their web copies.
                Assert.Equal(date.GuidKursID.GuidKursID, wdate.GuidKursID.GuidKursID);
                Assert.Equal(date.KursIDReftblKursPool.repGuid, wdate.GuidKursID.KursIDReftblKursPool.repGuid);
                Assert.Equal("Zentrum", wdate.GuidKursID.KursRaumID.refTotblKurstandorte.Standortname);
            }
        }

        [Fact]
        public void The_older_write_methods_find_the_settlement_records_by_the_reference_key()
        {
            DocumentTests.FieldList();
            var b = Booking(Unique("Alt"));
            var tn = b.RefIDtblTeilnehmer;
            var date = b.RefIDtblKursTimeline;
            var abo = new tblMitgliedschaft(Session) { Description = "Abo", repGuid = G() };
            abo.Save();
            var contract = new tblTarifeTeilnehmer(Session) { RefToTeilnehmer = tn, RefIDToTarif = abo, Besteller = tn, repGuid = G() };
            contract.Save();
            // The contract is saved first and then set as its own settlement record. The booking
            // names it as its settlement record together with the membership.
            contract.VerrechnungsID = contract;
            contract.Save();
            b.VerrechnungsID = contract;
            b.VerrechnungstarifTeilnahme = abo;
            b.Save();

            using (var web = globaleWerte.Instance().WebConnect.GetNewSession())
            {
                // Older Write methods are mixed with WriteNew ones here. The contract is written
                // twice, once with the last flag true and once false.
                dbMaps.tblTeilnehmerWrite(tn, web, Session, true);
                dbMaps.tblMitgliedschaftWriteNew(abo, web, Session, true);
                dbMaps.tblTarifeTeilnehmerWrite(contract, web, Session, true);
                dbMaps.tblTarifeTeilnehmerWrite(contract, web, Session, false);
                CopyCourse(date, web);
                dbMaps.tblNMTeilnehmerTermineWrite(b, web, Session, true);
            }

            using (var web = globaleWerte.Instance().WebConnect.GetNewSession())
            {
                var wc = Web<tblTarifeTeilnehmer>(web, contract.repGuid);
                // Every reference on the web copies resolves to records with the same repGuid as
                // the local ones, including the contract's reference to itself.
                Assert.Equal(new[] { abo.repGuid, tn.repGuid, tn.repGuid, contract.repGuid }, new[] { wc.RefIDToTarif.repGuid, wc.RefToTeilnehmer.repGuid, wc.Besteller.repGuid, wc.VerrechnungsID.repGuid });
                var wb = Web<tblNMKurseTeilnehmer>(web, b.repGuid);
                Assert.Equal(new[] { date.repGuid, tn.repGuid, contract.repGuid, abo.repGuid }, new[] { wb.RefIDtblKursTimeline.repGuid, wb.RefIDtblTeilnehmer.repGuid, wb.VerrechnungsID.repGuid, wb.VerrechnungstarifTeilnahme.repGuid });
            }
        }

        [Fact]
        public void A_waiting_list_entry_copied_twice_gives_one_row_with_its_fields()
        {
            DocumentTests.FieldList();
            var w = new tblGlobalWaitingList(Session) { idTeilnehmer = 7, Headline = "Rückruf", repGuid = G() };
            w.Save();

            using (var web = globaleWerte.Instance().WebConnect.GetNewSession())
            {
                // The same entry is written twice, so Single below fails if the second write added
                // another row.
                dbMaps.tblGlobaleWaitingListWriteNew(w, web, Session, true);
                dbMaps.tblGlobaleWaitingListWriteNew(w, web, Session, false);
            }

            using (var web = globaleWerte.Instance().WebConnect.GetNewSession())
                Assert.Equal(7, new XPQuery<tblGlobalWaitingList>(web).Single(x => x.repGuid == w.repGuid).idTeilnehmer);
        }

        [Fact]
        public void A_second_copy_updates_the_participant_and_keeps_the_target_login()
        {
            DocumentTests.FieldList();
            var head = DocumentTests.Person(Session, Unique("Firma"));
            head.Payer = true;
            head.Save();
            // tn carries head's repGuid as its reference. GroupIndex is set to 999999, so the
            // later assertion shows the web value comes from the web head and not from this field.
            var tn = DocumentTests.Person(Session, Unique("Neu"), null, head.repGuid);
            tn.UserName = "eva";
            tn.Pwd = "geheim";
            tn.GroupIndex = 999999;
            tn.Save();

            using (var web = globaleWerte.Instance().WebConnect.GetNewSession())
            {
                dbMaps.tblTeilnehmerWriteNew(head, web, Session, true);
                dbMaps.tblTeilnehmerWriteNew(tn, web, Session, true);
                // Between the two copies the first name changes and the local password is cleared.
                // The second call passes an extra true.
                tn.Vorname = "Eva";
                tn.Pwd = null;
                tn.Save();
                dbMaps.tblTeilnehmerWriteNew(tn, web, Session, true, true);
            }

            using (var web = globaleWerte.Instance().WebConnect.GetNewSession())
            {
                var wtn = Assert.Single(new XPQuery<tblTeilnehmer>(web).Where(t => t.repGuid == tn.repGuid).ToList());
                var whead = Web<tblTeilnehmer>(web, head.repGuid);
                // One row only, with the new first name, while user name and password keep the
                // values from the first copy.
                Assert.Equal(new[] { "Eva", "eva", "geheim" }, new[] { wtn.Vorname, wtn.UserName, wtn.Pwd });
                // GroupIndex holds the web head's TNID and ReferenceRepGuid its repGuid.
                Assert.Equal(whead.TNID, wtn.GroupIndex);
                Assert.Equal(whead.repGuid, wtn.ReferenceRepGuid);
            }
        }

        [Fact]
        public void Copied_tariffs_and_dunning_payments_point_at_the_copied_settlement_tariff_and_origin_payment()
        {
            DocumentTests.FieldList();
            var tn = DocumentTests.Person(Session, Unique("Zahler"));
            var settlement = new tblTarifeTeilnehmer(Session) { RefToTeilnehmer = tn, repGuid = G() };
            settlement.Save();
            // The contract settles through a separate tariff row, settlement. Its membership is
            // created inline and not saved on its own here.
            var contract = new tblTarifeTeilnehmer(Session) { RefToTeilnehmer = tn, RefIDToTarif = new tblMitgliedschaft(Session) { Description = "Abo" }, VerrechnungsID = settlement, repGuid = G() };
            contract.Save();
            var origin = new tblCashTermine(Session) { ReferenzTeilnehmerTarif = contract, CashBetrag = 120m, repGuid = G() };
            origin.Save();
            // The dunning payment names its origin by the origin's local AutoIDCashTermin, stored
            // as text.
            var dunning = new tblCashTermine(Session) { ReferenzTeilnehmerTarif = contract, CashBetrag = 10m, Mahnstufe = 1, UrsprungsIDMahnung = origin.AutoIDCashTermin.ToString(), Besteller = tn, repGuid = G() };
            dunning.Save();

            using (var web = globaleWerte.Instance().WebConnect.GetNewSession())
            {
                dbMaps.tblTeilnehmerWriteNew(tn, web, Session, true);
                // settlement is copied before contract, and origin before the dunning payment, so
                // each web record that is pointed at exists before the record pointing at it is
                // written.
                dbMaps.tblTarifeTeilnehmerWriteNew(settlement, web, Session, false);
                Assert.Equal(settlement.repGuid, dbMaps.tblTarifeTeilnehmerWriteNew(contract, web, Session, false).VerrechnungsID.repGuid);
                var wo = dbMaps.tblCashTermineWriteNew(origin, web, Session, false);
                var wd = dbMaps.tblCashTermineWriteNew(dunning, web, Session, false);

                // The dunning copy holds the web origin's AutoIDCashTermin rather than the local
                // one. A payment without an origin gets an empty string.
                Assert.Equal(wo.AutoIDCashTermin.ToString(), wd.UrsprungsIDMahnung);
                Assert.Equal(new[] { 10m, 1m }, new[] { wd.CashBetrag, wd.Mahnstufe });
                Assert.Equal(contract.repGuid, wd.ReferenzTeilnehmerTarif.repGuid);
                Assert.Equal(tn.repGuid, wd.Besteller.repGuid);
                Assert.Equal(string.Empty, wo.UrsprungsIDMahnung);
                // The Copy variant also keeps the link to the copied settlement tariff.
                Assert.Equal(settlement.repGuid, dbMaps.tblTarifeTeilnehmerWriteNewCopy(contract, web, Session, true).VerrechnungsID.repGuid);
            }
        }

        private static replikationsStatus[] Entries(string guid)
        {
            // Opens its own session on dbConnect, so the queue is read as stored rather than
            // through the test's Session.
            using (var s = globaleWerte.Instance().dbConnect.GetNewSession())
                return new XPQuery<replikationsStatus>(s).Where(r => r.guidToUse == guid).ToArray();
        }

        [Fact]
        public void A_change_is_queued_for_replication_by_the_logged_in_user()
        {
            string guid = G();
            // nutzeReplikation is global state; the finally block turns it off again for later
            // tests.
            globaleWerte.Instance().nutzeReplikation = true;
            try
            {
                // The overload without a session is waited on. The one with a session and a note
                // appends the note to the user as "tester + Kurs".
                HelperClassStreamHelper.setReplikationsEintraege(replikationsStatus.propClass.tblTeilnehmer, replikationsStatus.repStatus.changed, guid).Wait();
                HelperClassStreamHelper.setReplikationsEintraege(replikationsStatus.propClass.tblKursPool, replikationsStatus.repStatus.toAdd, guid, Session, "Kurs");
            }
            finally
            {
                globaleWerte.Instance().nutzeReplikation = false;
            }

            // Ordering by propertyClass puts tblKursPool first, which the expected arrays follow.
            var e = Entries(guid).OrderBy(r => r.propertyClass).ToArray();
            Assert.Equal(new[] { replikationsStatus.propClass.tblKursPool, replikationsStatus.propClass.tblTeilnehmer }, e.Select(r => r.propertyClass).ToArray());
            Assert.Equal(new[] { replikationsStatus.repStatus.toAdd, replikationsStatus.repStatus.changed }, e.Select(r => r.Status).ToArray());
            Assert.Equal(new[] { "tester + Kurs", "tester" }, e.Select(r => r.user).ToArray());
            Assert.All(e, r => Assert.False(r.verarbeitet));
            // Entries start unprocessed and carry the current time; the check allows five minutes
            // either way.
            Assert.All(e, r => Assert.True(Math.Abs((DateTime.Now - r.timeStamp).TotalMinutes) < 5));
        }

        [Fact]
        public void Nothing_is_queued_without_replication_or_inside_the_replication_run()
        {
            string guid = G();
            // With replication off, neither the async nor the session overload queues anything.
            HelperClassStreamHelper.setReplikationsEintraegeAsync(replikationsStatus.propClass.tblTeilnehmer, replikationsStatus.repStatus.changed, guid);
            HelperClassStreamHelper.setReplikationsEintraege(replikationsStatus.propClass.tblTeilnehmer, replikationsStatus.repStatus.changed, guid, Session, null);
            globaleWerte.Instance().nutzeReplikation = true;
            // With replication on but inside a replication run, nothing is queued either. Only
            // replikationsStatus rows are checked at the end.
            XPOExtensions.IsInReplicationEnviroment = true;
            try
            {
                HelperClassStreamHelper.setReplikationsEintraegeAsync(replikationsStatus.propClass.tblTeilnehmer, replikationsStatus.repStatus.changed, guid);
                HelperClassStreamHelper.setReplikationsEintraege(replikationsStatus.propClass.tblTeilnehmer, replikationsStatus.repStatus.changed, guid, Session);
                HelperClassStreamHelper.setProjectInformationStates(default, default, true, guid, Session);
            }
            finally
            {
                globaleWerte.Instance().nutzeReplikation = false;
                XPOExtensions.IsInReplicationEnviroment = false;
            }
            Assert.Empty(Entries(guid));
        }

        [Fact]
        public void Web_entries_are_queued_as_webuser_even_without_replication()
        {
            string guid = G();
            // Replication stays off, yet entries for course bookings and for clsTblCD are queued
            // under webuser, both with a session and with null.
            HelperClassStreamHelper.setReplikationsEintraege(replikationsStatus.propClass.tblNMKurseTeilnehmer, replikationsStatus.repStatus.changed, guid, Session);
            HelperClassStreamHelper.setReplikationsEintraege(replikationsStatus.propClass.clsTblCD, replikationsStatus.repStatus.toAdd, guid, null);
            HelperClassStreamHelper.setProjectInformationStates(default, default, true, guid, Session);

            Assert.Equal(new[] { "webuser", "webuser" }, Entries(guid).Select(r => r.user).ToArray());
            // The project information state for the guid is stored with webuser too, and is read
            // back through the test Session.
            Assert.Equal("webuser", new XPQuery<ProjectInformationStates>(Session).Single(p => p.guidToUse == guid).user);
        }
    }
}
