/*
 * Holds several static and instance helpers. They run one-time MySQL schema changes, walk the
 * reporting hierarchy of internal participants up and down, read and write JSON files, pick
 * follow-up courses, and build quarter and year codes. Each migration block in SetUTF8Updates
 * looks for a centralStorageEngine record with a fixed DocName. Only when that record is missing
 * does it run its ALTER statements and then save the record, so each block runs once per database.
 * GetAllBosses and GetAllSubordinates first fill the instance field companyList. Their recursive
 * helpers then read that list and append to bossesList or subordinatesList, so the public method
 * must run before its helper.
 */
using DevExpress.Xpo;
using DevExpress.Xpo.Metadata;
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Windows.Forms;
using DevExpress.Data.Filtering;
using DevExpress.Data.Linq;
using DevExpress.Data.Linq.Helpers;
using DevExpress.LookAndFeel;
using DevExpress.XtraEditors;
using DevExpress.XtraPrinting;
using DevExpress.XtraScheduler;
using K3DBAL;
using K3DBAL.Caption;
using K3DBAL.Tools;
using K3Daten;
using K3Daten.Data;
using K3Daten.Labels;
using KursOrganizer.Data;
using Itenso.TimePeriod;
using ITimePeriod = Itenso.TimePeriod.ITimePeriod;
using Printer;
using DevExpress.XtraLayout.Customization.Controls;
using DevExpress.XtraScheduler.iCalendar.Components;
using DevExpress.XtraLayout;
using Cursor = System.Windows.Forms.Cursor;
using System.Runtime.ConstrainedExecution;
using K3CommonControlsLibrary.Enums;
using DevExpress.XtraSplashScreen;
using DevExpress.Xpo.DB;
using DevExpress.XtraGrid;
using Label = System.Windows.Forms.Label;

namespace K3Daten
{
    public partial class HelperClassStreamHelper
    {

        #region UTF-8 SetUTF8Updates

        /// <summary>
        /// Runs each block in turn. A block whose marker already exists is skipped, so a database
        /// that is fully migrated only pays for five lookups. The wait form sp is used only by the
        /// last block, and window is not read here.
        /// </summary>
        public static void SetUTF8Updates(Session ses, DevExpress.XtraSplashScreen.SplashScreenManager sp , IWin32Window window)
        {
            // The "ProjectsChanges" block widens tblKursTimeline.ResourceIDs to VARCHAR(1000),
            // using MySQL MODIFY COLUMN syntax, and discards any error without telling the user.
            centralStorageEngine basic = ses.FindObject<centralStorageEngine>(new DevExpress.Data.Filtering.BinaryOperator("DocName", "ProjectsChanges"));
            if (basic == null)
            {
                try
                {
                    ses.ExecuteQuery($"ALTER TABLE tblKursTimeline MODIFY COLUMN ResourceIDs VARCHAR(1000);");
                }
                catch
                {

                }

                // The marker is saved whether or not the ALTER succeeded. A failed change is
                // therefore not tried again on the next start.
                centralStorageEngine store = new centralStorageEngine(ses);
                store.DocName = "ProjectsChanges";
                store.VersionsID = 0;
                store.Save();
            }
           
            // The "UTF8Columns" block redeclares RtfText under its own name as a nullable utf8mb4
            // LONGTEXT. Errors are caught and dropped, and the marker is written afterwards in
            // every case.
            centralStorageEngine docs = ses.FindObject<centralStorageEngine>(new DevExpress.Data.Filtering.BinaryOperator("DocName", "UTF8Columns"));
            if (docs == null)
            {
               
                    try
                    {
                        ses.ExecuteQuery($"ALTER TABLE centralgenerateddocuments CHANGE COLUMN `RtfText` `RtfText` LONGTEXT CHARACTER SET 'utf8mb4' NULL DEFAULT NULL;");
                    }
                    catch (Exception ex)
                    {

                    }
                    centralStorageEngine store = new centralStorageEngine(ses);
                    store.DocName = "UTF8Columns";
                    store.VersionsID = 0;
                    store.Save();
                
            }
         
            // WICHTIG für durchsuchung Audit Text (Speichern von Filtern etc.)
            centralStorageEngine UTF8Update2 = ses.FindObject<centralStorageEngine>(new DevExpress.Data.Filtering.BinaryOperator("DocName", "UTF8Update2"));
            // Like the other blocks, this one saves a marker record, so both statements run
            // only once per database.
            if (UTF8Update2 == null)
            {
                try
                {
                    // CONVERT TO CHARACTER SET changes the table default and also rewrites every
                    // existing text column. The collation utf8mb4_0900_ai_ci ignores case and
                    // accents when comparing.
                    ses.ExecuteQuery($"ALTER TABLE `Audit` CONVERT TO CHARACTER SET utf8mb4 COLLATE utf8mb4_0900_ai_ci;");

                }
                catch (Exception ex)
                {
                    // The error is shown, but execution goes on to the next statement and to
                    // saving the marker.
                    XtraMessageBox.Show(ex.Message);
                }
                try
                {
                    ses.ExecuteQuery($"ALTER TABLE `ModificationInfo` CONVERT TO CHARACTER SET utf8mb4 COLLATE utf8mb4_0900_ai_ci;");

                }
                catch (Exception ex)
                {
                    XtraMessageBox.Show(ex.Message);
                }

                centralStorageEngine store = new centralStorageEngine(ses);
                store.DocName = "UTF8Update2";
                store.VersionsID = 0;
                store.Save();
            }


            centralStorageEngine UTF8Updates1Docs = ses.FindObject<centralStorageEngine>(new DevExpress.Data.Filtering.BinaryOperator("DocName", "UTF8Update1Docs"));
            if (UTF8Updates1Docs == null)
            {
                try
                {
                    // This table is converted with utf8mb4_unicode_ci, not with the
                    // utf8mb4_0900_ai_ci collation used by the other blocks.
                    ses.ExecuteQuery($"ALTER TABLE `centralGeneratedDocuments` CONVERT TO CHARACTER SET utf8mb4 COLLATE utf8mb4_unicode_ci;");


                }
                catch (Exception ex)
                {
                    XtraMessageBox.Show(ex.Message);
                }

                centralStorageEngine store = new centralStorageEngine(ses);
                store.DocName = "UTF8Update1Docs";
                store.VersionsID = 0;
                store.Save();
            }


            // The "UTF8Update1Again" block converts the database default and a fixed list of
            // tables. Each statement has its own try, so one failure does not stop the rest.
            centralStorageEngine store2 = ses.FindObject<centralStorageEngine>(new DevExpress.Data.Filtering.BinaryOperator("DocName", "UTF8Update1Again"));
            if (store2 == null)
            {
                // Shows the wait form only if it is not already visible.
                if (!sp.IsSplashFormVisible) sp.ShowWaitForm();
                try
                {
                    // Turns off foreign-key checks for this MySQL connection. With checks on,
                    // MySQL can refuse to convert a table whose columns take part in a foreign key
                    // with another table.
                    ses.ExecuteQuery($"SET foreign_key_checks = 0;");

                }
                catch (Exception ex)
                {
                    XtraMessageBox.Show(ex.Message);

                }
                // Takes the database name from the login form and turns null into an empty string.
                // Each backtick is doubled so the name stays one quoted identifier, for example
                // a`b becomes `a``b`.
                string dbName = (Datenbank.Login.frm_login.Instance().DataBaseName ?? "").Replace("`", "``");
                // ALTER DATABASE only changes the default for tables created later. The existing
                // tables are converted one by one below.
                string sentence = $"ALTER DATABASE `{dbName}` CHARACTER SET utf8mb4 COLLATE utf8mb4_0900_ai_ci;";
                try
                {
                    ses.ExecuteQuery(sentence);
                }
                catch (Exception ex)
                {
                    XtraMessageBox.Show(ex.Message);

                }

                try
                {
                    // From here on, each participant, course, timeline, booking and tariff table
                    // gets the same conversion and collation.
                    ses.ExecuteQuery($"ALTER TABLE `tblTeilnehmer` CONVERT TO CHARACTER SET utf8mb4 COLLATE utf8mb4_0900_ai_ci;");
                }
                catch (Exception ex)
                {

                    XtraMessageBox.Show(ex.Message);
                }

                try
                {
                    ses.ExecuteQuery($"ALTER TABLE `xpobjecttype` CONVERT TO CHARACTER SET utf8mb4 COLLATE utf8mb4_0900_ai_ci;");
                }
                catch (Exception ex)
                {
                    XtraMessageBox.Show(ex.Message);
                }

                try
                {
                    ses.ExecuteQuery($"ALTER TABLE `tblKursTimelineMainEntry` CONVERT TO CHARACTER SET utf8mb4 COLLATE utf8mb4_0900_ai_ci;");
                }
                catch (Exception ex)
                {
                    XtraMessageBox.Show(ex.Message);

                }
                try
                {
                    ses.ExecuteQuery($"ALTER TABLE `tblKursTimeline` CONVERT TO CHARACTER SET utf8mb4 COLLATE utf8mb4_0900_ai_ci;");
                }
                catch (Exception ex)
                {
                    XtraMessageBox.Show(ex.Message);
                }
                try
                {
                
                    ses.ExecuteQuery($"ALTER TABLE `tblNMKurseTeilnehmer` CONVERT TO CHARACTER SET utf8mb4 COLLATE utf8mb4_0900_ai_ci;");
                }
                catch (Exception ex)
                {
                    XtraMessageBox.Show(ex.Message);
                }
               
             
                try
                {
                    ses.ExecuteQuery($"ALTER TABLE  `tblTarifeTeilnehmer` CONVERT TO CHARACTER SET utf8mb4 COLLATE utf8mb4_0900_ai_ci;");
                }
                catch (Exception ex)
                {
                    XtraMessageBox.Show(ex.Message);

                } 
                
        
                try
                {
                    ses.ExecuteQuery($"ALTER TABLE `ToDoListsForCourses` CONVERT TO CHARACTER SET utf8mb4 COLLATE utf8mb4_0900_ai_ci;");
                }
                catch (Exception ex)
                {
                    // From this table on, any error message that contains "exist" (compared in
                    // lower case) is suppressed. Tables that are missing in a given installation
                    // therefore do not produce a message, while other errors are still shown.
                    if (!ex.Message.ToLower().Contains("exist"))
                        XtraMessageBox.Show(ex.Message);
                }
              

               
           
                try
                {
                    ses.ExecuteQuery($"ALTER TABLE `tblProducts` CONVERT TO CHARACTER SET utf8mb4 COLLATE utf8mb4_0900_ai_ci;");
                }
                catch (Exception ex)
                {
                    if (!ex.Message.ToLower().Contains("exist"))
                        XtraMessageBox.Show(ex.Message);
                }
             
           
                try
                {
                    ses.ExecuteQuery($"ALTER TABLE `tblOrders` CONVERT TO CHARACTER SET utf8mb4 COLLATE utf8mb4_0900_ai_ci;");
                }
                catch (Exception ex)
                {
                    if (!ex.Message.ToLower().Contains("exist"))
                        XtraMessageBox.Show(ex.Message);
                }
               
               
                try
                {
                    ses.ExecuteQuery($"ALTER TABLE `ProjectBaseTemplate` CONVERT TO CHARACTER SET utf8mb4 COLLATE utf8mb4_0900_ai_ci;");
                }
                catch (Exception ex)
                {
                    if (!ex.Message.ToLower().Contains("exist"))
                        XtraMessageBox.Show(ex.Message);
                }


                try
                {
                    ses.ExecuteQuery($"ALTER TABLE `Projects` CONVERT TO CHARACTER SET utf8mb4 COLLATE utf8mb4_0900_ai_ci;");
                }
                catch (Exception ex)
                {
                    if (!ex.Message.ToLower().Contains("exist"))
                        XtraMessageBox.Show(ex.Message);
                }
               

                try
                {
                    ses.ExecuteQuery($"ALTER TABLE `ProjectsTask` CONVERT TO CHARACTER SET utf8mb4 COLLATE utf8mb4_0900_ai_ci;");
                }
                catch (Exception ex)
                {
                    if (!ex.Message.ToLower().Contains("exist"))
                        XtraMessageBox.Show(ex.Message);
                }
               

                try
                {
                    ses.ExecuteQuery($"ALTER TABLE `ProjectsTimeSpendings` CONVERT TO CHARACTER SET utf8mb4 COLLATE utf8mb4_0900_ai_ci;");
                }
                catch (Exception ex)
                {
                    if (!ex.Message.ToLower().Contains("exist"))
                        XtraMessageBox.Show(ex.Message);
                }
              

                try
                {
                    ses.ExecuteQuery($"ALTER TABLE `ProjectsAppointment` CONVERT TO CHARACTER SET utf8mb4 COLLATE utf8mb4_0900_ai_ci;");
                }
                catch (Exception ex)
                {
                    if (!ex.Message.ToLower().Contains("exist"))
                        XtraMessageBox.Show(ex.Message);
                }
               


                try
                {
                    // Turns foreign-key checks back on. This runs after every conversion has been
                    // tried, whatever their results, because each one catches its own exception.
                    ses.ExecuteQuery($"SET foreign_key_checks = 1;");
                       
                }
                catch (Exception ex)
                {
                    if (!ex.Message.ToLower().Contains("exist"))
                        XtraMessageBox.Show(ex.Message);


                }

                // Writes the marker after all attempts. Any table whose conversion failed stays
                // unconverted until the marker is removed.
                centralStorageEngine store = new centralStorageEngine(ses);
                store.DocName = "UTF8Update1Again";
                store.VersionsID = 0;
                store.Save();
            }

        }

        #endregion UTF-8 SetUTF8Updates


        #region getAllBosses
        /// <summary>
        /// Wer ist alles meinem Chef?
        /// </summary>
        /// <param name="teilnehmer"></param>
        /// <returns></returns>
        public List<tblTeilnehmer> GetAllBosses(tblTeilnehmer teilnehmer)
        { 
            // Returns null, not an empty list, when the participant is missing, has no group, or
            // the group has no members. Callers must check for null.
            if (teilnehmer == null || string.IsNullOrWhiteSpace(teilnehmer.GroupIndexRepGuid))
            {
                return null;
            }

            // Loads from the cached participant store the entries that share this
            // GroupIndexRepGuid and are not company records. This becomes the search space for the
            // recursion.
            companyList = centralTempDataStore.Instance().xpTeilnehmerIntern.Where(x => !string.IsNullOrEmpty(x.GroupIndexRepGuid) && x.GroupIndexRepGuid.Equals(teilnehmer.GroupIndexRepGuid) && x.isFirmenEintrag == false).ToList();
            if (companyList == null || companyList.Count() == 0)
            {
                return null;
            }

            // Builds a fresh list on each call. The recursive helper only appends to it, so nearer
            // bosses come first.
            bossesList = new List<tblTeilnehmer>();
            GetAllBossesRekursiv(teilnehmer);
            return bossesList;

        }

        /// <summary>
        /// Wer ist alles meinem Chef?
        /// </summary>
        /// <param name="teilnehmer"></param>
        private void GetAllBossesRekursiv(tblTeilnehmer teilnehmer)
        { 
            // The recursion stops at a participant with no ParentInOrganisation.
            if (teilnehmer.ParentInOrganisation == null)
            {
               return;
            }
            // Looks up the parent by repGuid inside companyList. A parent from another group, or
            // one that is a company entry, is not found, and the climb ends there. Example: A
            // reports to B and B reports to C, all in one group, so the result is [B, C].
            tblTeilnehmer boss = companyList.Where(x=> !string.IsNullOrEmpty(x.repGuid) && x.repGuid.Equals(teilnehmer.ParentInOrganisation.repGuid)).FirstOrDefault();
            if (boss == null)
                return;

            bossesList.Add(boss);
            GetAllBossesRekursiv(boss);    
        }
        #endregion

        #region getAllSubordinates
        
        
        /// <summary>
        /// Wer ist alles mein Untergebener?
        /// </summary>
        /// <param name="teilnehmer"></param>
        /// <returns></returns>
        public List<tblTeilnehmer> GetAllSubordinates(tblTeilnehmer teilnehmer)
        { 
            // Follows the same null rules and the same group filter as GetAllBosses. The
            // difference is that it walks downward from the participant.
            if (teilnehmer == null || string.IsNullOrWhiteSpace(teilnehmer.GroupIndexRepGuid))
            {
                return null;
            }

            companyList = centralTempDataStore.Instance().xpTeilnehmerIntern.Where(x=> !string.IsNullOrEmpty(x.GroupIndexRepGuid) && x.GroupIndexRepGuid.Equals(teilnehmer.GroupIndexRepGuid) && x.isFirmenEintrag == false).ToList();
            if (companyList == null || companyList.Count() == 0)
            {
                return null;
            }

            // Builds a new result list on each call, which the recursive helper fills.
            subordinatesList = new List<tblTeilnehmer>();
            GetAllSubordinatesRekursiv(teilnehmer);
            return subordinatesList;
        }

        /// <summary>
        /// Wer ist alles mein Untergebener?
        /// </summary>
        /// <param name="teilnehmer"></param>
        private void GetAllSubordinatesRekursiv(tblTeilnehmer teilnehmer)
        {
            // Participants without a repGuid cannot be matched as anyone's parent, so the descent
            // stops at them.
            if (teilnehmer == null || string.IsNullOrWhiteSpace(teilnehmer.repGuid))
            {
                return;
            }

            // Direct reports are those whose ParentInOrganisation.repGuid equals this
            // participant's repGuid. The query is deferred, so Count, AddRange and foreach each
            // run it against companyList again.
            IEnumerable<tblTeilnehmer> employees = companyList.Where(x => x.ParentInOrganisation != null && !string.IsNullOrEmpty(x.ParentInOrganisation.repGuid) && x.ParentInOrganisation.repGuid.Equals(teilnehmer.repGuid));
            if (employees == null || employees.Count() == 0)
            {
                return;

            }
            // All direct reports are added before any recursion. Example: A has reports B and C,
            // and B has report D. Rek(A) adds B and C, then Rek(B) adds D, giving [B, C, D].
            subordinatesList.AddRange(employees);
            foreach (var employee in employees)
            {
                GetAllSubordinatesRekursiv(employee);
            }
        }

        #endregion

        #region Json file read/write
        /// <summary>
        /// Method to write Json files to objects
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="filePath"></param>
        /// <param name="objectToWrite"></param>
        /// <param name="append"></param>
        public static void WriteToJsonFile<T>(string filePath, T objectToWrite, bool append = false)
            where T : new()
        {
            // Serializes with Newtonsoft.Json default settings. When append is true, the text is
            // added after any existing content in the file, not merged into it.
            TextWriter writer = null;
            try
            {
                var contentsToWriteToFile = Newtonsoft.Json.JsonConvert.SerializeObject(objectToWrite);
                // StreamWriter creates the file if it is missing. Without append, it overwrites
                // the file.
                writer = new StreamWriter(filePath, append);
                writer.Write(contentsToWriteToFile);
            }
            finally
            {
                // Closing in finally flushes and releases the file even if serialization or
                // writing throws.
                if (writer != null)
                    writer.Close();
            }
        }

        /// <summary>
        /// Read Json file to Object
        /// </summary>
        public static T ReadFromJsonFile<T>(string filePath) where T : new()
        {
            // Reads the whole file into memory and deserializes it with Newtonsoft.Json. A missing
            // file makes the StreamReader constructor throw, and nothing here catches that.
            TextReader reader = null;
            try
            {
                reader = new StreamReader(filePath);
                var fileContents = reader.ReadToEnd();
                return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(fileContents);
            }
            finally
            {
                // The reader is closed whether deserialization succeeds or throws.
                if (reader != null)
                    reader.Close();
            }
        }
        #endregion
        #region (Kunde quabetec) Get Follow up courses for Suggested Follow Up window (Short/Long) based on the original course and conditions
        /// <summary>
        /// Method to compaire list of courses orginal with possible follow up based on conditions of the customer place
        /// </summary>
        /// <param name="lstGuidKursID">ids of the original courses</param>
        /// <param name="session">session of the booking training page to get the Xpcollection and List of coursemaininfo </param>
        /// <param name="customername">it could be cs / pa with difference condition</param>
        /// <returns></returns>
        public static List<SuggestedFollowUpCourses> GetFollowUpCourses(List<string> lstGuidKursID, Session session, string customername = "quabetec")
        {

            // Returns one entry per input id, in input order. GuidFollowUpCourse keeps its default
            // value when no course or no follow-up is found.
            List<SuggestedFollowUpCourses> lstFollowUpCourses = new List<SuggestedFollowUpCourses>();
            // Loads the tblKursTimelineMainEntry objects of the given session and filters them in
            // memory below.
            XPCollection<tblKursTimelineMainEntry> xpKurs = new XPCollection<tblKursTimelineMainEntry>(session);
 
            foreach (string guidKurs in lstGuidKursID)
            {
                SuggestedFollowUpCourses obj = new SuggestedFollowUpCourses();
                // Guid.Parse throws on a malformed id before any lookup takes place.
                obj.GuidOriginalCourse = Guid.Parse(guidKurs);
                // Compares against Guid.ToString(), which gives lowercase hyphenated text. Ids
                // passed in any other format do not match, and the entry is left without a
                // follow-up.
                tblKursTimelineMainEntry kurs = xpKurs.Where(k => k.GuidKursID.ToString() == guidKurs).FirstOrDefault();
                if (kurs != null)
                {

                    if (customername == "quabetec")
                    {
                        // For "quabetec", a follow-up is any later course in the same
                        // CourseGrouping whose course number ends in the same three characters. If
                        // several match, the last one in the collection wins.
                        List<tblKursTimelineMainEntry> followUpSameCourse = xpKurs.Where(t => t.CourseGrouping == kurs.CourseGrouping && t.StartTime > kurs.EndTime).ToList();
                        if (followUpSameCourse != null && followUpSameCourse.Count() > 0)
                        {
                            foreach (tblKursTimelineMainEntry f in followUpSameCourse)
                            {
                                // Takes the last three characters of each course number. For
                                // example, "22-02-0001" and "22-03-0001" both end in "001" and so
                                // match.
                                var x = kurs.Kursnummer.Substring(kurs.Kursnummer.Length - 3);
                                var y = f.Kursnummer.Substring(f.Kursnummer.Length - 3);
                                //make sure the last tree numbers same and has different kurszeitraum numbers
                                if (x == y)
                                {
                                    obj.GuidFollowUpCourse = f.GuidKursID;
                                }
                            }
                        }
                    }
                    else
                    {
                        // For other customers, a follow-up must have the same CourseGrouping, the
                        // same location through the room's KursOrtID, a start after the original
                        // ends, and an equal Time value.
                        List<tblKursTimelineMainEntry> followUpList = xpKurs.Where(t => t.CourseGrouping == kurs.CourseGrouping && t.KursRaumID.KursOrtID == kurs.KursRaumID.KursOrtID 
                   && t.StartTime > kurs.EndTime && t.Time == kurs.Time).ToList();
                        if (followUpList != null && followUpList.Count() > 0)
                        {
                            foreach(tblKursTimelineMainEntry f in followUpList)
                            {
                                //double check the same weekdays
                                if (f.StartTime.DayOfWeek == kurs.StartTime.DayOfWeek && f.EndTime.DayOfWeek == kurs.EndTime.DayOfWeek)
                                { 
                                 obj.GuidFollowUpCourse = f.GuidKursID;
                                }
                            }
                      
                        }
                      
                    }

                }
                // The entry is added even when the original course was not found in the
                // collection.
                lstFollowUpCourses.Add(obj);
            }
            return lstFollowUpCourses;


        }



        #endregion

        #region  (Customer quabetec) Method to find collumn number to add quarter YY-0(Quarter Number)-0000 e.g 22-02-0001
        /// <summary>
        /// Maps a month to a two-digit quarter code. Example: May (5) gives "02" and November gives
        /// "04". January to March fall through to "01".
        /// </summary>
        public static string GetQuarter(System.DateTime date)
        {
            if ((date.Month >= 4) && (date.Month <= 6))
                return "02";
            else if ((date.Month >= 7) && (date.Month <= 9))
                return "03";
            else if ((date.Month >= 10) && (date.Month <= 12))
                return "04";
            else
                return "01";
        }
        #endregion
        #region Method to find last 2 digits of the year
        public static string GetYear(System.DateTime date)
        {
            // Keeps characters 2 and 3 of the year text, so 2022 gives "2022".Substring(2, 2) =
            // "22". This relies on the year having four digits.
            string year = date.Year.ToString().Substring(2, 2);
            
            return year;
        }
        #endregion

        /// <summary>
        /// Static list, so it is shared by every instance and every caller in the process. It
        /// starts out empty.
        /// </summary>
        private static List<paperSourceCollection> sourceCollection = new List<paperSourceCollection>();


        /// <summary>
        /// Public static flags that any code can change at run time. skipChangesOnStartup starts as
        /// false and SkipOnlineValidation starts as true.
        /// </summary>
        public static bool skipChangesOnStartup = false;
        public static bool SkipOnlineValidation = true;
        /// <summary>
        /// A new PrinterSettings refers to the system default printer. It is created once, when the
        /// class is first initialized, and is shared by all users of the class.
        /// </summary>
        public static System.Drawing.Printing.PrinterSettings settings = new System.Drawing.Printing.PrinterSettings();
        /// <summary>
        /// Static counter that starts at zero and is shared by every caller.
        /// </summary>
        private static int errorcounter = 0;
        
    }



}
