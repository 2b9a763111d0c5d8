/*
 * A console run that first sets up the shared state the library reads: the culture, both CDBAL
 * connections on globaleWerte, XpoDefault's data layer and session, the login values and the
 * loaded caches. NewCourse saves the course template, room, tariff link and dates a booking needs.
 * Main books a new participant on the default session, prints the instalments found through that
 * participant, and uploads only the new course to the web database. The setup order matters,
 * because later singletons build on XpoDefault.Session.
 */
using System;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.Xml.Serialization;
using System.IO;
using Datenbank.DBAL;
using Datenbank.Login;
using DevExpress.Xpo;
using K3Daten;
using K3Daten.Data;
using KursOrganizer;

namespace K3Example
{
    /// <summary>
    /// Does what the desktop program does before it calls the library: opens the main and web
    /// databases, logs the user in, loads the settings and the replication's field list. Then it
    /// books a participant into a new course through the web booking, prints what the booking
    /// wrote, and uploads the course list to the web database.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static int Main()
        {
            // The configured culture drives the N2 and d formats printed below; the coding line
            // stays culture-free through its InvariantCulture amount, so 300 gives "300.00".
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo(ConfigurationManager.AppSettings["Culture"]);
            globaleWerte.Instance().dbConnect = new CDBAL(ConfigurationManager.ConnectionStrings["K3Main"].ConnectionString);
            // The true flag marks the web database, so opening it applies no K3Schema.sql.
            globaleWerte.Instance().WebConnect = new CDBAL(ConfigurationManager.ConnectionStrings["K3Web"].ConnectionString, true);
            // Opening the main data layer here creates the schema and applies the embedded SQL
            // file once; GetNewSession below reuses the same cached layer.
            XpoDefault.DataLayer = globaleWerte.Instance().dbConnect.dbSessionDL();
            XpoDefault.Session = globaleWerte.Instance().dbConnect.GetNewSession();
            frm_login.Instance().User = ConfigurationManager.AppSettings["User"];
            // The database name is taken from the Database key of the main connection string.
            frm_login.Instance().DataBaseName = new MySqlConnector.MySqlConnectionStringBuilder(globaleWerte.Instance().dbConnect.ConnectionString).Database;
            K3.classes.publicProperties.Instance().load();
            centralTempDataStore.loadFieldList();
            centralTempDataStore.Instance().xpKursTermineLoad();
            // CashLoaders builds its collection on XpoDefault.Session, so it must run after that
            // is set; its first load takes every cash entry, since the highest loaded key starts
            // at 0.
            CashLoaders.Instance().loadAdditionalCashTermine();

            Session session = XpoDefault.Session;
            tblKursTimelineMainEntry course = NewCourse(session);
            var participant = new tblTeilnehmer(session) { Vorname = "Anna", Nachname = "Muster", Payer = true, repGuid = Guid.NewGuid().ToString() };
            participant.Save();

            new BookingMethodsForWeb().addPersonToCourse(participant, course, session, "example");

            Console.WriteLine("Course {0}: {1} dates, {2} booked places", course.Kursnummer, course.KursTimeLine.Count, procHelper.belegteKursPlaetze(course.GuidKursID, session));
            // Instalments are matched through their contract's participant, not through the
            // course.
            foreach (tblCashTermine instalment in session.Query<tblCashTermine>().Where(c => c.ReferenzTeilnehmerTarif.RefToTeilnehmer.TNID == participant.TNID))
            {
                Console.WriteLine("Instalment of {0:N2} due {1:d}, invoice {2}", instalment.CashBetrag, instalment.Ausfuehrungstermin, instalment.GroupForSummaryInt);
                Console.WriteLine("ESR coding line: " + streamHelperESR.ESRLang(participant.TNID.ToString(), instalment.GroupForSummaryInt.ToString(), instalment.CashBetrag.ToString("F2", CultureInfo.InvariantCulture), Waehrung._Franken, "162"));
            }

            var courses = new XPCollection<tblKursTimelineMainEntry>(session);
            // The filter limits the upload to the new course alone.
            courses.Criteria = new DevExpress.Data.Filtering.BinaryOperator("GuidKursID", course.GuidKursID);
            K3.webHelpers.EintragKursListeWebEinfach(courses, globaleWerte.Instance().WebConnect, new DevExpress.XtraSplashScreen.SplashScreenManager(), null, true, false, false);
            using (Session web = globaleWerte.Instance().WebConnect.GetNewSession())
                Console.WriteLine("Web rows of the course: " + web.Query<tblKursDetailsProc>().Count(w => w.GuidKursID == course.GuidKursID.ToString()));
            return 0;
        }

        /// <summary>A course of three weekly dates from next week on, in a room, priced 300 and paid in cash.</summary>
        private static tblKursTimelineMainEntry NewCourse(Session session)
        {
            var payments = new PaymentMethodList();
            // One payment method, cash in a single payment, serialized to XML as the pool's
            // paymentMethods text.
            payments.ClientConfiguration.Add(new paymentItem { NameDesZahlverfahrens = "Bar", anzahlZahlungen = 1 });
            var xml = new StringWriter();
            new XmlSerializer(typeof(PaymentMethodList)).Serialize(xml, payments);

            var location = new tblKursstandorte(session) { Standortname = "Zentrum", Standort = "Bern", Aktiv = true };
            location.Save();
            var room = new tblKursortDetails(session) { Raum = "Saal 1", refTotblKurstandorte = location, tblKursstandorte = location };
            room.Save();
            var pool = new tblKursPool(session) { KursBezeichung = "Yoga", KursShort = "YO", GesamtPreis = 300, TeilnehmerLimit = 10, TeilnehmerMin = 1, Aktiv = true, paymentMethods = xml.ToString(), repGuid = Guid.NewGuid().ToString() };
            pool.Save();
            // An existing course-defined tariff is reused, so repeated runs don't add another each
            // time.
            var tarif = session.Query<tblMitgliedschaft>().FirstOrDefault(m => m.AsDefinedByCourse) ?? new tblMitgliedschaft(session) { Description = "Kurstarif", AsDefinedByCourse = true, aktiv = true };
            tarif.Save();
            new tblNMKurseTarife(session) { RefToKursPool = pool, RefIDToTarif = tarif }.Save();
            // The time stamp keeps course numbers apart between runs: a run at 14:05:09 gives
            // YO-140509.
            var course = new tblKursTimelineMainEntry(session) { KursIDReftblKursPool = pool, KursRaumID = room, Status = buchungsStatus.feststehend, Kursname = "Yoga", Kursnummer = "YO-" + DateTime.Now.ToString("HHmmss"), DisplayedKursName = "Yoga", BruttoPreis = 300, IsWebPublished = true, repGuid = Guid.NewGuid().ToString() };
            course.Save();
            for (int i = 0; i < 3; i++)
            {
                // i = 0, 1, 2 gives 18:00 on today plus 7, 14 and 21 days, each ending at 19:30.
                DateTime start = DateTime.Today.AddDays(7 + 7 * i).AddHours(18);
                new tblKursTimeline(session) { GuidKursID = course, KursIDReftblKursPool = pool, KursRaumID = room, KursOrtID = location, StartTime = start, EndTime = start.AddHours(1.5), Status = buchungsStatus.gebucht, Kursname = course.Kursname, Kursnummer = course.Kursnummer, DisplayedKursName = course.DisplayedKursName }.Save();
            }
            return course;
        }
    }
}
