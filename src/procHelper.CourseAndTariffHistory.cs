/*
 * Builds lookup and history views for one participant from an XPO session: a map from each course
 * GUID to one team-leader row, a DataTable of distinct course-history rows, and a list of
 * BookingHistory entries. dictMapKursleiter runs raw SQL and keys the rows by course GUID.
 * dtMapDistinctTeilnehmerHistory copies the rows returned by getQryDistinctKursHistory into fixed,
 * typed columns. dtMapTarifHistory merges three sources in order: the participant's tariffs,
 * optionally the latest payment amount per tariff, then waiting-list and interest course bookings,
 * with one entry per course. The overloads without a Session argument pass XpoDefault.Session to
 * the full versions.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using K3Daten.KursManagerSpace.K3DBALNamespace;

namespace K3Daten
{
    public static partial class procHelper
    {
        /// <summary>
        /// Returns one leader row per course GUID, taken from bookings whose Teamleiter flag is
        /// nonzero. The result comes from a raw SQL query copied into a DataTable and is then
        /// reduced to a dictionary. An empty result set gives an empty dictionary.
        /// </summary>
        public static Dictionary<string, DataRow> dictMapKursleiter(Session ses)
        {

            // Joins participants through tblNMKurseTeilnehmer to tblKursTimeline, so a leader
            // booked on several dates of one course can appear in several rows. DISTINCT removes
            // only rows that are identical in all six selected columns. The query has no ORDER BY,
            // so the database decides the row order.
            SelectedData selectedData = ses.ExecuteQuery(@"select distinct tblKursTimeline.GuidKursID AS GuidKursID,
                                           tblTeilnehmer.TNID AS TNID,
                                           tblTeilnehmer.Vorname AS Vorname,
                                           tblTeilnehmer.Nachname AS Nachname,
                                           tblTeilnehmer.Anrede AS Anrede,
                                           tblTeilnehmer.Gender AS Gender from 
(tblTeilnehmer join (tblKursTimeline join tblNMKurseTeilnehmer  on((tblKursTimeline.AutoIDKursDates = tblNMKurseTeilnehmer.RefIDtblKursTimeline))) on((tblTeilnehmer.TNID = tblNMKurseTeilnehmer.RefIDtblTeilnehmer)))   where     (tblNMKurseTeilnehmer.Teamleiter <> 0);");

            // The table is new, so the column check always passes and the seven columns are added
            // in this order. The loop below writes to them by position, and DisplayName is the
            // only column the query does not supply.
            DataTable tbl = new DataTable();
            if (!tbl.Columns.Contains("GuidKursID"))
            {
                tbl.Columns.Add("GuidKursID", typeof(string));
                tbl.Columns.Add("TNID", typeof(int));
                tbl.Columns.Add("Vorname", typeof(string));
                tbl.Columns.Add("Nachname", typeof(string));
                tbl.Columns.Add("Anrede", typeof(string));
                tbl.Columns.Add("Gender", typeof(string));
                tbl.Columns.Add("DisplayName", typeof(string));
            }

            // Only the first result set is read. Each value is copied by position in the order of
            // the SELECT list.
            foreach (SelectStatementResultRow row in selectedData.ResultSet[0].Rows)
            {
                DataRow dr = tbl.NewRow();
                // A null course GUID becomes an empty string. All such rows then share the key ""
                // and only the first of them survives the dictionary step.
                if (row.Values[0] != null) dr[0] = row.Values[0].ToString();
                else dr[0] = string.Empty;
                // TNID is parsed from its string form, so a null value is stored as 0. A value
                // that is not numeric raises an exception, which is not caught here.
                if (row.Values[1] != null) dr[1] = Convert.ToInt32(row.Values[1].ToString());
                else dr[1] = 0;
                if (row.Values[2] != null) dr[2] = row.Values[2].ToString();
                else dr[2] = string.Empty;
                if (row.Values[3] != null) dr[3] = row.Values[3].ToString();
                else dr[3] = string.Empty;
                if (row.Values[4] != null) dr[4] = row.Values[4].ToString();
                else dr[4] = string.Empty;
                if (row.Values[5] != null) dr[5] = row.Values[5].ToString();
                else dr[5] = string.Empty;
                // DisplayName is "Nachname, Vorname". For example, Nachname "Doe" and Vorname
                // "Jane" give "Doe, Jane". Empty parts leave the separator in place, so two empty
                // names give ", ".
                dr[6] = string.Format("{0}, {1}", dr[3], dr[2]);
                tbl.Rows.Add(dr);

            }

            // A course with several leaders keeps only the first row met in result order. Later
            // leaders for the same GUID are dropped.
            Dictionary<string, DataRow> dictKursleiter = new Dictionary<string, DataRow>();

            foreach (DataRow dr in tbl.Rows)
            {

                if (!dictKursleiter.ContainsKey(dr[0].ToString())) dictKursleiter.Add(dr[0].ToString(), dr);
            }

            return dictKursleiter;






        }
        /// <summary>
        /// Uses the default XPO session.
        /// </summary>
        public static DataTable dtMapDistinctTeilnehmerHistory(int id)
        {
            return dtMapDistinctTeilnehmerHistory(id, XpoDefault.Session);
        }

        /// <summary>
        /// Maps the result of getQryDistinctKursHistory for participant id into an 11-column table.
        /// Each row must carry at least ten values in the order that the columns below expect.
        /// </summary>
        public static DataTable dtMapDistinctTeilnehmerHistory(int id, Session ses)
        {
            DataTable dtStorno = new DataTable();

            // The table is new, so the columns are always added. Their order matters because every
            // row is filled by index.
            if (!dtStorno.Columns.Contains("GuidKursID"))
            {
                dtStorno.Columns.Add("GuidKursID", typeof(string));
                dtStorno.Columns.Add("Anrede", typeof(string));
                dtStorno.Columns.Add("Nachname", typeof(string));
                dtStorno.Columns.Add("Vorname", typeof(string));
                dtStorno.Columns.Add("Teamleiter", typeof(bool));
                dtStorno.Columns.Add("Teilnehmer", typeof(bool));
                dtStorno.Columns.Add("Assistent", typeof(bool));
                dtStorno.Columns.Add("Unentschlossen", typeof(bool));
                dtStorno.Columns.Add("TNID", typeof(int));
                dtStorno.Columns.Add("DisplayedKursName", typeof(string));
                dtStorno.Columns.Add("StartTime", typeof(DateTime));
            }


            // This is the only database call in this method. The rows are then copied one by one.
            SelectedData abfrageDistinctKurse = getQryDistinctKursHistory(ses, id);

            foreach (SelectStatementResultRow row in abfrageDistinctKurse.ResultSet[0].Rows)
            {

                DataRow drKursStorno = dtStorno.NewRow();

                // The course GUID is not guarded, so a null value here throws a
                // NullReferenceException to the caller.
                drKursStorno[0] = row.Values[0].ToString();

                // A null salutation, surname or given name makes ToString throw. The catch stores
                // an empty string instead.
                try
                {
                    drKursStorno[1] = row.Values[1].ToString();
                }
                catch
                {
                    drKursStorno[1] = string.Empty;
                }
                try
                {
                    drKursStorno[2] = row.Values[2].ToString();
                }
                catch
                {
                    drKursStorno[2] = string.Empty;
                }
                try
                {
                    drKursStorno[3] = row.Values[3].ToString();
                }
                catch
                {
                    drKursStorno[3] = string.Empty;
                }
                // The type of the four role flags is decided from column 4 alone, and that choice
                // is applied to columns 5 to 7 as well. Values whose text contains "true" or
                // "false" are stored as text in the bool columns. Any other text is treated as a
                // number.
                if (row.Values[4].ToString().ToLower().Contains("true") || row.Values[4].ToString().ToLower().Contains("false"))
                {
                    drKursStorno[4] = row.Values[4].ToString();
                    drKursStorno[5] = row.Values[5].ToString();
                    drKursStorno[6] = row.Values[6].ToString();
                    drKursStorno[7] = row.Values[7].ToString();
                }
                else
                {
                    // Numeric flags are parsed as Int16 and passed through ToBool. For example, a
                    // value 1 becomes "1", matches neither word, and goes to ToBool(1). A null or
                    // non-numeric value throws here and is not caught.
                    drKursStorno[4] = ToBool(Convert.ToInt16(row.Values[4].ToString()));
                    drKursStorno[5] = ToBool(Convert.ToInt16(row.Values[5].ToString()));
                    drKursStorno[6] = ToBool(Convert.ToInt16(row.Values[6].ToString()));
                    drKursStorno[7] = ToBool(Convert.ToInt16(row.Values[7].ToString()));
                }
                // The TNID must be present and numeric; otherwise the exception propagates.
                drKursStorno[8] = Convert.ToInt32(row.Values[8].ToString());
                // A null course name becomes an empty string.
                try
                {
                    drKursStorno[9] = row.Values[9].ToString();
                }
                catch
                {
                    drKursStorno[9] = string.Empty;
                }
                // StartTime is not read from the query. It is always DateTime.MinValue in this
                // table.
                drKursStorno[10] = DateTime.MinValue;
                dtStorno.Rows.Add(drKursStorno);

            }
           return dtStorno;
        }
        /// <summary>
        /// Uses the default XPO session and passes every argument through unchanged.
        /// </summary>
        public static List<BookingHistory> dtMapTarifHistory(int id, bool mitLetztemZahlbetrag, string window)
        {
            return dtMapTarifHistory(id, mitLetztemZahlbetrag, XpoDefault.Session, window);
        }

        /// <summary>
        /// Builds the booking history list in three stages: tariff rows, then optional last payment
        /// amounts for those rows, then waiting-list and interest course rows. Any exception not
        /// caught locally ends in the outer catch, and the method then returns null instead of a
        /// partial list.
        /// </summary>
        public static List<BookingHistory> dtMapTarifHistory(int id, bool mitLetztemZahlbetrag, Session ses, string window)
        {
            List<BookingHistory> dtTemp = new List<BookingHistory>();

            try
            {            

                #region Tarife
                // XPQuery is deferred. qry runs against the database each time it is enumerated,
                // here in the loop and again when listIDs is used.
                XPQuery<tblTarifeTeilnehmer> tarife = new XPQuery<tblTarifeTeilnehmer>(ses);

                IEnumerable<tblTarifeTeilnehmer> qry = from c in tarife where c.RefToTeilnehmer.TNID == id select c;

                // listIDs is also deferred. It is evaluated only inside the payment query below,
                // so it reflects the tariffs present at that time.
                var listIDs = qry.Select(x => x.AutoIDNMTeilnehmerTarife).Distinct();

                foreach (var tarif in qry)
                {

                    // Reload refreshes the object from the database, so the values copied below
                    // are the stored ones rather than values the session may still hold in memory.
                    ses.Reload(tarif);

                    BookingHistory dr = new BookingHistory();

                    #region Fillups

                    // Each property copy falls back to a neutral default if reading it throws: an
                    // empty string, DateTime.MinValue, false or 0.
                    try
                    {
                        dr.Description = tarif.Description;
                    }
                    catch
                    {
                        dr.Description = string.Empty;
                    }
                    try
                    {
                        dr.FromDate = tarif.FromDate;
                    }
                    catch
                    {
                        dr.FromDate = DateTime.MinValue;
                    }
                    try
                    {
                        dr.ToDate = tarif.ToDate;
                    }
                    catch
                    {
                        dr.ToDate = DateTime.MinValue;
                    }
                    try
                    {
                        dr.Expired = tarif.Expired;
                    }
                    catch
                    {
                        dr.Expired = false;
                    }

                    // A tariff without a participant reference throws on .TNID and gets 0.
                    try
                    {
                        dr.RefToTeilnehmer = tarif.RefToTeilnehmer.TNID;
                    }
                    catch
                    {
                        dr.RefToTeilnehmer = 0;
                    }

                    try
                    {
                        dr.AutoIDNMTeilnehmerTarife = tarif.AutoIDNMTeilnehmerTarife;
                    }
                    catch
                    {
                        dr.AutoIDNMTeilnehmerTarife = 0;
                    }

                    // A missing RefIDToTarif makes AsDefinedByCourse false.
                    try
                    {
                        dr.AsDefinedByCourse = tarif.RefIDToTarif.AsDefinedByCourse;
                    }
                    catch
                    {
                        dr.AsDefinedByCourse = false;
                    }

                    // The tariff object itself is kept on the entry alongside the copied values.
                    dr.Contract = tarif;
                    dr.Chance = tarif.ContractsState;

                    // Labels depend on whether the tariff is linked to a course. With a course,
                    // the label is built from the course number and name. If reading any course
                    // value throws, the catch builds a label marked as a deleted course.
                    if (tarif.GuidIDFromCourse != null)
                    {
                        try
                        {
                            string strVerstrichen = string.Empty;

                            // A struck course gets the prefix "GESTRICHEN ". Because the format
                            // also puts a space after {0}, course 101 "Basis" gives "GESTRICHEN
                            // 101 | Basis". A course that is not struck gives " 101 | Basis", with
                            // a leading space.
                            if (tarif.GuidIDFromCourse.Status == buchungsStatus.Gestrichen) strVerstrichen = "GESTRICHEN ";

                            dr.Kursnummer = tarif.Kursnummer;
                            dr.DisplayedKursName = tarif.DisplayedKursName;
                            dr.DurchMitgliedschaftAbgerechnet = tarif.DurchMitgliedschaftAbgerechnet;
                            dr.Beschriftung = string.Format("{0} {1} | {2}", strVerstrichen, tarif.Kursnummer, tarif.DisplayedKursName);
                            dr.Beschriftung_neu = string.Format("{0} {1} | {2}", strVerstrichen, tarif.Kursnummer, tarif.DisplayedKursName);
                            dr.abgelaufen = tarif.Expired;
                            dr.bestanden = tarif.passFailTest;
                            dr.CustomerLanguage = tarif.CustomerLanguage;

                        }
                        catch
                        {
                            // Reached when reading the course data throws. The label becomes the
                            // description plus " | gelöschter Kurs", and bestanden is forced to
                            // false.
                            dr.Kursnummer = string.Empty;
                            dr.DisplayedKursName = string.Empty;
                            dr.DurchMitgliedschaftAbgerechnet = tarif.DurchMitgliedschaftAbgerechnet;
                            dr.Beschriftung = tarif.Description + " | gelöschter Kurs";
                            dr.Beschriftung_neu = tarif.Description + " | gelöschter Kurs";
                            dr.abgelaufen = tarif.Expired;
                            dr.bestanden = false;
                            dr.CustomerLanguage = tarif.CustomerLanguage;
                        }
                    }
                    else
                    {
                        // Without a linked course, both labels are just the tariff description.
                        dr.Kursnummer = string.Empty;
                        dr.DisplayedKursName = string.Empty;
                        dr.DurchMitgliedschaftAbgerechnet = tarif.DurchMitgliedschaftAbgerechnet;
                        dr.Beschriftung = tarif.Description;
                        dr.Beschriftung_neu = tarif.Description;
                        dr.abgelaufen = tarif.Expired;
                        dr.bestanden = tarif.passFailTest;
                        dr.CustomerLanguage = tarif.CustomerLanguage;
                    }
                    // Storno is set only when the tariff has expired and its note contains one of
                    // the two phrases. The first phrase includes its leading space, so the match
                    // needs that space before "Kursbuchung".
                    if (tarif.Buchungsvermerk != null && (tarif.Buchungsvermerk.Contains(" Kursbuchung annuliert") || tarif.Buchungsvermerk.Contains("Kursstorno")) && tarif.Expired)
                        dr.Storno = true;
                    else
                        dr.Storno = false;

                    // For a special course, the description is put in front of the new label. For
                    // example, description "Extra" and label " 101 | Basis" give "Extra  101 |
                    // Basis".
                    if (tarif.tarifKind == tblMitgliedschaft.tarifArt.Sonderkurs)
                    {
                        string str1 = dr.Beschriftung_neu;
                        dr.Beschriftung_neu = string.Format("{0} {1}", tarif.Description, str1);
                    }

                    // This runs after the special-course step and replaces the new label
                    // completely with "VK-" plus the description. Beschriftung keeps its earlier
                    // value.
                    if (tarif.tarifKind == tblMitgliedschaft.tarifArt.ownKindOfTarif)
                    {
                        dr.Beschriftung_neu = string.Format("{0}{1}", "VK-", tarif.Description);
                    }
                    dr.BestaetigungBrief1 = tarif.anmeldungGenerated;
                    // InvoiceGenerated is true as soon as the tariff has at least one payment
                    // entry.
                    dr.InvoiceGenerated = tarif.gebuchteTarifeDesTeilnehmerCashTermine.Count == 0 ? false : true;
                    dr.InternalNote = tarif.InternalNote;
                    dr.LastPaidInvoice = tarif.LastPaidInvoice;
                    dr.LastUnpaidInvoice = tarif.LastUnpaidInvoice;
                    #endregion


                    dtTemp.Add(dr);
                }
                #endregion

                // Only the tariff rows already in dtTemp get a last price, because the course rows
                // are added after this block.
                if (mitLetztemZahlbetrag)
                {
                    XPQuery<tblCashTermine> xpLastBets = new XPQuery<tblCashTermine>(ses);
                    // This query filters payments to the participant's tariff IDs. Like listIDs,
                    // it runs only when enumerated inside the loop.
                    IEnumerable<tblCashTermine> cboLastChash = from c in xpLastBets where listIDs.Contains(c.ReferenzTeilnehmerTarif.AutoIDNMTeilnehmerTarife) select c;
                    //Merge & assign 
                    foreach (var dr in dtTemp)
                    {
                        // A separate query runs for each tariff entry, picking only the payments
                        // of that tariff.
                        var qryLastBets = from x in cboLastChash where x.ReferenzTeilnehmerTarif.AutoIDNMTeilnehmerTarife == dr.AutoIDNMTeilnehmerTarife select x;

                        // Descending order by Ausfuehrungstermin, so FirstOrDefault picks the
                        // payment date that comes latest, and that amount is stored as
                        // letzterVerkaufspreis.
                        var reihung = from x in qryLastBets orderby x.Ausfuehrungstermin descending select x;
                        try
                        {
                            // FirstOrDefault returns null when the tariff has no payments. In that
                            // case letzterVerkaufspreis keeps its default value.
                            tblCashTermine cash = reihung.FirstOrDefault();
                            if (cash != null)
                            {
                                dr.letzterVerkaufspreis = cash.CashBetrag;
                            }
                        }
                        catch
                        {
                            // A failing payment lookup skips only that entry. The other entries
                            // still get their amounts.
                            continue;
                        }
                    }

                }

                #region Kurse
                // The course bookings of the participant supply the entries for waiting lists
                // (WarteListe) and expressed interest (Unentschlossen).
                XPQuery<tblNMKurseTeilnehmer> kurse = new XPQuery<tblNMKurseTeilnehmer>(ses);

                // This first pass takes only bookings that carry a non-empty booking note. Courses
                // handled here are recorded, so the second pass does not add them again.
                var cbo = from c in kurse where c.RefIDtblTeilnehmer.TNID == id &&  (c.WarteListe == true || c.Unentschlossen) && c.UniqueNoteFromBooking != null && c.UniqueNoteFromBooking != "" select c;

                // The projection includes the booking ID, so Distinct can still return several
                // bookings for the same course. The GUID list below reduces them to one entry per
                // course.
                var cboWaitList = from c in cbo
                                  select new
                                  {
                                      c.RefIDtblKursTimeline,
                                      c.RefIDtblTeilnehmer,
                                      c.Unentschlossen,
                                      c.WarteListe,
                                      c.UniqueNoteFromBooking,
                                      c.AutoIDNMKursTeilnehmer
                                  };
                var qryWaitList = cboWaitList.Distinct();

                // Holds the course GUIDs already added as entries. It is shared by both passes, so
                // a course appears at most once and the first booking found for it wins.
                List<string> guidKursID = new List<string>();
                foreach (var row in qryWaitList)
                {
                    // A booking whose timeline or course is missing throws here. That exception is
                    // not caught locally, so the whole method returns null.
                    if (!guidKursID.Contains(row.RefIDtblKursTimeline.GuidKursID.GuidKursID.ToString()))
                    {
                        guidKursID.Add(row.RefIDtblKursTimeline.GuidKursID.GuidKursID.ToString());

                        BookingHistory dr = new BookingHistory();

                        // Unentschlossen is checked after WarteListe. When both flags are set, the
                        // "Interesse" text is the one kept in Description.
                        if (row.WarteListe)
                        {
                            try
                            {
                                dr.Description = string.Format("WL - {0} {1}", row.RefIDtblKursTimeline.Kursnummer, row.RefIDtblKursTimeline.DisplayedKursName);
                            }
                            catch
                            {
                                dr.Description = string.Empty;
                            }
                        }
                        if (row.Unentschlossen)
                        {
                            try
                            {
                                dr.Description = string.Format("Interesse - {0} {1}", row.RefIDtblKursTimeline.Kursnummer, row.RefIDtblKursTimeline.DisplayedKursName);
                            }
                            catch
                            {
                                dr.Description = string.Empty;
                            }
                        }
                        try
                        {
                            dr.FromDate = row.RefIDtblKursTimeline.StartTime;
                        }
                        catch
                        {
                            dr.FromDate = DateTime.MinValue;
                        }
                        try
                        {
                            dr.ToDate = row.RefIDtblKursTimeline.GuidKursID.EndTime;
                        }
                        catch
                        {
                            dr.ToDate = DateTime.MinValue;
                        }
                        // A timeline marked Abgeschlossen or Gestrichen counts as expired; every
                        // other status does not.
                        if (row.RefIDtblKursTimeline.Status == buchungsStatus.Abgeschlossen || row.RefIDtblKursTimeline.Status == buchungsStatus.Gestrichen)
                        {
                            dr.Expired = true;
                        }
                        else dr.Expired = false;

                        try
                        {
                            dr.RefToTeilnehmer = row.RefIDtblTeilnehmer.TNID;
                        }
                        catch
                        {
                            dr.RefToTeilnehmer = 0;
                        }
                        try
                        {
                            // The value 9999 stays only for entries from the second pass. This
                            // pass replaces it further down with the course booking's own ID.
                            dr.AutoIDNMTeilnehmerTarife = 9999;
                        }
                        catch
                        {
                            dr.AutoIDNMTeilnehmerTarife = 0;
                        }
                        try
                        {
                            dr.AsDefinedByCourse = true;
                        }
                        catch
                        {
                            dr.AsDefinedByCourse = false;
                        }

                        // These reads are not guarded. A failure here reaches the outer catch, and
                        // the method then returns null.
                        dr.Kursnummer = row.RefIDtblKursTimeline.Kursnummer;
                        dr.DisplayedKursName = row.RefIDtblKursTimeline.DisplayedKursName;
                       
                        dr.DurchMitgliedschaftAbgerechnet = false;
                        // For the label, WarteListe takes precedence through the else-if. When
                        // both flags are set, Beschriftung therefore shows "WL" while Description
                        // shows "Interesse".
                        if (row.WarteListe)
                        {
                            dr.Beschriftung = string.Format("WL - {0} {1}", row.RefIDtblKursTimeline.Kursnummer, row.RefIDtblKursTimeline.DisplayedKursName);
                            dr.Beschriftung_neu = string.Format("WL - {0} {1}", row.RefIDtblKursTimeline.Kursnummer, row.RefIDtblKursTimeline.DisplayedKursName);
                        }
                        else if (row.Unentschlossen)
                        {
                            dr.Beschriftung = string.Format("Interesse - {0} {1}", row.RefIDtblKursTimeline.Kursnummer, row.RefIDtblKursTimeline.DisplayedKursName);
                            dr.Beschriftung_neu = string.Format("Interesse - {0} {1}", row.RefIDtblKursTimeline.Kursnummer, row.RefIDtblKursTimeline.DisplayedKursName);
                        }
                        
                        // abgelaufen mirrors the status-based Expired value. Course entries are
                        // not given a Storno value here.
                        dr.abgelaufen = dr.Expired;                    
                        // Course entries take the language from the participant, while tariff
                        // entries take it from the tariff.
                        dr.CustomerLanguage = row.RefIDtblTeilnehmer.CustomerLanguage;
                        // This overwrites 9999 with the ID of the course booking. Tariff IDs and
                        // course-booking IDs therefore share this field.
                        dr.AutoIDNMTeilnehmerTarife = row.AutoIDNMKursTeilnehmer;
                        // Only first-pass entries carry the booking note. Second-pass entries
                        // leave InternalNote unset.
                        dr.InternalNote = row.UniqueNoteFromBooking;
                        dtTemp.Add(dr);
                    }
                }

                
                // The second pass drops the note condition. Through the shared GUID list it adds
                // only the waiting-list or interest courses that the first pass did not add.
                var cbo2 = from c in kurse where c.RefIDtblTeilnehmer.TNID == id && (c.WarteListe == true || c.Unentschlossen)  select c;
                var cbo2New = from c in cbo2
                                  select new
                                  {
                                      c.RefIDtblKursTimeline,
                                      c.RefIDtblTeilnehmer,
                                      c.Unentschlossen,
                                      c.WarteListe
                                  };
                // Without the booking ID in the projection, bookings with equal course,
                // participant and flags collapse into one row before the GUID check.
                var qry2 = cbo2New.Distinct();
               
                foreach (var row in qry2)
                {
                    

                    if (!guidKursID.Contains(row.RefIDtblKursTimeline.GuidKursID.GuidKursID.ToString()))
                    {
                        guidKursID.Add(row.RefIDtblKursTimeline.GuidKursID.GuidKursID.ToString());
                        BookingHistory dr = new BookingHistory();

                        if (row.WarteListe)
                        {
                            try
                            {
                                dr.Description = string.Format("WL - {0} {1}", row.RefIDtblKursTimeline.Kursnummer, row.RefIDtblKursTimeline.DisplayedKursName);
                            }
                            catch
                            {
                                dr.Description = string.Empty;
                            }
                        }
                        if (row.Unentschlossen)
                        {
                            try
                            {
                                dr.Description = string.Format("Interesse - {0} {1}", row.RefIDtblKursTimeline.Kursnummer, row.RefIDtblKursTimeline.DisplayedKursName);
                            }
                            catch
                            {
                                dr.Description = string.Empty;
                            }
                        }
                        try
                        {
                            dr.FromDate = row.RefIDtblKursTimeline.StartTime;
                        }
                        catch
                        {
                            dr.FromDate = DateTime.MinValue;
                        }
                        try
                        {
                            dr.ToDate = row.RefIDtblKursTimeline.GuidKursID.EndTime;
                        }
                        catch
                        {
                            dr.ToDate = DateTime.MinValue;
                        }
                        if (row.RefIDtblKursTimeline.Status == buchungsStatus.Abgeschlossen || row.RefIDtblKursTimeline.Status == buchungsStatus.Gestrichen)
                        {
                            dr.Expired = true;
                        }
                        else dr.Expired = false;

                        try
                        {
                            dr.RefToTeilnehmer = row.RefIDtblTeilnehmer.TNID;
                        }
                        catch
                        {
                            dr.RefToTeilnehmer = 0;
                        }
                        try
                        {
                            // Second-pass entries keep 9999 as their ID, because nothing later in
                            // this pass replaces it.
                            dr.AutoIDNMTeilnehmerTarife = 9999;
                        }
                        catch
                        {
                            dr.AutoIDNMTeilnehmerTarife = 0;
                        }
                        try
                        {
                            dr.AsDefinedByCourse = true;
                        }
                        catch
                        {
                            dr.AsDefinedByCourse = false;
                        }

                        dr.Kursnummer = row.RefIDtblKursTimeline.Kursnummer;
                        dr.DisplayedKursName = row.RefIDtblKursTimeline.DisplayedKursName;
                        
                        dr.DurchMitgliedschaftAbgerechnet = false;
                        if (row.WarteListe)
                        {
                            dr.Beschriftung = string.Format("WL - {0} {1}", row.RefIDtblKursTimeline.Kursnummer, row.RefIDtblKursTimeline.DisplayedKursName);
                            dr.Beschriftung_neu = string.Format("WL - {0} {1}", row.RefIDtblKursTimeline.Kursnummer, row.RefIDtblKursTimeline.DisplayedKursName);
                        }
                        else if (row.Unentschlossen)
                        {
                            dr.Beschriftung = string.Format("Interesse - {0} {1}", row.RefIDtblKursTimeline.Kursnummer, row.RefIDtblKursTimeline.DisplayedKursName);
                            dr.Beschriftung_neu = string.Format("Interesse - {0} {1}", row.RefIDtblKursTimeline.Kursnummer, row.RefIDtblKursTimeline.DisplayedKursName);
                        }
                        
                        dr.abgelaufen = dr.Expired;
                        dr.CustomerLanguage = row.RefIDtblTeilnehmer.CustomerLanguage;
                        // Entries are appended in a fixed order: tariffs first, then noted course
                        // bookings, then the remaining ones. The list is not sorted afterwards.
                        dtTemp.Add(dr);
                    }




                }


                #endregion Kurse 
                // The list can be empty when the participant has no tariffs and no matching course
                // bookings.
                return dtTemp;
            }
            catch (Exception ex)
            {
                // Any failure not caught inside the steps above discards all collected entries.
                // Callers must therefore handle a null return.
                return null;
            }
        }
    }
}
