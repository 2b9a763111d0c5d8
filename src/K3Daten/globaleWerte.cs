using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Datenbank.DBAL;

namespace K3Daten
{
    /// <summary>
    /// The global values of the program: its databases, switches and lookup tables. The program
    /// sets the connections at its start.
    /// </summary>
    public class globaleWerte
    {
        private static globaleWerte _instance;

        public static globaleWerte Instance()
        {
            if (_instance == null)
            {
                _instance = new globaleWerte();
            }
            return _instance;
        }

        private globaleWerte()
        {
            dsLegacy = legacyTabellen();
            vergleichsListeEmails = dsLegacy.Tables["Kontaktart"].Rows.Cast<DataRow>()
                .Select(r => r[0].ToString())
                .Where(name => vergleichsListeEmailsGlobal.Any(wort => name.Contains(wort)))
                .ToList();
        }

        /// <summary>
        /// The main database.
        /// </summary>
        public CDBAL dbConnect { get; set; }

        /// <summary>
        /// The web shop database.
        /// </summary>
        public CDBAL WebConnect { get; set; }

        public bool nutzeReplikation { get; set; }

        public bool NutzeWebShop { get; set; }

        /// <summary>
        /// True while a booking really books the course (and not only checks it).
        /// </summary>
        public bool echteKursbuchung { get; set; }

        /// <summary>
        /// While true, a booking takes its payment method from paymentItemFromWebBooking.
        /// </summary>
        public bool setPaymentStatusFromWebBooking { get; set; }

        public KursOrganizer.paymentItem paymentItemFromWebBooking { get; set; }

        /// <summary>
        /// How many days back the course dates are loaded.
        /// </summary>
        public int rueckblickendeTageTermine { get; set; } = 30;

        /// <summary>
        /// Lookup tables: "Zahlungstermine" (column 0 the day and month of a due date in the
        /// current culture's date format, "Gruppe" the payment rhythm) and "Kontaktart" (column 0
        /// the name of a contact method).
        /// </summary>
        public DataSet dsLegacy { get; set; }

        /// <summary>
        /// The contact methods that hold e-mail addresses.
        /// </summary>
        public List<string> vergleichsListeEmails { get; set; }

        /// <summary>
        /// The words by which a contact method counts as an e-mail address.
        /// </summary>
        public List<string> vergleichsListeEmailsGlobal { get; set; } = new List<string> { "Mail", "mail" };

        private static DataSet legacyTabellen()
        {
            DataSet ds = new DataSet("dsLegacy");

            DataTable termine = ds.Tables.Add("Zahlungstermine");
            termine.Columns.Add("Termin", typeof(string));
            termine.Columns.Add("Gruppe", typeof(string));
            for (int monat = 1; monat <= 12; monat++)
                termine.Rows.Add(tagUndMonat(monat), "Month");
            for (int monat = 1; monat <= 12; monat += 2)
                termine.Rows.Add(tagUndMonat(monat), "TwoMonth");
            for (int monat = 1; monat <= 12; monat += 3)
                termine.Rows.Add(tagUndMonat(monat), "Quarter");
            // Second due date of a yearly rhythm with two, three or four payments.
            termine.Rows.Add(tagUndMonat(7), "Year");
            termine.Rows.Add(tagUndMonat(5), "Year");
            termine.Rows.Add(tagUndMonat(4), "Year");

            DataTable kontaktart = ds.Tables.Add("Kontaktart");
            kontaktart.Columns.Add("Kontaktart", typeof(string));
            foreach (string art in new[] { "Telefon Privat", "Telefon geschäftlich", "Mobil", "Natel", "eMail", "Fax", "Krankenkasse" })
                kontaktart.Rows.Add(art);
            return ds;
        }

        /// <summary>
        /// The first of the month without its year, e.g. "01.04." in German, so that appending
        /// a year gives a date of the current culture.
        /// </summary>
        private static string tagUndMonat(int monat)
        {
            string muster = Regex.Replace(CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern, "y+", string.Empty);
            return new DateTime(2000, monat, 1).ToString(muster, CultureInfo.CurrentCulture);
        }
    }
}
