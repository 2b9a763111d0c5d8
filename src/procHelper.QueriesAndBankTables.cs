/*
 * Static data-access helpers that run SQL text, stored procedures and LINQ queries through a
 * DevExpress XPO Session and return raw SelectedData, counts, ID lists or newly built DataTables.
 * Raw SQL methods put their int, string or Guid arguments straight into the query text with
 * String.Format, while stored procedure calls pass them as OperandValue parameters in positional
 * order. Several methods come in pairs where the overload without a session forwards to
 * XpoDefault.Session, so those calls share whatever state that default session holds. The bank
 * DataTable builders call the bank query helpers and copy result columns by position, so the
 * column order of those tables decides what lands in each DataTable column.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;

using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;

namespace K3Daten
{
    public static partial class procHelper
    {

        #region Prozeduren

        /// <summary>
        /// Returns one row per participant linked to the course location whose KursStandortID
        /// equals guid, joined through tblNMStandortTeilnehmer; a location with no linked
        /// participants gives an empty result set, not null.
        /// </summary>
        public static SelectedData getQryAnsprechpartnerKursort(Session session, int guid)
        {
            SelectedData vSData;

            try
            {
                // The catch block below rethrows unchanged, so any database error reaches the
                // caller exactly as ExecuteQuery raised it.
                vSData = session.ExecuteQuery(String.Format
                                                (@"SELECT tblKursstandorte.KursStandortID,
                                                             tblKursstandorte.Standortname,
                                                             tblTeilnehmer.Anrede,
                                                             tblTeilnehmer.Vorname,
                                                             tblTeilnehmer.Nachname,
                                                             tblTeilnehmer.MultiplikatorBeschreibung,
                                                             tblTeilnehmer.TNID,
                                                             tblNMStandortTeilnehmer.AutoIDNMStandortAnsprechpartner
                                                    FROM tblTeilnehmer
                                                    INNER JOIN (tblKursstandorte INNER JOIN tblNMStandortTeilnehmer ON tblKursstandorte.KursStandortID = tblNMStandortTeilnehmer.RefIDtblStandort) 
                                                            ON tblTeilnehmer.TNID = tblNMStandortTeilnehmer.RefIDtblTeilnehmer
                                                    WHERE tblKursstandorte.KursStandortID = {0};", guid));
                return vSData;
            }
            catch
            {
                throw;
            }
        }

        #region KursHistory
        public static SelectedData getQryDistinctKursHistory(Session session, string guid)
        {
            // Convert.ToInt32 turns "42" into 42; a null string becomes 0 and non-numeric text
            // throws a FormatException before any query runs.
            return getQryDistinctKursHistory(session, Convert.ToInt32(guid));
        }

        public static SelectedData getQryDistinctKursHistory(Session session, int guid)
        {
            // Lists each course timeline entry the participant with TNID = guid is booked on,
            // together with the role flags from tblNMKurseTeilnehmer; DISTINCT drops rows whose
            // selected columns are all identical.
            SelectedData vSData = session.ExecuteQuery(String.Format
                                                        (@"SELECT DISTINCT tblKursTimelineMainEntry.GuidKursID,
                                                                                  tblTeilnehmer.Anrede,
                                                                                  tblTeilnehmer.Nachname,
                                                                                  tblTeilnehmer.Vorname,
                                                                                  tblNMKurseTeilnehmer.Teamleiter,
                                                                                  tblNMKurseTeilnehmer.Teilnehmer,
                                                                                  tblNMKurseTeilnehmer.Assistent,
                                                                                  tblNMKurseTeilnehmer.Unentschlossen,
                                                                                  tblTeilnehmer.TNID,
                                                                                  tblKursTimelineMainEntry.DisplayedKursName
                                                                                  
                                                                                  FROM tblTeilnehmer
                                                                                  INNER JOIN (tblKursTimelineMainEntry
                                                                                  INNER JOIN tblNMKurseTeilnehmer ON tblKursTimelineMainEntry.GuidKursID =
                                                                                  tblNMKurseTeilnehmer.GuidIDKurs) ON tblTeilnehmer.TNID =
                                                                                  tblNMKurseTeilnehmer.RefIDtblTeilnehmer
                                                                                  WHERE tblTeilnehmer.TNID = {0};", guid));
            return vSData;
        }

        public static SelectedData getqryDistinctTeilnehmer(Session session, string guid)
        {
            // The guid text is passed as the only positional parameter of the stored procedure.
            OperandValue OpValue = new OperandValue(guid);
            return session.ExecuteSproc("qryDistinctTeilnehmer", OpValue);
        }

        public static SelectedData getqryDistinctTeilnehmerDatumBookingMaske(Session session, string guid, DateTime start, DateTime end)
        {
            OperandValue OpValue = new OperandValue(guid);
            OperandValue OpValue2 = new OperandValue(start);
            // The upper bound passed is the day after end, so with end at midnight of a given day,
            // any time later on that day still lies before the bound the procedure receives.
            OperandValue OpValue3 = new OperandValue(end.AddDays(1));
            return session.ExecuteSproc("qryDistinctTeilnehmerDatumBookingMaske", OpValue, OpValue2, OpValue3);
        }

        public static SelectedData getqryDistinctTeilnehmerOhneTeamleiter(Session session, string guid)
        {
            OperandValue OpValue = new OperandValue(guid);
            return session.ExecuteSproc("qryDistinctTeilnehmerOhneTeamleader", OpValue);
        }

        public static SelectedData getqryDistinctTeilnehmerOhneTeamleiterMitDatum(Session session, string guid, DateTime start, DateTime end)
        {
            OperandValue OpValue1 = new OperandValue(guid);
            OperandValue OpValue2 = new OperandValue(start);
            // Unlike the booking mask variant above, end is passed unchanged, so the procedure
            // receives exactly the caller's end value.
            OperandValue OpValue3 = new OperandValue(end);
            return session.ExecuteSproc("qryDistinctTeilnehmerOhneTeamleaderMitDatum", OpValue1, OpValue2, OpValue3);
        }

        public static SelectedData getDistinctKurseKursleiter(Session session, int guid)
        {
            // The int is wrapped as the single positional parameter of getDistinctKurseKursleiter.
            OperandValue OpValue = new OperandValue(guid);
            return session.ExecuteSproc("getDistinctKurseKursleiter", OpValue);
        }

        public static SelectedData getBookingInfos(Session session, int TNID, Guid GuidID)
        {
            // The Guid is formatted with hyphens inside quotes; since that text holds no LIKE
            // wildcards, the LIKE matches that one course ID, combined with the participant's
            // TNID.
            return session.ExecuteQuery(String.Format(@"Select * FROM tblNMKurseTeilnehmer WHERE GuidIDKurs like '{0}' AND RefIDtblTeilnehmer = {1}", GuidID, TNID));
        }
        public static SelectedData getBookingInfosByDate(Session session, int TNID, Guid GuidID)
        {
            // Returns one row per booking of the participant on the course, each paired through
            // RefIDtblKursTimeline with the StartTime of its timeline date; bookings without a
            // matching timeline row drop out of the inner join.
            return session.ExecuteQuery(String.Format(@"SELECT tblNMKurseTeilnehmer.AutoIDNMKursTeilnehmer, tblKursTimeline.StartTime, tblNMKurseTeilnehmer.GuidIDKurs, tblNMKurseTeilnehmer.RefIDtblTeilnehmer FROM   tblNMKurseTeilnehmer  INNER JOIN tblKursTimeline ON (tblNMKurseTeilnehmer.RefIDtblKursTimeline = tblKursTimeline.AutoIDKursDates)  WHERE  (tblNMKurseTeilnehmer.GuidIDKurs like '{0}'  ) AND  (tblNMKurseTeilnehmer.RefIDtblTeilnehmer = {1})", GuidID, TNID));
        }
        #endregion

        public static SelectedData ExecviewKursDetails(Session session)
        {
            // Runs the stored procedure with no parameters and returns its result sets as they
            // come.
            return session.ExecuteSproc("viewKursDetailsProc");
        }

        public static SelectedData ExecviewKursDetails(UnitOfWork session)
        {
            // UnitOfWork derives from Session in XPO, so this overload is chosen for UnitOfWork
            // arguments and behaves exactly like the Session one.
            return session.ExecuteSproc("viewKursDetailsProc");
        }

        public static SelectedData getQryOffenePostenErweitert(UnitOfWork session)
        {
            // Same procedure call as the Session overload below; only the declared parameter type
            // differs.
            return session.ExecuteSproc("qryOffenePostenErweitert");
        }

        public static SelectedData getQryOffenePostenErweitert(Session session)
        {
            return session.ExecuteSproc("qryOffenePostenErweitert");
        }
        #endregion

  
        #region Bank
        public static SelectedData getTblBank(Session session)
        {
            // Returns every row of tblbank; dtMaptblBank reads its first two columns as BLZ and
            // bank name.
            return session.ExecuteQuery(@"SELECT * FROM tblbank");
        }

        public static SelectedData getTblBankSchweiz(Session session)
        {
            try
            {
                // Any exception from this query is swallowed and turned into null, so callers must
                // check for null, as the dtMaptblBankSchweiz overloads do.
                return session.ExecuteQuery(@"SELECT * FROM tblbankSchweiz");
            }
            catch
            {
                return null;
            }
        }
        #endregion


        public static SelectedData getViewAuswertung(Session session)
        {
            // Returns every row of viewAuswertung unchanged.
            return session.ExecuteQuery(@"SELECT * FROM viewAuswertung");
        }


        public static int countgetValideTarifeDesTeilnehmers(int TNID, int AutoIDMitgliedschaft)
        {
            // Forwards to the overload below with the application's default XPO session.
            return countgetValideTarifeDesTeilnehmers(TNID, AutoIDMitgliedschaft, XpoDefault.Session);
        }

        public static int countgetValideTarifeDesTeilnehmers(int TNID, int AutoIDMitgliedschaft, Session ses)
        {
            XPQuery<tblTarifeTeilnehmer> vXPQuery1 = new XPQuery<tblTarifeTeilnehmer>(ses);
            // A tariff counts only if it belongs to this participant, its tariff has the given
            // membership ID and Expired is false; Count() below runs the query and returns 0 when
            // nothing matches.
            IEnumerable<tblTarifeTeilnehmer> vIEnumerable1 = from c in vXPQuery1
                                                             where c.RefToTeilnehmer.TNID == TNID
                                                             && c.RefIDToTarif.AutoIDMitgliedschaft == AutoIDMitgliedschaft
                                                             && c.Expired == false
                                                             select c;
            int vTarife = vIEnumerable1.Count();
            return vTarife;
        }

        public static int countgetTermineDesTeilnehmers(int TNID)
        {
            // Forwards to the session overload with XpoDefault.Session.
            return countgetTermineDesTeilnehmers(TNID, XpoDefault.Session);
        }
        public static int countgetTermineDesTeilnehmers(int TNID, Session ses)
        {
            XPQuery<tblNMKurseTeilnehmer> vXPQuery1 = new XPQuery<tblNMKurseTeilnehmer>(ses);
            // Counts every booking row of the participant across all courses and dates, with no
            // filter on role or date.
            int vResult =   (from c in vXPQuery1
                             where c.RefIDtblTeilnehmer.TNID == TNID                            
                             select c).Count();
            return Convert.ToInt32(vResult);
        }


        public static int countgetBeziehungenDesTeilnehmers(string TNID)
        {
            // Forwards to the session overload with XpoDefault.Session.
            return countgetBeziehungenDesTeilnehmers(TNID, XpoDefault.Session);
        }

        public static int countgetBeziehungenDesTeilnehmers(string TNID, Session ses)
        {
            XPQuery<tblTeilnehmer> vXPQuery1 = new XPQuery<tblTeilnehmer>(ses);
            // Counts participants whose ReferenceRepGuid equals the given text, so the string must
            // match that stored value exactly.
            int vResult = (from c in vXPQuery1
                           where c.ReferenceRepGuid == TNID
                           select c).Count();
            return Convert.ToInt32(vResult);
        }


        /// <summary>
        /// Builds a two-column table of StartTime and participant count, one row per timeline date
        /// of the course, always read through XpoDefault.Session.
        /// </summary>
        public static System.Data.DataTable dtMapPersonenJeKursDate(Guid guid)
        {
            DataTable _dt = new DataTable();
            if (!_dt.Columns.Contains("Date"))
            {
                _dt.Columns.Add("Date", typeof(DateTime));
                _dt.Columns.Add("Anzahl", typeof(int));
            }
            XPQuery<tblKursTimeline> vXPQuery1 = new XPQuery<tblKursTimeline>(XpoDefault.Session);
            // The projection counts TeilnehmerDesKurses for each timeline date, so a date with no
            // bookings still yields a row with Anzahl 0.
            var q1 = from c in vXPQuery1
                     where  c.GuidKursID.GuidKursID == guid
                     select new { StartTime = c.StartTime, coun = c.TeilnehmerDesKurses.Count() };
            DataRow _dr;
            foreach (var qryDateTime in q1)
            {
                _dr = _dt.NewRow();
                _dr[0] = qryDateTime.StartTime;
                _dr[1] = qryDateTime.coun;
                _dt.Rows.Add(_dr);
            }
            return _dt;
        }
        /// <summary>
        /// Same shape as dtMapPersonenJeKursDate plus a MAX column that repeats maxTeilnehmer on
        /// every row, for example 12 on each date, so each row carries its own capacity next to its
        /// count.
        /// </summary>
        public static System.Data.DataTable dtMapTeilnehmerJeKursDate(Guid guid, bool AlleDaten, int maxTeilnehmer)
        {
            DataTable _dt = new DataTable();
            if (!_dt.Columns.Contains("Date"))
            {
                _dt.Columns.Add("Date", typeof(DateTime));
                _dt.Columns.Add("Anzahl", typeof(int));
                _dt.Columns.Add("MAX", typeof(int));
            }
            // When AlleDaten is true every timeline date is listed; otherwise only dates from
            // today onward.
            if (AlleDaten == true)
            {
                XPQuery<tblKursTimeline> vXPQuery1 = new XPQuery<tblKursTimeline>(XpoDefault.Session);
                var q1 = from c in vXPQuery1
                         where c.GuidKursID.GuidKursID == guid
                         select new { StartTime = c.StartTime, coun = c.TeilnehmerDesKurses.Count() };
                DataRow _dr;
                foreach (var qryDateTime in q1)
                {
                    _dr = _dt.NewRow();
                    _dr[0] = qryDateTime.StartTime;
                    _dr[1] = qryDateTime.coun;
                    _dr[2] = maxTeilnehmer;
                    _dt.Rows.Add(_dr);
                }
            }
            else
            {
                XPQuery<tblKursTimeline> vXPQuery1 = new XPQuery<tblKursTimeline>(XpoDefault.Session);
                // DateTime.Today is midnight of the current day, so a date starting earlier today
                // is still included.
                var q1 = from c in vXPQuery1
                         where c.GuidKursID.GuidKursID == guid && c.StartTime >= DateTime.Today
                         select new { StartTime = c.StartTime, coun = c.TeilnehmerDesKurses.Count() };
                DataRow _dr;
                foreach (var qryDateTime in q1)
                {
                    _dr = _dt.NewRow();
                    _dr[0] = qryDateTime.StartTime;
                    _dr[1] = qryDateTime.coun;
                    _dr[2] = maxTeilnehmer;
                    _dt.Rows.Add(_dr);
                }
            }
            return _dt;
        }

        //--> alle Banken die in der Liste existieren
        public static System.Data.DataTable dtMaptblBank()
        {
            // Columns are BLZ and Bank, both strings, filled by position from the first and second
            // result columns.
            DataTable dt = new DataTable();
            if (!dt.Columns.Contains("BLZ"))
            {
                dt.Columns.Add("BLZ", typeof(String));
                dt.Columns.Add("Bank", typeof(String));
            }
            // Reads the bank table through the default session; the overload below takes an
            // explicit session instead.
            SelectedData selectedData = getTblBank(XpoDefault.Session);

            // Only the first result set is read; each result row becomes one DataTable row.
            foreach (DevExpress.Xpo.DB.SelectStatementResultRow row in selectedData.ResultSet[0].Rows)
            {
                DataRow drow = dt.NewRow();
                // A database null becomes an empty string so the string column never holds DBNull.
                if (row.Values[0] != null)
                    drow[0] = row.Values[0].ToString();
                else
                    drow[0] = String.Empty;


                if (row.Values[1] != null)
                    drow[1] = row.Values[1].ToString();
                else
                    drow[1] = String.Empty;

                dt.Rows.Add(drow);
            }
            return dt;
        }
        /// <summary>
        /// Identical mapping to the parameterless overload, but it reads through the given session.
        /// </summary>
        public static System.Data.DataTable dtMaptblBank(Session ses)
        {
            DataTable dt = new DataTable();
            if (!dt.Columns.Contains("BLZ"))
            {
                dt.Columns.Add("BLZ", typeof(String));
                dt.Columns.Add("Bank", typeof(String));
            }
            SelectedData selectedData = getTblBank(ses);

            foreach (DevExpress.Xpo.DB.SelectStatementResultRow row in selectedData.ResultSet[0].Rows)
            {
                DataRow drow = dt.NewRow();
                if (row.Values[0] != null)
                    drow[0] = row.Values[0].ToString();
                else
                    drow[0] = String.Empty;


                if (row.Values[1] != null)
                    drow[1] = row.Values[1].ToString();
                else
                    drow[1] = String.Empty;

                dt.Rows.Add(drow);
            }
            return dt;
        }


        /// <summary>
        /// Adds an int ID column read from the third result column; with no readable Swiss bank
        /// table the result is an empty table that still has all three columns.
        /// </summary>
        public static System.Data.DataTable dtMaptblBankSchweiz()
        {
            DataTable dt = new DataTable();
            if (!dt.Columns.Contains("BLZ"))
            {
                dt.Columns.Add("BLZ", typeof(String));
                dt.Columns.Add("Bank", typeof(String));
                dt.Columns.Add("ID", typeof(int));
            }
            // getTblBankSchweiz returns null when its query fails, which the next line turns into
            // an empty table.
            SelectedData selectedData = getTblBankSchweiz(XpoDefault.Session);
            if (selectedData == null) return dt;
            foreach (DevExpress.Xpo.DB.SelectStatementResultRow row in selectedData.ResultSet[0].Rows)
            {
                DataRow drow = dt.NewRow();
                if (row.Values[0] != null)
                    drow[0] = row.Values[0].ToString();
                else
                    drow[0] = String.Empty;


                if (row.Values[1] != null)
                    drow[1] = row.Values[1].ToString();
                else
                    drow[1] = String.Empty;


                // The value goes through its text form, so 7 or "7" both become 7; a null becomes
                // 0, and text that is not an integer throws a FormatException.
                if (row.Values[2] != null)
                    drow[2] = Convert.ToInt32(row.Values[2].ToString());
                else
                    drow[2] = 0;

                dt.Rows.Add(drow);
            }
            return dt;
        }
        /// <summary>
        /// Same mapping as the parameterless overload, read through the given session.
        /// </summary>
        public static System.Data.DataTable dtMaptblBankSchweiz(Session ses)
        {
            DataTable dt = new DataTable();
            if (!dt.Columns.Contains("BLZ"))
            {
                dt.Columns.Add("BLZ", typeof(String));
                dt.Columns.Add("Bank", typeof(String));
                dt.Columns.Add("ID", typeof(int));
            }
            SelectedData selectedData = getTblBankSchweiz(ses);
            // A failed query in getTblBankSchweiz arrives here as null and yields the empty
            // three-column table.
            if (selectedData == null) return dt;
            foreach (DevExpress.Xpo.DB.SelectStatementResultRow row in selectedData.ResultSet[0].Rows)
            {
                DataRow drow = dt.NewRow();
                if (row.Values[0] != null)
                    drow[0] = row.Values[0].ToString();
                else
                    drow[0] = String.Empty;


                if (row.Values[1] != null)
                    drow[1] = row.Values[1].ToString();
                else
                    drow[1] = String.Empty;


                if (row.Values[2] != null)
                    drow[2] = Convert.ToInt32(row.Values[2].ToString());
                else
                    drow[2] = 0;

                dt.Rows.Add(drow);
            }
            return dt;
        }

        /// <summary>
        /// Forwards with the full date range and the default session, so every assistant of the
        /// course on any date is returned.
        /// </summary>
        public static List<int> getAssistenceIDsOfOneCourse(Guid guid)
        {
            return getAssistenceIDsOfOneCourse(guid, DateTime.MinValue, System.DateTime.MaxValue, XpoDefault.Session);
        }

        public static List<int> getAssistenceIDsOfOneCourse(Guid guid, DateTime start, DateTime end, Session ses)
        {
            // MinValue is replaced by a fixed parsed lower-bound date, so the query receives a
            // concrete date instead of DateTime.MinValue; other start values and every end value
            // pass through unchanged.
            if (start == DateTime.MinValue)
                start = DateTime.Parse("01.01.1753");
            List<int> TNIDs = new List<int>();
 
            XPQuery<tblNMKurseTeilnehmer> vXPQueryCourse = new XPQuery<tblNMKurseTeilnehmer>(ses);
            // Picks bookings on timelines of this course whose StartTime lies within start and
            // end, both bounds inclusive, and whose Assistent flag is set, then projects the
            // participant's TNID and removes duplicates.
            var qryCourse = (from c in vXPQueryCourse
                             where c.RefIDtblKursTimeline.GuidKursID.GuidKursID == guid && c.RefIDtblKursTimeline.StartTime >= start && c.RefIDtblKursTimeline.StartTime <= end && c.Assistent == true
                            select new { TNID = c.RefIDtblTeilnehmer.TNID } ).Distinct();

            // The Contains check keeps the list free of repeats, so each TNID appears once, in the
            // order the query returns them.
            foreach (var q in qryCourse)
            { if (!TNIDs.Contains(q.TNID)) TNIDs.Add(q.TNID); }
             return TNIDs;
        }

        public static List<int> getCoAssistenceIDsOfOneCourse(Guid guid)
        {
            // Forwards the course Guid with the widest date range and XpoDefault.Session to the
            // four-argument overload.
            return getCoAssistenceIDsOfOneCourse(guid, DateTime.MinValue, System.DateTime.MaxValue, XpoDefault.Session);
        }

    }
}
