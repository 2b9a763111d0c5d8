/*
 * Checks the price and tax helpers against worked figures. It covers instalment date lists built
 * from the Zahlungstermine table, extra-cost totals per course unit, dunning and return-debit fee
 * rows, the per-rate VAT table, four-place rounding and VAT rate normalisation. It also covers the
 * XML strings in which price, VAT, extra-cost and discount-card tables are stored and read back.
 * Most tests build a DataTable in memory, pass it through a HelperClassStreamHelper method and
 * compare exact decimals or ItemArrays. Two tests switch settings on the shared CProperties
 * singleton and reset them in finally blocks, so later tests see the defaults again.
 */
using System;
using System.Data;
using System.Linq;
using K3.classes;
using K3Daten;
using KursOrganizer;
using Xunit;

namespace K3DBALHelper.Tests
{
    public class PriceTableTests
    {
        /// <summary>
        /// Copies the rows of one payment group out of the shared legacy Zahlungstermine table.
        /// Clone takes the schema without rows, so ImportRow fills a new table and leaves the
        /// shared one unchanged.
        /// </summary>
        private static DataTable Termine(string gruppe)
        {
            DataTable alle = globaleWerte.Instance().dsLegacy.Tables["Zahlungstermine"];
            DataTable termine = alle.Clone();
            foreach (DataRow r in alle.Rows)
                if (r["Gruppe"].ToString() == gruppe) termine.ImportRow(r);
            return termine;
        }

        /// <summary>
        /// Reads the first column of each row as a DateTime; the cast throws if a row holds
        /// anything else there.
        /// </summary>
        private static DateTime[] Daten(DataTable dt) => dt.Rows.Cast<DataRow>().Select(r => (DateTime)r[0]).ToArray();

        /// <summary>
        /// Builds three extra-cost rows, each with the given unit count. Material is 10 and
        /// Raummiete 20 per unit, both at 8.1% and selected. Getränke is 5 at 2.6%, not selected,
        /// with no account or cost centre. Later tests read the seventh value back as Selected and
        /// the last as anzahlMinus1, which only Raummiete has set.
        /// </summary>
        internal static DataTable Extrakosten(decimal einheiten = 1m)
        {
            DataTable dt = HelperClassStreamHelper.createExtraKostenTabelle(true);
            dt.Rows.Add("Material", 10m, 0m, 8.1m, 0m, einheiten, true, 0m, "3400", "100", false);
            dt.Rows.Add("Raummiete", 20m, 0m, 8.1m, 0m, einheiten, true, 0m, "3410", "100", true);
            dt.Rows.Add("Getränke", 5m, 0m, 2.6m, 0m, einheiten, false, 0m, null, null, false);
            return dt;
        }

        [Fact]
        public void Monthly_instalments_run_from_the_current_month_into_the_next_year()
        {
            // Month 4 with 12 instalments gives 1 April of this year, then the first of each
            // following month up to 1 March of next year.
            DateTime[] daten = Daten(tarifHandling.createDate(4, 12, "Month", Termine("Month")));

            Assert.Equal(Enumerable.Range(0, 12).Select(i => new DateTime(DateTime.Today.Year, 4, 1).AddMonths(i)), daten);
        }

        [Theory]
        [InlineData(1)]
        [InlineData(12)]
        public void Instalments_beyond_twelve_repeat_the_first_year_one_year_later(int monat)
        {
            // Thirteen instalments give 24 dates: twelve from the given month on, then the same
            // twelve again one year later. Month 1 and month 12 test both ends of the year.
            DateTime[] daten = Daten(tarifHandling.createDate(monat, 13, "Month", Termine("Month")));

            Assert.Equal(24, daten.Length);
            Assert.Equal(new DateTime(DateTime.Today.Year, monat, 1), daten[0]);
            Assert.Equal(daten.Take(12).Select(d => d.AddYears(1)), daten.Skip(12));
        }

        [Fact]
        public void Quarterly_instalments_run_from_the_current_quarter_into_the_next_year()
        {
            // Month 5 lies in the quarter that starts in April. The six dates therefore run from 1
            // April this year in three-month steps: April, July, October, January, April and July
            // of next year.
            DateTime[] daten = Daten(tarifHandling.createDate(5, 6, "Quarter", Termine("Quarter")));

            Assert.Equal(Enumerable.Range(0, 6).Select(i => new DateTime(DateTime.Today.Year, 4, 1).AddMonths(3 * i)), daten);
        }

        [Fact]
        public void Two_month_instalments_run_from_the_current_period_into_the_next_year()
        {
            // Month 9 opens a two-month period, so eight dates run from 1 September in two-month
            // steps up to 1 November of next year.
            DateTime[] daten = Daten(tarifHandling.createDate(9, 8, "TwoMonth", Termine("TwoMonth")));

            Assert.Equal(Enumerable.Range(0, 8).Select(i => new DateTime(DateTime.Today.Year, 9, 1).AddMonths(2 * i)), daten);
        }

        [Fact]
        public void Yearly_instalments_start_today_and_take_the_due_date_by_their_count()
        {
            DataTable termine = Termine("Year");
            // Returns the second date for a count, so every count passed to it must yield at least
            // two dates.
            DateTime zweiter(int anzahl) => Daten(tarifHandling.createDate(5, anzahl, "Year", termine))[1];

            // One yearly instalment gives the single date today. With two, the second date is 1
            // July of this year; with four, it is 1 April. An unknown period name such as Woche
            // gives no dates.
            Assert.Equal(new[] { DateTime.Today }, Daten(tarifHandling.createDate(5, 1, "Year", termine)));
            Assert.Equal(new DateTime(DateTime.Today.Year, 7, 1), zweiter(2));
            Assert.Equal(new DateTime(DateTime.Today.Year, 4, 1), zweiter(4));
            Assert.Empty(Daten(tarifHandling.createDate(5, 4, "Woche", termine)));
        }

        [Fact]
        public void Extra_costs_are_charged_per_course_unit_and_one_unit_less_where_flagged()
        {
            // The table goes through its stored string and back first, so the calculation runs on
            // the table as read from storage.
            DataTable gelesen = HelperClassStreamHelper.getExtraKostenTabelleFromString(HelperClassStreamHelper.getStringFromTabelle(Extrakosten()));

            DataTable dt = HelperClassStreamHelper.getExtraKostenMitAktuellerAnzahlKurseinheiten(gelesen, 5);

            // With 5 units, Material costs 10 × 1.081 = 10.81 gross per unit, times 5 = 54.05.
            // Raummiete is flagged one unit less, so 21.62 × 4 = 86.48. Getränke is unselected and
            // left out, giving 140.53 in all. Net is 10 × 5 + 20 × 4 = 130.
            Assert.Equal(140.53m, HelperClassStreamHelper.getExtraKostenBruttoSumme(dt));
            Assert.Equal(new[] { 54.05m, 86.48m }, dt.Rows.Cast<DataRow>().Take(2).Select(r => Convert.ToDecimal(r["Gesamtkosten"])));
            Assert.Equal(130m, HelperClassStreamHelper.getExtraKostenNettoSumme(dt, 5));
        }

        [Fact]
        public void Extra_costs_for_fewer_units_recount_every_row_and_skip_unselected_ones()
        {
            DataTable dt = Extrakosten();

            // With a unit count passed in, the rows are recounted first: 2 units give 2 × 10.81
            // for Material plus 1 × 21.62 for the flagged Raummiete.
            Assert.Equal(2 * 10.81m + 1 * 21.62m, HelperClassStreamHelper.getExtraKostenBruttoSumme(dt, 2));
            // The new count is written into every row of the passed table, the unselected Getränke
            // row included, so the table is changed in place.
            Assert.All(dt.Rows.Cast<DataRow>(), r => Assert.Equal(2m, r["AnzahlEinheiten"]));
            // Getränke still gets a total at its own 2.6%: 5 × 1.026 × 2 = 10.26.
            Assert.Equal(10.26m, dt.Rows[2]["Gesamtkosten"]);
            // A passed rate replaces each row's own rate. Material stays 10.81, while Getränke
            // becomes 5 × 1.081 = 5.405, left unrounded, instead of 5.13 at 2.6%.
            Assert.Equal(10.81m, HelperClassStreamHelper.getExtraKostenMitAktuellerAnzahlKurseinheiten(Extrakosten(), 1, 8.1m).Rows[0]["Gesamtkosten"]);
            Assert.Equal(5.405m, HelperClassStreamHelper.getExtraKostenMitAktuellerAnzahlKurseinheiten(Extrakosten(), 1, 8.1m).Rows[2]["Gesamtkosten"]);
        }

        [Fact]
        public void Dunning_and_return_debit_fees_are_added_as_selected_price_details_with_their_vat()
        {
            DataTable ust = HelperClassStreamHelper.createdtUmsatzsteuer();
            // A level-2 dunning fee of 10 net at 8.1% becomes one selected price row, and its VAT
            // of 0.81 is entered in the VAT table.
            DataTable dt = HelperClassStreamHelper.extendExtrakostenTarife(HelperClassStreamHelper.createPreisDetails(true), 10m, 2, 8.1m, ust);
            Assert.Equal(new object[] { 8.1m, 10m, 0.81m, 10.81m }, ust.Rows[0].ItemArray);

            // The return-debit fee is given gross; 21.62 / 1.081 yields the net 20 stored beside
            // it.
            HelperClassStreamHelper.extendExtrakostenTarifeRuecklastschriftsgebuehr(dt, 21.62m, 8.1m, ust);

            Assert.Equal(new object[] { "Mahngebühr Mahnstufe 2", 10m, 10.81m, 8.1m, true, "Mahngebühr Mahnstufe 2" }, dt.Rows[0].ItemArray);
            Assert.Equal(new object[] { "Gebühr Rücklastschrift ", 20m, 21.62m, 8.1m, true, "Gebühr Rücklastschrift" }, dt.Rows[1].ItemArray);
            // The overload on AdditionalPricesPerProducts adds a single price entry carrying the
            // same net fee.
            Assert.Equal(10m, HelperClassStreamHelper.extendExtrakostenTarife(new AdditionalPricesPerProducts(), 10m, 2, 8.1m, ust).PricesList.Single().PreisNetto);
        }

        [Fact]
        public void The_vat_table_sums_each_rate_in_one_row_whatever_scale_the_rate_comes_in()
        {
            DataTable dt = HelperClassStreamHelper.createdtUmsatzsteuer();
            // Rates given as 8.1, 0.081 and 810 all land in the one 8.1 row: net 100 + 50 + 40 =
            // 190, VAT 190 × 0.081 = 15.39, gross 205.39. Rate 0 gets its own row, and the zero
            // amount at 2.6 adds no row while zero invoices are not allowed.
            HelperClassStreamHelper.addRowdtUmsatzsteuer(dt, 100m, 8.1m, true);
            HelperClassStreamHelper.addRowdtUmsatzsteuer(dt, 50m, 0.081m, true);
            HelperClassStreamHelper.addRowdtUmsatzsteuer(dt, 40m, 810m, true);
            HelperClassStreamHelper.addRowdtUmsatzsteuer(dt, 30m, 0m, true);
            HelperClassStreamHelper.addRowdtUmsatzsteuer(dt, 0m, 2.6m, true);

            Assert.Equal(2, dt.Rows.Count);
            Assert.Equal(new object[] { 8.1m, 190m, 15.39m, 205.39m }, dt.Rows[0].ItemArray);
            Assert.Equal(new object[] { 0m, 30m, 0m, 30m }, dt.Rows[1].ItemArray);
            // The total VAT is the sum over all rate rows, here 15.39 + 0.
            Assert.Equal(15.39m, HelperClassStreamHelper.getUmsatzsteuerComplete(dt));
            // The round trip through the stored string keeps both rows and their four values in
            // order.
            var gelesen = HelperClassStreamHelper.getUSTDetailsFromSTring(HelperClassStreamHelper.getStringFromTabelle(dt)).UmsatzsteuerDetails;
            Assert.Equal(new[] { 8.1m, 190m, 15.39m, 205.39m, 0m, 30m, 0m, 30m }, gelesen.SelectMany(r => new[] { r.UST, r.NettoBetrag, r.USTBetrag, r.BruttoBetrag }));

            // A false flag subtracts from the matching row: 190 − 90 leaves net 100, VAT 8.1 and
            // gross 108.1.
            HelperClassStreamHelper.addRowdtUmsatzsteuer(dt, 90m, 8.1m, false);
            Assert.Equal(new object[] { 8.1m, 100m, 8.1m, 108.1m }, dt.Rows[0].ItemArray);
        }

        [Fact]
        public void Zero_amounts_enter_the_vat_table_only_where_zero_invoices_are_allowed()
        {
            // ErlaubeNULLRechnungen lives on a shared singleton. It is reset in finally so that
            // tests expecting zero amounts to be dropped are unaffected.
            CProperties p = publicProperties.Instance().PropertiesClass;
            try
            {
                p.ErlaubeNULLRechnungen = true;
                // With zero invoices allowed, a zero amount at 2.6% creates a row of zeros for
                // that rate.
                DataTable dt = HelperClassStreamHelper.addRowdtUmsatzsteuer(HelperClassStreamHelper.createdtUmsatzsteuer(), 0m, 2.6m, true);
                Assert.Equal(new object[] { 2.6m, 0m, 0m, 0m }, dt.Rows[0].ItemArray);
            }
            finally
            {
                p.ErlaubeNULLRechnungen = false;
            }
        }

        [Fact]
        public void The_bmd_vat_table_rounds_gross_to_cents_and_keeps_fractional_rates()
        {
            DataTable dt = HelperClassStreamHelper.createdtUmsatzsteuer();
            // Each BMD addition rounds gross to cents before adding. 10.05 × 1.077 = 10.82385
            // becomes 10.82, so two additions sum to 21.64, not the 21.65 that rounding 21.6477
            // once would give. The 0.5 rate stays 0.5 and is not read as a fraction.
            HelperClassStreamHelper.addRowdtUmsatzsteuerBMD(dt, 10.05m, 7.7m, true);
            HelperClassStreamHelper.addRowdtUmsatzsteuerBMD(dt, 10.05m, 7.7m, true);
            HelperClassStreamHelper.addRowdtUmsatzsteuerBMD(dt, 10m, 0.5m, true);

            Assert.Equal(21.64m, dt.Rows[0]["BruttoBetrag"]);
            Assert.Equal(0.5m, dt.Rows[1]["UST"]);
        }

        [Theory]
        [InlineData("12.345678", "12.3457")]
        [InlineData("-1.23456", "-1.2346")]
        [InlineData("2.00005", "2.0001")]
        [InlineData("2.5", "2.5")]
        public void Amounts_are_rounded_to_four_places_half_away_from_zero(string wert, string gerundet)
        {
            // Both strings are parsed with the invariant culture, so the point is the decimal
            // separator on any machine. 2.00005 rounds up to 2.0001, and 2.5 keeps its value.
            Assert.Equal(decimal.Parse(gerundet, System.Globalization.CultureInfo.InvariantCulture), HelperClassStreamHelper.checkForRoundedValue(decimal.Parse(wert, System.Globalization.CultureInfo.InvariantCulture)));
        }

        [Fact]
        public void Vat_rates_are_read_as_fraction_and_flat_rate_taxation_replaces_every_positive_rate()
        {
            // The decimal overload returns a fraction whether the rate comes as percent or as
            // fraction already. The string overload parses the comma form and keeps it as percent.
            Assert.Equal(0.081m, HelperClassStreamHelper.getValidUST(8.1m));
            Assert.Equal(0.081m, HelperClassStreamHelper.getValidUST(0.081m));
            Assert.Equal(7.7m, HelperClassStreamHelper.getValidUST("7,7"));
            CProperties p = publicProperties.Instance().PropertiesClass;
            Assert.Equal(7.7m, HelperClassStreamHelper.getAlternativeVATValue("7,7"));
            try
            {
                // With flat-rate taxation, any positive rate becomes 8.1 and zero stays zero; the
                // string form returns the rate with a comma. The setting is restored in finally
                // because the properties object is shared.
                p.NutzePauschaleVersteuerungsberechnung = CProperties.pauschalVersteuerung.sig;
                Assert.Equal(8.1m, HelperClassStreamHelper.getAlternativeVATValue("7,7"));
                Assert.Equal(0m, HelperClassStreamHelper.getAlternativeVATValue("0"));
                Assert.Equal("8,1", HelperClassStreamHelper.getAlternativeVATString("2.6"));
                Assert.Equal("0", HelperClassStreamHelper.getAlternativeVATString("0"));
            }
            finally
            {
                p.NutzePauschaleVersteuerungsberechnung = CProperties.pauschalVersteuerung.nein;
            }
        }

        [Fact]
        public void Stored_extra_costs_read_back_as_typed_table_and_as_document()
        {
            // The one stored string is read back two ways, as a typed table and as a document
            // object.
            string gespeichert = HelperClassStreamHelper.getStringFromTabelle(Extrakosten());

            DataTable dt = HelperClassStreamHelper.getExtraKostenTabelleFromString(gespeichert);
            DocumentElementExtraKosten doc = HelperClassStreamHelper.getExtrakostenFromSTring(gespeichert);

            // Selected comes back typed as bool, so the row values compare equal to true and false
            // below.
            Assert.Equal(typeof(bool), dt.Columns["Selected"].DataType);
            Assert.Equal(new object[] { true, true, false }, dt.Rows.Cast<DataRow>().Select(r => r["Selected"]));
            Assert.Equal(true, dt.Rows[1]["anzahlMinus1"]);
            // Only selected rows are listed, each followed by a pipe separator, so the text ends
            // in a trailing separator.
            Assert.Equal("Material | Raummiete | ", HelperClassStreamHelper.getExtrasFromCourses(doc));
            // The booking form's serializer must produce exactly the same string as the helper.
            Assert.Equal(gespeichert, frmBookingSpecificationsNewPriceModel.Instance().getStringFromDataTable(Extrakosten()));
            // Writing with the extra true argument still reads back all three rows.
            Assert.Equal(3, HelperClassStreamHelper.getExtraKostenTabelleFromString(HelperClassStreamHelper.getStringFromTabelle(Extrakosten(), true)).Rows.Count);
        }

        [Fact]
        public void Unreadable_stored_tables_give_the_empty_default_tables()
        {
            // Text that is not XML yields the empty extra-cost table with its ten default columns,
            // without Selected, instead of an exception.
            Assert.Equal(new[] { "Beschreibung", "KostenJeEinheit", "BruttoKosten", "Umsatzsteuer", "Gesamtkosten", "AnzahlEinheiten", "NettoGesamtPreis", "ErloesKonto", "Kostenstelle", "anzahlMinus1" },
                HelperClassStreamHelper.getExtraKostenTabelleFromString("kein xml").Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(0, HelperClassStreamHelper.getExtraKostenTabelleFromString("kein xml").Rows.Count);
            // Null, an empty document and an empty string each yield a default. The price and VAT
            // tables get four columns, the discount-card table gets two named columns, the
            // extra-cost list is empty, and the VAT details document is null.
            Assert.Equal(4, HelperClassStreamHelper.getPreisDetailsFromString(null).Columns.Count);
            Assert.Equal(4, HelperClassStreamHelper.getdtUmsatzsteuerFromString("<DocumentElement />").Columns.Count);
            Assert.Equal(new[] { "RabattkartenText", "RabattBetrag" }, HelperClassStreamHelper.getRabattkartenFromString("<DocumentElement />").Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Empty(HelperClassStreamHelper.getExtrakostenFromSTring("<DocumentElement />").ExtraKostenTabelle);
            Assert.Null(HelperClassStreamHelper.getUSTDetailsFromSTring(""));
        }

        [Fact]
        public void Stored_vat_and_price_tables_read_back_with_decimals_in_either_separator()
        {
            DataTable ust = HelperClassStreamHelper.addRowdtUmsatzsteuer(HelperClassStreamHelper.createdtUmsatzsteuer(), 100m, 8.1m, true);
            Assert.Equal(8.1m, HelperClassStreamHelper.getUmsatzsteuerComplete(HelperClassStreamHelper.getdtUmsatzsteuerFromString(HelperClassStreamHelper.getStringFromTabelle(ust))));
            // Comma decimals such as 8,1 and 108,10 read as 8.1 and 108.1, the same values a
            // point-separated string gives.
            DataTable komma = HelperClassStreamHelper.getdtUmsatzsteuerFromString("<DocumentElement><UmsatzsteuerDetails><UST>8,1</UST><NettoBetrag>100,00</NettoBetrag><USTBetrag>8,10</USTBetrag><BruttoBetrag>108,10</BruttoBetrag></UmsatzsteuerDetails></DocumentElement>");
            Assert.Equal(8.1m, HelperClassStreamHelper.getUmsatzsteuerComplete(komma));
            Assert.Equal(108.1m, Convert.ToDecimal(komma.Rows[0]["BruttoBetrag"], System.Globalization.CultureInfo.InvariantCulture));

            // The price details mix comma and point decimals across rows and columns; both read as
            // the same numbers.
            string preise = "<DocumentElement><PreisDetails><Beschreibung>Normalpreis</Beschreibung><PreisNetto>100,50</PreisNetto><PreisBrutto>108.64</PreisBrutto><Umsatzsteuer>8,1</Umsatzsteuer><Selected>true</Selected></PreisDetails>"
                + "<PreisDetails><Beschreibung>Material</Beschreibung><PreisNetto>10</PreisNetto><PreisBrutto>10.81</PreisBrutto><Umsatzsteuer>8.1</Umsatzsteuer><Selected>false</Selected></PreisDetails></DocumentElement>";
            DataTable pd = HelperClassStreamHelper.getPreisDetailsFromString(preise);
            Assert.Equal(100.50m, Convert.ToDecimal(pd.Rows[0]["PreisNetto"], System.Globalization.CultureInfo.InvariantCulture));
            Assert.Equal(8.1m, Convert.ToDecimal(pd.Rows[0]["Umsatzsteuer"], System.Globalization.CultureInfo.InvariantCulture));
            Assert.Equal(new object[] { true, false }, pd.Rows.Cast<DataRow>().Select(r => r["Selected"]));
            // Only the selected Normalpreis row appears in the extras text.
            Assert.Equal("Normalpreis | ", HelperClassStreamHelper.getExtrasFromTarife(HelperClassStreamHelper.getExtraTarifeFromSTring(preise)));
        }

        [Fact]
        public void Stored_discount_cards_read_back_with_decimal_amounts()
        {
            DataTable karten = new DataTable("RabattkartenTabelle");
            karten.Columns.Add("RabattkartenText", typeof(string));
            karten.Columns.Add("RabattBetrag", typeof(decimal));
            karten.Rows.Add("10er Karte", 12.5m);

            // Two writer and reader pairs are checked. The first pair passes the table name
            // RabattkartenTabelle explicitly; the second uses the generic table writer.
            DataTable gelesen = HelperClassStreamHelper.getRabattkartenTabelleFromString(HelperClassStreamHelper.getStringFromDataTable(karten, "RabattkartenTabelle"));
            DataTable gelesen2 = HelperClassStreamHelper.getRabattkartenFromString(HelperClassStreamHelper.getStringFromTabelle(karten));

            // RabattBetrag comes back as the decimal 12.5 next to the card text.
            Assert.Equal(new object[] { "10er Karte", 12.5m }, gelesen.Rows[0].ItemArray);
            Assert.Equal(12.5m, Convert.ToDecimal(gelesen2.Rows[0]["RabattBetrag"]));
        }
    }
}
