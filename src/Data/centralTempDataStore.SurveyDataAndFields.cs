/*
 * Flattens the survey answers stored for participants into display records, and declares shared
 * in-memory lists, dictionaries, images and flags. createParticipantsRelatedSurveyData loads every
 * tblTeilnehmerCommonStorages row through the default XPO session and unpacks each row's entry
 * list. For each entry that is not user input, it appends one or more
 * surveyDataStatisticsParticipantsExtension records to dataToDisplayFromParticipantsSurveys on the
 * object that Instance() returns. The method only appends, so records from earlier runs stay
 * unless the list is cleared first. Apart from that survey list, this method does not use the
 * fields declared here; they start empty, zero, null or with fixed values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.Xpo;
using K3Daten;
using KursOrganizer;

namespace K3Daten.Data
{
public partial class centralTempDataStore: IDisposable
    {
        /// <summary>
        /// only iterate through survey templates which belong to participants
        /// </summary>
        public void createParticipantsRelatedSurveyData()
        {
            // counter is 1-based per storage row and ends up in RunningID, while lineCounter is
            // 0-based and ends up in internalID. For the third row, internalID is 2 and RunningID
            // is 3.
            int counter = 0;

            IEnumerable<tblTeilnehmerCommonStorages> commonList = null;

            XPQuery<tblTeilnehmerCommonStorages> allCommonStorages = new XPQuery<tblTeilnehmerCommonStorages>(XpoDefault.Session);
            // ToList materializes the query, so all rows are loaded from XpoDefault.Session before
            // any entry is processed.
            commonList = (from c in allCommonStorages select c).ToList();

            int lineCounter = 0;



            foreach (tblTeilnehmerCommonStorages pro in commonList)
            {
                counter++;

                // Writes the running row number to the console as a progress trace.
                Console.WriteLine(counter);
                BindingList<CustomDataExtensionsWithWorkflow> getData = pro.getClassStorage(pro.ClassStorage).data;

                foreach (CustomDataExtensionsWithWorkflow eachEntry in getData)
                {
                    // Entries of type userInput produce no record at all.
                    if (eachEntry.valueType != CustomDataExtensions.datatypes.userInput)
                    {
                        // Only a multi-selectable entry with more than 7000 list values takes this
                        // per-value path, and a null list counts as zero. With 7001 values the
                        // entry gives 7001 records; with 7000 values, or for a single-select
                        // entry, it gives one record through the else branch.
                        if (eachEntry.isMutliSelectable && (eachEntry.getListValues?.Count ?? 0) > 7000)
                        {
                            foreach (string singleSelectable in eachEntry.getListValues)
                            {
                                surveyDataStatisticsParticipantsExtension newExtension =
                                    new surveyDataStatisticsParticipantsExtension();

                                newExtension.Description = $"{eachEntry.Description}";
                                newExtension.listItems = eachEntry.listItems;

                                try
                                {
                                    // An exception from parsing or conversion in this try is
                                    // swallowed and the typed field keeps its default. Because
                                    // value and valueType are assigned later in the same try, they
                                    // are skipped too, but the record is still added.
                                    switch (eachEntry.valueType)
                                    {
                                        case CustomDataExtensions.datatypes.dateTime:
                                            // Here a null value throws on ToString and lands in
                                            // the empty catch, unlike the else branch, which
                                            // substitutes a fixed date.
                                            newExtension.dateTimeValues =
                                                DateTime.Parse(eachEntry.value.ToString());
                                            break;
                                        case CustomDataExtensions.datatypes.comboStatic:
                                        case CustomDataExtensions.datatypes.radioButton:
                                            // For combo and radio entries, stringValues is set
                                            // only when this list value is among the selected
                                            // ones. Records for unselected values leave it unset.
                                            if (eachEntry.getSelectedListValues.Contains(singleSelectable))
                                                newExtension.stringValues = singleSelectable;
                                            break;
                                        case CustomDataExtensions.datatypes.boolean:
                                        case CustomDataExtensions.datatypes.number:
                                            newExtension.numberValues = Convert.ToDecimal(eachEntry.value.ToString());
                                            break;
                                        case CustomDataExtensions.datatypes.file:
                                            // A file entry counts as true only when its text is
                                            // exactly "Ja".
                                            if (eachEntry.value.ToString() == "Ja")
                                                newExtension.boolValues = true;
                                            else
                                                newExtension.boolValues = false;
                                            break;
                                    }

                                    // value is set only for selected list values, so each
                                    // unselected value still yields a record whose value stays at
                                    // its default.
                                    if (eachEntry.getSelectedListValues.Contains(singleSelectable))
                                        newExtension.value = singleSelectable;
                                    newExtension.valueType = eachEntry.valueType;
                                }
                                catch (Exception)
                                {
                                }

                                newExtension.isMutliSelectable = eachEntry.isMutliSelectable;
                                newExtension.internalID = lineCounter;
                                try
                                {
                                    // A missing participant reference leaves the name empty
                                    // instead of stopping the run.
                                    newExtension.CustomerName = pro.RefTotblTeilnehmer?.DisplayName;
                                }
                                finally
                                {
                                }

                                // This branch is reached only for multi-selectable entries, so
                                // every record created here receives the entry's full list of
                                // values.
                                if (eachEntry.isMutliSelectable)
                                    newExtension.multiListItems.AddRange(eachEntry.getListValues);
                                newExtension.Bogenname = pro.Description;
                                newExtension.CreateDate = pro.DateCreated;

                                // Records go to the list on the object returned by Instance(), not
                                // directly to this object's field.
                                Instance().dataToDisplayFromParticipantsSurveys.Add(newExtension);
                            }
                        }
                        else
                        {
                            surveyDataStatisticsParticipantsExtension newExtension =
                                new surveyDataStatisticsParticipantsExtension();

                            newExtension.Description = eachEntry.Description;
                            newExtension.listItems = eachEntry.listItems;

                            try
                            {
                                switch (eachEntry.valueType)
                                {
                                    case CustomDataExtensions.datatypes.dateTime:
                                        newExtension.dateTimeValues =
                                            DateTime.Parse(eachEntry.value == null ? "01.01.0001" : $"{eachEntry.value}");
                                        break;
                                    case CustomDataExtensions.datatypes.comboStatic:
                                    case CustomDataExtensions.datatypes.radioButton:
                                        // A null value leaves stringValues null instead of
                                        // throwing.
                                        newExtension.stringValues = eachEntry.value?.ToString();
                                        break;
                                    case CustomDataExtensions.datatypes.boolean:
                                    case CustomDataExtensions.datatypes.number:
                                        decimal aHelp = 0;
                                        // TryParse writes 0 on failure, so text such as "abc"
                                        // gives numberValues 0 instead of an exception.
                                        decimal.TryParse($"{eachEntry.value}",out aHelp);
                                        newExtension.numberValues = aHelp;
                                        
                                        break;
                                    case CustomDataExtensions.datatypes.file:
                                        // The null check plus exact comparison makes every value
                                        // other than "Ja" false.
                                        if (eachEntry.value != null && $"{eachEntry.value}" == "Ja")
                                            newExtension.boolValues = true;
                                        else
                                            newExtension.boolValues = false;
                                        break;
                                }
                            }
                            catch (Exception)
                            {
                            }

                            // The raw value is copied even when the typed conversion above failed,
                            // so the record always keeps the original answer.
                            newExtension.value = eachEntry.value;
                            newExtension.valueType = eachEntry.valueType;
                            newExtension.isMutliSelectable = eachEntry.isMutliSelectable;
                            newExtension.internalID = lineCounter;
                            newExtension.Description = eachEntry.Description;
                            newExtension.Bogenname = pro.Description;
                            newExtension.listItems = eachEntry.listItems;
                            newExtension.CreateDate = pro.DateCreated;
                            // RunningID is assigned only in this branch and carries the 1-based
                            // row count.
                            newExtension.RunningID = counter;
                            try
                            {
                                // The null-conditional keeps a missing participant from throwing;
                                // the name then stays empty.
                                newExtension.CustomerName = pro.RefTotblTeilnehmer?.DisplayName;
                            }
                            finally
                            {
                            }

                            Instance().dataToDisplayFromParticipantsSurveys.Add(newExtension);
                        }
                    }
                }

                // lineCounter advances once per storage row after all of that row's entries, so
                // every record from one row shares the same internalID.
                lineCounter++;
            }
        }

        /// <summary>
        /// Static, so it is shared by every instance; it starts null and nothing in this file
        /// assigns it.
        /// </summary>
        public static Session SessionToUse = null;

        public int anzTermineKalender = 0;

        /// <summary>
        /// Keyed by tblTeilnehmer objects, so lookups rely on that type's equality, and calling Add
        /// with the same participant twice throws.
        /// </summary>
        public Dictionary<tblTeilnehmer, string> mailingList = new Dictionary<tblTeilnehmer, string>() ;
        public Dictionary<tblTeilnehmer, string> mailingListE_Invoice = new Dictionary<tblTeilnehmer, string>() ;

        public static bool BMDRechnungenEntwerten = true;
        /// <summary>
        /// DevExpress ImageCollection instances, created empty.
        /// </summary>
        public ImageCollection CourseImages = new ImageCollection();
        public ImageCollection LocationImages = new ImageCollection();

        public List<int> KartenAdressen = new List<int>();


        public List<tblKursTimeline> timeLineObjectsTempStore = new List<tblKursTimeline>();

        /// <summary>
        /// Image dictionaries keyed by int ids, empty at construction.
        /// </summary>
        public Dictionary<int, Image> iconOrte = new Dictionary<int, Image>();
        public Dictionary<int, Image> iconKurs = new Dictionary<int, Image>();

        public int anzKurseAktuell = 0;

        public List<int> contractFilter = new List<int>();

        public List<System.Guid> kursKoordinatorenKurse = new List<Guid>();

        /// <summary>
        /// Keyed by Guid; an indexer assignment overwrites an existing key, while Add with a
        /// duplicate key throws.
        /// </summary>
        public Dictionary<System.Guid, tblKursTimelineMainEntry> mainKursliste = new Dictionary<Guid, tblKursTimelineMainEntry>();
        public Dictionary<int, tblTeilnehmer> dictT = new Dictionary<int, tblTeilnehmer>();

        public Dictionary<int, tblTarifeTeilnehmer> dictTarif = new Dictionary<int, tblTarifeTeilnehmer>();

        public Dictionary<tblTeilnehmer, string> DebitorenDictionary = new Dictionary<tblTeilnehmer, string>();
        public Dictionary<int, object> adresses = new Dictionary<int, object>();


        public BindingList<sonderTermineAbrechnung> SonderterminWrapperList = new BindingList<sonderTermineAbrechnung>();
        public BindingList<terminNichtAbrechnung> NichtAbgerechnetList = new BindingList<terminNichtAbrechnung>();


        /// <summary>
        /// BindingList raises ListChanged on each Add, so controls bound to it update as the survey
        /// method appends records one by one.
        /// </summary>
        public BindingList<surveyDataStatisticsParticipantsExtension> dataToDisplayFromParticipantsSurveys = new BindingList<surveyDataStatisticsParticipantsExtension>();
        public BindingList<surveyDataStatistics> dataToDisplayFromSurveys = new BindingList<surveyDataStatistics>();
        /// <summary>
        /// Static, so a single field list is shared across all instances of the class.
        /// </summary>
        public static List<fieldListXPOClasses> fieldsList = new List<fieldListXPOClasses>();

        public BindingList<anwesenheitsWrapper> AnwesenheitsList = new BindingList<anwesenheitsWrapper>();
        public BindingList<auslastungsWrapper> AuslastungsList = new BindingList<auslastungsWrapper>();
        public BindingList<auslastungsWrapper> AuslastungsListTeilnehmerPlusNachholer = new BindingList<auslastungsWrapper>();
        public BindingList<auslastungsWrapper> AuslastungsListAbHeute = new BindingList<auslastungsWrapper>();
        public BindingList<auslastungsWrapper> AuslastungsListWarteliste = new BindingList<auslastungsWrapper>();
        public BindingList<auslastungsWrapper> AuslastungsListNachholer = new BindingList<auslastungsWrapper>();

        /// <summary>
        /// Fixed relation type names, present from construction on; the list itself stays mutable.
        /// </summary>
        public List<string> relationtypesList = new List<string>()
        {
"Einrichtungsleitung",
"Pflegedienstleitung",
"Gebietsleitung",
"Regionale Leitung Küche",
"Regionale Leitung Reinigung",
"Facility Management Leitung",
"Clustermanager",
"Leitung Betreutes Wohnen",
"Abteilungsleitung Reinigung",
"Abteilungsleitung Küche",
"Operatives Facility Management",
"Fachbereichsleitung Reinigung",
"Fachbereichsleitung Küche",
"Fachbereichsleitung OFM",

        };

        /// <summary>
        /// Starts empty; the element type differs from the CustomDataExtensionsWithWorkflow entries
        /// read by the survey method.
        /// </summary>
        public BindingList<CustomDataExtensionsForParticipants> dynamicExtensionsFromXmlFormat =
            new BindingList<CustomDataExtensionsForParticipants>();

        public List<tblCashTermine> BMDCashtermineProcessList = new List<tblCashTermine>();

        public int anzTeilnehmerUeberwachung = 0;


public Dictionary<tblTeilnehmer, string> mailingListPLZ = new Dictionary<tblTeilnehmer, string>() ;

public List<string> contactDetails = new List<string>();
public List<string> eMailMethodames = new List<string>();
        /// <summary>
        /// Private, unlike the surrounding fields, so only members of this partial class can reach
        /// it.
        /// </summary>
        List<tblContactDetails> internalContactDetailsList = new List<tblContactDetails>();

public BindingList<abrechnungsWrapper> AbrechnungsList = new BindingList<abrechnungsWrapper>();
public BindingList<abrechnungsWrapper> AbrechnungsListGebietsleiter = new BindingList<abrechnungsWrapper>();
public List<lessDatesParticipant> listLessDates = new List<lessDatesParticipant>();

public List<System.Guid> TrainerGuidKurse = new List<Guid>();
        public List<tblKursTimelineMainEntry> splitList = new List<tblKursTimelineMainEntry>();

        /// <summary>
        /// BindingList so that bound controls see additions and removals.
        /// </summary>
        public BindingList<esrV11Code> ESRV11LeseListe = new BindingList<esrV11Code>();

        public BindingList<NotizCollector> NotizList = new BindingList<NotizCollector>();


        /// <summary>
        /// Names keyed by course Guid; the two dictionaries are kept separate, one per role named
        /// in the field.
        /// </summary>
        public Dictionary<System.Guid, string> CourseleaderNamesByCourseGuid =
            new Dictionary<Guid, string>();
        public Dictionary<System.Guid, string> CoCourseleaderNamesByCourseGuid =
            new Dictionary<Guid, string>();


    }
}
