/*
 * Loads course, appointment and participant data from the database into the collections and
 * dictionaries of the shared centralTempDataStore instance. Belegungsdaten picks the timeline
 * entries whose status is in a chosen set and fills several occupancy lists through the
 * loadAuslastungs… methods. For each course it then takes the largest value each list holds for
 * that course and hands the figures to KursMaintimelineTempDataStorage. loadAllCourses loads or
 * reloads allCourses, narrows it with in-memory filters and then calls Belegungsdaten. The
 * xpKursTermineLoad overloads keep the highest appointment auto ID in anzTermineKalender, so that
 * later calls fetch only rows above it.
 */
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using K3.classes;
using KursOrganizer;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;



namespace K3Daten.Data
{
    public partial class centralTempDataStore : IDisposable
    {
        /// <summary>
        /// Builds the status set before querying. Four statuses are always included, allCourses
        /// adds the cancelled and postponed ones, and withPlanned adds geplant inside its branch
        /// ahead of the query.
        /// </summary>
        public void Belegungsdaten(bool withPlanned, bool allCourses = false)
        {
            

            Console.WriteLine(" t: Belegungsdaten Anfang: " + DateTime.Now.ToString("hh:mm:ss.fff"));

            List<buchungsStatus> bList = new List<buchungsStatus>();
            bList.Add(buchungsStatus.Ausgebucht);
            bList.Add(buchungsStatus.feststehend);
            bList.Add(buchungsStatus.wirdDurchgeführt);
            bList.Add(buchungsStatus.Angelegt);

            if (allCourses)
            {
                bList.Add(buchungsStatus.stornertOhneAB);
                bList.Add(buchungsStatus.Verschoben);
            }


            // Both branches run the same query and loads. They differ in the first argument of the
            // make-up load.
            if (withPlanned)
            {
                // Added before the query runs, so planned courses are part of courseList in this
                // branch only.
                bList.Add(buchungsStatus.geplant);
                XPQuery<tblKursTimelineMainEntry> query = new XPQuery<tblKursTimelineMainEntry>(DevExpress.Xpo.XpoDefault.Session);


                // Fetches only the course GUIDs of timeline entries whose Status is in bList. The
                // query runs on XpoDefault.Session.
                List<Guid> courseList = query.Where(c => bList.Contains(c.Status)).Select(c => c.GuidKursID).ToList();

                Console.WriteLine(" t: auslastung start: " + DateTime.Now.ToString("hh:mm:ss.fff"));

                // These three loads receive courseList, and they fill AuslastungsList,
                // AuslastungsListAbHeute and AuslastungsListTeilnehmerPlusNachholer for those
                // courses.
                loadAuslastungslist(true, 1000, courseList);
                loadAuslastungslistAbHeute(true, 0, courseList);
                loadAuslastungsParticipantsPlusTeilnehmerlist(true, 1000, courseList);

                // The waiting-list and make-up loads take no course list, so their lists can hold
                // rows for other courses. The loop below reads only the keys in courseList.
                loadAuslastungslistWarteliste(true, 1000);
                loadAuslastungslistNachholer(true, 1000);

                // Each figure is the maximum of one column over the rows with this course's GUID,
                // or 0 when none match. For example, if AuslastungsList has rows for the key with
                // Teilnehmer 3 and 5, and there are no waiting-list rows, then exC = 5 and inC =
                // 0.
                foreach (Guid key in courseList)
                {
                    int inC = 0;
                    int exC = 0;
                    // The count check comes first because Max on an empty sequence throws
                    // InvalidOperationException.
                    if (AuslastungsList.Where(x => x.guid == key).Count() > 0)
                        exC = AuslastungsList.Where(c => c.guid == key).Select(c => c.Teilnehmer).Max();
                    if (AuslastungsListWarteliste.Where(x => x.guid == key).Count() > 0)
                        inC = AuslastungsListWarteliste.Where(c => c.guid == key).Select(c => c.Warteliste).Max();
                    int avC2 = 0;
                    if (AuslastungsListAbHeute.Where(x => x.guid == key).Count() > 0)
                        avC2 = AuslastungsListAbHeute.Where(c => c.guid == key).Select(c => c.Teilnehmer).Max();
                    int exC2 = 0;

                    if (AuslastungsListNachholer.Where(x => x.guid == key).Count() > 0)
                        exC2 = AuslastungsListNachholer.Where(c => c.guid == key).Select(c => c.Nachholer).Max();

                    int inN = 0;

                    if (AuslastungsListTeilnehmerPlusNachholer.Where(x => x.guid == key).Count() > 0)
                        inN = AuslastungsListTeilnehmerPlusNachholer.Where(c => c.guid == key).Select(c => c.Teilnehmer).Max();

                    // The argument order is participants, participants from today, waiting list,
                    // make-up participants, and participants plus make-up.
                    KursMaintimelineTempDataStorage.AddTimelineDataToDictionarys(key, exC, avC2, inC, exC2, inN);
                }

            }
            else
            {
                Console.WriteLine(" t:TL Start: " + DateTime.Now.ToString("hh:mm:ss.fff"));

                Console.WriteLine(" t:TL ENDE: " + DateTime.Now.ToString("hh:mm:ss.fff"));

                XPQuery<tblKursTimelineMainEntry> query = new XPQuery<tblKursTimelineMainEntry>(DevExpress.Xpo.XpoDefault.Session);

                List<Guid> courseList = query.Where(c => bList.Contains(c.Status)).Select(c => c.GuidKursID).ToList();

                Console.WriteLine(" t: auslastung start: " + DateTime.Now.ToString("hh:mm:ss.fff"));

                loadAuslastungslist(true, 1000, courseList);
                loadAuslastungslistAbHeute(true, 0, courseList);
                loadAuslastungsParticipantsPlusTeilnehmerlist(true, 1000, courseList);

                Console.WriteLine(" t: WL Start: " + DateTime.Now.ToString("hh:mm:ss.fff"));

                loadAuslastungslistWarteliste(true, 1000);
                // The make-up load gets false here, while the planned branch passes true.
                loadAuslastungslistNachholer(false, 1000);

                Console.WriteLine(" t: auslastung ende: " + DateTime.Now.ToString("hh:mm:ss.fff"));

                Console.WriteLine(" t:iteration start: " + DateTime.Now.ToString("hh:mm:ss.fff"));

                // Makes sure log1.txt exists in the process's current working directory before the
                // loop starts.
                if (!File.Exists("log1.txt"))
                {
                    File.Create("log1.txt");
                }

                // Same per-course aggregation as the planned branch. A missing row in any list
                // yields 0 for that figure.
                foreach (Guid key in courseList)
                {
                    int inC = 0;
                    int exC = 0;
                    if (AuslastungsList.Where(x => x.guid == key).Count() > 0)
                        exC = AuslastungsList.Where(c => c.guid == key).Select(c => c.Teilnehmer).Max();
                    if (AuslastungsListWarteliste.Where(x => x.guid == key).Count() > 0)
                        inC = AuslastungsListWarteliste.Where(c => c.guid == key).Select(c => c.Warteliste).Max();
                    int avC2 = 0;
                    if (AuslastungsListAbHeute.Where(x => x.guid == key).Count() > 0)
                        avC2 = AuslastungsListAbHeute.Where(c => c.guid == key).Select(c => c.Teilnehmer).Max();
                    int exC2 = 0;

                    if (AuslastungsListNachholer.Where(x => x.guid == key).Count() > 0)
                        exC2 = AuslastungsListNachholer.Where(c => c.guid == key).Select(c => c.Nachholer).Max();

                    int inN = 0;

                    if (AuslastungsListTeilnehmerPlusNachholer.Where(x => x.guid == key).Count() > 0)
                        inN = AuslastungsListTeilnehmerPlusNachholer.Where(c => c.guid == key).Select(c => c.Teilnehmer).Max();

                    KursMaintimelineTempDataStorage.AddTimelineDataToDictionarys(key, exC, avC2, inC, exC2, inN);
                }

                Console.WriteLine(" t:iteration ende: " + DateTime.Now.ToString("hh:mm:ss.fff"));

            }

            Console.WriteLine(" t:Belegungsdaten ENDE: " + DateTime.Now.ToString("hh:mm:ss.fff"));

        }


        /// <summary>
        /// Runs the synchronous loader on a thread-pool thread. Awaiting it passes any exception on
        /// to the caller.
        /// </summary>
        public async static Task LoadKursMaintimelineParticipantsData()
        {
            await Task.Run(() => loadKursMaintimelineParticipantsData());
        }




        /// <summary>
        /// Uses a new session from dbConnect instead of XpoDefault.Session, which the instance
        /// loaders use. The status set has neither geplant nor the cancelled or postponed statuses.
        /// </summary>
        public static void loadKursMaintimelineParticipantsData()
        {
            List<buchungsStatus> bList = new List<buchungsStatus>();
            bList.Add(buchungsStatus.Ausgebucht);
            bList.Add(buchungsStatus.feststehend);
            bList.Add(buchungsStatus.wirdDurchgeführt);
            bList.Add(buchungsStatus.Angelegt);

            XPQuery<tblKursTimelineMainEntry> x = new XPQuery<tblKursTimelineMainEntry>(globaleWerte.Instance().dbConnect.GetNewSession());

            Console.WriteLine(" t:loadKursMaintimelineParticipantsData: " + DateTime.Now.ToString("hh:mm:ss.fff"));

            // Materializes the full entities before the loop, so each whole entry, not just its
            // GUID, goes to the storage.
            List<tblKursTimelineMainEntry> tlList = x.Where(c => bList.Contains(c.Status)).ToList();

            foreach (tblKursTimelineMainEntry tl in tlList)
            {
                KursMaintimelineTempDataStorage.AddTimelineDataToDictionarys(tl);
            }

            Console.WriteLine(" t:loadKursMaintimelineParticipantsData END: " + DateTime.Now.ToString("hh:mm:ss.fff"));
        }

        /// <summary>
        /// The server-side Criteria is set only when the collection is first created. Later calls
        /// just Reload, so InhouseData has effect only on the first call. The filters below are
        /// applied in memory to the loaded rows.
        /// </summary>
        public void loadAllCourses(bool InhouseData = false)
        {
            if (allCourses == null)
            {
                allCourses = new XPCollection<tblKursTimelineMainEntry>();

                if (InhouseData)
                    allCourses.Criteria = DevExpress.Data.Filtering.CriteriaOperator.Parse("[AttachedCustomer] is not null");

                allCourses.Load();
            }
            else
                allCourses.Reload();

            // A coordinator list replaces the trainer filter; the internal-courses exclusion is
            // combined with whichever of the two is in force.
            allCourses.Filter = null;
            // A non-empty trainer list limits the collection to those course GUIDs.
            if (TrainerGuidKurse != null && TrainerGuidKurse.Count > 0)
            {
                DevExpress.Data.Filtering.CriteriaOperator x = new DevExpress.Data.Filtering.InOperator("GuidKursID", TrainerGuidKurse);
                allCourses.Filter = x;
            }

            if (kursKoordinatorenKurse != null && kursKoordinatorenKurse.Count > 0)
            {
                DevExpress.Data.Filtering.CriteriaOperator x = new DevExpress.Data.Filtering.InOperator("GuidKursID", kursKoordinatorenKurse);
                allCourses.Filter = x;
            }

            // The configured GUID string is parsed with new Guid, so a malformed value throws
            // FormatException here. The exclusion is ANDed onto whatever filter is set.
            if (!string.IsNullOrEmpty(publicProperties.Instance().PropertiesClass.GuidInternalCourses))
            {
                DevExpress.Data.Filtering.CriteriaOperator x = CriteriaOperator.Parse("GuidKursID != '" + new Guid(publicProperties.Instance().PropertiesClass.GuidInternalCourses) + "'");
                allCourses.Filter = CriteriaOperator.And(allCourses.Filter, x);
            }

            Console.WriteLine("1:" + DateTime.Now.ToString("hh:mm:ss.fff"));

            Console.WriteLine("2 - participants to dict:" + DateTime.Now.ToString("hh:mm:ss.fff"));
            // Always refreshes occupancy with planned, cancelled and postponed courses included.
            Belegungsdaten(true, true);
        }

        /// <summary>
        /// Creates the single instance lazily on first access and returns the same object
        /// afterwards.
        /// </summary>
        public static centralTempDataStore Instance()
        {
            if (_instance == null)
            {
                _instance = new centralTempDataStore();
            }


            return _instance;
        }

        /// <summary>
        /// Loads the courses first, then rebuilds the 32×32 icon maps for course pools (by
        /// IDKursPool) and locations (by KursStandortID). Clearing first lets repeated calls
        /// rebuild from scratch, and entries without an image are skipped.
        /// </summary>
        public void loadInitialCourses(DevExpress.Utils.ImageCollection imagesStatus, bool AlleKurseAnzeigen, bool loadNew)
        {
            loadCourses();

            XPQuery<tblKursPool> txt = new XPQuery<tblKursPool>(DevExpress.Xpo.XpoDefault.Session);

            CourseImages.Clear();
            iconKurs.Clear();

            foreach (tblKursPool tx in txt)
            {
                if (tx.KursIcon != null)
                    iconKurs.Add(tx.IDKursPool, tx.KursIcon.resizeImage(new Size(32, 32)));
            }

            XPQuery<tblKursstandorte> KursStandorte = new XPQuery<tblKursstandorte>(DevExpress.Xpo.XpoDefault.Session);

            iconOrte.Clear();

            foreach (tblKursstandorte standort in KursStandorte)
            {
                if (standort.allgemeinesBild != null)
                    iconOrte.Add(standort.KursStandortID, standort.allgemeinesBild.resizeImage(new Size(32, 32)));

            }

        }
        /// <summary>
        /// On the first call, loads appointments that have a course, start after the lookback date
        /// and have a Status other than 4 or 6. Later calls Reload and then append rows whose
        /// AutoIDKursDates is above the stored maximum. The incremental query uses only that ID
        /// condition.
        /// </summary>
        public void xpKursTermineLoad()
        {
            if (xpKursTermineIntern == null)
            {
                xpKursTermineIntern = new XPCollection<tblKursTimeline>();
                // With a lookback of 30 days, d is midnight 30 days before today. Only
                // appointments starting strictly after that point are loaded.
                DateTime d = DateTime.Today.AddDays(-1 * globaleWerte.Instance().rueckblickendeTageTermine).Date;

                var kursCriteria = CriteriaOperator.Parse("NOT IsNull(GuidKursID)");

                BinaryOperator dC = new BinaryOperator(new OperandProperty("StartTime"), new OperandValue(d), BinaryOperatorType.Greater);

                // The BinaryOperator is turned into criteria text by string concatenation and
                // combined with the status and course conditions.
                CriteriaOperator cr = CriteriaOperator.Parse("Not [Status] In (4, 6) AND " + dC + " AND " + kursCriteria);

                xpKursTermineIntern.Criteria = cr;

                try {
                    xpKursTermineIntern.Load();
                    // anzTermineKalender stores the highest loaded auto ID, or 0 when nothing was
                    // loaded. This is the threshold the incremental branch uses.
                    if (xpKursTermineIntern.Count > 0)
                        anzTermineKalender = xpKursTermineIntern.Max(x => x.AutoIDKursDates);
                    else
                    {
                        anzTermineKalender = 0;
                    }
                }
            catch (Exception e)
                {
                    string test = e.Message;
                    // Retries after reconnecting XpoDefault.Session when its Connection is null,
                    // Broken or Open. The short-circuit || skips reading State when Connection is
                    // null. Otherwise the exception is dropped and anzTermineKalender keeps its
                    // previous value.
                    if (!(DevExpress.Xpo.XpoDefault.Session.Connection != null && DevExpress.Xpo.XpoDefault.Session.Connection.State != System.Data.ConnectionState.Broken) || DevExpress.Xpo.XpoDefault.Session.Connection.State == System.Data.ConnectionState.Open)
                    {
                        DevExpress.Xpo.XpoDefault.Session.Connect();
                        xpKursTermineIntern.Load();

                        if (xpKursTermineIntern.Count > 0)
                            anzTermineKalender = xpKursTermineIntern.Max(x => x.AutoIDKursDates);
                        else
                        {
                            anzTermineKalender = 0;
                        }
                    }
                }
            }
            else
            {
                xpKursTermineIntern.Reload();

                XPQuery<tblKursTimeline> query = new XPQuery<tblKursTimeline>(DevExpress.Xpo.XpoDefault.Session);

                // Selects only appointments created after the last recorded maximum ID, so
                // repeated calls grow the collection incrementally.
                IEnumerable<tblKursTimeline> y = query.Where(c => c.AutoIDKursDates > anzTermineKalender);
                xpKursTermineIntern.AddRange(y);

                if (xpKursTermineIntern.Count > 0)
                    anzTermineKalender = xpKursTermineIntern.Max(x => x.AutoIDKursDates);
                else
                {
                    anzTermineKalender = 0;
                }

            }
        }

        /// <summary>
        /// Same as the parameterless overload, but the collection is bound to the given session and
        /// there is no non-null course condition. The reconnect and the incremental query still use
        /// XpoDefault.Session.
        /// </summary>
        public void xpKursTermineLoad(Session ses)
        {
            if (xpKursTermineIntern == null)
            {
                xpKursTermineIntern = new XPCollection<tblKursTimeline>(ses);
                DateTime d = DateTime.Today.AddDays(-1 * globaleWerte.Instance().rueckblickendeTageTermine).Date;

                BinaryOperator dC = new BinaryOperator(new OperandProperty("StartTime"), new OperandValue(d), BinaryOperatorType.Greater);

                CriteriaOperator cr = CriteriaOperator.Parse("Not [Status] In (4, 6) AND " + dC);
                xpKursTermineIntern.Criteria = cr;

                try
                {
                    xpKursTermineIntern.Load();
                    if (xpKursTermineIntern.Count > 0)
                        anzTermineKalender = xpKursTermineIntern.Max(x => x.AutoIDKursDates);
                    else
                    {
                        anzTermineKalender = 0;
                    }
                }
                catch (Exception e)
                {
                    string test = e.Message;
                    // The non-short-circuit | evaluates both State reads. The load is retried only
                    // when the state is Broken or Open.
                    if (DevExpress.Xpo.XpoDefault.Session.Connection.State == System.Data.ConnectionState.Broken | DevExpress.Xpo.XpoDefault.Session.Connection.State == System.Data.ConnectionState.Open)
                    {
                        DevExpress.Xpo.XpoDefault.Session.Connect();
                        xpKursTermineIntern.Load();

                        if (xpKursTermineIntern.Count > 0)
                            anzTermineKalender = xpKursTermineIntern.Max(x => x.AutoIDKursDates);
                        else
                        {
                            anzTermineKalender = 0;
                        }
                    }
                }
            }
            else
            {
                xpKursTermineIntern.Reload();

                XPQuery<tblKursTimeline> query = new XPQuery<tblKursTimeline>(DevExpress.Xpo.XpoDefault.Session);

                IEnumerable<tblKursTimeline> y = query.Where(c => c.AutoIDKursDates > anzTermineKalender);
                // Count enumerates the query once, and AddRange runs it a second time.
                Console.WriteLine(y.Count());
                xpKursTermineIntern.AddRange(y);

                if (xpKursTermineIntern.Count > 0)
                    anzTermineKalender = xpKursTermineIntern.Max(x => x.AutoIDKursDates);
                else
                {
                    anzTermineKalender = 0;
                }

            }
        }


        /// <summary>
        /// Reuses or creates the collection and replaces its criteria with the one parsed from an
        /// empty string. This drops the date and status conditions set by the other overloads
        /// before loading.
        /// </summary>
        public void xpKursTermineLoad(bool t)
        {
            if (xpKursTermineIntern == null)
            {

                xpKursTermineIntern = new XPCollection<tblKursTimeline>();
            }

            DevExpress.Data.Filtering.CriteriaOperator x = DevExpress.Data.Filtering.CriteriaOperator.Parse("");
            xpKursTermineIntern.Criteria = x;

            xpKursTermineIntern.Load();
        }

        /// <summary>
        /// Returns a fresh collection holding only this course's appointments. LoadingEnabled is
        /// off so that the collection holds only the added items and does not fetch rows on its
        /// own.
        /// </summary>
        public XPCollection<tblKursTimeline> getTermineDesKurses(Guid guid)
        {
            internXP = null;

            if (internXP == null)
                internXP = new XPCollection<tblKursTimeline>();

            internXP.LoadingEnabled = false;

            try
            {
                XPQuery<tblKursTimeline> xz = new XPQuery<tblKursTimeline>(DevExpress.Xpo.XpoDefault.Session);

                IQueryable<tblKursTimeline> dzz = xz.Where(c => c.GuidKursID.GuidKursID == guid);

                // AddRange enumerates the query against the default session, so a database error
                // surfaces here and goes to the fallback.
                internXP.AddRange(dzz);
            }
            catch (Exception e)
            {
                string test = e.Message;

                // The fallback filters the cached appointments in memory. It therefore sees only
                // rows within the cache's date and status range, and it expects one of the
                // xpKursTermineLoad overloads to have run.
                xpKursTermineIntern.Reload();

                IEnumerable<tblKursTimeline> dz = xpKursTermineIntern.Where(c => c.GuidKursID.GuidKursID == guid);

                internXP.AddRange(dz);
            }



            return internXP;
        }

        /// <summary>
        /// Loads all participants on the first call and reloads them on later calls.
        /// anzTeilnehmerUeberwachung then holds the highest TNID; for IDs 4, 9 and 12 it becomes
        /// 12.
        /// </summary>
        public void xpTeilnehmerLoad()
        {

            if (xpTeilnehmerIntern == null)
            {
                xpTeilnehmerIntern = new XPCollection<tblTeilnehmer>();


                xpTeilnehmerIntern.Load();
            }
            else
            {
                xpTeilnehmerIntern.Reload();
            }

            try
            {
                int maxTnId = xpTeilnehmerIntern.Max(x => x.TNID);
                anzTeilnehmerUeberwachung = maxTnId;
            }
            catch
            {
                // Max throws on an empty collection, so this path sets the count, which is then 0.
                anzTeilnehmerUeberwachung = xpTeilnehmerIntern.Count;
            }
        }

    }
}
