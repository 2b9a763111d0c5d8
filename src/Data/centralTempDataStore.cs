/*
 * Keeps application-wide data in one object: XPO collections of course entries, course dates and
 * participants, session and billing settings, and three static binding lists that are created
 * empty on first read and shared by every instance. The static loadFieldList passes a fresh object
 * of each of a fixed set of persistent classes to fillFieldListForClass, which appends one
 * metadata row per writable property to fieldsList, and then prints all rows. loadCourses rebuilds
 * the in-house and regular course collections and narrows them by status, by trainer or
 * coordinator course lists and by an optional excluded internal course. It then calls
 * Belegungsdaten while list-change events are still suspended.
 */
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Metadata;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace K3Daten.Data
{
    public partial class centralTempDataStore : IDisposable
    {
        private bool contactDetailsLoaded;
        projectSelectedDragDropForm selectedEmailDragDropSource;
        tblEMails selectedEMailDragDrop;

        /// <summary>
        /// Static backing field, so its list is shared by all instances rather than owned by one.
        /// </summary>
        private static BindingList<CustomDataExtensions> _CustomDataObject;
        public bool kursleiterAbrechnungMitQuote { get; set; }
        public bool nutzeTrainerHonorarJeTeilnehmer { get; set; }

        public K3Daten.tblTeilnehmer VeranstalterAuswahlFuerNachfolgeFenster { get; set; }
        public string publicIPUser { get; set; }

        Guid sessionGuidLoggedInUser;
        public Guid SessionGuidLoggedInUser
        {
            get
            {
                return sessionGuidLoggedInUser;
            }
            set
            {
                sessionGuidLoggedInUser = value;
            }
        }

        /// <summary>
        /// Regular courses, meaning entries with no AttachedCustomer. When loadCourses runs without
        /// planned courses, its Criteria is narrowed further by status.
        /// </summary>
        public XPCollection<tblKursTimelineMainEntry> courses;
        /// <summary>
        /// In-house courses: entries with an AttachedCustomer or marked as spontaneous bookings.
        /// </summary>
        public XPCollection<tblKursTimelineMainEntry> coursesInHouse;
        /// <summary>
        /// Only created by loadCourses(true), so it stays null until planned courses are requested
        /// once.
        /// </summary>
        public XPCollection<tblKursTimelineMainEntry> coursesWithPlanned;
        public XPCollection<tblKursTimelineMainEntry> allCourses;
        public XPCollection<tblKursTimeline> _xpKursTermineIntern;
        /// <summary>
        /// Plain accessor for _xpKursTermineIntern; the public field can also be assigned directly
        /// without going through it.
        /// </summary>
        public XPCollection<tblKursTimeline> xpKursTermineIntern
        {
            get
            {
                try
                {
                    return _xpKursTermineIntern;
                }
                catch
                {
                    _xpKursTermineIntern.Reload();

                    return _xpKursTermineIntern;
                }
            }
            set
            {
                _xpKursTermineIntern = value;
            }
        }

        public KundenKursleiterAbrechnung AbrechnungsModellKursleiter { get; set; }


        public XPCollection<tblKursTimeline> internXP;
        public XPCollection<tblKursTimeline> xpKursKoordinatoren;

        private static BindingList<additionalPrice> _CustomDataObjectPrices;

        /// <summary>
        /// Created on first read when null, so after a caller assigns null the next read returns a
        /// new empty list, never null. Being static, every instance reads the same list.
        /// </summary>
        public static BindingList<additionalPrice> CustomDataObjectPrices
        {
            get
            {
                if (_CustomDataObjectPrices == null)
                    _CustomDataObjectPrices = new BindingList<additionalPrice>();

                return _CustomDataObjectPrices;
            }

            set
            {
                _CustomDataObjectPrices = value;
            }
        }

        /// <summary>
        /// Same lazy creation as CustomDataObjectPrices: a null value is replaced by a new empty
        /// list on the next read.
        /// </summary>
        public static BindingList<CustomDataExtensions> CustomDataObject
        {
            get
            {
                if (_CustomDataObject == null)
                    _CustomDataObject = new BindingList<CustomDataExtensions>();

                return _CustomDataObject;
            }

            set
            {
                _CustomDataObject = value;
            }
        }

        // Additional Participants
        private static BindingList<AdditionalPersonPerCourse> _CustomDataObjectAddidionaltPersonsPerCourse;

        /// <summary>
        /// Lazily created like the other static lists; assigning null here discards the shared list
        /// for every reader.
        /// </summary>
        public static BindingList<AdditionalPersonPerCourse> CustomDataObjectAdditionaPersonsPerCourse
        {
            get
            {
                if (_CustomDataObjectAddidionaltPersonsPerCourse == null)
                    _CustomDataObjectAddidionaltPersonsPerCourse = new BindingList<AdditionalPersonPerCourse>();

                return _CustomDataObjectAddidionaltPersonsPerCourse;
            }

            set
            {
                _CustomDataObjectAddidionaltPersonsPerCourse = value;
            }
        }

        public XPCollection<tblTeilnehmer> xpTeilnehmerIntern;

        public XPCollection<tblTeilnehmer> xpTeilnehmerFilter;
        public XPCollection<tblKursTimeline> _internXPKalender;
        public XPCollection<tblNMKurseTeilnehmer> xpKursTermineLeiterIntern;
        public XPCollection<tblNMKurseTeilnehmer> xpAnwesenheiten;
        public XPCollection<tblTarifeTeilnehmer> dataTarife;
        public K3.classes.AccountingClasses accountingClassesPublic;

        /// <summary>
        /// Each class is instantiated only to reach its runtime type and XPO ClassInfo, and the
        /// propClass value passed with it becomes the ClassName of every row built from that
        /// object. Rows are only appended, so a second call adds a second full set of rows.
        /// </summary>
        public static void loadFieldList()
        {
            tblTeilnehmer t1 = new tblTeilnehmer();
            fillFieldListForClass(t1, replikationsStatus.propClass.tblTeilnehmer);
            tblAdresse t2 = new tblAdresse();
            fillFieldListForClass(t2, replikationsStatus.propClass.tblAddress);
            tblContactDetails t3 = new tblContactDetails();
            fillFieldListForClass((object)t3, replikationsStatus.propClass.tblContactDetails);
            tblDebitorenKreditorenManagement t5 = new tblDebitorenKreditorenManagement();
            fillFieldListForClass(t5, replikationsStatus.propClass.tblDebitoren_Kreditoren_Management);
            centralGeneratedDocuments t6 = new centralGeneratedDocuments();
            fillFieldListForClass(t6, replikationsStatus.propClass.centralGeneratedDocuments);
            centralGeneratedDocumentsBackupStore t7 = new centralGeneratedDocumentsBackupStore();
            // The backup store is tagged with the same propClass as centralGeneratedDocuments, so
            // its rows carry the same ClassName as the rows of that class.
            fillFieldListForClass(t7, replikationsStatus.propClass.centralGeneratedDocuments);
            tblKonto t4 = new tblKonto();
            fillFieldListForClass(t4, replikationsStatus.propClass.tblKonto);
            tblTeilnehmerCommonStorages t8 = new tblTeilnehmerCommonStorages();
            fillFieldListForClass(t8, replikationsStatus.propClass.tblTeilnehmerCommonStorages);
            tblKursPool t9 = new tblKursPool();
            fillFieldListForClass(t9, replikationsStatus.propClass.tblKursPool);
            AgendaEditorKurspool t13 = new AgendaEditorKurspool();
            fillFieldListForClass(t13, replikationsStatus.propClass.AgendaEditorKurspool);
            tblKursstandorte t10 = new tblKursstandorte();
            fillFieldListForClass(t10, replikationsStatus.propClass.tblKursstandorte);
            tblKursortDetails t11 = new tblKursortDetails();
            fillFieldListForClass(t11, replikationsStatus.propClass.tblKursortDetails);
            tblKursGruppen t12 = new tblKursGruppen();
            fillFieldListForClass(t12, replikationsStatus.propClass.tblKursGruppen);
            tblCoursGroupingDetailed t16 = new tblCoursGroupingDetailed();
            fillFieldListForClass(t16, replikationsStatus.propClass.tblCoursGroupingDetailed);
            tblCourseCategory t15 = new tblCourseCategory();
            fillFieldListForClass(t15, replikationsStatus.propClass.tblCourseCategory);
            tblTarifCategories t17 = new tblTarifCategories();
            fillFieldListForClass(t17, replikationsStatus.propClass.tblTarifCategories);
            tblTarifGruppen t18 = new tblTarifGruppen();
            fillFieldListForClass(t18, replikationsStatus.propClass.tblTarifGruppen);
            tblMitgliedschaft t19 = new tblMitgliedschaft();
            fillFieldListForClass(t19, replikationsStatus.propClass.tblMitgliedschaft);
            tblTarifeTeilnehmer t20 = new tblTarifeTeilnehmer();
            fillFieldListForClass(t20, replikationsStatus.propClass.tblTarifeTeilnehmer);
            tblCashTermine t21 = new tblCashTermine();
            fillFieldListForClass(t21, replikationsStatus.propClass.tblCashTermine);
            tblKursTimelineMainEntry t22 = new tblKursTimelineMainEntry();
            fillFieldListForClass(t22, replikationsStatus.propClass.tblKursTimelineMainEntry);
            tblKursTimeline t23 = new tblKursTimeline();
            fillFieldListForClass(t23, replikationsStatus.propClass.tblKursTimeline);
            tblNMKurseTeilnehmer t24 = new tblNMKurseTeilnehmer();
            fillFieldListForClass(t24, replikationsStatus.propClass.tblNMKurseTeilnehmer);
            AgendaEditorKursTimeline t25 = new AgendaEditorKursTimeline();
            fillFieldListForClass(t25, replikationsStatus.propClass.AgendaEditorKursTimeline);
            tblProducts t26 = new tblProducts();
            fillFieldListForClass(t26, replikationsStatus.propClass.tblProducts);
            tblOrders t27 = new tblOrders();
            fillFieldListForClass(t27, replikationsStatus.propClass.tblOrders);
            Personalakte t28 = new Personalakte();
            fillFieldListForClass(t28, replikationsStatus.propClass.Personalakte);
            personalAkteDetails t29 = new personalAkteDetails();
            fillFieldListForClass(t29, replikationsStatus.propClass.personalAkteDetails);
            personalAkteDokumente t31 = new personalAkteDokumente();
            fillFieldListForClass(t31, replikationsStatus.propClass.personalAkteDokumente);
            tblNotizen t32 = new tblNotizen();
            fillFieldListForClass(t32, replikationsStatus.propClass.tblNotizen);
            tblCourseBookingGroups t33 = new tblCourseBookingGroups();
            fillFieldListForClass(t33, replikationsStatus.propClass.tblCourseBookingGroups);
            tbl_login t34 = new tbl_login();
            fillFieldListForClass(t34, replikationsStatus.propClass.tbl_login);
            tblCommonStorages t35 = new tblCommonStorages();
            fillFieldListForClass(t35, replikationsStatus.propClass.tblCommonStorages);
            tblPublicEnums t36 = new tblPublicEnums();
            fillFieldListForClass(t36, replikationsStatus.propClass.tblPublicEnums);
            tblNMKurseTarife t37 = new tblNMKurseTarife();
            fillFieldListForClass(t37, replikationsStatus.propClass.tblNMKurseTarife);
            tblShoppingBasket t38 = new tblShoppingBasket();
            fillFieldListForClass(t38, replikationsStatus.propClass.tblShoppingBasket);
            ChannelSets t39 = new ChannelSets();
            fillFieldListForClass(t39, replikationsStatus.propClass.ChannelSets);
            centralStorageEngine t40 = new centralStorageEngine();
            fillFieldListForClass(t40, replikationsStatus.propClass.centralStorageEngine);
            ProjectBaseTemplate t41 = new ProjectBaseTemplate();
            fillFieldListForClass(t41, replikationsStatus.propClass.ProjectBaseTemplate);
            ProjectsAppointment t42 = new ProjectsAppointment();
            fillFieldListForClass(t42, replikationsStatus.propClass.ProjectsAppointment);
            ProjectsTask t43 = new ProjectsTask();
            fillFieldListForClass(t43, replikationsStatus.propClass.ProjectsTask);
            Projects t44 = new Projects();
            fillFieldListForClass(t44, replikationsStatus.propClass.Projects);
            tblTeilnehmerRelations t45 = new tblTeilnehmerRelations();
            fillFieldListForClass(t45, replikationsStatus.propClass.tblRelatedParticipantRelation);
            Audit t46 = new Audit();
            fillFieldListForClass(t46, replikationsStatus.propClass.Audit);
            ModificationInfo t47 = new ModificationInfo();
            fillFieldListForClass(t47, replikationsStatus.propClass.ModificationInfo);
            tblGlobalWaitingList t48 = new tblGlobalWaitingList();
            fillFieldListForClass(t48, replikationsStatus.propClass.tblGlobalWaitingList);

            // Prints every row gathered so far, including rows added before this call, as name,
            // primitive flag, referenced class, class tag, key flag and Guid-key flag.
            foreach (fieldListXPOClasses fieldCollecription in fieldsList)
                Console.WriteLine(fieldCollecription.PropertyName + ", " + fieldCollecription.isPrimitive.ToString() + ", "
                    + fieldCollecription.ClassNameReference + ", " + fieldCollecription.ClassName.ToString() + "; " + fieldCollecription.isKey.ToString()
                    + " - " + fieldCollecription.isGuidKey.ToString());
        }

        /// <summary>
        /// Builds a new list of 37 class names on each call. It is not the same set that
        /// loadFieldList registers: tbl_login, the project, audit and waiting-list classes are
        /// absent here, and tblKursDetailsProc appears only here.
        /// </summary>
        public static List<String> XPOObjectsList()
        {
            var retlist = new List<String>();
            retlist.Add("tblTeilnehmer");
            retlist.Add("tblAdresse");
            retlist.Add("tblContactDetails");
            retlist.Add("tblDebitorenKreditorenManagement");
            retlist.Add("centralGeneratedDocuments");
            retlist.Add("tblKonto");
            retlist.Add("tblTeilnehmerCommonStorages");
            retlist.Add("tblKursPool");
            retlist.Add("AgendaEditorKurspool");
            retlist.Add("tblKursstandorte");
            retlist.Add("tblKursortDetails");
            retlist.Add("tblKursGruppen");
            retlist.Add("tblCoursGroupingDetailed");
            retlist.Add("tblCourseCategory");
            retlist.Add("tblTarifCategories");
            retlist.Add("tblTarifGruppen");
            retlist.Add("tblMitgliedschaft");
            retlist.Add("tblTarifeTeilnehmer");
            retlist.Add("tblCashTermine");
            retlist.Add("tblKursTimelineMainEntry");
            retlist.Add("tblKursTimeline");
            retlist.Add("tblNMKurseTeilnehmer");
            retlist.Add("AgendaEditorKursTimeline");
            retlist.Add("tblProducts");
            retlist.Add("tblOrders");
            retlist.Add("Personalakte");
            retlist.Add("personalAkteDetails");
            retlist.Add("personalAkteDokumente");
            retlist.Add("tblNotizen");
            retlist.Add("tblCourseBookingGroups");
            retlist.Add("tblCommonStorages");
            retlist.Add("tblPublicEnums");
            retlist.Add("tblNMKurseTarife");
            retlist.Add("tblShoppingBasket");
            retlist.Add("ChannelSets");
            retlist.Add("centralStorageEngine");
            retlist.Add("tblKursDetailsProc");
            return retlist;
        }

        /// <summary>
        /// Reads the public properties of the object's runtime type and appends one
        /// fieldListXPOClasses row per writable property to fieldsList. p must be a PersistentBase,
        /// because the cast below throws InvalidCastException for any other object.
        /// </summary>
        public static void fillFieldListForClass(object p, replikationsStatus.propClass prop)
        {
            foreach (PropertyInfo prope in p.GetType().GetProperties())
            {
                // Read-only properties are skipped, and so is Item, the name C# gives an indexer,
                // so the rows contain only settable named fields.
                if (prope.CanWrite && prope.Name != "Item")
                {
                    fieldListXPOClasses field = new fieldListXPOClasses();
                    field.PropertyName = prope.Name;

                    // Only the immediate base type is checked. A string property has base type
                    // Object, giving isPrimitive true. A property whose type derives directly from
                    // XPCustomObject gives false and stores that type's name as
                    // ClassNameReference. A type two levels below XPCustomObject counts as
                    // primitive.
                    field.isPrimitive = !prope.PropertyType.BaseType.Name.Contains("XPCustomObject");
                    if (!field.isPrimitive)
                        field.ClassNameReference = prope.PropertyType.Name;

                    field.ClassName = prop;

                    // The key is matched by property name against the XPO class metadata, so only
                    // one property per class is marked isKey.
                    PersistentBase XPP = (PersistentBase)p;
                    if (prope.Name == XPP.ClassInfo.KeyProperty.Name.ToString())
                    {
                        field.isKey = true;
                        // Any key whose storage type is not Int32 gets isGuidKey, so an Int64 or
                        // string key is flagged the same way as a Guid key.
                        if (XPP.ClassInfo.KeyProperty.StorageType.Name.ToString() != "Int32")
                            field.isGuidKey = true;
                    }

                    fieldsList.Add(field);
                }
            }
        }

        private static centralTempDataStore _instance;

        /// <summary>
        /// Loads the courses without planned entries, which is the same as loadCourses(false).
        /// </summary>
        public void loadCourses()
        {
            loadCourses(false);
        }

        /// <summary>
        /// Always replaces coursesInHouse with a new collection and loads it at once, unlike
        /// loadCourses, which reloads an existing one.
        /// </summary>
        public void loadInhouseCourses()
        {
            coursesInHouse = new XPCollection<tblKursTimelineMainEntry>();
            coursesInHouse.Criteria = CriteriaOperator.Parse("[AttachedCustomer] is not null OR [isSpontanBuchung] = true");
            coursesInHouse.Load();
        }

        /// <summary>
        /// The collections are created on the first call and reloaded on later calls, so any
        /// Criteria or Filter set on them before is reset or replaced below.
        /// </summary>
        public void loadCourses(bool withPlanned)
        { 
            // A newly created collection is not loaded here. Reload is called only on one that
            // already exists.
            if (coursesInHouse == null)
            {
                coursesInHouse = new XPCollection<tblKursTimelineMainEntry>();
                coursesInHouse.Criteria = CriteriaOperator.Parse("[AttachedCustomer] is not null OR [isSpontanBuchung] = true");
            }
            else
                coursesInHouse.Reload();


            if (courses == null)
            {
                courses = new XPCollection<tblKursTimelineMainEntry>();
                courses.Criteria = CriteriaOperator.Parse("[AttachedCustomer] is null");
            }
            else
                courses.Reload();

            // An existing coursesWithPlanned is not reloaded here; it gets new Criteria and is
            // loaded further down.
            if (withPlanned) {
                if (coursesWithPlanned == null)
                {
                    coursesWithPlanned = new XPCollection<tblKursTimelineMainEntry>();
                    coursesWithPlanned.Criteria = CriteriaOperator.Parse("[AttachedCustomer] is null");
                }
            }

            // Resets the base criteria in case a previous call without planned courses left the
            // narrower status criteria on courses.
            courses.Criteria = CriteriaOperator.Parse("[AttachedCustomer] is null");
            // Suspends change notifications so that bound lists do not refresh for each step of
            // the reload. They are resumed at the end, after Belegungsdaten.
            courses.SuspendChangedEvents();
            if (coursesWithPlanned != null) coursesWithPlanned.SuspendChangedEvents();
            // Both variants exclude spontaneous bookings and customer-bound courses. With planned
            // courses, status 0 is also accepted, so status 0 entries appear only in
            // coursesWithPlanned.
            CriteriaOperator DefaultFT;
              if (withPlanned)
                  DefaultFT = CriteriaOperator.Parse("([Status] = 0L Or [Status] = 1L Or [Status] = 2L Or [Status] = 5L OR [Status] = 7L) AND [isSpontanBuchung] = false AND [AttachedCustomer] is null"); // 5= Verschoben (Kurse verschieben). 0 = geplant
              else
                  DefaultFT = CriteriaOperator.Parse("([Status] = 1L Or [Status] = 2L Or [Status] = 5L OR [Status] = 7L) AND [isSpontanBuchung] = false AND [AttachedCustomer] is null"); // 5= Verschoben (Kurse verschieben). 0 = geplant

            // The Filter is cleared first so that trainer or coordinator filters from an earlier
            // call do not remain.
            courses.Filter = null;
            // Limits courses to the trainer's course ids when that list has entries.
            if (TrainerGuidKurse != null && TrainerGuidKurse.Count > 0)
            {
                CriteriaOperator FT2 = new DevExpress.Data.Filtering.InOperator("GuidKursID", TrainerGuidKurse);
                courses.Filter = FT2;
            }

            // Runs after the trainer filter and replaces it. If both lists have entries, only the
            // coordinator's courses are kept.
            if (kursKoordinatorenKurse != null && kursKoordinatorenKurse.Count > 0) {
                CriteriaOperator FT2 = new DevExpress.Data.Filtering.InOperator("GuidKursID", kursKoordinatorenKurse);
                courses.Filter = FT2;
            }
            // The hh format is a 12-hour clock, so these timing lines show no AM/PM.
            System.Console.WriteLine(" t: ANFANG: " + DateTime.Now.ToString("hh:mm:ss.fff"));

            // The setting holds a course id that is left out of both course lists. new Guid throws
            // FormatException if the text is not a valid Guid, and this call is outside any try
            // block.
            if (!string.IsNullOrEmpty(K3.classes.publicProperties.Instance().PropertiesClass.GuidInternalCourses))
            {
                DefaultFT = CriteriaOperator.And(DefaultFT, CriteriaOperator.Parse(string.Format("GuidKursID != '{0}'", new Guid(K3.classes.publicProperties.Instance().PropertiesClass.GuidInternalCourses))));
                // This is combined with any trainer or coordinator filter set above, so when
                // GuidInternalCourses is set those In filters are kept and courses is also
                // filtered by DefaultFT.
                courses.Filter = CriteriaOperator.And(courses.Filter, DefaultFT);
            }


            // Only one collection gets the status criteria and is loaded. With planned courses,
            // courses keeps its reloaded base criteria and is not loaded here.
            if (withPlanned)
            {
                coursesWithPlanned.Criteria = DefaultFT;
                // Load errors are swallowed, so the collection may stay empty while Belegungsdaten
                // still runs.
                try
                {
                    coursesWithPlanned.Load();
                }
                catch
                {
                }
            }
            else
            {
                courses.Criteria = DefaultFT;
                try
                {
                    courses.Load();
                }
                catch
                {
                }
            }
            // Runs before notifications resume, so any changes it makes to the collections reach
            // bound lists as part of the single refresh.
            Belegungsdaten(withPlanned, false);
            // Resumes the notifications suspended above; coursesWithPlanned is resumed only when
            // it exists, matching the suspend step.
            courses.ResumeChangedEvents();
            if (coursesWithPlanned != null) coursesWithPlanned.ResumeChangedEvents();
            System.Console.WriteLine(" t: ENDE: " + DateTime.Now.ToString("hh:mm:ss.fff"));
        }
    }
}
