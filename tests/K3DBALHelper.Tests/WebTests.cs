/*
 * Tests how courses, memberships, products and undated courses are published as web rows, and how
 * online content links and booking history are built for a participant. Each test first builds
 * entities in the local Session with the Course, Person and Contract helpers. It then runs them
 * through webHelpers, usually via Upload, which narrows the course list with Only. Finally it
 * reads the resulting tblKursDetailsProc rows back from the web database through WebRows. The
 * constructor switches the thread to de-CH, and Dispose restores the culture, German language
 * items and the loaded properties, so settings changed in one test do not carry into the next.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using DevExpress.XtraSplashScreen;
using K3;
using K3.classes;
using K3Daten;
using Newtonsoft.Json.Linq;
using Xunit;

namespace K3DBALHelper.Tests
{
    /// <summary>
    /// Session and Unique come from DatabaseTest. xUnit creates a new instance for each test and
    /// calls Dispose after it, so the culture switch and the cleanup wrap every single test.
    /// </summary>
    public class WebTests : DatabaseTest, IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so this holds the culture in effect
        /// before the switch to de-CH, which Dispose puts back.
        /// </summary>
        private readonly CultureInfo culture = Thread.CurrentThread.CurrentCulture;

        public WebTests(TestEnvironment environment) : base(environment)
        {
            // Expected strings below, such as "dd.MM.yyyy" date ranges, "CHF 120.00" and short
            // dates, are formatted under this culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-CH");
        }

        public void Dispose()
        {
            Thread.CurrentThread.CurrentCulture = culture;
            // The multi-language test and the upload paths may change the active language items,
            // so German is set back for the next test.
            languageChoise.setAllLanguageItems(languageChoise.languages.de);
            // Tests assign settings straight onto PropertiesClass, for example the internal-course
            // GUID or the price correction flag; loading again here means the next test starts
            // from the loaded settings, not from those assignments.
            publicProperties.Instance().load();
        }

        /// <summary>
        /// Builds one published, fixed-status course priced 120, with its location "Zentrum", room
        /// and pool, plus `dates` sessions one week apart and two hours long. Example: start at day
        /// 10 18:00 with dates 2 gives 18:00–20:00 on day 10 and on day 17.
        /// </summary>
        internal static tblKursTimelineMainEntry Course(Session s, string name, DateTime start, int dates = 2)
        {
            var ort = new tblKursstandorte(s) { Standortname = "Zentrum", Standort = "Zürich", PLZ = "8000", Strasse = "Hauptstr.", STHausnummer = "1", Aktiv = true, repGuid = Guid.NewGuid().ToString() };
            var raum = new tblKursortDetails(s) { Raum = "Raum " + name, refTotblKurstandorte = ort, tblKursstandorte = ort, repGuid = Guid.NewGuid().ToString() };
            var pool = new tblKursPool(s) { KursBezeichung = name, KursShort = name + "_1", Aktiv = true, repGuid = Guid.NewGuid().ToString() };
            var kurs = new tblKursTimelineMainEntry(s) { KursIDReftblKursPool = pool, KursRaumID = raum, Kursnummer = name, DisplayedKursName = name, BruttoPreis = 120m, IsWebPublished = true, Status = buchungsStatus.feststehend };
            for (int i = 0; i < dates; i++)
                new tblKursTimeline(s) { GuidKursID = kurs, KursIDReftblKursPool = pool, KursRaumID = raum, KursOrtID = ort, StartTime = start.AddDays(7 * i), EndTime = start.AddDays(7 * i).AddHours(2), Kursnummer = name, DisplayedKursName = name };
            // Referenced objects are saved before the objects pointing at them, and the course
            // before its sessions.
            ort.Save(); raum.Save(); pool.Save(); kurs.Save();
            // The sessions are reached through the course's KursTimeLine association, which the
            // loop filled by setting GuidKursID.
            kurs.KursTimeLine.ToList().ForEach(d => d.Save());
            return kurs;
        }

        /// <summary>
        /// Restricts the upload to the given courses by their GuidKursID, so other courses in the
        /// shared test database are not published by the call.
        /// </summary>
        private static XPCollection<tblKursTimelineMainEntry> Only(Session s, params tblKursTimelineMainEntry[] kurse)
        {
            return new XPCollection<tblKursTimelineMainEntry>(s, new InOperator("GuidKursID", kurse.Select(k => k.GuidKursID).ToArray()));
        }

        /// <summary>
        /// Because kurse comes after the optional flags, callers pass it by name. The fixed false
        /// between update and checkDeleted is an argument the tests never vary, and the owner
        /// window is null.
        /// </summary>
        private static void Upload(Session s, bool update = false, bool checkDeleted = false, params tblKursTimelineMainEntry[] kurse)
        {
            webHelpers.EintragKursListeWebEinfach(Only(s, kurse), globaleWerte.Instance().WebConnect, new SplashScreenManager(), null, update, false, checkDeleted);
        }

        /// <summary>
        /// A new web session per call means the rows are read from the database after the upload,
        /// not from objects cached by an earlier query.
        /// </summary>
        private static tblKursDetailsProc[] WebRows(string property, object value)
        {
            using (var web = globaleWerte.Instance().WebConnect.GetNewSession())
                return new XPCollection<tblKursDetailsProc>(web, new BinaryOperator(property, value)).ToArray();
        }

        [Fact]
        public void Course_list_upload_writes_a_web_row_per_course()
        {
            string name = Unique("Web");
            // Ten days ahead keeps the course and its booking deadline in the future.
            var start = DateTime.Today.AddDays(10).AddHours(18);
            var kurs = Course(Session, name, start);

            Upload(Session, kurse: kurs);

            var row = Assert.Single(WebRows("GuidKursID", kurs.GuidKursID.ToString()));
            // Datum spans the first to the last session, so two sessions seven days apart give
            // "start - start+7".
            Assert.Equal(start.ToString("dd.MM.yyyy") + " - " + start.AddDays(7).ToString("dd.MM.yyyy"), row.Datum);
            Assert.Equal(name, row.DisplayedKursName);
            Assert.Equal(120m, row.BruttoPreis);
            Assert.Equal("Zentrum", row.Ort);
            // The unit text repeats the session count, 2, in front of the same date range.
            Assert.Equal("2 x im Zeitraum: " + row.Datum, row.CourseUnitTranslation);
            Assert.Equal("CHF 120.00" + Environment.NewLine + "Gesamtpreis", row.PricePerUnitForDisplay);
            // Each session is one "<tr>" table row in TimeLineDate, so splitting on it yields one
            // piece per session.
            Assert.Equal(2, row.TimeLineDate.Split(new[] { "<tr>" }, StringSplitOptions.RemoveEmptyEntries).Length);
            // The deadline is the earliest session start minus the configured days; with, for
            // example, 3 days and a start at day 10 18:00, it is day 7 18:00.
            Assert.Equal(kurs.KursTimeLine.Min(d => d.StartTime).AddDays(-publicProperties.Instance().PropertiesClass.AnmeldeschlussBerechnungInTagen), row.lastCalculatedBookingDate);
        }

        [Fact]
        public void The_web_row_takes_the_course_title_and_the_price_of_all_hours_where_set()
        {
            var kurs = Course(Session, Unique("Std"), DateTime.Today.AddDays(12).AddHours(9));
            // A title set on the course itself, distinct from the pool name, so the assertion
            // shows which source was used.
            kurs.DisplayedKursName = "Yoga spezial";
            kurs.Save();
            kurs.KursIDReftblKursPool.PreisBasiertAufEinzelstunden = true;
            // 15 per unit times 8 units is 120, the same as the course's BruttoPreis, so the
            // expected "Normalpreis CHF 120.00" holds for either way of computing it.
            kurs.KursIDReftblKursPool.BasispreisEinheit = 15m;
            kurs.KursIDReftblKursPool.AnzahlEinheiten = 8;
            kurs.KursIDReftblKursPool.Save();
            var props = publicProperties.Instance().PropertiesClass;
            // With ausKursSpezifikum the web title is expected to come from the course rather than
            // from the pool.
            props.nutzeUeberschreibmodusFuerKurstitelImWeb = KursOrganizer.CProperties.kurstitelAnzeigenQuelle.ausKursSpezifikum;
            props.WebPreisAnzeigeBeiEinzelStundenPreis = KursOrganizer.CProperties.webPreisAnzeigeBeiEinzelStundenKalkulation.anzahlEinheiten;

            Upload(Session, kurse: kurs);

            var row = Assert.Single(WebRows("GuidKursID", kurs.GuidKursID.ToString()));
            Assert.Equal("Yoga spezial", row.DisplayedKursName);
            Assert.Equal("Normalpreis CHF 120.00", row.extendedPriceInformation);
        }

        [Fact]
        public void The_web_row_shows_the_hours_and_price_of_the_first_tariff_not_defined_by_the_course()
        {
            var kurs = Course(Session, Unique("Tarif"), DateTime.Today.AddDays(9).AddHours(9));
            // The course price is set to what the pool computes for the course's organiser
            // address, so the row's price reflects the pool and not the helper's fixed 120.
            kurs.BruttoPreis = kurs.KursIDReftblKursPool.getBruttoPreis(kurs.VeranstalterAdresse);
            kurs.Save();
            // This tariff is flagged AsDefinedByCourse and is linked first; the row must skip it
            // and take the second tariff.
            var byCourse = new tblMitgliedschaft(Session) { Description = "Kurs", AsDefinedByCourse = true, CountSingleEvents = 1, BasePrice = 10m };
            var card = new tblMitgliedschaft(Session) { Description = "Zehner", CountSingleEvents = 10, BasePrice = 200m };
            byCourse.Save(); card.Save();
            new tblNMKurseTarife(Session) { RefToKursPool = kurs.KursIDReftblKursPool, RefIDToTarif = byCourse }.Save();
            new tblNMKurseTarife(Session) { RefToKursPool = kurs.KursIDReftblKursPool, RefIDToTarif = card }.Save();

            Upload(Session, kurse: kurs);

            var row = Assert.Single(WebRows("GuidKursID", kurs.GuidKursID.ToString()));
            // Expected: the ten single events of the card tariff as hours, and that tariff's gross
            // price as display price.
            Assert.Equal(new[] { 10m, card.getBruttoPreis }, new[] { row.getKursStunden, row.AnzeigePreis });
        }

        [Fact]
        public void Only_bookable_public_courses_with_a_location_reach_the_web()
        {
            // All four courses share one start, so each differs from a publishable course only by
            // the property set on it.
            var start = DateTime.Today.AddDays(5).AddHours(9);
            var customer = Course(Session, Unique("Kunde"), start);
            // A course attached to a customer must not be published.
            customer.AttachedCustomer = new tblTeilnehmer(Session) { Nachname = "Firma" };
            customer.Save();
            var noRoom = Course(Session, Unique("Ohne"), start);
            noRoom.KursRaumID = null;
            noRoom.Save();
            var closed = Course(Session, Unique("Zu"), start);
            // A pool marked as not bookable keeps its courses off the web.
            closed.KursIDReftblKursPool.courseBookingOptionsGeneral = tblKursPool.webSchnittstelleBuchungsmechanismus.kursIstNichtBuchbar;
            closed.KursIDReftblKursPool.Save();
            var intern = Course(Session, Unique("Intern"), start);
            // The internal-courses setting holds this course's GUID as a string; Dispose reloads
            // the properties afterwards.
            publicProperties.Instance().PropertiesClass.GuidInternalCourses = intern.GuidKursID.ToString();

            Upload(Session, kurse: new[] { customer, noRoom, closed, intern });

            // None of the four may produce a row, each for its own reason.
            foreach (var kurs in new[] { customer, noRoom, closed, intern })
                Assert.Empty(WebRows("GuidKursID", kurs.GuidKursID.ToString()));
        }

        [Fact]
        public void Upload_with_update_rewrites_the_existing_web_row()
        {
            var kurs = Course(Session, Unique("Upd"), DateTime.Today.AddDays(3).AddHours(9));
            // The first upload creates the row; the price is then changed locally only.
            Upload(Session, kurse: kurs);
            kurs.BruttoPreis = 90m;
            kurs.Save();

            Upload(Session, update: true, kurse: kurs);

            // Single also shows that the update rewrote the existing row instead of adding a
            // second one.
            Assert.Equal(90m, Assert.Single(WebRows("GuidKursID", kurs.GuidKursID.ToString())).BruttoPreis);
        }

        [Fact]
        public void Cancelled_and_deleted_courses_lose_their_web_rows()
        {
            var start = DateTime.Today.AddDays(8).AddHours(9);
            var cancelled = Course(Session, Unique("Abg"), start);
            var deleted = Course(Session, Unique("Del"), start);
            Upload(Session, kurse: new[] { cancelled, deleted });
            // Confirms the row existed before the course was deleted.
            Assert.Single(WebRows("GuidKursID", deleted.GuidKursID.ToString()));
            cancelled.Status = buchungsStatus.abgesagt;
            cancelled.Save();
            deleted.Delete();

            // The third upload names only a new, unrelated course, yet it is expected to remove
            // the rows of both the cancelled and the deleted course.
            Upload(Session, kurse: Course(Session, Unique("Neu"), start));

            Assert.Empty(WebRows("GuidKursID", cancelled.GuidKursID.ToString()));
            Assert.Empty(WebRows("GuidKursID", deleted.GuidKursID.ToString()));
        }

        [Theory]
        [InlineData(DialogResult.Yes, 0)]
        [InlineData(DialogResult.No, 1)]
        public void Web_rows_without_a_local_course_are_deleted_when_confirmed(DialogResult answer, int left)
        {
            // A fresh GUID matches no local course, which makes the web row written below an
            // orphan.
            string orphan = Guid.NewGuid().ToString();
            // Written through its own unit of work and committed, so the row is in the web
            // database before the upload runs.
            using (var web = globaleWerte.Instance().WebConnect.GetNewUnitOfWork())
            {
                new tblKursDetailsProc(web) { GuidKursID = orphan, Kursnummer = "verwaist" }.Save();
                web.CommitChanges();
            }
            var kurs = Course(Session, Unique("Da"), DateTime.Today.AddDays(2).AddHours(9));

            // Dialogs receives OK and then the theory's answer; the assertion expects at least two
            // prompts to have been answered during the upload.
            using (var dialogs = new Dialogs(DialogResult.OK, answer))
            {
                Upload(Session, checkDeleted: true, kurse: kurs);
                Assert.True(dialogs.Answered >= 2);
            }

            // Yes removes the orphan, giving 0 rows; No keeps it, giving 1 row. The local course
            // is uploaded in both cases.
            Assert.Equal(left, WebRows("GuidKursID", orphan).Length);
            Assert.Single(WebRows("GuidKursID", kurs.GuidKursID.ToString()));
        }

        [Fact]
        public void Memberships_products_and_undated_courses_get_web_rows_once()
        {
            var props = publicProperties.Instance().PropertiesClass;
            // The chained assignment sets all three flags to true: memberships, product content
            // and undated courses are published alongside courses.
            props.UseAbonnementsInWeb = props.HasVideoContentMode = props.useUnscheduledCoursesInWebshop = true;
            var abo = new tblMitgliedschaft(Session) { Description = Unique("Abo"), aktiv = true, isVisibleOnWebSelection = true, BasePrice = 50m, PaymentDuration = 12, repGuid = Guid.NewGuid().ToString() };
            // An inactive membership that is still marked visible; it is expected to get a row
            // marked not bookable, not to be left out.
            var hidden = new tblMitgliedschaft(Session) { Description = Unique("Alt"), aktiv = false, isVisibleOnWebSelection = true, repGuid = Guid.NewGuid().ToString() };
            var video = new tblProducts(Session) { ProductName = Unique("Video"), ShowAsSingleProductForWarehouse = true, IsWebVisible = true, BruttoPreis = 25m, ProductIsAvailableFrom = DateTime.Today };
            // A spontaneously usable pool with no scheduled course stands for an undated course.
            var pool = new tblKursPool(Session) { KursBezeichung = Unique("Frei"), Aktiv = true, isSpontanNutzbar = true, AnzahlEinheiten = 1, repGuid = Guid.NewGuid().ToString() };
            abo.Save(); hidden.Save(); video.Save(); pool.Save();
            var kurs = Course(Session, Unique("Mit"), DateTime.Today.AddDays(4).AddHours(9));

            Upload(Session, kurse: kurs);
            // The second run, with deletion checking and Yes confirmed, must neither duplicate nor
            // remove the extra rows, which is why each is read with Single.
            using (new Dialogs(DialogResult.OK, DialogResult.Yes))
                Upload(Session, checkDeleted: true, kurse: kurs);

            Assert.Single(WebRows("GuidKursID", kurs.GuidKursID.ToString()));
            var aboRow = Assert.Single(WebRows("RepGuidFromMitgliedschaften", abo.repGuid));
            // The hours field of a membership row carries its PaymentDuration of 12.
            Assert.Equal(12, aboRow.getKursStunden);
            // Start, end and real last date are expected to be set in that order.
            Assert.True(aboRow.StartTime < aboRow.EndTime && aboRow.StartTime < aboRow.getRealLastDate);
            Assert.Equal(tblKursPool.webSchnittstelleBuchungsmechanismus.warenkorb, aboRow.courseBookingOptionsGeneral);
            Assert.False(aboRow.isNotBookable);
            var hiddenRow = Assert.Single(WebRows("RepGuidFromMitgliedschaften", hidden.repGuid));
            Assert.Equal(tblKursPool.webSchnittstelleBuchungsmechanismus.kursIstNichtBuchbar, hiddenRow.courseBookingOptionsGeneral);
            Assert.True(hiddenRow.isNotBookable);
            var videoRow = Assert.Single(WebRows("GuidIDFromProducts", video.ID.ToString()));
            Assert.Equal(25m, videoRow.AnzeigePreis);
            Assert.True(videoRow.IsProductResource);
            var poolRow = Assert.Single(WebRows("unscheduledCourseRepGuidFromKursPool", pool.repGuid));
            Assert.True(poolRow.isUnscheduledCourse);
            // Undated courses get a fixed German prompt in place of a date range.
            Assert.Equal("Vereinbaren Sie einen Termin.", poolRow.Datum);
        }

        [Fact]
        public void Courses_only_upload_removes_courses_booked_for_a_customer()
        {
            var kurs = Course(Session, Unique("Firm"), DateTime.Today.AddDays(6).AddHours(9));
            Upload(Session, kurse: kurs);
            // The customer is attached only after the first upload, so a row exists that the
            // courses-only run has to remove.
            kurs.AttachedCustomer = new tblTeilnehmer(Session) { Nachname = "Firma" };
            kurs.Save();

            // This variant takes the web data layer from dbSessionDL instead of the connection
            // object.
            webHelpers.EintragKursListeWebEinfachCoursesOnly(Only(Session, kurs), globaleWerte.Instance().WebConnect.dbSessionDL(), new SplashScreenManager(), null);

            Assert.Empty(WebRows("GuidKursID", kurs.GuidKursID.ToString()));
        }

        [Theory]
        [InlineData(DialogResult.Yes)]
        [InlineData(DialogResult.No)]
        public void A_course_price_off_its_template_is_corrected_when_confirmed(DialogResult answer)
        {
            // Turns on the price check during web publishing that prompts when a course price
            // differs from its pool.
            publicProperties.Instance().PropertiesClass.PreisKorrekturBeiWebveröffentlichungEinbinden = true;
            var kurs = Course(Session, Unique("Preis"), DateTime.Today.AddDays(9).AddHours(9));
            // A pool total of 200 makes the pool price differ from the course's 120, which the
            // next assertion confirms before the upload.
            kurs.KursIDReftblKursPool.GesamtPreis = 200m;
            kurs.KursIDReftblKursPool.Save();
            decimal poolPrice = kurs.KursIDReftblKursPool.getBruttoPreis(null);
            Assert.NotEqual(120m, poolPrice);

            // A real Form is passed as owner window here, where Upload passes null; Dialogs
            // supplies only the theory's answer.
            using (var window = new Form())
            using (new Dialogs(answer))
                webHelpers.EintragKursListeWebEinfach(Only(Session, kurs), globaleWerte.Instance().WebConnect, new SplashScreenManager(), window, false, false, false);

            // Yes means the web row and the local course both take the pool price; No leaves both
            // at 120.
            decimal expected = answer == DialogResult.Yes ? poolPrice : 120m;
            Assert.Equal(expected, Assert.Single(WebRows("GuidKursID", kurs.GuidKursID.ToString())).BruttoPreis);
            // Reloading reads the stored course from the database, so the check sees what the
            // upload saved and not the in-memory object.
            Session.Reload(kurs);
            Assert.Equal(expected, kurs.BruttoPreis);
        }

        internal static tblTeilnehmer Person(Session s, string name)
        {
            // A new repGuid per participant; booking history is looked up by it further down.
            var tn = new tblTeilnehmer(s) { Vorname = "Eva", Nachname = name, repGuid = Guid.NewGuid().ToString() };
            tn.Save();
            return tn;
        }

        /// <summary>
        /// Creates an active tariff and a contract for the participant running from today for one
        /// year. An optional channel set on the tariff opens channel content to the contract.
        /// </summary>
        internal static tblTarifeTeilnehmer Contract(Session s, tblTeilnehmer tn, string tarif, tblMitgliedschaft.tarifArt art = tblMitgliedschaft.tarifArt.Abonnement, string channelSet = null)
        {
            var t = new tblMitgliedschaft(s) { Description = tarif, tarifDefinition = art, ChannelSet = channelSet, aktiv = true, repGuid = Guid.NewGuid().ToString() };
            var c = new tblTarifeTeilnehmer(s) { RefToTeilnehmer = tn, RefIDToTarif = t, dateCreate = DateTime.Now, FromDate = DateTime.Today, ToDate = DateTime.Today.AddYears(1), repGuid = Guid.NewGuid().ToString() };
            // The tariff is saved before the contract that references it.
            t.Save(); c.Save();
            return c;
        }

        private static JObject AuthCode(string url)
        {
            // Takes everything after the "?AuthCode=" marker, whose length is 10, URL-unescapes it
            // and parses it as JSON. For example, "…/v1?AuthCode=%7B%22product%22%3A%221%22%7D"
            // yields {"product":"1"}.
            return JObject.Parse(Uri.UnescapeDataString(url.Substring(url.IndexOf("?AuthCode=") + 10)));
        }

        [Fact]
        public void Online_content_of_a_customer_carries_validated_access_links()
        {
            string set = Unique("CS");
            var tn = Person(Session, Unique("Kundin"));
            // The bought video is linked to this contract through the order below.
            var bought = Contract(Session, tn, "Videokauf");
            var video = new tblProducts(Session) { ProductName = Unique("Video"), LinkToRessource = "https://videos.test/v1", Available = true };
            video.Save();
            new tblOrders(Session) { TarifReference = bought, ProductID = video.ID, URLToProduct = "https://shop.test/v1/", IsOnlineResource = true }.Save();
            // The channel set lists several entries separated by ";", and one of them matches the
            // set given to the webinar pool and the series product.
            var abo = Contract(Session, tn, "Kanal", channelSet: "X;" + set);
            // A single-session webinar whose pool shares the channel set, so the channel contract
            // opens it.
            var webinar = Course(Session, Unique("Webinar"), DateTime.Today.AddDays(3).AddHours(18), 1);
            webinar.KursIDReftblKursPool.IsWebinar = true;
            webinar.KursIDReftblKursPool.ChannelSet = set;
            webinar.KursIDReftblKursPool.Save();
            webinar.WebinarLink = "https://webinar.test/w";
            webinar.EndTimePersistent = DateTime.Today.AddDays(3).AddHours(20);
            webinar.Save();
            var inSet = new tblProducts(Session) { ProductName = Unique("Serie"), ChannelSet = set, LinkToRessource = "https://videos.test/s/", Available = true };
            inSet.Save();
            // Cleared before the content query, so a product list built by an earlier test is not
            // reused for this participant.
            procHelper.internalProductList = null;

            using (var server = new Stubs.StandInServer())
            {
                // Validation requests go to the local test server's address for this test.
                publicProperties.Instance().PropertiesClass.WebContentValidierungsBasisAdresse = server.BaseAddress;
                // Online validation is switched on only inside this try; the finally puts the skip
                // flag back for the other tests.
                HelperClassStreamHelper.SkipOnlineValidation = false;
                try
                {
                    var content = HelperClassStreamHelper.GetAllVideos(tn, Session);

                    // Expected order: the bought product, then the webinar, then the channel
                    // product.
                    Assert.Equal(new[] { video.ProductName, webinar.DisplayedKursName, inSet.ProductName }, content.Select(c => c.Titel));
                    // The order URL loses its closing slash before the auth parameter is appended.
                    Assert.StartsWith("https://shop.test/v1?AuthCode=", content[0].URLWithAuthParameter);
                    // The bought item's auth payload names its contract and product.
                    Assert.Equal(bought.repGuid, (string)AuthCode(content[0].URLWithAuthParameter)["Contract"]);
                    Assert.Equal(video.ID.ToString(), (string)AuthCode(content[0].URLWithAuthParameter)["product"]);
                    Assert.Equal(webinar.GuidKursID.ToString(), (string)AuthCode(content[1].URLWithAuthParameter)["webinar"]);
                    // The channel product's payload names the channel contract, not the purchase
                    // contract.
                    Assert.Equal(abo.repGuid, (string)AuthCode(content[2].URLWithAuthParameter)["Contract"]);
                    Assert.StartsWith("https://videos.test/s?AuthCode=", content[2].URLWithAuthParameter);
                    // The web variant has to return the same titles in the same order.
                    Assert.Equal(content.Select(c => c.Titel), HelperClassStreamHelper.GetAllVideosForWeb(tn, Session).Select(c => c.Titel));
                }
                finally
                {
                    HelperClassStreamHelper.SkipOnlineValidation = true;
                }
            }
        }

        [Fact]
        public void Each_target_of_a_multi_target_product_gets_its_access_link_without_the_closing_slash()
        {
            var tn = Person(Session, Unique("Multi"));
            // One target whose URL ends in a slash; its link, not the order's URLToProduct, is
            // expected in the result.
            var docs = new tblProducts(Session) { ProductName = Unique("Doku"), MultiTargetUrls = "[{\"Title\":\"Teil 1\",\"URL\":\"https://docs.test/a/\"}]", Available = true };
            docs.Save();
            new tblOrders(Session) { TarifReference = Contract(Session, tn, "Dokumente"), ProductID = docs.ID, URLToProduct = "https://shop.test/d/", IsOnlineResource = true }.Save();

            Assert.StartsWith("https://docs.test/a?AuthCode=", Assert.Single(HelperClassStreamHelper.GetAllVideos(tn, Session)).URLWithAuthParameter);
            // The history variant, given a list of participants, has to build the same link.
            Assert.StartsWith("https://docs.test/a?AuthCode=", Assert.Single(HelperClassStreamHelper.GetAllVideosForHistory(new List<tblTeilnehmer> { tn }, Session)).URLWithAuthParameter);
        }

        [Theory]
        [InlineData(validationSource.Contract, "C1|{0}")]
        [InlineData(validationSource.Product, "C1|{0}|P1")]
        public void A_local_validation_code_holds_the_contract_and_an_expiry_two_days_ahead(validationSource source, string expected)
        {
            // A contract-sourced code leaves out the product, and a product-sourced code appends
            // it, as the two expected patterns show.
            string code = HelperClassStreamHelper.GetVideoValidationCode(source, "C1", "P1", Session);

            // Base64 of a 16-byte salt, the 16-byte IV and the cipher text; the key is PBKDF2 of the secret and the salt.
            byte[] data = Convert.FromBase64String(System.Net.WebUtility.HtmlDecode(code));
            // Aes.Create defaults to CBC with PKCS7 padding, which the decryption relies on.
            using (var aes = System.Security.Cryptography.Aes.Create())
            using (var key = new System.Security.Cryptography.Rfc2898DeriveBytes(tblTeilnehmer.cryptPWD, data.Take(16).ToArray(), 10000))
            {
                // A 32-byte derived key means AES-256.
                aes.Key = key.GetBytes(32);
                aes.IV = data.Skip(16).Take(16).ToArray();
                // The cipher text starts at offset 32, after the 16-byte salt and the 16-byte IV.
                string plain = System.Text.Encoding.UTF8.GetString(aes.CreateDecryptor().TransformFinalBlock(data, 32, data.Length - 32));
                // The expiry is today plus two days in the de-CH short date pattern, for example
                // "C1|dd.MM.yyyy" of the day after tomorrow.
                Assert.Equal(string.Format(expected, DateTime.Today.AddDays(2).ToShortDateString()), plain);
            }
        }

        [Fact]
        public void Booking_history_for_the_web_lists_contracts_newest_first_then_the_waiting_list()
        {
            var tn = Person(Session, Unique("Hist"));
            var kurs = Course(Session, Unique("Yoga"), DateTime.Today.AddDays(2).AddHours(9));
            // A course-credit contract linked to a course and dated one day back, so it sorts
            // after the contract made now.
            var booking = Contract(Session, tn, "Kurs", tblMitgliedschaft.tarifArt.Kursguthaben);
            booking.GuidIDFromCourse = kurs;
            booking.dateCreate = DateTime.Now.AddDays(-1);
            booking.Save();
            var abo = Contract(Session, tn, "Jahresabo");
            // A Kurs-type contract with no course; the expected three rows leave it out.
            Contract(Session, tn, "Einzel", tblMitgliedschaft.tarifArt.Kurs);
            var full = Course(Session, Unique("Voll"), DateTime.Today.AddDays(4).AddHours(9), 1);
            // A waiting-list place on a one-session course; it has to come after all contracts.
            new tblNMKurseTeilnehmer(Session) { RefIDtblTeilnehmer = tn, RefIDtblKursTimeline = full.KursTimeLine[0], WarteListe = true, BookingDate = DateTime.Now }.Save();

            // This overload takes participant IDs, a flag, the session, a null argument and the
            // participants' repGuids.
            var history = procHelper.dtMapTarifHistoryForweb(new System.Collections.Generic.List<int> { tn.TNID }, false, Session, null, new System.Collections.Generic.List<string> { tn.repGuid });

            // The newest contract, the annual subscription, comes first, then the course booking,
            // then the waiting-list entry.
            Assert.Equal(new[] { "Abo", "Präsenzseminar", "Präsenzseminar" }, history.Select(h => h.Product));
            Assert.Equal(abo.AutoIDNMTeilnehmerTarife, history[0].AutoIDNMTeilnehmerTarife);
            Assert.Equal(kurs.DisplayedKursName, history[1].Titel);
            Assert.Equal("Zürich", history[1].LocationCity);
            // Course labels are " number | name" with a leading space; waiting-list labels start
            // with "WL - ".
            Assert.Equal(string.Format(" {0} | {1}", kurs.Kursnummer, kurs.DisplayedKursName), history[1].Beschriftung_neu);
            Assert.True(history[2].WaitingList);
            Assert.Equal(string.Format("WL - {0} {1}", full.Kursnummer, full.DisplayedKursName), history[2].Beschriftung_neu);
        }

        [Fact]
        public void Booking_history_by_participant_id_alone_lists_the_contracts()
        {
            var tn = Person(Session, Unique("Id"));
            Contract(Session, tn, "Abo");

            // The overload with a single participant ID gets no session and has to find the
            // contract on its own.
            var history = procHelper.dtMapTarifHistoryForweb(tn.TNID, false, null);

            Assert.Equal("Abo", Assert.Single(history).Beschriftung);
        }

        [Fact]
        public void A_changed_course_is_copied_to_its_web_row_in_the_background()
        {
            var kurs = Course(Session, Unique("Async"), DateTime.Today.AddDays(3).AddHours(9));
            Upload(Session, kurse: kurs);
            kurs.BruttoPreis = 80m;
            kurs.Save();
            // The background copy is expected to run only while the web shop is in use, so the
            // flag is set here and reset in the finally.
            globaleWerte.Instance().NutzeWebShop = true;
            // Mono's WinForms context posts to the thread that first made one, which a test thread
            // need not be and cannot pump for: without a context the copy resumes on the thread pool.
            var context = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(null);
            try
            {
                // Wait blocks until the copy finishes, so the web row can be checked right after
                // it.
                webHelpers.copyEintragWebListeAsync(kurs, null, true, null).Wait();
            }
            finally
            {
                // The caller's synchronization context and the web shop flag are restored even if
                // the copy throws.
                SynchronizationContext.SetSynchronizationContext(context);
                globaleWerte.Instance().NutzeWebShop = false;
            }

            Assert.Equal(80m, Assert.Single(WebRows("GuidKursID", kurs.GuidKursID.ToString())).BruttoPreis);
        }

        [Fact]
        public void Multi_language_upload_writes_one_row_per_language_updates_them_in_place_and_removes_them_when_cancelled()
        {
            var kurs = Course(Session, Unique("Multi"), DateTime.Today.AddDays(7).AddHours(9));
            var noRoom = Course(Session, Unique("Ohne"), DateTime.Today.AddDays(7).AddHours(9));
            noRoom.KursRaumID = null;
            noRoom.Save();
            // Turned on only for this test; the finally turns it off again, and Dispose resets the
            // language items.
            languageChoise.useMultiLanguageSupport = true;
            try
            {
                Upload(Session, kurse: kurs);
                // Running an update after the first upload has to leave one row per language
                // rather than adding more.
                Upload(Session, update: true, kurse: kurs);
                // The courses-only run gets both courses, and the one without a room must still
                // produce no rows.
                webHelpers.EintragKursListeWebEinfachCoursesOnly(Only(Session, noRoom, kurs), globaleWerte.Instance().WebConnect.dbSessionDL(), new SplashScreenManager(), null);

                var rows = WebRows("GuidKursID", kurs.GuidKursID.ToString());
                // Comparing sorted sequences means every language appears exactly once, so a
                // duplicate row left by the update would fail here.
                Assert.Equal(Enum.GetValues(typeof(languageChoise.languages)).Cast<languageChoise.languages>().OrderBy(l => l), rows.Select(r => r.language).OrderBy(l => l));
                Assert.Empty(WebRows("GuidKursID", noRoom.GuidKursID.ToString()));
                kurs.Status = buchungsStatus.abgesagt;
                kurs.Save();
                // After cancelling, a plain upload has to remove the course's rows in every
                // language.
                Upload(Session, kurse: kurs);
            }
            finally
            {
                languageChoise.useMultiLanguageSupport = false;
            }

            Assert.Empty(WebRows("GuidKursID", kurs.GuidKursID.ToString()));
        }
    }
}
