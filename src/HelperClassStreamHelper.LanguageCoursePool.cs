/*
 * Makes sure every course pool record has text entries for English, Francais, Italiano and
 * Default. Each entry copies the record's own text columns: title, remark, text blocks, keywords,
 * category, credit points and the selectable-item fields. A record with no
 * additionalPriceInformation gets a fresh AdditionalPrices holding all four entries. A record
 * whose list has fewer than four entries gets only the missing languages, and its single Default
 * entry, if present, is rewritten from the current columns. Each changed record is saved and the
 * unit of work committed before the loop moves on, while languageChoise.loadOriginalValues is held
 * true for the whole pass and reset in a finally block.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using K3DBAL;
using K3Daten.Base;
using DevExpress.Xpo;

namespace K3Daten
{
    public partial class HelperClassStreamHelper
    {
        /// <summary>
        /// Walks every tblKursPool visible through uow and returns nothing. Any exception from the
        /// query, Save or CommitChanges propagates to the caller once the flag has been reset.
        /// Records that already hold four or more language entries are not touched, so later edits
        /// to their columns are not carried into their existing entries.
        /// </summary>
        public static void setInitLanguageKursPool(DevExpress.Xpo.UnitOfWork uow)
        {
            // Set before the first record is read, so every property read of c in the loop happens
            // with this shared flag on. The finally block below is what switches it off again on
            // both normal exit and exceptions.
            languageChoise.loadOriginalValues = true;
            try
            {
            // The query is bound to the same uow that commits below, so the records enumerated
            // here are the ones saved and committed in each branch.
            DevExpress.Xpo.XPQuery<tblKursPool> objs = new DevExpress.Xpo.XPQuery<tblKursPool>(uow);
            // Records are handled one at a time, and nothing carries over from one record to the
            // next except the commits already made.
            foreach (tblKursPool c in objs)
            {
                // Reset for each record. It is set only by the null branch, so a list just built
                // there is not run through the partial-fill branch in the same iteration.
                bool skip = false;
                // A record with no additionalPriceInformation gets all four language entries at
                // once, each a copy of the record's current column values.
                if (c.additionalPriceInformation == null)
                {
                    skip = true;
                    // Collects the four new entries. It is handed to the record only after the
                    // last one has been added.
                    AdditionalPrices additionalPricesInformation = new AdditionalPrices();
                    kursPoolLanguageItems thesesAdditionalPrices = new kursPoolLanguageItems();
                    // English entry. The same field list is copied for every language in both
                    // branches, so a field added to one copy block has to be added to all eight
                    // blocks (plus the Default refresh) to keep the languages consistent.
                    thesesAdditionalPrices.language = languageChoise.languages.English;
                    thesesAdditionalPrices.Kursbezeichung = c.KursBezeichung;
                    thesesAdditionalPrices.Bemerkung = c.Bemerkung;
                    thesesAdditionalPrices.ReportTextBaustein = c.ReportTextBaustein;
                    thesesAdditionalPrices.Kursgruppe = c.Kursgruppe;
                    thesesAdditionalPrices.CourseCategory = c.CourseCategory;
                    thesesAdditionalPrices.CourseGroupingDetail = c.CourseGroupingDetail;
                    thesesAdditionalPrices.Keywords = c.Keywords;
                    thesesAdditionalPrices.MetaDescription = c.MetaDescription;
                    thesesAdditionalPrices.creditPoints = c.creditPoints;
                    thesesAdditionalPrices.DifferentCourseUnits = c.DifferentCourseUnits;
                    thesesAdditionalPrices.Zulassungsvoraussetzung = c.Zulassungsvoraussetzung;
                    thesesAdditionalPrices.Textbaustein1 = c.TextBaustein1;
                    thesesAdditionalPrices.Textbaustein2 = c.TextBaustein2;
                    thesesAdditionalPrices.Textbaustein3 = c.TextBaustein3;
                    thesesAdditionalPrices.Textbaustein4 = c.TextBaustein4;
                    thesesAdditionalPrices.underTitel = c.underTitel;
                    thesesAdditionalPrices.multiSelectableItemsPrimary = c.multiSelectableItemsPrimary;
                    thesesAdditionalPrices.multiSelectableItemsSecondary = c.multiSelectableItemsSecondary;
                    thesesAdditionalPrices.multiSelectableItemsTertiary = c.multiSelectableItemsTertiary;
                    thesesAdditionalPrices.multiSelectableItemsQuaternary = c.multiSelectableItemsQuaternary;

                    // Added before the variable is pointed at a new object below, so each language
                    // keeps its own entry and no two entries share one instance.
                    additionalPricesInformation.LanguageData.Add(thesesAdditionalPrices);

                    thesesAdditionalPrices = new kursPoolLanguageItems();
                    // French entry, built from the same column values as the English one.
                    thesesAdditionalPrices.language = languageChoise.languages.Francais;
                    thesesAdditionalPrices.Kursbezeichung = c.KursBezeichung;
                    thesesAdditionalPrices.Bemerkung = c.Bemerkung;
                    thesesAdditionalPrices.ReportTextBaustein = c.ReportTextBaustein;
                    thesesAdditionalPrices.Kursgruppe = c.Kursgruppe;
                    thesesAdditionalPrices.CourseCategory = c.CourseCategory;
                    thesesAdditionalPrices.CourseGroupingDetail = c.CourseGroupingDetail;
                    thesesAdditionalPrices.Keywords = c.Keywords;
                    thesesAdditionalPrices.MetaDescription = c.MetaDescription;
                    thesesAdditionalPrices.creditPoints = c.creditPoints;
                    thesesAdditionalPrices.DifferentCourseUnits = c.DifferentCourseUnits;
                    thesesAdditionalPrices.Zulassungsvoraussetzung = c.Zulassungsvoraussetzung;
                    thesesAdditionalPrices.Textbaustein1 = c.TextBaustein1;
                    thesesAdditionalPrices.Textbaustein2 = c.TextBaustein2;
                    thesesAdditionalPrices.Textbaustein3 = c.TextBaustein3;
                    thesesAdditionalPrices.Textbaustein4 = c.TextBaustein4;
                    thesesAdditionalPrices.underTitel = c.underTitel;
                    thesesAdditionalPrices.multiSelectableItemsPrimary = c.multiSelectableItemsPrimary;
                    thesesAdditionalPrices.multiSelectableItemsSecondary = c.multiSelectableItemsSecondary;
                    thesesAdditionalPrices.multiSelectableItemsTertiary = c.multiSelectableItemsTertiary;
                    thesesAdditionalPrices.multiSelectableItemsQuaternary = c.multiSelectableItemsQuaternary;

                    additionalPricesInformation.LanguageData.Add(thesesAdditionalPrices);

                    thesesAdditionalPrices = new kursPoolLanguageItems();
                    // Italian entry, again from the same column values.
                    thesesAdditionalPrices.language = languageChoise.languages.Italiano;
                    thesesAdditionalPrices.Kursbezeichung = c.KursBezeichung;
                    thesesAdditionalPrices.Bemerkung = c.Bemerkung;
                    thesesAdditionalPrices.ReportTextBaustein = c.ReportTextBaustein;
                    thesesAdditionalPrices.Kursgruppe = c.Kursgruppe;
                    thesesAdditionalPrices.CourseCategory = c.CourseCategory;
                    thesesAdditionalPrices.CourseGroupingDetail = c.CourseGroupingDetail;
                    thesesAdditionalPrices.Keywords = c.Keywords;
                    thesesAdditionalPrices.MetaDescription = c.MetaDescription;
                    thesesAdditionalPrices.creditPoints = c.creditPoints;
                    thesesAdditionalPrices.DifferentCourseUnits = c.DifferentCourseUnits;
                    thesesAdditionalPrices.Zulassungsvoraussetzung = c.Zulassungsvoraussetzung;
                    thesesAdditionalPrices.Textbaustein1 = c.TextBaustein1;
                    thesesAdditionalPrices.Textbaustein2 = c.TextBaustein2;
                    thesesAdditionalPrices.Textbaustein3 = c.TextBaustein3;
                    thesesAdditionalPrices.Textbaustein4 = c.TextBaustein4;
                    thesesAdditionalPrices.underTitel = c.underTitel;
                    thesesAdditionalPrices.multiSelectableItemsPrimary = c.multiSelectableItemsPrimary;
                    thesesAdditionalPrices.multiSelectableItemsSecondary = c.multiSelectableItemsSecondary;
                    thesesAdditionalPrices.multiSelectableItemsTertiary = c.multiSelectableItemsTertiary;
                    thesesAdditionalPrices.multiSelectableItemsQuaternary = c.multiSelectableItemsQuaternary;

                    additionalPricesInformation.LanguageData.Add(thesesAdditionalPrices);

                    thesesAdditionalPrices = new kursPoolLanguageItems();
                    // Default entry, added last. A list created here is therefore ordered English,
                    // Francais, Italiano, Default.
                    thesesAdditionalPrices.language = languageChoise.languages.Default;
                    thesesAdditionalPrices.Kursbezeichung = c.KursBezeichung;
                    thesesAdditionalPrices.Bemerkung = c.Bemerkung;
                    thesesAdditionalPrices.ReportTextBaustein = c.ReportTextBaustein;
                    thesesAdditionalPrices.Kursgruppe = c.Kursgruppe;
                    thesesAdditionalPrices.CourseCategory = c.CourseCategory;
                    thesesAdditionalPrices.CourseGroupingDetail = c.CourseGroupingDetail;
                    thesesAdditionalPrices.Keywords = c.Keywords;
                    thesesAdditionalPrices.MetaDescription = c.MetaDescription;
                    thesesAdditionalPrices.creditPoints = c.creditPoints;
                    thesesAdditionalPrices.DifferentCourseUnits = c.DifferentCourseUnits;
                    thesesAdditionalPrices.Zulassungsvoraussetzung = c.Zulassungsvoraussetzung;
                    thesesAdditionalPrices.Textbaustein1 = c.TextBaustein1;
                    thesesAdditionalPrices.Textbaustein2 = c.TextBaustein2;
                    thesesAdditionalPrices.Textbaustein3 = c.TextBaustein3;
                    thesesAdditionalPrices.Textbaustein4 = c.TextBaustein4;
                    thesesAdditionalPrices.underTitel = c.underTitel;
                    thesesAdditionalPrices.multiSelectableItemsPrimary = c.multiSelectableItemsPrimary;
                    thesesAdditionalPrices.multiSelectableItemsSecondary = c.multiSelectableItemsSecondary;
                    thesesAdditionalPrices.multiSelectableItemsTertiary = c.multiSelectableItemsTertiary;
                    thesesAdditionalPrices.multiSelectableItemsQuaternary = c.multiSelectableItemsQuaternary;
                    
                    // The list now holds exactly four entries, one per language. This is the count
                    // the partial-fill branch below treats as complete.
                    additionalPricesInformation.LanguageData.Add(thesesAdditionalPrices);
                    // Stores the finished list on the record. Saving comes after this so the
                    // stored list is part of what gets persisted.
                    c.setINITLanguage(additionalPricesInformation);
                    c.Save();
                    // Committing inside the loop persists each record on its own. If a later
                    // record throws, the records already committed keep their new entries.
                    uow.CommitChanges();

                
                }
                // Partial fill for records whose list has fewer than four entries. Example: a list
                // holding English and Default (count 2) gets Francais and Italiano appended and
                // its Default entry refreshed from the columns. A list of four entries is skipped
                // entirely, even if one language appears twice and another is missing.
                if (c.getLanguages.LanguageData.Count < 4 && !skip)
                {
                    // New entries are appended to tmp, and tmp is what goes back through
                    // setINITLanguage. The existence checks below read c.getLanguages again each
                    // time rather than reading tmp.
                    AdditionalPrices tmp = c.getLanguages;
                    // Count() == 0 means no English entry exists yet. One is built from the
                    // record's columns in the same way as in the null branch.
                    if (c.getLanguages.LanguageData.Where(x => x.language == languageChoise.languages.English).Count() == 0)
                    {
                        kursPoolLanguageItems thesesAdditionalPrices = new kursPoolLanguageItems();
                        thesesAdditionalPrices.language = languageChoise.languages.English;
                        thesesAdditionalPrices.Kursbezeichung = c.KursBezeichung;
                        thesesAdditionalPrices.Bemerkung = c.Bemerkung;
                        thesesAdditionalPrices.ReportTextBaustein = c.ReportTextBaustein;
                        thesesAdditionalPrices.Kursgruppe = c.Kursgruppe;
                        thesesAdditionalPrices.CourseCategory = c.CourseCategory;
                        thesesAdditionalPrices.CourseGroupingDetail = c.CourseGroupingDetail;
                        thesesAdditionalPrices.Keywords = c.Keywords;
                        thesesAdditionalPrices.MetaDescription = c.MetaDescription;
                        thesesAdditionalPrices.creditPoints = c.creditPoints;
                        thesesAdditionalPrices.DifferentCourseUnits = c.DifferentCourseUnits;
                        thesesAdditionalPrices.Zulassungsvoraussetzung = c.Zulassungsvoraussetzung;
                        thesesAdditionalPrices.Textbaustein1 = c.TextBaustein1;
                        thesesAdditionalPrices.Textbaustein2 = c.TextBaustein2;
                        thesesAdditionalPrices.Textbaustein3 = c.TextBaustein3;
                        thesesAdditionalPrices.Textbaustein4 = c.TextBaustein4;
                        thesesAdditionalPrices.underTitel = c.underTitel;
                        thesesAdditionalPrices.multiSelectableItemsPrimary = c.multiSelectableItemsPrimary;
                        thesesAdditionalPrices.multiSelectableItemsSecondary = c.multiSelectableItemsSecondary;
                        thesesAdditionalPrices.multiSelectableItemsTertiary = c.multiSelectableItemsTertiary;
                        thesesAdditionalPrices.multiSelectableItemsQuaternary = c.multiSelectableItemsQuaternary;
                        tmp.LanguageData.Add(thesesAdditionalPrices);
                    }
                    // Adds a French entry only when none exists, copying the same columns.
                    if (c.getLanguages.LanguageData.Where(x => x.language == languageChoise.languages.Francais).Count() == 0)
                    {
                        kursPoolLanguageItems thesesAdditionalPrices = new kursPoolLanguageItems();
                        thesesAdditionalPrices.language = languageChoise.languages.Francais;
                        thesesAdditionalPrices.Kursbezeichung = c.KursBezeichung;
                        thesesAdditionalPrices.Bemerkung = c.Bemerkung;
                        thesesAdditionalPrices.ReportTextBaustein = c.ReportTextBaustein;
                        thesesAdditionalPrices.Kursgruppe = c.Kursgruppe;
                        thesesAdditionalPrices.CourseCategory = c.CourseCategory;
                        thesesAdditionalPrices.CourseGroupingDetail = c.CourseGroupingDetail;
                        thesesAdditionalPrices.Keywords = c.Keywords;
                        thesesAdditionalPrices.MetaDescription = c.MetaDescription;
                        thesesAdditionalPrices.creditPoints = c.creditPoints;
                        thesesAdditionalPrices.DifferentCourseUnits = c.DifferentCourseUnits;
                        thesesAdditionalPrices.Zulassungsvoraussetzung = c.Zulassungsvoraussetzung;
                        thesesAdditionalPrices.Textbaustein1 = c.TextBaustein1;
                        thesesAdditionalPrices.Textbaustein2 = c.TextBaustein2;
                        thesesAdditionalPrices.Textbaustein3 = c.TextBaustein3;
                        thesesAdditionalPrices.Textbaustein4 = c.TextBaustein4;
                        thesesAdditionalPrices.underTitel = c.underTitel;
                        thesesAdditionalPrices.multiSelectableItemsPrimary = c.multiSelectableItemsPrimary;
                        thesesAdditionalPrices.multiSelectableItemsSecondary = c.multiSelectableItemsSecondary;
                        thesesAdditionalPrices.multiSelectableItemsTertiary = c.multiSelectableItemsTertiary;
                        thesesAdditionalPrices.multiSelectableItemsQuaternary = c.multiSelectableItemsQuaternary;
                        tmp.LanguageData.Add(thesesAdditionalPrices);
                    }
                    // Adds an Italian entry only when none exists, copying the same columns.
                    if (c.getLanguages.LanguageData.Where(x => x.language == languageChoise.languages.Italiano).Count() == 0)
                    {
                        kursPoolLanguageItems thesesAdditionalPrices = new kursPoolLanguageItems();
                        thesesAdditionalPrices.language = languageChoise.languages.Italiano;
                        thesesAdditionalPrices.Kursbezeichung = c.KursBezeichung;
                        thesesAdditionalPrices.Bemerkung = c.Bemerkung;
                        thesesAdditionalPrices.ReportTextBaustein = c.ReportTextBaustein;
                        thesesAdditionalPrices.Kursgruppe = c.Kursgruppe;
                        thesesAdditionalPrices.CourseCategory = c.CourseCategory;
                        thesesAdditionalPrices.CourseGroupingDetail = c.CourseGroupingDetail;
                        thesesAdditionalPrices.Keywords = c.Keywords;
                        thesesAdditionalPrices.MetaDescription = c.MetaDescription;
                        thesesAdditionalPrices.creditPoints = c.creditPoints;
                        thesesAdditionalPrices.DifferentCourseUnits = c.DifferentCourseUnits;
                        thesesAdditionalPrices.Zulassungsvoraussetzung = c.Zulassungsvoraussetzung;
                        thesesAdditionalPrices.Textbaustein1 = c.TextBaustein1;
                        thesesAdditionalPrices.Textbaustein2 = c.TextBaustein2;
                        thesesAdditionalPrices.Textbaustein3 = c.TextBaustein3;
                        thesesAdditionalPrices.Textbaustein4 = c.TextBaustein4;
                        thesesAdditionalPrices.underTitel = c.underTitel;
                        thesesAdditionalPrices.multiSelectableItemsPrimary = c.multiSelectableItemsPrimary;
                        thesesAdditionalPrices.multiSelectableItemsSecondary = c.multiSelectableItemsSecondary;
                        thesesAdditionalPrices.multiSelectableItemsTertiary = c.multiSelectableItemsTertiary;
                        thesesAdditionalPrices.multiSelectableItemsQuaternary = c.multiSelectableItemsQuaternary;
                        tmp.LanguageData.Add(thesesAdditionalPrices);
                    }

                    // Adds a Default entry only when none exists. Existing English, French or
                    // Italian entries are never overwritten by these checks.
                    if (c.getLanguages.LanguageData.Where(x => x.language == languageChoise.languages.Default).Count() == 0 )
                    {
                        kursPoolLanguageItems thesesAdditionalPrices = new kursPoolLanguageItems();
                        thesesAdditionalPrices.language = languageChoise.languages.Default;
                        thesesAdditionalPrices.Kursbezeichung = c.KursBezeichung;
                        thesesAdditionalPrices.Bemerkung = c.Bemerkung;
                        thesesAdditionalPrices.ReportTextBaustein = c.ReportTextBaustein;
                        thesesAdditionalPrices.Kursgruppe = c.Kursgruppe;
                        thesesAdditionalPrices.CourseCategory = c.CourseCategory;
                        thesesAdditionalPrices.CourseGroupingDetail = c.CourseGroupingDetail;
                        thesesAdditionalPrices.Keywords = c.Keywords;
                        thesesAdditionalPrices.MetaDescription = c.MetaDescription;
                        thesesAdditionalPrices.creditPoints = c.creditPoints;
                        thesesAdditionalPrices.DifferentCourseUnits = c.DifferentCourseUnits;
                        thesesAdditionalPrices.Zulassungsvoraussetzung = c.Zulassungsvoraussetzung;
                        thesesAdditionalPrices.Textbaustein1 = c.TextBaustein1;
                        thesesAdditionalPrices.Textbaustein2 = c.TextBaustein2;
                        thesesAdditionalPrices.Textbaustein3 = c.TextBaustein3;
                        thesesAdditionalPrices.Textbaustein4 = c.TextBaustein4;
                        thesesAdditionalPrices.underTitel = c.underTitel;
                        thesesAdditionalPrices.multiSelectableItemsPrimary = c.multiSelectableItemsPrimary;
                        thesesAdditionalPrices.multiSelectableItemsSecondary = c.multiSelectableItemsSecondary;
                        thesesAdditionalPrices.multiSelectableItemsTertiary = c.multiSelectableItemsTertiary;
                        thesesAdditionalPrices.multiSelectableItemsQuaternary = c.multiSelectableItemsQuaternary;  
                        tmp.LanguageData.Add(thesesAdditionalPrices);
                    }
                    // When exactly one Default entry is found, its fields are overwritten with the
                    // record's current column values. The other languages keep whatever text they
                    // already had. With two or more Default entries the count is not 1, so none of
                    // them is refreshed.
                    if (c.getLanguages.LanguageData.Where(x => x.language == languageChoise.languages.Default).Count() == 1)
                    {
                        // Depends on the count check just above having found exactly one match.
                        // The entry returned by the query is modified instead of a new one being
                        // added, so the list length does not change here.
                        kursPoolLanguageItems thesesAdditionalPrices = c.getLanguages.LanguageData.Where(x => x.language == languageChoise.languages.Default).FirstOrDefault();
                        thesesAdditionalPrices.language = languageChoise.languages.Default;
                        thesesAdditionalPrices.Kursbezeichung = c.KursBezeichung;
                        thesesAdditionalPrices.Bemerkung = c.Bemerkung;
                        thesesAdditionalPrices.ReportTextBaustein = c.ReportTextBaustein;
                        thesesAdditionalPrices.Kursgruppe = c.Kursgruppe;
                        thesesAdditionalPrices.CourseCategory = c.CourseCategory;
                        thesesAdditionalPrices.CourseGroupingDetail = c.CourseGroupingDetail;
                        thesesAdditionalPrices.Keywords = c.Keywords;
                        thesesAdditionalPrices.MetaDescription = c.MetaDescription;
                        thesesAdditionalPrices.creditPoints = c.creditPoints;
                        thesesAdditionalPrices.DifferentCourseUnits = c.DifferentCourseUnits;
                        thesesAdditionalPrices.Zulassungsvoraussetzung = c.Zulassungsvoraussetzung;
                        thesesAdditionalPrices.Textbaustein1 = c.TextBaustein1;
                        thesesAdditionalPrices.Textbaustein2 = c.TextBaustein2;
                        thesesAdditionalPrices.Textbaustein3 = c.TextBaustein3;
                        thesesAdditionalPrices.Textbaustein4 = c.TextBaustein4;
                        thesesAdditionalPrices.underTitel = c.underTitel;
                        thesesAdditionalPrices.multiSelectableItemsPrimary = c.multiSelectableItemsPrimary;
                        thesesAdditionalPrices.multiSelectableItemsSecondary = c.multiSelectableItemsSecondary;
                        thesesAdditionalPrices.multiSelectableItemsTertiary = c.multiSelectableItemsTertiary;
                        thesesAdditionalPrices.multiSelectableItemsQuaternary = c.multiSelectableItemsQuaternary;

                    }
                    // Writes tmp back to the record, then saves and commits it in the same order
                    // as the first branch.
                    c.setINITLanguage(tmp);
                    c.Save();
                    uow.CommitChanges();

                
                }
            }
            }
            finally
            {
                // Runs whether the loop finishes or throws, so the flag is off again by the time
                // control leaves this method.
                languageChoise.loadOriginalValues = false;
            }
        }
    }
}
