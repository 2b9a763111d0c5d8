/*
 * Pins the ESR coding line, short reference and account text built by streamHelperESR and
 * HelperClassStreamHelper to fixed strings, and checks that the two classes agree wherever both
 * are called. A coding line is asserted as an amount block ending in '>', a 27-digit reference
 * ending in '+', then a blank and an account block ending in '>'. One test switches the shared
 * settings singleton to the alternative layout and resets it in finally. The last test parses a
 * built payment file into the shared centralTempDataStore and reads the list back.
 */
using System;
using System.Collections.Generic;
using K3.classes;
using K3Daten;
using K3Daten.Data;
using KursOrganizer;
using Xunit;

namespace K3DBALHelper.Tests
{
    public class EsrTests
    {
        [Fact]
        public void The_coding_line_carries_amount_reference_and_account_with_their_check_digits()
        {
            string line = streamHelperESR.ESRLang(new DateTime(2023, 5, 10), "42", "4711", "3949.75", Waehrung.firs, "162", null);

            // Amount 3949.75 is 394975 hundredths, padded to ten digits after prefix 01 and
            // followed by check digit 3; the reference closes with check digit 7; account 162
            // becomes 01, 000162 and check digit 8.
            Assert.Equal("0100003949753>000230204711000420000000007+ 010001628>", line);
            // HelperClassStreamHelper gets Waehrung._Franken where streamHelperESR gets
            // Waehrung.firs, yet the lines must match; streamHelperESR gives prefix 03 for
            // _Franken, as the francs test shows.
            Assert.Equal(line, HelperClassStreamHelper.ESRLang(new DateTime(2023, 5, 10), "42", "4711", "3949.75", Waehrung._Franken, "162", null));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void The_undated_coding_line_checks_the_account_with_its_prefix_in_both_copies(bool copy)
        {
            // copy picks which class builds the line, so one theory covers both.
            string line = copy ? HelperClassStreamHelper.ESRLang("42", "4711", "3949.75", Waehrung._Franken, "162")
                : streamHelperESR.ESRLang("42", "4711", "3949.75", Waehrung.firs, "162");

            // Against the dated line only the front of the reference differs, being zeros here,
            // which moves its check digit from 7 to 5; amount and account blocks are identical.
            Assert.Equal("0100003949753>000000004711000420000000005+ 010001628>", line);
        }

        [Fact]
        public void The_amount_is_written_in_hundredths_with_its_check_digit()
        {
            // 12.5 gives 1250 hundredths, written as 0000001250 with check digit 5.
            Assert.StartsWith("0100000012505>", streamHelperESR.ESRLang("42", "4711", "12.5", Waehrung.firs, "162"));
        }

        [Fact]
        public void Francs_take_the_prefix_03_on_amount_and_account()
        {
            // Only both 01 prefixes turn into 03, moving the amount check digit from 3 to 2 and
            // the account one from 8 to 5; the reference is unchanged.
            Assert.Equal("0300003949752>000000004711000420000000005+ 030001625>", streamHelperESR.ESRLang("42", "4711", "3949.75", Waehrung._Franken, "162"));
        }

        [Fact]
        public void The_short_reference_is_grouped_two_then_fives_and_both_copies_agree()
        {
            // The 12-digit second argument comes first, then 13947, then nine zeros and check
            // digit 1, 27 digits shown as 2 plus five groups of 5.
            Assert.Equal("21 00000 00003 13947 00000 00001", streamHelperESR.ESRKurz("13947", "210000000003"));
            Assert.Equal("21 00000 00003 13947 00000 00001", HelperClassStreamHelper.ESRKurz("13947", "210000000003"));
        }

        [Theory]
        [InlineData(2024, 3, 31, "00 02401 04711 00042 00000 00006")]
        [InlineData(2023, 12, 31, "00 02304 04711 00042 00000 00001")]
        public void The_dated_short_reference_keys_year_and_quarter_and_takes_a_new_invoice_number(int y, int m, int d, string expected)
        {
            Assert.Equal(expected, streamHelperESR.ESRKurz(new DateTime(y, m, d), "42", "4711", null));
            // Booking 4711 passed fourth with 1 third gives the same reference as 4711 third with
            // a null fourth argument.
            Assert.Equal(expected, streamHelperESR.ESRKurz(new DateTime(y, m, d), "42", "1", "4711"));
        }

        [Fact]
        public void An_eight_digit_booking_number_keeps_the_reference_at_27_digits()
        {
            // With booking 4711 nine zeros stand before the check digit; the eight digits 12345678
            // leave room for six, so the length stays 27.
            Assert.Equal("00 02401 12345 67800 04200 00003", streamHelperESR.ESRKurz(new DateTime(2024, 3, 31), "42", "12345678", null));
            // Splitting on '>' and '+' leaves the reference as element 1, between amount and
            // account.
            Assert.Equal("000240112345678000420000003", streamHelperESR.ESRLang(new DateTime(2024, 3, 31), "42", "12345678", "10", Waehrung.firs, "162", null).Split('>', '+')[1]);
            Assert.Equal("000240112345678000420000003", HelperClassStreamHelper.ESRLang(new DateTime(2024, 3, 31), "42", "12345678", "10", Waehrung._Franken, "162", null).Split('>', '+')[1]);
        }

        [Fact]
        public void The_account_text_drops_a_leading_zero_of_the_reference_after_checking_it()
        {
            Assert.Equal("01-123456-9", streamHelperESR.ESREigeneReferenznummer("123456", Waehrung.firs, true));
            Assert.Equal("01-123456-9", HelperClassStreamHelper.ESREigeneReferenznummer("123456", Waehrung._Franken, true));
            // 000162 and 00162 both show as 00162, while check digit 8 equals that of the padded
            // block 010001628, so the check is taken before the leading zero goes.
            Assert.Equal("01-00162-8", streamHelperESR.ESREigeneReferenznummer("000162", Waehrung.firs, true));
            Assert.Equal("01-00162-8", streamHelperESR.ESREigeneReferenznummer("00162", Waehrung.firs, true));
            Assert.Equal("01-00162-8", HelperClassStreamHelper.ESREigeneReferenznummer("000162", Waehrung._Franken, true));
            Assert.Equal("010001628", HelperClassStreamHelper.ESRReferenznummer("162", Waehrung._Franken));
            // With the flag ESRReferenznummer writes dashes but keeps all six digits, unlike
            // ESREigeneReferenznummer.
            Assert.Equal("01-000162-8", HelperClassStreamHelper.ESRReferenznummer("00162", Waehrung._Franken, true));
        }

        [Fact]
        public void The_alternative_layout_uses_the_configured_constant_and_accounts()
        {
            // PropertiesClass hangs on a process-wide singleton, so the finally block returns each
            // changed setting to its default for later tests.
            CProperties p = publicProperties.Instance().PropertiesClass;
            try
            {
                p.nutzeAlternativesESRErzeugungsverfahren = CProperties.boolVal._true;
                p.ESRKonstante = "123456";
                p.ESRAlternativeKontoNummer = "01-162-8";
                p.ESREigeneKontoNummerReferenzzeile = "010001628";

                // The constant 123456 opens the reference and 98765 ends it; the expected value is
                // fixed although DateTime.Today varies, so the date does not enter this layout.
                Assert.Equal("12 34560 00000 00420 00000 98765", streamHelperESR.ESRKurz(DateTime.Today, "42", "1", "9876"));
                Assert.Equal("0100003949753>123456000000004200000098765+ 010001628>", streamHelperESR.ESRLang(DateTime.Today, "42", "9876", "3949.75", Waehrung.firs, "162", null));
                Assert.Equal("0100003949753>123456000000004200000098765+ 010001628>", HelperClassStreamHelper.ESRLang(DateTime.Today, "42", "9876", "3949.75", Waehrung._Franken, "162", null));
                // The account text is ESRAlternativeKontoNummer as configured, without the
                // zero-dropping of the default layout.
                Assert.Equal("01-162-8", streamHelperESR.ESREigeneReferenznummer("000162", Waehrung.firs, true));
                Assert.Equal("01-162-8", HelperClassStreamHelper.ESREigeneReferenznummer("000162", Waehrung.firs, true));
            }
            finally
            {
                p.nutzeAlternativesESRErzeugungsverfahren = CProperties.boolVal.nein;
                p.ESRKonstante = p.ESRAlternativeKontoNummer = p.ESREigeneKontoNummerReferenzzeile = string.Empty;
            }
        }

        /// <summary>
        /// Builds one 100-character payment record: type, account block, 27-digit reference,
        /// ten-digit amount, fixed fields, then the value the parser returns as Datum.
        /// </summary>
        private static string V11(string art, string referenz, string betrag, string gutschrift)
        {
            return art + "010001628" + referenz + betrag + "0000000000" + "230510" + "230511" + gutschrift + "000000000" + "0" + "000000000" + "0000";
        }

        [Fact]
        public void A_payment_file_gives_one_entry_per_payment_and_leaves_out_its_total_record()
        {
            // Two payments using the references of the coding-line tests, then a 999 line of the
            // same width whose twelve-digit field 000000396225 equals 394975 plus 1250.
            var file = new List<string>
            {
                V11("002", "000230204711000420000000007", "0000394975", "230512"),
                V11("002", "000000004711000420000000005", "0000001250", "230513"),
                "999010001628" + new string('9', 27) + "000000396225" + "000000000002" + "230513" + "000000000" + new string(' ', 22)
            };

            // Parsing fills ESRV11LeseListe on the shared singleton, which the next line reads.
            centralTempDataStore.Instance().createESRListeFromString(file);

            var liste = centralTempDataStore.Instance().ESRV11LeseListe;
            // Three lines give two entries: the 999 line yields none.
            Assert.Equal(2, liste.Count);
            Assert.Equal("000230204711000420000000007", liste[0].esrCode);
            Assert.Equal("0000394975", liste[0].Betrag);
            Assert.Equal("230512", liste[0].Datum);
            Assert.Equal("000000004711000420000000005", liste[1].esrCode);
            Assert.Equal("230513", liste[1].Datum);
        }
    }
}
