/*
 * Books a membership tariff for a participant and, if an invoice is requested, creates the payment
 * entries for it. bookPersonMembership rejects a second active booking of a tariff that does not
 * allow repeats. It then works out the contract period, fills and saves a new tblTarifeTeilnehmer
 * record with a contract-history entry, and may also credit course units. For invoicing,
 * createZahlungstermine must run first: it sets the static selectedZahlart and the due-date table
 * Teminliste, which ZahlungsstromBuchen then reads to write one tblCashTermine per instalment.
 * AddPreisDetail prepares a tariff's price-detail rows for selection.
 */
using Google.Apis.Util;
using K3.classes;
using K3CommonControlsLibrary.classes;
using KursOrganizer;
using KursOrganizer.classes;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Net.Mail;
using System.Web;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Xml.Xsl;
using UnidecodeSharp;
using Dalmerex.Business.Edition.Core.LocalizationCore.Attributes;

namespace K3Daten
{
    public static partial class BookingMethods
    {

        private static KursOrganizer.PaymentMethodList pList = new KursOrganizer.PaymentMethodList();
        /// <summary>
        /// ZahlungsstromBuchen has a parameter with this same name, so inside that method the
        /// parameter is used, not this field.
        /// </summary>
        public static DataTable dtUmsatzsteuer = new DataTable();
        public static DataTable dtExtraKosten = new DataTable();
        public static decimal relationsRabatt = 0;
        public static Dictionary<string, tblTarifeTeilnehmer> dictLaufendeTarife = new Dictionary<string, tblTarifeTeilnehmer>();
        /// <summary>
        /// Partial booking is off until it is set otherwise.
        /// </summary>
        private static kursTeilBuchungsModus _Teilbuchungsmodus = kursTeilBuchungsModus.keineTeilbuchung;
        /// <summary>
        /// The default is to reject a period change when tariffs have unique assignments.
        /// </summary>
        private static eindeutigeTarifeJahreswechsel _ModusJahresWechselEindeutigeTarife = eindeutigeTarifeJahreswechsel.PeriodenWechselMitEindeutigenZuordnungenAblehnen;
        private static bool _PeridenWechselAktivieren = false;
        private static bool _BarGeldErhalten = false;
        private static DateTime _PeriodenwechselTermin = DateTime.MinValue;
        private static bool _MehrfachBuchungTeilnehmer = false;
        private static bool _MehrfachBuchung = false;
        private static decimal _ExtraKostenGesamtBrutto = 0;
        private static decimal _ExtraKostenGesamtNetto = 0;
        public static bool keineVertragsverwaltungErstellen = false;
        public static tblTarifeTeilnehmer tarifToSetFromBookingFormForAvoidCreatingContract = null;

        /// <summary>
        /// Stays null until a caller assigns the applicant.
        /// </summary>
        public static tblTeilnehmer Applicant { get; set; } = null;
        public static bool mitBarGeldAbfrage = true;





        public static bool verrechnungsIDDurchAuswahlVergeben = false;

        public static bool bookOnLaterDates = false;

        public static DataTable dtRabattkartenChangeSpeicher = new DataTable();









        /// <summary>
        /// Books tariff mit for participant teil. repGuidReferece is the replication GUID of the
        /// orderer, who is stored as Besteller. The method returns without saving anything when the
        /// duplicate rule blocks the booking. Payment entries are created only when CreateInvoice
        /// is true and the tariff is not billed retroactively per course.
        /// </summary>
        public static void bookPersonMembership(tblMitgliedschaft mit, tblTeilnehmer teil, DateTime StartDate, KursOrganizer.paymentItem paymentWith, bool CreateInvoice, string specs, string repGuidReferece)
        {
            // Counts this participant's active bookings of the same tariff. It stays 0 for
            // discount cards and for tariffs whose BasePrice is zero or less, so the duplicate
            // rule below never blocks those.
            int cumBookingsCount = 0;
            // The orderer is looked up in the default XPO session. It becomes Besteller of the new
            // record and is later passed as BestellerID for the bank data.
            tblTeilnehmer beste = dbLookUp.getTeilnehmerByRepID(repGuidReferece, DevExpress.Xpo.XpoDefault.Session);

            if (!mit.RabattkarteGet && mit.BasePrice > 0)
            {
                // Reads the rows of this participant and tariff that are not expired. Their fields
                // are then read by column position, not by name.
                var conPers = DevExpress.Xpo.XpoDefault.Session.ExecuteQuery("SELECT * FROM tblTarifeTeilnehmer WHERE RefToTeilnehmer = " + teil.TNID.ToString() + " AND RefIDToTarif = " + mit.AutoIDMitgliedschaft.ToString() + " AND Expired = 0");
                foreach (DevExpress.Xpo.DB.SelectStatementResultRow item in conPers.ResultSet[0].Rows)
                {
                    // A row whose ninth column holds a value longer than five characters is left
                    // out of the count.
                    if (item.Values[8] != null && item.Values[8].ToString().Length > 5)
                    {
                        continue;
                    }
                    cumBookingsCount++;
                }
            }

            // An existing active booking ends the method only when neither the tariff nor the
            // static isMehrfachBuchung allows repeats. Example: one counted row gives
            // cumBookingsCount 1, and the method returns.
            if (!mit.isMehrfachBuchbar && !isMehrfachBuchung)
            {
                if (cumBookingsCount > 0)
                {
                    return;
                }
            }


            // DateTime.MinValue stands for "no start date given", so the booking starts today.
            if (StartDate == DateTime.MinValue) StartDate = DateTime.Today;
            tblTarifeTeilnehmer teilNehmerTarif = new tblTarifeTeilnehmer();
            // Only for automatically prolonged tariffs, the start is moved to the 15th or the 1st
            // of its month. A start on the 20th therefore becomes the 15th or the 1st of that same
            // month. The dotted day.month.year string must be readable by the current culture for
            // DateTime.Parse.
            if (mit.DateInMonthToSetForProlongue != tblMitgliedschaft.prolongueOnDateInMonth.kein)
            {
                if (mit.DateInMonthToSetForProlongue == tblMitgliedschaft.prolongueOnDateInMonth.m15 && mit.AutomaticProlongue)
                {
                    int Month = StartDate.Month;
                    int Year = StartDate.Year;
                    StartDate = DateTime.Parse("15." + Month.ToString() + "." + Year.ToString());
                }
                if (mit.DateInMonthToSetForProlongue == tblMitgliedschaft.prolongueOnDateInMonth.m01 && mit.AutomaticProlongue)
                {
                    int Month = StartDate.Month;
                    int Year = StartDate.Year;
                    StartDate = DateTime.Parse("1." + Month.ToString() + "." + Year.ToString());
                }
            }
            teilNehmerTarif.FromDate = StartDate;
            // Single-event tariffs get their event count and expire daysUntilExpires days after
            // the start.
            if (mit.PaymentForSingleEvents)
            {
                teilNehmerTarif.CountDatesLeft = mit.CountSingleEvents;
                teilNehmerTarif.ToDate = StartDate.AddDays(mit.daysUntilExpires);
            }
            else
            {
                // Tariffs whose description contains "familien" (in any letter case) keep the
                // default CountDatesLeft of a new record. All other tariffs get PaymentDuration as
                // the count.
                if (!mit.Description.ToLower().Contains("familien")) teilNehmerTarif.CountDatesLeft = Convert.ToInt32(mit.PaymentDuration);
                // A duration that is a multiple of 30 counts as whole months, measured from the
                // first of the start month. Example: 90 days with a start in March gives March 1 +
                // 3 months − 1 day = May 31.
                if (mit.PaymentDuration % 30 == 0)
                {
                    if (StartDate <= DateTime.Today) teilNehmerTarif.ToDate = HelperClassStreamHelper.GetFirstDayOfMonth(StartDate).AddMonths(Convert.ToInt32(mit.PaymentDuration) / 30).AddDays(-1);
                    else teilNehmerTarif.ToDate = HelperClassStreamHelper.GetFirstDayOfMonth(StartDate).AddMonths(Convert.ToInt32(mit.PaymentDuration) / 30).AddDays(-1);
                    // With the m15 setting, the end moves to the 15th of the month after the
                    // computed end: May 31 becomes June 15. Unlike the start adjustment, this does
                    // not depend on AutomaticProlongue.
                    if (mit.DateInMonthToSetForProlongue == tblMitgliedschaft.prolongueOnDateInMonth.m15)
                    {
                        DateTime nextMonth = teilNehmerTarif.ToDate.AddMonths(1);
                        teilNehmerTarif.ToDate = DateTime.Parse("15." + nextMonth.Month.ToString() + "." + nextMonth.Year.ToString());
                    }
                }
                else
                {
                    // Other durations count in days. Discount cards use daysUntilExpires, and all
                    // other tariffs use PaymentDuration.
                    if (mit.RabattkarteGet) teilNehmerTarif.ToDate = StartDate.AddDays(mit.daysUntilExpires);
                    else teilNehmerTarif.ToDate = StartDate.AddDays(mit.PaymentDuration);
                }
            }

            // For duration tariffs, 365 and 182 days are replaced by calendar spans ending the day
            // before the anniversary. These run last, so they override any end date set above,
            // including the m15 move.
            if (mit.PaymentForDuration && mit.PaymentDuration == 365)
            {
                teilNehmerTarif.ToDate = teilNehmerTarif.FromDate.AddYears(1).AddDays(-1);
            }
            if (mit.PaymentForDuration && mit.PaymentDuration == 182)
            {
                teilNehmerTarif.ToDate = teilNehmerTarif.FromDate.AddMonths(6).AddDays(-1);
            }
            // Both references are looked up again by repGuid in the default XPO session instead of
            // using teil and mit directly.
            teilNehmerTarif.RefToTeilnehmer = dbLookUp.getTeilnehmerByRepID(teil.repGuid, DevExpress.Xpo.XpoDefault.Session);
            teilNehmerTarif.RefIDToTarif = dbLookUp.getMitgliedschaftByRepID(mit.repGuid, DevExpress.Xpo.XpoDefault.Session);
            teilNehmerTarif.Expired = false;
            // Buchungstext and Buchungsart are static members of this class. Whatever they
            // currently hold is copied into the record.
            teilNehmerTarif.Buchungsvermerk = Buchungstext;
            teilNehmerTarif.Anmeldeart = Buchungsart;
            teilNehmerTarif.RabattCard = mit.RabattkarteGet;
            teilNehmerTarif.CustomerLanguage = languageChoise.languages.deDE;
            // RabattInWaehrung is converted with the invariant culture. If the conversion fails,
            // abweichenderWert stays 0.
            decimal abweichenderWert = 0;
            try
            {
                abweichenderWert = Convert.ToDecimal(mit.RabattInWaehrung, CultureInfo.InvariantCulture);
            }
            catch
            {


            }
            // A differing card value is stored only for discount cards that allow a free amount
            // entry.
            if (mit.RabattkarteFreieBetragsEingabe && mit.RabattInWaehrung != abweichenderWert) teilNehmerTarif.abweichenderRabattkartenwert = abweichenderWert;
            // Voucher tariffs get a fresh GUID as voucher code. For single-event vouchers that are
            // not percentage-based, the fixed currency value is also stored on the record.
            if (mit.tarifDefinition == tblMitgliedschaft.tarifArt.Gutscheintarif && mit.isUsedAsGutscheinTarif)
            {
                teilNehmerTarif.GutscheinCode = HelperClassStreamHelper.getGuid();
                // der Preis muss aus dem Tarifdatensatz kommen

                if (mit.PaymentForSingleEvents && !mit.RabattkarteProzent) teilNehmerTarif.abweichenderRabattkartenwert = mit.RabattInWaehrung;
            }

            teilNehmerTarif.Creator = "BookingServer";
            teilNehmerTarif.dateCreate = DateTime.Today;

            // This is an empty two-column table named RabattkartenTabelle. It is serialised into
            // RabattKartentext and also passed on as the discount-card table for the payment
            // entries.
            DataTable dt = new DataTable();

            {
                if (!dt.Columns.Contains("RabattkartenText"))
                {
                    dt.Columns.Add("RabattkartenText", typeof(string));
                    dt.Columns.Add("RabattBetrag", typeof(decimal));
                }

            }
            dt.TableName = "RabattkartenTabelle";

            teilNehmerTarif.RabattKartentext = HelperClassStreamHelper.getStringFromDataTable(dt, "RabattkartenTabelle");
            // Built from the static addRabattText and Rabatt. Rabatt is formatted as currency by
            // getCurVal.
            teilNehmerTarif.RabattText = "abzgl. " + addRabattText + " (Rabatt) " + getCurVal(Rabatt);
            teilNehmerTarif.verguenstigterPreis = false;
            teilNehmerTarif.AdditionalPricesPerProduct = mit.AdditionalPricesPerProduct;
            teilNehmerTarif.anmeldungGenerated = false;
            teilNehmerTarif.documentGenerated = false;
            teilNehmerTarif.DurchMitgliedschaftAbgerechnet = false;
            teilNehmerTarif.GroupIndex = 0;
            teilNehmerTarif.GuidIDFromCourse = null;
            teilNehmerTarif.ZurVerrechnungGenutzt = false;
            teilNehmerTarif.KursGruppenBildung = 0;
            teilNehmerTarif.Besteller = beste;
            teilNehmerTarif.GroupIndex = 0;
            teilNehmerTarif.paymentMethod = paymentWith.NameDesZahlverfahrens;

            // The record's contract history is read, one entry covering this booking's start and
            // end is added, and the history is written back before the first Save.
            var conHistory = teilNehmerTarif.getContractHistory(teilNehmerTarif.ContractHistory);

            Contracthistory hisa = null;
            hisa = new Contracthistory();
            hisa.vertragStart = teilNehmerTarif.FromDate;
            hisa.vertragEnde = teilNehmerTarif.ToDate;
            hisa.isKuendigung = true;
            hisa.letzteKuendigungDurch = string.Empty;
            hisa.letzteWiederaufnahmeDurch = string.Empty;
            hisa.verlaengertDurch = string.Empty;
            hisa.TimeStamp = DateTime.Now;
            hisa.angelegtDurch = login_helper.GetUser + " " + DateTime.Now.ToString();
            conHistory.Data.Add(hisa);
            teilNehmerTarif.setContractHistory(conHistory);

            // The SEPA mandate date is set now only when the settings tie it to contract
            // conclusion. Otherwise this method leaves it unset.
            if (K3.classes.publicProperties.Instance().PropertiesClass.SEPAMandatsdatumErzeugung ==
            KursOrganizer.CProperties.sepaMandatsdatumErzeugung.mitVertragsabschluss)
            {
                teilNehmerTarif.contractAndSepaConfirmedDate = DateTime.Now;
            }
            // With replication on, the record gets its own GUID and a Created replication entry
            // before it is saved.
            if (globaleWerte.Instance().nutzeReplikation)
            {
                teilNehmerTarif.repGuid = HelperClassStreamHelper.getGuid();
                HelperClassStreamHelper.setReplikationsEintraege(replikationsStatus.propClass.tblTeilnehmerTarif, replikationsStatus.repStatus.Created, teilNehmerTarif.repGuid, null);
            }

            // Adds a course-unit credit entry to the participant's counters and saves the
            // participant before the tariff record. courseUnits is filled only when the counter
            // may go negative. UsedCourseUnitsForDiscount is filled either way.
            if (mit.useGeneralCourseUnitCredits)
            {
                {
                    var house = teil.getCourseUnitCounters();
                    CourseUnitCounterItems outPointer = new CourseUnitCounterItems();
                    outPointer.AdditionalDescription = mit.Description;
                    if (!K3.classes.publicProperties.Instance().PropertiesClass.KurseinheitenZählerDarfNichtNegativWerden)
                        outPointer.courseUnits = mit.courseUnitCredits;
                    outPointer.createdBy = login_helper.GetUser;
                    outPointer.createdOn = DateTime.Now;
                    outPointer.firstCourseDate = teilNehmerTarif.FromDate.Date;
                    outPointer.CreationSource = CourseUnitCounterItems.creationSource.tarif;
                    outPointer.Selector = CourseUnitCounterItems.AddOrSubtractChooser.gutschrift;
                    outPointer.UsedCourseUnitsForDiscount = mit.courseUnitCredits;
                    house.data.Add(outPointer);
                    teil.setCourseUnitCounters(house);
                    teil.Save();
                }
            }
            // Everything above must be set before this Save. setSEPAMandatsnummer then runs on the
            // saved record.
            teilNehmerTarif.Save();

            // The static UsedVoucherCard holds the record just booked, for use after this call.
            UsedVoucherCard = teilNehmerTarif;

            setSEPAMandatsnummer(teilNehmerTarif);

            // If createZahlungstermine fails, the method returns with the tariff record already
            // saved but without payment entries. Otherwise the brutto price is passed as the end
            // amount, BasePrice as the net amount, zero as base amount and discount, and the
            // tariff's VAT value as both rates. A payment method that is not SEPA-based is booked
            // as cash.
            if (CreateInvoice && !mit.isRueckwirkendeKursAbrechnung)
            {
                if (!createZahlungstermine(paymentWith.NameDesZahlverfahrens, teilNehmerTarif.RefIDToTarif)) return;

                ZahlungsstromBuchen(teilNehmerTarif, Teminliste, mit, selectedZahlart,
                    specs, dt, null, K3.classes.publicProperties.Instance().PropertiesClass, "automatic - Bookingserver", string.Empty, string.Empty, string.Empty, 0, teilNehmerTarif.Besteller, teilNehmerTarif.RefToTeilnehmer, null,
                    mit.getBruttoPreis, 0, 0, mit.BasePrice, mit.UmsatzsteuerWert, mit.UmsatzsteuerWert, 0, !paymentWith.isSEPABased, false, false, false, false, specs, false);
            }
        }





        /// <summary>
        /// Writes one tblCashTermine per instalment of selectedZahlart. Each entry is saved,
        /// replicated, given SEPA dates, optionally recalculated for flat taxation, and added to
        /// the CashLoaders caches. The selectedZahlart and dtUmsatzsteuer parameters hide the
        /// static fields of the same names. bookPersonMembership passes the static selectedZahlart,
        /// and null for the VAT table.
        /// </summary>
        private static void ZahlungsstromBuchen(tblTarifeTeilnehmer tarifReferenz, DataTable dtAusfuehrung, tblMitgliedschaft main, KursOrganizer.paymentItem selectedZahlart, string specs, DataTable dtRabattkartenTabelle, DataTable dtUmsatzsteuer, KursOrganizer.CProperties PropertiesKO, string Creator, string txtPreisAnzeige, string addRabattText, string PreisSockelBetragBeschreibung, int MehrfachbuchungCashNummer, tblTeilnehmer BestellerID, tblTeilnehmer teil, tblKonto externesKonto,
            decimal EndBetragBrutto, decimal PreisSockelBetragBruttoNachAuswahl, decimal Rabatt, decimal EndBetragNetto, decimal UmsatzSteuerSatz, decimal UmsatzSteuerSatzSonderBeitrag, decimal EndBetragEnthalteneUST, bool Bareinnahme, bool boolNutzeExternesKonto, bool BarGeldErhalten, bool BereitsAbgerechnet, bool barGeldAbgewickelt, string window,
            bool forWebUse = false)
        {
            DataTable dtLocalZahlungstermine = globaleWerte.Instance().dsLegacy.Tables["Zahlungstermine"].Copy();
            DataTable dtFilteredZahlungen = globaleWerte.Instance().dsLegacy.Tables["Zahlungstermine"].Clone();
            int anzahlZahlungen;
            int Month = System.DateTime.Today.Month;
            int count = dtFilteredZahlungen.Rows.Count;
            // A missing payment method, or an exception while reading its instalment count, means
            // a single payment.
            if (selectedZahlart == null)
            {
                anzahlZahlungen = 1;
            }
            else
            {
                try
                {
                    anzahlZahlungen = selectedZahlart.anzahlZahlungen;
                }
                catch { anzahlZahlungen = 1; }
            }

            bool isAuszahlung = false;
            bool betragNachAuswahlErzeugt = false;
            barGeldAbgewickelt = false;
            // When the tariff's first invoice-amount record is not marked as Rechnung, every entry
            // written here is flagged as a payout.
            if (tarifReferenz.gebuchteTarifeDesTeilnehmerRechnung.Count > 0)
            {
                tblRechnungsbetrag Rechnungsbetrag = tarifReferenz.gebuchteTarifeDesTeilnehmerRechnung[0];
                if (!Rechnungsbetrag.Rechnung) isAuszahlung = true;
            }
            // All instalments share one group number in GroupForSummaryInt. With extended invoice
            // numbering, the two-digit year of FromDate and the organiser address ID are passed
            // in; a FromDate in a year ending in 25 passes 25.
            int cashIDNummer = 0;
            if (!K3.classes.publicProperties.Instance().PropertiesClass.NutzeErweiterteRechnungsnummerGenerierung)
            {
                cashIDNummer = HelperClassStreamHelper.CashNummernCheck(0, 0, null);
            }
            else
            {
                cashIDNummer = HelperClassStreamHelper.CashNummernCheck(Convert.ToInt32(tarifReferenz.FromDate.ToString("yy")), tarifReferenz.RefIDToTarif.VeranstalterAdresseID, null);
            }

            int cashIDNummerGut = HelperClassStreamHelper.CashGutschriftsnummernCheck(DevExpress.Xpo.XpoDefault.Session, gutschriftsChooser.Gutschrift);

            for (int j = 0; j < anzahlZahlungen; j++)
            {

                tblCashTermine Cash = new tblCashTermine();
                Cash.AnzahlZahlungen = anzahlZahlungen;
                Cash.zahlungsNummerTeilzahlung = j;
                Cash.CreatorCashTermin = login_helper.GetUser;
                Cash.dateCreateCashTermine = DateTime.Now;
                Cash.Auszahlung = isAuszahlung;
                Cash.GroupForSummaryInt = cashIDNummer;
                Data.cashTermineWrapper cashWrapper;
                // A single payment is due the configured number of advance days before FromDate,
                // checked through validateAusfuehrungstermin. If FaelligkeitSofort is on or the
                // setting is 0, it is due today.
                if (anzahlZahlungen == 1)
                {
                    int days;
                    if (!K3.classes.publicProperties.Instance().PropertiesClass.FaelligkeitSofort && K3.classes.publicProperties.Instance().PropertiesClass.BankeinzugEinmalzahlungTageImVorraus != 0) days = Convert.ToInt32(K3.classes.publicProperties.Instance().PropertiesClass.BankeinzugEinmalzahlungTageImVorraus);
                    else days = 0;
                    if (days != 0)
                    {
                        var dt = tarifReferenz.FromDate.AddDays(-days);
                        Cash.Ausfuehrungstermin = validateAusfuehrungstermin(dt);
                    }
                    else Cash.Ausfuehrungstermin = DateTime.Today;

                }
                else
                {
                    // Without advance days, instalment j takes its date from row j of
                    // dtAusfuehrung. Any exception here, such as a missing row or an unparsable
                    // date, ends the whole method, and instalments saved in earlier passes stay in
                    // place.
                    try
                    {
                        DateTime dt = DateTime.MinValue;
                        int AnzTage;
                        // As in the single-payment case, the advance days apply only when
                        // immediate due date is switched off. Each following instalment is 30 days
                        // later. Example: 10 days with j=2 gives FromDate − 10 + 60.
                        if (!K3.classes.publicProperties.Instance().PropertiesClass.FaelligkeitSofort && K3.classes.publicProperties.Instance().PropertiesClass.BankeinzugEinmalzahlungTageImVorraus != 0) AnzTage = Convert.ToInt32(K3.classes.publicProperties.Instance().PropertiesClass.BankeinzugEinmalzahlungTageImVorraus);
                        else AnzTage = 0;
                        if (AnzTage != 0)
                        {
                            if (j == 0) dt = tarifReferenz.FromDate.AddDays(-AnzTage);
                            else dt = tarifReferenz.FromDate.AddDays(-AnzTage + (j * 30));
                            Cash.Ausfuehrungstermin = validateAusfuehrungstermin(dt);
                        }
                        else
                        {
                            dt = DateTime.Today;
                            Cash.Ausfuehrungstermin = Convert.ToDateTime(dtAusfuehrung.Rows[j][0].ToString());
                            // A date from a past year has that year text replaced by the current
                            // year. The row in dtAusfuehrung is rewritten too, so the passed table
                            // itself changes.
                            if (Cash.Ausfuehrungstermin.Year < dt.Year)
                            {
                                dtAusfuehrung.Rows[j][0] = dtAusfuehrung.Rows[j][0].ToString().Replace(Cash.Ausfuehrungstermin.Year.ToString(), dt.Year.ToString());
                                Cash.Ausfuehrungstermin = Convert.ToDateTime(dtAusfuehrung.Rows[j][0].ToString());
                            }

                        }

                    }
                    catch { return; }
                }
                // The first instalment carries the whole base amount; later ones share only the
                // remainder. Example: brutto 130, base 10, three payments give 120/3 + 10 = 50,
                // then 40 and 40, which add up to 130.
                if (betragNachAuswahlErzeugt) Cash.CashBetrag = (EndBetragBrutto - PreisSockelBetragBruttoNachAuswahl) / anzahlZahlungen;
                else Cash.CashBetrag = (EndBetragBrutto - PreisSockelBetragBruttoNachAuswahl) / anzahlZahlungen + PreisSockelBetragBruttoNachAuswahl;
                // The static GesamtRabatt is split evenly over the instalments.
                Cash.Rabatt = GesamtRabatt / anzahlZahlungen;
                Cash.isProcessedCashTermine = false;
                if (!Bareinnahme)
                {
                    // When a different orderer is set, that orderer's first bank account is used.
                    // Any failure while loading it is swallowed, so the bank fields stay empty.
                    if (BestellerID != null && BestellerID != teil)
                    {
                        try
                        {
                            BestellerID.TeilnehmerBank.Load();
                            tblKonto bestellerkonto = BestellerID.TeilnehmerBank[0];
                            Cash.Bank = bestellerkonto.Bank;
                            Cash.Blz = bestellerkonto.Blz;
                            Cash.Konto = bestellerkonto.Konto;
                            Cash.KontoInhaber = bestellerkonto.KontoInhaber;
                            Cash.Ort = bestellerkonto.Ort;
                            Cash.IBANKunde = bestellerkonto.IBANCode;
                            Cash.BICKunde = bestellerkonto.BICCode;

                        }
                        catch { }
                        // The customer number is ZusatzID or TNID, depending on the setting.
                        // Buchungsvermerk2 counts from zero, so three instalments read (0/3),
                        // (1/3) and (2/3).
                        if (CProperties.Instance.SetzenDerKundennummer == CProperties.Kundennummersetzen.Zusatznummer) Cash.Buchungsvermerk1 = "KDNR " + BestellerID.ZusatzID;
                        else Cash.Buchungsvermerk1 = "KDNR " + BestellerID.TNID.ToString();
                        Cash.Buchungsvermerk2 = string.Format("BNr {0} ({1}/{2})", tarifReferenz.AutoIDNMTeilnehmerTarife, j, anzahlZahlungen);
                        Cash.Barzahlung = false;

                    }
                    else
                    {
                        // An external account supplies the bank data, but the customer number
                        // still comes from BestellerID.
                        if (boolNutzeExternesKonto)
                        {
                            Cash.Bank = externesKonto.Bank;
                            Cash.Blz = externesKonto.Blz;
                            Cash.Konto = externesKonto.Konto;
                            Cash.KontoInhaber = externesKonto.KontoInhaber;
                            Cash.Ort = externesKonto.Ort;
                            Cash.IBANKunde = externesKonto.IBANCode;
                            Cash.BICKunde = externesKonto.BICCode;
                            if (CProperties.Instance.SetzenDerKundennummer == CProperties.Kundennummersetzen.Zusatznummer) Cash.Buchungsvermerk1 = "KDNR " + BestellerID.ZusatzID;
                            else Cash.Buchungsvermerk1 = "KDNR " + BestellerID.TNID.ToString();
                            Cash.Buchungsvermerk2 = string.Format("BNr {0} ({1}/{2})", tarifReferenz.AutoIDNMTeilnehmerTarife, j, anzahlZahlungen);
                            Cash.Barzahlung = false;

                        }
                        else
                        {
                            // Otherwise the participant's first bank account is read by index 0,
                            // so at least one account must exist.
                            var teilner = tarifReferenz.RefToTeilnehmer.TeilnehmerBank[0];

                            Cash.Bank = teilner.Bank;
                            Cash.Blz = teilner.Blz;
                            Cash.Konto = teilner.Konto;
                            Cash.KontoInhaber = teilner.KontoInhaber;
                            Cash.Ort = teilner.Ort;
                            Cash.IBANKunde = teilner.IBANCode;
                            Cash.BICKunde = teilner.BICCode;
                            if (CProperties.Instance.SetzenDerKundennummer == CProperties.Kundennummersetzen.Zusatznummer) Cash.Buchungsvermerk1 = "KDNR " + tarifReferenz.RefToTeilnehmer.ZusatzID;
                            else Cash.Buchungsvermerk1 = "KDNR " + tarifReferenz.RefToTeilnehmer.TNID.ToString();
                            Cash.Buchungsvermerk2 = string.Format("BNr {0} ({1}/{2})", tarifReferenz.AutoIDNMTeilnehmerTarife, j, anzahlZahlungen);
                            Cash.Barzahlung = false;
                        }

                    }

                }
                else
                {
                    // Cash entries get no bank data.
                    Cash.Barzahlung = true;
                }

                Cash.OriginalNetto = EndBetragNetto;
                Cash.Rabatt = GesamtRabatt / anzahlZahlungen;
                Cash.ReferenzTeilnehmerTarif = tarifReferenz;
                if (Cash.Rabatt != 0) Cash.RabattText = addRabattText;
                Cash.AnzeigeString = txtPreisAnzeige;
                Cash.Mahnstufe = 0;
                // The discount-card table is serialised into the entry, and RabattText is set to
                // addRabattText whatever the discount.
                Cash.RabattkartenSpeicher = HelperClassStreamHelper.getStringFromDataTable(dtRabattkartenTabelle, "RabattkartenTabelle");
                Cash.RabattText = addRabattText;
                // The base amount's net value is derived from its gross value using the
                // special-contribution VAT rate.
                Cash.SockelBetragNetto = BruttoNetto.getCalculatedNettoValue(PreisSockelBetragBruttoNachAuswahl, UmsatzSteuerSatzSonderBeitrag, K3.classes.publicProperties.Instance().PropertiesClass);
                Cash.SockelBetragText = PreisSockelBetragBeschreibung;
                Cash.UmsatzSteuerHauptbetrag = UmsatzSteuerSatz;
                Cash.UmsatzSteuerSockelBetrag = UmsatzSteuerSatzSonderBeitrag;
                Cash.UmsatzsteuerWertWaehrung = EndBetragEnthalteneUST;
                Cash.AdditionalPricesPerProduct = tarifReferenz.RefIDToTarif.AdditionalPricesPerProduct;
                // The VAT detail table is stored as a string.
                Cash.UmsatzsteuerDetailBetraege = HelperClassStreamHelper.getStringFromTabelle(dtUmsatzsteuer);
                // From the next pass on, the base amount is no longer added.
                betragNachAuswahlErzeugt = true;

                // Whatever the multi-account setting, the entry ends up with the tariff's
                // organiser address when one is set, and null otherwise.
                if (PropertiesKO.BWLErlaubeMehrereFirmenKonten == CProperties.mehrereKonten.Ja | main.VeranstalterAdresse != null)
                {
                    if (main.VeranstalterAdresse != null)
                    {
                        Cash.VeranstalterAdresse = main.VeranstalterAdresse;
                    }
                    else
                    {
                        Cash.VeranstalterAdresse = null;

                    }

                }
                else
                {
                    Cash.VeranstalterAdresse = null;
                }
                Cash.Besteller = BestellerID;
                Cash.IsGutschrift = false;
                Cash.inBuchhaltungUebertragen = false;
                Cash.entwertet = false;
                Cash.forDeletion = false;
                Cash.Zahlart = selectedZahlart.NameDesZahlverfahrens;



                // The entry is saved before replication. When replication is on, it gets a GUID
                // and is saved a second time.
                Cash.Save();
                if (globaleWerte.Instance().nutzeReplikation)
                {
                    Cash.repGuid = HelperClassStreamHelper.getGuid();
                    Replication.setCashReplikation(Cash);
                    Cash.Save();
                }


                // SEPA dates are set on the saved entry.
                setSEPADates(Cash);

                // The debtor account check runs only when the participant is also the orderer. A
                // null Besteller skips the check.
                if (Cash.Besteller != null && Cash.ReferenzTeilnehmerTarif.RefToTeilnehmer.TNID == Cash.Besteller.TNID) Data.DebitorenKontenCheck.checkDebitorenKontoAndCreateBasedOnRules(tarifReferenz.RefToTeilnehmer);


                // With flat taxation, two or more instalments are recalculated with the VAT-split
                // option and a single payment with none. The result is then saved again.
                if (PropertiesKO.NutzePauschaleVersteuerungsberechnung == CProperties.pauschalVersteuerung.Ja)
                {
                    if (anzahlZahlungen >= 2) streamHelperCalculations.calculatePreis(Cash, streamHelperCalculations.teilbuchungsoption.aufUmsatzSteuerGeteilt, 1);
                    else streamHelperCalculations.calculatePreis(Cash, streamHelperCalculations.teilbuchungsoption.keine, 1);
                    Cash.Save();
                }

                // The entity and a wrapper copy of it are added to the in-memory lists of the
                // CashLoaders singleton.
                Data.CashLoaders.Instance().xpCashTermine.Add(Cash);

                cashWrapper = new Data.cashTermineWrapper();
                Data.CashLoaders.copyCashTerminToWrapper(cashWrapper, Cash);
                Data.CashLoaders.Instance().cashWrapperList.Add(cashWrapper);
            }
        }


        /// <summary>
        /// Finds the payment item whose name equals PaymentText and stores it in the static
        /// selectedZahlart. It then builds Teminliste from the current month, the item's instalment
        /// count and date group, and the schedule rows of that group. Any exception returns false.
        /// If no name matches, selectedZahlart keeps its previous value, and a null there makes the
        /// method return false.
        /// </summary>
        private static bool createZahlungstermine(string PaymentText, tblMitgliedschaft mit)
        {
            try
            {
                PaymentMethodList paymentMethodeList = new PaymentMethodList();
                {
                    DataTable dtTemp = globaleWerte.Instance().dsLegacy.Tables["Zahlungstermine"].Copy();
                    DataTable dtTempFilter = globaleWerte.Instance().dsLegacy.Tables["Zahlungstermine"].Clone();
                    // An empty client configuration is filled with the payment items that apply to
                    // this tariff.
                    if (paymentMethodeList.ClientConfiguration.Count == 0)
                    {
                        foreach (var item in HelperClassStreamHelper.GetPaymentItems(null, null, mit))
                        {
                            paymentMethodeList.ClientConfiguration.Add(item);
                        }
                    }
                    foreach (var item in paymentMethodeList.ClientConfiguration)
                    {
                        // If several items share the name, the last one wins, and the rows of
                        // every matching group are imported.
                        if (item.NameDesZahlverfahrens == PaymentText)
                        {
                            selectedZahlart = item;
                            foreach (DataRow row in dtTemp.Rows)
                            {
                                // Schedule rows match when their Gruppe column text equals the
                                // item's TerminGroup.
                                if (item.TerminGroup.ToString() == row["Gruppe"].ToString()) dtTempFilter.ImportRow(row);
                            }

                        }
                    }
                    int Month = System.DateTime.Today.Month;
                    int count = dtTempFilter.Rows.Count;
                    int anzZahlungen = selectedZahlart.anzahlZahlungen;
                    string terminGroup = selectedZahlart.TerminGroup.ToString();
                    Teminliste = tarifHandling.createDate(Month, anzZahlungen, terminGroup, dtTempFilter).Copy();
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }

        }

        /// <summary>
        /// Returns an empty table when the tariff uses no price details. Otherwise it returns the
        /// tariff's detail rows with Selected and Display columns added. Display is the first
        /// column followed by the currency-formatted third column.
        /// </summary>
        private static DataTable AddPreisDetail(tblMitgliedschaft mit)
        {
            DataTable dtPreisDetails = new DataTable();
            if (mit.usePreisDetails)
            {
                dtPreisDetails = mit.getPreisDetailsFromString();
                // Only Selected is checked, so Display must be missing whenever Selected is, or
                // adding it throws.
                if (!dtPreisDetails.Columns.Contains("Selected"))
                {
                    dtPreisDetails.Columns.Add("Selected", typeof(bool));
                    dtPreisDetails.Columns.Add("Display", typeof(string));
                }
                foreach (DataRow row in dtPreisDetails.Rows)
                {
                    var vorauswahl = K3.classes.publicProperties.Instance().PropertiesClass.TarifBuchungBuchungsmaskeExtraKostenVorauswahl;
                    // Only the two preselection modes below fill the rows. Any other setting
                    // leaves Selected and Display unset.
                    if (vorauswahl == KursOrganizer.CProperties.tarifBuchungsDetailsOptionsAuswahl.alleVorausgewaehlt)
                    {
                        row["Selected"] = true;
                        // The third column is converted from its string form with the current
                        // culture.
                        row["Display"] = string.Format("{0} {1}", row[0], getCurVal(Convert.ToDecimal(row[2].ToString())));
                    }
                    if (vorauswahl == KursOrganizer.CProperties.tarifBuchungsDetailsOptionsAuswahl.keineVorausgewaehlt)
                    {
                        row["Selected"] = false;
                        row["Display"] = string.Format("{0} {1}", row[0], getCurVal(Convert.ToDecimal(row[2].ToString())));
                    }
                }
            }
            return dtPreisDetails;
        }

        public static bool boolRabattKarte = false;
        public static decimal RabattKarteFix = 0;
        public static decimal RabattKarteProzent = 0;
        private static decimal fAnzahlKurseinheiten = 0;
        private static bool _MehrAlsEineRabattkarte = false;
        /// <summary>
        /// Lists discount cards whose amount is charged on to another party, each as a
        /// record–amount–description entry.
        /// </summary>
        public static List<AbrechnungAnDritteParteiRabattkarte> RabattKartenMitWeiterberechnung = new List<AbrechnungAnDritteParteiRabattkarte>();


        /// <summary>
        /// These BindingLists raise list-change notifications to any controls bound to them.
        /// </summary>
        public static BindingList<priceDetails> priceData = new BindingList<priceDetails>();
        public static BindingList<rabattItems> discountData = new BindingList<rabattItems>();
        private static decimal sonderRabattBerechnung = 0;


        private static string faddRabattText = string.Empty;


        private static string fRabattBeschreibung = string.Empty;
        private static decimal p = 0;


        public static KursOrganizer.PaymentMethodList dtZahlart = new KursOrganizer.PaymentMethodList();




        private static bool fboolRabattFix = false;
        private static string _PreisSockelBetragBeschreibung = string.Empty;


        private static bool fmultipleBuchungen = false;
        public static bool ktoRequired = false;

        /// <summary>
        /// Starts at 1.
        /// </summary>
        private static int _RabattMultiplikator = 1;


        /// <summary>
        /// Stays null until a price detail is chosen for automated booking.
        /// </summary>
        public static priceDetails SelectedPriceDetailForAutomatedBooking = null;
        /// <summary>
        /// Definition des Abschlusses der Teilnehmerbuchung
        /// </summary>
        public enum abschlussDerBuchung
        {
            /// <summary>
            /// Each enum value carries a LocalizedEnumDescriptionAttribute with its display text.
            /// </summary>
            [LocalizedEnumDescriptionAttribute("erfolgt")]
            erfolgt = 0,
            [LocalizedEnumDescriptionAttribute("nicht Erfolgt")]
            nichtErfolgt = 1
        }
        public enum eindeutigeTarifeJahreswechsel
        {
            [LocalizedEnumDescriptionAttribute("PeriodenWechsel Mit Eindeutigen Zuordnungen Ablehnen")]
            PeriodenWechselMitEindeutigenZuordnungenAblehnen = 0,
            /// <summary>
            /// This value's description text is empty.
            /// </summary>
            [LocalizedEnumDescriptionAttribute("")]
            PeriodenWechselMitEindeutigenZuordnungenAnnehmen = 1
        }
        /// <summary>
        /// Definition der Art der Teilbuchungsmöglichkeit
        /// </summary>
        public enum kursTeilBuchungsModus
        {
            [LocalizedEnumDescriptionAttribute("keine Teilbuchung")]
            keineTeilbuchung = 0,
            [LocalizedEnumDescriptionAttribute("Teilbuchung")]
            Teilbuchung = 1
        }
        public enum predecessorCheckState
        {
            [LocalizedEnumDescriptionAttribute("Found Predecessor")]
            FoundPredecessor = 0,
            [LocalizedEnumDescriptionAttribute("found Nothing")]
            foundNothing = 1,
            [LocalizedEnumDescriptionAttribute("NothingDefiened")]
            NothingDefiened = 2,
            [LocalizedEnumDescriptionAttribute("visited But No Exam Found")]
            visitedButNoExamFound = 3
        }

        /// <summary>
        /// Each value is the number of such periods in a year: one year, four quarters, twelve
        /// months.
        /// </summary>
        private enum zahlungstermine
        {
            [LocalizedEnumDescriptionAttribute("year")]
            year = 1,
            [LocalizedEnumDescriptionAttribute("quarter")]
            quarter = 4,
            [LocalizedEnumDescriptionAttribute("month")]
            month = 12
        }


    }

    /// <summary>
    /// Holds a booked tariff record together with an amount and a description. The setters store
    /// values unchecked.
    /// </summary>
    public class AbrechnungAnDritteParteiRabattkarte
    {
        private tblTarifeTeilnehmer _Datensatz;

        private decimal _Amount;

        private string _Description;

        public string Description
        {
            get
            {
                return _Description;
            }
            set
            {
                _Description = value;
            }
        }

        public decimal Amount
        {
            get
            {
                return _Amount;
            }
            set
            {
                _Amount = value;
            }
        }

        public tblTarifeTeilnehmer Datensatz
        {
            get
            {
                return _Datensatz;
            }
            set
            {
                _Datensatz = value;
            }
        }
    }
}
