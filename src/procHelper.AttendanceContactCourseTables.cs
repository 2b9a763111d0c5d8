/*
 * Builds ADO.NET DataTables for attendance counts, contact details and course staff and dates from
 * XPO data. Some mappers read SelectedData rows by position from a query or stored procedure, and
 * others iterate XPQuery results over persistent objects. Each mapper creates a fresh table, adds
 * a fixed set of columns, then copies every source row into a new DataRow. Nulls are mostly
 * replaced by 0, an empty string, false or DBNull. Overloads without a Session forward to
 * XpoDefault.Session. Numeric flags become booleans through ToBool, and the attendance mapper
 * resolves course or tariff records through dbLookUp while it fills rows.
 */
using DevExpress.Xpo;
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Xpo.DB;
using DevExpress.Data.Filtering;

namespace K3Daten
{
    public static partial class procHelper
    {
        /// <summary>
        /// Reads the attendance count query on the default session and returns one row per result
        /// row that passes the index-9 filter. AnzahlvonAnwesend is not taken from the query but
        /// filled with the course's timeline entry count. Produktbezeichnung comes either from the
        /// course or from the participant's tariff. The schema differs from the Session overload,
        /// so callers cannot swap one for the other.
        /// </summary>
        public static System.Data.DataTable dtMapCountAnwesenheitAbwesenheit()
        {

            // Caches the timeline entry count per course object for this call only. When the
            // lookup yields a key already present, the stored count is reused instead of
            // enumerating the timeline again.
            Dictionary<tblKursTimelineMainEntry, int> internalCount = new Dictionary<tblKursTimelineMainEntry, int>();
            System.Data.DataTable dataTable = new System.Data.DataTable();

            // The table was just created, so this check never finds the column and the block
            // always runs. Column order matters because the loop below writes several values by
            // index.
            if (!dataTable.Columns.Contains("RefIDtblTeilnehmer"))
            {
                dataTable.Columns.Add("RefIDtblTeilnehmer", typeof(int));
                dataTable.Columns.Add("SummevonAnwesend", typeof(int));
                dataTable.Columns.Add("AnzahlvonAnwesend", typeof(int));
                dataTable.Columns.Add("Anrede", typeof(string));
                dataTable.Columns.Add("Vorname", typeof(string));
                dataTable.Columns.Add("Nachname", typeof(string));
                dataTable.Columns.Add("GuidIDKurs", typeof(string));
                dataTable.Columns.Add("BenoetigteZertifikatsTage", typeof(int));
                dataTable.Columns.Add("mitZertifikatAbgerechnet", typeof(bool));
                dataTable.Columns.Add("AutoIDNMTeilnehmerTarife", typeof(int));
                dataTable.Columns.Add("Produktbezeichnung", typeof(string));
            }

            // Result values are read by position. Index 9 is used only as a filter, index 2 is
            // never read, and index 8 feeds AutoIDNMTeilnehmerTarife (column 9) rather than column
            // 8.
            SelectedData sel = getqryCountAnwesenheitAbwesenheit(XpoDefault.Session);

            foreach (SelectStatementResultRow row in sel.ResultSet[0].Rows)
            {
                // Rows whose value at index 9 is null, or whose text contains "annu" in any letter
                // case, are dropped entirely. For example, text "XANNUX" lowercases to "xannux",
                // contains "annu" and is skipped.
                if (((object[])row.Values)[9] != null && !((object[])row.Values)[9].ToString().ToLower().Contains("annu"))
                {
                    System.Data.DataRow dataRow = dataTable.NewRow();

                    // Numeric values go through ToString and Convert.ToInt32, so the query must
                    // return text that parses as a whole number; null becomes 0.
                    if (((object[])row.Values)[0] != null)
                        dataRow[0] = Convert.ToInt32(((object[])row.Values)[0].ToString());
                    else
                        dataRow[0] = 0;

                    if (((object[])row.Values)[1] != null)
                        dataRow[1] = Convert.ToInt32(((object[])row.Values)[1].ToString());
                    else
                        dataRow[1] = 0;

                    if (((object[])row.Values)[3] != null)
                        dataRow[3] = ((object[])row.Values)[3].ToString();
                    else
                        dataRow[3] = string.Empty;

                    if (((object[])row.Values)[4] != null)
                        dataRow[4] = ((object[])row.Values)[4].ToString();
                    else
                        dataRow[4] = string.Empty;

                    if (((object[])row.Values)[5] != null)
                        dataRow[5] = ((object[])row.Values)[5].ToString();
                    else
                        dataRow[5] = string.Empty;

                    if (((object[])row.Values)[6] != null)
                        dataRow[6] = ((object[])row.Values)[6].ToString();
                    else
                        dataRow[6] = string.Empty;

                    if (((object[])row.Values)[7] != null)
                        dataRow[7] = Convert.ToInt32(((object[])row.Values)[7].ToString());
                    else
                        dataRow[7] = 0;

                    // mitZertifikatAbgerechnet is always false in this overload; no source value
                    // sets it.
                    dataRow[8] = false;

                    if (((object[])row.Values)[8] != null)
                        dataRow["AutoIDNMTeilnehmerTarife"] = Convert.ToInt32(((object[])row.Values)[8].ToString());
                    else
                        dataRow["AutoIDNMTeilnehmerTarife"] = 0;


                    // A GUID text longer than ten characters selects the course branch. Anything
                    // shorter, including the empty string written for a null value, falls to the
                    // tariff branch keyed by AutoIDNMTeilnehmerTarife.
                    if (dataRow["GuidIDKurs"].ToString().Length > 10)
                    {
                        // The course entry is looked up by the GUID text; a null result is handled
                        // in the else branch below.
                        tblKursTimelineMainEntry kurs = dbLookUp.getMaintimelineByGuid(dataRow["GuidIDKurs"].ToString());

                        if (kurs != null)
                        {

                            int anzahlAnw = 0;

                            // Example: Kursnummer 12 and Kursname "Basis" give "12 - Basis".
                            dataRow["Produktbezeichnung"] = string.Format("{0} - {1}", kurs.Kursnummer, kurs.Kursname);

                            if (!internalCount.ContainsKey(kurs))
                            {
                                // Count() enumerates the course's whole timeline collection, which
                                // is why the result is cached per course.
                                anzahlAnw = kurs.KursTimeLine.Count();
                                internalCount.Add(kurs, anzahlAnw);
                            }
                            else
                            {
                                // The key is known to be present here, so TryGetValue always sets
                                // anzahlAnw from the cache.
                                internalCount.TryGetValue(kurs, out anzahlAnw);
                            }

                            dataRow["AnzahlvonAnwesend"] = anzahlAnw;
                        }
                        else
                        {
                            // When the GUID is long enough but no course is found, the row is
                            // still kept, with an empty product text and a count of 0.
                            dataRow["Produktbezeichnung"] = string.Empty;
                            dataRow["AnzahlvonAnwesend"] = 0;
                        }
                    }
                    else
                    {
                        // The tariff ID is passed as text, so a value that was null and written as
                        // 0 is looked up as "0".
                        tblTarifeTeilnehmer tarif = dbLookUp.getTarifByID(dataRow["AutoIDNMTeilnehmerTarife"].ToString());

                        // Example: description "Abo" and contract 57 give "Abo Vertragsnummer:
                        // 57".
                        dataRow["Produktbezeichnung"] = string.Format("{0} Vertragsnummer: {1}", tarif.RefIDToTarif.Description, tarif.AutoIDNMTeilnehmerTarife);
                    }

                    // Only rows that passed the index-9 filter reach the table, in query order.
                    dataTable.Rows.Add(dataRow);
                }
            }




            return dataTable;
        }

        /// <summary>
        /// Reads a different query (getqryCountRENumb) and maps its first eleven values straight
        /// into columns 0 to 10, with no filtering and no lookups. Unlike the parameterless
        /// overload, AnzahlvonAnwesend comes from the query, and two boolean columns are filled
        /// from numeric flags.
        /// </summary>
        public static System.Data.DataTable dtMapCountAnwesenheitAbwesenheit(Session ses)
        {
            System.Data.DataTable dataTable = new System.Data.DataTable();

            if (!dataTable.Columns.Contains("RefIDtblTeilnehmer"))
            {
                dataTable.Columns.Add("RefIDtblTeilnehmer", typeof(int));
                dataTable.Columns.Add("SummevonAnwesend", typeof(int));
                dataTable.Columns.Add("AnzahlvonAnwesend", typeof(int));
                dataTable.Columns.Add("Anrede", typeof(string));
                dataTable.Columns.Add("Vorname", typeof(string));
                dataTable.Columns.Add("Nachname", typeof(string));
                dataTable.Columns.Add("GuidIDKurs", typeof(string));
                dataTable.Columns.Add("BenoetigteZertifikatsTage", typeof(int));
                dataTable.Columns.Add("mitTarifVerrechnet", typeof(bool));
                dataTable.Columns.Add("mitZertifikatAbgerechnet", typeof(bool));
                dataTable.Columns.Add("AutoIDNMTeilnehmerTarife", typeof(int));
            }

            // Each result row must carry at least eleven values. Index 8 maps to
            // mitTarifVerrechnet and index 9 to mitZertifikatAbgerechnet.
            SelectedData sel = getqryCountRENumb(ses);

            foreach (SelectStatementResultRow row in sel.ResultSet[0].Rows)
            {
                System.Data.DataRow dataRow = dataTable.NewRow();

                if (((object[])row.Values)[0] != null)
                    dataRow[0] = Convert.ToInt32(((object[])row.Values)[0].ToString());
                else
                    dataRow[0] = 0;

                if (((object[])row.Values)[1] != null)
                    dataRow[1] = Convert.ToInt32(((object[])row.Values)[1].ToString());
                else
                    dataRow[1] = 0;

                if (((object[])row.Values)[2] != null)
                    dataRow[2] = Convert.ToInt32(((object[])row.Values)[2].ToString());
                else
                    dataRow[2] = 0;

                if (((object[])row.Values)[3] != null)
                    dataRow[3] = ((object[])row.Values)[3].ToString();
                else
                    dataRow[3] = string.Empty;

                if (((object[])row.Values)[4] != null)
                    dataRow[4] = ((object[])row.Values)[4].ToString();
                else
                    dataRow[4] = string.Empty;

                if (((object[])row.Values)[5] != null)
                    dataRow[5] = ((object[])row.Values)[5].ToString();
                else
                    dataRow[5] = string.Empty;

                if (((object[])row.Values)[6] != null)
                    dataRow[6] = ((object[])row.Values)[6].ToString();
                else
                    dataRow[6] = string.Empty;

                if (((object[])row.Values)[7] != null)
                    dataRow[7] = Convert.ToInt32(((object[])row.Values)[7].ToString());
                else
                    dataRow[7] = 0;

                // Flags are parsed from their text as Int16 and passed to ToBool, so numeric text
                // is expected. "0" gives false, any other number such as "1" or "-1" gives true,
                // and null gives false.
                if (((object[])row.Values)[8] != null)
                    dataRow[8] = ToBool(Convert.ToInt16(((object[])row.Values)[8].ToString()));
                else
                    dataRow[8] = false;

                if (((object[])row.Values)[9] != null)
                    dataRow[9] = ToBool(Convert.ToInt16(((object[])row.Values)[9].ToString()));
                else
                    dataRow[9] = false;

                if (((object[])row.Values)[10] != null)
                    dataRow[10] = Convert.ToInt32(((object[])row.Values)[10].ToString());
                else
                    dataRow[10] = 0;

                // Every result row produces a table row, so the row count equals the query's row
                // count.
                dataTable.Rows.Add(dataRow);
            }

            return dataTable;
        }

        #region ContactDetails

        /// <summary>
        /// Forwards to the Session overload using XpoDefault.Session.
        /// </summary>
        public static System.Data.DataTable dtMapqryGetContactDetails(int id)
        {
            return dtMapqryGetContactDetails(XpoDefault.Session, id);
        }

        /// <summary>
        /// Returns one row per contact detail record whose referenced participant has TNID equal to
        /// id. No match yields an empty table that still has its three columns.
        /// </summary>
        public static System.Data.DataTable dtMapqryGetContactDetails(Session ses, int id)
        {
            System.Data.DataTable dataTable = new System.Data.DataTable();

            if (!dataTable.Columns.Contains("methodName"))
            {
                dataTable.Columns.Add("RefTotblTeilnehmerCD", typeof(int));
                dataTable.Columns.Add("methodName", typeof(string));
                dataTable.Columns.Add("itemContent", typeof(string));
            }

            XPQuery<tblContactDetails> qry = new XPQuery<tblContactDetails>(ses);
            // XPO evaluates this filter when the foreach below enumerates it, not at this line.
            IEnumerable<tblContactDetails> allTNid = qry.Where(c => c.RefTotblTeilnehmerCD.TNID == id);

            System.Data.DataRow dataRow;

            foreach (tblContactDetails cd in allTNid)
            {
                dataRow = dataTable.NewRow();

                // The participant column is filled from the argument rather than from the record;
                // the filter makes the two equal.
                dataRow[0] = id;

                // Null and empty method names both become empty strings, so the column never holds
                // DBNull.
                if (!string.IsNullOrEmpty(cd.methodName))
                    dataRow[1] = cd.methodName;
                else
                    dataRow[1] = string.Empty;

                if (!string.IsNullOrEmpty(cd.itemContent))
                    dataRow[2] = cd.itemContent;
                else
                    dataRow[2] = string.Empty;

                dataTable.Rows.Add(dataRow);
            }

            return dataTable;
        }

        /// <summary>
        /// Get all Reference Contact Details by participant id
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static System.Data.DataTable dtMapqryGetReferenceContactDetails(int id)
        {
            return dtMapqryGetReferenceContactDetails(XpoDefault.Session, id);
        }

        /// <summary>
        /// Same purpose as dtMapqryGetContactDetails, but it uses SQL that joins participants to
        /// their contact details. It also adds Reference, the names and TNID to every row.
        /// </summary>
        public static System.Data.DataTable dtMapqryGetReferenceContactDetails(Session ses, int id)
        {
            System.Data.DataTable dataTable = new System.Data.DataTable();

            if (!dataTable.Columns.Contains("methodName"))
            {
                dataTable.Columns.Add("Reference", typeof(int));
                dataTable.Columns.Add("Nachname", typeof(string));
                dataTable.Columns.Add("Vorname", typeof(string));
                dataTable.Columns.Add("TNID", typeof(int));
                dataTable.Columns.Add("methodName", typeof(string));
                dataTable.Columns.Add("itemContent", typeof(string));
            }

            // id is an int, so formatting it into the SQL yields only digits. Because of the INNER
            // JOIN, a participant without contact details returns no rows at all, not a row with
            // empty contact fields.
            SelectedData sel = ses.ExecuteQuery(string.Format(@"SELECT tblTeilnehmer.Reference,
                                                                                                                        tblTeilnehmer.Nachname,
                                                                                                                        tblTeilnehmer.Vorname,
                                                                                                                        tblTeilnehmer.TNID,
                                                                                                                        tblContactDetails.methodName,
                                                                                                                        tblContactDetails.itemContent
                                                                                                                FROM tblTeilnehmer
                                                                                                                INNER JOIN tblContactDetails ON tblTeilnehmer.TNID = tblContactDetails.RefTotblTeilnehmerCD
                                                                                                                WHERE tblTeilnehmer.TNID = {0}", id));




            // Values are mapped in SELECT order. Reference and TNID must parse as integers; a null
            // number becomes 0 and null text becomes empty.
            foreach (SelectStatementResultRow row in sel.ResultSet[0].Rows)
            {
                System.Data.DataRow dataRow = dataTable.NewRow();

                if (((object[])row.Values)[0] != null)
                    dataRow[0] = Convert.ToInt32(((object[])row.Values)[0].ToString());
                else
                    dataRow[0] = 0;

                if (((object[])row.Values)[1] != null)
                    dataRow[1] = ((object[])row.Values)[1].ToString();
                else
                    dataRow[1] = string.Empty;

                if (((object[])row.Values)[2] != null)
                    dataRow[2] = ((object[])row.Values)[2].ToString();
                else
                    dataRow[2] = string.Empty;

                if (((object[])row.Values)[3] != null)
                    dataRow[3] = Convert.ToInt32(((object[])row.Values)[3].ToString());
                else
                    dataRow[3] = 0;

                if (((object[])row.Values)[4] != null)
                    dataRow[4] = ((object[])row.Values)[4].ToString();
                else
                    dataRow[4] = string.Empty;

                if (((object[])row.Values)[5] != null)
                {

                    dataRow[5] = ((object[])row.Values)[5].ToString();
                }
                else
                    dataRow[5] = string.Empty;

                dataTable.Rows.Add(dataRow);

            }

            return dataTable;
        }

        #endregion

        /// <summary>
        /// Forwards to the Session overload using XpoDefault.Session.
        /// </summary>
        public static System.Data.DataTable dtMapqryKursDates(string guid)
        {
            return dtMapqryKursDates(XpoDefault.Session, guid);
        }

        /// <summary>
        /// Lists the timeline dates of one course, one row per entry with the course GUID text,
        /// start time and status, sorted by StartTime ascending.
        /// </summary>
        public static System.Data.DataTable dtMapqryKursDates(Session ses, string guid)
        {
            System.Data.DataTable dataTable = new System.Data.DataTable();

            // The checked name is never added to this table, but on a new table the check fails
            // anyway, so the columns are always added.
            if (!dataTable.Columns.Contains("methodName"))
            {
                dataTable.Columns.Add("GuidKursID", typeof(string));
                dataTable.Columns.Add("StartTime", typeof(DateTime));
                dataTable.Columns.Add("Status", typeof(int));
            }

            XPQuery<tblKursTimeline> qry = new XPQuery<tblKursTimeline>(ses);
            // The course key is compared as the text of its GUID, so guid must match that text
            // form exactly, including letter case and separators.
            IEnumerable<tblKursTimeline> allTNid = qry.Where(c => c.GuidKursID.GuidKursID.ToString() == guid).OrderBy(c => c.StartTime);

            System.Data.DataRow dataRow;

            foreach (tblKursTimeline cd in allTNid)
            {
                dataRow = dataTable.NewRow();

                dataRow[0] = cd.GuidKursID.GuidKursID.ToString();
                dataRow[1] = cd.StartTime;
                dataRow[2] = cd.Status;

                dataTable.Rows.Add(dataRow);
            }

            return dataTable;
        }

        /// <summary>
        /// Lists the people returned for one course along with course start, displayed name, room
        /// and location. The data comes from a stored procedure, or from inline SQL when that call
        /// throws.
        /// </summary>
        public static System.Data.DataTable dtMapqryKursBasisdatenMitTeamleiter(Session ses, string guid)
        {

            System.Data.DataTable dataTable = new System.Data.DataTable();

            if (!dataTable.Columns.Contains("Vorname"))
            {
                dataTable.Columns.Add("Vorname", typeof(string));
                dataTable.Columns.Add("Nachname", typeof(string));
                dataTable.Columns.Add("Teamleiter", typeof(bool));
                dataTable.Columns.Add("StartTime", typeof(DateTime));
                dataTable.Columns.Add("DisplayedKursName", typeof(string));
                dataTable.Columns.Add("Raum", typeof(string));
                dataTable.Columns.Add("Standortname", typeof(string));
                dataTable.Columns.Add("GuidIDKurs", typeof(string));
                dataTable.Columns.Add("Assistent", typeof(bool));
            }

            SelectedData sel = null;


            try
            {
                // The procedure receives guid as its only parameter; its result must list columns
                // in the same order as the table schema.
                sel = ses.ExecuteSproc("qryKursbasisdatenMitTeamleaderUndAssistenten", new OperandValue[] { guid });
            }
            catch
            {
                // Any exception from the procedure call switches to this query. It selects only
                // eight columns, with no Assistent value, and keeps only entries whose Teamleiter
                // flag is nonzero. Quotes in guid are doubled, so a'b becomes 'a''b' inside the
                // literal, and a null guid becomes an empty literal.
                sel = ses.ExecuteQuery(string.Format(@"SELECT DISTINCT  tblTeilnehmer.Vorname,
                                                                                                 tblTeilnehmer.Nachname,
                                                                                                 tblNMKurseTeilnehmer.Teamleiter,
                                                                                                 tblKursTimelineMainEntry.StartTime,
                                                                                                 tblKursTimelineMainEntry.DisplayedKursName,
                                                                                                 tblKursortDetails.Raum,
                                                                                                 tblKursstandorte.Standortname,
                                                                                                 tblNMKurseTeilnehmer.GuidIDKurs
                                                                                                 FROM tblTeilnehmer
                                                                                                 INNER JOIN ((tblKursstandorte
                                                                                                 INNER JOIN tblKursortDetails ON tblKursstandorte.KursStandortID =
                                                                                                 tblKursortDetails.refTotblKurstandorte)
                                                                                                 INNER JOIN (tblKursTimelineMainEntry
                                                                                                 INNER JOIN tblNMKurseTeilnehmer ON tblKursTimelineMainEntry.GuidKursID =
                                                                                                 tblNMKurseTeilnehmer.GuidIDKurs) ON (
                                                                                                 tblKursortDetails.IDtblStandortDetails =
                                                                                                 tblKursTimelineMainEntry.KursRaumID) )
                                                                                                 
                                       ON tblTeilnehmer.TNID =
                                                                                                 tblNMKurseTeilnehmer.RefIDtblTeilnehmer
                                                                                                 WHERE tblNMKurseTeilnehmer.Teamleiter <> 0 AND
                                                                                                 tblNMKurseTeilnehmer.GuidIDKurs = '{0}';", (guid ?? string.Empty).Replace("'", "''")));


            }







            // Values are read by position from whichever source ran, so both sources must deliver
            // Vorname first and the optional Assistent flag ninth.
            foreach (SelectStatementResultRow row in sel.ResultSet[0].Rows)
            {
                System.Data.DataRow dataRow = dataTable.NewRow();

                if (((object[])row.Values)[0] != null)
                    dataRow[0] = ((object[])row.Values)[0].ToString();
                else
                    dataRow[0] = string.Empty;

                if (((object[])row.Values)[1] != null)
                    dataRow[1] = ((object[])row.Values)[1].ToString();
                else
                    dataRow[1] = string.Empty;

                // Teamleiter may arrive with text "True" or "False", or as a number. Text
                // containing true or false is stored as a string and converted by the bool column;
                // any other text is parsed as Int16 and passed to ToBool.
                if (((object[])row.Values)[2] != null)
                {
                    //wenn value = true or false
                    if (((object[])row.Values)[2].ToString().ToLower().Contains("true") ||
                        ((object[])row.Values)[2].ToString().ToLower().Contains("false"))
                        dataRow[2] = ((object[])row.Values)[2].ToString();
                    else
                    {
                        dataRow[2] = ToBool(Convert.ToInt16(((object[])row.Values)[2].ToString()));
                    }


                }
                else
                    dataRow[2] = false;

                // The start time is parsed from its text, so the parse follows the current
                // culture. Null becomes DBNull, since a DateTime column has no empty-string value.
                if (((object[])row.Values)[3] != null)
                    dataRow[3] = Convert.ToDateTime(((object[])row.Values)[3].ToString());
                else
                    dataRow[3] = DBNull.Value;

                if (((object[])row.Values)[4] != null)
                    dataRow[4] = ((object[])row.Values)[4].ToString();
                else
                    dataRow[4] = string.Empty;

                if (((object[])row.Values)[5] != null)
                    dataRow[5] = ((object[])row.Values)[5].ToString();
                else
                    dataRow[5] = string.Empty;


                if (((object[])row.Values)[6] != null)
                    dataRow[6] = ((object[])row.Values)[6].ToString();
                else
                    dataRow[6] = string.Empty;

                if (((object[])row.Values)[7] != null)
                    dataRow[7] = ((object[])row.Values)[7].ToString();
                else
                    dataRow[7] = string.Empty;

                // After the fallback query each row holds only eight values, so reading index 8
                // throws and this catch sets Assistent to false. Any other conversion error for
                // that flag also ends as false.
                try
                {

                    if (((object[])row.Values)[8] != null)
                    {
                        if (((object[])row.Values)[8].ToString().ToLower().Contains("true") ||
                       ((object[])row.Values)[8].ToString().ToLower().Contains("false"))
                            dataRow[8] = ((object[])row.Values)[8].ToString();
                        else
                            dataRow[8] = ToBool(Convert.ToInt16(((object[])row.Values)[8].ToString()));
                    }
                    else
                        dataRow[8] = false;
                }
                catch
                {
                    dataRow[8] = false;
                }

                dataTable.Rows.Add(dataRow);
            }

            return dataTable;
        }

        /// <summary>
        /// Lists the distinct team leaders and assistants of a course whose entries start on or
        /// after the given date. It is built from XPO objects rather than from SQL.
        /// </summary>
        public static System.Data.DataTable dtMapqryKursBasisdatenMitTeamleiterAbDatum(Session ses, string guid,
            DateTime dateTime)
        {
            System.Data.DataTable dataTable = new System.Data.DataTable();

            if (!dataTable.Columns.Contains("Vorname"))
            {
                dataTable.Columns.Add("Vorname", typeof(string));
                dataTable.Columns.Add("Nachname", typeof(string));
                dataTable.Columns.Add("Teamleiter", typeof(bool));
                dataTable.Columns.Add("StartTime", typeof(DateTime));
                dataTable.Columns.Add("DisplayedKursName", typeof(string));
                dataTable.Columns.Add("Raum", typeof(string));
                dataTable.Columns.Add("Standortname", typeof(string));
                dataTable.Columns.Add("GuidIDKurs", typeof(string));
                dataTable.Columns.Add("Assistent", typeof(bool));
            }



            XPQuery<tblNMKurseTeilnehmer> client = new XPQuery<tblNMKurseTeilnehmer>(ses);


            // The comparison drops the time of day. With dateTime at 15:00 on some day, an entry
            // starting at 08:00 that day still matches. Entries where both Teamleiter and
            // Assistent are false are excluded.
            IQueryable<tblNMKurseTeilnehmer> fclient =
                client.Where(c => c.RefIDtblKursTimeline.GuidKursID.GuidKursID.ToString() == guid &&
                                  c.RefIDtblKursTimeline.StartTime.Date >= dateTime.Date && (c.Teamleiter || c.Assistent));
            // Holds the participant TNIDs already written, so each person appears once. The first
            // matching entry in query order supplies that person's start time, room and flags.
            List<int> buildingIDs = new List<int>();

            System.Data.DataRow dataRow;

            foreach (tblNMKurseTeilnehmer nMKurseTeilnehmer in fclient)
            {
                // List.Contains scans the whole list, so this check grows linearly with the number
                // of people already added.
                if (!buildingIDs.Contains(nMKurseTeilnehmer.RefIDtblTeilnehmer.TNID))
                {
                    dataRow = dataTable.NewRow();

                    if (!string.IsNullOrEmpty(nMKurseTeilnehmer.RefIDtblTeilnehmer.Vorname))
                        dataRow[0] = nMKurseTeilnehmer.RefIDtblTeilnehmer.Vorname;
                    else
                        dataRow[0] = string.Empty;

                    if (!string.IsNullOrEmpty(nMKurseTeilnehmer.RefIDtblTeilnehmer.Nachname))
                        dataRow[1] = nMKurseTeilnehmer.RefIDtblTeilnehmer.Nachname;
                    else
                        dataRow[1] = string.Empty;

                    // Both flags come from the entry kept. A person who is team leader on one date
                    // and assistant on another shows only the flags of the first entry seen.
                    dataRow[2] = nMKurseTeilnehmer.Teamleiter;
                    dataRow[3] = nMKurseTeilnehmer.RefIDtblKursTimeline.StartTime;
                    dataRow[4] = nMKurseTeilnehmer.RefIDtblKursTimeline.DisplayedKursName;
                    // Room and location are read through the entry's related room object and that
                    // room's location object.
                    dataRow[5] = nMKurseTeilnehmer.RefIDtblKursTimeline.KursRaumID.Raum;
                    dataRow[6] = nMKurseTeilnehmer.RefIDtblKursTimeline.KursRaumID.refTotblKurstandorte
                        .Standortname;
                    // The GUID column repeats the argument rather than reading it from the entry.
                    dataRow[7] = guid;
                    dataRow[8] = nMKurseTeilnehmer.Assistent;

                    dataTable.Rows.Add(dataRow);

                    //nur distinct
                    buildingIDs.Add(nMKurseTeilnehmer.RefIDtblTeilnehmer.TNID);


                }


            }
            // An unknown course or a date after every entry yields an empty table that still has
            // its nine columns.
            return dataTable;
        }

        /// <summary>
        /// Maps an integer flag to bool: 0 gives false, and any other value, positive or negative,
        /// gives true.
        /// </summary>
        public static bool ToBool(int _value)
        {
            bool retValue = false;

            if (_value == 0)
                retValue = false;
            else
                retValue = true;

            return retValue;
        }

        /// <summary>
        /// Forwards to the Session overload using XpoDefault.Session.
        /// </summary>
        public static System.Data.DataTable dtMapqryKursBasisdatenMitTeamleiter(string guid)
        {
            return dtMapqryKursBasisdatenMitTeamleiter(XpoDefault.Session, guid);
        }

        /// <summary>
        /// Forwards to the Session overload using XpoDefault.Session; that overload compares the
        /// int argument with TNID.
        /// </summary>
        public static System.Data.DataTable dtMapgetDistinctKurseKursleiter(int guid)
        {
            return dtMapgetDistinctKurseKursleiter(XpoDefault.Session, guid);
        }

        /// <summary>
        /// Liste der möglichen Kurse, in denen ein Trainer beteiligt ist
        /// </summary>
        /// <param name="ses"></param>
        /// <param name="guid"></param>
        /// <returns></returns>
        /// 
        public static System.Data.DataTable dtMapgetDistinctKurseKursleiter(Session ses, int guid)
        {
            // Rows are built only when the number of distinct course names equals the number of
            // distinct pool IDs and is above zero. Otherwise the table comes back empty, with its
            // six columns.
            System.Data.DataTable dataTable = new System.Data.DataTable();

            if (!dataTable.Columns.Contains("Vorname"))
            {
                dataTable.Columns.Add("Kursname", typeof(string));
                dataTable.Columns.Add("Vorname", typeof(string));
                dataTable.Columns.Add("Nachname", typeof(string));
                dataTable.Columns.Add("DisplayName", typeof(string));
                dataTable.Columns.Add("KursID", typeof(int)); // KursID aus tblKursPool
                dataTable.Columns.Add("repGuid", typeof(string)); //des Trainers
            }


            XPQuery<tblNMKurseTeilnehmer> qry = new XPQuery<tblNMKurseTeilnehmer>(ses);

            // allUsers is a deferred query. Every Count and First below runs it again
            // against the session.
            IEnumerable<tblNMKurseTeilnehmer> allUsers = qry.Where(c => c.RefIDtblTeilnehmer.TNID == guid).Distinct();

            //nur Name
            var distinctKursname = allUsers.Select(x => x.RefIDtblKursTimeline.Kursname).Distinct();

            //KursID aus KursPool
            var distinctKursIDPool = allUsers.Select(x => x.RefIDtblKursTimeline.KursIDReftblKursPool.IDKursPool).Distinct();

            // Example: names A and B with pool IDs 1 and 2 give two rows. A single name A spread
            // over pool IDs 1 and 2 gives counts 1 and 2, so the table stays empty. Equal counts
            // alone do not prove that names and IDs pair one to one.
            if (distinctKursname.Count() == distinctKursIDPool.Count() && distinctKursname.Count() > 0)
            {
                // The name fields and repGuid are taken from this first entry and repeated on
                // every row; the filter makes every entry refer to the same TNID.
                var item = allUsers.First();

                foreach (var kursname in distinctKursname)
                {
                    System.Data.DataRow dataRow = dataTable.NewRow();

                    dataRow[0] = kursname;
                    dataRow[1] = item.RefIDtblTeilnehmer.Vorname;
                    dataRow[2] = item.RefIDtblTeilnehmer.Nachname;
                    dataRow[3] = item.RefIDtblTeilnehmer.DisplayName;
                    // Each name is paired with the pool ID of an entry that has this course name.
                    dataRow[4] = allUsers.First(x => x.RefIDtblKursTimeline.Kursname == kursname).RefIDtblKursTimeline.KursIDReftblKursPool.IDKursPool;
                    dataRow["repGuid"] = item.repGuid;

                    dataTable.Rows.Add(dataRow);
                }
            }

            

            return dataTable;
        }
    }
}
