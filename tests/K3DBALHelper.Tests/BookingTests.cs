/*
 * Integration tests for course booking against a live database session. Small builders create a
 * participant, a course template with its weekly dates and a shared course tariff, and XML payment
 * method lists. The tests then run the web and desktop booking paths, the booking specification
 * form and the status and predecessor checks, and read back the rows, contract, instalments and
 * invoice that were written. Many switches are static or singleton settings, so each test resets
 * or restores the ones it changes.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using DevExpress.Xpo;
using K3Daten;
using KursOrganizer;
using Xunit;

namespace K3DBALHelper.Tests
{
    /// <summary>
    /// Each test gets its database session from the DatabaseTest base class, which is built with
    /// the shared TestEnvironment.
    /// </summary>
    public class BookingTests : DatabaseTest
    {
        public BookingTests(TestEnvironment environment) : base(environment)
        {
            // xUnit creates a new instance for every test, so calling Prepare here clears any
            // static booking flags an earlier test left set before this test runs.
            Prepare();
        }

        /// <summary>Each booking starts from the booking mask's defaults.</summary>
        internal static void Prepare()
        {
            // These are static fields, shared by every booking in the process; the
            // multiple-booking, external-payment-method and web-payment tests switch them on.
            BookingMethods.MehrfachBuchungTeilnehmer = false;
            BookingMethods.boolZahlungsmethodeExternDefiniert = false;
            BookingMethods.keineVertragsverwaltungErstellen = false;
            BookingMethods.BuchungMitSpätererRechnungslegung = false;
            BookingMethods.boolNutzeExterneBestellerID = false;
            // This flag is cleared here because the web booking test expects the booking itself to
            // consume and reset it.
            globaleWerte.Instance().setPaymentStatusFromWebBooking = false;
        }

        /// <summary>
        /// Serialises any value with XmlSerializer into a string; course templates store their
        /// payment method list in this form.
        /// </summary>
        internal static string Xml<T>(T value)
        {
            using (var w = new StringWriter())
            {
                new XmlSerializer(typeof(T)).Serialize(w, value);
                return w.ToString();
            }
        }

        internal static string Payments(params paymentItem[] items)
        {
            var list = new PaymentMethodList();
            // With no items given, the list holds a single "Bar" method with one payment, so every
            // course built without a payments argument offers one method.
            list.ClientConfiguration.AddRange(items.Length > 0 ? items : new[] { new paymentItem { NameDesZahlverfahrens = "Bar", anzahlZahlungen = 1 } });
            return Xml(list);
        }

        internal static tblTeilnehmer Person(Session s, string name = "Muster")
        {
            // Payer is set so the person can be charged directly, and each person gets a fresh
            // repGuid.
            var t = new tblTeilnehmer(s) { Vorname = "Anna", Nachname = name, Payer = true, repGuid = Guid.NewGuid().ToString() };
            t.Save();
            return t;
        }

        /// <summary>A course of a template priced netPrice (no VAT) with dates starting daysAhead days from today, one a week.</summary>
        internal static tblKursTimelineMainEntry Course(Session s, decimal netPrice = 300, int dates = 3, int daysAhead = 7, string payments = null)
        {
            // The template carries a limit of 10, a minimum of 1 and the payment list as XML. For
            // example, Course(s) creates dates at today+7, +14 and +21, each from 18:00 to 19:30,
            // and daysAhead -13 with 4 dates gives -13, -6, +1 and +8, so two dates lie in the
            // past.
            var pool = new tblKursPool(s) { KursBezeichung = Unique("Kurs"), GesamtPreis = netPrice, TeilnehmerLimit = 10, TeilnehmerMin = 1, Aktiv = true, paymentMethods = payments ?? Payments(), repGuid = Guid.NewGuid().ToString() };
            pool.Save();
            // Any tariff marked AsDefinedByCourse already in the database is reused, so repeated
            // calls share one course tariff instead of creating one per course.
            var tarif = s.Query<tblMitgliedschaft>().FirstOrDefault(m => m.AsDefinedByCourse)
                ?? new tblMitgliedschaft(s) { Description = "Kurstarif", AsDefinedByCourse = true, aktiv = true };
            tarif.Save();
            // Linking the template to the tariff lets the course be booked under that tariff.
            new tblNMKurseTarife(s) { RefToKursPool = pool, RefIDToTarif = tarif }.Save();
            // The main entry starts as feststehend and takes the template's name plus a unique
            // course number that its dates copy.
            var main = new tblKursTimelineMainEntry(s) { KursIDReftblKursPool = pool, Status = buchungsStatus.feststehend, Kursname = pool.KursBezeichung, Kursnummer = Unique("K-"), repGuid = Guid.NewGuid().ToString() };
            main.Save();
            for (int i = 0; i < dates; i++)
            {
                DateTime start = DateTime.Today.AddDays(daysAhead + 7 * i).AddHours(18);
                // Every date points both to the main entry and to the template, with the same
                // status, name and number as the main entry.
                new tblKursTimeline(s) { GuidKursID = main, KursIDReftblKursPool = pool, StartTime = start, EndTime = start.AddHours(1.5), Status = buchungsStatus.feststehend, Kursname = main.Kursname, Kursnummer = main.Kursnummer }.Save();
            }
            return main;
        }

        /// <summary>
        /// Books the person onto every date of the course through the static overload, with the
        /// global properties and fixed arguments for the rest; err receives the message text when
        /// the booking is refused.
        /// </summary>
        internal static BookingMethodsForWeb.abschlussDerBuchung Book(Session s, tblTeilnehmer t, tblKursTimelineMainEntry m, out string err, bool warteliste = false)
        {
            return BookingMethodsForWeb.addPersonToCourse(m.KursTimeLine, t, m, K3.classes.publicProperties.Instance().PropertiesClass, true, warteliste, -1, Guid.Empty,
                new List<DataRepresentationParticipantslist>(), null, "test", false, s, out err);
        }

        /// <summary>
        /// Returns every participant row of the person across all courses, waiting-list rows
        /// included.
        /// </summary>
        internal static List<tblNMKurseTeilnehmer> Rows(Session s, tblTeilnehmer t) => s.Query<tblNMKurseTeilnehmer>().Where(r => r.RefIDtblTeilnehmer.TNID == t.TNID).ToList();

        /// <summary>
        /// Returns the instalments of one contract in instalment-number order, so the first element
        /// is the first payment.
        /// </summary>
        internal static List<tblCashTermine> Cash(Session s, tblTarifeTeilnehmer c) => s.Query<tblCashTermine>().Where(x => x.ReferenzTeilnehmerTarif.AutoIDNMTeilnehmerTarife == c.AutoIDNMTeilnehmerTarife).OrderBy(x => x.zahlungsNummerTeilzahlung).ToList();

        /// <summary>
        /// Single throws if the person has no contract or more than one, so tests with a membership
        /// contract must query by course instead.
        /// </summary>
        internal static tblTarifeTeilnehmer Contract(Session s, tblTeilnehmer t) => s.Query<tblTarifeTeilnehmer>().Single(c => c.RefToTeilnehmer.TNID == t.TNID);

        [Fact]
        public void Web_booking_books_every_date_and_writes_contract_instalment_and_invoice()
        {
            var teil = Person(Session);
            var main = Course(Session, 300);
            // XpoDefault.Session is set to a different session beforehand, so the assertion after
            // the call shows that the web booking replaced it with the session passed in.
            XpoDefault.Session = globaleWerte.Instance().dbConnect.GetNewSession();

            // The instance overload takes only person, course, session and a source string, and it
            // books all three dates.
            new BookingMethodsForWeb().addPersonToCourse(teil, main, Session, "test");

            Assert.Same(Session, XpoDefault.Session);
            var rows = Rows(Session, teil);
            Assert.Equal(3, rows.Count);
            Assert.All(rows, r => Assert.True(r.Teilnehmer && r.GuidIDKurs == main.GuidKursID));
            var contract = Contract(Session, teil);
            Assert.Equal(main.GuidKursID, contract.GuidIDFromCourse.GuidKursID);
            // The single instalment and the invoice both equal the 300 net price, because the
            // template has no VAT set.
            Assert.Equal(300m, Assert.Single(Cash(Session, contract)).CashBetrag);
            var invoice = Session.Query<tblRechnungsbetrag>().Single(r => r.ReferenzTeilnehmerTarif.AutoIDNMTeilnehmerTarife == contract.AutoIDNMTeilnehmerTarife);
            Assert.Equal(300m, invoice.NettoBetrag);

            // A second web booking of the same person must leave the three rows as they are.
            new BookingMethodsForWeb().addPersonToCourse(teil, main, Session, "test");
            Assert.Equal(3, Rows(Session, teil).Count);
        }

        [Fact]
        public void A_desktop_booking_from_the_waiting_list_books_the_dates_and_removes_the_waiting_list_rows()
        {
            var teil = Person(Session);
            var main = Course(Session);
            // Each date gets a waiting-list row for the person before the booking, without the
            // Teilnehmer flag.
            foreach (var date in main.KursTimeLine)
                new tblNMKurseTeilnehmer(Session) { RefIDtblKursTimeline = date, RefIDtblTeilnehmer = teil, GuidIDKurs = main.GuidKursID, WarteListe = true }.Save();

            // warteliste: true books from the waiting list; the three existing rows are expected
            // to be converted, not added to.
            Assert.Equal(BookingMethodsForWeb.abschlussDerBuchung.erfolgt, Book(Session, teil, main, out string err, warteliste: true));

            var rows = Rows(Session, teil);
            Assert.Equal(3, rows.Count);
            Assert.All(rows, r => Assert.True(r.Teilnehmer && !r.WarteListe));
            // The person is read back by key to check that the Participant flag was set and saved.
            Assert.True(Session.GetObjectByKey<tblTeilnehmer>(teil.TNID).Participant);
        }

        [Fact]
        public void Refuses_a_second_booking_blocked_customers_companies_called_off_courses_and_foreign_dates()
        {
            var props = K3.classes.publicProperties.Instance().PropertiesClass;
            var teil = Person(Session);
            var main = Course(Session);
            string err;
            Assert.Equal(BookingMethodsForWeb.abschlussDerBuchung.erfolgt, Book(Session, teil, main, out err));
            // The same person on the same course is refused as a duplicate, and no extra rows
            // appear.
            Assert.Equal(BookingMethodsForWeb.abschlussDerBuchung.nichtErfolgt, Book(Session, teil, main, out err));
            Assert.Equal(TranslationStrings.TLS_DoppelteEintraegeunzulaessig, err);
            Assert.Equal(3, Rows(Session, teil).Count);

            var blocked = Person(Session);
            // The keyword is matched against one entry of this semicolon-separated list, here the
            // second of two.
            blocked.MultiplikatorBeschreibung = "VIP;Sperre";
            // The properties object is a shared singleton, so every setting changed here is
            // restored in a finally block for the following tests.
            props.SchluesselwortFuerKundensperrung = "Sperre";
            try
            {
                Book(Session, blocked, main, out err);
                Assert.Equal(TranslationStrings.TLS_KundehatSperrvermerkt, err);
            }
            finally { props.SchluesselwortFuerKundensperrung = string.Empty; }

            // Both the "Firma" salutation and isFirmenEintrag are set, so the person counts as a
            // company entry.
            var firma = Person(Session);
            firma.Anrede = "Firma";
            firma.isFirmenEintrag = true;
            Book(Session, firma, main, out err);
            Assert.Equal(TranslationStrings.TLS_Firmenkoennenichtgebuchtwerden, err);

            var other = Course(Session);
            // The dates of a second course are passed together with main, and the booking is
            // refused because it refers to two courses.
            Assert.Equal(BookingMethodsForWeb.abschlussDerBuchung.nichtErfolgt, BookingMethodsForWeb.addPersonToCourse(other.KursTimeLine, firma, main, props, true, false, -1, Guid.Empty,
                new List<DataRepresentationParticipantslist>(), null, "test", false, Session, out err));
            Assert.Equal(TranslationStrings.TLS_ZweiKurseimArbeitsspeicher, err);

            // The status is changed in memory only, without Save; the booking of a new person is
            // then refused with the general booking error.
            main.Status = buchungsStatus.abgesagt;
            Book(Session, Person(Session), main, out err);
            Assert.Equal(TranslationStrings.TLS_PersonhinzubuchenFehler, err);
            // Neither the blocked person nor the company may have got any participant rows.
            Assert.Empty(Rows(Session, blocked).Concat(Rows(Session, firma)));

            // One date 14 days ago makes a course that has already ended.
            var ended = Course(Session, dates: 1, daysAhead: -14);
            Book(Session, Person(Session), ended, out err);
            Assert.Equal(TranslationStrings.TLS_Kursistbeendet, err);
            // The user right for late booking of past courses lifts this refusal, and it is
            // switched off again in the finally block.
            Benutzerrechte.Instance().UserPropertiesFile.NachtraeglichesBuchenVonKursen = UserProperties.RechteInvers.aktiviert;
            try
            {
                Assert.Equal(BookingMethodsForWeb.abschlussDerBuchung.erfolgt, Book(Session, Person(Session), ended, out err));
            }
            finally
            {
                Benutzerrechte.Instance().UserPropertiesFile.NachtraeglichesBuchenVonKursen = UserProperties.RechteInvers.deaktiviert;
            }
        }

        [Fact]
        public void The_predecessor_check_needs_a_passed_test_in_a_course_of_a_predecessor_template()
        {
            var first = Course(Session);
            var next = Course(Session);
            var teil = Person(Session);
            // A template with no predecessors defined gives NothingDefiened.
            Assert.Equal(BookingMethodsForWeb.predecessorCheckState.NothingDefiened, BookingMethodsForWeb.checkPredecessorCourses(next, teil, Session));

            // The predecessor list is semicolon-separated; "x" matches no template, so only the
            // second entry counts.
            next.KursIDReftblKursPool.CoursePredecessors = "x;" + first.KursIDReftblKursPool.repGuid;
            Assert.Equal(BookingMethodsForWeb.predecessorCheckState.foundNothing, BookingMethodsForWeb.checkPredecessorCourses(next, teil, Session));

            // A contract for a course of the predecessor template without a passed test counts as
            // visited only.
            var visited = new tblTarifeTeilnehmer(Session) { RefToTeilnehmer = teil, GuidIDFromCourse = first };
            visited.Save();
            // A passed test in a course of an unrelated template does not satisfy the check, so
            // the result stays visitedButNoExamFound.
            new tblTarifeTeilnehmer(Session) { RefToTeilnehmer = teil, GuidIDFromCourse = Course(Session), passFailTest = true }.Save();
            Assert.Equal(BookingMethodsForWeb.predecessorCheckState.visitedButNoExamFound, BookingMethodsForWeb.checkPredecessorCourses(next, teil, Session));

            // Setting passFailTest on the visited contract in memory is enough to turn the result
            // into FoundPredecessor.
            visited.passFailTest = true;
            Assert.Equal(BookingMethodsForWeb.predecessorCheckState.FoundPredecessor, BookingMethodsForWeb.checkPredecessorCourses(next, teil, Session));
        }

        [Fact]
        public void A_date_at_the_limit_is_full_one_below_the_minimum_waits_and_the_course_takes_the_highest_date_state()
        {
            // Limit and minimum are both 2 on this two-date course, so a date is full at 2
            // participants and below minimum at 1.
            var main = Course(Session, dates: 2);
            main.KursIDReftblKursPool.TeilnehmerMin = 2;
            main.KursIDReftblKursPool.TeilnehmerLimit = 2;
            main.KursIDReftblKursPool.Save();
            var dates = main.KursTimeLine.OrderBy(d => d.StartTime).ToList();
            foreach (var d in dates)
            {
                d.Status = buchungsStatus.gebucht;
                d.Save();
            }
            // The first date gets two participants, the second one participant, each a new person.
            foreach (var (date, count) in new[] { (dates[0], 2), (dates[1], 1) })
                for (int i = 0; i < count; i++)
                    new tblNMKurseTeilnehmer(Session) { RefIDtblKursTimeline = date, RefIDtblTeilnehmer = Person(Session), GuidIDKurs = main.GuidKursID, Teilnehmer = true }.Save();

            main.Status = buchungsStatus.wirdDurchgeführt;
            // With the status change setting off, the call still returns true but leaves the first
            // date not marked full.
            Assert.True(BookingMethodsForWeb.changeKursStatus(main, dates, Session));
            Assert.False(dates[0].isFull);
            var props = K3.classes.publicProperties.Instance().PropertiesClass;
            props.KursBuchungStatusAenderungBeiWirdStattfinden = CProperties.kursbuchungStatusAenderung.aktiviert;
            try
            {
                // With the setting on, the call writes the full flag and a status for every date
                // and for the course.
                Assert.True(BookingMethodsForWeb.changeKursStatus(main, dates, Session));
            }
            finally
            {
                props.KursBuchungStatusAenderungBeiWirdStattfinden = CProperties.kursbuchungStatusAenderung.deaktiviert;
            }

            // Reload reads the saved values back, so the assertions check what was written rather
            // than the objects in memory.
            dates.ForEach(d => Session.Reload(d));
            Assert.True(dates[0].isFull);
            Assert.Equal(buchungsStatus.gebucht, dates[0].Status);
            Assert.False(dates[1].isFull);
            // One participant below the minimum of 2 puts the second date on Warteliste.
            Assert.Equal(buchungsStatus.Warteliste, dates[1].Status);
            Session.Reload(main);
            Assert.True(main.isFull);
            // The course takes the highest date status by enum order, and it counts as full
            // because one of its dates is.
            Assert.Equal(dates.Max(d => d.Status), main.Status);
        }

        [Fact]
        public void The_booking_specification_takes_the_active_dates_the_gross_price_and_the_first_method_without_account()
        {
            var teil = Person(Session);
            // Lastschrift is listed first but needs an account, which this person lacks, so the
            // form is expected to choose Rechnung.
            var main = Course(Session, 300, payments: Payments(new paymentItem { NameDesZahlverfahrens = "Lastschrift", anzahlZahlungen = 1, KontoRequired = true }, new paymentItem { NameDesZahlverfahrens = "Rechnung", anzahlZahlungen = 1 }));
            // With 8.1% VAT on 300 net the gross is 300 × 1.081 = 324.3, and the VAT part is 24.3.
            main.KursIDReftblKursPool.UmsatzsteuerWert = 8.1m;
            // The latest date is made inactive, so only two of the three dates are selected.
            var inaktiv = main.KursTimeLine.OrderBy(d => d.StartTime).Last();
            inaktiv.Status = buchungsStatus.inaktiv;
            inaktiv.Save();
            // The form reads this static first course day, so it is set before loadForm.
            BookingMethods.ersterKursTag = DateTime.Today;

            // loadForm fills the static booking fields that the assertions below read: selected
            // dates, payer, amounts, payment method and price text.
            frmBookingSpecificationsNewPriceModel.Instance().loadForm(teil, main, main.KursTimeLine, Session);

            Assert.Equal(2, BookingMethods.xpSelectedTimeLine.Count);
            Assert.DoesNotContain(inaktiv, BookingMethods.xpSelectedTimeLine);
            Assert.Same(teil, BookingMethods.BestellerID);
            Assert.Equal(324.3m, BookingMethods.EndBetragBrutto);
            Assert.Equal(24.3m, BookingMethods.EndBetragEnthalteneUST);
            Assert.Equal("Rechnung", BookingMethods.selectedZahlart.NameDesZahlverfahrens);
            Assert.Contains("Gesamtbetrag", HelperClassStreamHelper.txtPreisAnzeige);
            // The price text shows the gross total with two decimals.
            Assert.Contains("324.30", HelperClassStreamHelper.txtPreisAnzeige);
        }

        [Fact]
        public void Committing_with_a_debit_method_writes_the_contract_a_debit_instalment_from_the_account_and_the_invoice()
        {
            var teil = Person(Session);
            // The person's account supplies the IBAN that the debit instalment is expected to
            // carry.
            new tblKonto(Session) { RefTotblTeilnehmerKTO = teil, IBANCode = "CH9300762011623852957", KontoInhaber = "Anna Muster" }.Save();
            var main = Course(Session, 300, payments: Payments(new paymentItem { NameDesZahlverfahrens = "Rechnung", anzahlZahlungen = 1 }, new paymentItem { NameDesZahlverfahrens = "Lastschrift", anzahlZahlungen = 1, KontoRequired = true }));
            BookingMethods.ersterKursTag = DateTime.Today;
            var form = frmBookingSpecificationsNewPriceModel.Instance();
            form.loadForm(teil, main, main.KursTimeLine, Session);
            // Setting the method externally after loadForm overrides the form's choice of the
            // first listed method, Rechnung, so the commit uses Lastschrift.
            BookingMethods.boolZahlungsmethodeExternDefiniert = true;
            BookingMethods.Zahlungsmethode = "Lastschrift";

            // simpleButton1_Click commits the booking and writes the contract, the instalments and
            // the invoice.
            form.simpleButton1_Click(Session);

            var contract = Contract(Session, teil);
            Assert.Equal(main.GuidKursID, contract.GuidIDFromCourse.GuidKursID);
            // The contract ends on the day of the last course date.
            Assert.Equal(main.KursTimeLine.Max(d => d.StartTime).Date, contract.ToDate);
            Assert.Equal("Lastschrift", contract.paymentMethod);
            var cash = Assert.Single(Cash(Session, contract));
            Assert.Equal(300m, cash.CashBetrag);
            Assert.False(cash.Barzahlung);
            Assert.Equal("CH9300762011623852957", cash.IBANKunde);
            // The booking notes carry the customer number, and the contract id with the instalment
            // position as (0/1) for the single payment.
            Assert.Equal("KDNR " + teil.TNID, cash.Buchungsvermerk1);
            Assert.Equal("BNr " + contract.AutoIDNMTeilnehmerTarife + " (0/1)", cash.Buchungsvermerk2);
            // The instalment group number equals the static multiple-booking cash number the
            // booking used.
            Assert.Equal(BookingMethods.MehrfachbuchungCashNummer, cash.GroupForSummaryInt);
            var invoice = Session.Query<tblRechnungsbetrag>().Single(r => r.ReferenzTeilnehmerTarif.AutoIDNMTeilnehmerTarife == contract.AutoIDNMTeilnehmerTarife);
            Assert.Equal(300m, invoice.NettoBetrag);
            Assert.Equal("Lastschrift", invoice.Zahlungsart);
            Assert.False(invoice.Bareinnahme);
        }

        [Fact]
        public void A_booking_of_some_dates_books_and_charges_only_those_and_the_contract_spans_them()
        {
            var teil = Person(Session);
            var main = Course(Session, 300, dates: 4);
            // LoadingEnabled false keeps the XPO collection from loading every date from the
            // database, so it holds only the two dates added next.
            var chosen = new XPCollection<tblKursTimeline>(Session) { LoadingEnabled = false };
            // The second and third of four weekly dates are chosen.
            chosen.AddRange(main.KursTimeLine.OrderBy(d => d.StartTime).Skip(1).Take(2));

            Assert.Equal(BookingMethodsForWeb.abschlussDerBuchung.erfolgt, BookingMethodsForWeb.addPersonToCourse(chosen, teil, main, K3.classes.publicProperties.Instance().PropertiesClass,
                true, false, -1, Guid.Empty, new List<DataRepresentationParticipantslist>(), null, "test", false, Session, out string err));

            Assert.Equal(chosen.Select(d => d.AutoIDKursDates).OrderBy(i => i), Rows(Session, teil).Select(r => r.RefIDtblKursTimeline.AutoIDKursDates).OrderBy(i => i));
            var contract = Contract(Session, teil);
            Assert.Equal(chosen.Min(d => d.StartTime).Date, contract.FromDate);
            Assert.Equal(chosen.Max(d => d.StartTime).Date, contract.ToDate);
            // Two of four dates cost 300 × 2 / 4 = 150, so the charge is expected to be prorated
            // here without any late-entry setting.
            Assert.Equal(150m, Assert.Single(Cash(Session, contract)).CashBetrag);
        }

        [Theory]
        [InlineData(CProperties.kursPreisAnpassungBeiSpaeteinstieg.KeinePreisAnpassung, 300)]
        [InlineData(CProperties.kursPreisAnpassungBeiSpaeteinstieg.PreisAnpassen, 150)]
        [InlineData(CProperties.kursPreisAnpassungBeiSpaeteinstieg.immerKomplettenBetragBerechnen, 300)]
        public void A_late_entry_books_the_dates_still_to_come_and_adjusts_the_price_as_set(CProperties.kursPreisAnpassungBeiSpaeteinstieg mode, decimal price)
        {
            var props = K3.classes.publicProperties.Instance().PropertiesClass;
            var teil = Person(Session);
            // Dates fall at -13, -6, +1 and +8 days, so only the last two are still to come.
            var main = Course(Session, 300, dates: 4, daysAhead: -13);
            props.kursbuchungPreisAnpassungSpaeteinstieg = mode;
            try
            {
                // The late-entry price mode is restored in finally because the properties object
                // is shared.
                Assert.Equal(BookingMethodsForWeb.abschlussDerBuchung.erfolgt, Book(Session, teil, main, out string err));
            }
            finally { props.kursbuchungPreisAnpassungSpaeteinstieg = CProperties.kursPreisAnpassungBeiSpaeteinstieg.KeinePreisAnpassung; }

            Assert.All(Rows(Session, teil), r => Assert.True(r.RefIDtblKursTimeline.StartTime > DateTime.Today));
            Assert.Equal(2, Rows(Session, teil).Count);
            // Only PreisAnpassen charges the prorated 300 × 2 / 4 = 150; the other two modes
            // charge the full 300.
            Assert.Equal(price, Assert.Single(Cash(Session, Contract(Session, teil))).CashBetrag);
        }

        [Fact]
        public void A_booking_under_a_running_membership_of_the_course_is_billed_by_it_without_instalments_or_invoice()
        {
            var teil = Person(Session);
            var main = Course(Session, 300);
            // A membership tariff with a base price of 50 is linked to the template, so the course
            // can be booked under it.
            var abo = new tblMitgliedschaft(Session) { Description = "Abo", aktiv = true, BasePrice = 50 };
            abo.Save();
            new tblNMKurseTarife(Session) { RefToKursPool = main.KursIDReftblKursPool, RefIDToTarif = abo }.Save();
            // The running membership contract covers today for one year.
            var membership = new tblTarifeTeilnehmer(Session) { RefToTeilnehmer = teil, RefIDToTarif = abo, FromDate = DateTime.Today, ToDate = DateTime.Today.AddYears(1) };
            membership.Save();
            BookingMethods.ersterKursTag = DateTime.Today;
            var form = frmBookingSpecificationsNewPriceModel.Instance();
            form.loadForm(teil, main, main.KursTimeLine, Session);
            // The membership id is set after loadForm so the commit bills the booking through that
            // membership.
            BookingMethods.IDMitgliedschaft = abo.AutoIDMitgliedschaft;

            form.simpleButton1_Click(Session);

            // The person now has two contracts, so this query keeps the one tied to a course
            // instead of using Contract.
            var contract = Session.Query<tblTarifeTeilnehmer>().Single(c => c.RefToTeilnehmer.TNID == teil.TNID && c.GuidIDFromCourse != null);
            Assert.True(contract.DurchMitgliedschaftAbgerechnet);
            // The course contract points through VerrechnungsID to the membership contract that
            // pays for it.
            Assert.Equal(membership.AutoIDNMTeilnehmerTarife, contract.VerrechnungsID.AutoIDNMTeilnehmerTarife);
            Assert.Empty(Cash(Session, contract));
            Assert.Empty(Session.Query<tblRechnungsbetrag>().Where(r => r.ReferenzTeilnehmerTarif.AutoIDNMTeilnehmerTarife == contract.AutoIDNMTeilnehmerTarife));
        }

        [Fact]
        public void The_bookings_of_a_multiple_booking_share_the_instalment_group_of_the_first()
        {
            var main = Course(Session, 100);
            var first = Person(Session);
            var second = Person(Session);
            // In multiple-booking mode the running counter starts at 0 and rises with each
            // booking.
            BookingMethods.MehrfachBuchungTeilnehmer = true;
            BookingMethods.MehrfachBuchungLaufendeNummer = 0;
            Book(Session, first, main, out string err);
            Book(Session, second, main, out err);

            var a = Assert.Single(Cash(Session, Contract(Session, first)));
            var b = Assert.Single(Cash(Session, Contract(Session, second)));
            // Both bookings share the instalment group number of the first booking.
            Assert.Equal(a.GroupForSummaryInt, b.GroupForSummaryInt);
            // Two bookings in multiple-booking mode leave the counter at 2.
            Assert.Equal(2, BookingMethods.MehrfachBuchungLaufendeNummer);

            BookingMethods.MehrfachBuchungTeilnehmer = false;
            var third = Person(Session);
            Book(Session, third, main, out err);
            // Once multiple-booking mode is off, the next booking gets a new and higher group
            // number.
            Assert.True(Assert.Single(Cash(Session, Contract(Session, third))).GroupForSummaryInt > a.GroupForSummaryInt);
        }

        [Fact]
        public void A_web_booking_takes_the_method_paid_online_and_debits_the_account_for_it()
        {
            var teil = Person(Session);
            new tblKonto(Session) { RefTotblTeilnehmerKTO = teil, IBANCode = "CH9300762011623852957" }.Save();
            var main = Course(Session, 300, payments: Payments(new paymentItem { NameDesZahlverfahrens = "Rechnung", anzahlZahlungen = 1 }, new paymentItem { NameDesZahlverfahrens = "Lastschrift", anzahlZahlungen = 1, KontoRequired = true }));
            // The web booking is told which method was paid online, here a debit method that needs
            // an account.
            globaleWerte.Instance().setPaymentStatusFromWebBooking = true;
            globaleWerte.Instance().paymentItemFromWebBooking = new paymentItem { NameDesZahlverfahrens = "Lastschrift", anzahlZahlungen = 1, KontoRequired = true };

            new BookingMethodsForWeb().addPersonToCourse(teil, main, Session, "web");

            // The booking consumes the online payment flag and clears it.
            Assert.False(globaleWerte.Instance().setPaymentStatusFromWebBooking);
            var cash = Assert.Single(Cash(Session, Contract(Session, teil)));
            Assert.Equal("Lastschrift", cash.Zahlart);
            Assert.False(cash.Barzahlung);
            // The IBAN is taken from the person's account, as in the desktop debit booking.
            Assert.Equal("CH9300762011623852957", cash.IBANKunde);
        }

        [Fact]
        public void The_invoice_of_a_course_booking_has_the_number_of_its_instalments_and_the_next_booking_a_new_one()
        {
            var props = K3.classes.publicProperties.Instance().PropertiesClass;
            var main = Course(Session, 100);
            var first = Person(Session);
            var second = Person(Session);
            // Even with the mode set to Keine_Rechnung, each course booking gets an invoice with a
            // number.
            props.Rechnungsmodus = CProperties.Rechnungsstellungsmodus.Keine_Rechnung;
            // Turning on the prefix text with "RE-" makes the expected process id "RE-" followed
            // by the invoice number.
            props.TextVorRechnungsnummer = CProperties.RechnungsnummerPlusText.ja;
            props.DerTextVorRechnungsnummer = "RE-";
            try
            {
                Book(Session, first, main, out string err);
                Book(Session, second, main, out err);
            }
            finally
            {
                props.Rechnungsmodus = CProperties.Rechnungsstellungsmodus.Rechnung;
                props.TextVorRechnungsnummer = default(CProperties.RechnungsnummerPlusText);
            }

            int[] numbers = new[] { first, second }.Select(t =>
            {
                var contract = Contract(Session, t);
                var invoice = Session.Query<tblRechnungsbetrag>().Single(r => r.ReferenzTeilnehmerTarif.AutoIDNMTeilnehmerTarife == contract.AutoIDNMTeilnehmerTarife);
                // The invoice number equals the group number of the booking's single instalment.
                Assert.Equal(Assert.Single(Cash(Session, contract)).GroupForSummaryInt, invoice.FortlaufendeRENumb);
                Assert.True(invoice.Processed);
                Assert.Equal("RE-" + invoice.FortlaufendeRENumb, invoice.ProcessID);
                return invoice.FortlaufendeRENumb;
            }).ToArray();
            // The second booking gets a higher invoice number than the first.
            Assert.True(numbers[1] > numbers[0]);
        }

        [Fact]
        public void The_price_adds_the_one_time_fee_and_the_selected_extra_costs_and_the_instalment_carries_them()
        {
            var teil = Person(Session);
            var main = Course(Session, 300);
            // A one-time net fee of 20 named "Material" is added to the template.
            main.KursIDReftblKursPool.EinmalBetragNetto = 20;
            main.KursIDReftblKursPool.EinmalBetragText = "Material";
            var extras = HelperClassStreamHelper.createExtraKostenTabelle(true);
            // One extra-cost row named "Lehrbuch" is added to the table, marked for use.
            extras.Rows.Add("Lehrbuch", 10m, 10m, 0m, 20m, 2m, true, 20m, "", "", false);
            // The extra-cost table is stored on the main entry as a string.
            main.ExtraKostenTabelle = HelperClassStreamHelper.getStringFromExtraKostenTabelle(extras);
            // Both flags are set so the booking adds the one-time fee and the extra costs.
            main.useEinmalkostenBeiBuchung = true;
            main.useExtrakostenTabelleBeiBuchung = true;
            main.Save();

            Book(Session, teil, main, out string err);

            // 300 course price plus the 20 one-time fee plus 20 from the Lehrbuch row gives 340.
            Assert.Equal(340m, BookingMethods.EndBetragBrutto);
            Assert.Contains("Material", HelperClassStreamHelper.txtPreisAnzeige);
            Assert.Contains("Lehrbuch", HelperClassStreamHelper.txtPreisAnzeige);
            var cash = Assert.Single(Cash(Session, Contract(Session, teil)));
            Assert.Equal(340m, cash.CashBetrag);
            // The instalment records the one-time fee and its text separately, and it keeps a copy
            // of the extra-cost table.
            Assert.Equal(20m, cash.SockelBetragNetto);
            Assert.Equal("Material", cash.SockelBetragText);
            Assert.Contains("Lehrbuch", cash.ExtraKostenTabelle);
        }

        [Theory]
        [InlineData(CProperties.kursbuchungTerminBuchungBeiSpaetEinstieg.ausgewaehlteTermineWirdStattfindenBuchen, BookingMethodsForWeb.abschlussDerBuchung.erfolgt)]
        [InlineData(CProperties.kursbuchungTerminBuchungBeiSpaetEinstieg.erstenTerminBuchen, BookingMethodsForWeb.abschlussDerBuchung.nichtErfolgt)]
        public void Bookings_of_past_dates_only_count_as_duplicates_when_all_dates_are_booked(CProperties.kursbuchungTerminBuchungBeiSpaetEinstieg mode, BookingMethodsForWeb.abschlussDerBuchung result)
        {
            var props = K3.classes.publicProperties.Instance().PropertiesClass;
            var teil = Person(Session);
            // Dates fall at -13, -6, +1 and +8 days, and the person is already booked on the two
            // past dates.
            var main = Course(Session, 100, dates: 4, daysAhead: -13);
            foreach (var past in main.KursTimeLine.Where(d => d.StartTime < DateTime.Today))
                new tblNMKurseTeilnehmer(Session) { RefIDtblKursTimeline = past, RefIDtblTeilnehmer = teil, GuidIDKurs = main.GuidKursID, Teilnehmer = true }.Save();
            props.KursBuchungsOptionSpaeteinstiegTermineBelegen = mode;
            try
            {
                // Booking only the selected dates still to come succeeds, while erstenTerminBuchen
                // is refused.
                Assert.Equal(result, Book(Session, teil, main, out string err));
            }
            finally { props.KursBuchungsOptionSpaeteinstiegTermineBelegen = CProperties.kursbuchungTerminBuchungBeiSpaetEinstieg.ausgewaehlteTermineWirdStattfindenBuchen; }
        }
    }
}
