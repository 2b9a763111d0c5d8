/*
 * Books one participant into a course under the new price model, keeping almost all working state
 * in static members of BookingMethods. loadForm gathers that state: the active course dates, unit
 * counts for price adjustment, the course's active tariffs, the participant's running tariffs and
 * discount cards, extra costs with per-row net totals, a default payment method and the first
 * price. simpleButton1_Click then commits it by creating the contract, the instalments and the
 * invoice. Each step reads what the previous one left in BookingMethods, so loadForm must run
 * first, and the contract must exist before instalments and invoice reference it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.IO;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using DevExpress.Data.Filtering;
using DevExpress.XtraEditors;
using DevExpress.XtraPrinting;
using DevExpress.XtraEditors.Controls;
using DevExpress.Xpo;
using DBAL;
using K3Finance;
using Datenbank.DBAL;
using TranslationsInterOP;

using K3CommonControlsLibrary;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Security.Policy;

using KursOrganizer.classes;
using Newtonsoft.Json;
using KursOrganizer;

namespace K3Daten
{
    /// <summary>
    /// Callers reach this class through Instance(), so one object and its fields, such as pList,
    /// the flags and listVerfuegbareTarifeDesTeilnehmers, live on from booking to booking. Only
    /// what loadForm or simpleButton1_Click set again is fresh for a new booking.
    /// </summary>
    public class frmBookingSpecificationsNewPriceModel
    {

        /// <summary>
        /// Created on the first Instance() call. Because it is public, other code can also replace
        /// or null it, and the next Instance() call then builds a new object.
        /// </summary>
        public static frmBookingSpecificationsNewPriceModel _instance;

        private Datenbank.DBAL.CDBAL dbconnect;

        /// <summary>
        /// Starts false and is set to true as the very last step of loadForm, so it is true
        /// whenever loadForm has completed at least once on this instance.
        /// </summary>
        bool noRabattkartenChange = false;

        /// <summary>
        /// Set to true while loadForm and selectFirstKursReflect fill in values. loadForm clears it
        /// at its end. selectFirstKursReflect clears it only when it finds a tariff flagged
        /// AsDefinedByCourse and leaves it true otherwise.
        /// </summary>
        bool noCheck = false;

        /// <summary>
        /// Settings object, read once when the instance is created. Most setting checks in this
        /// class use it; a few read the same settings through publicProperties or
        /// CProperties.Instance directly.
        /// </summary>
        KursOrganizer.CProperties PropertiesKO = K3.classes.publicProperties.Instance().PropertiesClass;

        /// <summary>
        /// Membership IDs of the course's tariffs, kept as text. loadForm appends an ID only if it
        /// is not already present and never clears the list, so IDs from earlier bookings on the
        /// same instance stay in it.
        /// </summary>
        private List<string> listVerfuegbareTarifeDesTeilnehmers = new List<string>();

        /// <summary>
        /// Set to BookingMethods.ersterKursTag in loadForm. Until then it holds DateTime.MinValue.
        /// </summary>
        private DateTime dateEditBeginnMitgliedschaft = DateTime.MinValue;

        /// <summary>
        /// Used by the course overload of ZahlungsstromBuchen so that, in a cash booking where
        /// BarGeldErhalten is set, only the first instalment of a run is marked as paid. It is
        /// reset to false at the start of every run of that method.
        /// </summary>
        private bool barGeldAbgewickelt = false;

        /// <summary>
        /// When true, simpleButton1_Click also books BookingMethods.Mit through the tariff overload
        /// of bookPersonMembership, before the course contract is created.
        /// </summary>
        public bool boolShareWithTarif = false;

        bool chkNutzeEinmalBetragChecked = false;

        private bool layoutControlGroupExtraKostenVisibility = false;
        /// <summary>
        /// Decides in fillZahlart whether the offered payment methods come from the course pool
        /// (fromKurs) or from a given tariff (fromTarif). The labels are shown through
        /// LocalizedEnumDescription.
        /// </summary>
        enum bookingType
        {
            [LocalizedEnumDescription("from Tarif")]fromTarif = 0,
            [LocalizedEnumDescription("from Kurs")] fromKurs = 1
        }

        bookingType BookingType = bookingType.fromKurs;

        /// <summary>
        /// The payment methods currently on offer. fillZahlart and simpleButton1_Click replace it
        /// with the list parsed from the course pool's paymentMethods text, and
        /// createZahlungstermine iterates over it.
        /// </summary>
        KursOrganizer.PaymentMethodList pList = new KursOrganizer.PaymentMethodList();

        decimal relationsRabatt = 0;

        string relationsRabattDescription = string.Empty;

        /// <summary>
        /// Query root over tblNMKurseTarife. loadForm creates it anew on every call with the
        /// session it is given, so it never reaches into the session of an earlier booking.
        /// </summary>
        private XPQuery<tblNMKurseTarife> AktuelleTarifeOriginal = null;

        /// <summary>
        /// Shown when building the ESR reference or saving it throws, in either overload of
        /// ZahlungsstromBuchen. The loop then goes on with the next instalment.
        /// </summary>
        private static string TLS_Speichernhatnichtgeklappt = "Das Speichern der ESR Codes hat leider nicht geklappt. Am wahrscheinlichsten ist es, dass die Kundennummer alphanummerisch ist. Dies ist nicht erlaubt!";

        /// <summary>
        /// Shown when reading the orderer's first bank entry throws. The instalment is still saved,
        /// but its bank fields stay empty.
        /// </summary>
        private static string TLS_Kontodatenpruefen = "Bitte überprüfen sie nochmal die Kontodaten des Rechungsempfängers";


        /// <summary>
        /// Lazy singleton accessor: the first call creates the object, and every later call returns
        /// the same one until _instance is replaced.
        /// </summary>
        public static frmBookingSpecificationsNewPriceModel Instance()
        {
            if (_instance == null)
            {
                _instance = new frmBookingSpecificationsNewPriceModel();
            }
            return _instance;
        }

        public bool inRabattkartenListeEnthalten { get; set; }

        public bool inOrtsListeEnthalten { get; set; }

        /// <summary>
        /// Set to true at the very start of simpleButton1_Click, even when that method then returns
        /// early because no tariff was selected.
        /// </summary>
        public bool formclose { get; set; }

        /// <summary>
        /// Static display text. The tariff overload of ZahlungsstromBuchen copies it into
        /// AnzeigeString, while the course overload uses HelperClassStreamHelper.txtPreisAnzeige
        /// instead.
        /// </summary>
        public static string txtPreisAnzeige { get; set; }

        /// <summary>
        /// When true, the course overload of ZahlungsstromBuchen marks every instalment as paid and
        /// processed, taking the payment kind from the registration record found by BookingID.
        /// </summary>
        public bool OnlinePaymentReceived { get; set; }

        /// <summary>
        /// Key of the registration record. It is read only when OnlinePaymentReceived is true.
        /// </summary>
        public int BookingID { get; set;}

        private bool _SpezielleRabatte = true;
        /// <summary>
        /// Set by loadForm from the special-discount setting: Fix always gives true,
        /// WieKursOrganizer asks getRabattIndikator with the first three characters of the course
        /// number, and any other setting uses the Agressiv variant.
        /// </summary>
        public bool SpezielleRabatte
        {
            get { return _SpezielleRabatte; }
            set { _SpezielleRabatte = value; }
        }

        private int _RabattMultiplikator = 1;
        /// <summary>
        /// The getter remaps the stored value: 1 becomes 0, 2 stays 2, anything above 2 becomes 1,
        /// and 0 or negative values pass through unchanged. Example: loadForm stores 1, so the
        /// multiplier it then applies to BookingMethods.Rabatt is 0; a stored 5 would give 1.
        /// </summary>
        public int RabattMultiplikator
        {
            get
            {
                if (_RabattMultiplikator == 1) 
                    return 0;
                else
                if (_RabattMultiplikator == 2)
                    return 2;
                else
                if (_RabattMultiplikator > 2)
                    return 1;
                else
                {
                    return _RabattMultiplikator;

                }

            }
            // The setter stores the raw value; only the getter above translates it.
            set { _RabattMultiplikator = value; }
        }



        /// <summary>
        /// Prepares the shared BookingMethods state for booking _teil into course _main. Of the
        /// course dates in xpTimeline, only those not marked inaktiv are selected. Every lookup
        /// uses the given session, so all objects placed in the XPCollections belong to it.
        /// simpleButton1_Click relies on the tariffs, extra costs, price and payment method set
        /// here.
        /// </summary>
        public void loadForm(tblTeilnehmer _teil, tblKursTimelineMainEntry _main ,
            XPCollection<tblKursTimeline> xpTimeline, Session session)
        {
            // Clears selection state left over from a previous booking. Because xpSelectedTimeLine
            // is set to null here, the check right after is always true and the selection is
            // always rebuilt.
            BookingMethods.verrechnungsIDDurchAuswahlVergeben = false;
            BookingMethods.VerrechnungsID = null;
            BookingMethods.xpSelectedTimeLine = null;

            if (BookingMethods.xpSelectedTimeLine == null)
            {
                BookingMethods.xpSelectedTimeLine = new XPCollection<tblKursTimeline>(session);
                // With loading disabled, the XPO collection holds only the dates added below
                // instead of loading every tblKursTimeline row. The ascending StartTime sort keeps
                // them in date order.
                BookingMethods.xpSelectedTimeLine.LoadingEnabled = false;
                SortProperty sorting = new SortProperty("StartTime", DevExpress.Xpo.DB.SortingDirection.Ascending);
                BookingMethods.xpSelectedTimeLine.Sorting.Add(sorting);

                // Dates with status inaktiv are left out. Example: a course with 10 dates, 2 of
                // them inactive, yields 8 selected dates.
                IEnumerable<tblKursTimeline> activeTimelines = xpTimeline.Where(c => c.Status != buchungsStatus.inaktiv);
                foreach (tblKursTimeline tl in activeTimelines)
                {
                    BookingMethods.xpSelectedTimeLine.Add(tl);
                }
            }
            
            // An orderer chosen from outside (boolNutzeExterneBestellerID) is kept as it is.
            // Otherwise the participant orders the booking for themself.
            if (!BookingMethods.boolNutzeExterneBestellerID)
                BookingMethods.BestellerID = _teil;
            BookingMethods.main = _main;

            // Calculate number of courseUnits again. this is used for a lot

            calculateCourseUnits(session);

            // Before this point calculateCourseUnits has already run, after xpSelectedTimeLine and
            // main were set, because it counts from both.
            BookingMethods._noDates = false;
            BookingMethods.dtExtraKosten.Locale = CultureInfo.InvariantCulture;
            // The tax table is emptied and then replaced by an empty clone of the helper's schema,
            // so tax rows from an earlier booking cannot carry over into the new price
            // calculation.
            BookingMethods.dtUmsatzsteuer.Rows.Clear();
            BookingMethods.dtUmsatzsteuer = HelperClassStreamHelper.createdtUmsatzsteuer().Clone();

            // Resets the raw multiplier to 1, which the RabattMultiplikator getter reports as 0.
            _RabattMultiplikator = 1;

            // The WieKursOrganizer branch needs a course number of at least three characters,
            // because it takes Substring(0, 3).
            if(PropertiesKO.BuchungNutzeSpezialRabatte == CProperties.spezialRabatte.Fix)
                SpezielleRabatte = true;
            else
            if (PropertiesKO.BuchungNutzeSpezialRabatte == CProperties.spezialRabatte.WieKursOrganizer)
                SpezielleRabatte = BookingMethods.getRabattIndikator(_teil, BookingMethods.main.Kursnummer.Substring(0, 3), session);
            else
                SpezielleRabatte = BookingMethods.getRabattIndikator(_teil, "aqua",CProperties.spezialRabatte.Agressiv, session);


            // Cleared here so that selectFirstKursReflect can set it again further down.
            BookingMethods.BuchungsIDMitgliedschaft = null;

            BookingMethods.ri = new RegionInfo(System.Threading.Thread.CurrentThread.CurrentCulture.LCID);
            decimal preisNetto = 0;
            decimal rabatt = 0;

            dateEditBeginnMitgliedschaft = BookingMethods.ersterKursTag;

            // Stays true until the end of this method, while values are being filled in.
            noCheck = true;

            // Both tariff collections are set to null and rebuilt, so each call starts empty.
            // xpAktuelleTarife has loading disabled and so holds only the tariffs added below.
            BookingMethods.xpAktuelleTarifeOriginal = null;
            if (BookingMethods.xpAktuelleTarifeOriginal == null)
                BookingMethods.xpAktuelleTarifeOriginal = new XPCollection<tblNMKurseTarife>(session);

            BookingMethods.xpAktuelleTarife = null;
            if (BookingMethods.xpAktuelleTarife == null)
            {
                BookingMethods.xpAktuelleTarife = new XPCollection<tblNMKurseTarife>(session);
                BookingMethods.xpAktuelleTarife.LoadingEnabled = false; ;
            }

            AktuelleTarifeOriginal = new XPQuery<tblNMKurseTarife>(session);

            // Keeps only tariffs linked to this course's pool whose tariff is active. The query
            // runs against the database when the loop enumerates it.
            var AktuelleTarifeOriginalCopy = AktuelleTarifeOriginal
                .Where(c => c.RefToKursPool.IDKursPool == _main.KursIDReftblKursPool.IDKursPool &&
                 c.RefIDToTarif.aktiv == true);




            foreach (tblNMKurseTarife nm in AktuelleTarifeOriginalCopy)
            {
                // Reloading each link and its tariff replaces values cached in the session with
                // the current database state before they are read.
                session.Reload(nm,true);     
                session.Reload(nm.RefIDToTarif);
                BookingMethods.xpAktuelleTarife.Add(nm);
            }

            BookingMethods.kurspool = dbLookUp.getKursPoolByID(_main.KursIDReftblKursPool.IDKursPool,session);
            BookingMethods.teil = _teil;
            // refID is the account owner: the participant when they pay themself, otherwise their
            // Reference, and below it becomes the orderer when that is a different person.
            long refID = 0;

            if (BookingMethods.teil.Payer)
            {
                refID = BookingMethods.teil.TNID;
            }
            else
            {
                refID = BookingMethods.teil.Reference;
            }

            // ktoRequired controls what fillZahlart offers. When it is true, that is when the
            // payer has at least one bank entry, every payment method is offered; when it is
            // false, only methods that need no account are offered.
            if (BookingMethods.teil.TeilnehmerBank.Count > 0)
            {
                //Kontodaten hier vorhanden
                BookingMethods.ktoRequired = true;
            }
            else
                BookingMethods.ktoRequired = false;

            if (BookingMethods.BestellerID != null)
            {
                // When a different person orders, that person's bank entries replace the
                // participant's in deciding ktoRequired.
                if (BookingMethods.BestellerID != BookingMethods.teil)
                {
                    refID = BookingMethods.BestellerID.TNID;

                    //Überprüft, ob Kontodaten vorhanden sind
                    if (BookingMethods.BestellerID.TeilnehmerBank.Count > 0)
                    {
                        //Kontodaten hier vorhanden
                        BookingMethods.ktoRequired = true;
                    }
                    else
                        BookingMethods.ktoRequired = false;
                }

            }

            // Collects the membership IDs of the course's tariffs both as text and as numbers. The
            // numeric list later filters the participant's running tariffs.
            var tarifellte = new List<string>();
            var listIntegerTarife = new List<int>();
            foreach (tblNMKurseTarife nm in BookingMethods.xpAktuelleTarife)
            {
                string tarif = nm.RefIDToTarif.AutoIDMitgliedschaft.ToString();

                if (!listVerfuegbareTarifeDesTeilnehmers.Contains(tarif))
                    listVerfuegbareTarifeDesTeilnehmers.Add(tarif);

                listIntegerTarife.Add(Convert.ToInt32(tarif));
            }


            var abfrageTeilnehmerTarife = string.Format("(RefToTeilnehmer = {0} AND Expired = false AND RabattCard = false)  AND (GuidIDFromCourse is null OR GuidIDFromCourse == '')" , BookingMethods.teil.TNID);

            var abfrageRabattkarten = string.Format("(RefToTeilnehmer = {0} AND Expired = false AND RabattCard = true)  AND (GuidIDFromCourse is null OR GuidIDFromCourse == '')", BookingMethods.teil.TNID);


            BookingMethods.xpAktuelleTarifeTeilnehmer = null;
            if (BookingMethods.xpAktuelleTarifeTeilnehmer == null)
            {
                BookingMethods.xpAktuelleTarifeTeilnehmer = new XPCollection<tblTarifeTeilnehmer>(session);
                BookingMethods.xpAktuelleTarifeTeilnehmer.LoadingEnabled = false;
            }
            

            BookingMethods.xpRabattKarte = null;
            if (BookingMethods.xpRabattKarte == null)
            {
                BookingMethods.xpRabattKarte = new XPCollection<tblTarifeTeilnehmer>(session);
                BookingMethods.xpRabattKarte.LoadingEnabled = false;
            }

            // The participant is fetched again by ID. A failing reload of the tariffs is
            // swallowed, and the loop then works with whatever tariffs the session already holds.
            tblTeilnehmer MyTeil = dbLookUp.getTeilnehmerByID(BookingMethods.teil.TNID,session);

            try
            {
                MyTeil.TarifeTeilnehmer.Reload();
            }
            catch 
            {
            }

            
            // Sorts every tariff of the participant. Unexpired, non-card tariffs that did not come
            // from a course become candidates for running tariffs; unexpired discount cards that
            // did not come from a course go to xpRabattKarte, but only when the course pool allows
            // discounts.
            foreach (tblTarifeTeilnehmer tt in MyTeil.TarifeTeilnehmer)
            {
                try
                {
                    // A failing reload of a single tariff is swallowed, so that one tariff is
                    // checked with its cached values.
                    HelperClassStreamHelper.reloadTarif(tt);
                }
                catch 
                {
                }
                // Tariffs without StrikteEinmalNutzung are always kept. Single-use tariffs are
                // kept only while no unexpired follow-up exists, or while exactly one exists and
                // the original still runs past PeriodenwechselTermin.
                if (!tt.Expired & !tt.RabattCard & tt.GuidIDFromCourse == null)
                {
                    if (tt.RefIDToTarif.StrikteEinmalNutzung == false)
                        BookingMethods.xpAktuelleTarifeTeilnehmer.Add(tt);
                    else
                    { // der besondere Rabatt
                        // Zunächst ermitteln, ob bereits ein Periodenwechsel stattgfunden hat.

                        if ( BookingMethods.ModusJahresWechselEindeutigeTarife == BookingMethods.eindeutigeTarifeJahreswechsel.PeriodenWechselMitEindeutigenZuordnungenAblehnen)
                        {
                            // A follow-up is any tblTarifeTeilnehmer whose VerrechnungsID points
                            // to this tariff. If none exists at all, the tariff is kept right
                            // away.
                            var  teilNehmerTarif = session.FindObject<tblTarifeTeilnehmer>(new BinaryOperator("VerrechnungsID", tt.AutoIDNMTeilnehmerTarife));

                            if (teilNehmerTarif == null) // Der Tarif wurde jetzt noch nicht neu aufgelegt!
                            {
                                BookingMethods.xpAktuelleTarifeTeilnehmer.Add(tt);

                            }
                            else
                            {
                                session.Reload(teilNehmerTarif);
                                var itemsFilter = new XPQuery<tblTarifeTeilnehmer>(session);
                                // Counts only unexpired follow-ups. Example: one follow-up, ToDate
                                // after the period change and PeridenWechselAktivieren set keeps
                                // the tariff; two follow-ups drop it.
                                var countKindertarife = from se in itemsFilter where se.VerrechnungsID == tt && se.Expired == false
                                                      select se;
                                // Der Tarif ist nicht angelegt worden
                                if (countKindertarife.Count() == 0)
                                    BookingMethods.xpAktuelleTarifeTeilnehmer.Add(tt);

                                if (countKindertarife.Count() == 1 && tt.ToDate > BookingMethods.PeriodenwechselTermin & BookingMethods.PeridenWechselAktivieren)
                                {
                                    BookingMethods.xpAktuelleTarifeTeilnehmer.Add(tt);
                                }
                            }
                        }
                        else
                        {
                            // The same check as in the other mode, except that the period-change
                            // switch PeridenWechselAktivieren is not required.
                            var teilNehmerTarif = session.FindObject<tblTarifeTeilnehmer>(new BinaryOperator("VerrechnungsID", tt.AutoIDNMTeilnehmerTarife));

                            if (teilNehmerTarif == null) // Der Tarif wurde jetzt noch nicht neu aufgelegt!
                            {
                                BookingMethods.xpAktuelleTarifeTeilnehmer.Add(tt);
                            }
                            else
                            {
                                session.Reload(teilNehmerTarif);

                                var itemsFilter = new XPQuery<tblTarifeTeilnehmer>(session);
                                var countKindertarife = from se in itemsFilter
                                                        where se.VerrechnungsID == tt && se.Expired == false
                                                        select se;
                                // Der Tarif ist nicht angelegt worden
                                if (countKindertarife.Count() == 0)
                                    BookingMethods.xpAktuelleTarifeTeilnehmer.Add(tt);

                                if (countKindertarife.Count() == 1 && tt.ToDate > BookingMethods.PeriodenwechselTermin)
                                {
                                    BookingMethods.xpAktuelleTarifeTeilnehmer.Add(tt);
                                }


                            }
                        }





                    }
                }
                // Discount cards count only when the course pool's Rabatt flag is set, so for a
                // course without discounts xpRabattKarte stays empty.
                if (!tt.Expired & tt.RabattCard & tt.GuidIDFromCourse == null & BookingMethods.main.KursIDReftblKursPool.Rabatt)
                    BookingMethods.xpRabattKarte.Add(tt);

            }


            // The filter limits the running tariffs to memberships that this course offers.
            // Tariffs for other memberships stay in the collection but are hidden from
            // enumeration, including the loop that fills dictLaufendeTarife.
            BookingMethods.xpAktuelleTarifeTeilnehmer.Filter = new InOperator("RefIDToTarif.AutoIDMitgliedschaft", listIntegerTarife);

            foreach (tblTarifeTeilnehmer tt in BookingMethods.xpRabattKarte)
            {
                HelperClassStreamHelper.reloadTarif(tt);
            }


            // The table is static and survives between bookings, so the columns are added only
            // once while the rows are cleared on every call.
            if (!BookingMethods.dtRabattkartenChangeSpeicher.Columns.Contains("RabattkartenText"))
            {
                BookingMethods.dtRabattkartenChangeSpeicher.Columns.Add("RabattkartenText", typeof(string));
                BookingMethods.dtRabattkartenChangeSpeicher.Columns.Add("RabattBetrag", typeof(decimal));
            }


            BookingMethods.dtRabattkartenChangeSpeicher.Rows.Clear();

            BookingMethods.dictLaufendeTarife.Clear();

            // Maps membership ID text to the first running tariff found for it; further tariffs
            // for the same membership are skipped. simpleButton1_Click uses this map to tell
            // whether a running tariff already covers the booking.
            foreach (tblTarifeTeilnehmer tt in BookingMethods.xpAktuelleTarifeTeilnehmer)
            {
                if (!BookingMethods.dictLaufendeTarife.ContainsKey(tt.RefIDToTarif.AutoIDMitgliedschaft.ToString()))
                {
                    BookingMethods.dictLaufendeTarife.Add(tt.RefIDToTarif.AutoIDMitgliedschaft.ToString(), tt);
                }
            }


            var addRabattText = BookingMethods.addRabattText;

            // Extra costs are rescaled to the adjusted unit count when late-entry price adjustment
            // is on for an hourly-priced course whose first course day is not today, when fewer
            // dates are selected than offered, or in partial-booking mode. Otherwise the course's
            // stored table is used unchanged.
            if (PropertiesKO.kursbuchungPreisAnpassungSpaeteinstieg == CProperties.kursPreisAnpassungBeiSpaeteinstieg.PreisAnpassen & BookingMethods.main.KursIDReftblKursPool.PreisBasiertAufEinzelstunden & BookingMethods.ersterKursTag != DateTime.Today)
            {
                BookingMethods.dtExtraKosten = HelperClassStreamHelper.getExtraKostenMitAktuellerAnzahlKurseinheiten(BookingMethods.main.getExtraKostenTabelleFromString(), Convert.ToDecimal(BookingMethods.AnzahlKursEinheitenPreisAnpassung));
            }
            else
                BookingMethods.dtExtraKosten = BookingMethods.main.getExtraKostenTabelleFromString();

            if (!(xpTimeline.Count == BookingMethods.xpSelectedTimeLine.Count))
                BookingMethods.dtExtraKosten = HelperClassStreamHelper.getExtraKostenMitAktuellerAnzahlKurseinheiten(BookingMethods.main.getExtraKostenTabelleFromString(), Convert.ToDecimal(BookingMethods.AnzahlKursEinheitenPreisAnpassung));

            if (BookingMethods.Teilbuchungsmodus == BookingMethods.kursTeilBuchungsModus.Teilbuchung)
            {
                BookingMethods.dtExtraKosten = HelperClassStreamHelper.getExtraKostenMitAktuellerAnzahlKurseinheiten(BookingMethods.main.getExtraKostenTabelleFromString(), Convert.ToDecimal(BookingMethods.AnzahlKursEinheitenPreisAnpassung));
            }

            // The stored table has no Selected column. It is added and set to true on every row,
            // so all extra costs start out selected.
            if (!BookingMethods.dtExtraKosten.Columns.Contains("Selected"))
            {
                BookingMethods.dtExtraKosten.Columns.Add("Selected", typeof(bool));
                foreach (DataRow r in BookingMethods.dtExtraKosten.Rows)
                {
                    r["Selected"] = true;
                }
            }

            if (!BookingMethods.dtExtraKosten.Columns.Contains("NettoGesamtPreis"))
            {
                BookingMethods.dtExtraKosten.Columns.Add("NettoGesamtPreis",typeof(decimal));

            }

            // Each row's net total is (units minus k) times the unit cost, where k is 1 when
            // anzahlMinus1 is true (as a boolean or as text containing "true"). Commas become dots
            // and are parsed invariantly, so "2,5" and "2.5" both read as 2.5. Example: 4 units at
            // 12.50 with anzahlMinus1 gives 3 × 12.50 = 37.50.
            foreach (DataRow r in BookingMethods.dtExtraKosten.Rows)
            {
                decimal anzahlMinus1;
                if (r["anzahlMinus1"].Equals(true) | r["anzahlMinus1"].ToString().ToLower().Contains("true"))
                    anzahlMinus1 = 1;
                else
                    anzahlMinus1 = 0;

                var str_AnzahlEinheiten = r["AnzahlEinheiten"].ToString().Replace(",", ".");
                var str_Umsatzsteuer = r["Umsatzsteuer"].ToString().Replace(",", ".");

                decimal AnzahlEinheiten = Convert.ToDecimal(str_AnzahlEinheiten, CultureInfo.InvariantCulture);

                decimal Umsatzsteuer = Convert.ToDecimal(str_Umsatzsteuer, CultureInfo.InvariantCulture);

                decimal tempAnzahlEinheiten;
                tempAnzahlEinheiten = 0;
                string tempstr_AnzahlEinheiten = r["AnzahlEinheiten"].ToString().Replace(",", ".");

                tempAnzahlEinheiten = Convert.ToDecimal(tempstr_AnzahlEinheiten, CultureInfo.InvariantCulture);
                
                decimal tempKosten;
                tempKosten = 0;
                string tempKostenStr = r["KostenJeEinheit"].ToString();
                    
                tempKostenStr = tempKostenStr.Replace(",", ".");
                tempKosten = Convert.ToDecimal(tempKostenStr, CultureInfo.InvariantCulture);

                r["NettoGesamtPreis"] = (tempAnzahlEinheiten - anzahlMinus1) * tempKosten;

            }



           
            // Picks the course-defined tariff before pricing, so that IDMitgliedschaft is set
            // before handlePreis runs and before simpleButton1_Click checks it for zero.
            selectFirstKursReflect(session);
            BookingMethods.handlePreis(BookingMethods.main.KursIDReftblKursPool);
            // Every booking starts from the price item named "Normalpreis".
            BookingMethods.getSelectedPriceItemLookupAndSetter("Normalpreis");

            BookingMethods.istPsychologischerPreis  = false;
            BookingMethods.PsychologischerPreisBrutto = 0;
            // Only a full booking uses the psychological price. The stored amount is the gap
            // between the gross price and that price, for example 100 minus 99.90 gives 0.10. In
            // partial-booking mode both values stay reset.
            if (BookingMethods.main.hatPsychologischenPreis)
            {
                if (BookingMethods.Teilbuchungsmodus == BookingMethods.kursTeilBuchungsModus.keineTeilbuchung)
                {
                    BookingMethods.istPsychologischerPreis = true;
                    BookingMethods.PsychologischerPreisBrutto = BookingMethods.main.BruttoPreis - BookingMethods.main.PsychologischerPreis;
                
                }
                else
                {
                    BookingMethods.istPsychologischerPreis = false;
                    BookingMethods.PsychologischerPreisBrutto = 0;
                
                
                }
            
            
            
            }

            // Discount cards are handled before the payment method is filled in and before the
            // multiplier and the price calculation below.
            BookingMethods.handleRabattkarten(true, true);
            fillZahlart(bookingType.fromKurs, null);


            // Applies the remapped multiplier. After the reset to 1 above, the getter returns 0
            // here, so BookingMethods.Rabatt is 0 from this point on.
            BookingMethods.Rabatt = BookingMethods.Rabatt * RabattMultiplikator;

            // berechnesm die Zahlungsmethode nicht mit, kommt das Programm später durcheinander
            HelperClassStreamHelper.calculatePreis(BookingMethods.getSelectedPriceItem, BookingMethods.main.useEinmalkostenBeiBuchung, BookingMethods.main.useExtrakostenTabelleBeiBuchung,new System.Collections.Generic.List<rabattItems>());

            // Filling in is finished, so checks are switched back on.
            noCheck = false;
            noRabattkartenChange = true;
            

        }

        /// <summary>
        /// Takes the first tblMitgliedschaft flagged AsDefinedByCourse among all tariffs, not only
        /// this course's, and makes it the booking's tariff. No order is given, so the database
        /// decides which one comes first. If none exists, DefinedByCourse stays false,
        /// IDMitgliedschaft keeps its earlier value and noCheck stays true.
        /// </summary>
        private void selectFirstKursReflect(Session session)
        {
            noCheck = true;
            BookingMethods.DefinedByCourse = false;        
            var tarife = new XPQuery<tblMitgliedschaft>(session);

            var query = tarife.Where(c => c.AsDefinedByCourse).FirstOrDefault();
            if (query != null)
            {
                BookingMethods.DefinedByCourse = query.AsDefinedByCourse;
                BookingMethods.BuchungsIDMitgliedschaft = query;
                BookingMethods.IDMitgliedschaft = Convert.ToInt32(query.AutoIDMitgliedschaft);
                noCheck = false;
            }

        }

        /// <summary>
        /// Counts the units to charge. KeinePreisAnpassung charges every selected date.
        /// PreisAnpassen charges only active dates from the first course day on.
        /// </summary>
        private void calculateCourseUnits(Session session)
        {

            // Both counters start at 0, so under a late-entry setting other than the two handled
            // below they remain 0.
            BookingMethods.AnzahlKursEinheitenPreisAnpassung = 0;
            BookingMethods.courseUnitsForCalculation = 0;

            // Counts selected dates on or after the first course day that are not inactive. The
            // count serves only as a second trigger for the adjustment below.
            var cancellations = 0;
            foreach (tblKursTimeline tl in BookingMethods.xpSelectedTimeLine)
            {
                if ((tl.StartTime >= BookingMethods.ersterKursTag) && (tl.Status != buchungsStatus.inaktiv))
                {
                    cancellations++;
                }
            }


            var Timeline = new XPQuery<tblKursTimeline>(session);

            // AnzahlKurseinheitenOriginal counts every date of the course in the database that is
            // not inactive, whatever was selected.
            var activeCancelalions = Timeline.Where(c => c.GuidKursID == BookingMethods.main && c.Status != buchungsStatus.inaktiv)
                .Select(c => c.AutoIDKursDates);

            var activeItems = activeCancelalions.Count();

            BookingMethods.AnzahlKurseinheitenOriginal = activeItems;

            if (PropertiesKO.kursbuchungPreisAnpassungSpaeteinstieg == CProperties.kursPreisAnpassungBeiSpaeteinstieg.KeinePreisAnpassung)
            {
                BookingMethods.AnzahlKursEinheitenPreisAnpassung = BookingMethods.xpSelectedTimeLine.Count;
                BookingMethods.courseUnitsForCalculation = BookingMethods.xpSelectedTimeLine.Count;
            }

            // The adjustment runs when the first course day is not today or any qualifying date
            // exists. Example: 10 selected dates with ersterKursTag after the first 3 gives 7
            // units, counted up from the 0 set above.
            if (PropertiesKO.kursbuchungPreisAnpassungSpaeteinstieg == CProperties.kursPreisAnpassungBeiSpaeteinstieg.PreisAnpassen & (BookingMethods.ersterKursTag != DateTime.Today | cancellations > 0))
            {
                foreach (tblKursTimeline tl in BookingMethods.xpSelectedTimeLine)
                {
                    if ((tl.StartTime >= BookingMethods.ersterKursTag) && (tl.Status != buchungsStatus.inaktiv))
                    {
                        BookingMethods.AnzahlKursEinheitenPreisAnpassung++;
                        BookingMethods.courseUnitsForCalculation++;
                    }
                }
            }
        }

        /// <summary>
        /// Builds the payment schedule for the selected method. tarifHandling.createDate fills an
        /// empty clone of the Zahlungstermine table from the course's start month, the number of
        /// payments and the method's TerminGroup, and a copy becomes BookingMethods.Teminliste. The
        /// course overload of ZahlungsstromBuchen reads row i, column 0 as the due date of
        /// instalment i.
        /// </summary>
        private void createZahlungstermine()
        {
            DataTable dtBare = globaleWerte.Instance().dsLegacy.Tables["Zahlungstermine"].Copy();
            DataTable sheet = globaleWerte.Instance().dsLegacy.Tables["Zahlungstermine"].Clone();

            foreach (KursOrganizer.paymentItem item in pList.ClientConfiguration)
            {
 
            }

            int monat = BookingMethods.main.StartTime.Month;
            int oldRowCount = sheet.Rows.Count;
            int AnzahlZahlungen = BookingMethods.selectedZahlart.anzahlZahlungen;
            string TerminGroup = BookingMethods.selectedZahlart.TerminGroup.ToString();
            BookingMethods.Teminliste = tarifHandling.createDate(monat, AnzahlZahlungen, TerminGroup, sheet).Copy();
           
        }

        /// <summary>
        /// Writes the table's rows as XML text with DataTable.WriteXml, without a schema, so column
        /// types are not part of the result.
        /// </summary>
        public string getStringFromDataTable(DataTable dtSheet)
        {
            string result;
            using (StringWriter textWriter = new StringWriter())
            {
                dtSheet.WriteXml(textWriter);
                result = textWriter.ToString();
            }
            return result;
        }

        /// <summary>
        /// Moves a due date to today at the earliest: a date three days in the past becomes today,
        /// while a date later today or in the future stays as it is.
        /// </summary>
        public static DateTime validateAusfuehrungstermin(DateTime dt)
        { 
            if (dt< DateTime.Today) 
                return DateTime.Today;
            return dt;
        
        }


        /// <summary>
        /// Writes one tblCashTermine per instalment for a tariff booking. The first instalment
        /// carries the whole base amount on top of its share, later ones only the share. Example:
        /// gross 130, base 10, 3 payments gives (130 − 10) / 3 = 40 each, so the amounts are 50, 40
        /// and 40.
        /// </summary>
        private void ZahlungsstromBuchen(tblTarifeTeilnehmer tarifReferenz, DataTable dtAusfuehrung, tblMitgliedschaft main, KursOrganizer.paymentItem selectedZahlart, Session session)
        {
            DataTable dtBare = globaleWerte.Instance().dsLegacy.Tables["Zahlungstermine"];
            DataTable sheet = globaleWerte.Instance().dsLegacy.Tables["Zahlungstermine"].Clone();
            var dummy = main.getPaymentMethodsSheetFromString();
            var dtVorlage = main.getPaymentMethodsSheetFromString().Copy();

            int AnzahlZahlungen;

            // A missing payment method, or one whose anzahlZahlungen cannot be read, counts as a
            // single payment.
            if (selectedZahlart == null)
            {
                AnzahlZahlungen = 1;
            }
            else
            {
                try
                {
                    AnzahlZahlungen = selectedZahlart.anzahlZahlungen;
                }
                catch
                {
                    AnzahlZahlungen = 1;
                }
            }


            int monat = DateTime.Today.Month;
            int oldRowCount = sheet.Rows.Count;

            var dtVorlageMitDresse = main.getPaymentMethodsSheetFromString();


            bool auszahlung = false;

           

            // If the tariff's first linked amount is not an invoice (Rechnung is false), every
            // instalment is marked as a payout.
            if (tarifReferenz.gebuchteTarifeDesTeilnehmerRechnung.Count > 0)
            {
                tblRechnungsbetrag rb = (tblRechnungsbetrag)tarifReferenz.gebuchteTarifeDesTeilnehmerRechnung[0];
                if (rb.Rechnung == false)
                    auszahlung = true;
            }

            bool firstPass = false;

            for (int i = 0; i < AnzahlZahlungen; i++)
            {

                tblCashTermine cashTermine = new tblCashTermine(session);
                cashTermine.AnzahlZahlungen = AnzahlZahlungen;
                cashTermine.zahlungsNummerTeilzahlung = i;
                cashTermine.CreatorCashTermin = login_helper.GetUser;

                cashTermine.Auszahlung = auszahlung;
                cashTermine.isProcessedCashTermine = false;
                cashTermine.GroupForSummaryInt = BookingMethods.MehrfachbuchungCashNummer;
                cashTermine.dateCreateCashTermine = DateTime.Now;

                // A single payment is due today. With several payments, row i of dtAusfuehrung
                // gives the date; an unreadable row ends the method and keeps the instalments
                // already saved.
                if (AnzahlZahlungen == 1)
                {
                    if (AnzahlZahlungen == 1)
                        cashTermine.Ausfuehrungstermin = DateTime.Today;
                    else
                        cashTermine.Ausfuehrungstermin = Convert.ToDateTime(dtAusfuehrung.Rows[i][0].ToString()).AddDays(-1 * PropertiesKO.BankeinzugEinmalzahlungTageImVorraus);
                }
                else
                {
                    try
                    {
                        cashTermine.Ausfuehrungstermin = Convert.ToDateTime(dtAusfuehrung.Rows[i][0].ToString());
                    }
                    catch 
                    {
                        return;
                    }
                }

                // firstPass is false only on the first run of the loop, so only that instalment
                // gets the base amount added.
                if (firstPass)
                    cashTermine.CashBetrag = (BookingMethods.EndBetragBrutto - BookingMethods.PreisSockelBetragBruttoNachAuswahl) / (Decimal)AnzahlZahlungen;
                else
                    cashTermine.CashBetrag = (BookingMethods.EndBetragBrutto - BookingMethods.PreisSockelBetragBruttoNachAuswahl) / (Decimal)AnzahlZahlungen + BookingMethods.PreisSockelBetragBruttoNachAuswahl;

                // The discount is split evenly from GesamtRabatt; the course overload splits
                // BookingMethods.Rabatt instead.
                cashTermine.Rabatt = BookingMethods.GesamtRabatt / (Decimal)AnzahlZahlungen;

                if (!BookingMethods.Bareinnahme)
                {

                    // Non-cash instalments take their bank data from the participant's first bank
                    // entry, so the participant needs at least one.
                    var myBank = tarifReferenz.RefToTeilnehmer.TeilnehmerBank[0];

                    cashTermine.Bank = myBank.Bank;
                    cashTermine.Blz = myBank.Blz;
                    cashTermine.Konto = myBank.Konto;
                    cashTermine.KontoInhaber = myBank.KontoInhaber;
                    cashTermine.IBANKunde = myBank.IBANCode;
                    cashTermine.BICKunde = myBank.BICCode;
                    cashTermine.Ort = myBank.Ort;

                    if (KursOrganizer.CProperties.Instance.SetzenDerKundennummer == KursOrganizer.CProperties.Kundennummersetzen.ZusatzfeldKunde)
                        cashTermine.Buchungsvermerk1 = "KDNR " + tarifReferenz.RefToTeilnehmer.ZusatzID;
                    else
                        cashTermine.Buchungsvermerk1 = "KDNR " + tarifReferenz.RefToTeilnehmer.TNID.ToString();

                    // The reference reads "BNr", the tariff ID and "(i/n)" with i counted from 0,
                    // so the first of three instalments shows "(0/3)".
                    cashTermine.Buchungsvermerk2 = "BNr " + tarifReferenz.AutoIDNMTeilnehmerTarife.ToString() + " (" + i.ToString() + "/" + AnzahlZahlungen.ToString() + ")";
                    cashTermine.Barzahlung = false;
                }
                else
                {
                    cashTermine.Barzahlung = true;

                    // In this overload every instalment is marked as paid in cash when
                    // BarGeldErhalten is set; the course overload marks only the first.
                    if (BookingMethods.BarGeldErhalten)
                    {
                        cashTermine.bezahltAm = DateTime.Now;
                        cashTermine.isProcessedCashTermine = true;
                        cashTermine.paymentManuallyDocumented = true;
                        cashTermine.processedSpecialESR = true;
                        cashTermine.ProcessIDCashTermine = "manuell - Kasse";
                    }
                    cashTermine.Buchungsvermerk1 = "Barzahlung";
                }


                cashTermine.OriginalNetto = BookingMethods.EndBetragNetto;
                cashTermine.ReferenzTeilnehmerTarif = tarifReferenz;
                if (cashTermine.Rabatt != 0)
                    cashTermine.RabattText = BookingMethods.addRabattText;

                cashTermine.AnzeigeString = txtPreisAnzeige;
                cashTermine.Mahnstufe = 0;
                cashTermine.Besteller = BookingMethods.BestellerID;

                cashTermine.RabattkartenSpeicher = getStringFromDataTable(BookingMethods.dtRabattkartenTabelle);
                cashTermine.RabattText = BookingMethods.addRabattText;
                cashTermine.SockelBetragNetto = KursOrganizer.classes.BruttoNetto.getCalculatedNettoValue(BookingMethods.PreisSockelBetragBruttoNachAuswahl, BookingMethods.UmsatzSteuerSatzSonderBeitrag,K3.classes.publicProperties.Instance().PropertiesClass);
                cashTermine.SockelBetragText = BookingMethods.PreisSockelBetragBeschreibung;
                cashTermine.UmsatzSteuerHauptbetrag = BookingMethods.UmsatzSteuerSatz;
                cashTermine.UmsatzSteuerSockelBetrag = BookingMethods.UmsatzSteuerSatzSonderBeitrag;
                cashTermine.UmsatzsteuerWertWaehrung = BookingMethods.EndBetragEnthalteneUST;

                // From here on, the remaining loop runs no longer add the base amount.
                firstPass = true;

                // An organizer address is stored only when several company accounts are allowed
                // and the tariff has one.
                if (PropertiesKO.BWLErlaubeMehrereFirmenKonten == KursOrganizer.CProperties.mehrereKonten.ja)
                {
                    if (main.VeranstalterAdresse != null)
                    {
                        var tempTeil = main.VeranstalterAdresse;
                        cashTermine.VeranstalterAdresse = tempTeil;
                    }
                    else
                    {
                        cashTermine.VeranstalterAdresse = null;
                    }
                }
                else
                {
                    cashTermine.VeranstalterAdresse = null;
                }

                // Saved before the ESR block so that the record exists, and saved again after each
                // ESR assignment.
                cashTermine.Save();

                // The ESR reference uses the organizer's first bank account only when several
                // accounts, per-client organizer addresses and the address-book account setting
                // are all on and the organizer has a bank entry. Every other case uses the
                // company's account number.
                if (PropertiesKO.nutzeESR)
                {
                    try
                    {
                        if (PropertiesKO.BWLErlaubeMehrereFirmenKonten == KursOrganizer.CProperties.mehrereKonten.ja)
                        {
                            if (PropertiesKO.BWLMandantenVeranstalterAdressen == KursOrganizer.CProperties.mehrerVeranstalterAdressen.ja)
                            {
                                if (PropertiesKO.BWLNutzeVeranstalterKontoAusAdressbuch == KursOrganizer.CProperties.nutzeVeranstalterKonto.ja)
                                {

                                    tblTeilnehmer veranstalter = dbLookUp.getTeilnehmerByID(main.VeranstalterAdresseID);
                                    if (veranstalter != null && veranstalter.TeilnehmerBank.Count > 0)
                                    {
                                        cashTermine.ESRKontoInformation = streamHelperESR.ESREigeneReferenznummer(veranstalter.TeilnehmerBank[0].Konto.ToString(), PropertiesKO.AbrechnungInWaehrung, true);
                                        cashTermine.Waehrung = ((int)PropertiesKO.AbrechnungInWaehrung).ToString();
                                        cashTermine.processedSpecialESR = false;
                                        cashTermine.Save();
                                    }
                                    else
                                    {
                                        cashTermine.ESRKontoInformation = streamHelperESR.ESREigeneReferenznummer(PropertiesKO.KontonummerDesUnternehmens.ToString(), PropertiesKO.AbrechnungInWaehrung, true);
                                        cashTermine.Waehrung = ((int)PropertiesKO.AbrechnungInWaehrung).ToString();
                                        cashTermine.processedSpecialESR = false;
                                        cashTermine.Save();
                                    }
                                }
                                else
                                {
                                    cashTermine.ESRKontoInformation = streamHelperESR.ESREigeneReferenznummer(PropertiesKO.KontonummerDesUnternehmens.ToString(), PropertiesKO.AbrechnungInWaehrung, true);
                                    cashTermine.Waehrung = ((int)PropertiesKO.AbrechnungInWaehrung).ToString();
                                    cashTermine.processedSpecialESR = false;
                                    cashTermine.Save();
                                }
                            }
                            else
                            {
                                cashTermine.ESRKontoInformation = streamHelperESR.ESREigeneReferenznummer(PropertiesKO.KontonummerDesUnternehmens.ToString(), PropertiesKO.AbrechnungInWaehrung, true);
                                cashTermine.Waehrung = ((int)PropertiesKO.AbrechnungInWaehrung).ToString();
                                cashTermine.processedSpecialESR = false;
                                cashTermine.Save();
                            }

                        }
                        else
                        {
                            cashTermine.ESRKontoInformation = streamHelperESR.ESREigeneReferenznummer(PropertiesKO.KontonummerDesUnternehmens.ToString(), PropertiesKO.AbrechnungInWaehrung, true);
                            cashTermine.Waehrung = ((int)PropertiesKO.AbrechnungInWaehrung).ToString();
                            cashTermine.processedSpecialESR = false;
                            cashTermine.Save();
                        }



                    }
                    catch
                    {
                        DevExpress.XtraEditors.XtraMessageBox.Show(TLS_Speichernhatnichtgeklappt);
                    }
                }

                // With replication on, the instalment gets a fresh repGuid and is saved again.
                if (globaleWerte.Instance().nutzeReplikation)
                {
                    cashTermine.repGuid = HelperClassStreamHelper.getGuid();
                    cashTermine.Save();
                }

                BookingMethods.setSEPADates(cashTermine);

                // A wrapper copy of each instalment is appended to the shared CashLoaders list
                // after the SEPA dates are set.
                K3Daten.Data.cashTermineWrapper wrapper = new K3Daten.Data.cashTermineWrapper();
                K3Daten.Data.CashLoaders.copyCashTerminToWrapper(wrapper, cashTermine);
                K3Daten.Data.CashLoaders.Instance().cashWrapperList.Add(wrapper);

            }
        }


        /// <summary>
        /// Writes the instalments for a course booking. Each one follows the base-amount rule of
        /// the tariff overload, but also deducts its share of the extra costs and is floored at 0.
        /// The extra-cost and discount-card tables are split per instalment as the settings say.
        /// </summary>
        private void ZahlungsstromBuchen(tblTarifeTeilnehmer tarifReferenz, DataTable ausfuehrungsSheet, tblKursTimelineMainEntry main, KursOrganizer.paymentItem selectedZahlart, Session session)
        {

            // Nothing is written when a running tariff already covers the booking or when
            // invoicing is deferred to later.
            if (BookingMethods.BereitsAbgerechnet)
                return;
            if (BookingMethods.BuchungMitSpätererRechnungslegung)
                return;
            // When no contract was created, the tariff handed over by the booking form is used as
            // the reference.
            if (BookingMethods.keineVertragsverwaltungErstellen && tarifReferenz == null)
                tarifReferenz = BookingMethods.tarifToSetFromBookingFormForAvoidCreatingContract;

            int AnzahlZahlungen;

            if (selectedZahlart == null)
            {
                AnzahlZahlungen = 1;
            }
            else
            {
                try
                {
                    AnzahlZahlungen = selectedZahlart.anzahlZahlungen;

                }
                catch
                {
                    AnzahlZahlungen = 1;
                }
            }

            // Reset for every run, so the first cash instalment of this run can be marked as paid.
            barGeldAbgewickelt = false;


            bool auszahlung = false;

            if (tarifReferenz.gebuchteTarifeDesTeilnehmerRechnung.Count > 0)
            {
                tblRechnungsbetrag rb = (tblRechnungsbetrag)tarifReferenz.gebuchteTarifeDesTeilnehmerRechnung[0];
                if (rb.Rechnung == false)
                    auszahlung = true;
            }

            // Copies are taken before the splitting below changes the shared tables. The
            // SingleBuchung paths and single payments store these unsplit copies.
            var sheetExtraKosten = BookingMethods.dtExtraKosten.Copy();
            var sheetRabatte = BookingMethods.dtRabattkartenTabelle.Copy();
            List<DataTable> extraCashTerminExtrakostenTabelle = new List<DataTable>();
            decimal cashTerminExtrakostenbetrag = 0;

            List<DataTable> extraCashTerminZahlungsverteilung = new List<DataTable>();

            // Splitting applies only to several payments with any extra-cost or discount-card
            // rows. Each card amount is divided in place, for example 30 over 3 payments becomes
            // 10, and every instalment gets its own copy of the divided table.
            if (AnzahlZahlungen > 1 && (BookingMethods.dtExtraKosten.Rows.Count > 0 | BookingMethods.dtRabattkartenTabelle.Rows.Count > 0))
            {
                foreach (DataRow row in BookingMethods.dtRabattkartenTabelle.Rows)
                {
                    string str = row["RabattBetrag"].ToString();
                    decimal RabattBetrag = Convert.ToDecimal(str, CultureInfo.CurrentCulture);
                    row["RabattBetrag"] = RabattBetrag / AnzahlZahlungen;
                }


                for (int j = 0; j < AnzahlZahlungen; j++)
                {
                    extraCashTerminZahlungsverteilung.Add(BookingMethods.dtRabattkartenTabelle.Copy());
                }


                // Gesamtbetrag: the whole extra-cost total is spread evenly as
                // cashTerminExtrakostenbetrag, while the stored tables list all rows on the first
                // instalment only. Example: extras of 60 over 3 payments deduct 20 from each
                // instalment. The loop sets the units of the shared BookingMethods.dtExtraKosten
                // to 0, so it afterwards holds zero units.
                if (PropertiesKO.RegelZurVerteilungDerExtrakostenBeiTeilzahlung == KursOrganizer.CProperties.teilZahlungsRegelExtrakosten.Gesamtbetrag)
                {
                    cashTerminExtrakostenbetrag = HelperClassStreamHelper.getExtraKostenBruttoSumme(BookingMethods.dtExtraKosten) / AnzahlZahlungen;

                    for (int i = 0; i < AnzahlZahlungen; i++)
                    {
                        if (i == 0)
                            extraCashTerminExtrakostenTabelle.Add(BookingMethods.dtExtraKosten.Copy());
                        else
                        {
                            foreach (DataRow r in BookingMethods.dtExtraKosten.Rows)
                            {
                                r["AnzahlEinheiten"] = 0;
                                HelperClassStreamHelper.getCalculatedDataRowExtrakosten(r);
                            }


                            extraCashTerminExtrakostenTabelle.Add(BookingMethods.dtExtraKosten.Copy());

                        }

                    }
                }
                else
                if (PropertiesKO.RegelZurVerteilungDerExtrakostenBeiTeilzahlung == KursOrganizer.CProperties.teilZahlungsRegelExtrakosten.Einzelposition)
                {
                    // Einzelposition rule: every row gets its own unit count divided by the
                    // number of payments. Example: 6 units over 3 payments gives 2 units.
                    cashTerminExtrakostenbetrag = HelperClassStreamHelper.getExtraKostenBruttoSumme(BookingMethods.dtExtraKosten) / AnzahlZahlungen;

                    // Units are parsed with the current culture. The division changes the shared
                    // BookingMethods.dtExtraKosten, and every instalment then references that same
                    // table object instead of a copy.
                    foreach (DataRow r in BookingMethods.dtExtraKosten.Rows)
                    {
                        string str = r["AnzahlEinheiten"].ToString();
                        decimal cashteminsPreisVoll = Convert.ToDecimal(str, CultureInfo.CurrentCulture);

                        r["AnzahlEinheiten"] = cashteminsPreisVoll / AnzahlZahlungen;
                        HelperClassStreamHelper.getCalculatedDataRowExtrakosten(r);

                    }


                    for (int i = 0; i < AnzahlZahlungen; i++)
                    {
                        extraCashTerminExtrakostenTabelle.Add(BookingMethods.dtExtraKosten);
                    }



                }






            }
            else
            {
                // With a single payment or nothing to split, the shared extra-cost table itself
                // and one copy of the discount-card table are used.
                extraCashTerminExtrakostenTabelle.Add(BookingMethods.dtExtraKosten);
                extraCashTerminZahlungsverteilung.Add(BookingMethods.dtRabattkartenTabelle.Copy());
            }



            bool firstPass = false;
            for (int i = 0; i < AnzahlZahlungen; i++)
            {

                tblCashTermine cashTermine = new tblCashTermine(session);
                cashTermine.AnzahlZahlungen = AnzahlZahlungen;
                cashTermine.zahlungsNummerTeilzahlung = i;
                // The creator is the participant's UserName; the tariff overload uses the
                // logged-in user instead.
                cashTermine.CreatorCashTermin = BookingMethods.teil.UserName;
                cashTermine.Auszahlung = auszahlung;
                cashTermine.isProcessedCashTermine = false;

                // Under VerteilungNachZahlungseingang each instalment gets its own group number,
                // counting up from MehrfachbuchungCashNummer (500, 501, 502); otherwise all
                // instalments share one.
                if (PropertiesKO.RegelZurTeilzahlungsErzeugung == CProperties.teilzahlungsRegelRechnungsnummerErzeugung.VerteilungNachZahlungseingang)
                    cashTermine.GroupForSummaryInt = BookingMethods.MehrfachbuchungCashNummer + i;
                else
                    cashTermine.GroupForSummaryInt = BookingMethods.MehrfachbuchungCashNummer;


                cashTermine.dateCreateCashTermine = DateTime.Now;
                // Starts out as the course GUID; with replication on it is later replaced by a
                // fresh GUID.
                cashTermine.repGuid = main.GuidKursID.ToString();



                // A single payment is due today, unless FaelligkeitSofort is off and a lead time
                // is set. Then it is due the tariff's FromDate minus that many days, but not
                // before today. Example: FromDate on the 20th with 5 days lead gives the 15th, or
                // today if the 15th has passed.
                if (AnzahlZahlungen == 1)
                {

                    int extraTageImVoraus = 0;

                    if (!PropertiesKO.FaelligkeitSofort && PropertiesKO.BankeinzugEinmalzahlungTageImVorraus != 0)
                        extraTageImVoraus = Convert.ToInt32(PropertiesKO.BankeinzugEinmalzahlungTageImVorraus);

                    if (extraTageImVoraus != 0)
                        cashTermine.Ausfuehrungstermin = validateAusfuehrungstermin(tarifReferenz.FromDate.AddDays(-1 * extraTageImVoraus));
                    else
                        cashTermine.Ausfuehrungstermin = DateTime.Today;


                }
                else
                {
                    try
                    {

                        DateTime tempAusfuehrungstermin = DateTime.MinValue;

                        int extraTageImVoraus = 0;

                        if (!PropertiesKO.FaelligkeitSofort && PropertiesKO.BankeinzugEinmalzahlungTageImVorraus != 0)
                            extraTageImVoraus = Convert.ToInt32(PropertiesKO.BankeinzugEinmalzahlungTageImVorraus);

                        // With a lead time, instalment i is due at FromDate minus the lead plus
                        // 30·i days, never before today. Example: a lead of 5 gives FromDate −5,
                        // +25 and +55 days.
                        if (extraTageImVoraus != 0)
                        {
                            if (i == 0)
                                tempAusfuehrungstermin = validateAusfuehrungstermin(tarifReferenz.FromDate.AddDays(-1 * extraTageImVoraus));
                            else
                                tempAusfuehrungstermin = validateAusfuehrungstermin(tarifReferenz.FromDate.AddDays(-1 * extraTageImVoraus + i * 30));

                            cashTermine.Ausfuehrungstermin = tempAusfuehrungstermin;
                        }
                        else
                        {
                            // Without a lead time, row i of the schedule gives the date. A date in
                            // an earlier year than today has that year's text replaced by the
                            // current year and is parsed again. Any failure, such as a missing
                            // row, ends the method and keeps the instalments saved so far.
                            tempAusfuehrungstermin = DateTime.Today;
                            cashTermine.Ausfuehrungstermin = Convert.ToDateTime(ausfuehrungsSheet.Rows[i][0].ToString());

                            if (cashTermine.Ausfuehrungstermin.Year < tempAusfuehrungstermin.Year)
                            {
                                ausfuehrungsSheet.Rows[i][0] = ausfuehrungsSheet.Rows[i][0].ToString().Replace(cashTermine.Ausfuehrungstermin.Year.ToString(), tempAusfuehrungstermin.Year.ToString());
                                cashTermine.Ausfuehrungstermin = Convert.ToDateTime(ausfuehrungsSheet.Rows[i][0].ToString());
                            }
                        }

                    }
                    catch 
                    {
                        return;
                    }
                }

                // The amount is (gross − base) / n, plus the base on the first instalment, minus
                // the extra-cost share, and it never goes below 0. Example: gross 130, base 10,
                // extras 60 over 3 payments gives 40 + 10 − 20 = 30, then 20 and 20.
                if (firstPass)
                    cashTermine.CashBetrag = (BookingMethods.EndBetragBrutto - BookingMethods.PreisSockelBetragBruttoNachAuswahl) / (Decimal)AnzahlZahlungen - cashTerminExtrakostenbetrag;
                else
                    cashTermine.CashBetrag = (BookingMethods.EndBetragBrutto - BookingMethods.PreisSockelBetragBruttoNachAuswahl) / (Decimal)AnzahlZahlungen + BookingMethods.PreisSockelBetragBruttoNachAuswahl - cashTerminExtrakostenbetrag;

                if (cashTermine.CashBetrag <= 0)
                    cashTermine.CashBetrag = 0;


                cashTermine.Rabatt = BookingMethods.Rabatt / (Decimal)AnzahlZahlungen;

                if (!BookingMethods.Bareinnahme)
                {
                    // When a different person orders, that person's first bank entry and customer
                    // number are used; if the bank entry cannot be read, only a message appears.
                    if (BookingMethods.BestellerID != null && BookingMethods.BestellerID != BookingMethods.teil)
                    {

                        try
                        {
                            BookingMethods.BestellerID.TeilnehmerBank.Load();
                            var myBank = BookingMethods.BestellerID.TeilnehmerBank[0];
                            cashTermine.Bank = myBank.Bank;
                            cashTermine.Blz = myBank.Blz;
                            cashTermine.Konto = myBank.Konto;
                            cashTermine.KontoInhaber = myBank.KontoInhaber;
                            cashTermine.Ort = myBank.Ort;
                            cashTermine.IBANKunde = myBank.IBANCode;
                            cashTermine.BICKunde = myBank.BICCode;
                        }
                        catch
                        {
                            XtraMessageBox.Show(TLS_Kontodatenpruefen);
                        }

                        

                        if (KursOrganizer.CProperties.Instance.SetzenDerKundennummer == KursOrganizer.CProperties.Kundennummersetzen.ZusatzfeldKunde)
                            cashTermine.Buchungsvermerk1 = "KDNR " + BookingMethods.BestellerID.ZusatzID;
                        else
                            cashTermine.Buchungsvermerk1 = "KDNR " + BookingMethods.BestellerID.TNID.ToString();

                        cashTermine.Buchungsvermerk2 = "BNr " + tarifReferenz.AutoIDNMTeilnehmerTarife.ToString() + " (" + i.ToString() + "/" + AnzahlZahlungen.ToString() + ")";
                        cashTermine.Barzahlung = false;
                    }
                    else
                    {
                        // With an external account, the bank data come from that account, while
                        // the customer number still comes from BestellerID.
                        if (BookingMethods.boolNutzeExternesKonto)
                        {


                            var myBank = BookingMethods.externesKonto;
                            cashTermine.Bank = myBank.Bank;
                            cashTermine.Blz = myBank.Blz;
                            cashTermine.Konto = myBank.Konto;
                            cashTermine.KontoInhaber = myBank.KontoInhaber;
                            cashTermine.Ort = myBank.Ort;
                            cashTermine.BICKunde = myBank.BICCode;
                            cashTermine.IBANKunde = myBank.IBANCode;




                            if (KursOrganizer.CProperties.Instance.SetzenDerKundennummer == KursOrganizer.CProperties.Kundennummersetzen.ZusatzfeldKunde)
                                cashTermine.Buchungsvermerk1 = "KDNR " + BookingMethods.BestellerID.ZusatzID;
                            else
                                cashTermine.Buchungsvermerk1 = "KDNR " + BookingMethods.BestellerID.TNID.ToString();

                            cashTermine.Buchungsvermerk2 = "BNr " + tarifReferenz.AutoIDNMTeilnehmerTarife.ToString() + " (" + i.ToString() + "/" + AnzahlZahlungen.ToString() + ")";
                            cashTermine.Barzahlung = false;
                        }
                        else
                        {
                            // Otherwise the participant's first bank entry is used, so the
                            // participant needs at least one.
                            var myBank = tarifReferenz.RefToTeilnehmer.TeilnehmerBank[0];

                            cashTermine.Bank = myBank.Bank;
                            cashTermine.Blz = myBank.Blz;
                            cashTermine.Konto = myBank.Konto;
                            cashTermine.KontoInhaber = myBank.KontoInhaber;
                            cashTermine.Ort = myBank.Ort;
                            cashTermine.IBANKunde = myBank.IBANCode;
                            cashTermine.BICKunde = myBank.BICCode;

                            if (KursOrganizer.CProperties.Instance.SetzenDerKundennummer == KursOrganizer.CProperties.Kundennummersetzen.ZusatzfeldKunde)
                                cashTermine.Buchungsvermerk1 = "KDNR " + tarifReferenz.RefToTeilnehmer.ZusatzID;
                            else
                                cashTermine.Buchungsvermerk1 = "KDNR " + tarifReferenz.RefToTeilnehmer.TNID.ToString();
                            cashTermine.Buchungsvermerk2 = "BNr " + tarifReferenz.AutoIDNMTeilnehmerTarife.ToString() + " (" + i.ToString() + "/" + AnzahlZahlungen.ToString() + ")";
                            cashTermine.Barzahlung = false;
                        }
                    }

                }
                else
                {
                    cashTermine.Barzahlung = true;

                    // Only the first cash instalment of this run is marked as paid;
                    // barGeldAbgewickelt blocks the later ones.
                    if (BookingMethods.BarGeldErhalten & !barGeldAbgewickelt)
                    {
                        barGeldAbgewickelt = true;
                        cashTermine.bezahltAm = DateTime.Now;
                        cashTermine.paymentManuallyDocumented = true;
                        cashTermine.isProcessedCashTermine = true;
                        cashTermine.processedSpecialESR = true;
                        cashTermine.ProcessIDCashTermine = "manuell - Kasse";
                    }
                    cashTermine.Buchungsvermerk1 = "Barzahlung";
                }

                // For an online payment, every instalment is stamped as paid now, and the payment
                // kind comes from the registration record found by BookingID.
                if (OnlinePaymentReceived)
                {
                    var item = dbLookUp.getAnmeldeformularByAutoid(BookingID,session);
                    var now = DateTime.Now;
                    cashTermine.BuchungsvermerkLong = " Online Payed with " + item.Zahlart  + " on"  + now.ToString();
                    cashTermine.bezahltAm = now;
                    cashTermine.KontonummerBankabgleich = item.Zahlart;
                    cashTermine.isProcessedCashTermine = true;
                    cashTermine.ProcessIDCashTermine = "Online payment with" + item.Zahlart;
                }


                cashTermine.OriginalNetto = BookingMethods.EndBetragNetto;
                cashTermine.ReferenzTeilnehmerTarif = tarifReferenz;
                if (cashTermine.Rabatt != 0)
                    cashTermine.RabattText = BookingMethods.addRabattText;

                cashTermine.AnzeigeString = HelperClassStreamHelper.txtPreisAnzeige;
                cashTermine.Mahnstufe = 0;
                
                cashTermine.RabattText = BookingMethods.addRabattText;


                // Only the first instalment records the base amount, net of its special tax rate,
                // together with its description.
                if (i == 0)
                {
                    cashTermine.SockelBetragNetto = KursOrganizer.classes.BruttoNetto.getCalculatedNettoValue(BookingMethods.PreisSockelBetragBruttoNachAuswahl, BookingMethods.UmsatzSteuerSatzSonderBeitrag,K3.classes.publicProperties.Instance().PropertiesClass);
                    cashTermine.SockelBetragText = BookingMethods.PreisSockelBetragBeschreibung;
                }



                cashTermine.UmsatzSteuerHauptbetrag = BookingMethods.UmsatzSteuerSatz;
                cashTermine.UmsatzSteuerSockelBetrag = BookingMethods.UmsatzSteuerSatzSonderBeitrag;
                cashTermine.UmsatzsteuerWertWaehrung = BookingMethods.EndBetragEnthalteneUST;

                // In both SingleBuchung cases, and for a single payment under
                // VerteilungNachZahlungseingang, the unsplit snapshots are stored. Only several
                // payments under VerteilungNachZahlungseingang store per-instalment tables,
                // falling back to the first table when fewer tables than instalments exist, as
                // happens when nothing was split.
                if ((AnzahlZahlungen == 1) & (PropertiesKO.RegelZurTeilzahlungsErzeugung == CProperties.teilzahlungsRegelRechnungsnummerErzeugung.SingleBuchung))
                {
                    cashTermine.ExtraKostenTabelle = HelperClassStreamHelper.getStringFromTabelle(sheetExtraKosten);
                    cashTermine.RabattkartenSpeicher = HelperClassStreamHelper.getStringFromTabelle(sheetRabatte);

                }
                else
                    if ((AnzahlZahlungen > 1) & (PropertiesKO.RegelZurTeilzahlungsErzeugung == CProperties.teilzahlungsRegelRechnungsnummerErzeugung.SingleBuchung))
                {
                    cashTermine.ExtraKostenTabelle = HelperClassStreamHelper.getStringFromTabelle(sheetExtraKosten);
                    cashTermine.RabattkartenSpeicher = HelperClassStreamHelper.getStringFromTabelle(sheetRabatte);

                }
                else
                    if ((AnzahlZahlungen == 1) & (PropertiesKO.RegelZurTeilzahlungsErzeugung == CProperties.teilzahlungsRegelRechnungsnummerErzeugung.VerteilungNachZahlungseingang))
                {
                    cashTermine.ExtraKostenTabelle = HelperClassStreamHelper.getStringFromTabelle(sheetExtraKosten);
                    cashTermine.RabattkartenSpeicher = HelperClassStreamHelper.getStringFromTabelle(sheetRabatte);

                }
                else
                    if ((AnzahlZahlungen > 1) & (PropertiesKO.RegelZurTeilzahlungsErzeugung == CProperties.teilzahlungsRegelRechnungsnummerErzeugung.VerteilungNachZahlungseingang))
                {
                    if (i >= extraCashTerminExtrakostenTabelle.Count)
                    {
                        cashTermine.ExtraKostenTabelle = HelperClassStreamHelper.getStringFromTabelle(extraCashTerminExtrakostenTabelle[0]);
                        cashTermine.RabattkartenSpeicher = HelperClassStreamHelper.getStringFromTabelle(extraCashTerminZahlungsverteilung[0]); 
                    }else
                    {
                    cashTermine.ExtraKostenTabelle = HelperClassStreamHelper.getStringFromTabelle(extraCashTerminExtrakostenTabelle[i]);
                    cashTermine.RabattkartenSpeicher = HelperClassStreamHelper.getStringFromTabelle(extraCashTerminZahlungsverteilung[i]);
                    }
                }



                // The replacement covers the whole serialized text, so every dot in it becomes a
                // comma, not only decimal points.
                if (cashTermine.ExtraKostenTabelle != null)
                    cashTermine.ExtraKostenTabelle = cashTermine.ExtraKostenTabelle.Replace(".", ",");



                firstPass = true;

                // In effect the organizer address is stored whenever the course has one; the
                // several-accounts setting alone adds none.
                if (PropertiesKO.BWLErlaubeMehrereFirmenKonten == KursOrganizer.CProperties.mehrereKonten.ja | (main.VeranstalterAdresse != null))
                {
                    if (main.VeranstalterAdresse != null)
                    {
                        var tempTeil = main.VeranstalterAdresse;
                        cashTermine.VeranstalterAdresse = tempTeil;
                    }
                    else
                    {
                        cashTermine.VeranstalterAdresse = null;
                    }
                }
                else
                {
                    cashTermine.VeranstalterAdresse = null;
                }

                cashTermine.UmsatzsteuerDetailBetraege = HelperClassStreamHelper.getStringFromTabelle(BookingMethods.dtUmsatzsteuer);
                cashTermine.IsGutschrift = false;
                cashTermine.inBuchhaltungUebertragen = false;
                cashTermine.entwertet = false;
                cashTermine.forDeletion = false;
                cashTermine.Besteller = BookingMethods.BestellerID;

                // Without a payment method, the instalment's Zahlart is "Bar".
                if (selectedZahlart != null)
                    cashTermine.Zahlart = selectedZahlart.NameDesZahlverfahrens;
                else
                    cashTermine.Zahlart = "Bar";

                cashTermine.Save();

                // With flat-rate taxation, the saved instalment is recalculated, as a partial
                // booking for two or more payments, and then saved again.
                if (PropertiesKO.NutzePauschaleVersteuerungsberechnung == KursOrganizer.CProperties.pauschalVersteuerung.ja)
                {
                    if (AnzahlZahlungen >= 2)
                        streamHelperCalculations.calculatePreis(cashTermine, streamHelperCalculations.teilbuchungsoption.TeilbuchungNormal, AnzahlZahlungen);
                    else
                        streamHelperCalculations.calculatePreis(cashTermine, streamHelperCalculations.teilbuchungsoption.keineTeilbuchung, 1);
                    
                    cashTermine.Save();

                }

                // Chooses the account for the ESR reference by the same rules as the tariff
                // overload; any exception only shows a message.
                if (PropertiesKO.nutzeESR)
                {
                    try
                    {
                        if (PropertiesKO.BWLErlaubeMehrereFirmenKonten == KursOrganizer.CProperties.mehrereKonten.ja)
                        {
                            if (PropertiesKO.BWLMandantenVeranstalterAdressen == KursOrganizer.CProperties.mehrerVeranstalterAdressen.ja)
                            {
                                // Die Abrechnung wird über das Konto des Veranstalters durchgeführt.
                                if (PropertiesKO.BWLNutzeVeranstalterKontoAusAdressbuch == KursOrganizer.CProperties.nutzeVeranstalterKonto.ja)
                                {
                                    tblTeilnehmer veranstalter = dbLookUp.getTeilnehmerByID(main.VeranstalterAdresseID);
                                    if (veranstalter != null && veranstalter.TeilnehmerBank.Count > 0)
                                    {
                                        cashTermine.ESRKontoInformation = streamHelperESR.ESREigeneReferenznummer(veranstalter.TeilnehmerBank[0].Konto.ToString(), PropertiesKO.AbrechnungInWaehrung, true);
                                        cashTermine.Waehrung = ((int)PropertiesKO.AbrechnungInWaehrung).ToString();
                                        cashTermine.processedSpecialESR = false;
                                        cashTermine.Save();
                                    }
                                    else
                                    {
                                        cashTermine.ESRKontoInformation = streamHelperESR.ESREigeneReferenznummer(PropertiesKO.KontonummerDesUnternehmens.ToString(), PropertiesKO.AbrechnungInWaehrung, true);
                                        cashTermine.Waehrung = ((int)PropertiesKO.AbrechnungInWaehrung).ToString();
                                        cashTermine.processedSpecialESR = false;
                                        cashTermine.Save();
                                    }

                                }
                                else
                                {
                                    cashTermine.ESRKontoInformation = streamHelperESR.ESREigeneReferenznummer(PropertiesKO.KontonummerDesUnternehmens.ToString(), PropertiesKO.AbrechnungInWaehrung, true);
                                    cashTermine.Waehrung = ((int)PropertiesKO.AbrechnungInWaehrung).ToString();
                                    cashTermine.processedSpecialESR = false;
                                    cashTermine.Save();
                                }
                            }
                            else
                            {
                                cashTermine.ESRKontoInformation = streamHelperESR.ESREigeneReferenznummer(PropertiesKO.KontonummerDesUnternehmens.ToString(), PropertiesKO.AbrechnungInWaehrung, true);
                                cashTermine.Waehrung = ((int)PropertiesKO.AbrechnungInWaehrung).ToString();
                                cashTermine.processedSpecialESR = false;
                                cashTermine.Save();
                            }
                        }
                        else
                        {
                            cashTermine.ESRKontoInformation = streamHelperESR.ESREigeneReferenznummer(PropertiesKO.KontonummerDesUnternehmens.ToString(), PropertiesKO.AbrechnungInWaehrung, true);
                            cashTermine.Waehrung = ((int)PropertiesKO.AbrechnungInWaehrung).ToString();
                            cashTermine.processedSpecialESR = false;
                            cashTermine.Save();
                        }
                    }
                    catch
                    {
                        DevExpress.XtraEditors.XtraMessageBox.Show(TLS_Speichernhatnichtgeklappt);
                    }
                }


                // With replication on, a fresh repGuid is drawn and recorded as created before the
                // instalment is saved again.
                if (globaleWerte.Instance().nutzeReplikation)
                {
                    cashTermine.repGuid = HelperClassStreamHelper.getGuid();
                    HelperClassStreamHelper.setReplikationsEintraege(replikationsStatus.propClass.tblCashTermine, replikationsStatus.repStatus.created, cashTermine.repGuid);
                    cashTermine.Save();
                }

                BookingMethods.setSEPADates(cashTermine);


            }

        }




        /// <summary>
        /// Creates one invoice record for a tariff booking from the final amounts in
        /// BookingMethods. Several fields are assigned more than once, and the later assignment
        /// wins: NettoBetrag ends up as EndBetragNetto and RabattBetrag as the net value of
        /// GesamtRabatt.
        /// </summary>
        private void rechnungsDetailsErstellen(tblTarifeTeilnehmer tarifReferenz, tblMitgliedschaft mit, Session session)
        {
            tblRechnungsbetrag rechnungsbetrag = new tblRechnungsbetrag(session);


            rechnungsbetrag.Einheiten = 1;
            rechnungsbetrag.NettoBetrag = BookingMethods.PreisNetto;
            rechnungsbetrag.Einheiten = 1;
            rechnungsbetrag.NettoBetrag = BookingMethods.PreisNetto;
            rechnungsbetrag.Processed = false;

            rechnungsbetrag.Rabatt = BookingMethods.Rabatt;
            rechnungsbetrag.RabattBetrag = BookingMethods.RabattFix;
            rechnungsbetrag.Rechnung = true;
            rechnungsbetrag.ReferenzTeilnehmerTarif = tarifReferenz;
            rechnungsbetrag.Steuer = BookingMethods.UmsatzSteuerSatz;
            // The booking text holds the course name and the tariff period.
            rechnungsbetrag.Buchungstextbasal = buchungstext(tarifReferenz);


            rechnungsbetrag.Abrechnungstag = DateTime.Today;
            rechnungsbetrag.Bareinnahme = BookingMethods.Bareinnahme;
            rechnungsbetrag.CreatorRE = login_helper.GetUser;
            rechnungsbetrag.dateCreateRE = DateTime.Today;
            rechnungsbetrag.Zahlungsart = BookingMethods.Zahlungsmethode;

            // The course GUID is recorded only when the tariff came from a course.
            if (tarifReferenz.GuidIDFromCourse != null)
            {
                if (tarifReferenz.GuidIDFromCourse.ToString().Length > 0)
                    rechnungsbetrag.GuidDesKurses = tarifReferenz.GuidIDFromCourse.GuidKursID.ToString();
            }

            int renummer = RENummernCheck(session);

            

            // Without invoicing (Keine_Rechnung) the record is processed at once, and its
            // ProcessID is the group number, with the configured prefix when enabled: prefix "RE-"
            // and group 812 give "RE-812".
            if (PropertiesKO.Rechnungsmodus == KursOrganizer.CProperties.Rechnungsstellungsmodus.Keine_Rechnung)
            {
                rechnungsbetrag.Processed = true;
                if (PropertiesKO.TextVorRechnungsnummer == CProperties.RechnungsnummerPlusText.ja)
                    rechnungsbetrag.ProcessID = PropertiesKO.DerTextVorRechnungsnummer + BookingMethods.MehrfachbuchungRechungsGruppenNummer.ToString();
                else
                    rechnungsbetrag.ProcessID = BookingMethods.MehrfachbuchungRechungsGruppenNummer.ToString();
            }

            // The invoice number is the shared multi-booking group number, the same one the
            // contract's GroupIndex and the instalments use.
            rechnungsbetrag.FortlaufendeRENumb = BookingMethods.MehrfachbuchungRechungsGruppenNummer;

            rechnungsbetrag.UmsatzSteuerHauptbetrag = BookingMethods.UmsatzSteuerSatz;
            rechnungsbetrag.UmsatzSteuerSockelBetrag = BookingMethods.UmsatzSteuerSatzSonderBeitrag;
            rechnungsbetrag.UmsatzsteuerWertWaehrung = BookingMethods.EndBetragEnthalteneUST;

            rechnungsbetrag.SockelBetragText = BookingMethods.PreisSockelBetragBeschreibung;
            rechnungsbetrag.SockelBetragNetto = BookingMethods.PreisSockelBetrag;
            rechnungsbetrag.Steuer = BookingMethods.UmsatzSteuerSatz;


            // The discount is stored net, computed from the gross GesamtRabatt at the main tax
            // rate.
            rechnungsbetrag.RabattBetrag = KursOrganizer.classes.BruttoNetto.getCalculatedNettoValue(BookingMethods.GesamtRabatt, BookingMethods.UmsatzSteuerSatz, K3.classes.publicProperties.Instance().PropertiesClass);
            rechnungsbetrag.NettoBetrag = BookingMethods.EndBetragNetto;
            rechnungsbetrag.RabattkartenSpeicher = getStringFromDataTable(BookingMethods.dtRabattkartenTabelle);
            rechnungsbetrag.AnzeigeString = "";

            rechnungsbetrag.Besteller = BookingMethods.BestellerID;


            if (globaleWerte.Instance().nutzeReplikation)
            {
                rechnungsbetrag.repGuid = HelperClassStreamHelper.getGuid();
            }

            

            rechnungsbetrag.Save();
        }

        /// <summary>
        /// Both ends of the tariff period are written in the current culture's short date format.
        /// </summary>
        private string buchungstext(tblTarifeTeilnehmer tarifReferenz)
        {

            string buchungstext = String.Format("Kursname: {0} - Zeitraum: {1} - {2}",
                BookingMethods.main.Kursname, tarifReferenz.FromDate.ToShortDateString(), tarifReferenz.ToDate.ToShortDateString());
            return buchungstext;
        }

        /// <summary>
        /// Draws a number from HelperClassStreamHelper.CashNummernCheck, with both extra arguments
        /// set to 0.
        /// </summary>
        private int RENummernCheck(Session session)
        {
            return HelperClassStreamHelper.CashNummernCheck(session, 0, 0);
        }

        private int CashNummernCheck(Session session)
        {
            return HelperClassStreamHelper.CashNummernCheck(session, 0, 0);
        }

        /// <summary>
        /// Commits the booking prepared by loadForm. It settles the payment method, decides whether
        /// a running tariff already covers the course, draws group numbers, creates the contract,
        /// then the instalments or a stored-value card, and last the invoice. With no tariff
        /// selected (IDMitgliedschaft 0) it only sets formclose and returns.
        /// </summary>
        public void simpleButton1_Click(Session session)
        {
            bool confirmationNeededForKontoBuchung = false;

            formclose = true;

            if (BookingMethods.IDMitgliedschaft == 0)
            {
                return;
            }


            // Reloads the course pool's payment methods; the loop only writes their names to the
            // console.
            pList = BookingMethods.main.KursIDReftblKursPool.getPaymentMethods(BookingMethods.main.KursIDReftblKursPool.paymentMethods);
            foreach (var item in pList.ClientConfiguration)
                Console.WriteLine(item.NameDesZahlverfahrens);

            tblMitgliedschaft moap = dbLookUp.getMitgliedschaftByID(BookingMethods.IDMitgliedschaft,session);

            // For a web booking, the method equal to the web booking's item is taken. Otherwise a
            // method is picked only when it was set from outside, by matching names with
            // Zahlungsmethode. In any other case selectedZahlart keeps what fillZahlart chose.
            foreach (var item in pList.ClientConfiguration)
            {

                if (globaleWerte.Instance().setPaymentStatusFromWebBooking)
                {
                    if (globaleWerte.Instance().paymentItemFromWebBooking == item)
                    {
                        BookingMethods.selectedZahlart = item;

                        // A method with a non-empty TerminGroup and several payments gets a
                        // schedule and sets MultipleBuchungen.
                        if (item.TerminGroup.ToString() != "" & item.anzahlZahlungen > 1)
                        {
                            createZahlungstermine();
                            BookingMethods.MultipleBuchungen = true;
                        }
                        else
                        {
                            BookingMethods.MultipleBuchungen = false;
                        }

                        if (item.KontoRequired)
                            confirmationNeededForKontoBuchung = true;
                    }             

                }

                else
                {
                    if (!BookingMethods.boolZahlungsmethodeExternDefiniert)
                    { }
                    else
                    {

                        if (BookingMethods.Zahlungsmethode == item.NameDesZahlverfahrens)
                        {
                            BookingMethods.selectedZahlart = item;

                            if (item.TerminGroup.ToString() != "" & item.anzahlZahlungen > 1)
                            {
                                createZahlungstermine();
                                BookingMethods.MultipleBuchungen = true;
                            }
                            else
                            {
                                BookingMethods.MultipleBuchungen = false;
                            }

                            if (item.KontoRequired)
                                confirmationNeededForKontoBuchung = true;
                        }
                    }
                }

            }

            // A method needing a bank account makes the booking non-cash, otherwise it counts as
            // cash. zahlungsstromBuchen becomes true on both paths, and cash is never pre-marked
            // as received here.
            if (confirmationNeededForKontoBuchung)
            {
                BookingMethods.zahlungsstromBuchen = true;
                BookingMethods.Bareinnahme = false;
            }
            else
            {
                BookingMethods.Bareinnahme = true;
                BookingMethods.zahlungsstromBuchen = true;
            }

            BookingMethods.BarGeldErhalten = false;

            // If a running tariff for the chosen membership exists, the booking counts as already
            // paid unless that membership is AsDefinedByCourse. That running tariff becomes
            // VerrechnungsID unless the form already chose one. The loop reads every
            // tblMitgliedschaft and compares IDs as text.
            if (BookingMethods.dictLaufendeTarife.ContainsKey(BookingMethods.IDMitgliedschaft.ToString()))
            {
                BookingMethods.BereitsAbgerechnet = true;

                var tarif = new XPQuery<tblMitgliedschaft>(session);

                var query = from c1 in tarif select c1;

                foreach (tblMitgliedschaft mitgliedschaft in query)
                {
                    if (mitgliedschaft.AutoIDMitgliedschaft.ToString() == BookingMethods.IDMitgliedschaft.ToString())
                    {
                        var isDefinedByCourse = mitgliedschaft.AsDefinedByCourse;

                        if (!isDefinedByCourse)
                        {

                            BookingMethods.BereitsAbgerechnet = true;
                        }
                        else
                        {
                            BookingMethods.BereitsAbgerechnet = false;
                        }
                    }
                }
                if (!BookingMethods.verrechnungsIDDurchAuswahlVergeben)
                {
                    tblTarifeTeilnehmer vid;
                    BookingMethods.dictLaufendeTarife.TryGetValue(BookingMethods.IDMitgliedschaft.ToString(), out vid);
                    BookingMethods.VerrechnungsID = vid;
                }
            }
            else
            {
                BookingMethods.BereitsAbgerechnet = false;
                BookingMethods.VerrechnungsID = null;
            }


            // In multi-booking mode the cash and invoice group numbers are drawn only for the
            // first participant (counter 0), so later participants share them; a single booking
            // draws new ones every time.
            if (BookingMethods.MehrfachBuchungTeilnehmer)
            {
                if (BookingMethods.MehrfachBuchungLaufendeNummer == 0)
                {
                    BookingMethods.MehrfachBuchungLaufendeNummer++;
                    BookingMethods.MehrfachbuchungCashNummer = HelperClassStreamHelper.CashNummernCheck(session, 0, 0);
                    BookingMethods.MehrfachbuchungRechungsGruppenNummer = HelperClassStreamHelper.CashNummernCheck(session,0, 0); ;
                }
                else
                {
                    BookingMethods.MehrfachBuchungLaufendeNummer++;
                }
            }
            else
            {
                BookingMethods.MehrfachbuchungCashNummer = HelperClassStreamHelper.CashNummernCheck(session,0, 0);
                BookingMethods.MehrfachbuchungRechungsGruppenNummer = HelperClassStreamHelper.CashNummernCheck(session, 0, 0);
            }

            BookingMethods.Buchungstext = string.Empty;

            BookingMethods.Buchungsart = "div";

            // selectedZahlart must be set by now, because its name becomes the booking's payment
            // method.
            BookingMethods.Zahlungsmethode = BookingMethods.selectedZahlart.NameDesZahlverfahrens;

            if (boolShareWithTarif)
                // Die Buchung im Tarif hat hier zu erfolgen.
                bookPersonMembership(BookingMethods.Mit, BookingMethods.teil, true, session);

            // Unless keineVertragsverwaltungErstellen is set, the course contract is created; it
            // becomes ausgewaelterTarifDesTeilnehmers, which the instalments and invoice below
            // reference.
            if (!BookingMethods.keineVertragsverwaltungErstellen)
                bookPersonMembership(BookingMethods.IDMitgliedschaft, BookingMethods.teil, BookingMethods.main, session);

            // Instalments are booked when the gross total exceeds 0.009999, so 0.01 passes and
            // 0.005 does not, or whenever zero invoices are allowed, which also sends negative
            // totals here. Otherwise a negative total with the stored-value setting creates a card
            // worth the surplus: −25 gives a card of 25, valid three years.
            if (BookingMethods.zahlungsstromBuchen & (BookingMethods.EndBetragBrutto > Convert.ToDecimal(0.009999) || K3.classes.publicProperties.Instance().PropertiesClass.ErlaubeNULLRechnungen == true))
            {
                ZahlungsstromBuchen((tblTarifeTeilnehmer)BookingMethods.ausgewaelterTarifDesTeilnehmers, BookingMethods.Teminliste, BookingMethods.main, BookingMethods.selectedZahlart, session);
            }
            else
            {
                if ((BookingMethods.EndBetragBrutto < 0) & PropertiesKO.nutzeWertguthabenMechanismus & PropertiesKO.TarifIDWertguthabenMechanismus > 0)
                {
                    //erzeute neuen Tarif als unteropposition
                    tblMitgliedschaft tar = DevExpress.Xpo.XpoDefault.Session.GetObjectByKey<tblMitgliedschaft>(PropertiesKO.TarifIDWertguthabenMechanismus);
                    if (tar != null)
                    {
                        tblTarifeTeilnehmer tt = new tblTarifeTeilnehmer();
                        tt.abweichenderRabattkartenwert = BookingMethods.EndBetragBrutto * -1;
                        tt.Anmeldeart = "automatische Erzeugung";
                        tt.Besteller = BookingMethods.ausgewaelterTarifDesTeilnehmers.RefToTeilnehmer;
                        tt.Buchungsvermerk = "Wertguthaben Store";
                        tt.CountDatesLeft = 1;
                        tt.CustomerLanguage = BookingMethods.ausgewaelterTarifDesTeilnehmers.CustomerLanguage;
                        tt.dateCreate = DateTime.Now;
                        tt.Expired = false;
                        tt.FromDate = DateTime.Today;
                        tt.GutscheinCode = HelperClassStreamHelper.getGuid();
                        tt.RabattCard = true;
                        tt.RabattKartentext = "wertguthaben";
                        tt.RabattText = "wertguthaben";
                        tt.RefIDToTarif = tar;
                        tt.RefToTeilnehmer = BookingMethods.ausgewaelterTarifDesTeilnehmers.RefToTeilnehmer;
                        tt.repGuid = HelperClassStreamHelper.getGuid();
                        tt.ToDate = DateTime.Today.AddYears(3);
                        tt.Save();
                        if (globaleWerte.Instance().nutzeReplikation)
                        {
                            HelperClassStreamHelper.setReplikationsEintraege(replikationsStatus.propClass.TarifTeilnehmer, replikationsStatus.repStatus.created, tt.repGuid);
                        }
                    }
                }

            }

            // The invoice is created only when no running tariff covers the booking and the gross
            // total exceeds 0.009999.
            if (!BookingMethods.BereitsAbgerechnet && (BookingMethods.EndBetragBrutto > Convert.ToDecimal(0.009999)))
                rechnungsDetailsErstellen(BookingMethods.ausgewaelterTarifDesTeilnehmers, BookingMethods.main, session);

        }

        /// <summary>
        /// Creates the participant's course contract and stores it as
        /// ausgewaelterTarifDesTeilnehmers and lastContract. The date check counts all of the
        /// course's dates, inactive ones included, so a course with any inactive date takes the
        /// partial branch. It returns without saving when the date lookup throws or the tariff ID
        /// is unknown.
        /// </summary>
        public void bookPersonMembership(int tarifID, tblTeilnehmer teil, tblKursTimelineMainEntry GuidKurs, Session session)
        {
            DateTime startKursDate = DateTime.MinValue;
            DateTime endKursDate = DateTime.MaxValue;


            var courses = new XPQuery<tblKursTimeline>(session);
            var s_AutoIDMitgliedschaft = courses.Where(c => c.GuidKursID == GuidKurs);

            if (!(s_AutoIDMitgliedschaft.Count() == BookingMethods.xpSelectedTimeLine.Count))
            {
                // For a partial selection, the contract runs from the first to the last selected
                // date, without the time of day.
                startKursDate = BookingMethods.xpSelectedTimeLine.Min(x => x.StartTime).Date;
                endKursDate = BookingMethods.xpSelectedTimeLine.Max(x => x.StartTime).Date;
            }
            else
            {
                try
                {
                    // When every date is selected, the contract runs from ersterKursTag to the
                    // last course date.
                    startKursDate = BookingMethods.ersterKursTag;
                    endKursDate = s_AutoIDMitgliedschaft.Max(x => x.StartTime).Date;
                }
                catch 
                {
                    return;
                }

            }

            tblTarifeTeilnehmer temp = new tblTarifeTeilnehmer(session);

            temp.FromDate = startKursDate;
            // The units left come from the course pool's AnzahlEinheiten, not from the count of
            // selected dates.
            temp.CountDatesLeft = GuidKurs.KursIDReftblKursPool.AnzahlEinheiten;
            temp.ToDate = endKursDate;
            temp.DurchMitgliedschaftAbgerechnet = BookingMethods.BereitsAbgerechnet;
            temp.RefToTeilnehmer = teil;
            tblMitgliedschaft mitgliedschaft = dbLookUp.getMitgliedschaftByID(tarifID,session);
            if (mitgliedschaft == null)
                return;
            temp.RefIDToTarif = mitgliedschaft;
            temp.Besteller = BookingMethods.BestellerID;

            temp.GroupIndex = BookingMethods.MehrfachbuchungCashNummer;

            temp.Expired = false;
            temp.GuidIDFromCourse = GuidKurs;
            // Links the contract to the settling tariff chosen in simpleButton1_Click or booked
            // just before by the tariff overload.
            temp.VerrechnungsID = BookingMethods.VerrechnungsID;
            temp.Buchungsvermerk = BookingMethods.Buchungstext;
            temp.Creator = login_helper.GetUser;
            temp.dateCreate = DateTime.Today;

            temp.Anmeldeart = BookingMethods.Buchungsart;
            if (BookingMethods.dtRabattkartenTabelle != null)
                temp.RabattKartentext = HelperClassStreamHelper.getStringFromTabelle(BookingMethods.dtRabattkartenTabelle);

            //Rabattbetrag
            temp.RabattText = "abzgl. " + BookingMethods.addRabattText + " (Rabatt) " + BookingMethods.getCurVal(BookingMethods.Rabatt);
            temp.verguenstigterPreis = false;

            if (BookingMethods.dtExtraKosten != null)
                temp.ExtraKostenTabelle = HelperClassStreamHelper.getStringFromTabelle(BookingMethods.dtExtraKosten);
            if (!string.IsNullOrEmpty(temp.ExtraKostenTabelle))
                temp.ExtraKostenTabelle = temp.ExtraKostenTabelle.Replace(".", ",");

            // The customer language is always set to EN here.
            temp.CustomerLanguage = languageChoise.languages.EN;
            // One history entry records the contract period. It is flagged isKuendigung true here,
            // while the tariff overload sets it false.
            var hist = temp.getContractHistory(temp.ContractHistory);
            Contracthistory entry = null;
            entry = new Contracthistory();

            entry.vertragStart = temp.FromDate;
            entry.vertragEnde = temp.ToDate;
            entry.isKuendigung = true;
            entry.letzteKuendigungDurch = string.Empty;
            entry.letzteWiederaufnahmeDurch = string.Empty;
            entry.verlaengertDurch = string.Empty;
            entry.TimeStamp = DateTime.Now;
            entry.angelegtDurch = login_helper.GetUser + " " + DateTime.Now.ToString();

            hist.Data.Add(entry);
            temp.setContractHistory(hist);
            temp.paymentMethod = BookingMethods.selectedZahlart.NameDesZahlverfahrens;


            if (globaleWerte.Instance().nutzeReplikation)
            {
                temp.repGuid = HelperClassStreamHelper.getGuid();
                HelperClassStreamHelper.setReplikationsEintraege(replikationsStatus.propClass.TarifTeilnehmer, replikationsStatus.repStatus.created, temp.repGuid);
            }

            // With the confirmed-booking setting, the SEPA confirmation date is set to now.
            if (K3.classes.publicProperties.Instance().PropertiesClass.SEPAMandatsdatumErzeugung == CProperties.sepaMandatsdatumErzeugung.bestaetigteKontoBuchung)
            {
                temp.contractAndSepaConfirmedDate = DateTime.Now;
            }

            // Saved before the unit counter and SEPA mandate number are set, and saved again after
            // the course's custom data extensions are copied.
            temp.Save();

            if (K3.classes.publicProperties.Instance().PropertiesClass.nutzeCourseUnitCounterOnBookingForm)
            {
                BookingMethods.setCourseUnitsDuringBooking(temp, false);
            }

            BookingMethods.ausgewaelterTarifDesTeilnehmers = temp;

            BookingMethods.setSEPAMandatsnummer(temp);
            // The course pool's custom data extensions are copied into a new ClassStorage on the
            // contract.
            if (GuidKurs.KursIDReftblKursPool.getAdditionalPrices(GuidKurs.KursIDReftblKursPool.additionalPriceInformation).CustomDataExtension.Count > 0)
            {
                var cDes = GuidKurs.KursIDReftblKursPool.getAdditionalPrices(GuidKurs.KursIDReftblKursPool.additionalPriceInformation).CustomDataExtension;

                ClassStorage t = new ClassStorage();
                foreach (CustomDataExtensions item in cDes) t.CustomDataExtension.Add(item);
                temp.setClassStorages(t);
            }

            temp.Save();

            BookingMethods.lastContract = temp;
        }

        /// <summary>
        /// Books a separate tariff membership alongside the course. It does nothing if procHelper
        /// counts a valid one for this participant already. Otherwise it saves the contract, books
        /// instalments and an invoice for a positive gross total, and makes the contract
        /// VerrechnungsID, which the course contract created afterwards links to.
        /// </summary>
        public void bookPersonMembership(tblMitgliedschaft mit, tblTeilnehmer teil, bool mitKursBuchung, Session session)
        {

            int iCount = procHelper.countgetValideTarifeDesTeilnehmers(teil.TNID, mit.AutoIDMitgliedschaft,session);

            if (iCount > 0)
                return;
            tblTarifeTeilnehmer temp = new tblTarifeTeilnehmer(session);
            temp.FromDate = BookingMethods.getStartDate;

            // Staffelung zwischen Zeitmitgliedschaft oder SinglePayment

            if (mit.PaymentForSingleEvents)
            {
                // Count-based tariffs get CountSingleEvents and expire daysUntilExpires days after
                // the start.
                temp.CountDatesLeft = mit.CountSingleEvents;
                temp.ToDate = BookingMethods.getStartDate.AddDays(mit.daysUntilExpires);
            }
            else
            {
                // Time-based tariffs run PaymentDuration days, but 365 and 182 are replaced by one
                // calendar year and six calendar months, so the end falls on the same day of the
                // month as the start.
                temp.CountDatesLeft = 0;
                temp.ToDate = BookingMethods.getStartDate.AddDays(Convert.ToDouble(mit.PaymentDuration));

                if (mit.PaymentDuration == 365)
                {
                    temp.ToDate = BookingMethods.getStartDate.AddYears(1);
                }

                if (mit.PaymentDuration == 182)
                {
                    temp.ToDate = BookingMethods.getStartDate.AddMonths(6);
                }
            }

            temp.RefToTeilnehmer = teil;
            temp.RefIDToTarif = mit;
            temp.Expired = false;
            temp.Buchungsvermerk = BookingMethods.Buchungstext;
            temp.Anmeldeart = BookingMethods.Buchungsart;
            temp.RabattCard = mit.RabattkarteGet;

            temp.Creator = login_helper.GetUser;
            temp.dateCreate = DateTime.Today;

            if (mit.PaymentForSingleEvents)
            {
                // For count-based tariffs, the unit count becomes the number of selected dates.
                BookingMethods.AnzahlKurseinheiten = BookingMethods.xpSelectedTimeLine.Count;
            }

            temp.RabattKartentext = getStringFromDataTable(BookingMethods.dtRabattkartenTabelle);

            //Rabattbetrag
            temp.RabattText = "abzgl. " + BookingMethods.addRabattText + " (Rabatt) " + BookingMethods.getCurVal(BookingMethods.Rabatt);
            temp.verguenstigterPreis = false;
            temp.Besteller = BookingMethods.BestellerID;
            temp.GroupIndex = BookingMethods.MehrfachbuchungCashNummer;
            temp.verguenstigterPreis = false;


            if (globaleWerte.Instance().nutzeReplikation)
            {
                temp.repGuid = HelperClassStreamHelper.getGuid();
                HelperClassStreamHelper.setReplikationsEintraege(replikationsStatus.propClass.TarifTeilnehmer, replikationsStatus.repStatus.created, temp.repGuid);
            }

            // history

            ContracthistoryList hist = temp.getContractHistory(temp.ContractHistory);
            Contracthistory entry = null;
            entry = new Contracthistory();

            entry.vertragStart = temp.FromDate;
            entry.vertragEnde = temp.ToDate;

            entry.isKuendigung = false;

            entry.letzteKuendigungDurch = string.Empty;
            entry.letzteWiederaufnahmeDurch = string.Empty;
            entry.verlaengertDurch = string.Empty;
            entry.TimeStamp = DateTime.Now;
            entry.angelegtDurch = login_helper.GetUser + " " + DateTime.Now.ToString();

            hist.Data.Add(entry);
            temp.setContractHistory(hist);
            temp.paymentMethod = BookingMethods.selectedZahlart.NameDesZahlverfahrens;

            // The second replication block draws a new repGuid and records it as changed.
            if (globaleWerte.Instance().nutzeReplikation)
            {
                temp.repGuid = HelperClassStreamHelper.getGuid();
                HelperClassStreamHelper.setReplikationsEintraege(replikationsStatus.propClass.TarifTeilnehmer, replikationsStatus.repStatus.changed, temp.repGuid);
                
            }
            temp.Save();

            // Because mit is a tblMitgliedschaft, these calls go to the tariff overloads of
            // ZahlungsstromBuchen and rechnungsDetailsErstellen.
            if (BookingMethods.EndBetragBrutto > 0)
                ZahlungsstromBuchen(temp, BookingMethods.Teminliste, mit, BookingMethods.selectedZahlart, session);

            if (BookingMethods.EndBetragBrutto > 0)
                rechnungsDetailsErstellen(temp, mit, session);

            BookingMethods.setSEPAMandatsnummer(temp);

            if (globaleWerte.Instance().nutzeReplikation)
            {
                HelperClassStreamHelper.setReplikationsEintraege(replikationsStatus.propClass.TarifTeilnehmer, replikationsStatus.repStatus.changed, temp.repGuid,session);
            }


            temp.Save();

            // Course contracts created after this call link to this tariff through VerrechnungsID.
            BookingMethods.VerrechnungsID = temp;
        }

        private void fillPriceModellForm(tblKursPool po, tblKursTimelineMainEntry main)
        {

            string dominantPriceName = string.Empty;


            if (!string.IsNullOrEmpty(BookingMethods.teil.MultiplikatorBeschreibung))
            {
                foreach (priceDetails item in BookingMethods.priceData)
                {

                    if (!string.IsNullOrEmpty(item.optionalPriceSelector) && item.optionalPriceSelector.Contains(";"))
                    {
                        List<string> multipleSelection = HelperClassStreamHelper.convertToList(item.optionalPriceSelector);

                        foreach (var name in multipleSelection)
                            if (!string.IsNullOrEmpty(item.optionalPriceSelector) && BookingMethods.teil.MultiplikatorBeschreibung.Contains(item.optionalPriceSelector))
                            {
                            }

                    }

                    if (!string.IsNullOrEmpty(item.optionalPriceSelector) && BookingMethods.teil.MultiplikatorBeschreibung.Contains(item.optionalPriceSelector))
                    {
                        
                    }
                }
            }

            if (K3.classes.publicProperties.Instance().PropertiesClass.ContactMethodsToPriceSelector.Count > 0)
            {
                var cons = K3.classes.publicProperties.Instance().PropertiesClass.ContactMethodsToPriceSelector;
                if (BookingMethods.teil.TeilnehmerKontaktDetails.Count > 0)
                {
                    foreach (contactInformationPriceMapper sel in cons)
                    {
                        var item = BookingMethods.teil.TeilnehmerKontaktDetails.Where(c => c.methodName == sel.ContactMethod && c.itemContent.ToLower() == sel.contactValue).FirstOrDefault();
                        if (item != null)
                        {
                            foreach (priceDetails prices in BookingMethods.priceData)
                            {
                                if (prices.Description.ToLower().Contains(sel.selectedPriceName))
                                {
                                }
                            }

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Loads the payment methods from the course pool or from the given tariff, which must not
        /// be null for fromTarif, and picks the default. Without bank data, only methods needing no
        /// account are offered. A web booking picks the offered method named like the web item,
        /// otherwise the first one is taken, and an empty offer makes anzeigeSheet[0] throw.
        /// </summary>
        private void fillZahlart(bookingType type, tblMitgliedschaft mitgliedschaften)
        {
            if (type == bookingType.fromKurs)
            {
                pList = BookingMethods.main.KursIDReftblKursPool.getPaymentMethods(BookingMethods.main.KursIDReftblKursPool.paymentMethods);
                foreach (var item in pList.ClientConfiguration)
                    Console.WriteLine(item.NameDesZahlverfahrens);
            }
            else
            {
                pList = mitgliedschaften.getPaymentMethods(mitgliedschaften.paymentMethods);
                foreach (var item in pList.ClientConfiguration)
                    Console.WriteLine(item.NameDesZahlverfahrens);
            }

            List<string> anzeigeSheet = new List<string>();
            string selectedLabelItem = string.Empty;


            foreach (var item in pList.ClientConfiguration)
            {
                if (!BookingMethods.ktoRequired)
                {
                    try
                    {
                        if (!item.KontoRequired)
                        {
                            anzeigeSheet.Add(item.NameDesZahlverfahrens);
                        }
                    }
                    catch { }
                }
                else
                {
                    try
                    {
                        anzeigeSheet.Add(item.NameDesZahlverfahrens);
                    }
                    catch { }
                }
            }

            if (globaleWerte.Instance().setPaymentStatusFromWebBooking)
            {
                for (int r = 0; r < anzeigeSheet.Count; r++)
                {
                    string name = (string)anzeigeSheet[r];
                    if (name == globaleWerte.Instance().paymentItemFromWebBooking.NameDesZahlverfahrens)
                    {
                        selectedLabelItem = name;
                    }


                }
            }
            else selectedLabelItem = anzeigeSheet[0];

            BookingMethods.selectedZahlart = getZahlungsmethode(selectedLabelItem, pList);
        }


        /// <summary>
        /// Returns the first method whose name equals item exactly, or null when none matches.
        /// </summary>
        public static KursOrganizer.paymentItem getZahlungsmethode(string item, KursOrganizer.PaymentMethodList list)
        {
            KursOrganizer.paymentItem tempPayItem = null;

            foreach (KursOrganizer.paymentItem pit in list.ClientConfiguration)
            {
                if (pit.NameDesZahlverfahrens == item)
                {
                    tempPayItem = pit;
                    break;
                }
            }
            
            return tempPayItem;
        }

        private void enableTarifBuchungen()
        {
        }

        /// <summary>
        /// Creates the invoice record for a course booking. It falls back to the form's tariff when
        /// no contract was created and returns without saving if there is still none.
        /// </summary>
        private void rechnungsDetailsErstellen(tblTarifeTeilnehmer tarifReferenz, tblKursTimelineMainEntry time, Session session)
        {
            tblRechnungsbetrag rechnungsbetrag = new tblRechnungsbetrag(session);

            if (tarifReferenz == null && BookingMethods.keineVertragsverwaltungErstellen)
                tarifReferenz = BookingMethods.tarifToSetFromBookingFormForAvoidCreatingContract;


            if (tarifReferenz == null)
            {
                return;
            }





            rechnungsbetrag.Einheiten = 1;
            rechnungsbetrag.NettoBetrag = BookingMethods.PreisNetto;
            rechnungsbetrag.Processed = false;

            rechnungsbetrag.Rabatt = BookingMethods.Rabatt;
            rechnungsbetrag.RabattBetrag = BookingMethods.RabattFix;
            rechnungsbetrag.Rechnung = true;
            rechnungsbetrag.ReferenzTeilnehmerTarif = tarifReferenz;


            rechnungsbetrag.Abrechnungstag = DateTime.Today;
            rechnungsbetrag.Bareinnahme = BookingMethods.Bareinnahme;
            rechnungsbetrag.CreatorRE = login_helper.GetUser;
            rechnungsbetrag.dateCreateRE = DateTime.Today;
            rechnungsbetrag.Zahlungsart = BookingMethods.Zahlungsmethode;

            if (tarifReferenz.GuidIDFromCourse != null)
            {
                if (tarifReferenz.GuidIDFromCourse.ToString().Length > 0)
                    rechnungsbetrag.GuidDesKurses = tarifReferenz.GuidIDFromCourse.GuidKursID.ToString();
            }

            // The invoice takes the multi-booking group number of its instalments, as the tariff
            // variant does.
            int renummer = BookingMethods.MehrfachbuchungRechungsGruppenNummer;

            

            // Without invoicing the record is processed at once, with the group number, prefixed
            // when configured, as its ProcessID.
            if (PropertiesKO.Rechnungsmodus == KursOrganizer.CProperties.Rechnungsstellungsmodus.Keine_Rechnung)
            {
                rechnungsbetrag.Processed = true;
                if (PropertiesKO.TextVorRechnungsnummer == CProperties.RechnungsnummerPlusText.ja)
                    rechnungsbetrag.ProcessID = PropertiesKO.DerTextVorRechnungsnummer + renummer.ToString();
                else
                    rechnungsbetrag.ProcessID = renummer.ToString();
            }

            rechnungsbetrag.FortlaufendeRENumb = renummer;

            rechnungsbetrag.UmsatzSteuerHauptbetrag = BookingMethods.UmsatzSteuerSatz;
            rechnungsbetrag.UmsatzSteuerSockelBetrag = BookingMethods.UmsatzSteuerSatzSonderBeitrag;
            rechnungsbetrag.UmsatzsteuerWertWaehrung = BookingMethods.EndBetragEnthalteneUST;

            rechnungsbetrag.SockelBetragText = BookingMethods.PreisSockelBetragBeschreibung;
            rechnungsbetrag.SockelBetragNetto = BookingMethods.PreisSockelBetrag;
            rechnungsbetrag.Steuer = BookingMethods.UmsatzSteuerSatz;


            rechnungsbetrag.RabattBetrag = KursOrganizer.classes.BruttoNetto.getCalculatedNettoValue(BookingMethods.GesamtRabatt, BookingMethods.UmsatzSteuerSatz, K3.classes.publicProperties.Instance().PropertiesClass);
            rechnungsbetrag.NettoBetrag = BookingMethods.EndBetragNetto;
            rechnungsbetrag.RabattkartenSpeicher = getStringFromDataTable(BookingMethods.dtRabattkartenTabelle);
            rechnungsbetrag.AnzeigeString = "";

            // BookingMethods.dtExtraKosten is read after ZahlungsstromBuchen has run, so under the
            // split rules it holds the changed rows. Every dot in the text becomes a comma.
            rechnungsbetrag.ExtraKostenTabelle = HelperClassStreamHelper.getStringFromTabelle(BookingMethods.dtExtraKosten);
            rechnungsbetrag.ExtraKostenTabelle = rechnungsbetrag.ExtraKostenTabelle.Replace(".", ",");

            rechnungsbetrag.Besteller = BookingMethods.BestellerID;


            // With replication on, a fresh repGuid is drawn and recorded as created in the
            // booking's session.
            if (globaleWerte.Instance().nutzeReplikation)
            {
                rechnungsbetrag.repGuid = HelperClassStreamHelper.getGuid();
                HelperClassStreamHelper.setReplikationsEintraege(replikationsStatus.propClass.tblRechnungsbetrag, replikationsStatus.repStatus.created, rechnungsbetrag.repGuid, session);
            }

            

            rechnungsbetrag.Save();
        }

    }
}
