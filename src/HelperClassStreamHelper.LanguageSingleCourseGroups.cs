/*
 * Makes sure that a course category, a detailed course grouping or a course group record has
 * language entries for DE, EN, FR and IT. Each entry is seeded from the record's own
 * additionalInformation, Beschreibung, BeschreibungsTextFormatiert, Keywords, MetaDescription and
 * videoHeadline. The three public static methods follow the same path. Each one raises the shared
 * static flag languageChoise.loadOriginalValues. It then either builds a fresh four-entry
 * basisGruppenLanguages when languagesInformation is null, or adds the missing languages to a
 * stored list that has fewer than four entries. Finally it hands the list to setINITLanguage and
 * calls Save. The flag is lowered again in a finally block, whether the call returns or throws.
 * The methods differ only in the record type they take and in the condition on their last Italian
 * step.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using K3Daten;
using static K3Daten.languageChoise;
using System.Security.Cryptography;
namespace K3Daten
{
    public partial class HelperClassStreamHelper
    {
        /// <summary>
        /// Creates or completes the four-language list of a tblCourseCategory. A record with no
        /// languagesInformation gets all four entries and one Save. A record with an existing list
        /// changes only when that list has fewer than four entries. A record whose list already
        /// holds four or more entries passes through both branches untouched and is not saved.
        /// </summary>
        public static void setInitLanguageSingleKursCategoryItem(tblCourseCategory p)
        {
            // The flag is static, so it is shared by every caller. It stays true for the whole
            // body, which covers every property read on p, the setINITLanguage calls and the Save
            // calls. Anything that reads the flag during that time sees true.
            languageChoise.loadOriginalValues = true;
            try
            {
            // This starts true and only the null branch clears it. That makes the two branches
            // exclusive within one call: a record that was just initialised is saved once and is
            // not topped up as well.
            bool skipSaveOperation = true;
            // Null means no language list is stored at all. A list that exists but is empty does
            // not take this path. If getLanguages then reports zero entries, the top-up branch
            // below adds all four languages instead.
            if (p.languagesInformation == null)
            {
                skipSaveOperation = false;
                basisGruppenLanguages data = new basisGruppenLanguages();

                // All four entries copy the same six values from p, so right after initialisation
                // every language holds identical text and only the language field differs. The
                // entries are added in the order DE, EN, FR, IT.
                basisGruppenLanguageItem newItem = new basisGruppenLanguageItem();
                newItem.language = languageChoise.languages.DE;
                newItem.additionalInformation = p.additionalInformation;
                newItem.Beschreibung = p.Beschreibung;
                newItem.BeschreibungsTextFormatiert = p.BeschreibungsTextFormatiert;
                newItem.Keywords = p.Keywords;
                newItem.MetaDescription = p.MetaDescription;
                newItem.videoHeadline = p.videoHeadline;
                data.data.Add(newItem);
                basisGruppenLanguageItem newItem2 = new basisGruppenLanguageItem();
                newItem2.language = languageChoise.languages.EN;
                newItem2.additionalInformation = p.additionalInformation;
                newItem2.Beschreibung = p.Beschreibung;
                newItem2.BeschreibungsTextFormatiert = p.BeschreibungsTextFormatiert;
                newItem2.Keywords = p.Keywords;
                newItem2.MetaDescription = p.MetaDescription;
                newItem2.videoHeadline = p.videoHeadline;
                data.data.Add(newItem2);
                basisGruppenLanguageItem newItem3 = new basisGruppenLanguageItem();
                newItem3.language = languageChoise.languages.FR;
                newItem3.additionalInformation = p.additionalInformation;
                newItem3.Beschreibung = p.Beschreibung;
                newItem3.BeschreibungsTextFormatiert = p.BeschreibungsTextFormatiert;
                newItem3.Keywords = p.Keywords;
                newItem3.MetaDescription = p.MetaDescription;
                newItem3.videoHeadline = p.videoHeadline;
                data.data.Add(newItem3);
                basisGruppenLanguageItem newItem4 = new basisGruppenLanguageItem();
                newItem4.language = languageChoise.languages.IT;
                newItem4.additionalInformation = p.additionalInformation;
                newItem4.Beschreibung = p.Beschreibung;
                newItem4.BeschreibungsTextFormatiert = p.BeschreibungsTextFormatiert;
                newItem4.Keywords = p.Keywords;
                newItem4.MetaDescription = p.MetaDescription;
                newItem4.videoHeadline = p.videoHeadline;
                data.data.Add(newItem4);
                // The complete list is handed to the record first and Save follows, so Save runs
                // with the four-entry list already set on p.
                p.setINITLanguage(data);
                p.Save();

            }
            // Runs only for a record that already had languagesInformation. The Count test counts
            // all entries, not distinct languages. If DE and EN are stored (count 2), FR and IT
            // are appended to reach four. If the list is DE, DE, EN, EN (count 4), the block is
            // skipped and FR and IT stay absent.
            if (p.getLanguages.data.Count < 4 && skipSaveOperation)
            {
                // data holds the list from one getLanguages call, and new entries are added to it.
                // Each language check below calls getLanguages again. Whether a check sees entries
                // added a moment earlier therefore depends on whether getLanguages returns the
                // same object each time.
                basisGruppenLanguages data = p.getLanguages;
                // A language counts as missing only when no entry carries it. If one or more
                // entries for that language already exist, they are left as they are. A new entry
                // takes the same six values from p as the initial seeding does.
                if (p.getLanguages.data.Where(x => x.language == languageChoise.languages.DE).Count() == 0)
                {
                    basisGruppenLanguageItem newItem = new basisGruppenLanguageItem();
                    newItem.language = languageChoise.languages.DE;
                    newItem.additionalInformation = p.additionalInformation;
                    newItem.Beschreibung = p.Beschreibung;
                    newItem.BeschreibungsTextFormatiert = p.BeschreibungsTextFormatiert;
                    newItem.Keywords = p.Keywords;
                    newItem.MetaDescription = p.MetaDescription;
                    newItem.videoHeadline = p.videoHeadline;
                    data.data.Add(newItem);
                }
                // Same test for English. An existing EN entry keeps its stored texts, and only a
                // missing one is created from p's current values.
                if (p.getLanguages.data.Where(x => x.language == languageChoise.languages.EN).Count() == 0)
                {
                    basisGruppenLanguageItem newItem = new basisGruppenLanguageItem();
                    newItem.language = languageChoise.languages.EN;
                    newItem.additionalInformation = p.additionalInformation;
                    newItem.Beschreibung = p.Beschreibung;
                    newItem.BeschreibungsTextFormatiert = p.BeschreibungsTextFormatiert;
                    newItem.Keywords = p.Keywords;
                    newItem.MetaDescription = p.MetaDescription;
                    newItem.videoHeadline = p.videoHeadline;
                    data.data.Add(newItem);
                }
                // Same test for French, run independently of the two above, so any combination of
                // missing languages is filled in one pass.
                if (p.getLanguages.data.Where(x => x.language == languageChoise.languages.FR).Count() == 0)
                {
                    basisGruppenLanguageItem newItem = new basisGruppenLanguageItem();
                    newItem.language = languageChoise.languages.FR;
                    newItem.additionalInformation = p.additionalInformation;
                    newItem.Beschreibung = p.Beschreibung;
                    newItem.BeschreibungsTextFormatiert = p.BeschreibungsTextFormatiert;
                    newItem.Keywords = p.Keywords;
                    newItem.MetaDescription = p.MetaDescription;
                    newItem.videoHeadline = p.videoHeadline;
                    data.data.Add(newItem);
                }
                // Same test for Italian. After this check, every language that was absent from the
                // stored list has exactly one new entry in data.
                if (p.getLanguages.data.Where(x => x.language == languageChoise.languages.IT).Count() == 0)
                {
                    basisGruppenLanguageItem newItem = new basisGruppenLanguageItem();
                    newItem.language = languageChoise.languages.IT;
                    newItem.additionalInformation = p.additionalInformation;
                    newItem.Beschreibung = p.Beschreibung;
                    newItem.BeschreibungsTextFormatiert = p.BeschreibungsTextFormatiert;
                    newItem.Keywords = p.Keywords;
                    newItem.MetaDescription = p.MetaDescription;
                    newItem.videoHeadline = p.videoHeadline;
                    data.data.Add(newItem);
                }


                if (p.getLanguages.data.Where(x => x.language == languageChoise.languages.IT).Count() < 1)
                {
                    basisGruppenLanguageItem newItem = p.getLanguages.data.Where(x => x.language == languageChoise.languages.IT).FirstOrDefault();
                    newItem.language = languageChoise.languages.IT;
                    newItem.additionalInformation = p.additionalInformation;
                    newItem.Beschreibung = p.Beschreibung;
                    newItem.BeschreibungsTextFormatiert = p.BeschreibungsTextFormatiert;
                    newItem.Keywords = p.Keywords;
                    newItem.MetaDescription = p.MetaDescription;
                    newItem.videoHeadline = p.videoHeadline;
                }
                // The list, now including any entries appended above, is handed back through
                // setINITLanguage and then saved, in the same order as in the null branch.
                p.setINITLanguage(data);
                p.Save();
            }
            }
            finally
            {
                // Runs after either branch, and also after an exception from a property getter,
                // setINITLanguage or Save, so the flag is false again whenever the method is left.
                languageChoise.loadOriginalValues = false;
            }
        }
        /// <summary>
        /// Same procedure as the course-category method, applied to a tblCoursGroupingDetailed.
        /// This record type provides the same six text properties plus languagesInformation,
        /// getLanguages, setINITLanguage and Save.
        /// </summary>
        public static void setInitLanguageSingleKursGruppenDetailItem(tblCoursGroupingDetailed p)
        {
            // Raised for the whole call and lowered again in the finally block at the end of the
            // method.
            languageChoise.loadOriginalValues = true;
            try
            {
            // Cleared only by the null branch, so a freshly initialised record is not topped up
            // and saved a second time in the same call.
            bool skipSaveOperation = true;
            // A record with no stored list gets four identical entries in DE, EN, FR, IT order,
            // followed by a single save.
            if (p.languagesInformation == null)
            {
                skipSaveOperation = false;
                basisGruppenLanguages data = new basisGruppenLanguages();

                basisGruppenLanguageItem newItem = new basisGruppenLanguageItem();
                newItem.language = languageChoise.languages.DE;
                newItem.additionalInformation = p.additionalInformation;
                newItem.Beschreibung = p.Beschreibung;
                newItem.BeschreibungsTextFormatiert = p.BeschreibungsTextFormatiert;
                newItem.Keywords = p.Keywords;
                newItem.MetaDescription = p.MetaDescription;
                newItem.videoHeadline = p.videoHeadline;
                data.data.Add(newItem);
                basisGruppenLanguageItem newItem2 = new basisGruppenLanguageItem();
                newItem2.language = languageChoise.languages.EN;
                newItem2.additionalInformation = p.additionalInformation;
                newItem2.Beschreibung = p.Beschreibung;
                newItem2.BeschreibungsTextFormatiert = p.BeschreibungsTextFormatiert;
                newItem2.Keywords = p.Keywords;
                newItem2.MetaDescription = p.MetaDescription;
                newItem2.videoHeadline = p.videoHeadline;
                data.data.Add(newItem2);
                basisGruppenLanguageItem newItem3 = new basisGruppenLanguageItem();
                newItem3.language = languageChoise.languages.FR;
                newItem3.additionalInformation = p.additionalInformation;
                newItem3.Beschreibung = p.Beschreibung;
                newItem3.BeschreibungsTextFormatiert = p.BeschreibungsTextFormatiert;
                newItem3.Keywords = p.Keywords;
                newItem3.MetaDescription = p.MetaDescription;
                newItem3.videoHeadline = p.videoHeadline;
                data.data.Add(newItem3);
                basisGruppenLanguageItem newItem4 = new basisGruppenLanguageItem();
                newItem4.language = languageChoise.languages.IT;
                newItem4.additionalInformation = p.additionalInformation;
                newItem4.Beschreibung = p.Beschreibung;
                newItem4.BeschreibungsTextFormatiert = p.BeschreibungsTextFormatiert;
                newItem4.Keywords = p.Keywords;
                newItem4.MetaDescription = p.MetaDescription;
                newItem4.videoHeadline = p.videoHeadline;
                data.data.Add(newItem4);
                // The list is set on the record before Save runs, so Save sees all four entries.
                p.setINITLanguage(data);
                p.Save();

            }
            // This branch handles an existing list with fewer than four entries. For example, if
            // DE, FR and IT are stored (count 3), only EN is appended. The result has four
            // entries: EN copies p's current texts, while DE, FR and IT keep their stored values.
            if (p.getLanguages.data.Count < 4 && skipSaveOperation)
            {
                // Entries are appended to this instance, and the checks below query getLanguages
                // again rather than data.
                basisGruppenLanguages data = p.getLanguages;
                // A language is added only when no entry for it exists, and each new entry copies
                // p's six text values.
                if (p.getLanguages.data.Where(x => x.language == languageChoise.languages.DE).Count() == 0)
                {
                    basisGruppenLanguageItem newItem = new basisGruppenLanguageItem();
                    newItem.language = languageChoise.languages.DE;
                    newItem.additionalInformation = p.additionalInformation;
                    newItem.Beschreibung = p.Beschreibung;
                    newItem.BeschreibungsTextFormatiert = p.BeschreibungsTextFormatiert;
                    newItem.Keywords = p.Keywords;
                    newItem.MetaDescription = p.MetaDescription;
                    newItem.videoHeadline = p.videoHeadline;
                    data.data.Add(newItem);
                }
                if (p.getLanguages.data.Where(x => x.language == languageChoise.languages.EN).Count() == 0)
                {
                    basisGruppenLanguageItem newItem = new basisGruppenLanguageItem();
                    newItem.language = languageChoise.languages.EN;
                    newItem.additionalInformation = p.additionalInformation;
                    newItem.Beschreibung = p.Beschreibung;
                    newItem.BeschreibungsTextFormatiert = p.BeschreibungsTextFormatiert;
                    newItem.Keywords = p.Keywords;
                    newItem.MetaDescription = p.MetaDescription;
                    newItem.videoHeadline = p.videoHeadline;
                    data.data.Add(newItem);
                }
                if (p.getLanguages.data.Where(x => x.language == languageChoise.languages.FR).Count() == 0)
                {
                    basisGruppenLanguageItem newItem = new basisGruppenLanguageItem();
                    newItem.language = languageChoise.languages.FR;
                    newItem.additionalInformation = p.additionalInformation;
                    newItem.Beschreibung = p.Beschreibung;
                    newItem.BeschreibungsTextFormatiert = p.BeschreibungsTextFormatiert;
                    newItem.Keywords = p.Keywords;
                    newItem.MetaDescription = p.MetaDescription;
                    newItem.videoHeadline = p.videoHeadline;
                    data.data.Add(newItem);
                }
                if (p.getLanguages.data.Where(x => x.language == languageChoise.languages.IT).Count() == 0)
                {
                    basisGruppenLanguageItem newItem = new basisGruppenLanguageItem();
                    newItem.language = languageChoise.languages.IT;
                    newItem.additionalInformation = p.additionalInformation;
                    newItem.Beschreibung = p.Beschreibung;
                    newItem.BeschreibungsTextFormatiert = p.BeschreibungsTextFormatiert;
                    newItem.Keywords = p.Keywords;
                    newItem.MetaDescription = p.MetaDescription;
                    newItem.videoHeadline = p.videoHeadline;
                    data.data.Add(newItem);
                }


                if (p.getLanguages.data.Where(x => x.language == languageChoise.languages.IT).Count() < 1)
                {
                    basisGruppenLanguageItem newItem = p.getLanguages.data.Where(x => x.language == languageChoise.languages.IT).FirstOrDefault();
                    newItem.language = languageChoise.languages.IT;
                    newItem.additionalInformation = p.additionalInformation;
                    newItem.Beschreibung = p.Beschreibung;
                    newItem.BeschreibungsTextFormatiert = p.BeschreibungsTextFormatiert;
                    newItem.Keywords = p.Keywords;
                    newItem.MetaDescription = p.MetaDescription;
                    newItem.videoHeadline = p.videoHeadline;
                }
                // The extended list is written back and persisted in the same order as the null
                // branch: setINITLanguage first, then Save.
                p.setINITLanguage(data);
                p.Save();
            }
            }
            finally
            {
                // Resets the shared flag on every exit, including exceptions thrown by Save.
                languageChoise.loadOriginalValues = false;
            }
        }
        /// <summary>
        /// Same procedure again, for a tblKursGruppen. The only difference is the closing Italian
        /// step, which here refreshes an existing IT entry instead of testing for an absent one.
        /// </summary>
        public static void setInitLanguageSingleKursGruppenItem(tblKursGruppen p)
        {
            // Stays true while p's properties are read and both possible saves run.
            languageChoise.loadOriginalValues = true;
            try
            {
            // Same gate as in the two methods above: after initialisation in the null branch, the
            // top-up branch does not run.
            bool skipSaveOperation = true;
            // No stored list, so four entries seeded from p are built, set on the record and saved
            // once.
            if (p.languagesInformation == null)
            {
                skipSaveOperation = false;
                basisGruppenLanguages data = new basisGruppenLanguages();

                basisGruppenLanguageItem newItem = new basisGruppenLanguageItem();
                newItem.language = languageChoise.languages.DE;
                newItem.additionalInformation = p.additionalInformation;
                newItem.Beschreibung = p.Beschreibung;
                newItem.BeschreibungsTextFormatiert = p.BeschreibungsTextFormatiert;
                newItem.Keywords = p.Keywords;
                newItem.MetaDescription = p.MetaDescription;
                newItem.videoHeadline = p.videoHeadline;
                data.data.Add(newItem);
                basisGruppenLanguageItem newItem2 = new basisGruppenLanguageItem();
                newItem2.language = languageChoise.languages.EN;
                newItem2.additionalInformation = p.additionalInformation;
                newItem2.Beschreibung = p.Beschreibung;
                newItem2.BeschreibungsTextFormatiert = p.BeschreibungsTextFormatiert;
                newItem2.Keywords = p.Keywords;
                newItem2.MetaDescription = p.MetaDescription;
                newItem2.videoHeadline = p.videoHeadline;
                data.data.Add(newItem2);
                basisGruppenLanguageItem newItem3 = new basisGruppenLanguageItem();
                newItem3.language = languageChoise.languages.FR;
                newItem3.additionalInformation = p.additionalInformation;
                newItem3.Beschreibung = p.Beschreibung;
                newItem3.BeschreibungsTextFormatiert = p.BeschreibungsTextFormatiert;
                newItem3.Keywords = p.Keywords;
                newItem3.MetaDescription = p.MetaDescription;
                newItem3.videoHeadline = p.videoHeadline;
                data.data.Add(newItem3);
                basisGruppenLanguageItem newItem4 = new basisGruppenLanguageItem();
                newItem4.language = languageChoise.languages.IT;
                newItem4.additionalInformation = p.additionalInformation;
                newItem4.Beschreibung = p.Beschreibung;
                newItem4.BeschreibungsTextFormatiert = p.BeschreibungsTextFormatiert;
                newItem4.Keywords = p.Keywords;
                newItem4.MetaDescription = p.MetaDescription;
                newItem4.videoHeadline = p.videoHeadline;
                data.data.Add(newItem4);
                // The complete list goes to the record before Save, so the saved state includes
                // all four languages.
                p.setINITLanguage(data);
                p.Save();

            }
            // Only an existing list with fewer than four entries gets here. Duplicates count
            // towards the four, so a list with four entries skips this block even if some
            // languages are absent.
            if (p.getLanguages.data.Count < 4 && skipSaveOperation)
            {
                // The same list instance receives every appended entry and is later passed to
                // setINITLanguage.
                basisGruppenLanguages data = p.getLanguages;
                // Each language test is independent. For example, a list holding only IT gains DE,
                // EN and FR entries, in that order, in one pass.
                if (p.getLanguages.data.Where(x => x.language == languageChoise.languages.DE).Count() == 0)
                {
                    basisGruppenLanguageItem newItem = new basisGruppenLanguageItem();
                    newItem.language = languageChoise.languages.DE;
                    newItem.additionalInformation = p.additionalInformation;
                    newItem.Beschreibung = p.Beschreibung;
                    newItem.BeschreibungsTextFormatiert = p.BeschreibungsTextFormatiert;
                    newItem.Keywords = p.Keywords;
                    newItem.MetaDescription = p.MetaDescription;
                    newItem.videoHeadline = p.videoHeadline;
                    data.data.Add(newItem);
                }
                if (p.getLanguages.data.Where(x => x.language == languageChoise.languages.EN).Count() == 0)
                {
                    basisGruppenLanguageItem newItem = new basisGruppenLanguageItem();
                    newItem.language = languageChoise.languages.EN;
                    newItem.additionalInformation = p.additionalInformation;
                    newItem.Beschreibung = p.Beschreibung;
                    newItem.BeschreibungsTextFormatiert = p.BeschreibungsTextFormatiert;
                    newItem.Keywords = p.Keywords;
                    newItem.MetaDescription = p.MetaDescription;
                    newItem.videoHeadline = p.videoHeadline;
                    data.data.Add(newItem);
                }
                if (p.getLanguages.data.Where(x => x.language == languageChoise.languages.FR).Count() == 0)
                {
                    basisGruppenLanguageItem newItem = new basisGruppenLanguageItem();
                    newItem.language = languageChoise.languages.FR;
                    newItem.additionalInformation = p.additionalInformation;
                    newItem.Beschreibung = p.Beschreibung;
                    newItem.BeschreibungsTextFormatiert = p.BeschreibungsTextFormatiert;
                    newItem.Keywords = p.Keywords;
                    newItem.MetaDescription = p.MetaDescription;
                    newItem.videoHeadline = p.videoHeadline;
                    data.data.Add(newItem);
                }
                if (p.getLanguages.data.Where(x => x.language == languageChoise.languages.IT).Count() == 0)
                {
                    basisGruppenLanguageItem newItem = new basisGruppenLanguageItem();
                    newItem.language = languageChoise.languages.IT;
                    newItem.additionalInformation = p.additionalInformation;
                    newItem.Beschreibung = p.Beschreibung;
                    newItem.BeschreibungsTextFormatiert = p.BeschreibungsTextFormatiert;
                    newItem.Keywords = p.Keywords;
                    newItem.MetaDescription = p.MetaDescription;
                    newItem.videoHeadline = p.videoHeadline;
                    data.data.Add(newItem);
                }


                // Unlike the two methods above, this step requires exactly one Italian entry, as
                // reported by a fresh getLanguages call. It overwrites that entry's six fields
                // with p's current values. For example, a stored list DE, EN, IT (count 3) gains
                // an FR entry and then has its IT texts replaced by p's texts. If two IT entries
                // exist, this step is skipped. Whether the overwrite reaches data, which is saved
                // below, depends on getLanguages returning the same item objects.
                if (p.getLanguages.data.Where(x => x.language == languageChoise.languages.IT).Count() == 1)
                {
                    basisGruppenLanguageItem newItem = p.getLanguages.data.Where(x => x.language == languageChoise.languages.IT).FirstOrDefault();
                    newItem.language = languageChoise.languages.IT;
                    newItem.additionalInformation = p.additionalInformation;
                    newItem.Beschreibung = p.Beschreibung;
                    newItem.BeschreibungsTextFormatiert = p.BeschreibungsTextFormatiert;
                    newItem.Keywords = p.Keywords;
                    newItem.MetaDescription = p.MetaDescription;
                    newItem.videoHeadline = p.videoHeadline;
                }
                // The list is written back and saved once, after all additions and the Italian
                // refresh, so a single Save covers every change made in this branch.
                p.setINITLanguage(data);
                p.Save();
            }
            }
            finally
            {
                // Lowers the static flag whether the method returns normally or an exception
                // escapes from a getter, setINITLanguage or Save.
                languageChoise.loadOriginalValues = false;
            }
        }


    }
}
