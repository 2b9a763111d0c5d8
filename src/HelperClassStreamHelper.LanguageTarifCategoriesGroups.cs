/*
 * Seeds and tops up per-language text records on tblTarifCategories and tblTarifGruppen objects,
 * either for a single object or for every object a DevExpress XPO unit of work can query. Each
 * record is a list of basisGruppenLanguageItem entries for German, English, Spanish and Original,
 * and each entry copies six text fields from the object itself. An object with no language data
 * gets all four entries at once. An object that already has fewer than four entries gets only the
 * languages it lacks, and its single Original entry is re-copied from the object. Every method
 * sets the shared static languageChoise.loadOriginalValues flag for its whole run and clears it in
 * a finally block; the bulk variants also commit the unit of work after each object they change.
 */
using System;
using System.Linq;

namespace K3Daten
{
    public partial class HelperClassStreamHelper
    {
        /// <summary>
        /// Static and settable by any caller; none of the methods here read it, so it holds
        /// whatever path was last stored.
        /// </summary>
        public static string StartupPath { get; set; }

        /// <summary>
        /// Brings one tblTarifCategories object to a language list with German, English, Spanish
        /// and Original entries. When languagesInformation is null, all four entries are built from
        /// p's current text fields and saved. Otherwise, when the stored list holds fewer than four
        /// entries, only the missing languages are appended and the Original entry is refreshed. A
        /// list that already holds four or more entries is left untouched, and nothing is saved.
        /// </summary>
        public static void setInitLanguageSingleTarifCategoryItem(tblTarifCategories p)
        {
            // Set before any of p's fields are read, so every value copied below is read while the
            // flag is on. The finally block clears it even if a property read or Save throws.
            languageChoise.loadOriginalValues = true;
            try
            {
            // True here means the object already had language data. The seeding branch sets it to
            // false so that a freshly built list does not also pass through the top-up branch
            // below.
            bool neuinitiierung = true;
            // Empty case: with no stored language data, every language starts as an identical copy
            // of the object's current texts.
            if (p.languagesInformation == null)
            {
                neuinitiierung = false;
                basisGruppenLanguages gruppenlanguages = new basisGruppenLanguages();
                basisGruppenLanguageItem item = new basisGruppenLanguageItem();
                // German entry. The next three blocks repeat the same six-field copy for English,
                // Spanish and Original, so a seeded list always has exactly four entries in that
                // order.
                item.language = languageChoise.languages.German;
                item.additionalInformation = p.additionalInformation;
                item.Beschreibung = p.Beschreibung;
                item.BeschreibungsTextFormatiert = p.BeschreibungsTextFormatiert;
                item.Keywords = p.Keywords;
                item.MetaDescription = p.MetaDescription;
                item.videoHeadline = p.videoHeadline;

                gruppenlanguages.data.Add(item);

                item = new basisGruppenLanguageItem();
                item.language = languageChoise.languages.English;
                item.additionalInformation = p.additionalInformation;
                item.Beschreibung = p.Beschreibung;
                item.BeschreibungsTextFormatiert = p.BeschreibungsTextFormatiert;
                item.Keywords = p.Keywords;
                item.MetaDescription = p.MetaDescription;
                item.videoHeadline = p.videoHeadline;

                gruppenlanguages.data.Add(item);

                item = new basisGruppenLanguageItem();
                item.language = languageChoise.languages.Spanish;
                item.additionalInformation = p.additionalInformation;
                item.Beschreibung = p.Beschreibung;
                item.BeschreibungsTextFormatiert = p.BeschreibungsTextFormatiert;
                item.Keywords = p.Keywords;
                item.MetaDescription = p.MetaDescription;
                item.videoHeadline = p.videoHeadline;

                gruppenlanguages.data.Add(item);

                item = new basisGruppenLanguageItem();
                // Original is filled from the same fields as the other three, so right after
                // seeding all four entries carry the same texts.
                item.language = languageChoise.languages.Original;
                item.additionalInformation = p.additionalInformation;
                item.Beschreibung = p.Beschreibung;
                item.BeschreibungsTextFormatiert = p.BeschreibungsTextFormatiert;
                item.Keywords = p.Keywords;
                item.MetaDescription = p.MetaDescription;
                item.videoHeadline = p.videoHeadline;

                gruppenlanguages.data.Add(item);

                // Hands the assembled list to the object, then calls Save. This method commits
                // nothing itself, so when the change reaches the database depends on the caller's
                // session.
                p.setINITLanguage(gruppenlanguages);

                p.Save();
            }

            // Top-up case only. The count is taken from the stored list, so an object with four or
            // more entries is skipped, even if one language appears twice. Example: a list holding
            // German and English has a count of 2, so Spanish and Original are appended below.
            if ((p.getLanguages.data.Count < 4) && neuinitiierung)
            {
                // New entries are appended through this local reference, while each check below
                // reads p.getLanguages again.
                basisGruppenLanguages gruppenlanguages = p.getLanguages;
                // A language is added only when no entry for it exists, so stored German, English
                // and Spanish texts are never overwritten here.
                if (p.getLanguages.data.Where(x => x.language == languageChoise.languages.German).Count() == 0)
                {
                    basisGruppenLanguageItem item = new basisGruppenLanguageItem();
                    item.language = languageChoise.languages.German;
                    item.additionalInformation = p.additionalInformation;
                    item.Beschreibung = p.Beschreibung;
                    item.BeschreibungsTextFormatiert = p.BeschreibungsTextFormatiert;
                    item.Keywords = p.Keywords;
                    item.MetaDescription = p.MetaDescription;
                    item.videoHeadline = p.videoHeadline;

                    gruppenlanguages.data.Add(item);
                }

                if (p.getLanguages.data.Where(x => x.language == languageChoise.languages.English).Count() == 0)
                {
                    basisGruppenLanguageItem item = new basisGruppenLanguageItem();
                    item.language = languageChoise.languages.English;
                    item.additionalInformation = p.additionalInformation;
                    item.Beschreibung = p.Beschreibung;
                    item.BeschreibungsTextFormatiert = p.BeschreibungsTextFormatiert;
                    item.Keywords = p.Keywords;
                    item.MetaDescription = p.MetaDescription;
                    item.videoHeadline = p.videoHeadline;

                    gruppenlanguages.data.Add(item);
                }
                if (p.getLanguages.data.Where(x => x.language == languageChoise.languages.Spanish).Count() == 0)
                {
                    basisGruppenLanguageItem item = new basisGruppenLanguageItem();
                    item.language = languageChoise.languages.Spanish;
                    item.additionalInformation = p.additionalInformation;
                    item.Beschreibung = p.Beschreibung;
                    item.BeschreibungsTextFormatiert = p.BeschreibungsTextFormatiert;
                    item.Keywords = p.Keywords;
                    item.MetaDescription = p.MetaDescription;
                    item.videoHeadline = p.videoHeadline;

                    gruppenlanguages.data.Add(item);
                }
                if (p.getLanguages.data.Where(x => x.language == languageChoise.languages.Original).Count() == 0)
                {
                    basisGruppenLanguageItem item = new basisGruppenLanguageItem();
                    item.language = languageChoise.languages.Original;
                    item.additionalInformation = p.additionalInformation;
                    item.Beschreibung = p.Beschreibung;
                    item.BeschreibungsTextFormatiert = p.BeschreibungsTextFormatiert;
                    item.Keywords = p.Keywords;
                    item.MetaDescription = p.MetaDescription;
                    item.videoHeadline = p.videoHeadline;

                    gruppenlanguages.data.Add(item);
                }
                // When exactly one Original entry is found, its six fields are overwritten with
                // the object's current texts. This keeps Original tracking the object while the
                // other languages keep their stored values. Two or more Original entries skip this
                // refresh.
                if (p.getLanguages.data.Where(x => x.language == languageChoise.languages.Original).Count() == 1)
                {
                    basisGruppenLanguageItem item = p.getLanguages.data.Where(x => x.language == languageChoise.languages.Original).FirstOrDefault();
                    item.language = languageChoise.languages.Original;
                    item.additionalInformation = p.additionalInformation;
                    item.Beschreibung = p.Beschreibung;
                    item.BeschreibungsTextFormatiert = p.BeschreibungsTextFormatiert;
                    item.Keywords = p.Keywords;
                    item.MetaDescription = p.MetaDescription;
                    item.videoHeadline = p.videoHeadline;
                }

                // Reached only in the top-up case, so a list that already had four entries is
                // never rewritten or saved.
                p.setINITLanguage(gruppenlanguages);
                p.Save();
            }

            }
            finally
            {
                // Runs on every exit path, so later code reading languageChoise sees the flag off
                // even after an exception.
                languageChoise.loadOriginalValues = false;
            }
        }

        /// <summary>
        /// Same procedure as the category method, applied to one tblTarifGruppen object. It seeds
        /// four entries when languagesInformation is null. Otherwise, when the list holds fewer
        /// than four entries, it appends the missing languages and refreshes Original.
        /// </summary>
        public static void setInitLanguageSingleTarifGruppenItem(tblTarifGruppen p)
        {
            // The flag covers both branches, as in the category method, so all field reads below
            // happen while it is on.
            languageChoise.loadOriginalValues = true;
            try
            {
            // Same meaning as in the category method: it stays true only when language data
            // already existed before this call.
            bool neuinitiierung = true;
            // Seeding path: German, English, Spanish and Original entries are each copied from the
            // group's current six text fields.
            if (p.languagesInformation == null)
            {
                neuinitiierung = false;
                basisGruppenLanguages gruppenlanguages = new basisGruppenLanguages();
                basisGruppenLanguageItem item = new basisGruppenLanguageItem();
                item.language = languageChoise.languages.German;
                item.additionalInformation = p.additionalInformation;
                item.Beschreibung = p.Beschreibung;
                item.BeschreibungsTextFormatiert = p.BeschreibungsTextFormatiert;
                item.Keywords = p.Keywords;
                item.MetaDescription = p.MetaDescription;
                item.videoHeadline = p.videoHeadline;

                gruppenlanguages.data.Add(item);

                item = new basisGruppenLanguageItem();
                item.language = languageChoise.languages.English;
                item.additionalInformation = p.additionalInformation;
                item.Beschreibung = p.Beschreibung;
                item.BeschreibungsTextFormatiert = p.BeschreibungsTextFormatiert;
                item.Keywords = p.Keywords;
                item.MetaDescription = p.MetaDescription;
                item.videoHeadline = p.videoHeadline;

                gruppenlanguages.data.Add(item);

                item = new basisGruppenLanguageItem();
                item.language = languageChoise.languages.Spanish;
                item.additionalInformation = p.additionalInformation;
                item.Beschreibung = p.Beschreibung;
                item.BeschreibungsTextFormatiert = p.BeschreibungsTextFormatiert;
                item.Keywords = p.Keywords;
                item.MetaDescription = p.MetaDescription;
                item.videoHeadline = p.videoHeadline;

                gruppenlanguages.data.Add(item);

                item = new basisGruppenLanguageItem();
                item.language = languageChoise.languages.Original;
                item.additionalInformation = p.additionalInformation;
                item.Beschreibung = p.Beschreibung;
                item.BeschreibungsTextFormatiert = p.BeschreibungsTextFormatiert;
                item.Keywords = p.Keywords;
                item.MetaDescription = p.MetaDescription;
                item.videoHeadline = p.videoHeadline;

                gruppenlanguages.data.Add(item);

                // Save follows setINITLanguage, so the new list is part of what gets saved;
                // nothing is committed here.
                p.setINITLanguage(gruppenlanguages);

                p.Save();
            };

            // Skipped for an object seeded just above and for any list that already holds four or
            // more entries.
            if ((p.getLanguages.data.Count < 4) && neuinitiierung)
            {
                basisGruppenLanguages gruppenlanguages = p.getLanguages;
                // A missing German entry is filled from the group's current texts. English,
                // Spanish and Original follow the same check-then-append pattern.
                if (p.getLanguages.data.Where(x => x.language == languageChoise.languages.German).Count() == 0)
                {
                    basisGruppenLanguageItem item = new basisGruppenLanguageItem();
                    item.language = languageChoise.languages.German;
                    item.additionalInformation = p.additionalInformation;
                    item.Beschreibung = p.Beschreibung;
                    item.BeschreibungsTextFormatiert = p.BeschreibungsTextFormatiert;
                    item.Keywords = p.Keywords;
                    item.MetaDescription = p.MetaDescription;
                    item.videoHeadline = p.videoHeadline;

                    gruppenlanguages.data.Add(item);
                }

                if (p.getLanguages.data.Where(x => x.language == languageChoise.languages.English).Count() == 0)
                {
                    basisGruppenLanguageItem item = new basisGruppenLanguageItem();
                    item.language = languageChoise.languages.English;
                    item.additionalInformation = p.additionalInformation;
                    item.Beschreibung = p.Beschreibung;
                    item.BeschreibungsTextFormatiert = p.BeschreibungsTextFormatiert;
                    item.Keywords = p.Keywords;
                    item.MetaDescription = p.MetaDescription;
                    item.videoHeadline = p.videoHeadline;

                    gruppenlanguages.data.Add(item);
                }
                if (p.getLanguages.data.Where(x => x.language == languageChoise.languages.Spanish).Count() == 0)
                {
                    basisGruppenLanguageItem item = new basisGruppenLanguageItem();
                    item.language = languageChoise.languages.Spanish;
                    item.additionalInformation = p.additionalInformation;
                    item.Beschreibung = p.Beschreibung;
                    item.BeschreibungsTextFormatiert = p.BeschreibungsTextFormatiert;
                    item.Keywords = p.Keywords;
                    item.MetaDescription = p.MetaDescription;
                    item.videoHeadline = p.videoHeadline;

                    gruppenlanguages.data.Add(item);
                }
                if (p.getLanguages.data.Where(x => x.language == languageChoise.languages.Original).Count() == 0)
                {
                    basisGruppenLanguageItem item = new basisGruppenLanguageItem();
                    item.language = languageChoise.languages.Original;
                    item.additionalInformation = p.additionalInformation;
                    item.Beschreibung = p.Beschreibung;
                    item.BeschreibungsTextFormatiert = p.BeschreibungsTextFormatiert;
                    item.Keywords = p.Keywords;
                    item.MetaDescription = p.MetaDescription;
                    item.videoHeadline = p.videoHeadline;

                    gruppenlanguages.data.Add(item);
                }
                // A single existing Original entry is overwritten with the group's current texts,
                // unlike the other three languages.
                if (p.getLanguages.data.Where(x => x.language == languageChoise.languages.Original).Count() == 1)
                {
                    basisGruppenLanguageItem item = p.getLanguages.data.Where(x => x.language == languageChoise.languages.Original).FirstOrDefault();
                    item.language = languageChoise.languages.Original;
                    item.additionalInformation = p.additionalInformation;
                    item.Beschreibung = p.Beschreibung;
                    item.BeschreibungsTextFormatiert = p.BeschreibungsTextFormatiert;
                    item.Keywords = p.Keywords;
                    item.MetaDescription = p.MetaDescription;
                    item.videoHeadline = p.videoHeadline;
                }
                // The list is written back and saved only inside the top-up branch.
                p.setINITLanguage(gruppenlanguages);
                p.Save();
            }
            }
            finally
            {
                // Reset in finally, so the shared flag is off once the method returns or throws.
                languageChoise.loadOriginalValues = false;
            }
        }

        /// <summary>
        /// Applies the category logic to every tblTarifCategories row returned by an XPQuery on the
        /// given unit of work. It commits after each object that changes, while objects whose list
        /// already has four or more entries are only read.
        /// </summary>
        public static void setInitLanguageTarifCategories(DevExpress.Xpo.UnitOfWork uow)
        {
            // The flag stays on for the whole loop, so it covers the field reads for every object.
            languageChoise.loadOriginalValues = true;
            try
            {

            // Enumerated by the foreach below; each iteration works on one persistent object
            // loaded through uow.
            DevExpress.Xpo.XPQuery<tblTarifCategories> basis = new DevExpress.Xpo.XPQuery<tblTarifCategories>(uow);
            foreach (tblTarifCategories p in basis)
            {
                // The flag's meaning is inverted compared with the single-object methods: false
                // means the object already had data, and true means it was just seeded. The top-up
                // test checks !neuinitiierung, so the outcome is the same.
                bool neuinitiierung = false;
                if (p.languagesInformation == null)
                {
                    neuinitiierung = true;
                    basisGruppenLanguages gruppenlanguages = new basisGruppenLanguages();
                    basisGruppenLanguageItem item = new basisGruppenLanguageItem();
                    item.language = languageChoise.languages.German;
                    item.additionalInformation = p.additionalInformation;
                    item.Beschreibung = p.Beschreibung;
                    item.BeschreibungsTextFormatiert = p.BeschreibungsTextFormatiert;
                    item.Keywords = p.Keywords;
                    item.MetaDescription = p.MetaDescription;
                    item.videoHeadline = p.videoHeadline;

                    gruppenlanguages.data.Add(item);

                    item = new basisGruppenLanguageItem();
                    item.language = languageChoise.languages.English;
                    item.additionalInformation = p.additionalInformation;
                    item.Beschreibung = p.Beschreibung;
                    item.BeschreibungsTextFormatiert = p.BeschreibungsTextFormatiert;
                    item.Keywords = p.Keywords;
                    item.MetaDescription = p.MetaDescription;
                    item.videoHeadline = p.videoHeadline;

                    gruppenlanguages.data.Add(item);

                    item = new basisGruppenLanguageItem();
                    item.language = languageChoise.languages.Spanish;
                    item.additionalInformation = p.additionalInformation;
                    item.Beschreibung = p.Beschreibung;
                    item.BeschreibungsTextFormatiert = p.BeschreibungsTextFormatiert;
                    item.Keywords = p.Keywords;
                    item.MetaDescription = p.MetaDescription;
                    item.videoHeadline = p.videoHeadline;

                    gruppenlanguages.data.Add(item);

                    item = new basisGruppenLanguageItem();
                    item.language = languageChoise.languages.Original;
                    item.additionalInformation = p.additionalInformation;
                    item.Beschreibung = p.Beschreibung;
                    item.BeschreibungsTextFormatiert = p.BeschreibungsTextFormatiert;
                    item.Keywords = p.Keywords;
                    item.MetaDescription = p.MetaDescription;
                    item.videoHeadline = p.videoHeadline;

                    gruppenlanguages.data.Add(item);

                    // Assigns the list, saves the object and commits the unit of work at once, so
                    // each seeded object is written on its own. An exception on a later object
                    // does not undo commits already made.
                    p.setINITLanguage(gruppenlanguages);

                    p.Save();
                    uow.CommitChanges();
                }

                // Top-up for an object that already had language data but fewer than four entries.
                // Example: a stored list holding only Original (count 1) receives German, English
                // and Spanish copies of the current texts.
                if ((p.getLanguages.data.Count < 4) && !neuinitiierung)
                {
                    basisGruppenLanguages gruppenlanguages = p.getLanguages;
                    // Each missing language is appended with the object's current texts; languages
                    // already present keep their stored values.
                    if (p.getLanguages.data.Where(x => x.language == languageChoise.languages.German).Count() == 0)
                    {
                        basisGruppenLanguageItem item = new basisGruppenLanguageItem();
                        item.language = languageChoise.languages.German;
                        item.additionalInformation = p.additionalInformation;
                        item.Beschreibung = p.Beschreibung;
                        item.BeschreibungsTextFormatiert = p.BeschreibungsTextFormatiert;
                        item.Keywords = p.Keywords;
                        item.MetaDescription = p.MetaDescription;
                        item.videoHeadline = p.videoHeadline;

                        gruppenlanguages.data.Add(item);
                    }

                    if (p.getLanguages.data.Where(x => x.language == languageChoise.languages.English).Count() == 0)
                    {
                        basisGruppenLanguageItem item = new basisGruppenLanguageItem();
                        item.language = languageChoise.languages.English;
                        item.additionalInformation = p.additionalInformation;
                        item.Beschreibung = p.Beschreibung;
                        item.BeschreibungsTextFormatiert = p.BeschreibungsTextFormatiert;
                        item.Keywords = p.Keywords;
                        item.MetaDescription = p.MetaDescription;
                        item.videoHeadline = p.videoHeadline;

                        gruppenlanguages.data.Add(item);
                    }
                    if (p.getLanguages.data.Where(x => x.language == languageChoise.languages.Spanish).Count() == 0)
                    {
                        basisGruppenLanguageItem item = new basisGruppenLanguageItem();
                        item.language = languageChoise.languages.Spanish;
                        item.additionalInformation = p.additionalInformation;
                        item.Beschreibung = p.Beschreibung;
                        item.BeschreibungsTextFormatiert = p.BeschreibungsTextFormatiert;
                        item.Keywords = p.Keywords;
                        item.MetaDescription = p.MetaDescription;
                        item.videoHeadline = p.videoHeadline;

                        gruppenlanguages.data.Add(item);
                    }
                    if (p.getLanguages.data.Where(x => x.language == languageChoise.languages.Original).Count() == 0)
                    {
                        basisGruppenLanguageItem item = new basisGruppenLanguageItem();
                        item.language = languageChoise.languages.Original;
                        item.additionalInformation = p.additionalInformation;
                        item.Beschreibung = p.Beschreibung;
                        item.BeschreibungsTextFormatiert = p.BeschreibungsTextFormatiert;
                        item.Keywords = p.Keywords;
                        item.MetaDescription = p.MetaDescription;
                        item.videoHeadline = p.videoHeadline;

                        gruppenlanguages.data.Add(item);
                    }
                    if (p.getLanguages.data.Where(x => x.language == languageChoise.languages.Original).Count() < 1)
                    {
                        basisGruppenLanguageItem item = p.getLanguages.data.Where(x => x.language == languageChoise.languages.Original).FirstOrDefault();
                        item.language = languageChoise.languages.Original;
                        item.additionalInformation = p.additionalInformation;
                        item.Beschreibung = p.Beschreibung;
                        item.BeschreibungsTextFormatiert = p.BeschreibungsTextFormatiert;
                        item.Keywords = p.Keywords;
                        item.MetaDescription = p.MetaDescription;
                        item.videoHeadline = p.videoHeadline;

                        gruppenlanguages.data.Add(item);
                    }
                    // Written back, saved and committed per object, matching the seeding path.
                    p.setINITLanguage(gruppenlanguages);
                    p.Save();
                    uow.CommitChanges();
                }
            }
            }
            finally
            {
                // Cleared after the loop, or when any object throws, so the flag never stays on
                // after this method.
                languageChoise.loadOriginalValues = false;
            }
        }
        /// <summary>
        /// Bulk variant for tblTarifGruppen: the same per-object seeding and top-up as the category
        /// loop, with CommitChanges after each changed object.
        /// </summary>
        public static void setInitLanguageTarifGruppen(DevExpress.Xpo.UnitOfWork uow)
        {
            // Set once for the entire pass over all groups, not once per object.
            languageChoise.loadOriginalValues = true;
            try
            {

            // Queries every tblTarifGruppen row visible to uow; each row is handled by the loop
            // body independently.
            DevExpress.Xpo.XPQuery<tblTarifGruppen> basis = new DevExpress.Xpo.XPQuery<tblTarifGruppen>(uow);
            foreach (tblTarifGruppen p in basis)
            {
                // Becomes true only after this iteration seeds the object, so the top-up branch is
                // skipped for it.
                bool neuinitiierung = false;
                if (p.languagesInformation == null)
                {
                    neuinitiierung = true;
                    basisGruppenLanguages gruppenlanguages = new basisGruppenLanguages();
                    basisGruppenLanguageItem item = new basisGruppenLanguageItem();
                    item.language = languageChoise.languages.German;
                    item.additionalInformation = p.additionalInformation;
                    item.Beschreibung = p.Beschreibung;
                    item.BeschreibungsTextFormatiert = p.BeschreibungsTextFormatiert;
                    item.Keywords = p.Keywords;
                    item.MetaDescription = p.MetaDescription;
                    item.videoHeadline = p.videoHeadline;

                    gruppenlanguages.data.Add(item);

                    item = new basisGruppenLanguageItem();
                    item.language = languageChoise.languages.English;
                    item.additionalInformation = p.additionalInformation;
                    item.Beschreibung = p.Beschreibung;
                    item.BeschreibungsTextFormatiert = p.BeschreibungsTextFormatiert;
                    item.Keywords = p.Keywords;
                    item.MetaDescription = p.MetaDescription;
                    item.videoHeadline = p.videoHeadline;

                    gruppenlanguages.data.Add(item);

                    item = new basisGruppenLanguageItem();
                    item.language = languageChoise.languages.Spanish;
                    item.additionalInformation = p.additionalInformation;
                    item.Beschreibung = p.Beschreibung;
                    item.BeschreibungsTextFormatiert = p.BeschreibungsTextFormatiert;
                    item.Keywords = p.Keywords;
                    item.MetaDescription = p.MetaDescription;
                    item.videoHeadline = p.videoHeadline;

                    gruppenlanguages.data.Add(item);

                    item = new basisGruppenLanguageItem();
                    item.language = languageChoise.languages.Original;
                    item.additionalInformation = p.additionalInformation;
                    item.Beschreibung = p.Beschreibung;
                    item.BeschreibungsTextFormatiert = p.BeschreibungsTextFormatiert;
                    item.Keywords = p.Keywords;
                    item.MetaDescription = p.MetaDescription;
                    item.videoHeadline = p.videoHeadline;

                    gruppenlanguages.data.Add(item);

                    // The seeded list is assigned, saved and committed before the next object is
                    // read.
                    p.setINITLanguage(gruppenlanguages);

                    p.Save();
                    uow.CommitChanges();
                };

                // Objects with existing data but fewer than four entries get only their missing
                // languages.
                if ((p.getLanguages.data.Count < 4) && !neuinitiierung)
                {
                    basisGruppenLanguages gruppenlanguages = p.getLanguages;
                    // German, English, Spanish and Original are each looked up by language and
                    // appended only when absent.
                    if (p.getLanguages.data.Where(x => x.language == languageChoise.languages.German).Count() == 0)
                    {
                        basisGruppenLanguageItem item = new basisGruppenLanguageItem();
                        item.language = languageChoise.languages.German;
                        item.additionalInformation = p.additionalInformation;
                        item.Beschreibung = p.Beschreibung;
                        item.BeschreibungsTextFormatiert = p.BeschreibungsTextFormatiert;
                        item.Keywords = p.Keywords;
                        item.MetaDescription = p.MetaDescription;
                        item.videoHeadline = p.videoHeadline;

                        gruppenlanguages.data.Add(item);
                    }

                    if (p.getLanguages.data.Where(x => x.language == languageChoise.languages.English).Count() == 0)
                    {
                        basisGruppenLanguageItem item = new basisGruppenLanguageItem();
                        item.language = languageChoise.languages.English;
                        item.additionalInformation = p.additionalInformation;
                        item.Beschreibung = p.Beschreibung;
                        item.BeschreibungsTextFormatiert = p.BeschreibungsTextFormatiert;
                        item.Keywords = p.Keywords;
                        item.MetaDescription = p.MetaDescription;
                        item.videoHeadline = p.videoHeadline;

                        gruppenlanguages.data.Add(item);
                    }
                    if (p.getLanguages.data.Where(x => x.language == languageChoise.languages.Spanish).Count() == 0)
                    {
                        basisGruppenLanguageItem item = new basisGruppenLanguageItem();
                        item.language = languageChoise.languages.Spanish;
                        item.additionalInformation = p.additionalInformation;
                        item.Beschreibung = p.Beschreibung;
                        item.BeschreibungsTextFormatiert = p.BeschreibungsTextFormatiert;
                        item.Keywords = p.Keywords;
                        item.MetaDescription = p.MetaDescription;
                        item.videoHeadline = p.videoHeadline;

                        gruppenlanguages.data.Add(item);
                    }
                    if (p.getLanguages.data.Where(x => x.language == languageChoise.languages.Original).Count() == 0)
                    {
                        basisGruppenLanguageItem item = new basisGruppenLanguageItem();
                        item.language = languageChoise.languages.Original;
                        item.additionalInformation = p.additionalInformation;
                        item.Beschreibung = p.Beschreibung;
                        item.BeschreibungsTextFormatiert = p.BeschreibungsTextFormatiert;
                        item.Keywords = p.Keywords;
                        item.MetaDescription = p.MetaDescription;
                        item.videoHeadline = p.videoHeadline;

                        gruppenlanguages.data.Add(item);
                    }
                    if (p.getLanguages.data.Where(x => x.language == languageChoise.languages.Original).Count() < 1)
                    {
                        basisGruppenLanguageItem item = p.getLanguages.data.Where(x => x.language == languageChoise.languages.Original).FirstOrDefault();
                        item.language = languageChoise.languages.Original;
                        item.additionalInformation = p.additionalInformation;
                        item.Beschreibung = p.Beschreibung;
                        item.BeschreibungsTextFormatiert = p.BeschreibungsTextFormatiert;
                        item.Keywords = p.Keywords;
                        item.MetaDescription = p.MetaDescription;
                        item.videoHeadline = p.videoHeadline;

                        gruppenlanguages.data.Add(item);
                    }
                    // Per-object write and commit for the top-up case; objects that needed no
                    // change are never saved.
                    p.setINITLanguage(gruppenlanguages);
                    p.Save();
                    uow.CommitChanges();
                }
            }
            }
            finally
            {
                // Clears the shared flag once every group has been processed, or after a failure
                // partway through.
                languageChoise.loadOriginalValues = false;
            }
        }
    }
}
