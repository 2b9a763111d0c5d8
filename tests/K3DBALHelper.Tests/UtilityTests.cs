/*
 * Unit tests pin down the results of the program's shared helpers: time overlaps, date arithmetic,
 * password rules, list and text splitting, XML and JSON round trips, Base64, text files, zip
 * extraction and image loading. UtilityTests needs no database and builds its inputs inline or in
 * temporary files, which each test deletes at its end. UtilityDbTests derives from DatabaseTest,
 * so it joins the "database" collection and runs only after the shared TestEnvironment has been
 * built. Several checks call two copies of the same helper in different classes and expect both to
 * agree.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using K3Daten;
using K3Daten.Data;
using KursOrganizer;
using Xunit;
using Pwd = K3Daten.HelperClassStreamHelper.PwdReturnReason;

namespace K3DBALHelper.Tests
{
    public class UtilityTests
    {
        /// <summary>
        /// Builds a fresh temp path from a "tprice-" prefix, 32 hex digits of a new Guid and the
        /// suffix, so parallel tests never share a file; an empty suffix gives a path used as a
        /// target folder.
        /// </summary>
        private static string TempFile(string suffix = ".txt") => Path.Combine(Path.GetTempPath(), "tprice-" + Guid.NewGuid().ToString("N") + suffix);

        [Theory]
        [InlineData("10:00", "12:00", "11:00", "13:00", true)]
        [InlineData("10:00", "12:00", "12:00", "13:00", false)]
        [InlineData("12:00", "13:00", "10:00", "12:00", false)]
        [InlineData("10:00", "11:00", "11:01", "12:00", false)]
        public void Periods_overlap_unless_they_only_touch_or_lie_apart(string s1, string e1, string s2, string e2, bool overlap)
        {
            // Puts every clock time on the same day, so only the hours and minutes decide the
            // case.
            DateTime t(string hm) => new DateTime(2024, 3, 5).Add(TimeSpan.Parse(hm));

            // Tracing the rows, 10:00–12:00 against 11:00–13:00 overlaps, but 10:00–12:00 against
            // 12:00–13:00 only touches at 12:00 and counts as no overlap, in either order.
            Assert.Equal(overlap, streamHelperTimeCalculations.checkInterceptionOfTwoPeriodsOfTime(t(s1), t(e1), t(s2), t(e2)));
        }

        [Fact]
        public void Date_and_time_join_to_the_minute_in_both_copies()
        {
            // The date carries a late time and the time carries a dummy year, so the result shows
            // which part comes from which argument.
            var datum = new DateTime(2024, 3, 5, 23, 59, 59);
            var zeit = new DateTime(1900, 1, 1, 18, 45, 30);

            // Date from the first value, hour and minute from the second, seconds dropped:
            // 2024-03-05 23:59:59 with 18:45:30 gives 2024-03-05 18:45:00.
            Assert.Equal(new DateTime(2024, 3, 5, 18, 45, 0), streamHelperTimeCalculations.setDateAndTime(datum, zeit));
            Assert.Equal(new DateTime(2024, 3, 5, 18, 45, 0), HelperClassStreamHelper.setDateAndTime(datum, zeit));
        }

        [Theory]
        [InlineData("Abc1!", Pwd.NotEnoughLetters)]
        [InlineData("abcdefg1!", Pwd.NoUpperCase)]
        [InlineData("ABCDEFG1!", Pwd.NoLowerCase)]
        [InlineData("Abcdef 1!", Pwd.NoSpecials)]
        [InlineData("Abcdefgh!", Pwd.NoNumbers)]
        [InlineData("Abcdefg1", Pwd.NoSpecials)]
        [InlineData("Abcdefg1!", Pwd.PassedTest)]
        public void A_password_needs_length_both_cases_a_digit_and_a_special_without_space(string pwd, Pwd result)
        {
            // "Abc1!" fails on length first; the space in "Abcdef 1!" makes it fail as NoSpecials,
            // just as "Abcdefg1" with no special at all does.
            Assert.Equal(result, HelperClassStreamHelper.isValidPwd(pwd));
        }

        [Fact]
        public void Month_week_quarter_and_age_helpers_handle_month_ends_leap_years_and_weekends()
        {
            // The time of day is dropped as well as the day, and 2024 as a leap year ends February
            // on the 29th while 2023 ends on the 28th.
            Assert.Equal(new DateTime(2024, 2, 1), HelperClassStreamHelper.GetFirstDayOfMonth(new DateTime(2024, 2, 29, 13, 0, 0)));
            Assert.Equal(new DateTime(2024, 2, 1), centralTempDataStore.GetFirstDayOfMonth(new DateTime(2024, 2, 29, 13, 0, 0)));
            Assert.Equal(new DateTime(2024, 2, 29), HelperClassStreamHelper.GetTheLastDayOfMonth(new DateTime(2024, 2, 3)));
            Assert.Equal(new DateTime(2023, 2, 28), centralTempDataStore.GetTheLastDayOfMonth(new DateTime(2023, 2, 3)));
            Assert.Equal(new DateTime(2024, 12, 31), HelperClassStreamHelper.GetTheLastDayOfMonth(new DateTime(2024, 12, 31, 8, 0, 0)));
            // Weeks run Monday to Sunday: Sunday 2024-03-10 maps back to Monday 2024-03-04, and a
            // Monday maps to itself at midnight.
            Assert.Equal(new DateTime(2024, 3, 4), HelperClassStreamHelper.GetFirstDayOfWeek(new DateTime(2024, 3, 10, 9, 0, 0)));
            Assert.Equal(new DateTime(2024, 3, 4), HelperClassStreamHelper.GetFirstDayOfWeek(new DateTime(2024, 3, 4, 9, 0, 0)));
            Assert.Equal(new DateTime(2024, 3, 10), HelperClassStreamHelper.GetLastDayOfWeek(new DateTime(2024, 3, 4, 9, 0, 0)));
            Assert.Equal(40, HelperClassStreamHelper.GetAgeFromDate(new DateTime(1984, 3, 5), new DateTime(2024, 3, 5)));
            // Born 1984-03-06, the person is one day short of the 40th birthday on 2024-03-05, so
            // the age is 39; a 29 February birthday has not yet been reached on 28 February 2023.
            Assert.Equal(39, HelperClassStreamHelper.GetAgeFromDate(new DateTime(1984, 3, 6), new DateTime(2024, 3, 5)));
            Assert.Equal(23, HelperClassStreamHelper.GetAgeFromDate(new DateTime(2000, 2, 29), new DateTime(2023, 2, 28)));
            // Each quarter is tested at its first and last month, and the expected text is two
            // digits with a leading zero.
            foreach (var (monat, quartal) in new[] { (1, "01"), (3, "01"), (4, "02"), (6, "02"), (7, "03"), (9, "03"), (10, "04"), (12, "04") })
            {
                Assert.Equal(quartal, HelperClassStreamHelper.GetQuarter(new DateTime(2024, monat, 15)));
                Assert.Equal(quartal, streamHelperESR.GetQuarter(new DateTime(2024, monat, 15)));
            }
            // The year is reduced to its last two digits with a leading zero, so 2007 gives "07".
            Assert.Equal("07", HelperClassStreamHelper.GetYear(new DateTime(2007, 1, 1)));
            Assert.Equal("24", streamHelperESR.GetYear(new DateTime(2024, 1, 1)));
        }

        [Fact]
        public void Dates_are_shown_day_first()
        {
            Assert.Equal("05.03.2024", "2024-03-05 14:30".DateTimeFormatToDateOnly());
            // Text that does not parse as a date comes back unchanged instead of throwing.
            Assert.Equal("kein Datum", "kein Datum".DateTimeFormatToDateOnly());
        }

        [Fact]
        public void Lists_and_texts_are_split_joined_masked_and_formatted()
        {
            // Joining leaves a trailing semicolon, while splitting drops the empty pieces, so
            // "a;;b;" yields only two items.
            Assert.Equal("a;b;", HelperClassStreamHelper.ConvertListToSemicolonString(new List<string> { "a", "b" }));
            Assert.Equal(new[] { "a", "b" }, HelperClassStreamHelper.convertToListWithoutTranslate("a;;b;"));
            Assert.Empty(HelperClassStreamHelper.convertToListWithoutTranslate(null));
            // In "a, b ,c" the space after each comma goes but the space before it stays, giving
            // "b ".
            Assert.Equal(new[] { "a", "b ", "c" }, HelperClassStreamHelper.convertToListWithKomma("a, b ,c"));
            Assert.Equal(new[] { "imap", "993" }, HelperClassStreamHelper.convertToListForeMailClientConfiguration("imap||993|"));
            // Unlike the plain split above, which gives an empty list for null, this split gives
            // one empty string.
            Assert.Equal(new[] { "" }, HelperClassStreamHelper.convertToListForeMailClientConfiguration(null));
            Assert.Equal(new[] { "info@", "firma.ch" }, HelperClassStreamHelper.convertEmailToList("info@firma.ch"));
            Assert.Equal("123", HelperClassStreamHelper.getNumbers("Str_12a 3"));
            // The leading characters of a long number are masked with X and the last four kept; a
            // three-character value is returned as is.
            Assert.Equal("XXXX5678", HelperClassStreamHelper.xIT("12345678"));
            Assert.Equal("123", HelperClassStreamHelper.xIT("123"));
            Assert.True(procHelper.ToBool(-1));
            Assert.False(procHelper.ToBool(0));
            // The currency texts are checked inside a Kultur scope for "de-CH", disposed before
            // the test ends; "CH" picks the CHF symbol, placed after or before the amount.
            using (new Kultur("de-CH"))
            {
                Assert.Equal("12.50 CHF", HelperClassStreamHelper.getCurValue(12.5m, "CH"));
                Assert.Equal("CHF 12.50", HelperClassStreamHelper.getCurValueFirst(12.5m, "CH"));
            }
        }

        [Fact]
        public void Objects_and_texts_survive_xml_json_and_base64()
        {
            var liste = new PaymentMethodList { ClientConfiguration = { new paymentItem { NameDesZahlverfahrens = "Monatlich", anzahlZahlungen = 12, TerminGroup = "Month", isSEPABased = true } } };

            // The same object is written once with namespaces and once without; Deserialize must
            // read both forms.
            string xml = HelperClassStreamHelper.Serialize(liste);
            string ohne = HelperClassStreamHelper.SerializeWithoutNameSpaces(liste);
            Assert.Equal(12, HelperClassStreamHelper.Deserialize<PaymentMethodList>(xml).ClientConfiguration[0].anzahlZahlungen);
            Assert.StartsWith("<PaymentMethodList>", ohne);
            Assert.Equal("Month", HelperClassStreamHelper.Deserialize<PaymentMethodList>(ohne).ClientConfiguration[0].TerminGroup);

            string datei = TempFile(".json");
            HelperClassStreamHelper.WriteToJsonFile(datei, liste);
            Assert.True(HelperClassStreamHelper.ReadFromJsonFile<PaymentMethodList>(datei).ClientConfiguration[0].isSEPABased);
            File.Delete(datei);

            // Umlaut and ß are in the text so that the round trip also covers non-ASCII
            // characters.
            Assert.Equal("Grüezi ß", HelperClassStreamHelper.Base64Decode(HelperClassStreamHelper.Base64Encode("Grüezi ß")));
            Assert.Equal(new byte[] { 1, 2, 255 }, HelperClassStreamHelper.GetBytesFromBase64String(Convert.ToBase64String(new byte[] { 1, 2, 255 })));
            var sw = new StringWriter();
            // The test expects WriteStartDocument to write nothing, so no XML declaration reaches
            // the writer.
            new XTWFND(sw).WriteStartDocument();
            Assert.Equal("", sw.ToString());
        }

        [Fact]
        public void Text_files_are_written_appended_and_read_by_line()
        {
            string datei = TempFile();
            var text = new TextDatei();
            text.WriteFile(datei, "eins\r\nzwei");
            text.Append(datei, "\r\ndrei");
            text.WriteLine(datei, 2, "neu", true);
            text.WriteLine(datei, 1, "null", false);
            text.WriteLine(datei, 7, "sieben", false);

            Assert.Equal("null\r\neins\r\nneu\r\ndrei\r\n\r\n\r\nsieben", text.ReadFile(datei));
            Assert.Equal("neu", text.ReadLine(datei, 3));
            // A line past the end and a file that does not exist both read as an empty string.
            Assert.Equal("", text.ReadLine(datei, 9));
            Assert.Equal("", text.ReadFile(datei + ".fehlt"));
            // This write appends "acht" directly after "sieben", then a line break.
            procHelper.WriteFile(datei, "acht");
            Assert.EndsWith("siebenacht\r\n", File.ReadAllText(datei));
            Assert.Equal(Convert.ToBase64String(File.ReadAllBytes(datei)), HelperClassStreamHelper.GetBase64StringFromFile(datei));
            File.Delete(datei);
        }

        [Fact]
        public void A_zip_archive_is_extracted_with_its_folders()
        {
            string zip = TempFile(".zip");
            string ziel = TempFile("");
            // The archive bytes are written as given; the check below expects a file inside a
            // subfolder, so extraction must create the folder.
            File.WriteAllBytes(zip, Convert.FromBase64String("UEsDBBQAAAAAAGBsjV3RMXK5BQAAAAUAAAAMAAAAT3JkbmVyL2EudHh0aGFsbG9QSwECFAMUAAAAAABgbI1d0TFyuQUAAAAFAAAADAAAAAAAAAAAAAAApIEAAAAAT3JkbmVyL2EudHh0UEsFBgAAAAABAAEAOgAAAC8AAAAAAA=="));

            HelperClassStreamHelper.UnzipArchive(zip, ziel);

            Assert.Equal("hallo", File.ReadAllText(Path.Combine(ziel, "Ordner", "a.txt")));
            Directory.Delete(ziel, true);
            File.Delete(zip);
        }

        [Fact]
        public void Images_load_from_a_local_url_from_a_file_and_from_bytes()
        {
            string datei = TempFile(".png");
            using (var bild = new Bitmap(7, 5))
                bild.Save(datei, ImageFormat.Png);
            byte[] png = File.ReadAllBytes(datei);
            // Binding to port 0 lets the system pick a free port; the listener is stopped at once
            // so that HttpListener can take the port.
            var port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)port.LocalEndpoint).Port + "/bild.png";
            port.Stop();
            using (var server = new HttpListener())
            {
                server.Prefixes.Add(url.Replace("bild.png", ""));
                server.Start();
                Task bedienen = Task.Run(() =>
                {
                    // Exactly two requests are served, one for GetByteArray and one for GetImage;
                    // a third call to the URL would block.
                    for (int i = 0; i < 2; i++)
                    {
                        HttpListenerContext c = server.GetContext();
                        c.Response.ContentType = "image/png";
                        c.Response.OutputStream.Write(png, 0, png.Length);
                        c.Response.Close();
                    }
                });

                Assert.Equal(new Size(7, 5), HelperClassStreamHelper.byteArrayToImage(HelperClassStreamHelper.GetByteArray(url)).Size);
                Assert.Equal(new Size(7, 5), HelperClassStreamHelper.GetImage(url).Size);
                // The wait is bounded to five seconds so that a failed request cannot hang the
                // test run.
                bedienen.Wait(5000);
            }

            // A file URI goes through the same byte download as the HTTP address.
            Assert.Equal(new Size(7, 5), HelperClassStreamHelper.byteArrayToImage(HelperClassStreamHelper.GetByteArray(new Uri(datei).AbsoluteUri)).Size);
            Assert.Equal(new Size(7, 5), HelperClassStreamHelper.byteArrayToImage_FixedGDIerror(datei).Size);
            // A missing file yields null rather than an exception.
            Assert.Null(HelperClassStreamHelper.byteArrayToImage_FixedGDIerror(datei + ".fehlt"));
            File.Delete(datei);
        }
    }

    public class UtilityDbTests : DatabaseTest
    {
        public UtilityDbTests(TestEnvironment environment) : base(environment) { }

        [Fact]
        public void Past_execution_dates_move_to_today_and_prices_show_the_currency_of_the_culture()
        {
            DateTime morgen = DateTime.Today.AddDays(1);
            // A date in the past is moved to today, while tomorrow stays unchanged; one minute
            // before midnight already counts as past.
            Assert.Equal(DateTime.Today, BookingMethods.validateAusfuehrungstermin(DateTime.Today.AddDays(-1)));
            Assert.Equal(morgen, BookingMethods.validateAusfuehrungstermin(morgen));
            Assert.Equal(DateTime.Today, frmBookingSpecificationsNewPriceModel.validateAusfuehrungstermin(DateTime.Today.AddMinutes(-1)));
            Assert.Equal(morgen, frmBookingSpecificationsNewPriceModel.validateAusfuehrungstermin(morgen));
            using (new Kultur("de-CH"))
                Assert.Equal("12.50 CHF", BookingMethods.getCurVal(12.5m));
        }

        [Fact]
        public void Stored_lists_split_on_their_delimiter_and_drop_empty_pieces()
        {
            // The default delimiter is a semicolon and empty pieces are dropped; a second argument
            // sets another delimiter, and null gives an empty list.
            Assert.Equal(new[] { "Mail", "Telefon" }, HelperClassStreamHelper.convertToList("Mail;;Telefon;"));
            Assert.Equal(new[] { "a", "b" }, HelperClassStreamHelper.convertToList("a|b|", "|"));
            Assert.Empty(HelperClassStreamHelper.convertToList(null));
        }
    }
}
