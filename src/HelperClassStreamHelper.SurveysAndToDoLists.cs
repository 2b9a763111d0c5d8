using DevExpress.Xpo;
using DevExpress.XtraRichEdit;
using Google.Apis.Services;
using Google.Cloud.Translation.V2;
using System;
using System.Collections.Generic;
using System.Linq;
using static K3Daten.languageChoise;

namespace K3Daten
{
    public partial class HelperClassStreamHelper
    {
        /// <summary>
        /// Convert.FromBase64String throws FormatException on malformed input and
        /// ArgumentNullException on null, so callers get an exception rather than an empty result.
        /// An empty string decodes to an empty array.
        /// </summary>
        public static byte[] GetBytesFromBase64String(string base64string)
        {
            byte[] bytes = Convert.FromBase64String(base64string);
            return bytes;
        }


        /// <summary>
        /// Builds the survey for one participant contract from the course pool template, then
        /// stores the expanded list as a new tblSurveyData record linked to the course, the
        /// contract and the participant. Each call that passes the empty-template check writes
        /// another record. Returns the same ClassStorage that was handed to setSurveyData.
        /// </summary>
        public static ClassStorage GetSurveyDataFromKurspool(tblTarifeTeilnehmer tarifeTeilnehmer)
        {
            // Both lists skip duplicates through Contains and keep the order of first appearance,
            // which is also the order of the expanded questions.
            List<string> teamleitenden = new List<string>();
            List<string> locations = new List<string>();
            ClassStorage whatToReturn = new ClassStorage();
            // The template questions are the CustomDataSurvey list parsed from the pool entry's
            // additionalPriceInformation. This chain is dereferenced before any other check, so
            // the contract, its course and the course's pool entry must all be set.
            var Additionales = tarifeTeilnehmer.GuidIDFromCourse.KursIDReftblKursPool.getAdditionalPrices(tarifeTeilnehmer.GuidIDFromCourse.KursIDReftblKursPool.additionalPriceInformation).CustomDataSurvey;

            // With an empty template the method returns an empty storage and writes nothing: no
            // survey record is created and no GUIDs are assigned.
            if (Additionales.Count == 0)
            {
                return whatToReturn;
            }

            if (tarifeTeilnehmer != null)
            {
                // Every timeline entry of the course contributes its flagged team leaders and its
                // Location.
                foreach (var item in tarifeTeilnehmer.GuidIDFromCourse.KursTimeLine)
                {
                    // Timeline daten durchgehen
                    var test = item.TeilnehmerDesKurses.Where(x => x.Teamleiter == true);

                    foreach (var itemTest in test)
                    {
                        // Team leaders are deduplicated by DisplayName, so two people with the
                        // same display name yield only one question.
                        string itms = itemTest.RefIDtblTeilnehmer.DisplayName;
                        if (!teamleitenden.Contains(itms))
                        {
                            teamleitenden.Add(itms);
                        }
                    }




                    // The location is added even when it is null or empty. Replace then
                    // substitutes an empty string, so "Room {Location}" becomes "Room ".
                    var Ortsangabe = item.Location;
                    if (!locations.Contains(Ortsangabe))
                        locations.Add(Ortsangabe);
                }

            }
            // One Random per call supplies the IDs of the expanded copies; Next returns a
            // non-negative int, so the IDs are random rather than sequential.
            Random r = new Random();

            // Example: the template "Rate {CourseLeader}" with leaders A and B gives "Rate A" and
            // "Rate B", each with a fresh random ID. With no team leaders, this template produces
            // no question at all, because it contains the placeholder and so is not added as it
            // stands either.
            foreach (var item in Additionales)
            {
                var tmpWord = item.Description;
                // A description with both placeholders goes through both branches. It gives one
                // copy per leader, with {Location} left in, plus one copy per location, with
                // {CourseLeader} left in.
                if (tmpWord.Contains("{CourseLeader}"))
                {
                    foreach (var itms in teamleitenden)
                    {
                        // Only the listed fields are carried over from the template into the copy;
                        // any other member of the template is not copied.
                        CustomDataExtensions customdata = new CustomDataExtensions
                        {
                            valueType = item.valueType,
                            Description = tmpWord.Replace("{CourseLeader}", itms),
                            ID = r.Next(),
                            isRequired = item.isRequired,
                            value = item.value,
                            AttachedUserGroups = item.AttachedUserGroups,
                            AttachedUsers = item.AttachedUsers,
                            correctValues = item.correctValues,
                            isMutliSelectable = item.isMutliSelectable,
                            listItems = item.listItems,
                            orderID = item.orderID,
                            ToDoListBeforeCourseEnds = item.ToDoListBeforeCourseEnds,
                            ToDoListDaysBeforeCourseStart = item.ToDoListDaysBeforeCourseStart,
                            WorkflowGeneratorOnSaveForToDoList = item.WorkflowGeneratorOnSaveForToDoList
                        };
                        whatToReturn.CustomerSurveyData.Add(customdata);
                    }

                }

                // Location expansion mirrors the leader branch: one copy per distinct location,
                // with only {Location} replaced.
                if (tmpWord.Contains("{Location}"))
                {
                    foreach (var itms in locations)
                    {
                        CustomDataExtensions customdata = new CustomDataExtensions
                        {
                            valueType = item.valueType,
                            Description = tmpWord.Replace("{Location}", itms),
                            ID = r.Next(),
                            isRequired = item.isRequired,
                            value = item.value,
                            AttachedUserGroups = item.AttachedUserGroups,
                            AttachedUsers = item.AttachedUsers,
                            correctValues = item.correctValues,
                            isMutliSelectable = item.isMutliSelectable,
                            listItems = item.listItems,
                            orderID = item.orderID,
                            ToDoListBeforeCourseEnds = item.ToDoListBeforeCourseEnds,
                            ToDoListDaysBeforeCourseStart = item.ToDoListDaysBeforeCourseStart,
                            WorkflowGeneratorOnSaveForToDoList = item.WorkflowGeneratorOnSaveForToDoList,
                        };
                        whatToReturn.CustomerSurveyData.Add(customdata);
                    }
                }

                // Questions without a placeholder are added as the template object itself, keeping
                // its own ID, not as a copy.
                if (!tmpWord.Contains("{CourseLeader}") && !tmpWord.Contains("{Location}"))
                    whatToReturn.CustomerSurveyData.Add(item);

            }

            //Wichtig neue GUID wird zugewiesen wenn nicht vorhanden !!!!
            tblSurveyData data = new tblSurveyData(tarifeTeilnehmer.Session);
            // The record is created in the contract's session and filled with the expanded list
            // before the contract and participant references are set.
            data.CourseGuid = tarifeTeilnehmer.GuidIDFromCourse;
            data.setSurveyData(whatToReturn);




            // The contract GUID is assigned only when it is empty, and saved at once, so the
            // survey record below never stores an empty contract GUID. An existing GUID is left as
            // it is.
            if (string.IsNullOrEmpty(tarifeTeilnehmer.repGuid))
            {
                tarifeTeilnehmer.repGuid = getGuid();
                tarifeTeilnehmer.Save();
            }

            data.ContractGuid = tarifeTeilnehmer.repGuid;
            data.ContractID = tarifeTeilnehmer.AutoIDNMTeilnehmerTarife;


            // Same lazy assignment for the participant: a new GUID is generated and saved only if
            // none is present yet.
            if (string.IsNullOrEmpty(tarifeTeilnehmer.RefToTeilnehmer.repGuid))
            {
                tarifeTeilnehmer.RefToTeilnehmer.repGuid = getGuid();
                tarifeTeilnehmer.RefToTeilnehmer.Save();
            }

            data.ParticipantGuid = tarifeTeilnehmer.RefToTeilnehmer.repGuid;
            data.ParticipantID = tarifeTeilnehmer.RefToTeilnehmer.TNID;

            // The survey record is saved after all four references are set; the caller receives
            // the list that was stored in it.
            data.Save();


            return whatToReturn;
        }



        /// <summary>
        /// Same expansion as the contract overload, driven by a timeline main entry, but nothing is
        /// persisted; the result is only returned. The template is read through
        /// mainEntry.KursIDReftblKursPool before any other check, so mainEntry and its pool entry
        /// must be set.
        /// </summary>
        public static ClassStorage GetSurveyDataFromKurspool(tblKursTimelineMainEntry mainEntry)
        {
            List<string> teamleitenden = new List<string>();
            List<string> locations = new List<string>();
            ClassStorage whatToReturn = new ClassStorage();
            var Additionales = mainEntry.KursIDReftblKursPool.getAdditionalPrices(mainEntry.KursIDReftblKursPool.additionalPriceInformation).CustomDataSurvey;

            // An empty template returns an empty storage.
            if (Additionales.Count == 0)
            {
                return whatToReturn;
            }

            if (mainEntry != null)
            {
                // Leaders and locations come from the main entry's own timeline entries,
                // deduplicated as in the contract overload.
                foreach (var item in mainEntry.KursTimeLine)
                {
                    // Timeline daten durchgehen
                    var test = item.TeilnehmerDesKurses.Where(x => x.Teamleiter == true);

                    foreach (var itemTest in test)
                    {
                        string itms = itemTest.RefIDtblTeilnehmer.DisplayName;
                        if (!teamleitenden.Contains(itms))
                        {
                            teamleitenden.Add(itms);
                        }
                    }




                    var Ortsangabe = item.Location;
                    if (!locations.Contains(Ortsangabe))
                        locations.Add(Ortsangabe);
                }

            }
            Random r = new Random();

            // The rules match the other builders: one copy per leader, one copy per location, and
            // templates without a placeholder are added unchanged.
            foreach (var item in Additionales)
            {
                var tmpWord = item.Description;
                if (tmpWord.Contains("{CourseLeader}"))
                {
                    foreach (var itms in teamleitenden)
                    {
                        CustomDataExtensions customdata = new CustomDataExtensions
                        {
                            valueType = item.valueType,
                            Description = tmpWord.Replace("{CourseLeader}", itms),
                            ID = r.Next(),
                            isRequired = item.isRequired,
                            value = item.value,
                            AttachedUserGroups = item.AttachedUserGroups,
                            AttachedUsers = item.AttachedUsers,
                            correctValues = item.correctValues,
                            isMutliSelectable = item.isMutliSelectable,
                            listItems = item.listItems,
                            orderID = item.orderID,
                            ToDoListBeforeCourseEnds = item.ToDoListBeforeCourseEnds,
                            ToDoListDaysBeforeCourseStart = item.ToDoListDaysBeforeCourseStart,
                            WorkflowGeneratorOnSaveForToDoList = item.WorkflowGeneratorOnSaveForToDoList
                        };
                        whatToReturn.CustomerSurveyData.Add(customdata);
                    }

                }

                if (tmpWord.Contains("{Location}"))
                {
                    foreach (var itms in locations)
                    {
                        CustomDataExtensions customdata = new CustomDataExtensions
                        {
                            valueType = item.valueType,
                            Description = tmpWord.Replace("{Location}", itms),
                            ID = r.Next(),
                            isRequired = item.isRequired,
                            value = item.value,
                            AttachedUserGroups = item.AttachedUserGroups,
                            AttachedUsers = item.AttachedUsers,
                            correctValues = item.correctValues,
                            isMutliSelectable = item.isMutliSelectable,
                            listItems = item.listItems,
                            orderID = item.orderID,
                            ToDoListBeforeCourseEnds = item.ToDoListBeforeCourseEnds,
                            ToDoListDaysBeforeCourseStart = item.ToDoListDaysBeforeCourseStart,
                            WorkflowGeneratorOnSaveForToDoList = item.WorkflowGeneratorOnSaveForToDoList
                        };
                        whatToReturn.CustomerSurveyData.Add(customdata);
                    }
                }

                if (!tmpWord.Contains("{CourseLeader}") && !tmpWord.Contains("{Location}"))
                    whatToReturn.CustomerSurveyData.Add(item);

            }

            return whatToReturn;
        }


        public static void ToDoListGenerating(tblKursTimelineMainEntry main, bool SpareExistingData = true)
        {
            if (main.KursIDReftblKursPool != null)
            {
                var ToDoListData = main.KursIDReftblKursPool.getToDoListInformation(main.KursIDReftblKursPool.ToDoListInformation);

                // Writes each template description to the console; this has no effect on the
                // records.
                foreach (var item in ToDoListData.ToDoList) { Console.WriteLine(item.Description); }

                var ToDoListCount = main.ToDoListForCourse.Count;
                var ToDoListCountInTemplate = ToDoListData.ToDoList.Count;

                // The shortcut compares counts only. Three existing to-dos against three template
                // items returns at once even if the descriptions differ, so a changed template
                // with the same number of items is not applied.
                if (SpareExistingData && ToDoListCount == ToDoListCountInTemplate) { return; }

                foreach (var toDoItem in ToDoListData.ToDoList)
                {
                    // createTodo starts true, so without sparing every template item is created.
                    bool createTodo = true;
                    if (SpareExistingData)
                    {
                        // Any existing to-do with the same description suppresses creation of this
                        // item.
                        if (main.ToDoListForCourse.Where(x => x.Description == toDoItem.Description).FirstOrDefault() != null)
                        { createTodo = false; }

                        //Cleanup clutter befor creation existing data. this removes wrong Todos and replaces them with the new ones
                        if (SpareExistingData && main.ToDoListForCourse.Where(x => x.Description == toDoItem.Description).Count() > 1)
                        {
                            // Cleanup runs only when a description occurs more than once. Example:
                            // three matches, all open with an empty Value, are all deleted and
                            // createTodo becomes true, so one fresh to-do replaces them. Two
                            // untouched matches plus one closed match leaves the closed one,
                            // deletes the other two, and createTodo stays false.
                            var tmpCleanup = main.ToDoListForCourse.Where(x => x.Description == toDoItem.Description).ToList();
                            List<ToDoListsForCourses> cleanupList = new List<ToDoListsForCourses>();
                            foreach (var itm in tmpCleanup)
                            {
                                // A to-do counts as untouched when it is not ClosedCase and has no
                                // Value; only these are deleted, so to-dos someone has worked on
                                // survive.
                                if (itm.ClosedCase == false && string.IsNullOrEmpty(itm.Value))
                                {
                                    cleanupList.Add(itm);
                                }
                            }
                            // A new to-do is created only when every duplicate was untouched, so
                            // the description still has one record after the deletion.
                            if (tmpCleanup.Count == cleanupList.Count)
                            {
                                createTodo = true;
                            }

                            // Duplicates are deleted through the course's own session.
                            main.Session.Delete(cleanupList);
                        }
                    }



                    if (createTodo)
                    {
                        // The new to-do is linked to the course and gets its own repGuid, its
                        // descriptions in all four languages, its list items and its day offsets
                        // from the template item.
                        var newTodo = new ToDoListsForCourses(XpoDefault.Session);
                        newTodo.AttachedGroups = toDoItem.AttachedUserGroups;
                        newTodo.ToDoListDaysBeforeCourseStart = toDoItem.ToDoListDaysBeforeCourseStart;
                        newTodo.ToDoListDaysBeforeCourseEnds = toDoItem.ToDoListBeforeCourseEnds;
                        newTodo.CourseReference = main;
                        newTodo.Description = toDoItem.Description;
                        newTodo.DescriptionEN = toDoItem.DescriptionEN;
                        newTodo.DescriptionFR = toDoItem.DescriptionFR;
                        newTodo.DescriptionIT = toDoItem.DescriptionIT;
                        newTodo.isMutliSelectable = toDoItem.isMutliSelectable;
                        newTodo.isRequired = toDoItem.isRequired;
                        newTodo.listItems = toDoItem.listItems;
                        newTodo.listItemsEN = toDoItem.listItemsEN;
                        newTodo.listItemsFR = toDoItem.listItemsFR;
                        newTodo.listItemsIT = toDoItem.listItemsIT;
                        newTodo.repGuid = getGuid();
                        newTodo.valueType = toDoItem.valueType;
                        // The output state depends only on the days before course start. For
                        // example, 5 gives toBeDone, while 0 or a negative value gives
                        // doneAlready; the days before course end play no part.
                        if (toDoItem.ToDoListDaysBeforeCourseStart > 0)
                        {
                            newTodo.UsedOutPut = ToDoListsForCourses.stateDateToShow.toBeDone;
                        }
                        else
                        {
                            newTodo.UsedOutPut = ToDoListsForCourses.stateDateToShow.doneAlready;
                        }
                        // Each new to-do is saved on its own.
                        newTodo.Save();
                    }
                }
            }
        }


        /// <summary>
        /// Returns the stored survey data when the survey already has any. Otherwise it builds the
        /// questions from the course template, stores them in this same survey object and saves it.
        /// The first call therefore fills the survey and later calls read it back.
        /// </summary>
        public static ClassStorage GetSurveyDataFromSurveyObject(tblSurveyData surveyObject)
        {
            List<string> teamleitenden = new List<string>();
            List<string> locations = new List<string>();
            ClassStorage whatToReturn = new ClassStorage();
            var StoredSurveyData = surveyObject.getSurveyData().CustomerSurveyData;

            // The check uses the stored list; when it is non-empty, getSurveyData is called again
            // and that result is returned. No new expansion happens, so later changes to leaders
            // or locations do not reach a survey that is already filled.
            if (StoredSurveyData.Count > 0)
            {
                whatToReturn = surveyObject.getSurveyData();
                return whatToReturn;
            }

            if (surveyObject != null)
            {
                // Leaders and locations come from the timeline of the course the survey record
                // points to.
                foreach (var item in surveyObject.CourseGuid.KursTimeLine)
                {
                    // Timeline daten durchgehen
                    var test = item.TeilnehmerDesKurses.Where(x => x.Teamleiter == true);

                    foreach (var itemTest in test)
                    {
                        string itms = itemTest.RefIDtblTeilnehmer.DisplayName;
                        if (!teamleitenden.Contains(itms))
                        {
                            teamleitenden.Add(itms);
                        }
                    }




                    var Ortsangabe = item.Location;
                    if (!locations.Contains(Ortsangabe))
                        locations.Add(Ortsangabe);
                }

            }
            Random r = new Random();

            // The template is read only after the timeline walk. If it is empty, an empty storage
            // is returned without saving, so the next call tries again.
            var Additionales = surveyObject.CourseGuid.KursIDReftblKursPool.getAdditionalPrices(surveyObject.CourseGuid.KursIDReftblKursPool.additionalPriceInformation).CustomDataSurvey;
            if (Additionales.Count == 0)
            {
                return whatToReturn;
            }

            // Expansion follows the same placeholder rules as the Kurspool builders.
            foreach (var item in Additionales)
            {
                var tmpWord = item.Description;
                if (tmpWord.Contains("{CourseLeader}"))
                {
                    foreach (var itms in teamleitenden)
                    {
                        CustomDataExtensions customdata = new CustomDataExtensions
                        {
                            valueType = item.valueType,
                            Description = tmpWord.Replace("{CourseLeader}", itms),
                            ID = r.Next(),
                            isRequired = item.isRequired,
                            value = item.value,
                            AttachedUserGroups = item.AttachedUserGroups,
                            AttachedUsers = item.AttachedUsers,
                            correctValues = item.correctValues,
                            isMutliSelectable = item.isMutliSelectable,
                            listItems = item.listItems,
                            orderID = item.orderID,
                            ToDoListBeforeCourseEnds = item.ToDoListBeforeCourseEnds,
                            ToDoListDaysBeforeCourseStart = item.ToDoListDaysBeforeCourseStart,
                            WorkflowGeneratorOnSaveForToDoList = item.WorkflowGeneratorOnSaveForToDoList
                        };
                        whatToReturn.CustomerSurveyData.Add(customdata);
                    }

                }

                if (tmpWord.Contains("{Location}"))
                {
                    foreach (var itms in locations)
                    {
                        CustomDataExtensions customdata = new CustomDataExtensions
                        {
                            valueType = item.valueType,
                            Description = tmpWord.Replace("{Location}", itms),
                            ID = r.Next(),
                            isRequired = item.isRequired,
                            value = item.value,
                            AttachedUserGroups = item.AttachedUserGroups,
                            AttachedUsers = item.AttachedUsers,
                            correctValues = item.correctValues,
                            isMutliSelectable = item.isMutliSelectable,
                            listItems = item.listItems,
                            orderID = item.orderID,
                            ToDoListBeforeCourseEnds = item.ToDoListBeforeCourseEnds,
                            ToDoListDaysBeforeCourseStart = item.ToDoListDaysBeforeCourseStart,
                            WorkflowGeneratorOnSaveForToDoList = item.WorkflowGeneratorOnSaveForToDoList
                        };
                        whatToReturn.CustomerSurveyData.Add(customdata);
                    }
                }

                if (!tmpWord.Contains("{CourseLeader}") && !tmpWord.Contains("{Location}"))
                    whatToReturn.CustomerSurveyData.Add(item);

            }

            // The expanded list is written into the survey object and saved, so the next call
            // takes the early return above.
            surveyObject.setSurveyData(whatToReturn);

            surveyObject.Save();


            return whatToReturn;
        }




        /// <summary>
        /// For every tblCoursGroupingDetailed in the unit of work, ensures language entries for
        /// English, French, Italian and the all entry. Groups without language data get machine
        /// translations. Groups with fewer than four entries get the missing languages filled with
        /// untranslated original texts. Each group is committed on its own, so groups finished
        /// before an exception stay stored.
        /// </summary>
        public static void setInitLanguageBasisGroupsCourseDetailedGroupAutoTranslate(UnitOfWork uow)
        {
            // The service is built from the base address and API key in publicProperties. The
            // client is used only for the formatted RTF text; plain text fields go through
            // StringAndMiscExtensions.TranslateOriginalTexts.
            Google.Apis.Translate.v2.TranslateService service = new Google.Apis.Translate.v2.TranslateService(new BaseClientService.Initializer() 
            {
                BaseUri = K3.classes.publicProperties.Instance().PropertiesClass.GoogleTranslateBasisAdresse,
                ApiKey = K3.classes.publicProperties.Instance().PropertiesClass.GoogleTranslateAPIKey
            });
           TranslationClientImpl client = new TranslationClientImpl(service);

            // Set for the whole run so XPO loads return original untranslated values; it is reset
            // at the end, also when an exception occurs.
            languageChoise.loadOriginalValues = true; //ab jetzt und dann auch bei allen weiteren xpo loads
            try
            {


            // update basisGruppen

            var groupingdata = new XPQuery<tblCoursGroupingDetailed>(uow);
            // XPQuery enumerates all groupings in the given unit of work.
            foreach (var tmpgroup in groupingdata)
            {
                // alreadyUpdated keeps the fill-in block below from also running on a group that
                // was just initialized in this pass.
                bool alreadyUpdated = false;
                // falls noch keine initial sprache gesetzt ist diese auch xpo update
                if (tmpgroup.languagesInformation == null || tmpgroup.getLanguages.data.Count == 0)
                {
                    alreadyUpdated = true;

                    basisGruppenLanguages tmpLanguages = new basisGruppenLanguages();
                    basisGruppenLanguageItem tmpData = new basisGruppenLanguageItem();


                    // The English entry is built first. The order English, French, Italian, all is
                    // the order in which entries are added to the list.
                    tmpData.language = languageChoise.languages.english;
                    tmpData.additionalInformation = StringAndMiscExtensions.TranslateOriginalTexts(tmpgroup.additionalInformation, StringAndMiscExtensions.TranslatDestination.english);
                    tmpData.Beschreibung = StringAndMiscExtensions.TranslateOriginalTexts(tmpgroup.Beschreibung, StringAndMiscExtensions.TranslatDestination.english);

                    // The formatted text is loaded as RTF and exported as HTML. Image nodes are
                    // replaced and kept in a dictionary so that images are not sent for
                    // translation. The HTML is translated, the images are put back, and the result
                    // is read back as RTF.
                    RichEditDocumentServer de = new RichEditDocumentServer();
                    de.RtfText = tmpgroup.BeschreibungsTextFormatiert;

                    Dictionary<string, string> spareingBilder;
                    var ohneImageGer = HTMLHelper.ReplaceAllImageNodes(de.HtmlText, out spareingBilder);


                    // An exception from this call leaves the loop. Groups committed earlier stay
                    // saved, and the finally block still resets the flag.
                    var transGer = client.TranslateHtml(ohneImageGer, LanguageCodes.English).TranslatedText;


                    de.HtmlText = HTMLHelper.ReplaceFooWithImageNodes(transGer, spareingBilder);
                    tmpData.BeschreibungsTextFormatiert = de.RtfText;


                    tmpData.Keywords = StringAndMiscExtensions.TranslateOriginalTexts(tmpgroup.Keywords, StringAndMiscExtensions.TranslatDestination.english);
                    tmpData.MetaDescription = StringAndMiscExtensions.TranslateOriginalTexts(tmpgroup.MetaDescription, StringAndMiscExtensions.TranslatDestination.english);
                    tmpData.videoHeadline = StringAndMiscExtensions.TranslateOriginalTexts(tmpgroup.videoHeadline, StringAndMiscExtensions.TranslatDestination.english);
                    tmpLanguages.data.Add(tmpData);




                    // The French entry repeats the same steps with its own document server and
                    // image dictionary, so the images of one language never mix with those of
                    // another.
                    tmpData = new basisGruppenLanguageItem();
                    tmpData.language = languageChoise.languages.french;
                    tmpData.additionalInformation = StringAndMiscExtensions.TranslateOriginalTexts(tmpgroup.additionalInformation, StringAndMiscExtensions.TranslatDestination.french);
                    tmpData.Beschreibung = StringAndMiscExtensions.TranslateOriginalTexts(tmpgroup.Beschreibung, StringAndMiscExtensions.TranslatDestination.french);

                    RichEditDocumentServer eng = new RichEditDocumentServer();
                    eng.RtfText = tmpgroup.BeschreibungsTextFormatiert;

                    Dictionary<string, string> spareingBilder1;
                    var ohneImageFrench = HTMLHelper.ReplaceAllImageNodes(eng.HtmlText, out spareingBilder1);


                    TranslationResult transFrench = client.TranslateHtml(ohneImageFrench, LanguageCodes.French);


                    eng.HtmlText = HTMLHelper.ReplaceFooWithImageNodes(transFrench.TranslatedText, spareingBilder1);
                    tmpData.BeschreibungsTextFormatiert = eng.RtfText;


                    tmpData.Keywords = StringAndMiscExtensions.TranslateOriginalTexts(tmpgroup.Keywords, StringAndMiscExtensions.TranslatDestination.french);
                    tmpData.MetaDescription = StringAndMiscExtensions.TranslateOriginalTexts(tmpgroup.MetaDescription, StringAndMiscExtensions.TranslatDestination.french);
                    tmpData.videoHeadline = StringAndMiscExtensions.TranslateOriginalTexts(tmpgroup.videoHeadline, StringAndMiscExtensions.TranslatDestination.french);
                    tmpLanguages.data.Add(tmpData);




                    // The Italian entry follows the same pattern, again with its own server and
                    // dictionary.
                    tmpData = new basisGruppenLanguageItem();
                    tmpData.language = languageChoise.languages.italien;
                    tmpData.additionalInformation = StringAndMiscExtensions.TranslateOriginalTexts(tmpgroup.additionalInformation, StringAndMiscExtensions.TranslatDestination.italien);
                    tmpData.Beschreibung = StringAndMiscExtensions.TranslateOriginalTexts(tmpgroup.Beschreibung, StringAndMiscExtensions.TranslatDestination.italien);

                    RichEditDocumentServer fr = new RichEditDocumentServer();
                    fr.RtfText = tmpgroup.BeschreibungsTextFormatiert;

                    Dictionary<string, string> spareingBilder2;
                    var ohneImageIt = HTMLHelper.ReplaceAllImageNodes(fr.HtmlText, out spareingBilder2);


                    TranslationResult transIt = client.TranslateHtml(ohneImageIt, LanguageCodes.Italian);


                    fr.HtmlText = HTMLHelper.ReplaceFooWithImageNodes(transIt.TranslatedText, spareingBilder2);
                    tmpData.BeschreibungsTextFormatiert = fr.RtfText;


                    tmpData.Keywords = StringAndMiscExtensions.TranslateOriginalTexts(tmpgroup.Keywords, StringAndMiscExtensions.TranslatDestination.italien);
                    tmpData.MetaDescription = StringAndMiscExtensions.TranslateOriginalTexts(tmpgroup.MetaDescription, StringAndMiscExtensions.TranslatDestination.italien);
                    tmpData.videoHeadline = StringAndMiscExtensions.TranslateOriginalTexts(tmpgroup.videoHeadline, StringAndMiscExtensions.TranslatDestination.italien);
                    tmpLanguages.data.Add(tmpData);


                    // FALLBACK GERMANY
                    tmpData = new basisGruppenLanguageItem();
                    // The all entry holds the untranslated original fields unchanged.
                    tmpData.language = languages.all;
                    tmpData.additionalInformation = tmpgroup.additionalInformation;
                    tmpData.Beschreibung = tmpgroup.Beschreibung;
                    tmpData.BeschreibungsTextFormatiert = tmpgroup.BeschreibungsTextFormatiert;
                    tmpData.Keywords = tmpgroup.Keywords;
                    tmpData.MetaDescription = tmpgroup.MetaDescription;
                    tmpData.videoHeadline = tmpgroup.videoHeadline;
                    tmpLanguages.data.Add(tmpData);
                    // ENDE FALLBACK


                    tmpgroup.setINITLanguage(tmpLanguages);
                    // Saving and committing per group means a later failure does not roll back the
                    // groups already processed.
                    tmpgroup.Save();
                    uow.CommitChanges();
                }


                
                // Only the entry count is checked, so four or more entries of any languages count
                // as complete. Missing languages get copies of the untranslated originals, not
                // translations.
                if (tmpgroup.getLanguages.data.Count < 4 && !alreadyUpdated)
                {
                    // Additions go to languageCopy, while each presence check below reads
                    // tmpgroup.getLanguages again rather than languageCopy.
                    var languageCopy = tmpgroup.getLanguages;
                    // English is added only when no English entry exists; its fields are the
                    // original texts.
                    if (tmpgroup.getLanguages.data.Where(x => x.language == languages.english).Count() == 0)
                    {
                        basisGruppenLanguageItem tmpData = new basisGruppenLanguageItem();
                        tmpData.language = languageChoise.languages.english;
                        tmpData.additionalInformation = tmpgroup.additionalInformation;
                        tmpData.Beschreibung = tmpgroup.Beschreibung;
                        tmpData.BeschreibungsTextFormatiert = tmpgroup.BeschreibungsTextFormatiert;
                        tmpData.Keywords = tmpgroup.Keywords;
                        tmpData.MetaDescription = tmpgroup.MetaDescription;
                        tmpData.videoHeadline = tmpgroup.videoHeadline;
                        languageCopy.data.Add(tmpData);
                    }

                    // French is filled the same way when absent.
                    if (tmpgroup.getLanguages.data.Where(x => x.language == languages.french).Count() == 0)
                    {
                        basisGruppenLanguageItem tmpData = new basisGruppenLanguageItem();
                        tmpData.language = languageChoise.languages.french;
                        tmpData.additionalInformation = tmpgroup.additionalInformation;
                        tmpData.Beschreibung = tmpgroup.Beschreibung;
                        tmpData.BeschreibungsTextFormatiert = tmpgroup.BeschreibungsTextFormatiert;
                        tmpData.Keywords = tmpgroup.Keywords;
                        tmpData.MetaDescription = tmpgroup.MetaDescription;
                        tmpData.videoHeadline = tmpgroup.videoHeadline;
                        languageCopy.data.Add(tmpData);
                    }
                    // Italian is filled the same way when absent.
                    if (tmpgroup.getLanguages.data.Where(x => x.language == languages.italien).Count() == 0)
                    {
                        basisGruppenLanguageItem tmpData = new basisGruppenLanguageItem();
                        tmpData.language = languageChoise.languages.italien;
                        tmpData.additionalInformation = tmpgroup.additionalInformation;
                        tmpData.Beschreibung = tmpgroup.Beschreibung;
                        tmpData.BeschreibungsTextFormatiert = tmpgroup.BeschreibungsTextFormatiert;
                        tmpData.Keywords = tmpgroup.Keywords;
                        tmpData.MetaDescription = tmpgroup.MetaDescription;
                        tmpData.videoHeadline = tmpgroup.videoHeadline;
                        languageCopy.data.Add(tmpData);
                    }

                    // The all entry is added when none exists.
                    if (tmpgroup.getLanguages.data.Where(x => x.language == languages.all).Count() == 0)
                    {
                        basisGruppenLanguageItem tmpData = new basisGruppenLanguageItem();
                        tmpData.language = languageChoise.languages.all;
                        tmpData.additionalInformation = tmpgroup.additionalInformation;
                        tmpData.Beschreibung = tmpgroup.Beschreibung;
                        tmpData.BeschreibungsTextFormatiert = tmpgroup.BeschreibungsTextFormatiert;
                        tmpData.Keywords = tmpgroup.Keywords;
                        tmpData.MetaDescription = tmpgroup.MetaDescription;
                        tmpData.videoHeadline = tmpgroup.videoHeadline;
                        languageCopy.data.Add(tmpData);
                    }

                    // When exactly one all entry is found, it is refreshed from the current
                    // original fields and appended to languageCopy.
                    if (tmpgroup.getLanguages.data.Where(x => x.language == languages.all).Count() == 1)
                    {
                        var allTmp = tmpgroup.getLanguages.data.Where(x => x.language == languages.all).FirstOrDefault();
                        allTmp.language = languages.all;
                        allTmp.additionalInformation = tmpgroup.additionalInformation;
                        allTmp.Beschreibung = tmpgroup.Beschreibung;
                        allTmp.BeschreibungsTextFormatiert = tmpgroup.BeschreibungsTextFormatiert;
                        allTmp.Keywords = tmpgroup.Keywords;
                        allTmp.MetaDescription = tmpgroup.MetaDescription;
                        allTmp.videoHeadline = tmpgroup.videoHeadline;
                        languageCopy.data.Add(allTmp);
                    }

                    // The combined list is written back to the group, saved and committed for this
                    // group alone.
                    tmpgroup.setINITLanguage(languageCopy);
                    tmpgroup.Save();
                    uow.CommitChanges();
                }
            }

            }
            finally
            {
                languageChoise.loadOriginalValues = false;
            }
        }



    }
}
