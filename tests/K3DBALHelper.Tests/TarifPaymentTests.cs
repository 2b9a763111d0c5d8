/*
 * Tests the payment, invoice, voucher and mandate-reference helpers against the database. People,
 * courses and contracts come from the TarifTests builders, and instalments from Cash. Tests that
 * switch the shared SEPA mandate mode save it first and restore it in finally, so later tests see
 * the original value. Voucher tests clear the private voucher cache by reflection after saving, so
 * validation sees their new vouchers. Results are read through a new session from Fresh, so stored
 * values are compared, not the objects held in the test session.
 */
using System;
using System.Linq;
using System.Reflection;
using DevExpress.Xpo;
using K3.MarketingTool;
using K3Daten;
using K3Daten.Data;
using KursOrganizer;
using Xunit;
using static K3DBALHelper.Tests.TarifTests;

namespace K3DBALHelper.Tests
{
    public class TarifPaymentTests : DatabaseTest
    {
        public TarifPaymentTests(TestEnvironment e) : base(e) { }

        /// <summary>
        /// Invoice and credit group numbers drawn between one million and int.MaxValue keep each
        /// test's groups apart from rows of other tests and runs.
        /// </summary>
        private static readonly Random random = new Random();

        /// <summary>
        /// Saves one instalment due today. invoice is the invoice group (0 by default), and more
        /// adjusts fields before the save.
        /// </summary>
        internal static tblCashTermine Cash(Session s, tblTarifeTeilnehmer contract, decimal amount, int invoice = 0, Action<tblCashTermine> more = null)
        {
            var c = new tblCashTermine(s) { ReferenzTeilnehmerTarif = contract, CashBetrag = amount, GroupForSummaryInt = invoice, Ausfuehrungstermin = DateTime.Today, dateCreateCashTermine = DateTime.Today };
            more?.Invoke(c);
            c.Save();
            return c;
        }

        [Fact]
        public void A_SEPA_method_of_the_course_takes_the_customers_IBAN_and_the_contract_gets_the_customers_mandate_reference()
        {
            var t = Person(Session);
            // The account links the IBAN to the person; the course's pool offers Rechnung and
            // Lastschrift, from TarifTests.Course.
            new tblKonto(Session) { RefTotblTeilnehmerKTO = t, IBANCode = "CH9300762011623852957" }.Save();
            var main = Course(Session, DateTime.Today);
            var pool = main.KursIDReftblKursPool;
            CProperties settings = K3.classes.publicProperties.Instance().PropertiesClass;
            // Saved so the finally block can put the shared setting back.
            var mode = settings.SEPAMandatsIDErmittlung;
            try
            {
                // Items come from the pool's stored payment XML, in their stored order.
                var items = HelperClassStreamHelper.GetPaymentItems(null, pool);
                Assert.Equal(new[] { "Rechnung", "Lastschrift" }, items.Select(x => x.NameDesZahlverfahrens));
                var sepa = frmBookingSpecificationsNewPriceModel.getZahlungsmethode("Lastschrift", pool.getPaymentMethods(pool.paymentMethods));
                Assert.Equal("CH9300762011623852957", HelperClassStreamHelper.GetIBANFromCustomerBySelectedPaymentItem(t, sepa));
                // A method that is not SEPA-based gives an empty string, not null.
                Assert.Equal("", HelperClassStreamHelper.GetIBANFromCustomerBySelectedPaymentItem(t, items[0]));

                t.SEPAMandatsReferenz = HelperClassStreamHelper.CreateSEPAMandatsReferenz(t);
                t.Save();
                var contract = Contract(Session, t, main, 0, 0);
                contract.Besteller = t;
                contract.Save();
                // Mode that derives the reference from the participant id.
                settings.SEPAMandatsIDErmittlung = CProperties.sepaMandatsIDErmittlung._anhand_Teilnehmer_ID_generieren;
                BookingMethods.setSEPAMandatsnummer(contract);

                // The expected reference is the participant id followed by today's date in the
                // format dMyyyy: no separators, and day and month without leading zeros.
                Assert.Equal(t.TNID + DateTime.Today.ToString("dMyyyy"), Fresh().GetObjectByKey<tblTarifeTeilnehmer>(contract.AutoIDNMTeilnehmerTarife).SEPAMandatsReference);
            }
            finally
            {
                settings.SEPAMandatsIDErmittlung = mode;
            }
        }

        [Fact]
        public void Undoing_the_invoicing_of_a_course_deletes_its_instalments_and_flags_the_bookings_for_later_invoicing()
        {
            var t = Person(Session);
            var other = Person(Session, "Anders");
            var main = Course(Session, DateTime.Today, DateTime.Today.AddDays(7));
            var contract = Contract(Session, t, main, 0, 0);
            var cash = new[] { Cash(Session, contract, 100), Cash(Session, contract, 50) };
            var mine = main.KursTimeLine.Select(d => Visit(Session, t, d, false)).ToList();
            // A second person's booking on the same course is the control: its flag must stay
            // unset.
            var theirs = Visit(Session, other, main.KursTimeLine[0], false);

            // Works from the course id alone. Both instalments of the course contract must be
            // deleted, and only t's bookings get flagged for later invoicing.
            HelperClassStreamHelper.revertInvoicingForSpecificCourse(main.GuidKursID);

            var fresh = Fresh();
            Assert.All(cash, c => Assert.Null(fresh.GetObjectByKey<tblCashTermine>(c.AutoIDCashTermin)));
            Assert.All(mine, n => Assert.True(fresh.GetObjectByKey<tblNMKurseTeilnehmer>(n.AutoIDNMKursTeilnehmer).NachtraeglicheRechnungslegung));
            Assert.False(fresh.GetObjectByKey<tblNMKurseTeilnehmer>(theirs.AutoIDNMKursTeilnehmer).NachtraeglicheRechnungslegung);
        }

        [Fact]
        public void Invoice_totals_come_from_the_loaded_cash_list_and_the_open_amount_from_the_database()
        {
            var t = Person(Session);
            var contract = Contract(Session, t, null, 0, 0);
            int invoice = random.Next(1000000, int.MaxValue);
            int credit = random.Next(1000000, int.MaxValue);
            // Open item of 100.004 with a payment status of 40. The third decimal shows which
            // totals round.
            Cash(Session, contract, 100.004m, invoice, c => c.paymentAmountStatus = 40);
            // Voided item of 50 in the same invoice group.
            Cash(Session, contract, 50, invoice, c => c.entwertet = true);
            // Voided credit note of 30 in its own credit group, outside the invoice.
            Cash(Session, contract, 30, more: c => { c.GroupForGutschrift = credit; c.IsGutschrift = true; c.entwertet = true; });
            // The totals read the loaded cash list, so it is reloaded after the saves.
            CashLoaders.Instance().loadAdditionalCashTermine();

            // The plain total takes only the item that is not voided, unrounded: 100.004.
            Assert.Equal(100.004m, procHelper.getTotalAmountOfInvoice(invoice));
            Assert.Equal(50m, procHelper.getTotalAmountOfInvoiceEntwertet(invoice));
            Assert.Equal(1, procHelper.getTotalCountOfInvoiceParts(invoice));
            Assert.Equal(1, procHelper.getTotalCountOfInvoicePartsEntwertet(invoice));
            // The rounded total takes both items, voided or not: 100 + 50 = 150.
            Assert.Equal(150m, procHelper.getTotalAmountOfInvoiceWithRoundedValues(invoice));
            // Repayments sum the credit group, 30, even though that note is voided.
            Assert.Equal(30m, procHelper.getTotalAmountOfRePayments(credit));
            // Read from the database: 100.004 less the status amount of 40 gives 60.004, and the
            // voided 50 is left out.
            Assert.Equal(60.004m, procHelper.GetOpenAmountOfSpecificInvoice(invoice, Session));
        }

        /// <summary>
        /// Sets the private static field to null through reflection. If the field were renamed,
        /// GetField would return null and SetValue would throw a NullReferenceException.
        /// </summary>
        private static void ForgetCachedVouchers()
        {
            // The cache lives until the program restarts; a test run is one program start.
            typeof(HelperClassStreamHelper).GetField("_internalMarketingFilterStorages", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        /// <summary>
        /// Saves a voucher tariff with a unique code and an optional validity window. With a
        /// filter, a MarketingFilterStorage of type Vouchers holds the filter as XML and links to
        /// the voucher.
        /// </summary>
        internal static tblMitgliedschaft Voucher(Session s, DateTime? from, DateTime? till, MarketingFilter filter = null)
        {
            var v = new tblMitgliedschaft(s) { Description = "Gutschein", VoucherCode = Unique("CODE"), VoucherValidFrom = from, VoucherValidTill = till, repGuid = Guid.NewGuid().ToString() };
            v.Save();
            if (filter != null)
                new MarketingFilterStorage(s) { FilterType = FilterType.Vouchers, K3MitgliedschaftenRelation = v, FilterContents = Xml(filter) }.Save();
            return v;
        }

        [Fact]
        public void A_voucher_counts_in_its_date_window_for_the_courses_of_its_filter_and_a_running_order_owns_the_product()
        {
            // The sport pool has Kursgruppe Sport from TarifTests.Course, and the music pool has
            // Musik.
            var sport = Course(Session, DateTime.Today).KursIDReftblKursPool;
            var music = new tblKursPool(Session) { Kursgruppe = "Musik", repGuid = Guid.NewGuid().ToString() };
            music.Save();
            var open = Voucher(Session, null, DateTime.Today.AddDays(10));
            // Valid from today with no end, limited to the course group Sport.
            var sportOnly = Voucher(Session, DateTime.Today, null, new MarketingFilter { CourseFilterContents = { CourseGroupAssignment = { "Sport" } } });
            ForgetCachedVouchers();

            // A voucher without a filter, valid until ten days ahead, admits even the music pool.
            Assert.True(HelperClassStreamHelper.ValidateVoucherCodeAgainstProducts(open.VoucherCode, music));
            Assert.True(HelperClassStreamHelper.ValidateVoucherCodeAgainstProducts(sportOnly.VoucherCode, sport));
            Assert.False(HelperClassStreamHelper.ValidateVoucherCodeAgainstProducts(sportOnly.VoucherCode, music));
            // A code that no voucher has is rejected.
            Assert.False(HelperClassStreamHelper.ValidateVoucherCodeAgainstProducts(Unique("NONE"), sport));

            var t = Person(Session);
            var product = new tblProducts(Session) { ID = Guid.NewGuid(), ProductName = "Video" };
            product.Save();
            // An order for the product on a running contract makes the person an owner; a person
            // without such an order is not one.
            new tblOrders(Session) { TarifReference = Contract(Session, t, null, 0, 0), ProductID = product.ID }.Save();
            Assert.True(HelperClassStreamHelper.CheckCustomerAlreadyOwnsProduct(t, product, Session));
            Assert.False(HelperClassStreamHelper.CheckCustomerAlreadyOwnsProduct(Person(Session), product, Session));
        }

        [Fact]
        public void Without_course_or_tariff_the_customers_own_method_is_offered_else_the_clients_standard_methods()
        {
            var t = Person(Session);
            // The person's own stored method is the only one offered when neither a course nor a
            // tariff is given.
            t.PaymentMethodStorage = Xml(Lastschrift);
            t.Save();
            Assert.Equal(new[] { "Lastschrift" }, HelperClassStreamHelper.GetPaymentItems(t).Select(x => x.NameDesZahlverfahrens));

            var tarif = new tblMitgliedschaft(Session) { paymentMethods = Xml(Methods(Rechnung)) };
            tarif.Save();
            // With a tariff and no person, the tariff's methods are offered.
            Assert.Equal(new[] { "Rechnung" }, HelperClassStreamHelper.GetPaymentItems(null, null, tarif).Select(x => x.NameDesZahlverfahrens));

            // Creates the client's standard document only when none exists. An existing one is
            // kept, and the expected list is read from whatever is stored.
            if (Session.FindObject<centralStorageEngine>(new DevExpress.Data.Filtering.BinaryOperator("DocName", "PaymentMethods")) == null)
                new centralStorageEngine(Session) { DocName = "PaymentMethods", RtfText = Xml(Methods(new paymentItem { NameDesZahlverfahrens = "Bar", SetAsStandardAndFallbackPayment = true }, Rechnung)) }.Save();
            var standard = globalPaymentMethods.Instance(Session).PaymentClient.ClientConfiguration.Where(x => x.SetAsStandardAndFallbackPayment).Select(x => x.NameDesZahlverfahrens).ToList();
            Assert.NotEmpty(standard);
            // A person without a method of their own gets exactly the methods marked as standard
            // and fallback, in stored order, the same list the global lookup returns.
            Assert.Equal(standard, HelperClassStreamHelper.GetPaymentItems(Person(Session)).Select(x => x.NameDesZahlverfahrens));
            Assert.Equal(standard, HelperClassStreamHelper.GetGlobalPaymentMethods(Session).Select(x => x.NameDesZahlverfahrens));
        }

        [Fact]
        public void The_mandate_reference_is_the_contract_id_per_tariff_or_for_a_customer_without_reference()
        {
            CProperties settings = K3.classes.publicProperties.Instance().PropertiesClass;
            var mode = settings.SEPAMandatsIDErmittlung;
            try
            {
                var withReference = Person(Session);
                withReference.SEPAMandatsReferenz = "M-1";
                withReference.Save();
                var perTariff = Contract(Session, withReference, null, 0, 0);
                perTariff.Besteller = withReference;
                // Per-tariff mode gives the contract id, even though the customer has the
                // reference M-1.
                settings.SEPAMandatsIDErmittlung = CProperties.sepaMandatsIDErmittlung._je_einzelnem_Tarif_auf_TarifID_generieren;
                BookingMethods.setSEPAMandatsnummer(perTariff);

                var without = Person(Session);
                var perCustomer = Contract(Session, without, null, 0, 0);
                perCustomer.Besteller = without;
                perCustomer.Save();
                // Per-participant mode for a customer without a reference also ends with the
                // contract id.
                settings.SEPAMandatsIDErmittlung = CProperties.sepaMandatsIDErmittlung._anhand_Teilnehmer_ID_generieren;
                BookingMethods.setSEPAMandatsnummer(perCustomer);

                var fresh = Fresh();
                Assert.Equal(perTariff.AutoIDNMTeilnehmerTarife.ToString(), fresh.GetObjectByKey<tblTarifeTeilnehmer>(perTariff.AutoIDNMTeilnehmerTarife).SEPAMandatsReference);
                Assert.Equal(perCustomer.AutoIDNMTeilnehmerTarife.ToString(), fresh.GetObjectByKey<tblTarifeTeilnehmer>(perCustomer.AutoIDNMTeilnehmerTarife).SEPAMandatsReference);
            }
            finally
            {
                settings.SEPAMandatsIDErmittlung = mode;
            }
        }

        /// <summary>
        /// Both items are voided when the original is unprocessed and there is no running order,
        /// whatever the amounts. Only the original is voided when it is already processed. Neither
        /// is voided when there is a running order and the amounts differ, 100 against 80.
        /// </summary>
        [Theory]
        [InlineData(100, false, false, true, true)]
        [InlineData(100, true, false, true, false)]
        [InlineData(80, false, true, false, false)]
        [InlineData(80, false, false, true, true)]
        public void A_duplicate_invoicing_is_voided_unless_the_amounts_differ_on_a_running_order(int second, bool processed, bool runningOrder, bool originalVoided, bool comparerVoided)
        {
            var contract = Contract(Session, Person(Session), null, 0, 0);
            if (runningOrder)
                new tblOrders(Session) { TarifReference = contract, ProductID = Guid.NewGuid() }.Save();
            // A cancelled order is added in every case, and the last case shows it does not count
            // as running.
            new tblOrders(Session) { TarifReference = contract, ProductID = Guid.NewGuid(), OrderAlreadyCanceled = true }.Save();
            var original = Cash(Session, contract, 100, more: c => c.isProcessedCashTermine = processed);
            var comparer = Cash(Session, contract, second);

            HelperClassStreamHelper.CompareAndDoProcessingOfProductInvoicings(original, comparer);

            var fresh = Fresh();
            Assert.Equal(originalVoided, fresh.GetObjectByKey<tblCashTermine>(original.AutoIDCashTermin).entwertet);
            Assert.Equal(comparerVoided, fresh.GetObjectByKey<tblCashTermine>(comparer.AutoIDCashTermin).entwertet);
        }

        [Fact]
        public void The_open_amount_counts_credit_notes_on_the_invoice_and_skips_reminders_and_paid_invoices()
        {
            var contract = Contract(Session, Person(Session), null, 0, 0);
            int invoice = random.Next(1000000, int.MaxValue);
            int paid = random.Next(1000000, int.MaxValue);
            // Invoice item of 100, of which 20 is paid.
            var item = Cash(Session, contract, 100, invoice, c => c.paymentAmountStatus = 20);
            // Credit note of 30 in its own credit group. It points at the item through
            // UrsprungsrechungsID and still reduces that invoice.
            Cash(Session, contract, 30, more: c => { c.IsGutschrift = true; c.GroupForGutschrift = random.Next(1000000, int.MaxValue); c.UrsprungsrechungsID = item.AutoIDCashTermin; });
            // Reminder fee of 5 in the same invoice, which the open amount leaves out.
            Cash(Session, contract, 5, invoice, c => c.Mahnstufe = 1);
            // Processed and fully paid, 70 of 70, in another invoice.
            Cash(Session, contract, 70, paid, c => { c.isProcessedCashTermine = true; c.paymentAmountStatus = 70; });

            // 100 − 20 paid − 30 credit = 50.
            Assert.Equal(50m, procHelper.GetOpenAmountOfSpecificInvoice(invoice, Session));
            Assert.Equal(0m, procHelper.GetOpenAmountOfSpecificInvoice(paid, Session));

            int followed = random.Next(1000000, int.MaxValue);
            var first = Cash(Session, contract, 100, followed);
            // A follow-up item of 40 with 10 paid points at the first item: 100 + 40 − 10 = 130.
            Cash(Session, contract, 40, followed, c => { c.UrsprungsrechungsID = first.AutoIDCashTermin; c.paymentAmountStatus = 10; });
            Assert.Equal(130m, procHelper.GetOpenAmountOfSpecificInvoice(followed, Session));
        }

        /// <summary>
        /// from and till are day offsets from today, with null for no bound. A window that starts
        /// tomorrow or ends yesterday is rejected, and an open one or one around today is accepted.
        /// </summary>
        [Theory]
        [InlineData(null, null, true)]
        [InlineData(-5, 5, true)]
        [InlineData(1, null, false)]
        [InlineData(null, -1, false)]
        [InlineData(-10, -1, false)]
        public void A_voucher_without_filter_counts_for_courses_products_and_tariffs_within_its_dates(int? from, int? till, bool valid)
        {
            var v = Voucher(Session, from.HasValue ? DateTime.Today.AddDays(from.Value) : (DateTime?)null, till.HasValue ? DateTime.Today.AddDays(till.Value) : (DateTime?)null);
            var product = new tblProducts(Session) { ID = Guid.NewGuid() };
            product.Save();
            var tarif = new tblMitgliedschaft(Session) { repGuid = Guid.NewGuid().ToString() };
            tarif.Save();
            var main = Course(Session, DateTime.Today);
            // Cleared after all saves, so the check reads this test's voucher.
            ForgetCachedVouchers();

            Assert.Equal(valid, HelperClassStreamHelper.ValidateVoucherCodeAgainstProducts(v.VoucherCode, main.KursIDReftblKursPool));
            Assert.Equal(valid, HelperClassStreamHelper.ValidateVoucherCodeAgainstProducts(v.VoucherCode, product));
            Assert.Equal(valid, HelperClassStreamHelper.ValidateVoucherCodeAgainstProducts(v.VoucherCode, tarif));
            // Checked against the course itself rather than its pool, the voucher counts in every
            // case, even outside its dates.
            Assert.True(HelperClassStreamHelper.ValidateVoucherCodeAgainstProducts(v.VoucherCode, main));
        }

        [Fact]
        public void A_voucher_filter_admits_only_its_products_tariffs_and_course_locations()
        {
            var product = new tblProducts(Session) { ID = Guid.NewGuid() };
            product.Save();
            var tarif = new tblMitgliedschaft(Session) { repGuid = Guid.NewGuid().ToString() };
            tarif.Save();
            var place = new tblKursstandorte(Session) { repGuid = Guid.NewGuid().ToString() };
            place.Save();
            // The room links to the location named in the filter, and the course is moved into
            // that room.
            var room = new tblKursortDetails(Session) { tblKursstandorte = place };
            room.Save();
            var there = Course(Session, DateTime.Today);
            there.KursRaumID = room;
            there.Save();
            var filter = new MarketingFilter();
            // Products are matched by their id as text, tariffs and locations by repGuid.
            filter.CourseFilterContents.ProductAssignment.Add(product.ID.ToString());
            filter.CourseFilterContents.TarifAssignment.Add(tarif.repGuid);
            filter.CourseFilterContents.CourseLocationsAssignment.Add(place.repGuid);
            var v = Voucher(Session, null, null, filter);
            var otherProduct = new tblProducts(Session) { ID = Guid.NewGuid() };
            otherProduct.Save();
            var otherTarif = new tblMitgliedschaft(Session) { repGuid = Guid.NewGuid().ToString() };
            otherTarif.Save();
            ForgetCachedVouchers();

            Assert.True(HelperClassStreamHelper.ValidateVoucherCodeAgainstProducts(v.VoucherCode, product));
            Assert.False(HelperClassStreamHelper.ValidateVoucherCodeAgainstProducts(v.VoucherCode, otherProduct));
            Assert.True(HelperClassStreamHelper.ValidateVoucherCodeAgainstProducts(v.VoucherCode, tarif));
            Assert.False(HelperClassStreamHelper.ValidateVoucherCodeAgainstProducts(v.VoucherCode, otherTarif));
            Assert.True(HelperClassStreamHelper.ValidateVoucherCodeAgainstProducts(v.VoucherCode, there));
            // A course without a room at that location is rejected.
            Assert.False(HelperClassStreamHelper.ValidateVoucherCodeAgainstProducts(v.VoucherCode, Course(Session, DateTime.Today)));
        }

        [Fact]
        public void A_product_of_an_ended_contract_is_no_longer_owned()
        {
            var t = Person(Session);
            var product = new tblProducts(Session) { ID = Guid.NewGuid() };
            product.Save();
            var ended = Contract(Session, t, null, 0, 0);
            // The contract ended yesterday, so its order no longer makes the person an owner.
            ended.ToDate = DateTime.Today.AddDays(-1);
            ended.Save();
            new tblOrders(Session) { TarifReference = ended, ProductID = product.ID }.Save();

            Assert.False(HelperClassStreamHelper.CheckCustomerAlreadyOwnsProduct(t, product, Session));
        }
    }
}
