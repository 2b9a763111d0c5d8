/*
 * Turns XPO participant, course and tariff records into detached lists for display: web booking
 * histories (as BookingHistoryForWeb lists), the open waiting-list grid and location contacts (as
 * DataTables), and course leader and assistant pickers (as BindingLists). Each method runs its own
 * XPQuery or XPCollection against a Session and copies the fields it needs into the result. The
 * parameterless overloads use XpoDefault.Session, and the location-contact method always uses it.
 * Most outputs hold plain values only, but each courseLeader item keeps a reference to its
 * persistent tblTeilnehmer in Datensatz, so it stays tied to the session that loaded it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using AntiXSS;
using DevExpress.XtraEditors;
using Itenso.TimePeriod;
using System.Windows.Forms;
using K3Zahlungssystem.Mail;
using KursOrganizer.Shared.WebServices;
using DevExpress.Data.Filtering;
using Itenso.TimePeriod;
using MailBee.Mime;
using DataMailBee;
using DevExpress.XtraGrid.Columns;
using K3CommonControlsLibrary;
using K3Template.Mitgliedschaft;

namespace K3Daten
{
    public static partial class procHelper
    {
        /// <summary>
        /// Builds the booking history for the participant whose repGuid equals strRepID. It first
        /// adds the tariff-based entries, then one waiting-list entry per course. Any exception
        /// that reaches the outer catch makes the method return null rather than an empty or
        /// partial list, so callers must test for null.
        /// </summary>
        public static List<BookingHistoryForWeb> dtMapTarifHistoryForweb(int id, bool mitLetztemZahlbetrag, Session ses, IWin32Window window, string strRepID)
        {
            List<BookingHistoryForWeb> myResult = new List<BookingHistoryForWeb>();
            try
            {
                List<tblTarifeTeilnehmer> tarifeTeilnehmer = null;
                // The tariff rows come from LoadValuesForWebHistory, and WrapSingleHistory turns
                // each into one entry, kept in the order that method returns them.
                tarifeTeilnehmer = LoadValuesForWebHistory(ses, id, strRepID);
                var foundKurs = tarifeTeilnehmer.Select(x => x.AutoIDNMTeilnehmerTarife)
                    .Distinct();
                foreach (tblTarifeTeilnehmer dr in tarifeTeilnehmer)
                {
                    BookingHistoryForWeb newItem = WrapSingleHistory(dr);
                    myResult.Add(newItem);

                }

                // The three filters select link rows of this participant that point to a course
                // timeline and are flagged as waiting list. filterB excludes links without a
                // timeline, which the loop below dereferences on every entry.
                CriteriaOperator filterA = new BinaryOperator("RefIDtblTeilnehmer.repGuid", strRepID);
                CriteriaOperator filterB = CriteriaOperator.Parse("RefIDtblKursTimeline != ?", null);
                CriteriaOperator filterC = new BinaryOperator("WarteListe", true);
                // Sorting by BookingDate descending matters for the de-duplication below: the
                // first row seen for a course wins, so the most recent waiting-list booking
                // supplies the entry.
                XPCollection<tblNMKurseTeilnehmer> xpcKurse = new XPCollection<tblNMKurseTeilnehmer>(ses,
                    CriteriaOperator.And(filterA, filterB, filterC), new SortProperty("BookingDate", SortingDirection.Descending));
                // Distinct compares all four projected members, including the link's own
                // AutoIDNMKursTeilnehmer, so two bookings of the same course stay separate here;
                // merging them per course is done by dictGuids.
                var curses = xpcKurse.Select(c => new { c.RefIDtblKursTimeline, c.RefIDtblTeilnehmer, c.AutoIDNMKursTeilnehmer, c.repGuid }).Distinct();
                // Holds one key per emitted entry: the course GuidKursID as text followed by the
                // participant repGuid. Because the query already fixes the participant, this gives
                // at most one waiting-list entry per course.
                List<string> dictGuids = new List<string>();
                foreach (var c in curses)
                {
                    if (!dictGuids.Contains(c.RefIDtblKursTimeline.GuidKursID.GuidKursID.ToString() + c.RefIDtblTeilnehmer.repGuid))
                    {
                        dictGuids.Add(c.RefIDtblKursTimeline.GuidKursID.GuidKursID.ToString() + c.RefIDtblTeilnehmer.repGuid);
                        BookingHistoryForWeb newBookingHistory = new BookingHistoryForWeb();
                        try
                        {
                            // Waiting-list labels carry the "WL - " prefix; for example,
                            // Kursnummer "12345-B" and name "Yoga" give "WL - 12345-B Yoga", while
                            // Beschriftung below gets "12345-B Yoga" without the prefix.
                            newBookingHistory.Description = string.Format("WL - {0} {1}", c.RefIDtblKursTimeline.Kursnummer, c.RefIDtblKursTimeline.DisplayedKursName);
                        }
                        catch
                        {
                            newBookingHistory.Description = "";
                        }
                        try
                        {
                            newBookingHistory.FromDate = c.RefIDtblKursTimeline.StartTime;
                        }
                        catch
                        {
                            newBookingHistory.FromDate = System.DateTime.MinValue;
                        }
                        try
                        {
                            newBookingHistory.ToDate = c.RefIDtblKursTimeline.EndTime;
                        }
                        catch
                        {
                            newBookingHistory.ToDate = System.DateTime.MinValue;
                        }

                        // A waiting-list entry counts as expired only when its course timeline is
                        // cancelled (abgesagt) or finished (abgeschlossen); every other status
                        // leaves it active.
                        if (c.RefIDtblKursTimeline.Status == buchungsStatus.abgesagt || c.RefIDtblKursTimeline.Status == buchungsStatus.abgeschlossen)
                        {
                            newBookingHistory.Expired = true;
                        }
                        else
                            newBookingHistory.Expired = false;
                        try
                        {
                            newBookingHistory.AutoIDNMKurseTeilnehmer = c.AutoIDNMKursTeilnehmer;
                        }
                        catch
                        {
                            newBookingHistory.AutoIDNMKurseTeilnehmer = 0;
                        }
                        try
                        {
                            newBookingHistory.repGuidNMKurseTeilnehmer = c.repGuid;
                        }
                        catch
                        {

                        }
                        try
                        {
                            newBookingHistory.RefToTeilnehmer = c.RefIDtblTeilnehmer.TNID;
                        }
                        catch
                        {
                            newBookingHistory.RefToTeilnehmer = 0;
                        }
                        try
                        {
                            // Waiting-list entries carry the fixed value 9999 instead of an ID
                            // from a tariff row, and AsDefinedByCourse is set to true for all of
                            // them.
                            newBookingHistory.AutoIDNMTeilnehmerTarife = 9999;
                        }
                        catch
                        {
                            newBookingHistory.AutoIDNMTeilnehmerTarife = 0;
                        }
                        try
                        {
                            newBookingHistory.AsDefinedByCourse = true;
                        }
                        catch
                        {
                            newBookingHistory.AsDefinedByCourse = false;
                        }

                        // This and the assignments through GuidKursID below sit outside any inner
                        // try, so an exception here, for example from a missing participant or
                        // course reference, reaches the outer catch and the whole method returns
                        // null.
                        newBookingHistory.CustomerName = c.RefIDtblTeilnehmer.DisplayNameFullTitels;
                        newBookingHistory.WaitingList = true;

                        try
                        {
                            newBookingHistory.repTnid = c.RefIDtblTeilnehmer.repGuid;
                        }
                        catch
                        {

                        }
                        newBookingHistory.Kursnummer = c.RefIDtblKursTimeline.Kursnummer;
                        newBookingHistory.DisplayedKursName = c.RefIDtblKursTimeline.DisplayedKursName;
                        newBookingHistory.DurchMitgliedschaftAbgerechnet = false;
                        newBookingHistory.Beschriftung = string.Format("{0} {1}", c.RefIDtblKursTimeline.Kursnummer, c.RefIDtblKursTimeline.DisplayedKursName); ;
                        newBookingHistory.Beschriftung_neu = string.Format("WL - {0} {1}", c.RefIDtblKursTimeline.Kursnummer, c.RefIDtblKursTimeline.DisplayedKursName);
                        newBookingHistory.WaitingListidentifier = "zzzzzzzz";
                        // abgelaufen mirrors Expired, so both fields agree for waiting-list
                        // entries.
                        newBookingHistory.abgelaufen = newBookingHistory.Expired;
                        newBookingHistory.CustomerLanguage = c.RefIDtblTeilnehmer.CustomerLanguage;
                        // UID, city, location name and GuidKurs are read through the timeline's
                        // GuidKursID course object, and UID comes from its KursIDReftblKursPool
                        // record.
                        newBookingHistory.UID = c.RefIDtblKursTimeline.GuidKursID.KursIDReftblKursPool.repGuid;
                        newBookingHistory.LocationCity = c.RefIDtblKursTimeline.GuidKursID.courseCity;
                        newBookingHistory.Standortname = c.RefIDtblKursTimeline.GuidKursID.courseLocation;
                        newBookingHistory.GuidKurs = c.RefIDtblKursTimeline.GuidKursID.GuidKursID.ToString();

                        try
                        {
                            // Produces a time range such as "09:00 - 17:30" from the timeline's
                            // start and end; if that fails, TimesForCourses is left unset.
                            newBookingHistory.TimesForCourses = c.RefIDtblKursTimeline.StartTime.ToString("HH:mm") + " - " + c.RefIDtblKursTimeline.EndTime.ToString("HH:mm");
                        }
                        catch
                        {
                        }

                        // The course's IsWebinar flag alone decides between Webinar and the
                        // in-person product type, and Product and Type get the matching text.
                        if (c.RefIDtblKursTimeline.GuidKursID.IsWebinar)
                        {
                            newBookingHistory.ProductType = ChannelSetsData.productTypes.Webinar;
                            newBookingHistory.Product = "Webinar";
                            newBookingHistory.Type = "Webinar";
                        }
                        else
                        {
                            newBookingHistory.ProductType = ChannelSetsData.productTypes.Products;
                            newBookingHistory.Product = "Präsenzseminar";
                            newBookingHistory.Type = "Präsenzseminar";
                        }

                        // SeminarNr is the first five characters of Kursnummer: "12345-B" gives
                        // "12345", and "123" stays "123". A null or empty Kursnummer leaves
                        // SeminarNr unset.
                        if (!string.IsNullOrEmpty(c.RefIDtblKursTimeline.Kursnummer))
                        {
                            if (c.RefIDtblKursTimeline.Kursnummer.Length > 5)
                                newBookingHistory.SeminarNr = c.RefIDtblKursTimeline.Kursnummer.Substring(0, 5);
                            else
                                newBookingHistory.SeminarNr = c.RefIDtblKursTimeline.Kursnummer;
                        }

                        myResult.Add(newBookingHistory);
                    }
                }


            }
            catch (Exception ex)
            {
                // Any failure discards everything gathered so far, including the tariff entries
                // already added.
                myResult = null;
            }

            return myResult;
        }

        /// <summary>
        /// Builds the booking history of participant TNID id from that participant's tariff rows
        /// that have a linked course. It optionally adds the latest payment amount per entry.
        /// Unlike the other overload, this one does not turn errors into a null result.
        /// </summary>
        public static List<BookingHistoryForWeb> dtMapTarifHistoryForweb(int id, bool mitLetztemZahlbetrag, bool NurKursbuchungen, Session ses)
        {
            List<BookingHistoryForWeb> myResult = new List<BookingHistoryForWeb>();

            #region neu Linq
            XPQuery<tblTarifeTeilnehmer> tt = new XPQuery<tblTarifeTeilnehmer>(ses);
            // listKurse is a deferred query. Each enumeration, including the loop and the listIDs
            // projection, runs it against the session again.
            IEnumerable<tblTarifeTeilnehmer> listKurse = tt.Where(c => c.RefToTeilnehmer.TNID == id && c.GuidIDFromCourse != null);
            var listKurseIDs = listKurse.Select(x => x.GuidIDFromCourse).Distinct();
            var listIDs= listKurse.Select(x => x.AutoIDNMTeilnehmerTarife).Distinct();
            XPQuery<tblKursTimelineMainEntry> tl = new XPQuery<tblKursTimelineMainEntry>(ses);

            int i = 0;
            #endregion

            foreach (tblTarifeTeilnehmer dr in listKurse)
            {
                // Reload refreshes the object from the database, so values cached in the session
                // by earlier work do not leak into the history.
                ses.Reload(dr);
                BookingHistoryForWeb newBookingHistory = new BookingHistoryForWeb();

                #region neu Linq
                // Each field is copied in its own try, so a failing read falls back to "",
                // DateTime.MinValue, false or 0 for that field only, and the rest of the entry is
                // still filled.
                try
                {
                    newBookingHistory.Description = dr.Description;
                }
                catch
                {
                    newBookingHistory.Description = "";
                }
                try
                {
                    newBookingHistory.FromDate = dr.FromDate;
                }
                catch
                {
                    newBookingHistory.FromDate = System.DateTime.MinValue;
                }
                try
                {
                    newBookingHistory.ToDate = dr.ToDate;
                }
                catch
                {
                    newBookingHistory.ToDate = System.DateTime.MinValue;
                }
                try
                {
                    newBookingHistory.Expired = dr.Expired;
                }
                catch
                {
                    newBookingHistory.Expired = false;
                }
                try
                {
                    newBookingHistory.RefToTeilnehmer = dr.RefToTeilnehmer.TNID;
                }
                catch
                {
                    newBookingHistory.RefToTeilnehmer = 0;
                }
                try
                {
                    newBookingHistory.AutoIDNMTeilnehmerTarife = dr.AutoIDNMTeilnehmerTarife;
                }
                catch
                {
                    newBookingHistory.AutoIDNMTeilnehmerTarife = 0;
                }
                try
                {
                    newBookingHistory.AsDefinedByCourse = dr.RefIDToTarif.AsDefinedByCourse;
                }
                catch
                {
                    newBookingHistory.AsDefinedByCourse = false;
                }
                // ID is a running index in enumeration order: the first row gets 0, the second 1,
                // and so on.
                newBookingHistory.ID = i;

                // Course-linked rows are labelled "Kursnummer | DisplayedKursName" and typed as
                // in-person products.
                if (dr.GuidIDFromCourse != null)
                {
                    // If any course read in this block throws, the catch writes the deleted-course
                    // labels. Fields assigned before the exception, such as ProductType, Product
                    // and Type, keep their values.
                    try
                    {
                        newBookingHistory.ProductType = ChannelSetsData.productTypes.Products;
                        newBookingHistory.Product = "Präsenzseminar";
                        newBookingHistory.Type = "Präsenzseminar";
                        newBookingHistory.Kursnummer = dr.GuidIDFromCourse.Kursnummer;
                        newBookingHistory.DisplayedKursName = dr.GuidIDFromCourse.DisplayedKursName;
                        newBookingHistory.DurchMitgliedschaftAbgerechnet = dr.DurchMitgliedschaftAbgerechnet;
                        newBookingHistory.Beschriftung = string.Format("{0} | {1}", dr.GuidIDFromCourse.Kursnummer, dr.GuidIDFromCourse.DisplayedKursName);
                        newBookingHistory.Beschriftung_neu = string.Format("{0} | {1}", dr.GuidIDFromCourse.Kursnummer, dr.GuidIDFromCourse.DisplayedKursName);
                        newBookingHistory.abgelaufen = dr.Expired;
                        newBookingHistory.bestanden = (dr.passFailTest);
                        newBookingHistory.CustomerName = dr.participantName;
                        newBookingHistory.LocationCity = dr.GuidIDFromCourse.courseCity;
                        newBookingHistory.KursStatus = dr.GuidIDFromCourse.Status;
                        newBookingHistory.GuidKurs = dr.GuidIDFromCourse.GuidKursID.ToString();
                        try
                        {
                            // A course without a pool reference gets an empty UID instead of
                            // aborting the rest of the block.
                            newBookingHistory.UID = dr.GuidIDFromCourse.KursIDReftblKursPool.repGuid;
                        }
                        catch
                        {
                            newBookingHistory.UID = "";
                        }
                        #region "Seminarnummern"
                        // Same five-character cut as in the other overload: "98765X" gives
                        // SeminarNr "98765".
                        if (!string.IsNullOrEmpty(dr.GuidIDFromCourse.Kursnummer))
                        {
                            if (dr.GuidIDFromCourse.Kursnummer.Length > 5)
                                newBookingHistory.SeminarNr = dr.GuidIDFromCourse.Kursnummer.Substring(0, 5);
                            else
                                newBookingHistory.SeminarNr = dr.GuidIDFromCourse.Kursnummer;

                        }
                        #endregion
                    }
                    catch
                    {
                        // Fallback when the linked course can't be read: the tariff description
                        // plus " | gelöschter Kurs". For example, a tariff described as "Basis"
                        // gives "Basis | gelöschter Kurs".
                        newBookingHistory.Kursnummer = "";
                        newBookingHistory.DisplayedKursName = "";
                        newBookingHistory.DurchMitgliedschaftAbgerechnet = dr.DurchMitgliedschaftAbgerechnet;
                        newBookingHistory.Beschriftung = dr.RefIDToTarif.Description + " | gelöschter Kurs";
                        newBookingHistory.Beschriftung_neu = dr.RefIDToTarif.Description + " | gelöschter Kurs";
                        newBookingHistory.abgelaufen = dr.Expired;
                        newBookingHistory.bestanden = (dr.passFailTest);
                    }

                }
                else
                {
                    // Rows without a course are labelled with the tariff description alone and get
                    // empty course number and name.
                    newBookingHistory.Kursnummer = "";
                    newBookingHistory.DisplayedKursName = "";
                    newBookingHistory.DurchMitgliedschaftAbgerechnet = dr.DurchMitgliedschaftAbgerechnet;
                    newBookingHistory.Beschriftung = dr.RefIDToTarif.Description;
                    newBookingHistory.Beschriftung_neu = dr.RefIDToTarif.Description;
                    newBookingHistory.abgelaufen = dr.Expired;
                    newBookingHistory.bestanden = (dr.passFailTest);
                    //Webinar
                    if (dr.RefIDToTarif.UseExternalPageForProductLinking)
                    {
                        #region "Webinar"
                        // For tariffs linked to an external page, the URL is extended with an
                        // AuthCode query parameter built by GetVideoValidationCode for this row's
                        // repGuid. EscapeDataString percent-encodes reserved characters, so "+",
                        // "/" and "=" become %2B, %2F and %3D.
                        newBookingHistory.UseExternalLinking = true;
                        newBookingHistory.URL = dr.RefIDToTarif.ExternalPageForProductLinking;
                        string autCodeEscaped = Uri.EscapeDataString(HelperClassStreamHelper.GetVideoValidationCode((validationSource.Webinar), dr.repGuid, "", ses));
                        newBookingHistory.URLWithAuthParameter = newBookingHistory.URL + "?AuthCode=" + autCodeEscaped;
                        #endregion
                    }
                }
                // Storno is set only when the booking note contains " Kursbuchung annuliert" (with
                // the leading space) and Expired is true; either condition alone leaves it false.
                if (dr.Buchungsvermerk.Contains(" Kursbuchung annuliert") && (bool)dr.Expired)
                    newBookingHistory.Storno = true;
                else
                    newBookingHistory.Storno = false;
                // For training tariffs (Ausbildung), Beschriftung_neu is replaced after the
                // branches above, so "VK-" plus Description wins over any course label;
                // Description "Grundkurs" gives "VK-Grundkurs".
                if ((tblMitgliedschaft.tarifArt)(dr.tarifKind) == tblMitgliedschaft.tarifArt.Ausbildung)
                {
                    newBookingHistory.Beschriftung_neu = string.Format("{0}{1}", "VK-", dr.Description);
                }
                // Internal note and the last paid and unpaid invoices are copied for every entry,
                // whichever branch built the labels.
                newBookingHistory.InternalNote = dr.InternalNote;
                newBookingHistory.LastPaidInvoice =dr.LastPaidInvoice;
                newBookingHistory.LastUnpaidInvoice = dr.LastUnpaidInvoice;
                #endregion
                myResult.Add(newBookingHistory);
                i = i + 1;
            }

            // Only when requested, each entry gets the amount of its most recent payment date as
            // letzterVerkaufspreis.
            if (mitLetztemZahlbetrag)
            {
                XPQuery<tblCashTermine> xpqTermine = new XPQuery<tblCashTermine>(ses);
                // Loads the payment dates whose tariff link belongs to one of the
                // AutoIDNMTeilnehmerTarife values gathered from listKurse.
                IEnumerable<tblCashTermine> termine = xpqTermine.Where(c => listIDs.Contains(c.ReferenzTeilnehmerTarif.AutoIDNMTeilnehmerTarife));
                foreach (BookingHistoryForWeb dr in myResult) 
                {
                    // Matches payment dates to this entry by tariff ID; converting through
                    // ToString and Convert.ToInt32 yields the same integer, for example 42 becomes
                    // "42" and then 42 again.
                    var refTermine = termine.Where(x => x.ReferenzTeilnehmerTarif.AutoIDNMTeilnehmerTarife == Convert.ToInt32(dr.AutoIDNMTeilnehmerTarife.ToString()));
                    // Sorted by descending Ausfuehrungstermin, FirstOrDefault returns the latest
                    // payment date. An entry with no payment dates keeps its
                    // default letzterVerkaufspreis.
                    var sortTermine = refTermine.OrderByDescending(x => x.Ausfuehrungstermin);
                    // A failure while reading the latest payment is swallowed, and the loop goes
                    // on with the next entry.
                    try
                    {
                        var item = sortTermine.FirstOrDefault();
                        if (item != null)
                        {
                            dr.letzterVerkaufspreis = item.CashBetrag;
                        }
                    }
                    catch
                    {

                    }
                }
            }

            return myResult;
        }

        /// <summary>
        /// Convenience overload on XpoDefault.Session.
        /// </summary>
        public static DataTable dtMapQryWarteListe()
        {
            Session ses = XpoDefault.Session;
            return dtMapQryWarteListe(ses);
        }

        /// <summary>
        /// Lists course links that are on the waiting list or marked undecided (Unentschlossen) and
        /// not yet processed, one DataRow per distinct combination, with participant name fields
        /// and course identifiers for the transfer view.
        /// </summary>
        public static DataTable dtMapQryWarteListe(Session ses)
        {
            DataTable dtMap = new DataTable();
            if (!dtMap.Columns.Contains("TNID"))
            {
                dtMap.Columns.Add("TNID", typeof(System.Int32));
                dtMap.Columns.Add("Kursnummer", typeof(System.String));
                dtMap.Columns.Add("DisplayedKursName", typeof(System.String));
                dtMap.Columns.Add("Anrede", typeof(System.String));
                dtMap.Columns.Add("Vorname", typeof(System.String));
                dtMap.Columns.Add("Nachname", typeof(System.String));
                dtMap.Columns.Add("KursIDReftblKursPool", typeof(System.Int32));
                dtMap.Columns.Add("Unentschlossen", typeof(bool));
                dtMap.Columns.Add("WarteListe", typeof(bool));
                dtMap.Columns.Add("GuidKursID", typeof(string));
            }
            #region Abfrage Warteliste für Übernahme
            // The WarteListe and Unentschlossen flags are combined with OR, and
            // WarteListeProcessed must be false. Once a link is marked processed, it disappears
            // from this table.
            XPQuery<tblNMKurseTeilnehmer> tt = new XPQuery<tblNMKurseTeilnehmer>(ses);
            var datenSource =
                from c in tt
                where (c.WarteListe == true || c.Unentschlossen == true) && c.WarteListeProcessed == false
                select new { c.RefIDtblTeilnehmer, c.RefIDtblKursTimeline.Kursnummer, c.RefIDtblKursTimeline.DisplayedKursName, c.RefIDtblKursTimeline.KursIDReftblKursPool.IDKursPool, c.RefIDtblKursTimeline.GuidKursID, c.Unentschlossen, c.WarteListe };

            // Distinct compares all projected members: participant, course number and name, pool
            // ID, course object and both flags. Rows that agree on all of them collapse into one,
            // while the same participant and course with different flags stays twice.
            var fi = datenSource.Distinct();
            foreach (var q in fi)
            {
                DataRow newRow = dtMap.NewRow();
                newRow["TNID"] = q.RefIDtblTeilnehmer.TNID;
                newRow["Kursnummer"] = q.Kursnummer;
                newRow["DisplayedKursName"] = q.DisplayedKursName;
                newRow["Anrede"] = q.RefIDtblTeilnehmer.Anrede;
                newRow["Vorname"] = q.RefIDtblTeilnehmer.Vorname;
                newRow["Nachname"] = q.RefIDtblTeilnehmer.Nachname;
                newRow["KursIDReftblKursPool"] = q.IDKursPool;
                newRow["Unentschlossen"] = q.Unentschlossen;
                newRow["WarteListe"] = q.WarteListe;
                // The GuidKursID column stores the course's GuidKursID as text, read through the
                // projected course object.
                newRow["GuidKursID"] = q.GuidKursID.GuidKursID.ToString();
                dtMap.Rows.Add(newRow);
            }
            #endregion
            return dtMap;
        }

        /// <summary>
        /// Convenience overload on XpoDefault.Session.
        /// </summary>
        public static BindingList<courseLeader> dtMapqryKursleiter()
        {
            DevExpress.Xpo.Session ses = DevExpress.Xpo.XpoDefault.Session;
            return dtMapqryKursleiter(ses);
        }
        /// <summary>
        /// Lists every participant flagged as CourseLeader, mapped into courseLeader items for
        /// binding.
        /// </summary>
        public static BindingList<courseLeader> dtMapqryKursleiter(DevExpress.Xpo.Session ses)
        {
            var courseLeaders = new BindingList<courseLeader>();
            XPQuery<tblTeilnehmer> tt = new XPQuery<tblTeilnehmer>(ses);
            var kursleiter = from c in tt
                             where c.CourseLeader
                             select c;
            // Switching off ListChanged events during the fill avoids one notification per Add.
            courseLeaders.RaiseListChangedEvents = false;
            foreach (tblTeilnehmer tl in kursleiter)
            {
                courseLeader item = new courseLeader();
                item.DisplayName = tl.DisplayName;
                item.TNID = tl.TNID;
                item.PLZ = tl.getPLZ;
                item.Ort = tl.getCity;
                item.Qualifikationen = tl.Qualifikationen;
                item.ZusatzQualifikationen = tl.QualifikationenZusatz;
                // Datensatz keeps the persistent tblTeilnehmer itself, so work through it happens
                // in the session that loaded it.
                item.Datensatz = tl;
                item.ImWebAktivKursleiter = tl.imWebAktiv;
                courseLeaders.Add(item);
            }
            // Turning events back on raises no event by itself. The list is only returned
            // afterwards, so no binding exists yet that could miss the added items.
            courseLeaders.RaiseListChangedEvents = true;

            return courseLeaders;
        }
        public static BindingList<courseLeader> dtMapQryAssistenten()
        {
            DevExpress.Xpo.Session ses = DevExpress.Xpo.XpoDefault.Session;
            return dtMapQryAssistenten(ses);
        }
        /// <summary>
        /// Same mapping as the course leader list but filtered on the Assistent flag; a participant
        /// with both flags appears in both lists, and the field is still named
        /// ImWebAktivKursleiter.
        /// </summary>
        public static BindingList<courseLeader> dtMapQryAssistenten(DevExpress.Xpo.Session ses)
        {
            var courseLeaders = new BindingList<courseLeader>();
            XPQuery<tblTeilnehmer> tt = new XPQuery<tblTeilnehmer>(ses);
            var kursleiter = from c in tt
                             where c.Assistent
                             select c;
            courseLeaders.RaiseListChangedEvents = false;
            foreach (tblTeilnehmer tl in kursleiter)
            {
                courseLeader item = new courseLeader();
                item.DisplayName = tl.DisplayName;
                item.TNID = tl.TNID;
                item.PLZ = tl.getPLZ;
                item.Ort = tl.getCity;
                item.Qualifikationen = tl.Qualifikationen;
                item.ZusatzQualifikationen = tl.QualifikationenZusatz;
                item.Datensatz = tl;
                item.ImWebAktivKursleiter = tl.imWebAktiv;
                courseLeaders.Add(item);
            }
            courseLeaders.RaiseListChangedEvents = true;

            return courseLeaders;
        }
        /// <summary>
        /// Lists the contact persons linked to course location id, one DataRow per link with a
        /// loaded participant. It always queries XpoDefault.Session, so the results come from the
        /// default session's view of the data.
        /// </summary>
        public static DataTable dtMapQryAnsprechpartnerKursort(Int32 id)
        {
            DataTable dtMap = new DataTable();
            if (!dtMap.Columns.Contains("KursStandortID"))
            {
                dtMap.Columns.Add("KursStandortID", typeof(Int32));
                dtMap.Columns.Add("Standortname", typeof(string));
                dtMap.Columns.Add("Anrede", typeof(string));
                dtMap.Columns.Add("Vorname", typeof(string));
                dtMap.Columns.Add("Nachname", typeof(string));
                dtMap.Columns.Add("MultiplikatorBeschreibung", typeof(string));
                dtMap.Columns.Add("TNID", typeof(Int32));
                dtMap.Columns.Add("AutoIDNMStandortAnsprechpartner", typeof(Int32));
                dtMap.Columns.Add("getEMail", typeof(string));
                dtMap.Columns.Add("getPhoneBusiness", typeof(string));
            }

            // Selects the location-participant links whose location has KursStandortID equal to
            // id; an unknown id yields a table with columns but no rows.
            XPQuery<tblNMStandortTeilnehmer> ps = new XPQuery<tblNMStandortTeilnehmer>(XpoDefault.Session);
            var NMChangeContact =
            from c in ps
            where c.RefIDtblStandort.KursStandortID == id
            select c;

            foreach (tblNMStandortTeilnehmer r in NMChangeContact)
            {
                DataRow newRow = dtMap.NewRow();
                newRow["KursStandortID"] = r.RefIDtblStandort.KursStandortID;
                // A link without a loaded participant is skipped: its row was created by NewRow
                // but is never added, so it doesn't appear in the table.
                if (r.lodadedTeilnehmer != null)
                {
                    newRow["Standortname"] = r.RefIDtblStandort.Standortname;
                    newRow["Anrede"] = r.lodadedTeilnehmer?.Anrede;
                    newRow["Vorname"] = r.lodadedTeilnehmer?.Vorname;
                    newRow["Nachname"] = r.lodadedTeilnehmer?.Nachname;
                    newRow["MultiplikatorBeschreibung"] = r.lodadedTeilnehmer?.MultiplikatorBeschreibung;
                    newRow["TNID"] = r.lodadedTeilnehmer?.TNID;
                    // AutoIDNMStandortAnsprechpartner identifies the link row itself, while TNID
                    // identifies the contact person.
                    newRow["AutoIDNMStandortAnsprechpartner"] = r.AutoIDNMStandortAnsprechpartner;
                    newRow["getEMail"] = r.lodadedTeilnehmer?.getEMail;
                    newRow["getPhoneBusiness"] = r.lodadedTeilnehmer?.getPhoneBusiness;
                    dtMap.Rows.Add(newRow);
                }
            }
            return dtMap;
        }
    }
}
