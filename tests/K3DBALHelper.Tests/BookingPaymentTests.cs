/*
 * Database tests of booking tariffs and course contracts into payment entries (cash) through
 * BookingMethods, its static fields and frmBookingSpecificationsNewPriceModel. They check amounts,
 * due dates, instalment numbering, invoice group numbers and the payer's account. Many inputs are
 * static fields or the shared PropertiesClass, so each test sets the fields it relies on. Dispose,
 * which xUnit calls after each test, sets the changed properties to fixed values. Person,
 * Contract, Cash, Course and Payments come from BookingTests.
 */
using System;
using System.Data;
using System.Linq;
using K3Daten;
using KursOrganizer;
using Xunit;
using static K3DBALHelper.Tests.BookingTests;

namespace K3DBALHelper.Tests
{
    public class BookingPaymentTests : DatabaseTest, IDisposable
    {
        /// <summary>
        /// This is the process-wide PropertiesClass, not a copy, so changes here reach every later
        /// test until Dispose resets them.
        /// </summary>
        private readonly CProperties props = K3.classes.publicProperties.Instance().PropertiesClass;

        public BookingPaymentTests(TestEnvironment environment) : base(environment)
        {
            Prepare();
        }

        public void Dispose()
        {
            props.BankeinzugEinmalzahlungTageImVorraus = 0;
            props.RegelZurTeilzahlungsErzeugung = CProperties.teilzahlungsRegelRechnungsnummerErzeugung._keine_neue_Rechnung;
            frmBookingSpecificationsNewPriceModel.Instance().boolShareWithTarif = false;
        }

        /// <summary>
        /// Saves an active tariff billed per duration of `days` days, with a unique description and
        /// the given payment methods.
        /// </summary>
        private tblMitgliedschaft Tarif(decimal price, int days, params paymentItem[] methods)
        {
            var mit = new tblMitgliedschaft(Session) { Description = Unique("Abo"), aktiv = true, BasePrice = price, PaymentForDuration = true, PaymentDuration = days, repGuid = Guid.NewGuid().ToString(), paymentMethods = Payments(methods) };
            mit.Save();
            return mit;
        }

        /// <summary>
        /// Builds one Date row per day offset from today. For example, (10, 40, 70) gives three due
        /// dates 30 days apart.
        /// </summary>
        private static DataTable Termine(params int[] days)
        {
            var dt = new DataTable("Termine");
            dt.Columns.Add("Date", typeof(DateTime));
            foreach (int d in days)
                dt.Rows.Add(DateTime.Today.AddDays(d));
            return dt;
        }

        /// <summary>
        /// Saves a course contract starting daysAhead days from today. The person is both
        /// participant and orderer (Besteller).
        /// </summary>
        private tblTarifeTeilnehmer CourseContract(tblTeilnehmer teil, int daysAhead)
        {
            var c = new tblTarifeTeilnehmer(Session) { RefToTeilnehmer = teil, Besteller = teil, GuidIDFromCourse = Course(Session), FromDate = DateTime.Today.AddDays(daysAhead) };
            c.Save();
            return c;
        }

        [Fact]
        public void The_booking_server_books_a_tariff_for_whole_months_with_its_instalment_and_only_once()
        {
            var teil = Person(Session);
            var bar = new paymentItem { NameDesZahlverfahrens = "Bar", anzahlZahlungen = 1 };
            var mit = Tarif(120, 90, bar);
            // The start is 10 March of next year, so the expected end of 31 May falls in the same
            // year.
            var start = new DateTime(DateTime.Today.Year + 1, 3, 10);
            BookingMethods.DefinedByCourse = false;
            // PreisNetto is set to 999, yet the payment entry is 120, so the amount must come from
            // the tariff's BasePrice.
            BookingMethods.PreisNetto = 999;

            BookingMethods.bookPersonMembership(mit, teil, start, bar, true, "Web", teil.repGuid);
            // The second identical call must add nothing. Contract and Assert.Single below fail if
            // a second contract or payment exists.
            BookingMethods.bookPersonMembership(mit, teil, start, bar, true, "Web", teil.repGuid);

            var contract = Contract(Session, teil);
            Assert.Equal(start, contract.FromDate);
            // The period ends at the end of May, a month end, while CountDatesLeft keeps the
            // tariff's 90 days.
            Assert.Equal(new DateTime(start.Year, 5, 31), contract.ToDate);
            Assert.Equal(90, contract.CountDatesLeft);
            Assert.Equal(teil.TNID, contract.Besteller.TNID);
            Assert.Equal("Bar", contract.paymentMethod);
            var cash = Assert.Single(Cash(Session, contract));
            Assert.Equal(120m, cash.CashBetrag);
            Assert.Equal(120m, cash.OriginalNetto);
            Assert.True(cash.Barzahlung);
            // A cash booking falls due on the booking day, not on the tariff start.
            Assert.Equal(DateTime.Today, cash.Ausfuehrungstermin);
        }

        [Fact]
        public void Tariff_instalments_with_lead_days_fall_due_before_the_start_and_then_every_30_days()
        {
            var teil = Person(Session);
            var quartal = new paymentItem { NameDesZahlverfahrens = "Quartal", anzahlZahlungen = 2, TerminGroup = "Quarter" };
            var mit = Tarif(200, 182, quartal);
            // With 5 lead days, the first instalment falls due 5 days before the start.
            props.BankeinzugEinmalzahlungTageImVorraus = 5;

            BookingMethods.bookPersonMembership(mit, teil, DateTime.Today.AddDays(60), quartal, true, "Web", teil.repGuid);

            var contract = Contract(Session, teil);
            // 182 days are booked as six months: today+60, plus 6 months, minus 1 day.
            Assert.Equal(DateTime.Today.AddDays(60).AddMonths(6).AddDays(-1), contract.ToDate);
            var cash = Cash(Session, contract);
            Assert.Equal(new[] { 100m, 100m }, cash.Select(c => c.CashBetrag));
            // 200 split into 2 gives 100 each. The due dates are 60 − 5 = 55, then 55 + 30 = 85.
            Assert.Equal(new[] { DateTime.Today.AddDays(55), DateTime.Today.AddDays(85) }, cash.Select(c => c.Ausfuehrungstermin));
        }

        [Fact]
        public void A_tariff_shared_with_the_course_booking_runs_a_year_is_invoiced_under_the_group_number_and_is_not_booked_twice()
        {
            var teil = Person(Session);
            var main = Course(Session, 100);
            var jahr = Tarif(100, 365);
            var form = frmBookingSpecificationsNewPriceModel.Instance();
            // Both the first course day and the start are today. That fixes the expected tariff
            // end below at exactly one year later.
            BookingMethods.ersterKursTag = DateTime.Today;
            BookingMethods.getStartDate = DateTime.Today;
            form.loadForm(teil, main, main.KursTimeLine, Session);
            form.boolShareWithTarif = true;
            BookingMethods.Mit = jahr;

            // Books the course with boolShareWithTarif set, then books the tariff. The Single
            // queries below fail if either is booked twice.
            form.simpleButton1_Click(Session);
            form.bookPersonMembership(jahr, teil, true, Session);

            // A 365-day tariff shared with the course booking is expected to end on today's date
            // next year.
            var tarif = Session.Query<tblTarifeTeilnehmer>().Single(c => c.RefToTeilnehmer.TNID == teil.TNID && c.RefIDToTarif.AutoIDMitgliedschaft == jahr.AutoIDMitgliedschaft);
            Assert.Equal(DateTime.Today.AddYears(1), tarif.ToDate);
            var cash = Assert.Single(Cash(Session, tarif));
            Assert.Equal(100m, cash.CashBetrag);
            var invoice = Session.Query<tblRechnungsbetrag>().Single(r => r.ReferenzTeilnehmerTarif.AutoIDNMTeilnehmerTarife == tarif.AutoIDNMTeilnehmerTarife);
            // The tariff's invoice carries the group number of the multiple booking, not its own
            // running number.
            Assert.Equal(BookingMethods.MehrfachbuchungRechungsGruppenNummer, invoice.FortlaufendeRENumb);
            var course = Session.Query<tblTarifeTeilnehmer>().Single(c => c.RefToTeilnehmer.TNID == teil.TNID && c.GuidIDFromCourse != null);
            // The course contract settles against the tariff contract through VerrechnungsID.
            Assert.Equal(tarif.AutoIDNMTeilnehmerTarife, course.VerrechnungsID.AutoIDNMTeilnehmerTarife);
        }

        /// <summary>
        /// Under the "no new invoice" rule all three instalments share group 700. Under the
        /// per-instalment rule they get 700, 701 and 702.
        /// </summary>
        [Theory]
        [InlineData(CProperties.teilzahlungsRegelRechnungsnummerErzeugung._keine_neue_Rechnung, 0, 0, 0)]
        [InlineData(CProperties.teilzahlungsRegelRechnungsnummerErzeugung._neue_Rechnungserzeugung_pro_Zahlungssatz, 0, 1, 2)]
        public void Instalments_split_the_amount_put_the_base_fee_on_the_first_and_number_their_invoices_by_rule(CProperties.teilzahlungsRegelRechnungsnummerErzeugung rule, int g0, int g1, int g2)
        {
            var teil = Person(Session);
            new tblKonto(Session) { RefTotblTeilnehmerKTO = teil, IBANCode = "CH93" }.Save();
            var contract = CourseContract(teil, 10);
            var rate = new paymentItem { NameDesZahlverfahrens = "Rate", anzahlZahlungen = 3 };
            props.RegelZurTeilzahlungsErzeugung = rule;

            // Among the arguments are 700 as the group number, 330 as the amount and 30 as the
            // base fee.
            var cash = BookingMethods.ZahlungsstromBuchen(contract, Termine(10, 40, 70), contract.GuidIDFromCourse, rate, HelperClassStreamHelper.createExtraKostenTabelle(true), new DataTable("RabattkartenTabelle"),
                HelperClassStreamHelper.createdtUmsatzsteuer(), props, "tester", "Preis", "", "Grundgebühr", 700, teil, teil, null, 330, 30, 0, 330, 0, 0, 0, false, false, false, false, false, "w");

            // 330 − 30 = 300 is split into 3 × 100, and the 30 base fee is added to the first:
            // 130, 100, 100.
            Assert.Equal(new[] { 130m, 100m, 100m }, cash.Select(c => c.CashBetrag));
            Assert.Equal(new[] { 700 + g0, 700 + g1, 700 + g2 }, cash.Select(c => c.GroupForSummaryInt));
            Assert.Equal(new[] { 10, 40, 70 }.Select(d => DateTime.Today.AddDays(d)), cash.Select(c => c.Ausfuehrungstermin));
            // Each entry is labelled with the contract id and its zero-based instalment, e.g. "BNr
            // 5 (0/3)" to "BNr 5 (2/3)".
            Assert.Equal(Enumerable.Range(0, 3).Select(i => "BNr " + contract.AutoIDNMTeilnehmerTarife + " (" + i + "/3)"), cash.Select(c => c.Buchungsvermerk2));
            // The IBAN comes from the tblKonto saved for the participant, who here also pays.
            Assert.All(cash, c => Assert.Equal("CH93", c.IBANKunde));
            Assert.Equal(3, Cash(Session, contract).Count);
        }

        [Fact]
        public void Discount_cards_are_divided_over_the_instalments_also_where_the_decimal_separator_is_a_comma()
        {
            var teil = Person(Session);
            var contract = CourseContract(teil, 10);
            contract.GuidIDFromCourse.KursRaumID = Plan.Room(Session);
            contract.GuidIDFromCourse.Save();
            var karten = new DataTable("RabattkartenTabelle");
            karten.Columns.Add("RabattkartenText", typeof(string));
            karten.Columns.Add("RabattBetrag", typeof(decimal));
            karten.Rows.Add("Karte", 90.5m);
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // Under de-DE, 90.5 prints as "90,5". Any step that formats and parses the share must
            // still give 90.5 / 3.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                BookingMethods.ZahlungsstromBuchen(contract, Termine(10, 40, 70), contract.GuidIDFromCourse, new paymentItem { NameDesZahlverfahrens = "Rate", anzahlZahlungen = 3 }, HelperClassStreamHelper.createExtraKostenTabelle(true), karten,
                    HelperClassStreamHelper.createdtUmsatzsteuer(), props, "tester", "Preis", "", "Grundgebühr", 700, teil, teil, null, 330, 30, 0, 330, 0, 0, 0, true, false, false, false, false, "w");
            }
            finally
            {
                // Restores the thread culture even if the booking throws, since xUnit may run the
                // next test on this thread.
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }

            // The discount row itself is changed in place to the per-instalment share.
            Assert.Equal(90.5m / 3, (decimal)karten.Rows[0]["RabattBetrag"]);
        }

        /// <summary>
        /// This overload takes the amounts, discount and cash flags from BookingMethods' static
        /// fields, so all of them are set first.
        /// </summary>
        [Fact]
        public void The_single_posting_dates_instalments_by_lead_days_and_marks_only_the_first_as_paid_in_cash()
        {
            var teil = Person(Session);
            var contract = CourseContract(teil, 40);
            props.BankeinzugEinmalzahlungTageImVorraus = 5;
            BookingMethods.BereitsAbgerechnet = false;
            BookingMethods.EndBetragBrutto = 90;
            BookingMethods.PreisSockelBetragBruttoNachAuswahl = 0;
            BookingMethods.Rabatt = 0;
            BookingMethods.Bareinnahme = true;
            // Because cash was received, only the first instalment is marked processed, as the
            // third assertion below checks.
            BookingMethods.BarGeldErhalten = true;
            BookingMethods.MehrfachbuchungCashNummer = 900;
            BookingMethods.dtExtraKosten = HelperClassStreamHelper.createExtraKostenTabelle(true);
            BookingMethods.dtRabattkartenTabelle = new DataTable("RabattkartenTabelle");
            BookingMethods.dtUmsatzsteuer = HelperClassStreamHelper.createdtUmsatzsteuer();

            BookingMethods.ZahlungsstromBuchen(contract, null, contract.GuidIDFromCourse, new paymentItem { NameDesZahlverfahrens = "Bar", anzahlZahlungen = 3 }, null);

            var cash = Cash(Session, contract);
            Assert.Equal(new[] { 30m, 30m, 30m }, cash.Select(c => c.CashBetrag));
            // The course starts in 40 days with 5 lead days, so the first is due at 35, then every
            // 30 days: 65 and 95.
            Assert.Equal(new[] { 35, 65, 95 }.Select(d => DateTime.Today.AddDays(d)), cash.Select(c => c.Ausfuehrungstermin));
            Assert.Equal(new[] { true, false, false }, cash.Select(c => c.isProcessedCashTermine));
            // EndBetragBrutto 90 over 3 instalments gives 30 each, all grouped under
            // MehrfachbuchungCashNummer 900.
            Assert.All(cash, c => Assert.True(c.Barzahlung && c.GroupForSummaryInt == 900));
        }

        [Fact]
        public void A_SEPA_instalment_of_a_course_contract_takes_the_price_and_the_payers_account()
        {
            var teil = Person(Session);
            var payer = Person(Session, "Zahler");
            new tblKonto(Session) { RefTotblTeilnehmerKTO = payer, IBANCode = "DE02120300000000202051" }.Save();
            var contract = CourseContract(teil, 10);
            // The payer differs from the participant. Account, orderer and booking note must all
            // follow the payer.
            contract.Besteller = payer;
            BookingMethods.Bareinnahme = false;
            BookingMethods.Rabatt = 0;

            // The contract's own overload returns the entry it created. 99 is the amount and 555
            // the group number.
            var cash = contract.ZahlungsstromBuchen(null, contract.GuidIDFromCourse, new paymentItem { NameDesZahlverfahrens = "SEPA", anzahlZahlungen = 1, isSEPABased = true }, 99, 555);

            Assert.Equal(99m, cash.CashBetrag);
            Assert.Equal(555, cash.GroupForSummaryInt);
            Assert.Equal("DE02120300000000202051", cash.IBANKunde);
            Assert.Equal("KDNR " + payer.TNID, cash.Buchungsvermerk1);
            Assert.Equal(payer.TNID, cash.Besteller.TNID);
            Assert.Equal("SEPA", cash.Zahlart);
            // The returned entry is the one stored, and it is the contract's only payment.
            Assert.Equal(cash.AutoIDCashTermin, Assert.Single(Cash(Session, contract)).AutoIDCashTermin);
        }

        [Fact]
        public void A_course_contract_in_three_instalments_gets_an_entry_for_each()
        {
            var teil = Person(Session);
            var contract = CourseContract(teil, 10);
            BookingMethods.Bareinnahme = true;
            BookingMethods.Rabatt = 0;
            BookingMethods.dtExtraKosten = HelperClassStreamHelper.createExtraKostenTabelle(true);
            BookingMethods.dtRabattkartenTabelle = new DataTable("RabattkartenTabelle");
            BookingMethods.dtUmsatzsteuer = HelperClassStreamHelper.createdtUmsatzsteuer();

            // With three dates, the method still returns a single entry, which is the first
            // instalment (number 0).
            var cash = contract.ZahlungsstromBuchen(Termine(10, 40, 70), contract.GuidIDFromCourse, new paymentItem { NameDesZahlverfahrens = "Rate", anzahlZahlungen = 3 }, 30, 556);

            Assert.Equal(0, cash.zahlungsNummerTeilzahlung);
            // The stored entries follow the Termine dates, not lead-day offsets.
            Assert.Equal(new[] { 10, 40, 70 }.Select(d => DateTime.Today.AddDays(d)), Cash(Session, contract).Select(c => c.Ausfuehrungstermin));
        }
    }
}
