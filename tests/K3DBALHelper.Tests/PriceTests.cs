/*
 * Tests price calculation, discounts, late-start price adjustment and the generation of invoice,
 * batch and credit-note numbers. The price tests work through static state on BookingMethods:
 * Kurspreis seeds the VAT, fee and extra-cost tables, calculatePreis fills the totals and the
 * display text, and the assertions read them back. Kultur pins the thread culture to de-CH during
 * these tests so the formatted amounts in the display text are predictable. The numbering tests
 * write cash entries through Rechnung and expect each next number to follow the highest one in
 * use. Global properties changed by a test are reset in finally.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading;
using K3.classes;
using K3Daten;
using KursOrganizer;
using Xunit;

namespace K3DBALHelper.Tests
{
    /// <summary>
    /// Sets the current thread's culture for the lifetime of a using block and puts the previous
    /// culture back on Dispose.
    /// </summary>
    internal sealed class Kultur : IDisposable
    {
        /// <summary>
        /// Captured when the object is created, which happens before the constructor body replaces
        /// the culture.
        /// </summary>
        private readonly CultureInfo alt = Thread.CurrentThread.CurrentCulture;

        public Kultur(string name)
        {
            Thread.CurrentThread.CurrentCulture = new CultureInfo(name);
        }

        public void Dispose()
        {
            Thread.CurrentThread.CurrentCulture = alt;
        }
    }

    public class PriceTests : DatabaseTest
    {
        public PriceTests(TestEnvironment environment) : base(environment) { }

        private priceDetails Kurspreis()
        {
            // Seeds every static input calculatePreis reads, so each test starts from the same
            // state regardless of earlier tests: a 50 registration fee at 8.1% VAT and fresh VAT
            // and extra-cost tables.
            BookingMethods.UmsatzSteuerSatzSonderBeitrag = 8.1m;
            BookingMethods.PreisSockelBetrag = 50m;
            BookingMethods.PreisSockelBetragBeschreibung = "Einschreibegebühr";
            // DataTable.Clone copies only the structure, so the VAT table starts without rows.
            BookingMethods.dtUmsatzsteuer = HelperClassStreamHelper.createdtUmsatzsteuer().Clone();
            BookingMethods.dtExtraKosten = PriceTableTests.Extrakosten(5m);
            // Each extra-cost row gets its calculated columns filled before the price calculation
            // reads them.
            foreach (DataRow r in BookingMethods.dtExtraKosten.Rows)
                HelperClassStreamHelper.getCalculatedDataRowExtrakosten(r);
            // 200 net at 8.1% gives the 216.20 gross base price seen in the display text.
            return new priceDetails { Description = "Normalpreis", baseAmountNetto = 200m, VAT = 8.1m };
        }

        [Fact]
        public void A_course_price_with_fee_extras_and_discounts_gives_totals_and_price_text()
        {
            using (new Kultur("de-CH"))
            {
                priceDetails preis = Kurspreis();
                BookingMethods.Rabatt = 10.81m;
                BookingMethods.addRabattText = "Familie";
                // A 10% card on a base of 216.20, which gives the 21.62 discount line.
                var karte = new rabattItems { Selected = true, Description = "Rabattkarte", discountType = rabattItems.discountCalculationBase.discountIsPercentageBased, percentDiscount = 10, basePriceCourse = 216.2m };

                HelperClassStreamHelper.calculatePreis(preis, true, true, new List<rabattItems> { karte });

                // The contained VAT is 8.1% of the 350 net: 28.35, so gross is 350 + 28.35 =
                // 378.35.
                Assert.Equal(378.35m, BookingMethods.EndBetragBrutto);
                Assert.Equal(350m, BookingMethods.EndBetragNetto);
                Assert.Equal(28.35m, BookingMethods.EndBetragEnthalteneUST);
                // 54.05 fee (50 net) plus 86.48 room rent (80 net at 8.1%) gives 140.53, so the
                // fee counts among the extras in this total.
                Assert.Equal(140.53m, BookingMethods.ExtraKostenGesamtBrutto);
                string text = HelperClassStreamHelper.txtPreisAnzeige;
                // The amounts use a point as decimal separator, which the de-CH culture set above
                // provides.
                foreach (string zeile in new[] { @"Grundpreis:\s+\+ 216\.20 CHF", @"Einschreibegebühr:\s+\+ 54\.05 CHF", @"Raummiete:\s+\+ 86\.48 CHF", @"Familie \(Rabatt\):\s+- 10\.81 CHF", @"Rabattkarte:\s+- 21\.62 CHF", @"Gesamtbetrag:\s+= 378\.35 CHF", @"enthaltene USt\.:\s+28\.35 CHF" })
                    Assert.Matches(zeile, text);
                Assert.DoesNotContain("Getränke", text);
                Assert.Equal(new object[] { "Rabattkarte", 21.62m }, BookingMethods.dtRabattkartenTabelle.Rows[0].ItemArray);
                // The base amount is parsed back out of the display text stored on a cash entry.
                Assert.Equal(216.2m, HelperClassStreamHelper.getGrundbetragVomAnzeigeString(new tblCashTermine(Session) { AnzeigeString = text }));
                // The first row of the parsed table holds the label and the amount text. The
                // values are trimmed because the text pads its columns.
                Assert.Equal(new object[] { "Grundpreis", "216.20 CHF" }, HelperClassStreamHelper.getDTFromAnzeigeString(text).Rows[0].ItemArray.Select(x => x.ToString().Trim()));
            }
        }

        [Fact]
        public void Without_fee_and_extras_the_total_is_the_base_price_less_the_discount()
        {
            using (new Kultur("de-CH"))
            {
                priceDetails preis = Kurspreis();
                BookingMethods.Rabatt = 0m;
                // The card is not selected, so its 50 must not reduce the total.
                var karte = new rabattItems { Selected = false, Description = "Karte", discountType = rabattItems.discountCalculationBase.discountIsFixedValue, fixedDiscount = 50m };

                // Fee and extras are switched off, so only the base price remains: 200 net, 216.20
                // gross.
                HelperClassStreamHelper.calculatePreis(preis, false, false, new List<rabattItems> { karte });

                Assert.Equal(216.2m, BookingMethods.EndBetragBrutto);
                Assert.Equal(0m, BookingMethods.PreisSockelBetragBruttoNachAuswahl);
                // The single VAT row holds the rate, net, VAT and gross: 8.1, 200, 16.2, 216.2.
                Assert.Equal(new object[] { 8.1m, 200m, 16.2m, 216.2m }, BookingMethods.dtUmsatzsteuer.Rows[0].ItemArray);
                // The discount-card heading is written even when no card is selected and the card
                // table stays empty.
                Assert.Contains("Rabattkarten:", HelperClassStreamHelper.txtPreisAnzeige);
                Assert.Equal(0, BookingMethods.dtRabattkartenTabelle.Rows.Count);
            }
        }

        [Fact]
        public void Discounts_are_worked_out_by_percent_fixed_value_or_course_units()
        {
            // Every variant shares a base of 300 over 10 units, 2 discounted units and a fixed 15,
            // so only the discount type and percentage decide the result.
            rabattItems rabatt(rabattItems.discountCalculationBase art, decimal prozent = 0) => new rabattItems { discountType = art, basePriceCourse = 300m, courseUnits = 10, courseUnitsForDiscount = 2, fixedDiscount = 15m, percentDiscount = prozent };

            Assert.Equal(30m, rabatt(rabattItems.discountCalculationBase.discountIsPercentageBased, 10).DiscountOutput);
            // A percentage of 1 or below is read as a fraction: 0.1 gives the same 30 as 10, and 1
            // (next line) gives the full 300.
            Assert.Equal(30m, rabatt(rabattItems.discountCalculationBase.discountIsPercentageBased, 0.1m).DiscountOutput);
            Assert.Equal(300m, rabatt(rabattItems.discountCalculationBase.discountIsPercentageBased, 1).DiscountOutput);
            Assert.Equal(15m, rabatt(rabattItems.discountCalculationBase.discountIsFixedValue).DiscountOutput);
            // Course-unit discounts are the per-unit price times the discounted units: 300 / 10 *
            // 2 = 60.
            Assert.Equal(60m, rabatt(rabattItems.discountCalculationBase.discountIsCourseUnitBased).DiscountOutput);
            Assert.Equal(0m, rabatt(rabattItems.discountCalculationBase.notUseable).DiscountOutput);
            var stunden = new priceDetails { baseAmountNetto = 25m, courseUnits = 8, VAT = 8.1m, isCourseUnitBased = true };
            // For unit-based prices the net amount is the unit price times the units, 25 * 8 =
            // 200, and the gross base is derived from that 200.
            Assert.Equal(200m, stunden.AmountNetto);
            Assert.Equal(216.2m, stunden.baseAmountBrutto);
        }

        [Theory]
        [InlineData(CProperties.kursPreisAnpassungBeiSpaeteinstieg.PreisAnpassen, false, 120)]
        [InlineData(CProperties.kursPreisAnpassungBeiSpaeteinstieg.immerKomplettenBetragBerechnen, false, 200)]
        [InlineData(CProperties.kursPreisAnpassungBeiSpaeteinstieg.PreisAnpassen, true, 150)]
        [InlineData(CProperties.kursPreisAnpassungBeiSpaeteinstieg.immerKomplettenBetragBerechnen, true, 250)]
        public void A_late_start_scales_the_course_price_to_the_units_left_unless_the_full_price_is_set(CProperties.kursPreisAnpassungBeiSpaeteinstieg modus, bool jeEinheit, int netto)
        {
            CProperties p = publicProperties.Instance().PropertiesClass;
            try
            {
                p.kursbuchungPreisAnpassungSpaeteinstieg = modus;
                BookingMethods.DefinedByCourse = true;
                BookingMethods.PreisBasiertAufEinzelStunden = jeEinheit;
                BookingMethods.PreisNetto = 200m;
                BookingMethods.PreisEinzelStundenNetto = 25m;
                BookingMethods.AnzahlKurseinheiten = 10;
                BookingMethods.AnzahlKurseinheitenOriginal = 10;
                BookingMethods.AnzahlKursEinheitenPreisAnpassung = 6;
                BookingMethods.UmsatzSteuerSatz = 8.1m;

                // PreisNetto is read back as a derived value, not the 200 stored above, so the
                // setters before it must all be in place first.
                Assert.Equal(netto, BookingMethods.PreisNetto);
                Assert.Equal(netto * 1.081m, BookingMethods.PreisBrutto);
            }
            finally
            {
                // Reset to the defaults rather than to the values found before the test.
                p.kursbuchungPreisAnpassungSpaeteinstieg = CProperties.kursPreisAnpassungBeiSpaeteinstieg.KeinePreisAnpassung;
                BookingMethods.DefinedByCourse = false;
                BookingMethods.PreisBasiertAufEinzelStunden = false;
            }
        }

        /// <summary>
        /// Writes a cash entry with a given invoice number, credit-note number and batch number.
        /// Its contract's tariff is marked as staff billing when personal is set.
        /// </summary>
        private void Rechnung(int nummer, int gutschrift = 0, bool personal = false, int stapel = 0)
        {
            var tarif = new tblMitgliedschaft(Session) { isPersonalabrechnung = personal };
            var vertrag = new tblTarifeTeilnehmer(Session) { RefIDToTarif = tarif };
            tarif.Save();
            vertrag.Save();
            new tblCashTermine(Session) { GroupForSummaryInt = nummer, GroupForGutschrift = gutschrift, ReferenzTeilnehmerTarif = vertrag, BuchhaltungsstapelNummer = stapel }.Save();
        }

        [Fact]
        public void The_next_invoice_and_batch_numbers_follow_the_highest_ones_in_use()
        {
            int naechste = HelperClassStreamHelper.CashNummernCheck(Session);
            int stapel = HelperClassStreamHelper.getBuchhaltungsstapelNummer(Session);
            Assert.True(naechste > 0 && stapel > 0);
            // The new entry occupies the numbers just handed out, so both checks must move on by
            // one.
            Rechnung(naechste, stapel: stapel);

            Assert.Equal(naechste + 1, HelperClassStreamHelper.CashNummernCheck(Session));
            Assert.Equal(stapel + 1, HelperClassStreamHelper.getBuchhaltungsstapelNummer(Session));
        }

        [Fact]
        public void Yearly_invoice_numbers_start_at_year_prefix_and_organiser_and_then_count_up()
        {
            CProperties p = publicProperties.Instance().PropertiesClass;
            try
            {
                p.NutzeErweiterteRechnungsnummerGenerierung = true;
                p.RechnungsNummerMechanismus = CProperties.rechnungsnummernErzeugungsMechanismus.jährlicheFortzählung;
                p.PraefixRechnungsnummerGenerator = 3;
                // The number is the year, then the prefix 3, then a five-digit counter starting at
                // 1: 2031 3 00001.
                Assert.Equal(2031300001, HelperClassStreamHelper.CashNummernCheck(Session, 2031));
                Rechnung(2031300001);
                Assert.Equal(2031300002, HelperClassStreamHelper.CashNummernCheck(Session, 2031));

                p.PraefixRechnungsnummerGenerator = 0;
                p.BWLMandantenVeranstalterAdressen = CProperties.mehrerVeranstalterAdressen.ja;
                p.PraefixRechnungsnummerGeneratorVeranstalterKontext.Add(new CProperties.VeranstalterPraefix { VeranstalterID = 7, RechnungsPraeOderMiddleFix = 7 });
                // With the global prefix at 0 and several organisers enabled, organiser 7's own
                // prefix takes its place: 2032 7 00001.
                Assert.Equal(2032700001, HelperClassStreamHelper.CashNummernCheck(Session, 2032, 7));
                Rechnung(2032700001);
                Assert.Equal(2032700002, HelperClassStreamHelper.CashNummernCheck(Session, 2032, 7));
            }
            finally
            {
                p.NutzeErweiterteRechnungsnummerGenerierung = false;
                p.RechnungsNummerMechanismus = CProperties.rechnungsnummernErzeugungsMechanismus.globaleFortzählung;
                p.PraefixRechnungsnummerGenerator = 0;
                p.BWLMandantenVeranstalterAdressen = CProperties.mehrerVeranstalterAdressen.nein;
                p.PraefixRechnungsnummerGeneratorVeranstalterKontext.Clear();
            }
        }

        [Fact]
        public void Credit_notes_of_customers_and_of_staff_billing_count_in_separate_ranges()
        {
            // Starting 1000 above the next customer number keeps these entries above any credit
            // note already in the database.
            int basis = HelperClassStreamHelper.CashGutschriftsnummernCheck(Session, gutschriftsChooser.NurKundengutschriften) + 1000;
            Rechnung(0, basis);
            Rechnung(0, basis + 500, true);

            // Each range continues from its own highest number: basis + 1 for customers and basis
            // + 501 for staff billing.
            Assert.Equal(basis + 1, HelperClassStreamHelper.CashGutschriftsnummernCheck(Session, gutschriftsChooser.NurKundengutschriften));
            Assert.Equal(basis + 501, HelperClassStreamHelper.CashGutschriftsnummernCheck(Session, gutschriftsChooser.Personalabrechnung));
            CProperties p = publicProperties.Instance().PropertiesClass;
            // This is set before the try block. From here the finally block puts back
            // StarteManuell rather than the earlier value.
            p.VergabeDerNummernKreiseGutschriftenUndPersonalAbrechnung = CProperties.gutschriftsnummernvergabe.gemeinsamerNummernkreis;
            try
            {
                // In a shared range the customer query also sees the staff credit note, so it
                // continues from basis + 500.
                Assert.Equal(basis + 501, HelperClassStreamHelper.CashGutschriftsnummernCheck(Session, gutschriftsChooser.NurKundengutschriften));
            }
            finally
            {
                p.VergabeDerNummernKreiseGutschriftenUndPersonalAbrechnung = CProperties.gutschriftsnummernvergabe.StarteManuell;
            }
        }
    }
}
