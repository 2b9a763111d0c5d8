/*
 * Builds data for participant, membership, history and payment views from XPO queries against a
 * Session, and each overload without one forwards to XpoDefault.Session. MapTeamleiterAbrechnung
 * returns nothing and instead refills the AbrechnungsList of the shared centralTempDataStore
 * instance with one wrapper per team leader or assistant booking, so callers read that list after
 * the call. Three methods turn participant tariff assignments into a DataTable with the same 18
 * columns, and each drops assignments that are strict one-time tariffs already used for billing.
 * The history methods return booking rows for one participant, or for all when TNID is 0.
 * dtMapViewAuswertung flattens open payment dates with their tariff, participant and course into a
 * positional DataTable.
 */
using DevExpress.Utils;
using DevExpress.Xpo;
using DevExpress.XtraSplashScreen;
using K3Daten.Data;
using K3Daten.Kurs;
using K3Daten.Utils;
using K3Daten.Utils.Translations;
using Login;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Forms;

namespace K3Daten
{
    public static partial class procHelper
    {
        /// <summary>
        /// Laden der Daten des Teamleiter- bzw. Assistentblattes
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <param name="tnid"></param>
        /// <param name="sp"></param>
        /// <param name="Stundenumrechnung"></param>
        public static void MapTeamleiterAbrechnung(Session ses, DateTime start, DateTime end, int tnid, SplashScreenManager sp, bool Stundenumrechnung = false)
        {
            // Loads every course pool row into a dictionary keyed by IDKursPool, which
            // copyAbrechnungsWrapper receives for lookups; ToDictionary throws ArgumentException
            // if two rows share a key.
            XPQuery<tblKursPool> xxp = new XPQuery<tblKursPool>(ses);
            var KursDictionary = xxp.Select(c => c).ToDictionary(x => x.IDKursPool);

            XPQuery<tblNMKurseTeilnehmer> tblKurseTeilnehmer = new XPQuery<tblNMKurseTeilnehmer>(ses);
            // Keeps bookings of the given participant flagged as team leader or assistant whose
            // course slot starts at or after start and ends at or before end, so a slot reaching
            // past either bound is left out. Rows are sorted by course number, then start time.
            // The query is deferred, and both loops below enumerate it.
            var l = tblKurseTeilnehmer.Where(c => (c.Teamleiter == true | c.Assistent == true) && c.RefIDtblKursTimeline.StartTime >= start && c.RefIDtblKursTimeline.EndTime <= end && c.RefIDtblTeilnehmer.TNID == tnid).OrderBy(c => c.RefIDtblKursTimeline.Kursnummer).ThenBy(c => c.RefIDtblKursTimeline.StartTime);

            // Collects each course GUID once. Slots without a course reference are skipped, so
            // three slots of one course add a single GUID.
            var GuidIDKurs = new List<Guid>();
            foreach (tblNMKurseTeilnehmer xNMK in l)
            {
                if (xNMK.RefIDtblKursTimeline.GuidKursID != null && GuidIDKurs.Contains(xNMK.RefIDtblKursTimeline.GuidKursID.GuidKursID) == false)
                    GuidIDKurs.Add(xNMK.RefIDtblKursTimeline.GuidKursID.GuidKursID);
            }
            // Runs before the wrapper loop and works on the same shared store instance, restricted
            // to the course GUIDs just collected.
            centralTempDataStore.Instance().loadAuslastungslist(true, 270, GuidIDKurs);

            var yy = new XPQuery<tblDebitorenKreditorenManagement>(ses);
            // ToDictionary throws ArgumentException if two records point to the same TNID, so each
            // participant may own at most one debtor/creditor record here.
            var DeKretDictionary = yy.ToDictionary(x => x.RefTotblTeilnehmerDeKr.TNID); //es muss nur einmal pro TN der Kreditor/Debitor gesucht werden

            var cds = centralTempDataStore.Instance();
            // Clears the shared list first, so after the call it holds only the wrappers of this
            // run, in the order of the sorted query.
            cds.AbrechnungsList.Clear();
            abrechnungsWrapper ww;
            foreach (tblNMKurseTeilnehmer xNM in l)
            {
                // If a row throws, the loop stops and the wrappers added before it stay in
                // AbrechnungsList.
                try
                {
                    ww = new abrechnungsWrapper();
                    // Without Stundenumrechnung the default overload is used; with it, the three
                    // extra arguments true, false, false are passed on unchanged.
                    if (Stundenumrechnung == false)
                        cds.copyAbrechnungsWrapper(ww, xNM, KursDictionary, DeKretDictionary);
                    else
                        cds.copyAbrechnungsWrapper(ww, xNM, KursDictionary, DeKretDictionary, true, false, false);

                    cds.AbrechnungsList.Add(ww);

                }
                catch (Exception ex)
                {
                    // A failing row is written to the console and the exception is passed on to
                    // the caller.
                    Console.WriteLine(ex.Message);
                    throw;
                }
            }
        }

        /// <summary>
        /// Mapping der dtShowMembersExcludingTerminated; 
        /// hier werden nur die selektierten Mitgliedschaften zurückgegeben
        /// Bank muss definiert sein
        /// </summary>
        /// <param name="id"></param>
        /// <param name="all"></param>
        /// <returns></returns>
        public static DataTable dtMapShowMembersWithValidAccess(Int32 id, Boolean all)
        {
            // Same result as the Session overload, run against XpoDefault.Session.
            return dtMapShowMembersWithValidAccess(id, all, XpoDefault.Session);
        }

        /// <summary>
        /// Mapping der dtShowMembersExcludingTerminated; 
        /// hier werden nur die selektierten Mitgliedschaften zurückgegeben
        /// Bank muss definiert sein
        /// </summary>
        /// <param name="id"></param>
        /// <param name="all"></param>
        /// <returns></returns>
        public static DataTable dtMapShowMembersWithValidAccess(Int32 id, Boolean all, Session ses)
        {
            // The column names and types below are what callers bind to; the three membership
            // table methods build the same 18 columns in the same order.
            DataTable tblresult = new DataTable();

            if (!tblresult.Columns.Contains("Vorname"))
            {
                tblresult.Columns.Add("Vorname", typeof(String));
                tblresult.Columns.Add("Nachname", typeof(String));
                tblresult.Columns.Add("Anrede", typeof(String));
                tblresult.Columns.Add("GuidIDFromCourse", typeof(String));
                tblresult.Columns.Add("Expired", typeof(Boolean));
                tblresult.Columns.Add("Description", typeof(String));
                tblresult.Columns.Add("CountDatesLeft", typeof(Int32));
                tblresult.Columns.Add("FromDate", typeof(DateTime));
                tblresult.Columns.Add("ToDate", typeof(DateTime));
                tblresult.Columns.Add("verbleibend", typeof(Int32));
                tblresult.Columns.Add("PaymentForSingleEvents", typeof(Boolean));
                tblresult.Columns.Add("RefIDToTarif", typeof(Int32));
                tblresult.Columns.Add("DisplayName", typeof(String));
                tblresult.Columns.Add("TNID", typeof(Int32));
                tblresult.Columns.Add("Select", typeof(Boolean));
                tblresult.Columns.Add("Reference", typeof(Int32));
                tblresult.Columns.Add("ReleationToParent", typeof(String));
                tblresult.Columns.Add("AutoIDNMTeilnehmerTarife", typeof(Int32));
            }

            XPQuery<tblTarifeTeilnehmer> xpq = new XPQuery<tblTarifeTeilnehmer>(ses);
            IEnumerable<tblTarifeTeilnehmer> l;

            // With all set, every assignment of the tariff id is returned whatever its state;
            // otherwise only assignments not marked Expired whose ToDate lies after the current
            // time.
            if (all)
                l = xpq.Where(c => c.RefIDToTarif.AutoIDMitgliedschaft == id);
            else
                l = xpq.Where(c => c.RefIDToTarif.AutoIDMitgliedschaft == id && c.Expired == false && c.ToDate > DateTime.Now);

            // Collects assignments of any tariff, not just id, whose tariff is strict one-time use
            // and which are already used for billing; keyed by AutoIDNMTeilnehmerTarife, the
            // dictionary serves as the exclusion set for the loop.
            var IDs = xpq.Where(c => c.RefIDToTarif.StrikteEinmalNutzung == true && c.ZurVerrechnungGenutzt == true);
            var IDDictionary = IDs.ToDictionary(x => x.AutoIDNMTeilnehmerTarife);

            DataRow dr;

            foreach (tblTarifeTeilnehmer x in l)
            {
                // An assignment in the exclusion set gets no row and only a console line.
                if (!IDDictionary.ContainsKey(x.AutoIDNMTeilnehmerTarife))
                {
                    dr = tblresult.NewRow();

                    dr["Vorname"] = x.RefToTeilnehmer.Vorname;
                    dr["Nachname"] = x.RefToTeilnehmer.Nachname;
                    dr["Anrede"] = x.RefToTeilnehmer.Anrede;
                    dr["GuidIDFromCourse"] = x.GuidIDFromCourse;
                    dr["Expired"] = x.Expired;
                    dr["Description"] = x.RefIDToTarif.Description;
                    // verbleibend is the days from now to ToDate, rounded by Convert.ToInt32 to
                    // the nearest integer with ties to even: 10.6 days gives 11, 2.5 gives 2, and
                    // a ToDate 3.2 days past gives -3.
                    TimeSpan v = x.ToDate - System.DateTime.Now;
                    dr["verbleibend"] = Convert.ToInt32(v.TotalDays);
                    dr["FromDate"] = x.FromDate;
                    dr["ToDate"] = x.ToDate;
                    dr["CountDatesLeft"] = x.CountDatesLeft;
                    dr["PaymentForSingleEvents"] = x.RefIDToTarif.PaymentForSingleEvents;
                    dr["RefIDToTarif"] = x.RefIDToTarif.AutoIDMitgliedschaft;
                    dr["DisplayName"] = x.RefToTeilnehmer.DisplayName;
                    dr["TNID"] = x.RefToTeilnehmer.TNID;
                    // Select starts false on every row, so nothing is preselected in the bound
                    // grid.
                    dr["Select"] = false;
                    dr["Reference"] = x.RefToTeilnehmer.Reference;
                    dr["ReleationToParent"] = x.RefToTeilnehmer.RelationToParent;
                    dr["AutoIDNMTeilnehmerTarife"] = x.AutoIDNMTeilnehmerTarife;
                    tblresult.Rows.Add(dr);
                }
                else
                    Console.WriteLine("Ausgesondert");
            }
            // If nothing matches, the table is returned empty but with all columns defined.
            return tblresult;
        }

        /// <summary>
        /// Mapping der dtShowMembersExcludingTerminated;
        /// Mitgliedschaften, welche einen Kündigungsgrund aufweisen, werden gar nicht gelistet!
        /// </summary>
        /// <param name="id"></param>
        /// <param name="all"></param>
        /// <returns></returns>
        public static DataTable dtMapShowMembersWithValidAccessExcludingTerminated(Int32 id, Boolean all)
        {
            // Same result as the Session overload, run against XpoDefault.Session.
            return dtMapShowMembersWithValidAccessExcludingTerminated(id, all, XpoDefault.Session);
        }
        
        /// <summary>
        /// Mapping der dtShowMembersExcludingTerminated;
        /// Mitgliedschaften, welche einen Kündigungsgrund aufweisen, werden gar nicht gelistet!
        /// </summary>
        /// <param name="id"></param>
        /// <param name="all"></param>
        /// <returns></returns>
        public static DataTable dtMapShowMembersWithValidAccessExcludingTerminated(Int32 id, Boolean all, Session ses)
        {
            // Builds the same 18 columns as dtMapShowMembersWithValidAccess, so both results can
            // feed the same grid.
            DataTable tblresult = new DataTable();

            if (!tblresult.Columns.Contains("Vorname"))
            {
                tblresult.Columns.Add("Vorname", typeof(String));
                tblresult.Columns.Add("Nachname", typeof(String));
                tblresult.Columns.Add("Anrede", typeof(String));
                tblresult.Columns.Add("GuidIDFromCourse", typeof(String));
                tblresult.Columns.Add("Expired", typeof(Boolean));
                tblresult.Columns.Add("Description", typeof(String));
                tblresult.Columns.Add("CountDatesLeft", typeof(Int32));
                tblresult.Columns.Add("FromDate", typeof(DateTime));
                tblresult.Columns.Add("ToDate", typeof(DateTime));
                tblresult.Columns.Add("verbleibend", typeof(Int32));
                tblresult.Columns.Add("PaymentForSingleEvents", typeof(Boolean));
                tblresult.Columns.Add("RefIDToTarif", typeof(Int32));
                tblresult.Columns.Add("DisplayName", typeof(String));
                tblresult.Columns.Add("TNID", typeof(Int32));
                tblresult.Columns.Add("Select", typeof(Boolean));
                tblresult.Columns.Add("Reference", typeof(Int32));
                tblresult.Columns.Add("ReleationToParent", typeof(String));
                tblresult.Columns.Add("AutoIDNMTeilnehmerTarife", typeof(Int32));
            }

            XPQuery<tblTarifeTeilnehmer> xpq = new XPQuery<tblTarifeTeilnehmer>(ses);
            IEnumerable<tblTarifeTeilnehmer> l;

            // Same selection as the unfiltered method: all states with all set, otherwise not
            // Expired and ToDate after now.
            if (all)
                l = xpq.Where(c => c.RefIDToTarif.AutoIDMitgliedschaft == id);
            else
                l =  xpq.Where(c => c.RefIDToTarif.AutoIDMitgliedschaft == id && c.Expired == false && c.ToDate > DateTime.Now);

            // Materializes the query so the quit-reason test runs in memory on the loaded objects.
            var il = l.ToList();
            // Drops every assignment with a non-empty ContractQuitReason, whatever its dates; one
            // with reason text is never listed, even with all set.
            var yil = il.Where(c => String.IsNullOrEmpty(c.ContractQuitReason));

            // Exclusion set of strict one-time assignments already used for billing, checked per
            // row below as in the other overloads.
            var IDs = xpq.Where(c => c.RefIDToTarif.StrikteEinmalNutzung == true && c.ZurVerrechnungGenutzt == true);
            var IDDictionary = IDs.ToDictionary(x => x.AutoIDNMTeilnehmerTarife);

            DataRow dr;

            foreach (tblTarifeTeilnehmer x in yil)
            {
                if (!IDDictionary.ContainsKey(x.AutoIDNMTeilnehmerTarife))
                {
                    dr = tblresult.NewRow();

                    dr["Vorname"] = x.RefToTeilnehmer.Vorname;
                    dr["Nachname"] = x.RefToTeilnehmer.Nachname;
                    dr["Anrede"] = x.RefToTeilnehmer.Anrede;
                    dr["GuidIDFromCourse"] = x.GuidIDFromCourse;
                    dr["Expired"] = x.Expired;
                    dr["Description"] = x.RefIDToTarif.Description;
                    // Rounded to the nearest whole day by Convert.ToInt32, negative once ToDate
                    // has passed.
                    TimeSpan v = x.ToDate - System.DateTime.Now;
                    dr["verbleibend"] = Convert.ToInt32(v.TotalDays);
                    dr["FromDate"] = x.FromDate;
                    dr["ToDate"] = x.ToDate;
                    dr["CountDatesLeft"] = x.CountDatesLeft;
                    dr["PaymentForSingleEvents"] = x.RefIDToTarif.PaymentForSingleEvents;
                    dr["RefIDToTarif"] = x.RefIDToTarif.AutoIDMitgliedschaft;
                    dr["DisplayName"] = x.RefToTeilnehmer.DisplayName;
                    dr["TNID"] = x.RefToTeilnehmer.TNID;
                    dr["Select"] = false;
                    dr["Reference"] = x.RefToTeilnehmer.Reference;
                    dr["ReleationToParent"] = x.RefToTeilnehmer.RelationToParent;
                    dr["AutoIDNMTeilnehmerTarife"] = x.AutoIDNMTeilnehmerTarife;
                    tblresult.Rows.Add(dr);
                }
                else
                    Console.WriteLine("Ausgesondert");
            }
            // An empty table with all columns is returned when every assignment is filtered out.
            return tblresult;
        }

        /// <summary>
        /// Mapping der dtShowMembersExcludingTerminated; 
        /// hier werden nur die selektierten Mitgliedschaften zurückgegeben
        /// Bank muss definiert sein
        /// </summary>
        /// <param name="id"></param>
        /// <param name="all"></param>
        /// <returns></returns>
        public static DataTable dtMapShowMembersWithValidAccess(List<Int32> id, Boolean all, Session ses)
        {

            // Takes a list of tariff ids instead of one and fills the same 18 columns as the
            // single-id overloads.
            DataTable tblresult = new DataTable();

            if (!tblresult.Columns.Contains("Vorname"))
            {
                tblresult.Columns.Add("Vorname", typeof(String));
                tblresult.Columns.Add("Nachname", typeof(String));
                tblresult.Columns.Add("Anrede", typeof(String));
                tblresult.Columns.Add("GuidIDFromCourse", typeof(String));
                tblresult.Columns.Add("Expired", typeof(Boolean));
                tblresult.Columns.Add("Description", typeof(String));
                tblresult.Columns.Add("CountDatesLeft", typeof(Int32));
                tblresult.Columns.Add("FromDate", typeof(DateTime));
                tblresult.Columns.Add("ToDate", typeof(DateTime));
                tblresult.Columns.Add("verbleibend", typeof(Int32));
                tblresult.Columns.Add("PaymentForSingleEvents", typeof(Boolean));
                tblresult.Columns.Add("RefIDToTarif", typeof(Int32));
                tblresult.Columns.Add("DisplayName", typeof(String));
                tblresult.Columns.Add("TNID", typeof(Int32));
                tblresult.Columns.Add("Select", typeof(Boolean));
                tblresult.Columns.Add("Reference", typeof(Int32));
                tblresult.Columns.Add("ReleationToParent", typeof(String));
                tblresult.Columns.Add("AutoIDNMTeilnehmerTarife", typeof(Int32));
            }

            XPQuery<tblTarifeTeilnehmer> xpq = new XPQuery<tblTarifeTeilnehmer>(ses);
            IEnumerable<tblTarifeTeilnehmer> l;

            // Matches assignments whose tariff id is in the list. Without all, it also requires
            // not Expired, ToDate after now and a tariff with AsDefinedByCourse false, a condition
            // the single-id overloads do not apply.
            if (all)
                l = xpq.Where(c => id.Contains(c.RefIDToTarif.AutoIDMitgliedschaft));
            else
                l = xpq.Where(c => id.Contains(c.RefIDToTarif.AutoIDMitgliedschaft) && c.Expired == false && c.ToDate > DateTime.Now && c.RefIDToTarif.AsDefinedByCourse == false);

            // Exclusion set over all tariffs of strict one-time assignments already used for
            // billing.
            var IDs = xpq.Where(c => c.RefIDToTarif.StrikteEinmalNutzung == true && c.ZurVerrechnungGenutzt == true);
            var IDDictionary = IDs.ToDictionary(x => x.AutoIDNMTeilnehmerTarife);

            DataRow dr;
         
            foreach (tblTarifeTeilnehmer x in l)
            {
                // Excluded assignments produce only the console line and no row.
                if (!IDDictionary.ContainsKey(x.AutoIDNMTeilnehmerTarife))
                {
                    dr = tblresult.NewRow();

                    dr["Vorname"] = x.RefToTeilnehmer.Vorname;
                    dr["Nachname"] = x.RefToTeilnehmer.Nachname;
                    dr["Anrede"] = x.RefToTeilnehmer.Anrede;
                    dr["GuidIDFromCourse"] = x.GuidIDFromCourse;
                    dr["Expired"] = x.Expired;
                    dr["Description"] = x.RefIDToTarif.Description;
                    // Days left until ToDate, rounded to nearest with ties to even; negative for
                    // past dates.
                    TimeSpan v = x.ToDate - System.DateTime.Now;
                    dr["verbleibend"] = Convert.ToInt32(v.TotalDays);
                    dr["FromDate"] = x.FromDate;
                    dr["ToDate"] = x.ToDate;
                    dr["CountDatesLeft"] = x.CountDatesLeft;
                    dr["PaymentForSingleEvents"] = x.RefIDToTarif.PaymentForSingleEvents;
                    dr["RefIDToTarif"] = x.RefIDToTarif.AutoIDMitgliedschaft;
                    dr["DisplayName"] = x.RefToTeilnehmer.DisplayName;
                    dr["TNID"] = x.RefToTeilnehmer.TNID;
                    dr["Select"] = false;
                    dr["Reference"] = x.RefToTeilnehmer.Reference;
                    dr["ReleationToParent"] = x.RefToTeilnehmer.RelationToParent;
                    dr["AutoIDNMTeilnehmerTarife"] = x.AutoIDNMTeilnehmerTarife;
                    tblresult.Rows.Add(dr);
                }
                else
                    Console.WriteLine("Ausgesondert...");
            }
            // Rows follow the query's enumeration order; no sorting is applied here.
            return tblresult;
        }
      
        /// <summary>
        /// Mapping der Historie
        /// Diese wird in der Induviduellen Ansicht für TNs und auch über alle TNs gleichzeitig nutzbar
        /// </summary>
        /// <param name="TNID"></param>
        /// <returns></returns>
        public static List<tblNMKurseTeilnehmer> dtMapviewTeilnehmerHistorie(Int32 TNID)
        {
            // Same result as the Session overload, run against XpoDefault.Session.
            return dtMapviewTeilnehmerHistorie(TNID, XpoDefault.Session);
        }

        /// <summary>
        /// Mapping der Historie
        /// Diese wird in der Induviduellen Ansicht für TNs und auch über alle TNs gleichzeitig nutzbar
        /// </summary>
        /// <param name="TNID"></param>
        /// <returns></returns>
        public static List<tblNMKurseTeilnehmer> dtMapviewTeilnehmerHistorie(Int32 TNID, Session ses)
        {
            //wird benutzt, um die propertyspalten vorzudefinieren
            using (DataTable tbl = new DataTable())
            {
                if (!tbl.Columns.Contains("KursGestrichen"))
                {
                    tbl.Columns.Add("KursGestrichen", typeof(Boolean));
                    tbl.Columns.Add("WarteListe", typeof(Boolean));
                    tbl.Columns.Add("Unentschlossen", typeof(Boolean));
                    tbl.Columns.Add("Teamleiter", typeof(Boolean));
                    tbl.Columns.Add("Teilnehmer", typeof(Boolean));
                    tbl.Columns.Add("Assistent", typeof(Boolean));
                    tbl.Columns.Add("RefIDtblTeilnehmer", typeof(Int32));
                    tbl.Columns.Add("Nachname", typeof(String));
                    tbl.Columns.Add("Vorname", typeof(String));
                    tbl.Columns.Add("DisplayName", typeof(String));
                    tbl.Columns.Add("GuidIDKurs", typeof(String));
                    tbl.Columns.Add("Anwesend", typeof(Boolean));
                    tbl.Columns.Add("AbwesenheitsGrund", typeof(String));
                    tbl.Columns.Add("BookingDate", typeof(DateTime));
                    tbl.Columns.Add("ClosedCase", typeof(Boolean));
                    tbl.Columns.Add("InAbrechnungEingetragen", typeof(Boolean));
                    tbl.Columns.Add("DisplayedKursName", typeof(String));
                    tbl.Columns.Add("Kursnummer", typeof(String));
                    tbl.Columns.Add("StartTime", typeof(DateTime));
                    tbl.Columns.Add("Raum", typeof(String));
                    tbl.Columns.Add("Standortname", typeof(String));
                    tbl.Columns.Add("RaumDisplayName", typeof(String));
                    tbl.Columns.Add("VerrechnungsID", typeof(Int32));
                    tbl.Columns.Add("Tarif", typeof(String));
                    tbl.Columns.Add("Teil", typeof(Boolean));
                    tbl.Columns.Add("Assi", typeof(Boolean));
                    tbl.Columns.Add("Leiter", typeof(Boolean));
                    tbl.Columns.Add("gestrichen", typeof(Boolean));
                    tbl.Columns.Add("ANWESEND", typeof(Boolean));
                }
            }
            
            XPQuery<tblNMKurseTeilnehmer> xpq = new XPQuery<tblNMKurseTeilnehmer>(ses);
            IEnumerable< tblNMKurseTeilnehmer > l;
            // TNID 0 selects every booking row of all participants; any other value only that
            // participant's rows.
            if (TNID == 0)
                l = xpq.Select(c => c);
            else
                l = xpq.Where(c => c.RefIDtblTeilnehmer.TNID == TNID);
            // ToList runs the query now, so the caller gets a fixed list that later changes in the
            // session do not alter.
            List<tblNMKurseTeilnehmer> listnm = l.ToList();
            return listnm;
        }

        /// <summary>
        /// Mapping der Historie
        /// Diese wird in der Induviduellen Ansicht für TNs und auch über alle TNs gleichzeitig nutzbar
        /// </summary>
        /// <param name="TNID"></param>
        /// <returns></returns>
        public static IEnumerable<tblNMKurseTeilnehmer> dtMapviewTeilnehmerHistorie(Int32 TNID, Boolean enumerable)
        {
            // Forwards to the deferred Session overload using XpoDefault.Session.
            return dtMapviewTeilnehmerHistorie(TNID, XpoDefault.Session, enumerable);
        }

        /// <summary>
        /// Mapping der Historie
        /// Diese wird in der Induviduellen Ansicht für TNs und auch über alle TNs gleichzeitig nutzbar
        /// </summary>
        /// <param name="TNID"></param>
        /// <returns></returns>
        public static IEnumerable<tblNMKurseTeilnehmer> dtMapviewTeilnehmerHistorie(Int32 TNID, Session ses, Boolean enumerable)
        {
            // Same selection as the list overload: all bookings for TNID 0, otherwise those of
            // that participant.
            XPQuery<tblNMKurseTeilnehmer> xpq = new XPQuery<tblNMKurseTeilnehmer>(ses);
            IEnumerable<tblNMKurseTeilnehmer> l;
            if (TNID == 0)
                l = xpq.Select(c => c);
            else
                l = xpq.Where(c => c.RefIDtblTeilnehmer.TNID == TNID);

            // Returns the query itself without running it, so each enumeration by the caller
            // queries the session again and sees its current state.
            return l;
        }

        /// <summary>
        /// Mapping der Auswertung der offenen Zahlungstermine
        /// </summary>
        /// <returns></returns>
        public static DataTable dtMapViewAuswertung()
        {
            // Same result as the Session overload, run against XpoDefault.Session.
            return dtMapViewAuswertung(XpoDefault.Session);
        }

        /// <summary>
        /// Mapping der Auswertung der offenen Zahlungstermine
        /// </summary>
        /// <returns></returns>
        public static DataTable dtMapViewAuswertung(Session ses)
        {
            // Rows are filled by position below: indexes 0 to 24 follow the order of the
            // Columns.Add calls, while Standort and Raum, at positions 25 and 26, are set by name.
            // Inserting or reordering a column shifts every later index.
            DataTable dt = new DataTable();

            if (!dt.Columns.Contains("OriginalNetto"))
            {
                dt.Columns.Add("OrigninalNetto", typeof(Decimal));
                dt.Columns.Add("AnzahlZahlungen", typeof(Int32));
                dt.Columns.Add("CashBetrag", typeof(Decimal));
                dt.Columns.Add("Ausfuehrungstermin", typeof(DateTime));
                dt.Columns.Add("isProcessedCashTermine", typeof(Boolean));
                dt.Columns.Add("processedSpecialESR", typeof(Boolean));
                dt.Columns.Add("Barzahlung", typeof(Boolean));
                dt.Columns.Add("CreatorCashTermin", typeof(String));
                dt.Columns.Add("Mahnstufe", typeof(Int32));
                dt.Columns.Add("Rabatt", typeof(Decimal));
                dt.Columns.Add("RabattText", typeof(String));
                dt.Columns.Add("Anmeldeart", typeof(String));
                dt.Columns.Add("Expired", typeof(Boolean));
                dt.Columns.Add("Prolongued", typeof(Boolean));
                dt.Columns.Add("Description", typeof(String));
                dt.Columns.Add("Vorname", typeof(String));
                dt.Columns.Add("Nachname", typeof(String));
                dt.Columns.Add("DisplayName", typeof(String));
                dt.Columns.Add("Kursname", typeof(String));
                dt.Columns.Add("Kursnummer", typeof(String));
                dt.Columns.Add("KursOrtID", typeof(Int32));
                dt.Columns.Add("KursRaumID", typeof(Int32));
                dt.Columns.Add("KursBezeichung", typeof(String));
                dt.Columns.Add("entwertet", typeof(Boolean));
                dt.Columns.Add("Kursgruppe", typeof(String));
                dt.Columns.Add("Standort", typeof(String));
                dt.Columns.Add("Raum", typeof(String));
            }

            XPQuery<tblCashTermine> xp = new XPQuery<tblCashTermine>(ses);
            // Only payment dates not entwertet and not marked for deletion are read, so column 23
            // holds false in every row produced.
            var l = xp.Where(c => c.entwertet == false && c.forDeletion == false);

            DataRow dr;
            foreach (tblCashTermine x in l)
            {
                // Payment dates without a participant tariff produce no row at all.
                if (x.ReferenzTeilnehmerTarif != null)
                {
                    dr = dt.NewRow();

                    // Columns 0 to 10 come straight from the payment date itself.
                    dr[0] = x.OriginalNetto;
                    dr[1] = x.AnzahlZahlungen;
                    dr[2] = x.CashBetrag;
                    dr[3] = x.Ausfuehrungstermin;
                    dr[4] = x.isProcessedCashTermine;
                    dr[5] = x.processedSpecialESR;
                    dr[6] = x.Barzahlung;
                    dr[7] = x.CreatorCashTermin;
                    dr[8] = x.Mahnstufe;
                    dr[9] = x.Rabatt;
                    dr[10] = x.RabattText;

                    // Columns 11 to 14 come from the linked participant tariff and its tariff
                    // description.
                    dr[11] = x.ReferenzTeilnehmerTarif.Anmeldeart;
                    dr[12] = x.ReferenzTeilnehmerTarif.Expired;
                    dr[13] = x.ReferenzTeilnehmerTarif.Prolongued;

                    dr[14] = x.ReferenzTeilnehmerTarif.RefIDToTarif.Description;

                    // Without a participant the three name columns get empty strings, so they
                    // never hold DBNull.
                    if (x.ReferenzTeilnehmerTarif.RefToTeilnehmer != null)
                    {
                        dr[15] = x.ReferenzTeilnehmerTarif.RefToTeilnehmer.Vorname;
                        dr[16] = x.ReferenzTeilnehmerTarif.RefToTeilnehmer.Nachname;
                        dr[17] = x.ReferenzTeilnehmerTarif.RefToTeilnehmer.DisplayName;
                    }
                    else
                    {
                        dr[15] = String.Empty;
                        dr[16] = String.Empty;
                        dr[17] = String.Empty;
                    }

                    // With a course, columns 18 to 22 and Standort and Raum come from it, its room
                    // and its course pool entry; without one, the text columns get "n.A." and both
                    // ids 0.
                    if (x.ReferenzTeilnehmerTarif.GuidIDFromCourse != null)
                    {
                        dr[18] = x.ReferenzTeilnehmerTarif.GuidIDFromCourse.DisplayedKursName;
                        dr[19] = x.ReferenzTeilnehmerTarif.GuidIDFromCourse.Kursnummer;
                        // Index 20 is the location of the course's room and index 21 the room.
                        dr[20] = x.ReferenzTeilnehmerTarif.GuidIDFromCourse.KursRaumID.refTotblKurstandorte?.KursStandortID ?? 0;
                        dr[21] = x.ReferenzTeilnehmerTarif.GuidIDFromCourse.KursRaumID.IDtblStandortDetails;
                        dr[22] = x.ReferenzTeilnehmerTarif.GuidIDFromCourse.KursIDReftblKursPool.KursBezeichung;

                        // A null or empty course location becomes an empty string, so Standort
                        // never stays DBNull.
                        if (String.IsNullOrEmpty(x.ReferenzTeilnehmerTarif.GuidIDFromCourse.Location) == false)
                            dr["Standort"] = x.ReferenzTeilnehmerTarif.GuidIDFromCourse.Location;
                        else
                            dr["Standort"] = String.Empty;

                        // Same fallback for the room name: empty string when Raum is null or
                        // empty.
                        if (string.IsNullOrEmpty(x.ReferenzTeilnehmerTarif.GuidIDFromCourse.KursRaumID.Raum) == false)
                            dr["Raum"] = x.ReferenzTeilnehmerTarif.GuidIDFromCourse.KursRaumID.Raum;
                        else
                            dr["Raum"] = String.Empty;
                    }
                    else
                    {
                        dr[18] = "n.A.";
                        dr[19] = "n.A.";
                        dr[20] = 0;
                        dr[21] = 0;
                        dr[22] = "n.A.";
                        dr["Standort"] = string.Empty;
                        dr["Raum"] = string.Empty;
                    }

                    dr[23] = x.entwertet;

                    // Without a course grouping the Kursgruppe column shows "n.A.", the same
                    // placeholder used for missing course data.
                    if (String.IsNullOrEmpty(x.ReferenzTeilnehmerTarif.CourseGrouping) == false)
                        dr[24] = x.ReferenzTeilnehmerTarif.CourseGrouping;
                    else
                        dr[24] = "n.A.";

                    dt.Rows.Add(dr);
                }
            }


            // Returns all surviving payment dates in query order; with none, the table has its 27
            // columns and no rows.
            return dt;
        }
    }
}
