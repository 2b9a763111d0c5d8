/*
 * Builds the web booking history of participants. It loads tariff bookings of the kinds
 * Kursguthaben and Abonnement through XPO and maps each one to a BookingHistoryForWeb with
 * WrapSingleHistory. It then appends one entry per course waiting-list place.
 * dtMapTarifHistoryForweb drives this whole path, and its async wrapper runs it on a thread-pool
 * task. WrapSingleHistory separates course bookings (presence seminar, webinar, or a recording
 * after a webinar) from tariff bookings without a course, and falls back to default values when
 * linked records cannot be read. getProductList keeps a static product list that is loaded on
 * first use and reused afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using HelperClass;
using System.Windows.Forms;
using System.Threading.Tasks;


namespace K3Daten
{
    public static partial class procHelper
    {
		
		/// <summary>
		/// Returns bookings whose tariff definition is Kursguthaben or Abonnement, newest
		/// dateCreate first. When strRepID is non-null it filters by participant repGuid and
		/// ignores id entirely; otherwise it filters by participant TNID.
		/// </summary>
		public static List<tblTarifeTeilnehmer> LoadValuesForWebHistory(Session ses, List<int> id, List<string> strRepID = null)
		{
			// These are the tariff kinds that count as web-history bookings; the InOperator below
			// matches either of them.
			List<tblMitgliedschaft.tarifArt> ToQuery = new List<tblMitgliedschaft.tarifArt>();
			ToQuery.Add(tblMitgliedschaft.tarifArt.Kursguthaben);
			ToQuery.Add(tblMitgliedschaft.tarifArt.Abonnement);

			var f1 = new InOperator("RefIDToTarif.tarifDefinition", ToQuery);
			List<tblTarifeTeilnehmer> selBookings = null;
			if (strRepID != null)
			{
				var f2 = new InOperator("RefToTeilnehmer.repGuid", strRepID);
				var y = new XPCollection<tblTarifeTeilnehmer>(ses, CriteriaOperator.And(f1, f2), new SortProperty("dateCreate", DevExpress.Xpo.DB.SortingDirection.Descending));
				selBookings = y.ToList();
			}
			else
			{
				var f2 = new InOperator("RefToTeilnehmer.TNID", id);
				var y = new XPCollection<tblTarifeTeilnehmer>(ses, CriteriaOperator.And(f1, f2), new SortProperty("dateCreate", DevExpress.Xpo.DB.SortingDirection.Descending));
				selBookings = y.ToList();
			}
			return selBookings;
		}
		/// <summary>
		/// Single-participant variant keyed only by repGuid. It matches the same two tariff kinds
		/// with an Or of equality tests and sorts by FromDate descending, not by dateCreate as the
		/// list overload does.
		/// </summary>
		public static List<tblTarifeTeilnehmer> LoadValuesForWebHistory(Session ses, int Tnid, string strRepID)
		{
			List<tblMitgliedschaft.tarifArt> ToQuery = new List<tblMitgliedschaft.tarifArt>();
			ToQuery.Add(tblMitgliedschaft.tarifArt.Kursguthaben);
			ToQuery.Add(tblMitgliedschaft.tarifArt.Abonnement);

			var f1 = new BinaryOperator("RefToTeilnehmer.repGuid", strRepID);
			var f2 = new BinaryOperator("RefIDToTarif.tarifDefinition", tblMitgliedschaft.tarifArt.Kursguthaben);
			var f3 = new BinaryOperator("RefIDToTarif.tarifDefinition", tblMitgliedschaft.tarifArt.Abonnement);
			var y = new XPCollection<tblTarifeTeilnehmer>(ses, CriteriaOperator.And(f1, CriteriaOperator.Or(f2, f3)), new SortProperty("FromDate", DevExpress.Xpo.DB.SortingDirection.Descending));
			List<tblTarifeTeilnehmer> selBookings = y.ToList();
			return selBookings;

		}

		/// <summary>
		/// LINQ form of the list overload with the same rule that repGuid takes precedence over
		/// TNID, and the same tariff filter. The query has no ordering clause, so results come back
		/// in whatever order the data store yields. Nothing in the body is awaited, so the query
		/// runs synchronously on the caller's thread and the returned task is already completed.
		/// </summary>
		public static async Task<List<tblTarifeTeilnehmer>> LoadValuesForWebHistoryAsync(Session ses, List<int> id, List<string> strRepID = null)
		{
			List<tblMitgliedschaft.tarifArt> ToQuery = new List<tblMitgliedschaft.tarifArt>();
			ToQuery.Add(tblMitgliedschaft.tarifArt.Kursguthaben);
			ToQuery.Add(tblMitgliedschaft.tarifArt.Abonnement);

			XPQuery<tblTarifeTeilnehmer> data = new XPQuery<tblTarifeTeilnehmer>(ses);

			List<tblTarifeTeilnehmer> sel;
			if (strRepID != null)
				sel = data.Where(c => strRepID.Contains(c.RefToTeilnehmer.repGuid) && ToQuery.Contains(c.RefIDToTarif.tarifDefinition)).ToList();
			else
				sel = data.Where(c => id.Contains(c.RefToTeilnehmer.TNID) && ToQuery.Contains(c.RefIDToTarif.tarifDefinition)).ToList();		
			return sel;
		}

		/// <summary>
		/// Maps one booking to the web DTO. Each basic field sits in its own try, so a failing read
		/// only resets that field to its default. The course block or the tariff block then fills
		/// the product fields. The Storno, Secondary and Voucher rules run last, over whatever
		/// labels those blocks produced.
		/// </summary>
		public static BookingHistoryForWeb WrapSingleHistory(tblTarifeTeilnehmer i)
        {
            BookingHistoryForWeb newBooking = new BookingHistoryForWeb();
            try
            {
                newBooking.Description = i.Description;
            }
            catch
            {
                newBooking.Description = string.Empty;
            }
            try
            {
                newBooking.FromDate = i.FromDate;
            }
            catch
            {
                newBooking.FromDate = DateTime.MinValue;
            }
            try
            {
                newBooking.ToDate = i.ToDate;
            }
            catch
            {
                newBooking.ToDate = DateTime.MinValue;
            }
            try
            {
                newBooking.Expired = i.Expired;
            }
            catch
            {
                newBooking.Expired = false;
            }
            try
            {
                newBooking.RefToTeilnehmer = i.RefToTeilnehmer.TNID;
            }
            catch
            {
                newBooking.RefToTeilnehmer = 0;
            }
            try
            {
                newBooking.AutoIDNMTeilnehmerTarife = i.AutoIDNMTeilnehmerTarife;
            }
            catch
            {
                newBooking.AutoIDNMTeilnehmerTarife = 0;
            }
            try
            {
                newBooking.AsDefinedByCourse = i.RefIDToTarif.AsDefinedByCourse;
            }
            catch
            {
                newBooking.AsDefinedByCourse = false;
            }
            // These three reads are outside any try, so an unreadable participant makes the method
            // throw. Inside dtMapTarifHistoryForweb, that ends in a null result for the whole
            // list.
            newBooking.CustomerName = i.RefToTeilnehmer.DisplayNameFullTitels;
            newBooking.repTnid = i.RefToTeilnehmer.repGuid;
            newBooking.DokumentID = i.docIDBooking;

            // A linked course marks a course booking. Without one, the booking is handled as a
            // tariff such as a credit or a subscription in the else branch.
            if (i.GuidIDFromCourse != null)
            {
                try
                {
                    // The short code is the first element that convertToList returns for the
                    // course pool's KursShort with "_" as separator. An empty result throws on
                    // guj[0] and lands in the deleted-course fallback.
                    var guj = HelperClassStreamHelper.convertToList(i.GuidIDFromCourse.KursIDReftblKursPool.KursShort, "_");
                    string kurzSort = guj[0];
                    newBooking.ProductIDInitialShortCode = kurzSort;

                    var strCancell = string.Empty;
                    // A cancelled course puts the "GESTRICHEN " prefix in front of both label
                    // fields below.
                    if (i.GuidIDFromCourse.Status == buchungsStatus.Storniert)
                        strCancell = "GESTRICHEN ";

                    // Presence-seminar values are the defaults; the webinar branch overwrites
                    // them.
                    newBooking.ProductType = ChannelSetsData.productTypes.Kurs;
                    newBooking.Product = "Präsenzseminar";
                    newBooking.Type = "Präsenzseminar";
                    newBooking.DescriptionLong = i.GuidIDFromCourse.KursIDReftblKursPool.Bemerkung;
                    newBooking.Titel = i.GuidIDFromCourse.DisplayedKursName;
                    newBooking.LocationCity = i.GuidIDFromCourse.courseCity;
                    newBooking.Standortname = i.GuidIDFromCourse.courseLocation;
                    newBooking.TimesForCourses = i.GuidIDFromCourse.StartTimePersistent.ToString("HH:mm") + " - " + i.GuidIDFromCourse.EndTimePersistent.ToString("HH:mm");
                    newBooking.Kursnummer = i.Kursnummer;
                    newBooking.DisplayedKursName = i.GuidIDFromCourse.DisplayedKursName;
                    newBooking.DurchMitgliedschaftAbgerechnet = i.DurchMitgliedschaftAbgerechnet;
                    // Beschriftung is trimmed, Beschriftung_neu is not. With no prefix, Kursnummer
                    // "K1" and name "X", the format gives " K1 | X", stored as "K1 | X" here and
                    // with its leading space in Beschriftung_neu. Both labels use the booking's
                    // own Kursnummer and DisplayedKursName, while Titel uses the course's name.
                    newBooking.Beschriftung = string.Format("{0} {1} | {2}", strCancell, i.Kursnummer, i.DisplayedKursName).Trim();
                    newBooking.Beschriftung_neu = string.Format("{0} {1} | {2}", strCancell, i.Kursnummer, i.DisplayedKursName);
                    newBooking.abgelaufen = i.Expired;
                    newBooking.bestanden = i.passFailTest;
                    newBooking.CustomerLanguage = i.CustomerLanguage;
                    newBooking.KursStatus = i.GuidIDFromCourse.Status;

                    //Set URL (webinar or normal seminar)
                    newBooking.URL = i.GuidIDFromCourse.WebinarLink;
                    newBooking.GuidKurs = i.GuidIDFromCourse.GuidKursID.ToString();
                    // The authenticated link is built from the booking's repGuid, not the
                    // participant's.
                    newBooking.URLWithAuthParameter = i.GuidIDFromCourse.WebResourseLinkWithAuthentication(i.repGuid);
                    newBooking.UID = i.GuidIDFromCourse.KursIDReftblKursPool.repGuid;
                    newBooking.ItemPreis = i.GuidIDFromCourse.BruttoPreis;

                    if (i.GuidIDFromCourse.IsWebinar)
                    {
                        newBooking.ProductType = ChannelSetsData.productTypes.Webinar;
                        newBooking.Product = "Online";
                        newBooking.Type = "Webinar";

                        // Once the webinar has ended and a recording link exists, the entry is
                        // shown as an immediately available video. URL and authenticated URL
                        // switch to their after-webinar variants, and Expired is forced to false.
                        // abgelaufen keeps the booking's own Expired value.
                        if (i.GuidIDFromCourse.EndTimePersistent <= DateTime.Now && !string.IsNullOrEmpty(i.GuidIDFromCourse.WebinarAfterVideoLink))
                        {
                            //use this link instead..
                            newBooking.URL = i.GuidIDFromCourse.WebinarAfterVideoLink;
                            newBooking.URLWithAuthParameter = i.GuidIDFromCourse.WebResourseLinkAuthenticationAfterWebinar(i.repGuid);
                            newBooking.LocationCity = "Online";
                            newBooking.TimesForCourses = "sofort verfügbar";
                            newBooking.Length = "00:00:00";
                            newBooking.ProductType = ChannelSetsData.productTypes.Video;
                            newBooking.Available = true;
                            newBooking.Expired = false;
							// A non-empty ProductIDAfterWebinar links a webshop product, whose
							// name, video length, short code, category and availability replace
							// the defaults. If that id is not in the cached product list, the
							// video is marked unavailable.
							if (!(i.GuidIDFromCourse.ProductIDAfterWebinar == Guid.Empty))
							{
								// i.Session is passed, but the list only comes from a session on
								// the very first getProductList call; later calls return that
								// cached list.
								var pr2 = getProductList(i.Session).Where(p => p.ID == i.GuidIDFromCourse.ProductIDAfterWebinar).FirstOrDefault();
								if (pr2 != null)
								{ newBooking.Titel = pr2.ProductName;
                                    newBooking.Length = pr2.VideoLength;
                                    newBooking.ProductIDInitialShortCode = pr2.InternalShortCode;
									newBooking.Product = pr2.Categories;
                                    newBooking.Type = pr2.Categories; 
									newBooking.Available = pr2.Available;
                                    newBooking.UID = pr2.ID.ToString(); } else { newBooking.Available = false; }
							}
                        }

                    }

                    if (!string.IsNullOrEmpty(i.GuidIDFromCourse.Kursnummer))
                    {

                        // SeminarNr keeps at most the first five characters: "12345-A" gives
                        // "12345", and "123" stays "123".
                        if (i.GuidIDFromCourse.Kursnummer.Length > 5)
                            newBooking.SeminarNr = i.GuidIDFromCourse.Kursnummer.Substring(0, 5);
                        else
                            newBooking.SeminarNr = i.GuidIDFromCourse.Kursnummer;
                    }
                }
                catch
                {
                    //Course was deleted -fallback..
                    newBooking.Kursnummer = string.Empty;
                    // Any exception in the course block lands here. Fields assigned before the
                    // failure, such as ProductIDInitialShortCode or Product, keep their values.
                    // The labels are replaced with the description plus " | gelöschter Kurs", and
                    // bestanden is set to false.
                    newBooking.DisplayedKursName = string.Empty;
                    newBooking.DurchMitgliedschaftAbgerechnet = i.DurchMitgliedschaftAbgerechnet;
                    newBooking.Beschriftung = i.Description + " | gelöschter Kurs";
                    newBooking.Beschriftung_neu = i.Description + " | gelöschter Kurs";
                    newBooking.abgelaufen = i.Expired;
                    newBooking.bestanden = false;
                    newBooking.CustomerLanguage = i.CustomerLanguage;
                }
            }
            else
            {
                //BOOKING IS A CREDIT OR SOMETHING ELSE
                newBooking.ProductIDInitialShortCode = i.RefIDToTarif.InternalShortCode;
                // A booking without a course is shown as an online subscription ("Abo"), with the
                // tariff's short code and repGuid as product identifiers.
                newBooking.ProductType = ChannelSetsData.productTypes.Abo;
                newBooking.Product = "Abo";
                newBooking.Type = "Abo";
                newBooking.LocationCity = "Online";
                newBooking.Kursnummer = string.Empty;
                newBooking.DisplayedKursName = string.Empty;
                newBooking.DurchMitgliedschaftAbgerechnet = i.DurchMitgliedschaftAbgerechnet;
                newBooking.Beschriftung = i.Description;
                newBooking.Beschriftung_neu = i.Description;
                newBooking.abgelaufen = i.Expired;
                newBooking.bestanden = i.passFailTest;
                newBooking.CustomerLanguage = i.CustomerLanguage;
                newBooking.UID = i.RefIDToTarif.repGuid;
                //Work with wp learning theme
                if (i.RefIDToTarif.UseExternalPageForProductLinking)
                {
                    newBooking.UseExternalLinking = true;
                    newBooking.URL = i.RefIDToTarif.ExternalPageForProductLinking;
                    // The code from GetVideoValidationCode for the booking's repGuid is
                    // percent-escaped by Uri.EscapeDataString so it stays intact as a query value.
                    // It is then appended to the external page as the AuthCode parameter.
                    string escapedCode = System.Uri.EscapeDataString(HelperClassStreamHelper.GetVideoValidationCode(validationSource.WebshopVideo, i.repGuid, string.Empty, i.Session));
                    newBooking.URLWithAuthParameter = $"{newBooking.URL}?AuthCode={escapedCode}";
                }
                if (!string.IsNullOrEmpty(i.RefIDToTarif.InternalShortCode))
                {
                    // Same five-character SeminarNr rule as for courses, applied to the tariff's
                    // InternalShortCode.
                    if (i.RefIDToTarif.InternalShortCode.Length > 5)
                        newBooking.SeminarNr = i.RefIDToTarif.InternalShortCode.Substring(0, 5);
                    else
                        newBooking.SeminarNr = i.RefIDToTarif.InternalShortCode;
                }
            }

            // In C#, | binds tighter than &&, so this reads as: note present && (contains "
            // Kursbuchung annuliert" | contains "Kursstorno") && Expired. Storno is therefore true
            // only for an expired booking whose note holds either phrase. Because the null check
            // runs first, the non-short-circuit | never reads a null note.
            if (i.Buchungsvermerk != null && i.Buchungsvermerk.Contains(" Kursbuchung annuliert") | i.Buchungsvermerk.Contains("Kursstorno") && i.Expired == true)
                newBooking.Storno = true;
            else
                newBooking.Storno = false;

            // A Secondary tariff puts its description in front of the existing label: Description
            // "D" and label "L" give "D L".
            if (i.tarifKind == tblMitgliedschaft.tarifArt.Secondary)
            {
                var a6 = newBooking.Beschriftung_neu;
                newBooking.Beschriftung_neu = string.Format("{0} {1}", i.Description, a6);
            }

            // A Voucher replaces the label entirely, dropping any earlier prefix: Description "D"
            // gives "VK-D".
            if (i.tarifKind == tblMitgliedschaft.tarifArt.Voucher)
            {
                newBooking.Beschriftung_neu = string.Format("{0}{1}", "VK-", i.Description);
            }

            newBooking.BestaetigungBrief1 = i.anmeldungGenerated;
            newBooking.InternalNote = i.InternalNote;
			return newBooking;
        }

        /// <summary>
        /// Loads all products once into the static internalProductList and returns that same list
        /// on every later call. ses is only used on the first call. Nothing in this method
        /// refreshes the cache, so products added after the first load are not seen.
        /// </summary>
        public static List<tblProducts> getProductList(Session ses)
        {
            if (internalProductList == null)
            {
                XPQuery<tblProducts> dtProducts = new XPQuery<tblProducts>(ses);
                 internalProductList = dtProducts.ToList();
            }
            return internalProductList;
        }

        /// <summary>
        /// Runs the synchronous mapping on a thread-pool thread via Task.Run. Because of
        /// ConfigureAwait(true), it resumes on the captured context, such as a form's UI thread. A
        /// null result from the mapping is passed through unchanged.
        /// </summary>
        public static async Task<List<BookingHistoryForWeb>> dtMapTarifHistoryForwebAsync(List<int> id, bool mitLetztemZahlbetrag, Session ses, IWin32Window window, List<string> strRepID = null)
        {
            var dodo = await Task.Run(() => dtMapTarifHistoryForweb(id, mitLetztemZahlbetrag, ses, window, strRepID)).ConfigureAwait(true);
            return dodo;
        }

        /// <summary>
        /// Builds the complete history list: tariff bookings first, in the order
        /// LoadValuesForWebHistory returns them, then waiting-list entries. Any exception returns
        /// null instead of a partial list, so callers must handle null.
        /// </summary>
        public static List<BookingHistoryForWeb> dtMapTarifHistoryForweb(List<int> id, bool mitLetztemZahlbetrag, Session ses, IWin32Window window, List<string> strRepID = null)
        {
            List<BookingHistoryForWeb> dt = new List<BookingHistoryForWeb>();
            try
            {
                List<tblTarifeTeilnehmer> selBookings = null;
                selBookings = LoadValuesForWebHistory(ses, id, strRepID);

                foreach (var i in selBookings)
                {
                    //here use helper function
                    BookingHistoryForWeb newBooking = WrapSingleHistory(i);

                    dt.Add(newBooking);
                }

                // The waiting-list query filters by rep GUID when strRepID is given, otherwise by
                // the numeric ids.
                CriteriaOperator nn1 = strRepID != null ? new InOperator("RefIDtblTeilnehmer.repGuid", strRepID) : new InOperator("RefIDtblTeilnehmer.TNID", id);
                CriteriaOperator nn2 = CriteriaOperator.Parse("RefIDtblKursTimeline != ?", null);
                CriteriaOperator nn3 = new BinaryOperator("WarteListe", true);

                // Only waiting-list rows for the same participants are loaded, newest BookingDate
                // first. That order makes the key check below keep the most recent row for each
                // course and participant.
                var y3 = new XPCollection<tblNMKurseTeilnehmer>(ses, CriteriaOperator.And(nn1, nn2, nn3), new SortProperty("BookingDate", DevExpress.Xpo.DB.SortingDirection.Descending));
                // Distinct only drops identical projected tuples. Rows that differ in
                // AutoIDNMKursTeilnehmer or repGuid survive it and are collapsed by the key check
                // below.
                var filteredIncomes3 = y3.Select(c => new { c.RefIDtblKursTimeline, c.RefIDtblTeilnehmer, c.AutoIDNMKursTeilnehmer, c.repGuid }).Distinct();

                var fehlNM = new List<string>();
                foreach (var i in filteredIncomes3)
                {
                    // The key is the course GUID text followed by the participant repGuid, and the
                    // first row per key wins. With the descending sort, that row is the latest
                    // booking. fehlNM.Contains scans the whole list for each row.
                    if (!fehlNM.Contains(i.RefIDtblKursTimeline.GuidKursID.GuidKursID + i.RefIDtblTeilnehmer.repGuid))
                    {
                        fehlNM.Add(i.RefIDtblKursTimeline.GuidKursID.GuidKursID + i.RefIDtblTeilnehmer.repGuid);
                        BookingHistoryForWeb newBooking = new BookingHistoryForWeb();
                        try
                        {
                            newBooking.Description = string.Format("WL - {0} {1}", i.RefIDtblKursTimeline.Kursnummer, i.RefIDtblKursTimeline.DisplayedKursName);
                        }
                        catch
                        {
                            newBooking.Description = string.Empty;
                        }
                        try
                        {
                            newBooking.FromDate = i.RefIDtblKursTimeline.GuidKursID.StartTime;
                        }
                        catch
                        {
                            newBooking.FromDate = DateTime.MinValue;
                        }
                        try
                        {
                            newBooking.ToDate = i.RefIDtblKursTimeline.GuidKursID.EndTime;
                        }
                        catch
                        {
                            newBooking.ToDate = DateTime.MinValue;
                        }
                        // A waiting-list entry counts as expired when its timeline status is
                        // Absolviert or Storniert; abgelaufen copies this value below.
                        if (i.RefIDtblKursTimeline.Status == buchungsStatus.Absolviert || i.RefIDtblKursTimeline.Status == buchungsStatus.Storniert)
                        {
                            newBooking.Expired = true;
                        }
                        else
                            newBooking.Expired = false;
                        try
                        {
                            newBooking.AutoIDNMKurseTeilnehmer = i.AutoIDNMKursTeilnehmer;
                        }
                        catch
                        {
                            newBooking.AutoIDNMKurseTeilnehmer = 0;
                        }
                        try
                        {
                            newBooking.repGuidNMKurseTeilnehmer = i.repGuid;
                        }
                        catch { }
                        try
                        {
                            newBooking.RefToTeilnehmer = i.RefIDtblTeilnehmer.TNID;
                        }
                        catch
                        {
                            newBooking.RefToTeilnehmer = 0;
                        }
                        try
                        {
                            // Waiting-list entries have no tariff booking, so they get the fixed
                            // value 9999 here instead of a loaded id, and AsDefinedByCourse is set
                            // to true.
                            newBooking.AutoIDNMTeilnehmerTarife = 9999;
                        }
                        catch
                        {
                            newBooking.AutoIDNMTeilnehmerTarife = 0;
                        }
                        try
                        {
                            newBooking.AsDefinedByCourse = true;
                        }
                        catch
                        {
                            newBooking.AsDefinedByCourse = false;
                        }

                        newBooking.CustomerName = i.RefIDtblTeilnehmer.DisplayNameFullTitels;
                        newBooking.WaitingList = true;
                        try
                        {
                            newBooking.repTnid = i.RefIDtblTeilnehmer.repGuid;
                        }
                        catch { }

                        // Kursnummer and name come from the timeline row. Dates, city, location,
                        // GUID and the webinar flag come from its parent course, GuidKursID.
                        newBooking.Kursnummer = i.RefIDtblKursTimeline.Kursnummer;
                        newBooking.DisplayedKursName = i.RefIDtblKursTimeline.DisplayedKursName;
                        newBooking.DurchMitgliedschaftAbgerechnet = false;
                        newBooking.Beschriftung = i.RefIDtblKursTimeline.Kursnummer + " " + i.RefIDtblKursTimeline.DisplayedKursName;
                        newBooking.Beschriftung_neu = string.Format("WL - {0} {1}", i.RefIDtblKursTimeline.Kursnummer, i.RefIDtblKursTimeline.DisplayedKursName);
                        newBooking.WaitingListidentifier = "zzzzzzzz";
                        newBooking.abgelaufen = newBooking.Expired;
                        newBooking.CustomerLanguage = i.RefIDtblTeilnehmer.CustomerLanguage;
                        newBooking.UID = i.RefIDtblKursTimeline.GuidKursID.KursIDReftblKursPool.repGuid;
                        newBooking.LocationCity = i.RefIDtblKursTimeline.GuidKursID.courseCity;
                        newBooking.Standortname = i.RefIDtblKursTimeline.GuidKursID.courseLocation;
                        newBooking.GuidKurs = i.RefIDtblKursTimeline.GuidKursID.GuidKursID.ToString();
                        try
                        {
                            // A failure here leaves TimesForCourses unset rather than dropping the
                            // entry.
                            newBooking.TimesForCourses = i.RefIDtblKursTimeline.StartTime.ToString("HH:mm") + " - " + i.RefIDtblKursTimeline.EndTime.ToString("HH:mm");
                        }
                        catch { }
                        // Unlike WrapSingleHistory, Product is "Webinar" here rather than
                        // "Online", and there is no switch to an after-webinar video.
                        if (i.RefIDtblKursTimeline.GuidKursID.IsWebinar)
                        {
                            newBooking.ProductType = ChannelSetsData.productTypes.Webinar;
                            newBooking.Product = "Webinar";
                            newBooking.Type = "Webinar";
                        }
                        else
                        {
                            newBooking.ProductType = ChannelSetsData.productTypes.Kurs;
                            newBooking.Product = "Präsenzseminar";
                            newBooking.Type = "Präsenzseminar";
                        }
                        if (!string.IsNullOrEmpty(i.RefIDtblKursTimeline.Kursnummer))
                        {
                            // Same five-character SeminarNr rule as in WrapSingleHistory.
                            if (i.RefIDtblKursTimeline.Kursnummer.Length > 5)
                                newBooking.SeminarNr = i.RefIDtblKursTimeline.Kursnummer.Substring(0, 5);
                            else
                                newBooking.SeminarNr = i.RefIDtblKursTimeline.Kursnummer;
                        }
                        dt.Add(newBooking);
                    }
                }
                
                return dt;
            }
            catch (Exception)
            {
                // A failure in loading or mapping discards every entry built so far.
                return null;
            }
        }
    }
}
