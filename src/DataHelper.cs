/*
 * Holds application-wide state in static members and runs XPO queries over participants, contact
 * details, documents and calendar entries. Most queries use UsedSession, which falls back to the
 * default XPO session; others use a session the caller passes in. Several members cache their
 * result in a static field on first use, such as the IMAP folders, messages, contacts and calendar
 * resources, and keep returning it until a refresh or reload member replaces it. The calendar
 * members share one main timeline keyed by the internal-courses GUID from the application
 * properties. They create that timeline when the database lacks it and publish their results
 * through static fields such as calenderAppointments and calenderAppointmentsProjects.
 * Project-related lookups read SelectedProject, so a caller must set it first to get
 * project-specific results.
 */
namespace K3Daten
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Windows.Forms;
    using DevExpress.Xpo;
    using DevExpress.XtraRichEdit;
    using DevExpress.XtraPrinting;
    using System.IO;
    using K3.classes;
    using DevExpress.XtraEditors;
    using K3Daten.Data;
    using Google.Cloud.Translation.V2;
    using Google.Apis.Translate.v2.Data;
    using DevExpress.XtraScheduler;

    /// <summary>
    /// Class to store information about the current state of the application. 
    /// </summary>
    public class DataHelper
    {
        /// <summary>
        /// Session used for retrieving and saving data. Falls back to the
        /// default XPO session when none has been set.
        /// </summary>
        public static Session UsedSession
        {
            // The backing field is read on every call, so setting it back to null makes later
            // reads return XpoDefault.Session again.
            get
            {
                if ((_usedSession == null))
                    return (DevExpress.Xpo.XpoDefault.Session);
                else
                    return _usedSession;
            }
            set
            {
                _usedSession = value;
            }
        }
        /// <summary>
        /// The fallback lives only in the getter, so writing null here, directly or through the
        /// setter, restores the default session for later reads.
        /// </summary>
        public static Session _usedSession = null;
        public static bool ShowAllMessageCount = false;
        public static bool ShowUnreadMessageCount = true;
        public static string[] ApplicationArguments;
        /// <summary>
        /// Set once when the type is initialised, not on each access.
        /// </summary>
        public static DateTime LastMailDate = DateTime.Now;
        /// <summary>
        /// Set once when the type is initialised, to midnight of that day.
        /// </summary>
        public static DateTime CalendarDate = DateTime.Today;

        private static bool useSelecteBaseTemplateAsParent; // Subprojects etc. belong to the base template of the Project

        /// <summary>
        /// Returns the participant IDs whose contact-detail entry text equals one of the given
        /// strings. The parameter is reassigned to a new filtered list without blank and repeated
        /// entries, so the caller's list is left unchanged. The result is not de-duplicated, so a
        /// participant with two matching detail rows appears twice. Detail rows not linked to a
        /// participant are skipped.
        /// </summary>
        public static List<int> getAllParticpantsByEmail(List<string> eMailList)
        {
            eMailList = eMailList.Where(s => !string.IsNullOrWhiteSpace(s)).Distinct().ToList();

            List<int> teilnehmerList = new List<int>();
            XPQuery<tblContactDetails> guery = new XPQuery<tblContactDetails>(UsedSession);

            List<int> localList = guery.Where(c => c.RefTotblTeilnehmerCD != null &&
                                                 eMailList.Contains(c.itemContent)
                                                 ).Select(c => c.RefTotblTeilnehmerCD.TNID).ToList();

            teilnehmerList.AddRange(localList);
            return teilnehmerList;
        }

        /// <summary>
        /// Returns the generated documents linked to any of the given participant IDs, sorted by
        /// document date and then by name. Documents without a participant reference are excluded,
        /// and an empty ID list gives an empty result.
        /// </summary>
        public static List<centralGeneratedDocuments> AllDocumentsByCustomerIDs(List<int> CustomerList)
        {
            XPQuery<centralGeneratedDocuments> guery = new XPQuery<centralGeneratedDocuments>(UsedSession);

            List<centralGeneratedDocuments> localList = guery.Where(c => c.RefTotblTeilnehmerGD != null &&
                                                 CustomerList.Contains(c.RefTotblTeilnehmerGD.TNID)
                                                 ).OrderBy(c => c.docDate).ThenBy(c => c.DocName).ToList();

            return localList;
        }



        public DataHelper()
        {
        }

        #region imap

        /// <summary>
        /// Holds the caller's choice of which mail items to show, using the values of
        /// EMailSelectionMode below.
        /// </summary>
        public static EMailSelectionMode EmailFilterValue { get; set; }
        /// <summary>
        /// Caches the result of the first successful folder download and keeps it for the rest of
        /// the process.
        /// </summary>
        private static MailBee.ImapMail.FolderCollection _imapFolders = null;

        /// <summary>
        /// Returns the cached folder list when there is one. With no web connection it returns the
        /// cache, which is still null here. With no IMAP server configured it shows a message and
        /// returns null. Otherwise it connects, logs in with the stored credentials and caches the
        /// downloaded folders, so later calls never contact the server again. Connection or login
        /// failures propagate as exceptions and leave the cache empty.
        /// </summary>
        public static MailBee.ImapMail.FolderCollection imapFolders(IWin32Window window)
        {
            if (_imapFolders != null) return _imapFolders;
            else
            {
                if (!HelperClassStreamHelper.WebIsConnected(false))
                {
                    // The cache is null at this point, so the caller gets null and no message.
                    return _imapFolders;
                }
                else
                {
                    // The library-wide license is set before any Imap object is created.
                    MailBee.Global.LicenseKey = "YOUR-MAILBEE-LICENSE-KEY";


                    MailBee.ImapMail.Imap imap = new MailBee.ImapMail.Imap();
                    if (!(string.IsNullOrEmpty(eMailProcessing.IMAPServer)))
                    {
                        // OnConnect negotiates TLS as soon as the TCP connection is made, as on an
                        // implicit-TLS port, rather than upgrading later.
                        imap.SslMode = MailBee.Security.SslStartupMode.OnConnect;
                        // The flags allow TLS 1.0, 1.1 or 1.2 to be negotiated.
                        imap.SslProtocol = MailBee.Security.SecurityProtocol.Tls |
                               MailBee.Security.SecurityProtocol.Tls11 | MailBee.Security.SecurityProtocol.Tls12;
                        imap.Connect(eMailProcessing.IMAPServer, eMailProcessing.IMAPPort);
                        imap.Login(eMailProcessing.IMAPUser, eMailProcessing.IMAPpwd);
                    }
                    else
                    {
                        XtraMessageBox.Show(window, TranslationStrings.TLS_IMAPDatenhinterlegen);
                        return null;
                    }


                    // This line runs only after a successful login, and its result serves every
                    // later call.
                    _imapFolders = imap.DownloadFolders();
                    return _imapFolders;
                }

            }
        }

        #endregion

        // Taken from XAFs Sample "WinEmail"
        public static XPCollection<tblEMails> RefreshMessages
        {
            // Always builds a fresh collection and replaces the cache that Messages returns, so
            // callers use this to force a reload.
            get
            {
                messages = new XPCollection<tblEMails>(UsedSession);
                return messages;
            }
        }

        private static XPCollection<tblEMails> messages = null;
        /// <summary>
        /// Builds the collection on first use and rebuilds it whenever the cached one is empty; a
        /// non-empty cache is returned unchanged. If building fails, the exception message is shown
        /// and the previous cache, possibly null, is returned.
        /// </summary>
        public static XPCollection<tblEMails> Messages
        {
            get
            {

                try
                {
                    // Reading Count loads the collection from the database, so an empty table
                    // causes a new collection on every access.
                    if (messages == null || messages.Count == 0)
                    {
                        messages = new XPCollection<tblEMails>(UsedSession);
                        return messages;
                    }
                }

                catch (System.Exception ex)
                {
                    XtraMessageBox.Show(ex.Message, ex.Source);
                }
                return messages;
            }
        }

        // Taken from XAFs Sample "WinEmail"
        public static List<tblTeilnehmer> Contacts
        {
            get
            {
                // The list is filled once and cached in a private field that nothing here resets,
                // so later changes to the participant store are not reflected.
                if (contacts == null)
                    contacts = GetContacts();

                return contacts;
            }
        }

        private static List<tblTeilnehmer> contacts = null;

        /// <summary>
        /// Copies the internal participants from the central temporary store into a new list, so
        /// the cached list is not the store's own collection.
        /// </summary>
        public static List<tblTeilnehmer> GetContacts()
        {

            List<tblTeilnehmer> teilnehmerList = new List<tblTeilnehmer>();
            teilnehmerList = centralTempDataStore.Instance().xpTeilnehmerIntern.ToList();
            return teilnehmerList;
        }

        // Taken from XAFs Sample "WinEmail"
        // Finds the first Contact with the specified name.  
        // If the name is not specified or not found, returns null.
        public static tblTeilnehmer FindByName(string name)
        {
            // Return null if no name was specified.
            if (string.IsNullOrEmpty(name))
                return null;
           
            // List.Find compares the name with each participant's Nachname using case-sensitive
            // ordinal equality, so "Meier" does not match "meier".
            return Contacts.Find(
              delegate (tblTeilnehmer contact)
              {
                  return name.Equals(contact.Nachname);
              }
            );

        }

        // Taken from XAFs Sample "WinEmail"
        // Create an about message.
        public static tblEMails CreateMessageAbout()
        {
            // Builds a message object without a session argument, taking its subject and sender
            // from resource strings.
            tblEMails message = new tblEMails();

            message.Subject = K3DBALHelper.Properties.Resources.AboutSubj;
            message.From = K3DBALHelper.Properties.Resources.AboutFrom;

            return message;
        }


        // Taken from XAFs Sample "WinScheduler"
        public static IEnumerable<tblKursTimeline> refreshAppointments(object window)
        {

            // The main timeline for internal appointments is keyed by this GUID from the
            // application properties; without it the method shows a message and returns null.
            string _guid = publicProperties.Instance().PropertiesClass.GuidInternalCourses;
            if (string.IsNullOrEmpty(_guid))
            {
                XtraMessageBox.Show((IWin32Window)window, TranslationStrings.TLS_GUIDhinterlegen);
                return null;
            }
            // Looks the main timeline up in UsedSession. When it is missing, the method creates
            // and saves one with fixed placeholder values, then saves a single 15-minute entry
            // starting now under it, so the calendar starts with one appointment.
            tblKursTimelineMainEntry maintimeLine = dbLookUp.getMaintimelineByGuid(_guid, UsedSession);
            if (maintimeLine == null)
            {
                maintimeLine = new tblKursTimelineMainEntry(UsedSession);
                // new Guid throws FormatException when the stored value is not a valid GUID
                // string.
                maintimeLine.GuidKursID = new Guid(_guid);
                maintimeLine.BruttoPreis = 0m;
                maintimeLine.DisplayedKursName = "internal Appointments";
                maintimeLine.KursIDReftblKursPool = null;
                maintimeLine.Kursname = "internal Appointments";
                maintimeLine.Kursnummer = "internal001";
                maintimeLine.KursRaumID = null;
                maintimeLine.repGuid = (new Guid()).ToString();
                maintimeLine.Status = buchungsStatus.Normal;
                maintimeLine.Save();
                // calenderMainTimeline is assigned only on this creation path, so it keeps its old
                // value when the timeline already existed.
                calenderMainTimeline = maintimeLine; // store globally
            
                tblKursTimeline kt = new tblKursTimeline(UsedSession);
                kt.StartTime = DateTime.Now;
                kt.EndTime = DateTime.Now.AddMinutes(15);
                kt.GuidKursID = maintimeLine;
                kt.DisplayedKursName = "Initial Eintrag";
                kt.Kursname = "Initial Eintrag";
                kt.isFull = false;
                kt.KursIDReftblKursPool = null;
                kt.Kurskurz = "intern";
                kt.Kursnummer = "intern";
                kt.Save();
            }
            // The timeline's entry collection is both stored in the static field and returned.
            calenderAppointments = maintimeLine.KursTimeLine;
            return calenderAppointments;
        }


        /// <summary>
        /// Performs the same lookup and creation as refreshAppointments but calls the
        /// getMaintimelineByGuid overload without a session. It adds no initial entry, so a newly
        /// created timeline returns an empty collection.
        /// </summary>
        public static IEnumerable<tblKursTimeline> CalenderAppointments(object window)
        {
            string _guid = publicProperties.Instance().PropertiesClass.GuidInternalCourses;
            if (string.IsNullOrEmpty(_guid))
            {
                XtraMessageBox.Show((IWin32Window)window,
                TranslationStrings.TLS_GUIDhinterlegen);
                return null;
            }
            tblKursTimelineMainEntry maintimeLine = dbLookUp.getMaintimelineByGuid(_guid);
            if (maintimeLine == null)
            {
                maintimeLine = new tblKursTimelineMainEntry(UsedSession);
                maintimeLine.GuidKursID = new Guid(_guid);
                maintimeLine.BruttoPreis = 0m;
                maintimeLine.DisplayedKursName = "internal Appointments";
                maintimeLine.KursIDReftblKursPool = null;
                maintimeLine.Kursname = "internal Appointments";
                maintimeLine.Kursnummer = "internal001";
                maintimeLine.KursRaumID = null;
                maintimeLine.repGuid = (new Guid()).ToString();
                maintimeLine.Status = buchungsStatus.Normal;
                maintimeLine.Save();
                calenderMainTimeline = maintimeLine; // store globally
            }

            calenderAppointments = maintimeLine.KursTimeLine;
            return maintimeLine.KursTimeLine;
        }

        /// <summary>
        /// Searches for data\Mail.xml from the assembly directory, loads the whole file into a new
        /// DataSet and returns the named table. It returns null when the file is not found, or when
        /// no table has that name, because the DataSet table indexer then yields null.
        /// </summary>
        private static DataTable CreateDataTable(string table)
        {
            DataSet CloneDataSet = new DataSet();
            string retString = DevExpress.Utils.FilesHelper.FindingFileName(HelperClassStreamHelper.AssemblyDirectory, "data\\Mail.xml"); 


            if (retString != string.Empty)
            {
                FileInfo fileInfo = new FileInfo(retString);
                CloneDataSet.ReadXml(fileInfo.FullName);
                return CloneDataSet.Tables[table];
            }
            else return null;

        }

        // Taken from XAFs Sample "WinScheduler"
        public static IEnumerable<tblKursTimeline> calenderAppointments = null;


        // Taken from XAFs Sample "WinScheduler"
        private static List<tblTeilnehmer> calendarResourcesTable = null;
        private static DataTable calendarAppointmentsTable;

        /// <summary>
        /// Built on first read from the internal participants who are course leaders or internal
        /// staff; the setter or ReloadCalenderResources replaces the cached list.
        /// </summary>
        public static List<tblTeilnehmer> CalendarResources
        {
            get
            {
                if (calendarResourcesTable == null)
                {
                    calendarResourcesTable = centralTempDataStore.Instance().xpTeilnehmerIntern.Where(x => x.CourseLeader || x.internerMitarbeiter).ToList();
                }
                return calendarResourcesTable;
            }
            set
            {
                calendarResourcesTable = value;
            }
        }

        /// <summary>
        /// Rebuilds the resource list with the same filter plus every participant of
        /// SelectedProject, resolved through the given session. With no project selected the person
        /// list is empty, so only the plain filter applies.
        /// </summary>
        public static void ReloadCalenderResources(Session ses)
        {
            System.Collections.Generic.List<int> perosnList = DataHelper.GetAllPersonsForProjectMitSession(ses);
            calendarResourcesTable = centralTempDataStore.Instance().xpTeilnehmerIntern.Where(x => x.CourseLeader 
            || x.internerMitarbeiter
            || perosnList.Contains(x.TNID)
            ).ToList();
        }

        /// <summary>
        /// The project-based person lookups and the ProjectsDates filter read this field; null
        /// means no project is selected.
        /// </summary>
        private static Projects selectedProject;

        // Taken from XAFs Sample "WinScheduler"
        public static Projects SelectedProject
        {
            get { return selectedProject; }
            set { selectedProject = value; }
        }

        public static bool UseSelecteBaseTemplateAsParent
        {
            get { return useSelecteBaseTemplateAsParent; }
            set { useSelecteBaseTemplateAsParent = value; }
        }

        private static ProjectBaseTemplate selectedBaseTemplate;
        public static ProjectBaseTemplate SelectedBaseTemplate
        {
            get { return selectedBaseTemplate; }
            set { selectedBaseTemplate = value; }
        }

        private static bool useInternalSchedulerData;

        public static bool UseInternalSchedulerData
        {
            get { return useInternalSchedulerData; }
            set { useInternalSchedulerData = value; }
        }

        /// <summary>
        /// Collects the group indices of the references attached to SelectedProject and returns the
        /// IDs of all participants in UsedSession that share any of them. With no project selected
        /// the list is empty. Example: attached references with group indices 4 and 7 return every
        /// participant whose GroupIndex is 4 or 7.
        /// </summary>
        public static List<int> GetAllPersonsForProject
        {
            // gets all persons related to a projct
            get {
                List<int> teilnehmerList = new List<int>();
                if(SelectedProject != null)
                {
                    var groupsinProject = from c in SelectedProject.AttachedTeilnehmerForProjectReference
                                          select c;

                    IEnumerable<int> groupindices = from c in groupsinProject select c.GroupIndex;

                    XPQuery<tblTeilnehmer> gueryTeilnehmer = new XPQuery<tblTeilnehmer>(UsedSession);
                    IQueryable<int> localListTeilnehmer = gueryTeilnehmer.Where(c => groupindices.Contains(c.GroupIndex)
                                                         ).Select(c => c.TNID);

                    teilnehmerList.AddRange(localListTeilnehmer.ToList()); 
                }
                return teilnehmerList;
            }
        }

        /// <summary>
        /// Works like GetAllPersonsForProject but reloads the selected project by its key in the
        /// given session, so both the reference list and the participant query run in that session
        /// instead of UsedSession.
        /// </summary>
        public static List<int> GetAllPersonsForProjectMitSession(Session ses)
        {
            // gets all persons related to a projct
            List<int> teilnehmerList = new List<int>();
            if (SelectedProject != null)
            {
                Projects project = ses.GetObjectByKey<Projects>(SelectedProject.ProjectID);


                var groupsinProject = from c in project.AttachedTeilnehmerForProjectReference
                                      select c;

                IEnumerable<int> groupindices = from c in groupsinProject select c.GroupIndex;

                XPQuery<tblTeilnehmer> gueryTeilnehmer = new XPQuery<tblTeilnehmer>(ses);
                IQueryable<int> localListTeilnehmer = gueryTeilnehmer.Where(c => groupindices.Contains(c.GroupIndex)
                                                     ).Select(c => c.TNID);

                teilnehmerList.AddRange(localListTeilnehmer.ToList());
            }
            return teilnehmerList;
        }



        /// <summary>
        /// Returns the participant objects, loaded in the given session, whose IDs are in the list;
        /// IDs with no matching row are left out.
        /// </summary>
        public static List<tblTeilnehmer> GetAllPersonsFromIdList(List<int> teilnehmerIntList, Session ses)
        {
            List<tblTeilnehmer> teilnehmerList = new List<tblTeilnehmer>();


                XPQuery<tblTeilnehmer> gueryTeilnehmer = new XPQuery<tblTeilnehmer>(ses);
                List<tblTeilnehmer> localListTeilnehmer = gueryTeilnehmer.Where(c => teilnehmerIntList.Contains(c.TNID)

                                                     ).ToList();




            return localListTeilnehmer;
        }

        /// <summary>
        /// Expands IDs to whole groups in two queries. The first reads the GroupIndex of each
        /// listed participant, and the second returns every participant sharing one of those
        /// indices. Passing the ID of one member of group 3 returns all members of group 3, that
        /// one included.
        /// </summary>
        public static List<tblTeilnehmer> GetAllGroupIndexedPersonsIdList(List<int> teilnehmerIntList, Session ses)
        {
            List<tblTeilnehmer> teilnehmerList = new List<tblTeilnehmer>();


            XPQuery<tblTeilnehmer> gueryTeilnehmer = new XPQuery<tblTeilnehmer>(ses);

            List<int> groupind = gueryTeilnehmer.Where(c => teilnehmerIntList.Contains(c.TNID)
                                                 ).Select(c => c.GroupIndex).ToList();




            List<tblTeilnehmer> localListTeilnehmer = gueryTeilnehmer.Where(c => groupind.Contains(c.GroupIndex)).ToList();

            return localListTeilnehmer;
        }

        public static List<string> GetAllEmailAdressesFromIDList(List<int> teilnehmerIntList, Session ses)
        {
            List<string> teilnehmerList = new List<string>();

            if (K3.classes.publicProperties.Instance().PropertiesClass.NutzeErweiterteEmailAuswahlBeiVersand)
            {
            }
            else
            {
                // Takes the entry text of contact details that belong to the listed participants
                // and whose method name is in the global email comparison list. Only non-empty
                // texts longer than five characters are kept, so a five-character entry is dropped
                // and a six-character one is kept. Duplicates are kept.
                XPQuery<tblContactDetails> gueryContact = new XPQuery<tblContactDetails>(ses);
                IQueryable<string> localListContact = gueryContact.Where(c => teilnehmerIntList.Contains(c.RefTotblTeilnehmerCD.TNID)
                    && globaleWerte.Instance().vergleichsListeEmails.Contains(c.methodName)
                    && (!string.IsNullOrEmpty(c.itemContent))
&& (c.itemContent.Length > 5)
                    ).Select(c => c.itemContent);

                // AddRange enumerates the query, so the database is read here.
                teilnehmerList.AddRange(localListContact);
            }

            return teilnehmerList;
        }

        /// <summary>
        /// Chooses which subset the two project-appointment methods return; it defaults to AllDates
        /// because that is the first enum value.
        /// </summary>
        public static AppoinmentsFilter FilterAppointments { get; set; }

        public enum AppoinmentsFilter
        {
            [LocalizedEnumDescription("All Dates")]
            AllDates,
            [LocalizedEnumDescription("Projects Dates")]
            ProjectsDates,
            [LocalizedEnumDescription("Internal Dates")]
            InternalDates,
        }

        /// <summary>
        /// These are the values of EmailFilterValue.
        /// </summary>
        public enum EMailSelectionMode
        {
            [LocalizedEnumDescription("All Items")]
            AllItems,
            [LocalizedEnumDescription("All Customer Items")]
            AllCustomerIstems,
            [LocalizedEnumDescription("All Project Items")]
            AllProjectItems,
        }

        /// <summary>
        /// Holds the last result of the project-appointment methods, which can be a deferred Where
        /// query rather than a list.
        /// </summary>
        public static IEnumerable<ProjectsAppointment> calenderAppointmentsProjects = null;

        /// <summary>
        /// Makes sure the internal main timeline exists in the given session, creating it together
        /// with a first 15-minute ProjectsAppointment when missing. It then picks the timeline's
        /// project dates according to FilterAppointments. Filtered results are deferred LINQ
        /// queries, so they are evaluated only when enumerated; in the ProjectsDates case a later
        /// change to SelectedProject changes what the stored result yields.
        /// </summary>
        public static IEnumerable<ProjectsAppointment> refreshAppointmentsProjects(object window, Session session)
        {
            string _guid = publicProperties.Instance().PropertiesClass.GuidInternalCourses;

            if (string.IsNullOrEmpty(_guid))
            {
                XtraMessageBox.Show((IWin32Window)window, TranslationStrings.TLS_GUIDhinterlegen);
                return null;
            }
            tblKursTimelineMainEntry maintimeLine = dbLookUp.getMaintimelineByGuid(_guid, session);
            if (maintimeLine == null)
            {
                maintimeLine = new tblKursTimelineMainEntry(session);
                maintimeLine.GuidKursID = new Guid(_guid);
                maintimeLine.BruttoPreis = 0m;
                maintimeLine.DisplayedKursName = "internal Appointments";
                maintimeLine.KursIDReftblKursPool = null;
                maintimeLine.Kursname = "internal Appointments";
                maintimeLine.Kursnummer = "internal001";
                maintimeLine.KursRaumID = null;
                maintimeLine.repGuid = (new Guid()).ToString();
                maintimeLine.Status = buchungsStatus.Normal;
                maintimeLine.Save();
                calenderMainTimeline = maintimeLine; // store globally


                ProjectsAppointment kt = new ProjectsAppointment(session);
                kt.StartTime = DateTime.Now;
                kt.EndTime = DateTime.Now.AddMinutes(15);
                kt.GuidKursID = maintimeLine;
                kt.DisplayedKursName = "Initial Eintrag";
                kt.Kursname = "Initial Eintrag";
                kt.isFull = false;
                kt.KursIDReftblKursPool = null;
                kt.Kurskurz = "intern";
                kt.Kursnummer = "intern";
                kt.Save();
            }
            switch (FilterAppointments)
            {
                case AppoinmentsFilter.AllDates:
                    {
                        calenderAppointmentsProjects = maintimeLine.ProjectDates;
                        break;
                    }
                case AppoinmentsFilter.InternalDates:
                    {
                        // Looks up a project whose key is the internal-courses GUID itself; when
                        // there is none, all dates are returned unfiltered.
                        Guid id = Guid.Parse(_guid);
                        var projectSelected = session.GetObjectByKey<Projects>(id);

                        if (projectSelected == null)
                            calenderAppointmentsProjects = maintimeLine.ProjectDates;
                        else
                            calenderAppointmentsProjects = maintimeLine.ProjectDates.Where(x => x.BaseProject != null && x.BaseProject.ProjectID == projectSelected.ProjectID);
                        break;
                    }
                case AppoinmentsFilter.ProjectsDates:
                    {
                        // When a project is selected, dates without a base project are excluded.
                        if (SelectedProject == null)
                            calenderAppointmentsProjects = maintimeLine.ProjectDates;
                        else
                            calenderAppointmentsProjects = maintimeLine.ProjectDates.Where(x => x.BaseProject != null && x.BaseProject.ProjectID == SelectedProject.ProjectID);
                        break;
                    }
            }

            return calenderAppointmentsProjects;
        }

        /// <summary>
        /// Works like refreshAppointmentsProjects but creates no initial appointment. It reloads
        /// the date collection from the database before filtering, so the result reflects the
        /// stored rows rather than what the session had loaded before.
        /// </summary>
        public static IEnumerable<ProjectsAppointment> CalenderAppointmentsProjects(object window, Session session)
        {
            string _guid = publicProperties.Instance().PropertiesClass.GuidInternalCourses;
            if (string.IsNullOrEmpty(_guid))
            {
                XtraMessageBox.Show((IWin32Window)window, TranslationStrings.TLS_GUIDhinterlegen);
                return null;
            }
            tblKursTimelineMainEntry maintimeLine = dbLookUp.getMaintimelineByGuid(_guid, session);
            if (maintimeLine == null)
            {
                maintimeLine = new tblKursTimelineMainEntry(session);
                maintimeLine.GuidKursID = new Guid(_guid);
                maintimeLine.BruttoPreis = 0m;
                maintimeLine.DisplayedKursName = "internal Appointments";
                maintimeLine.KursIDReftblKursPool = null;
                maintimeLine.Kursname = "internal Appointments";
                maintimeLine.Kursnummer = "internal001";
                maintimeLine.KursRaumID = null;
                maintimeLine.repGuid = (new Guid()).ToString();
                maintimeLine.Status = buchungsStatus.Normal;
                maintimeLine.Save();
                calenderMainTimeline = maintimeLine; // store globally
            }

            maintimeLine.ProjectDates.Reload();

            switch (FilterAppointments)
            {
                case AppoinmentsFilter.AllDates:
                {
                    calenderAppointmentsProjects = maintimeLine.ProjectDates;
                        break;
                }

                    case AppoinmentsFilter.InternalDates:
            {
                Guid id = Guid.Parse(_guid);
                var projectSelected = session.GetObjectByKey<Projects>(id);

                if (projectSelected == null)
                    calenderAppointmentsProjects = maintimeLine.ProjectDates;
                else
                            calenderAppointmentsProjects = maintimeLine.ProjectDates.Where(x => x.BaseProject != null && x.BaseProject.ProjectID == projectSelected.ProjectID);
                        break;
            }

                    case AppoinmentsFilter.ProjectsDates:
            {
                if (SelectedProject == null)
                    calenderAppointmentsProjects = maintimeLine.ProjectDates;
                else
                            calenderAppointmentsProjects = maintimeLine.ProjectDates.Where(x => x.BaseProject != null && x.BaseProject.ProjectID == SelectedProject.ProjectID);
                        break;
            }
                }

            return calenderAppointmentsProjects;
        }


        /// <summary>
        /// Returns the main internal timeline for the given session, creating and saving it if
        /// missing, with its project dates reloaded. Unlike the other calendar methods it returns
        /// null without a message when no GUID is configured.
        /// </summary>
        public static tblKursTimelineMainEntry GetParentInternalAppointment(Session session)
        {

            string _guid = publicProperties.Instance().PropertiesClass.GuidInternalCourses;
            if (string.IsNullOrEmpty(_guid))
            {
                return null;
            }
            tblKursTimelineMainEntry maintimeLine = dbLookUp.getMaintimelineByGuid(_guid, session);
            if (maintimeLine == null)
            {
                maintimeLine = new tblKursTimelineMainEntry(session);
                maintimeLine.GuidKursID = new Guid(_guid);
                maintimeLine.BruttoPreis = 0m;
                maintimeLine.DisplayedKursName = "internal Appointments";
                maintimeLine.KursIDReftblKursPool = null;
                maintimeLine.Kursname = "internal Appointments";
                maintimeLine.Kursnummer = "internal001";
                maintimeLine.KursRaumID = null;
                maintimeLine.repGuid = (new Guid()).ToString();
                maintimeLine.Status = buchungsStatus.Normal;
                maintimeLine.Save();
                calenderMainTimeline = maintimeLine; // store globally
            }
            maintimeLine.ProjectDates.Reload();
            return maintimeLine;
        }

        private static List<tblTeilnehmer> calendarResourcesTableProjects = null;

        /// <summary>
        /// The getter never returns null: an empty list is created on first read. The setter can
        /// store null, and the next read replaces it with a new empty list.
        /// </summary>
        public static List<tblTeilnehmer> CalendarResourcesProjects
        {
            get
            {
                if (calendarResourcesTableProjects == null)
                {
                    calendarResourcesTableProjects = new List<tblTeilnehmer>();
                }
                return calendarResourcesTableProjects;
            }
            set
            {
                calendarResourcesTableProjects = value;
            }
        }

        // Taken from XAFs Sample "WinScheduler"
        public static tblKursTimelineMainEntry calenderMainTimeline = null;
    }
}
