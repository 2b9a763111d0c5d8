/*
 * Builds display rows describing a participant's bookings from XPO queries, keyed by the
 * participant id TNID. The UnitOfWork overload maps every tariff booking, can add the amount of
 * the latest cash date per booking, and then appends waitlist and interest course entries. It
 * returns null if anything throws. The Session overload maps only bookings tied to a course and
 * takes its dates from the course, and its exceptions reach the caller. The web variant wraps one
 * id in a list and delegates to the list-based overload using XPO's default session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using DevExpress.Xpo;
using K3DBAL;
using System.Windows.Forms;
using System.Security.Policy;
using DevExpress.Data.Filtering;
using Newtonsoft.Json;
using System.Net.NetworkInformation;
using Unidecode.NET;
using K3Spa.boModels;
using System.Runtime.InteropServices.ComTypes;
using Newtonsoft.Json.Linq;
using DevExpress.Utils.Web;
using System.Data.Common;
using K3DBAL.DAL;
using DevExpress.XtraGrid.Views.Printing.Native;
using DevExpress.Docs.Model;
using System.Security.Cryptography;
using MailBee.EWS;
using MailBee.DataServiceV2;
using K3Utils;
using DevExpress.XtraRichEdit.Model.History;


namespace K3Daten
{
    public static partial class procHelper
    {




        /// <summary>
        /// Returns null rather than an empty list when any step throws, so callers must tell a
        /// failed load from a participant without bookings.
        /// </summary>
        public static List<BookingHistory> dtMapTarifHistory(int id, bool mitLetztemZahlbetrag, DevExpress.Xpo.UnitOfWork ses, string window)
        {

            List<BookingHistory> retValue = new List<BookingHistory>();
            try
            {

                // x is a deferred query, and listIDs is only a query over it, not a materialized
                // list. Each enumeration, here and in the cash-date filter below, runs against the
                // database again.
                XPQuery<tblTarifeTeilnehmer> mQuery = new XPQuery<tblTarifeTeilnehmer>(ses);
                var x = mQuery.Where(c => c.RefToTeilnehmer.TNID == id);
                IEnumerable<int> listIDs = x.Select(x => x.AutoIDNMTeilnehmerTarife).Distinct();

                foreach (tblTarifeTeilnehmer s in x)
                {
                    // Reloading refreshes the booking from the database, so the row shows stored
                    // values rather than whatever this unit of work has cached.
                    ses.Reload(s);

                    BookingHistory dr = new BookingHistory();
                    // Each field is read in its own try, so a null reference such as
                    // RefToTeilnehmer or RefIDToTarif throws a NullReferenceException. That only
                    // sets the field to a default and does not drop the whole row.
                    try { dr.Description = s.Description; } catch { dr.Description = string.Empty; }
                    try { dr.FromDate = s.FromDate; } catch { dr.FromDate = DateTime.MinValue; }
                    try { dr.ToDate = s.ToDate; } catch { dr.ToDate = DateTime.MinValue; }
                    try { dr.Expired = s.Expired; } catch { dr.Expired = false; }
                    try { dr.RefToTeilnehmer = s.RefToTeilnehmer.TNID; } catch { dr.RefToTeilnehmer = 0; }
                    try { dr.AutoIDNMTeilnehmerTarife = s.AutoIDNMTeilnehmerTarife; } catch { dr.AutoIDNMTeilnehmerTarife = 0; }
                    try { dr.AsDefinedByCourse = s.RefIDToTarif.AsDefinedByCourse; } catch { dr.AsDefinedByCourse = false; }
                    dr.Contract = s;
                    dr.Chance = s.ContractsState;

                    // Bookings tied to a course get a label built from course number and name. If
                    // reading the course data throws, the catch labels the row from the booking
                    // description as a deleted course.
                    if (s.GuidIDFromCourse != null)
                    {
                        try
                        {
                            string sp = string.Empty;
                            // The template puts a space after the prefix. A cancelled course K12
                            // named Excel therefore becomes "GESTRICHEN  K12 | Excel" with two
                            // spaces, and an active one becomes " K12 | Excel" with a leading
                            // space.
                            if (s.GuidIDFromCourse.Status == buchungsStatus.Cancelled) { sp = "GESTRICHEN "; }
                            dr.Kursnummer = s.Kursnummer;
                            dr.DisplayedKursName = s.DisplayedKursName;
                            dr.DurchMitgliedschaftAbgerechnet = s.DurchMitgliedschaftAbgerechnet;
                            dr.Beschriftung = $"{sp} { s.Kursnummer} | {s.DisplayedKursName}";
                            dr.Beschriftung_neu = $"{sp} { s.Kursnummer} | {s.DisplayedKursName}";
                            dr.abgelaufen = s.Expired;
                            dr.bestanden = s.passFailTest;
                            dr.CustomerLanguage = s.CustomerLanguage;
                        }
                        catch
                        {
                            dr.Kursnummer = string.Empty;
                            dr.DisplayedKursName = string.Empty;
                            dr.DurchMitgliedschaftAbgerechnet = s.DurchMitgliedschaftAbgerechnet;
                            dr.Beschriftung = s.Description + " | gelöschter Kurs";
                            dr.Beschriftung_neu = s.Description + " | gelöschter Kurs";
                            dr.abgelaufen = s.Expired;
                            dr.bestanden = false;
                            dr.CustomerLanguage = s.CustomerLanguage;
                        }
                    }
                    else
                    {
                        dr.Kursnummer = string.Empty;
                        dr.DisplayedKursName = string.Empty;
                        dr.DurchMitgliedschaftAbgerechnet = s.DurchMitgliedschaftAbgerechnet;
                        dr.Beschriftung = s.Description;
                        dr.Beschriftung_neu = s.Description;
                        dr.abgelaufen = s.Expired;
                        dr.bestanden = s.passFailTest;
                        dr.CustomerLanguage = s.CustomerLanguage;
                    }
                    // Storno is set only for expired bookings whose note contains either the
                    // annulment or the Kursstorno phrase. An unexpired booking with such a note
                    // stays false.
                    if (s.Buchungsvermerk != null && (s.Buchungsvermerk.Contains(" Kursbuchung annuliert") || (s.Buchungsvermerk.Contains("Kursstorno"))) && s.Expired) dr.Storno = true; else dr.Storno = false;
                    // For credit-card tariffs the new label is the description, a space, then the
                    // label built above. Description "Karte" on course K12 Excel gives "Karte  K12
                    // | Excel".
                    if (s.tarifKind == tblMitgliedschaft.tarifArt.Creditcard)
                    {
                        string followingCourse = dr.Beschriftung_neu;
                        dr.Beschriftung_neu = $"{ s.Description} { followingCourse}";
                    }
                    // Voucher tariffs replace the new label with "VK-" followed by the
                    // description, discarding any course label.
                    if (s.tarifKind == tblMitgliedschaft.tarifArt.CertificateVoucher)
                    {
                        dr.Beschriftung_neu = $"{ "VK-"}{ s.Description}";
                    }



                    dr.BestaetigungBrief1 = s.anmeldungGenerated;
                    // InvoiceGenerated is true as soon as the booking has at least one cash date.
                    dr.InvoiceGenerated = s.gebuchteTarifeDesTeilnehmerCashTermine.Count == 0 ? false : true;

                    dr.InternalNote = s.InternalNote;
                    dr.LastPaidInvoice = s.LastPaidInvoice;
                    dr.LastUnpaidInvoice = s.LastUnpaidInvoice;


                    retValue.Add(dr);
                }

                // cx is narrowed to the cash dates of this participant's bookings. Each row then
                // filters it by its own booking id, which costs one database query per row.
                if (mitLetztemZahlbetrag)
                {

                    XPQuery<tblCashTermine> query = new XPQuery<tblCashTermine>(ses);
                    var cx = query.Where(c => listIDs.Contains(c.ReferenzTeilnehmerTarif.AutoIDNMTeilnehmerTarife));
                    foreach (BookingHistory dr in retValue)
                    {
                        var cy = cx.Where(x => x.ReferenzTeilnehmerTarif.AutoIDNMTeilnehmerTarife == Convert.ToInt32(dr.AutoIDNMTeilnehmerTarife));
                        // Sorted descending by Ausfuehrungstermin, so FirstOrDefault takes the cash
                        // date with the latest execution date. Entries without cash dates keep
                        // letzterVerkaufspreis unchanged.
                        var cz = cy.OrderByDescending(x => x.Ausfuehrungstermin);
                        // Failures while fetching the latest cash date are swallowed, so
                        // letzterVerkaufspreis simply stays unset for that row.
                        try
                        {
                            var cn = cz.FirstOrDefault();
                            if (cn != null)
                            {
                                dr.letzterVerkaufspreis = cn.CashBetrag;
                            }
                        }
                        catch { }
                    }
                }
                // This first pass takes waitlist or interest entries that carry a booking note.
                // The second pass below takes all such entries. Because both passes share the same
                // seen-list, an entry with a note wins over one without for the same course.
                XPQuery<tblNMKurseTeilnehmer> kurseQuery = new XPQuery<tblNMKurseTeilnehmer>(ses);
                var ckurs = kurseQuery.Where(c => c.RefIDtblTeilnehmer.TNID == id && (c.WarteListe == true || c.Unentschlossen == true) && !string.IsNullOrEmpty(c.UniqueNoteFromBooking)).Select(c => new
                {
                    RefIDtblKursTimeline = c.RefIDtblKursTimeline,
                    RefIDtblTeilnehmer = c.RefIDtblTeilnehmer,
                    Unentschlossen = c.Unentschlossen,
                    WarteListe = c.WarteListe,
                    UniqueNoteFromBooking = c.UniqueNoteFromBooking,
                    AutoIDNMKursTeilnehmer = c.AutoIDNMKursTeilnehmer
                }).Distinct();
                // Holds course GUIDs as strings. Only the first entry per course is added, even
                // when several timeline entries or both flags exist for it.
                List<string> hinzugefuegt = new List<string>();
                foreach (var q in ckurs)
                {
                    if (!hinzugefuegt.Contains(q.RefIDtblKursTimeline.GuidKursID.GuidKursID.ToString()))
                    {
                        hinzugefuegt.Add(q.RefIDtblKursTimeline.GuidKursID.GuidKursID.ToString());
                        BookingHistory dr = new BookingHistory();
                        // If both flags are set, Description ends up as the Interesse text because
                        // it is assigned second. The labels below use else-if, so they keep the WL
                        // text.
                        if (q.WarteListe == true)
                        {
                            try { dr.Description = $"WL - {q.RefIDtblKursTimeline.Kursnummer} {q.RefIDtblKursTimeline.DisplayedKursName}"; } catch { dr.Description = string.Empty; }
                        }
                        if (q.Unentschlossen == true)
                        {
                            try { dr.Description = $"Interesse - {q.RefIDtblKursTimeline.Kursnummer} {q.RefIDtblKursTimeline.DisplayedKursName}"; } catch { dr.Description = string.Empty; }
                        }
                        // FromDate comes from the timeline entry's start, but ToDate comes from
                        // the main course entry's end time.
                        try { dr.FromDate = q.RefIDtblKursTimeline.StartTime; } catch { dr.FromDate = DateTime.MinValue; }
                        try { dr.ToDate = q.RefIDtblKursTimeline.GuidKursID.EndTime; } catch { dr.ToDate = DateTime.MinValue; }
                        // These rows count as expired only when the timeline status is Finished or
                        // Cancelled. Every other status yields false.
                        if (q.RefIDtblKursTimeline.Status == buchungsStatus.Finished || q.RefIDtblKursTimeline.Status == buchungsStatus.Cancelled)
                        {
                            dr.Expired = true;
                        }
                        else dr.Expired = false;
                        try { dr.RefToTeilnehmer = q.RefIDtblTeilnehmer.TNID; } catch { dr.RefToTeilnehmer = 0; }
                        // 9999 is assigned here, but this pass later overwrites it with the
                        // course-participant id.
                        try { dr.AutoIDNMTeilnehmerTarife = 9999; } catch { dr.AutoIDNMTeilnehmerTarife = 0; }
                        try { dr.AsDefinedByCourse = true; } catch { dr.AsDefinedByCourse = false; }
                        dr.Kursnummer = q.RefIDtblKursTimeline.Kursnummer;
                        dr.DisplayedKursName = q.RefIDtblKursTimeline.DisplayedKursName;
                        dr.DurchMitgliedschaftAbgerechnet = false;
                        if (q.WarteListe == true)
                        {
                            dr.Beschriftung = $"WL - {q.RefIDtblKursTimeline.Kursnummer} {q.RefIDtblKursTimeline.DisplayedKursName}";
                            dr.Beschriftung_neu = $"WL - {q.RefIDtblKursTimeline.Kursnummer} {q.RefIDtblKursTimeline.DisplayedKursName}";
                        }
                        else if (q.Unentschlossen == true)
                        {
                            dr.Beschriftung = $"Interesse - {q.RefIDtblKursTimeline.Kursnummer} {q.RefIDtblKursTimeline.DisplayedKursName}";
                            dr.Beschriftung_neu = $"Interesse - {q.RefIDtblKursTimeline.Kursnummer} {q.RefIDtblKursTimeline.DisplayedKursName}";
                        }
                        dr.abgelaufen = dr.Expired;
                        // The language is taken from the participant record, because these rows
                        // have no tariff booking to supply it.
                        dr.CustomerLanguage = q.RefIDtblTeilnehmer.CustomerLanguage;
                        // This id comes from the course-participant table, not from the tariff
                        // table that fills the same field in tariff rows.
                        dr.AutoIDNMTeilnehmerTarife = q.AutoIDNMKursTeilnehmer;
                        // The booking note that qualified this entry for the first pass is exposed
                        // as the row's internal note.
                        dr.InternalNote = q.UniqueNoteFromBooking;
                        retValue.Add(dr);
                    }

                }
                // The second pass has no note filter. It adds waitlist or interest courses not
                // already added, and those rows keep 9999 as their booking id and have no internal
                // note.
                var ckurs2 = kurseQuery.Where(c => c.RefIDtblTeilnehmer.TNID == id && (c.WarteListe == true || c.Unentschlossen == true)).Select(c => new
                {
                    RefIDtblKursTimeline = c.RefIDtblKursTimeline,
                    RefIDtblTeilnehmer = c.RefIDtblTeilnehmer,
                    Unentschlossen = c.Unentschlossen,
                    WarteListe = c.WarteListe
                }).Distinct();
                foreach (var k in ckurs2)
                {
                    if (!hinzugefuegt.Contains(k.RefIDtblKursTimeline.GuidKursID.GuidKursID.ToString()))
                    {
                        hinzugefuegt.Add(k.RefIDtblKursTimeline.GuidKursID.GuidKursID.ToString());
                        BookingHistory dr = new BookingHistory();
                        if (k.WarteListe == true)
                        {
                            try { dr.Description = $"WL - {k.RefIDtblKursTimeline.Kursnummer} {k.RefIDtblKursTimeline.DisplayedKursName}"; } catch { dr.Description = string.Empty; }
                        }
                        if (k.Unentschlossen == true)
                        {
                            try { dr.Description = $"Interesse - {k.RefIDtblKursTimeline.Kursnummer} {k.RefIDtblKursTimeline.DisplayedKursName}"; } catch { dr.Description = string.Empty; }
                        }
                        try { dr.FromDate = k.RefIDtblKursTimeline.StartTime; } catch { dr.FromDate = DateTime.MinValue; }
                        try { dr.ToDate = k.RefIDtblKursTimeline.GuidKursID.EndTime; } catch { dr.ToDate = DateTime.MinValue; }
                        if (k.RefIDtblKursTimeline.Status == buchungsStatus.Finished || k.RefIDtblKursTimeline.Status == buchungsStatus.Cancelled)
                        {
                            dr.Expired = true;
                        }
                        else dr.Expired = false;
                        try { dr.RefToTeilnehmer = k.RefIDtblTeilnehmer.TNID; } catch { dr.RefToTeilnehmer = 0; }
                        try { dr.AutoIDNMTeilnehmerTarife = 9999; } catch { dr.AutoIDNMTeilnehmerTarife = 0; }
                        try { dr.AsDefinedByCourse = true; } catch { dr.AsDefinedByCourse = false; }
                        dr.Kursnummer = k.RefIDtblKursTimeline.Kursnummer;
                        dr.DisplayedKursName = k.RefIDtblKursTimeline.DisplayedKursName;
                        dr.DurchMitgliedschaftAbgerechnet = false;
                        if (k.WarteListe == true)
                        {
                            dr.Beschriftung = $"WL - {k.RefIDtblKursTimeline.Kursnummer} {k.RefIDtblKursTimeline.DisplayedKursName}";
                            dr.Beschriftung_neu = $"WL - {k.RefIDtblKursTimeline.Kursnummer} {k.RefIDtblKursTimeline.DisplayedKursName}";
                        }
                        else if (k.Unentschlossen == true)
                        {
                            dr.Beschriftung = $"Interesse - {k.RefIDtblKursTimeline.Kursnummer} {k.RefIDtblKursTimeline.DisplayedKursName}";
                            dr.Beschriftung_neu = $"Interesse - {k.RefIDtblKursTimeline.Kursnummer} {k.RefIDtblKursTimeline.DisplayedKursName}";
                        }
                        // abgelaufen mirrors the status-derived Expired flag, unlike tariff rows,
                        // which copy it from the booking.
                        dr.abgelaufen = dr.Expired;
                        dr.CustomerLanguage = k.RefIDtblTeilnehmer.CustomerLanguage;
                        retValue.Add(dr);
                    }

                }
                return retValue;
            }
            catch (Exception)
            {
                return null;
            }



        }
        /// <summary>
        /// Unlike the UnitOfWork overload, this one has no outer try, so exceptions reach the
        /// caller. It adds no waitlist or interest entries and no cancellation prefix, and it only
        /// considers bookings with a course reference.
        /// </summary>
        public static List<BookingHistory> dtMapTarifHistory(int id, bool mitLetztemZahlbetrag, bool NurKursbuchungen, Session ses)
        {

            List<BookingHistory> retValue = new List<BookingHistory>();
            XPQuery<tblTarifeTeilnehmer> mQuery = new XPQuery<tblTarifeTeilnehmer>(ses);
            IEnumerable<tblTarifeTeilnehmer> x = mQuery.Where(c => c.RefToTeilnehmer.TNID == id && c.GuidIDFromCourse != null);
            IEnumerable<tblKursTimelineMainEntry> refKurse = x.Select(x => x.GuidIDFromCourse).Distinct();
            IEnumerable<int> listIDs = x.Select(x => x.AutoIDNMTeilnehmerTarife).Distinct();
            XPQuery<tblKursTimelineMainEntry> kurseQuery = new XPQuery<tblKursTimelineMainEntry>(ses);


            // Each booking is reloaded and mapped with per-field fallbacks, as in the UnitOfWork
            // overload.
            foreach (tblTarifeTeilnehmer s in x)
            {
                ses.Reload(s);

                BookingHistory dr = new BookingHistory();
                try { dr.Description = s.Description; } catch { dr.Description = string.Empty; }
                try { dr.FromDate = s.FromDate; } catch { dr.FromDate = DateTime.MinValue; }
                try { dr.ToDate = s.ToDate; } catch { dr.ToDate = DateTime.MinValue; }
                try { dr.Expired = s.Expired; } catch { dr.Expired = false; }
                try { dr.RefToTeilnehmer = s.RefToTeilnehmer.TNID; } catch { dr.RefToTeilnehmer = 0; }
                try { dr.AutoIDNMTeilnehmerTarife = s.AutoIDNMTeilnehmerTarife; } catch { dr.AutoIDNMTeilnehmerTarife = 0; }
                try { dr.AsDefinedByCourse = s.RefIDToTarif.AsDefinedByCourse; } catch { dr.AsDefinedByCourse = false; }
                dr.Contract = s;
                dr.Chance = s.ContractsState;

                if (s.GuidIDFromCourse != null)
                {
                    try
                    {
                        dr.Kursnummer = s.GuidIDFromCourse.Kursnummer;
                        dr.DisplayedKursName = s.GuidIDFromCourse.DisplayedKursName;
                        dr.DurchMitgliedschaftAbgerechnet = s.DurchMitgliedschaftAbgerechnet;
                        // The label here has no leading space or cancellation prefix. K12 named
                        // Excel gives "K12 | Excel".
                        dr.Beschriftung = $"{s.GuidIDFromCourse.Kursnummer} | {s.GuidIDFromCourse.DisplayedKursName}";
                        dr.Beschriftung_neu = $"{s.GuidIDFromCourse.Kursnummer} | {s.GuidIDFromCourse.DisplayedKursName}";
                        dr.abgelaufen = s.Expired;
                        dr.bestanden = s.passFailTest;
                        dr.LocationCity = s.GuidIDFromCourse.courseCity;
                        // The course's start and end overwrite the booking's own dates read
                        // earlier in the loop.
                        try { dr.FromDate = s.GuidIDFromCourse.StartTime; } catch { dr.FromDate = DateTime.MinValue; }
                        try { dr.ToDate = s.GuidIDFromCourse.EndTime; } catch { dr.ToDate = DateTime.MinValue; }
                    }
                    catch
                    {
                        dr.Kursnummer = string.Empty;
                        dr.DisplayedKursName = string.Empty;
                        dr.DurchMitgliedschaftAbgerechnet = s.DurchMitgliedschaftAbgerechnet;
                        // The fallback label reads the tariff's description. If RefIDToTarif is
                        // null, this throws outside any handler in this method.
                        dr.Beschriftung = s.RefIDToTarif.Description + " | gelöschter Kurs";
                        dr.Beschriftung_neu = s.RefIDToTarif.Description + " | gelöschter Kurs";
                        dr.abgelaufen = s.Expired;
                        dr.bestanden = s.passFailTest;
                    }
                }
                else
                {
                    dr.Kursnummer = string.Empty;
                    dr.DisplayedKursName = string.Empty;
                    dr.DurchMitgliedschaftAbgerechnet = s.DurchMitgliedschaftAbgerechnet;
                    dr.Beschriftung = s.RefIDToTarif.Description;
                    dr.Beschriftung_neu = s.RefIDToTarif.Description;
                    dr.abgelaufen = s.Expired;
                    dr.bestanden = s.passFailTest;
                }
                // Only the annulment phrase marks a cancellation here. Kursstorno notes are not
                // checked in this overload.
                if (s.Buchungsvermerk != null && s.Buchungsvermerk.Contains(" Kursbuchung annuliert") && s.Expired) dr.Storno = true; else dr.Storno = false;
                // Only vouchers get a changed new label here, as "VK-" plus the description.
                // Credit-card tariffs keep the course label.
                if (s.tarifKind == tblMitgliedschaft.tarifArt.CertificateVoucher)
                {
                    dr.Beschriftung_neu = $"{ "VK-"}{ s.Description}";
                }
                
                dr.InternalNote = s.InternalNote;
                dr.LastPaidInvoice = s.LastPaidInvoice;
                dr.LastUnpaidInvoice = s.LastUnpaidInvoice;

                retValue.Add(dr);
            }

            // This optional pass works as in the UnitOfWork overload. Each row takes CashBetrag
            // from its cash date with the latest Ausfuehrungstermin, and rows without one keep
            // their price unset.
            if (mitLetztemZahlbetrag)
            {

                XPQuery<tblCashTermine> query = new XPQuery<tblCashTermine>(ses);
                var cx = query.Where(c => listIDs.Contains(c.ReferenzTeilnehmerTarif.AutoIDNMTeilnehmerTarife));
                foreach (BookingHistory dr in retValue)
                {
                    var cy = cx.Where(x => x.ReferenzTeilnehmerTarif.AutoIDNMTeilnehmerTarife == Convert.ToInt32(dr.AutoIDNMTeilnehmerTarife.ToString()));
                    var cz = cy.OrderByDescending(x => x.Ausfuehrungstermin);
                    try
                    {
                        var cn = cz.FirstOrDefault();
                        if (cn != null)
                        {
                            dr.letzterVerkaufspreis = cn.CashBetrag;
                        }
                    }
                    catch { }
                }
            }
            return retValue;
        }

        /// <summary>
        /// Wraps the single id in a list and calls the list-based overload with XpoDefault.Session,
        /// passing null as the final argument.
        /// </summary>
        public static List<BookingHistoryForWeb> dtMapTarifHistoryForweb(int id, bool mitLetztemZahlbetrag, System.Windows.Forms.IWin32Window window)
        {
            List<int> iid = new List<int>();
            iid.Add(id);
            List<BookingHistoryForWeb> backvalue = dtMapTarifHistoryForweb(iid, mitLetztemZahlbetrag, DevExpress.Xpo.XpoDefault.Session, window, null);
            return backvalue;
        }



    }
}
