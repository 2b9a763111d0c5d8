/*
 * Tests the tariff handling, covering count cards, discount cards, contract renewal, reports and
 * product labels, and holds the builders the payment tests reuse. Course makes a pool with two XML
 * payment methods, a main entry and one 90-minute date per given time. Contract makes a tariff and
 * contract whose unit count selects a count card or a time-based one. Visit books a person on a
 * date, optionally charged to a contract, and Card makes discount-card contracts. Tests with
 * prompts answer them through Dialogs with prepared results, and static booking state and shared
 * settings are reset or restored around the calls under test.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Xml.Serialization;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using DevExpress.Xpo;
using K3Daten;
using KursOrganizer;
using Xunit;

namespace K3DBALHelper.Tests
{
    public class TarifTests : DatabaseTest
    {
        public TarifTests(TestEnvironment e) : base(e) { }

        internal static tblTeilnehmer Person(Session s, string name = "Muster")
        {
            var t = new tblTeilnehmer(s) { Nachname = name, Vorname = "Eva", repGuid = Guid.NewGuid().ToString() };
            t.Save();
            return t;
        }

        /// <summary>
        /// Both items take one payment grouped by Month. Lastschrift is also SEPA-based and needs
        /// an account.
        /// </summary>
        internal static readonly paymentItem Rechnung = new paymentItem { NameDesZahlverfahrens = "Rechnung", anzahlZahlungen = 1, TerminGroup = "Month" };
        internal static readonly paymentItem Lastschrift = new paymentItem { NameDesZahlverfahrens = "Lastschrift", anzahlZahlungen = 1, TerminGroup = "Month", isSEPABased = true, KontoRequired = true };

        /// <summary>
        /// Wraps items in the list type that the payment XML fields hold.
        /// </summary>
        internal static PaymentMethodList Methods(params paymentItem[] items) => new PaymentMethodList { ClientConfiguration = items.ToList() };

        /// <summary>
        /// Serializes through the static type T, not the value's runtime type.
        /// </summary>
        internal static string Xml<T>(T value)
        {
            var w = new StringWriter();
            new XmlSerializer(typeof(T)).Serialize(w, value);
            return w.ToString();
        }

        /// <summary>
        /// The pool is in group Sport and category Yoga, priced 200 with discounts allowed, and
        /// offers both payment items. Each date lasts 90 minutes, so three dates make 270 booked
        /// minutes.
        /// </summary>
        internal static tblKursTimelineMainEntry Course(Session s, params DateTime[] dates)
        {
            var pool = new tblKursPool(s) { Kursgruppe = "Sport", CourseCategory = "Yoga", Rabatt = true, GesamtPreis = 200, repGuid = Guid.NewGuid().ToString(), paymentMethods = Xml(Methods(Rechnung, Lastschrift)) };
            pool.Save();
            var main = new tblKursTimelineMainEntry(s) { GuidKursID = Guid.NewGuid(), KursIDReftblKursPool = pool, Kursnummer = Unique("K"), DisplayedKursName = "Yoga" };
            main.Save();
            foreach (DateTime d in dates)
                new tblKursTimeline(s) { GuidKursID = main, KursIDReftblKursPool = pool, StartTime = d, EndTime = d.AddMinutes(90), Kursnummer = main.Kursnummer }.Save();
            return main;
        }

        /// <summary>
        /// units above zero makes the tariff pay per single event with that many units. left is the
        /// contract's remaining count. The contract runs from today for one year.
        /// </summary>
        internal static tblTarifeTeilnehmer Contract(Session s, tblTeilnehmer t, tblKursTimelineMainEntry main, int units, int left)
        {
            var tarif = new tblMitgliedschaft(s) { Description = "10er Karte", PaymentForSingleEvents = units > 0, CountSingleEvents = units };
            tarif.Save();
            var c = new tblTarifeTeilnehmer(s) { RefToTeilnehmer = t, RefIDToTarif = tarif, GuidIDFromCourse = main, CountDatesLeft = left, FromDate = DateTime.Today, ToDate = DateTime.Today.AddYears(1), repGuid = Guid.NewGuid().ToString() };
            c.Save();
            return c;
        }

        /// <summary>
        /// Books t as a participant on the date. present sets attendance, reason the absence
        /// reason, via the contract the visit is charged to, and percent the share of the date
        /// attended.
        /// </summary>
        internal static tblNMKurseTeilnehmer Visit(Session s, tblTeilnehmer t, tblKursTimeline date, bool present, string reason = null, tblTarifeTeilnehmer via = null, int percent = 0)
        {
            var nm = new tblNMKurseTeilnehmer(s) { RefIDtblTeilnehmer = t, RefIDtblKursTimeline = date, GuidIDKurs = date.GuidKursID.GuidKursID, Teilnehmer = true, Anwesend = present, AbwesenheitsGrund = reason, VerrechnungsID = via, AttendanceInPercent = percent };
            nm.Save();
            return nm;
        }

        [Fact]
        public void A_visit_on_a_ten_visit_card_is_deducted_and_given_back()
        {
            var t = Person(Session);
            var main = Course(Session, DateTime.Today, DateTime.Today.AddDays(7));
            var contract = Contract(Session, t, main, 10, 10);
            var nm = Visit(Session, t, main.KursTimeLine[0], false, via: contract);

            // An absent visit on a 10-unit card with 10 left: the count drops to 9, and the visit
            // becomes present and billed through the tariff.
            Assert.Equal(tarifHandling.buchungsart.BesuchAbgezogen, tarifHandling.reduceCountTarif(nm, t));
            var fresh = Fresh();
            Assert.Equal(9, fresh.GetObjectByKey<tblTarifeTeilnehmer>(contract.AutoIDNMTeilnehmerTarife).CountDatesLeft);
            var stored = fresh.GetObjectByKey<tblNMKurseTeilnehmer>(nm.AutoIDNMKursTeilnehmer);
            Assert.True(stored.Anwesend && stored.mitTarifVerrechnet);

            // Giving the visit back restores 10 and clears its attendance.
            Assert.Equal(tarifHandling.buchungsartAdd.BesuchAddiert, tarifHandling.addCountTarif(nm, t));
            fresh = Fresh();
            Assert.Equal(10, fresh.GetObjectByKey<tblTarifeTeilnehmer>(contract.AutoIDNMTeilnehmerTarife).CountDatesLeft);
            Assert.False(fresh.GetObjectByKey<tblNMKurseTeilnehmer>(nm.AutoIDNMKursTeilnehmer).Anwesend);
        }

        /// <summary>
        /// define sets the tariff's discount fields before the save. The contract is flagged
        /// RabattCard, is optionally expired or bound to a course, and gets no end date.
        /// </summary>
        internal static tblTarifeTeilnehmer Card(Session s, tblTeilnehmer t, Action<tblMitgliedschaft> define, bool expired = false, tblKursTimelineMainEntry course = null)
        {
            var tarif = new tblMitgliedschaft(s) { Description = Unique("Karte ") };
            define(tarif);
            tarif.Save();
            var c = new tblTarifeTeilnehmer(s) { RefToTeilnehmer = t, RefIDToTarif = tarif, RabattCard = true, Expired = expired, GuidIDFromCourse = course, FromDate = DateTime.Today, repGuid = Guid.NewGuid().ToString() };
            c.Save();
            return c;
        }

        [Fact]
        public void The_participants_discount_cards_become_discounts_of_the_booking()
        {
            InSwissCulture(() =>
            {
                var t = Person(Session);
                var main = Course(Session, DateTime.Today.AddDays(1), DateTime.Today.AddDays(8));
                var fix = Card(Session, t, m => { m.PaymentForSingleEvents = true; m.RabattInWaehrung = 25; });
                var pct = Card(Session, t, m => { m.RabattkarteProzent = true; m.RabattInProzent = 0.1m; });
                // The expired card and the card bound to the course must not show up among the
                // discounts.
                Card(Session, t, m => m.RabattInWaehrung = 50, expired: true);
                Card(Session, t, m => m.RabattInWaehrung = 70, course: main);
                // Both fields are static, so they are reset before the form loads.
                BookingMethods.discountData.Clear();
                BookingMethods.ersterKursTag = DateTime.Today.AddDays(1);

                frmBookingSpecificationsNewPriceModel.Instance().loadForm(t, main, main.KursTimeLine, Session);

                // The fixed card gives 25, and the percent card gives 20: 10 % of the pool price
                // of 200.
                Assert.Equal(new[] { fix.RefIDToTarif.Description + "=25", pct.RefIDToTarif.Description + "=20" },
                    BookingMethods.discountData.Select(d => d.Description + "=" + d.DiscountOutput.ToString("0.##")));
            });
        }

        [Fact]
        public void A_renewed_contract_reactivates_the_expired_course_contract_and_books_the_later_dates()
        {
            var t = Person(Session);
            // Four weekly dates at 10:00: two and one week back, one and two weeks ahead.
            var main = Course(Session, DateTime.Today.AddDays(-14).AddHours(10), DateTime.Today.AddDays(-7).AddHours(10), DateTime.Today.AddDays(7).AddHours(10), DateTime.Today.AddDays(14).AddHours(10));
            var renewed = Contract(Session, t, null, 0, 0);
            // The renewal's note carries the StartEntwertung marker. The old course contract is
            // expired and points to the renewal through VerrechnungsID.
            renewed.Buchungsvermerk = "StartEntwertung + 26.08.2013";
            renewed.Save();
            var old = Contract(Session, t, main, 0, 0);
            old.VerrechnungsID = renewed;
            old.Expired = true;
            old.Save();
            var dates = main.KursTimeLine.OrderBy(d => d.StartTime).ToList();
            Visit(Session, t, dates[0], true, via: old);
            Visit(Session, t, dates[1], true, via: old);

            HelperClassStreamHelper.kursbuchungZuVertragWiederherstellen(renewed);

            var fresh = Fresh();
            var stored = fresh.GetObjectByKey<tblTarifeTeilnehmer>(old.AutoIDNMTeilnehmerTarife);
            Assert.False(stored.Expired);
            // The note names the renewal's id and the user tester.
            Assert.Contains("Reaktivierung durch Vertragsverlängerung: " + renewed.AutoIDNMTeilnehmerTarife + " durch tester", stored.Buchungsvermerk);
            var booked = new XPQuery<tblNMKurseTeilnehmer>(fresh).Where(n => n.RefIDtblTeilnehmer.TNID == t.TNID).ToList();
            // Afterwards the person has exactly one booking per course date: the two earlier ones,
            // plus the two later ones added.
            Assert.Equal(dates.Select(d => d.AutoIDKursDates), booked.Select(n => n.RefIDtblKursTimeline.AutoIDKursDates).OrderBy(i => i));
            // The added bookings are participant bookings, not present, and charged to the old
            // contract.
            Assert.All(booked.Skip(2), n => Assert.True(n.Teilnehmer && !n.Anwesend && n.VerrechnungsID.AutoIDNMTeilnehmerTarife == old.AutoIDNMTeilnehmerTarife));
        }

        [Fact]
        public void A_course_contract_is_described_by_course_number_and_title_and_its_booked_and_attended_minutes()
        {
            var t = Person(Session);
            var main = Course(Session, DateTime.Today, DateTime.Today.AddDays(7), DateTime.Today.AddDays(14));
            var dates = main.KursTimeLine.OrderBy(d => d.StartTime).ToList();
            // Booked minutes take all three 90-minute dates, 270 including the cancelled one.
            // Presence takes 100 % and 50 % of the two held dates, 90 + 45 = 135, leaving out the
            // cancelled date.
            dates[2].Status = buchungsStatus.Abgebrochen;
            dates[2].Save();
            main.KursIDReftblKursPool.KursBezeichung = "Yoga am Morgen";
            main.KursIDReftblKursPool.Save();
            var contract = Contract(Session, t, main, 0, 0);
            Visit(Session, t, dates[0], true, percent: 100);
            Visit(Session, t, dates[1], true, percent: 50);
            Visit(Session, t, dates[2], true, percent: 100);

            // With the default source, the label is the course number and the pool's name.
            Assert.Equal(main.Kursnummer + " - Yoga am Morgen", contract.GetProductLabel());
            CProperties p = K3.classes.publicProperties.Instance().PropertiesClass;
            // Switching the source to the displayed course name gives Yoga. The finally block sets
            // it to Bereichsnummer.
            p.ESRQRTextAufRechnungQuelle = CProperties.ESRQRReferenzQuellenText.DisplayedKursName;
            try
            {
                Assert.Equal(main.Kursnummer + " - Yoga", contract.GetProductLabel());
            }
            finally
            {
                p.ESRQRTextAufRechnungQuelle = CProperties.ESRQRReferenzQuellenText.Bereichsnummer;
            }
            Assert.Equal(270m, contract.GetTotalMinutesOfBookedCourse());
            Assert.Equal(135m, contract.GetTotalMinutesOfPresenceTimeInCourse());
        }

        /// <summary>
        /// A new session from the global connection, so reads go to the database rather than to the
        /// objects already held by the test session.
        /// </summary>
        internal static Session Fresh() => globaleWerte.Instance().dbConnect.GetNewSession();

        /// <summary>The booking texts need a culture with a region (the program runs in one).</summary>
        private static void InSwissCulture(Action action)
        {
            // The current culture is saved and restored in finally, so an exception in action does
            // not leave de-CH set on this thread.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-CH");
            try
            {
                action();
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void The_last_unit_asks_and_on_yes_voids_the_card_and_drops_the_open_dates_without_a_short_reason()
        {
            var t = Person(Session);
            // Five weekly dates starting today.
            var main = Course(Session, Enumerable.Range(0, 5).Select(i => DateTime.Today.AddDays(7 * i)).ToArray());
            var d = main.KursTimeLine.OrderBy(x => x.StartTime).ToList();
            // Card with 3 units, of which 1 is left.
            var contract = Contract(Session, t, main, 3, 1);
            Visit(Session, t, d[0], true);
            Visit(Session, t, d[1], true);
            var nm = Visit(Session, t, d[2], false);
            // The booking with the reason EX must survive, the one with krank must be deleted, and
            // the booking on another course must stay.
            var kept = Visit(Session, t, d[3], false, "EX");
            var dropped = Visit(Session, t, d[4], false, "krank");
            var elsewhere = Visit(Session, t, Course(Session, DateTime.Today).KursTimeLine[0], false);

            // The prompts are answered in order. No leaves the card untouched; Yes then voids it.
            using (var dialogs = new Dialogs(DialogResult.No, DialogResult.Yes))
            {
                Assert.Equal(tarifHandling.buchungsart.NichtsPassiert, tarifHandling.reduceCountTarif(nm, t));
                Assert.False(Fresh().GetObjectByKey<tblTarifeTeilnehmer>(contract.AutoIDNMTeilnehmerTarife).Expired);
                Assert.Equal(tarifHandling.buchungsart.TarifEntwertet, tarifHandling.reduceCountTarif(nm, t));
                // Both prepared answers were used.
                Assert.Equal(2, dialogs.Answered);
            }
            var fresh = Fresh();
            var stored = fresh.GetObjectByKey<tblTarifeTeilnehmer>(contract.AutoIDNMTeilnehmerTarife);
            Assert.True(stored.Expired);
            // The card ends expired with 0 left and one termination entry. Its author text joins
            // the reason and the user without a space.
            Assert.Equal(0, stored.CountDatesLeft);
            var history = Assert.Single(stored.getContractHistory(stored.ContractHistory).Data);
            Assert.True(history.isKuendigung);
            Assert.Equal("Letzte Einheit genutzttester", history.letzteKuendigungDurch);
            Assert.True(fresh.GetObjectByKey<tblNMKurseTeilnehmer>(nm.AutoIDNMKursTeilnehmer).Anwesend);
            Assert.NotNull(fresh.GetObjectByKey<tblNMKurseTeilnehmer>(kept.AutoIDNMKursTeilnehmer));
            Assert.Null(fresh.GetObjectByKey<tblNMKurseTeilnehmer>(dropped.AutoIDNMKursTeilnehmer));
            Assert.NotNull(fresh.GetObjectByKey<tblNMKurseTeilnehmer>(elsewhere.AutoIDNMKursTeilnehmer));
        }

        [Fact]
        public void Visits_without_a_count_card_of_their_course_change_nothing_and_a_used_up_card_gives_nothing_back()
        {
            var t = Person(Session);
            var main = Course(Session, DateTime.Today, DateTime.Today.AddDays(7));
            // A count card bound to another course must keep its 10.
            var foreign = Contract(Session, t, Course(Session, DateTime.Today), 10, 10);
            var nm = Visit(Session, t, main.KursTimeLine[0], false);
            // With no card for this course, neither deducting nor giving back changes anything.
            Assert.Equal(tarifHandling.buchungsart.NichtsPassiert, tarifHandling.reduceCountTarif(nm, t));
            Assert.Equal(tarifHandling.buchungsartAdd.NichtsPassiert, tarifHandling.addCountTarif(nm, t));

            // A time-based contract with 0 units is not a count card either.
            var timeBased = Contract(Session, t, main, 0, 0);
            Assert.Equal(tarifHandling.buchungsart.NichtsPassiert, tarifHandling.reduceCountTarif(nm, t));
            nm.VerrechnungsID = timeBased;
            nm.Save();
            Assert.Equal(tarifHandling.buchungsartAdd.NichtsPassiert, tarifHandling.addCountTarif(nm, t));

            // A 2-unit card with 0 left and two present visits on it. Giving one back reports
            // TarifISTEntwertet after an OK prompt and leaves the count at 0.
            var usedUp = Contract(Session, t, main, 2, 0);
            nm.VerrechnungsID = usedUp;
            nm.Anwesend = true;
            nm.Save();
            Visit(Session, t, main.KursTimeLine[1], true, via: usedUp);
            using (var dialogs = new Dialogs(DialogResult.OK))
                Assert.Equal(tarifHandling.buchungsartAdd.TarifISTEntwertet, tarifHandling.addCountTarif(nm, t));

            var fresh = Fresh();
            Assert.Equal(10, fresh.GetObjectByKey<tblTarifeTeilnehmer>(foreign.AutoIDNMTeilnehmerTarife).CountDatesLeft);
            Assert.Equal(0, fresh.GetObjectByKey<tblTarifeTeilnehmer>(usedUp.AutoIDNMTeilnehmerTarife).CountDatesLeft);
            Assert.True(fresh.GetObjectByKey<tblNMKurseTeilnehmer>(nm.AutoIDNMKursTeilnehmer).Anwesend);
        }

        [Fact]
        public void Loading_the_cards_takes_only_the_participants_running_cards_not_bound_to_a_course()
        {
            var t = Person(Session);
            var running = Card(Session, t, m => m.RabattInWaehrung = 10);
            Card(Session, t, m => m.RabattInWaehrung = 10, expired: true);
            Card(Session, t, m => m.RabattInWaehrung = 10, course: Course(Session));
            Card(Session, Person(Session), m => m.RabattInWaehrung = 10);
            // The static collection is replaced with a fresh one on the test session before
            // loading.
            BookingMethods.xpRabattKarte = new XPCollection<tblTarifeTeilnehmer>(Session);

            BookingMethods.LoadRabattCardForPArticipant(t);

            // Only the person's running card without a course is loaded. Expired cards,
            // course-bound cards and other people's cards are left out.
            Assert.Equal(new[] { running.AutoIDNMTeilnehmerTarife }, BookingMethods.xpRabattKarte.Select(c => c.AutoIDNMTeilnehmerTarife));
        }

        [Fact]
        public void A_booking_drops_stale_discounts_bills_third_party_cards_and_caps_unit_cards_at_the_booked_units()
        {
            InSwissCulture(() =>
            {
                var t = Person(Session);
                var main = Course(Session, DateTime.Today.AddDays(1), DateTime.Today.AddDays(8));
                var voucher = Card(Session, t, m => m.RabattInWaehrung = 99);
                voucher.GutscheinCode = "SOMMER";
                // The card's own value of 15 replaces the tariff's 99, and the card's own
                // description names it.
                voucher.abweichenderRabattkartenwert = 15;
                voucher.Save();
                // The 30 counts as a discount, and the gross 12 is billed on to the third party.
                var third = Card(Session, t, m => { m.PaymentForDuration = true; m.RabattInWaehrung = 30; m.nutze3rdParty = true; m.Betrag3rdPartyBrutto = 12; });
                // The 10-unit card is capped at the two booked dates, which together cost the
                // pool's 200.
                var units = Card(Session, t, m => { m.PaymentForSingleEvents = true; m.CountSingleEvents = 10; });
                BookingMethods.discountData.Clear();
                // A stale entry from another person is added first and must be gone after loading.
                BookingMethods.discountData.Add(new rabattItems { Description = "alt", discountItem = Card(Session, Person(Session), m => m.RabattInWaehrung = 5) });
                BookingMethods.ersterKursTag = DateTime.Today.AddDays(1);

                frmBookingSpecificationsNewPriceModel.Instance().loadForm(t, main, main.KursTimeLine, Session);

                Assert.Equal(new[] { voucher.Description + "=15", third.RefIDToTarif.Description + "=30", units.RefIDToTarif.Description + "=200" },
                    BookingMethods.discountData.Select(d => d.Description + "=" + d.DiscountOutput.ToString("0.##")));
                // Exactly one card is billed on, the third-party card, at 12.
                var billed = Assert.Single(BookingMethods.RabattKartenMitWeiterberechnung);
                Assert.Equal(12m, billed.Amount);
                Assert.Same(third, billed.Datensatz);
            });
        }

        [Fact]
        public void The_report_lists_redeemed_cards_and_cash_discounts_of_course_invoices_and_the_card_contracts()
        {
            var t = Person(Session, Unique("Report"));
            var main = Course(Session, DateTime.Today);
            var room = new tblKursortDetails(Session) { Raum = "Saal" };
            room.Save();
            main.KursRaumID = room;
            main.Save();
            // Discount cards redeemed on an instalment are stored as a serialized table with a
            // text column and an amount column.
            var cards = new DataTable("RabattkartenTabelle");
            cards.Columns.Add("RabattkartenText", typeof(string));
            cards.Columns.Add("RabattBetrag", typeof(decimal));
            cards.Rows.Add("Familienkarte", 25m);
            // One instalment carries both the card discount of 25 and a cash discount of 10 named
            // Treue.
            new tblCashTermine(Session) { ReferenzTeilnehmerTarif = Contract(Session, t, main, 0, 0), CashBetrag = 100, Rabatt = 10, RabattText = "Treue", RabattkartenSpeicher = HelperClassStreamHelper.getStringFromTabelle(cards) }.Save();
            var unused = Card(Session, t, m => m.RabattInWaehrung = 5, expired: true);

            var rows = HelperClassStreamHelper.dtMapAktivierteRabattkarten().Rows.Cast<DataRow>().Where(r => (string)r["DisplayName"] == t.DisplayName)
                .Select(r => string.Join("|", r["Rabattname"], r["VerrechnetMitKursName"], r["Bruttobetrag"], r["Rabattkarte"], r["ohneVerrechnungAbgelaufen"], r["KursORtDetailsID"]));
            // The card row and the cash row get the course name Yoga and the room id. The expired
            // unused card gets kein Kurs, 0 and location 0.
            Assert.Equal(new[] { "Familienkarte|Yoga|25|True|False|" + room.IDtblStandortDetails, "Treue|Yoga|10|False|False|" + room.IDtblStandortDetails, unused.RefIDToTarif.Description + "|kein Kurs|0|True|True|0" }, rows);
        }

        [Fact]
        public void Other_contracts_are_labelled_by_description_and_short_code_and_have_no_course_minutes()
        {
            var contract = Contract(Session, Person(Session), null, 0, 0);
            // Without a course, the label is the tariff description, with the short code added in
            // parentheses once one is set.
            contract.RefIDToTarif.tarifDefinition = tblMitgliedschaft.tarifArt.Abonnement;
            Assert.Equal("10er Karte", contract.GetProductLabel());
            contract.RefIDToTarif.InternalShortCode = "ZK";
            Assert.Equal("10er Karte (ZK)", contract.GetProductLabel());
            // Without a course, both minute totals are 0.
            Assert.Equal(0m, contract.GetTotalMinutesOfBookedCourse());
            Assert.Equal(0m, contract.GetTotalMinutesOfPresenceTimeInCourse());
        }
    }
}
