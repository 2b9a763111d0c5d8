/*
 * Creates and tops up the per-language text entries of a course pool record (tblKursPool) and a
 * membership record (tblMitgliedschaft), one static method for each, both built the same way. Each
 * method raises the shared static languageChoise.loadOriginalValues flag. If the record has no
 * additionalPriceInformation, it builds a new AdditionalPrices set with one entry each for enGB,
 * frFR, nlNL and deDE, hands the set to setINITLanguage and saves. It then reads the set back
 * through getLanguages. If that holds fewer than four entries, it appends each missing language,
 * rewrites a lone German entry from the record, stores the set again and saves a second time.
 * Every entry these methods create is a field-by-field copy of the record's own values, so all
 * languages start with identical text.
 */
using System;
using System.Linq;
using DevExpress.Xpo;

namespace K3Daten
{
    public partial class HelperClassStreamHelper {

        /// <summary>
        /// Gives a course pool record its language entries. p must not be null: the first statement
        /// in the try block dereferences it and throws NullReferenceException, and the finally
        /// block still lowers the flag. A record may be saved once (new set, four entries read
        /// back), twice (new set, fewer than four read back), once (existing set topped up) or not
        /// at all (existing set already holding four or more entries).
        /// </summary>
        public static void setInitLanguageSingleKursPoolItem(tblKursPool p)
        {
            // The flag is static, so it is shared with every other reader of
            // languageChoise.loadOriginalValues for the whole call. It is raised before any
            // property of p is read, so every read of p in this method happens with it set. On
            // exit it is set to false rather than restored, so a caller that had it true finds it
            // false afterwards.
            languageChoise.loadOriginalValues = true;
            try
            {
            // Only a record with no set at all gets a brand-new one. A record whose set exists but
            // is empty skips this block. It then reaches the top-up check with a count of 0 and
            // receives all four languages there instead.
            if (p.additionalPriceInformation == null)
            {
                // The four entries are collected on this local set first. p is not changed until
                // setINITLanguage receives the finished set.
                AdditionalPrices lcad_neu = new AdditionalPrices();

                // The English entry takes the same 20 values from p as each of the other three new
                // entries; only the language differs.
                kursPoolLanguageItems lcaLangItemEn = new kursPoolLanguageItems();
                lcaLangItemEn.language = languageChoise.languages.enGB;
                // The entry property is spelled Kursbezeichung while the source is
                // p.KursBezeichung. Both names are used exactly as declared.
                lcaLangItemEn.Kursbezeichung = p.KursBezeichung;
                lcaLangItemEn.Bemerkung = p.Bemerkung;
                lcaLangItemEn.ReportTextBaustein = p.ReportTextBaustein;
                lcaLangItemEn.Kursgruppe = p.Kursgruppe;
                lcaLangItemEn.CourseCategory = p.CourseCategory;
                lcaLangItemEn.CourseGroupingDetail = p.CourseGroupingDetail;
                lcaLangItemEn.Keywords = p.Keywords;
                lcaLangItemEn.MetaDescription = p.MetaDescription;
                // Besides the text fields, the entry also takes the record's creditPoints,
                // DifferentCourseUnits and Zulassungsvoraussetzung, so these can differ per
                // language later.
                lcaLangItemEn.creditPoints = p.creditPoints;
                lcaLangItemEn.DifferentCourseUnits = p.DifferentCourseUnits;
                lcaLangItemEn.Zulassungsvoraussetzung = p.Zulassungsvoraussetzung;
                lcaLangItemEn.Textbaustein1 = p.TextBaustein1;
                lcaLangItemEn.Textbaustein2 = p.TextBaustein2;
                lcaLangItemEn.Textbaustein3 = p.TextBaustein3;
                lcaLangItemEn.Textbaustein4 = p.TextBaustein4;
                lcaLangItemEn.underTitel = p.underTitel;
                lcaLangItemEn.multiSelectableItemsPrimary = p.multiSelectableItemsPrimary;
                lcaLangItemEn.multiSelectableItemsSecondary = p.multiSelectableItemsSecondary;
                lcaLangItemEn.multiSelectableItemsTertiary = p.multiSelectableItemsTertiary;
                lcaLangItemEn.multiSelectableItemsQuaternary = p.multiSelectableItemsQuaternary;

                // Entries are added in the order English, French, Dutch, German, and that is the
                // order in which they sit in LanguageData.
                lcad_neu.LanguageData.Add(lcaLangItemEn);

                // The French entry uses the same assignments as the English one, with frFR as its
                // language.
                kursPoolLanguageItems lcaLangItemFr = new kursPoolLanguageItems();
                lcaLangItemFr.language = languageChoise.languages.frFR;
                lcaLangItemFr.Kursbezeichung = p.KursBezeichung;
                lcaLangItemFr.Bemerkung = p.Bemerkung;
                lcaLangItemFr.ReportTextBaustein = p.ReportTextBaustein;
                lcaLangItemFr.Kursgruppe = p.Kursgruppe;
                lcaLangItemFr.CourseCategory = p.CourseCategory;

                lcaLangItemFr.CourseGroupingDetail = p.CourseGroupingDetail;
                lcaLangItemFr.Keywords = p.Keywords;
                lcaLangItemFr.MetaDescription = p.MetaDescription;
                lcaLangItemFr.creditPoints = p.creditPoints;
                lcaLangItemFr.DifferentCourseUnits = p.DifferentCourseUnits;
                lcaLangItemFr.Zulassungsvoraussetzung = p.Zulassungsvoraussetzung;
                lcaLangItemFr.Textbaustein1 = p.TextBaustein1;
                lcaLangItemFr.Textbaustein2 = p.TextBaustein2;
                lcaLangItemFr.Textbaustein3 = p.TextBaustein3;
                lcaLangItemFr.Textbaustein4 = p.TextBaustein4;
                lcaLangItemFr.underTitel = p.underTitel;
                lcaLangItemFr.multiSelectableItemsPrimary = p.multiSelectableItemsPrimary;
                lcaLangItemFr.multiSelectableItemsSecondary = p.multiSelectableItemsSecondary;
                lcaLangItemFr.multiSelectableItemsTertiary = p.multiSelectableItemsTertiary;
                lcaLangItemFr.multiSelectableItemsQuaternary = p.multiSelectableItemsQuaternary;

                lcad_neu.LanguageData.Add(lcaLangItemFr);

                // The Dutch entry uses the same 20 assignments, with nlNL as its language.
                kursPoolLanguageItems lcaLangItemNl = new kursPoolLanguageItems();
                lcaLangItemNl.language = languageChoise.languages.nlNL;
                lcaLangItemNl.Kursbezeichung = p.KursBezeichung;
                lcaLangItemNl.Bemerkung = p.Bemerkung;
                lcaLangItemNl.ReportTextBaustein = p.ReportTextBaustein;
                lcaLangItemNl.Kursgruppe = p.Kursgruppe;
                lcaLangItemNl.CourseCategory = p.CourseCategory;
                lcaLangItemNl.CourseGroupingDetail = p.CourseGroupingDetail;
                lcaLangItemNl.Keywords = p.Keywords;
                lcaLangItemNl.MetaDescription = p.MetaDescription;
                lcaLangItemNl.creditPoints = p.creditPoints;
                lcaLangItemNl.DifferentCourseUnits = p.DifferentCourseUnits;
                lcaLangItemNl.Zulassungsvoraussetzung = p.Zulassungsvoraussetzung;
                lcaLangItemNl.Textbaustein1 = p.TextBaustein1;
                lcaLangItemNl.Textbaustein2 = p.TextBaustein2;
                lcaLangItemNl.Textbaustein3 = p.TextBaustein3;
                lcaLangItemNl.Textbaustein4 = p.TextBaustein4;
                lcaLangItemNl.underTitel = p.underTitel;
                lcaLangItemNl.multiSelectableItemsPrimary = p.multiSelectableItemsPrimary;
                lcaLangItemNl.multiSelectableItemsSecondary = p.multiSelectableItemsSecondary;
                lcaLangItemNl.multiSelectableItemsTertiary = p.multiSelectableItemsTertiary;
                lcaLangItemNl.multiSelectableItemsQuaternary = p.multiSelectableItemsQuaternary;

                lcad_neu.LanguageData.Add(lcaLangItemNl);

                // The German entry is built last and is the only language that the top-up block
                // below also rewrites from p.
                kursPoolLanguageItems lcaLangItemDe = new kursPoolLanguageItems();
                lcaLangItemDe.language = languageChoise.languages.deDE;
                lcaLangItemDe.Kursbezeichung = p.KursBezeichung;
                lcaLangItemDe.Bemerkung = p.Bemerkung;
                lcaLangItemDe.ReportTextBaustein = p.ReportTextBaustein;
                lcaLangItemDe.Kursgruppe = p.Kursgruppe;
                lcaLangItemDe.CourseCategory = p.CourseCategory;
                lcaLangItemDe.CourseGroupingDetail = p.CourseGroupingDetail;
                lcaLangItemDe.Keywords = p.Keywords;
                lcaLangItemDe.MetaDescription = p.MetaDescription;
                lcaLangItemDe.creditPoints = p.creditPoints;
                lcaLangItemDe.DifferentCourseUnits = p.DifferentCourseUnits;
                lcaLangItemDe.Zulassungsvoraussetzung = p.Zulassungsvoraussetzung;
                lcaLangItemDe.Textbaustein1 = p.TextBaustein1;
                lcaLangItemDe.Textbaustein2 = p.TextBaustein2;
                lcaLangItemDe.Textbaustein3 = p.TextBaustein3;
                lcaLangItemDe.Textbaustein4 = p.TextBaustein4;
                lcaLangItemDe.underTitel = p.underTitel;
                lcaLangItemDe.multiSelectableItemsPrimary = p.multiSelectableItemsPrimary;
                lcaLangItemDe.multiSelectableItemsSecondary = p.multiSelectableItemsSecondary;
                lcaLangItemDe.multiSelectableItemsTertiary = p.multiSelectableItemsTertiary;
                lcaLangItemDe.multiSelectableItemsQuaternary = p.multiSelectableItemsQuaternary;

                lcad_neu.LanguageData.Add(lcaLangItemDe);
                // setINITLanguage attaches the new set to the record. Save follows immediately,
                // before the check below reads the set back through getLanguages.
                p.setINITLanguage(lcad_neu);
                p.Save();
            }
            // Runs for every record, newly seeded or not. Example: a set holding enGB and deDE
            // (count 2) gets frFR and nlNL appended and its German entry rewritten. A set with
            // four or more entries in any mix of languages is left as is, German text included;
            // for instance, enGB, enGB, frFR, deDE counts 4, so nlNL is not added.
            if (p.getLanguages.LanguageData.Count < 4)
            {
                // The set is captured once. New entries are added to this object, and it is what
                // setINITLanguage receives at the end. The presence checks below query
                // p.getLanguages again each time rather than this variable.
                AdditionalPrices lcaAddPricesCollection = p.getLanguages;
                // A count of 0 means no English entry exists. An existing English entry is never
                // touched here, whatever its text.
                if (p.getLanguages.LanguageData.Where(x => x.language == languageChoise.languages.enGB).Count() == 0)
                {
                    kursPoolLanguageItems lcaLangItemEn = new kursPoolLanguageItems();
                    lcaLangItemEn.language = languageChoise.languages.enGB;
                    lcaLangItemEn.Kursbezeichung = p.KursBezeichung;
                    lcaLangItemEn.Bemerkung = p.Bemerkung;
                    lcaLangItemEn.ReportTextBaustein = p.ReportTextBaustein;
                    lcaLangItemEn.Kursgruppe = p.Kursgruppe;
                    lcaLangItemEn.CourseCategory = p.CourseCategory;
                    lcaLangItemEn.CourseGroupingDetail = p.CourseGroupingDetail;
                    lcaLangItemEn.Keywords = p.Keywords;
                    lcaLangItemEn.MetaDescription = p.MetaDescription;
                    lcaLangItemEn.creditPoints = p.creditPoints;
                    lcaLangItemEn.DifferentCourseUnits = p.DifferentCourseUnits;
                    lcaLangItemEn.Zulassungsvoraussetzung = p.Zulassungsvoraussetzung;
                    lcaLangItemEn.Textbaustein1 = p.TextBaustein1;
                    lcaLangItemEn.Textbaustein2 = p.TextBaustein2;
                    lcaLangItemEn.Textbaustein3 = p.TextBaustein3;
                    lcaLangItemEn.Textbaustein4 = p.TextBaustein4;
                    lcaLangItemEn.underTitel = p.underTitel;
                    lcaLangItemEn.multiSelectableItemsPrimary = p.multiSelectableItemsPrimary;
                    lcaLangItemEn.multiSelectableItemsSecondary = p.multiSelectableItemsSecondary;
                    lcaLangItemEn.multiSelectableItemsTertiary = p.multiSelectableItemsTertiary;
                    lcaLangItemEn.multiSelectableItemsQuaternary = p.multiSelectableItemsQuaternary;

                    lcaAddPricesCollection.LanguageData.Add(lcaLangItemEn);
                }

                // Each language is checked on its own, so any subset of missing languages is
                // filled. A French entry that is already present keeps its values.
                if (p.getLanguages.LanguageData.Where(x => x.language == languageChoise.languages.frFR).Count() == 0)
                {
                    kursPoolLanguageItems lcaLangItemFr = new kursPoolLanguageItems();
                    lcaLangItemFr.language = languageChoise.languages.frFR;
                    lcaLangItemFr.Kursbezeichung = p.KursBezeichung;
                    lcaLangItemFr.Bemerkung = p.Bemerkung;
                    lcaLangItemFr.ReportTextBaustein = p.ReportTextBaustein;
                    lcaLangItemFr.Kursgruppe = p.Kursgruppe;
                    lcaLangItemFr.CourseCategory = p.CourseCategory;
                    lcaLangItemFr.CourseGroupingDetail = p.CourseGroupingDetail;
                    lcaLangItemFr.Keywords = p.Keywords;
                    lcaLangItemFr.MetaDescription = p.MetaDescription;
                    lcaLangItemFr.creditPoints = p.creditPoints;
                    lcaLangItemFr.DifferentCourseUnits = p.DifferentCourseUnits;
                    lcaLangItemFr.Zulassungsvoraussetzung = p.Zulassungsvoraussetzung;
                    lcaLangItemFr.Textbaustein1 = p.TextBaustein1;
                    lcaLangItemFr.Textbaustein2 = p.TextBaustein2;
                    lcaLangItemFr.Textbaustein3 = p.TextBaustein3;
                    lcaLangItemFr.Textbaustein4 = p.TextBaustein4;
                    lcaLangItemFr.underTitel = p.underTitel;
                    lcaLangItemFr.multiSelectableItemsPrimary = p.multiSelectableItemsPrimary;
                    lcaLangItemFr.multiSelectableItemsSecondary = p.multiSelectableItemsSecondary;
                    lcaLangItemFr.multiSelectableItemsTertiary = p.multiSelectableItemsTertiary;
                    lcaLangItemFr.multiSelectableItemsQuaternary = p.multiSelectableItemsQuaternary;

                    lcaAddPricesCollection.LanguageData.Add(lcaLangItemFr);
                }

                // Dutch is handled the same way: appended from p only when absent.
                if (p.getLanguages.LanguageData.Where(x => x.language == languageChoise.languages.nlNL).Count() == 0)
                {
                    kursPoolLanguageItems lcaLangItemNl = new kursPoolLanguageItems();
                    lcaLangItemNl.language = languageChoise.languages.nlNL;
                    lcaLangItemNl.Kursbezeichung = p.KursBezeichung;
                    lcaLangItemNl.Bemerkung = p.Bemerkung;
                    lcaLangItemNl.ReportTextBaustein = p.ReportTextBaustein;
                    lcaLangItemNl.Kursgruppe = p.Kursgruppe;
                    lcaLangItemNl.CourseCategory = p.CourseCategory;
                    lcaLangItemNl.CourseGroupingDetail = p.CourseGroupingDetail;
                    lcaLangItemNl.Keywords = p.Keywords;
                    lcaLangItemNl.MetaDescription = p.MetaDescription;
                    lcaLangItemNl.creditPoints = p.creditPoints;
                    lcaLangItemNl.DifferentCourseUnits = p.DifferentCourseUnits;
                    lcaLangItemNl.Zulassungsvoraussetzung = p.Zulassungsvoraussetzung;
                    lcaLangItemNl.Textbaustein1 = p.TextBaustein1;
                    lcaLangItemNl.Textbaustein2 = p.TextBaustein2;
                    lcaLangItemNl.Textbaustein3 = p.TextBaustein3;
                    lcaLangItemNl.Textbaustein4 = p.TextBaustein4;
                    lcaLangItemNl.underTitel = p.underTitel;
                    lcaLangItemNl.multiSelectableItemsPrimary = p.multiSelectableItemsPrimary;
                    lcaLangItemNl.multiSelectableItemsSecondary = p.multiSelectableItemsSecondary;
                    lcaLangItemNl.multiSelectableItemsTertiary = p.multiSelectableItemsTertiary;
                    lcaLangItemNl.multiSelectableItemsQuaternary = p.multiSelectableItemsQuaternary;

                    lcaAddPricesCollection.LanguageData.Add(lcaLangItemNl);
                }

                // Adds a German entry when none exists. The check that follows then finds this new
                // entry.
                if (p.getLanguages.LanguageData.Where(x => x.language == languageChoise.languages.deDE).Count() == 0)
                {
                    kursPoolLanguageItems lcaLangItemDe = new kursPoolLanguageItems();
                    lcaLangItemDe.language = languageChoise.languages.deDE;
                    lcaLangItemDe.Kursbezeichung = p.KursBezeichung;
                    lcaLangItemDe.Bemerkung = p.Bemerkung;
                    lcaLangItemDe.ReportTextBaustein = p.ReportTextBaustein;
                    lcaLangItemDe.Kursgruppe = p.Kursgruppe;
                    lcaLangItemDe.CourseCategory = p.CourseCategory;
                    lcaLangItemDe.CourseGroupingDetail = p.CourseGroupingDetail;
                    lcaLangItemDe.Keywords = p.Keywords;
                    lcaLangItemDe.MetaDescription = p.MetaDescription;
                    lcaLangItemDe.creditPoints = p.creditPoints;
                    lcaLangItemDe.DifferentCourseUnits = p.DifferentCourseUnits;
                    lcaLangItemDe.Zulassungsvoraussetzung = p.Zulassungsvoraussetzung;
                    lcaLangItemDe.Textbaustein1 = p.TextBaustein1;
                    lcaLangItemDe.Textbaustein2 = p.TextBaustein2;
                    lcaLangItemDe.Textbaustein3 = p.TextBaustein3;
                    lcaLangItemDe.Textbaustein4 = p.TextBaustein4;
                    lcaLangItemDe.underTitel = p.underTitel;
                    lcaLangItemDe.multiSelectableItemsPrimary = p.multiSelectableItemsPrimary;
                    lcaLangItemDe.multiSelectableItemsSecondary = p.multiSelectableItemsSecondary;
                    lcaLangItemDe.multiSelectableItemsTertiary = p.multiSelectableItemsTertiary;
                    lcaLangItemDe.multiSelectableItemsQuaternary = p.multiSelectableItemsQuaternary;

                    lcaAddPricesCollection.LanguageData.Add(lcaLangItemDe);
                }
                // This runs after the German add, so it matches either the entry just appended
                // (writing the same values again) or a German entry that was already stored, which
                // is brought in line with the record's current fields. With two or more German
                // entries the count is not 1, so none of them is rewritten.
                if (p.getLanguages.LanguageData.Where(x => x.language == languageChoise.languages.deDE).Count() == 1)
                {
                    // The count above was exactly one, so this selects that single German entry.
                    kursPoolLanguageItems lcaLangItemDe = p.getLanguages.LanguageData.Where(x => x.language == languageChoise.languages.deDE).FirstOrDefault();

                    // The same 20 fields as a new German entry are overwritten in place on the
                    // existing entry. English, French and Dutch entries that were already present
                    // keep their values.
                    lcaLangItemDe.language = languageChoise.languages.deDE;
                    lcaLangItemDe.Kursbezeichung = p.KursBezeichung;
                    lcaLangItemDe.Bemerkung = p.Bemerkung;
                    lcaLangItemDe.ReportTextBaustein = p.ReportTextBaustein;
                    lcaLangItemDe.Kursgruppe = p.Kursgruppe;
                    lcaLangItemDe.CourseCategory = p.CourseCategory;
                    lcaLangItemDe.CourseGroupingDetail = p.CourseGroupingDetail;
                    lcaLangItemDe.Keywords = p.Keywords;
                    lcaLangItemDe.MetaDescription = p.MetaDescription;
                    lcaLangItemDe.creditPoints = p.creditPoints;
                    lcaLangItemDe.DifferentCourseUnits = p.DifferentCourseUnits;
                    lcaLangItemDe.Zulassungsvoraussetzung = p.Zulassungsvoraussetzung;
                    lcaLangItemDe.Textbaustein1 = p.TextBaustein1;
                    lcaLangItemDe.Textbaustein2 = p.TextBaustein2;
                    lcaLangItemDe.Textbaustein3 = p.TextBaustein3;
                    lcaLangItemDe.Textbaustein4 = p.TextBaustein4;
                    lcaLangItemDe.multiSelectableItemsPrimary = p.multiSelectableItemsPrimary;
                    lcaLangItemDe.multiSelectableItemsSecondary = p.multiSelectableItemsSecondary;
                    lcaLangItemDe.multiSelectableItemsTertiary = p.multiSelectableItemsTertiary;
                    lcaLangItemDe.multiSelectableItemsQuaternary = p.multiSelectableItemsQuaternary;
                    lcaLangItemDe.underTitel = p.underTitel;
                }
                // The captured set is handed back to the record and saved. For a newly seeded
                // record that reads back four entries, this block and its Save are skipped,
                // leaving only the first save.
                p.setINITLanguage(lcaAddPricesCollection);
                p.Save();
            }
            }
            finally
            {
                // The flag is reset after both the create path and the top-up path have saved, and
                // also when either throws.
                languageChoise.loadOriginalValues = false;
            }
        }
        /// <summary>
        /// Does for a membership record what the course method does for a course pool record. Here
        /// the entries are tblMitgliedschaftLanguageItems held in LanguageDataMitgliedschaften, and
        /// each takes 15 values from p. A null p throws on the first read, and the finally block
        /// still lowers the flag.
        /// </summary>
        public static void setInitLanguageSingleMitgliedschaftsItem(tblMitgliedschaft p)
        {
            // This is the same static flag as in the course method, so both methods raise and
            // lower one shared value. The flag ends up false on return regardless of its earlier
            // state.
            languageChoise.loadOriginalValues = true;
            try
            {
            // A new set is built only when the record has none. An existing but empty set gets its
            // four entries through the top-up block instead.
            if (p.additionalPriceInformation == null)
            {
                // The entries are collected on this local set and attached to p only after all
                // four are built.
                AdditionalPrices lcad_neu = new AdditionalPrices();

                // Each new membership entry copies Description, Bemerkung, ReportTextBaustein,
                // TarifGruppe, TarifCategory, Keywords, MetaDescription, the four text blocks and
                // the four multiSelectableItems fields.
                tblMitgliedschaftLanguageItems lcaLangItemEn = new tblMitgliedschaftLanguageItems();
                lcaLangItemEn.language = languageChoise.languages.enGB;
                lcaLangItemEn.Description = p.Description;
                lcaLangItemEn.Bemerkung = p.Bemerkung;
                lcaLangItemEn.ReportTextBaustein = p.ReportTextBaustein;
                lcaLangItemEn.TarifGruppe = p.TarifGruppe;
                lcaLangItemEn.TarifCategory = p.TarifCategory;
                lcaLangItemEn.Keywords = p.Keywords;
                lcaLangItemEn.MetaDescription = p.MetaDescription;
                lcaLangItemEn.Textbaustein1 = p.TextBaustein1;
                lcaLangItemEn.Textbaustein2 = p.TextBaustein2;
                lcaLangItemEn.Textbaustein3 = p.TextBaustein3;
                lcaLangItemEn.Textbaustein4 = p.TextBaustein4;
                // The four multiSelectableItems fields are copied here just as in the course
                // entries.
                lcaLangItemEn.multiSelectableItemsPrimary = p.multiSelectableItemsPrimary;
                lcaLangItemEn.multiSelectableItemsSecondary = p.multiSelectableItemsSecondary;
                lcaLangItemEn.multiSelectableItemsTertiary = p.multiSelectableItemsTertiary;
                lcaLangItemEn.multiSelectableItemsQuaternary = p.multiSelectableItemsQuaternary;

                // Entries go into LanguageDataMitgliedschaften in the order English, French,
                // Dutch, German. The set's LanguageData is not used by this method.
                lcad_neu.LanguageDataMitgliedschaften.Add(lcaLangItemEn);

                // The French entry uses the same 15 assignments as the English one, with frFR as
                // its language.
                tblMitgliedschaftLanguageItems lcaLangItemFr = new tblMitgliedschaftLanguageItems();
                lcaLangItemFr.language = languageChoise.languages.frFR;
                lcaLangItemFr.Description = p.Description;
                lcaLangItemFr.Bemerkung = p.Bemerkung;
                lcaLangItemFr.ReportTextBaustein = p.ReportTextBaustein;
                lcaLangItemFr.TarifGruppe = p.TarifGruppe;

                lcaLangItemFr.TarifCategory = p.TarifCategory;
                lcaLangItemFr.Keywords = p.Keywords;
                lcaLangItemFr.MetaDescription = p.MetaDescription;
                lcaLangItemFr.Textbaustein1 = p.TextBaustein1;
                lcaLangItemFr.Textbaustein2 = p.TextBaustein2;
                lcaLangItemFr.Textbaustein3 = p.TextBaustein3;
                lcaLangItemFr.Textbaustein4 = p.TextBaustein4;
                lcaLangItemFr.multiSelectableItemsPrimary = p.multiSelectableItemsPrimary;
                lcaLangItemFr.multiSelectableItemsSecondary = p.multiSelectableItemsSecondary;
                lcaLangItemFr.multiSelectableItemsTertiary = p.multiSelectableItemsTertiary;
                lcaLangItemFr.multiSelectableItemsQuaternary = p.multiSelectableItemsQuaternary;

                lcad_neu.LanguageDataMitgliedschaften.Add(lcaLangItemFr);

                // The Dutch entry uses the same assignments, with nlNL as its language.
                tblMitgliedschaftLanguageItems lcaLangItemNl = new tblMitgliedschaftLanguageItems();
                lcaLangItemNl.language = languageChoise.languages.nlNL;
                lcaLangItemNl.Description = p.Description;
                lcaLangItemNl.Bemerkung = p.Bemerkung;
                lcaLangItemNl.ReportTextBaustein = p.ReportTextBaustein;
                lcaLangItemNl.TarifGruppe = p.TarifGruppe;
                lcaLangItemNl.TarifCategory = p.TarifCategory;
                lcaLangItemNl.Keywords = p.Keywords;
                lcaLangItemNl.MetaDescription = p.MetaDescription;
                lcaLangItemNl.Textbaustein1 = p.TextBaustein1;
                lcaLangItemNl.Textbaustein2 = p.TextBaustein2;
                lcaLangItemNl.Textbaustein3 = p.TextBaustein3;
                lcaLangItemNl.Textbaustein4 = p.TextBaustein4;
                lcaLangItemNl.multiSelectableItemsPrimary = p.multiSelectableItemsPrimary;
                lcaLangItemNl.multiSelectableItemsSecondary = p.multiSelectableItemsSecondary;
                lcaLangItemNl.multiSelectableItemsTertiary = p.multiSelectableItemsTertiary;
                lcaLangItemNl.multiSelectableItemsQuaternary = p.multiSelectableItemsQuaternary;

                lcad_neu.LanguageDataMitgliedschaften.Add(lcaLangItemNl);

                // The German entry is built last and is the one the top-up block may rewrite from
                // p.
                tblMitgliedschaftLanguageItems lcaLangItemDe = new tblMitgliedschaftLanguageItems();
                lcaLangItemDe.language = languageChoise.languages.deDE;
                lcaLangItemDe.Description = p.Description;
                lcaLangItemDe.Bemerkung = p.Bemerkung;
                lcaLangItemDe.ReportTextBaustein = p.ReportTextBaustein;
                lcaLangItemDe.TarifGruppe = p.TarifGruppe;
                lcaLangItemDe.TarifCategory = p.TarifCategory;
                lcaLangItemDe.Keywords = p.Keywords;
                lcaLangItemDe.MetaDescription = p.MetaDescription;
                lcaLangItemDe.Textbaustein1 = p.TextBaustein1;
                lcaLangItemDe.Textbaustein2 = p.TextBaustein2;
                lcaLangItemDe.Textbaustein3 = p.TextBaustein3;
                lcaLangItemDe.Textbaustein4 = p.TextBaustein4;
                lcaLangItemDe.multiSelectableItemsPrimary = p.multiSelectableItemsPrimary;
                lcaLangItemDe.multiSelectableItemsSecondary = p.multiSelectableItemsSecondary;
                lcaLangItemDe.multiSelectableItemsTertiary = p.multiSelectableItemsTertiary;
                lcaLangItemDe.multiSelectableItemsQuaternary = p.multiSelectableItemsQuaternary;

                lcad_neu.LanguageDataMitgliedschaften.Add(lcaLangItemDe);
                // The set is attached and saved before the top-up check below reads it back
                // through getLanguages.
                p.setINITLanguage(lcad_neu);
                p.Save();
            }
            // Only the membership list is counted. Fewer than four entries triggers the top-up;
            // four or more, even with a language repeated and another absent, leaves everything
            // unchanged.
            if (p.getLanguages.LanguageDataMitgliedschaften.Count < 4)
            {
                // The set is captured once and receives the added entries. The checks below
                // re-read p.getLanguages rather than this variable.
                AdditionalPrices lcaAddPricesCollection = p.getLanguages;
                // An English entry is added only when none exists. An existing one keeps its text.
                if (p.getLanguages.LanguageDataMitgliedschaften.Where(x => x.language == languageChoise.languages.enGB).Count() == 0)
                {

                    tblMitgliedschaftLanguageItems lcaLangItemEn = new tblMitgliedschaftLanguageItems();
                    lcaLangItemEn.language = languageChoise.languages.enGB;
                    lcaLangItemEn.Description = p.Description;
                    lcaLangItemEn.Bemerkung = p.Bemerkung;
                    lcaLangItemEn.ReportTextBaustein = p.ReportTextBaustein;
                    lcaLangItemEn.TarifGruppe = p.TarifGruppe;
                    lcaLangItemEn.TarifCategory = p.TarifCategory;
                    lcaLangItemEn.Keywords = p.Keywords;
                    lcaLangItemEn.MetaDescription = p.MetaDescription;
                    lcaLangItemEn.Textbaustein1 = p.TextBaustein1;
                    lcaLangItemEn.Textbaustein2 = p.TextBaustein2;
                    lcaLangItemEn.Textbaustein3 = p.TextBaustein3;
                    lcaLangItemEn.Textbaustein4 = p.TextBaustein4;
                    lcaLangItemEn.multiSelectableItemsPrimary = p.multiSelectableItemsPrimary;
                    lcaLangItemEn.multiSelectableItemsSecondary = p.multiSelectableItemsSecondary;
                    lcaLangItemEn.multiSelectableItemsTertiary = p.multiSelectableItemsTertiary;
                    lcaLangItemEn.multiSelectableItemsQuaternary = p.multiSelectableItemsQuaternary;

                    lcaAddPricesCollection.LanguageDataMitgliedschaften.Add(lcaLangItemEn);
                }

                // The French entry is added only when absent, independently of the other
                // languages.
                if (p.getLanguages.LanguageDataMitgliedschaften.Where(x => x.language == languageChoise.languages.frFR).Count() == 0)
                {
                    tblMitgliedschaftLanguageItems lcaLangItemFr = new tblMitgliedschaftLanguageItems();
                    lcaLangItemFr.language = languageChoise.languages.frFR;
                    lcaLangItemFr.Description = p.Description;
                    lcaLangItemFr.Bemerkung = p.Bemerkung;
                    lcaLangItemFr.ReportTextBaustein = p.ReportTextBaustein;
                    lcaLangItemFr.TarifGruppe = p.TarifGruppe;
                    lcaLangItemFr.TarifCategory = p.TarifCategory;
                    lcaLangItemFr.Keywords = p.Keywords;
                    lcaLangItemFr.MetaDescription = p.MetaDescription;
                    lcaLangItemFr.Textbaustein1 = p.TextBaustein1;
                    lcaLangItemFr.Textbaustein2 = p.TextBaustein2;
                    lcaLangItemFr.Textbaustein3 = p.TextBaustein3;
                    lcaLangItemFr.Textbaustein4 = p.TextBaustein4;
                    lcaLangItemFr.multiSelectableItemsPrimary = p.multiSelectableItemsPrimary;
                    lcaLangItemFr.multiSelectableItemsSecondary = p.multiSelectableItemsSecondary;
                    lcaLangItemFr.multiSelectableItemsTertiary = p.multiSelectableItemsTertiary;
                    lcaLangItemFr.multiSelectableItemsQuaternary = p.multiSelectableItemsQuaternary;
                    lcaAddPricesCollection.LanguageDataMitgliedschaften.Add(lcaLangItemFr);
                }

                // The Dutch entry is added only when absent.
                if (p.getLanguages.LanguageDataMitgliedschaften.Where(x => x.language == languageChoise.languages.nlNL).Count() == 0)
                {
                    tblMitgliedschaftLanguageItems lcaLangItemNl = new tblMitgliedschaftLanguageItems();
                    lcaLangItemNl.language = languageChoise.languages.nlNL;
                    lcaLangItemNl.Description = p.Description;
                    lcaLangItemNl.Bemerkung = p.Bemerkung;
                    lcaLangItemNl.ReportTextBaustein = p.ReportTextBaustein;
                    lcaLangItemNl.TarifGruppe = p.TarifGruppe;
                    lcaLangItemNl.TarifCategory = p.TarifCategory;
                    lcaLangItemNl.Keywords = p.Keywords;
                    lcaLangItemNl.MetaDescription = p.MetaDescription;
                    lcaLangItemNl.Textbaustein1 = p.TextBaustein1;
                    lcaLangItemNl.Textbaustein2 = p.TextBaustein2;
                    lcaLangItemNl.Textbaustein3 = p.TextBaustein3;
                    lcaLangItemNl.Textbaustein4 = p.TextBaustein4;
                    lcaLangItemNl.multiSelectableItemsPrimary = p.multiSelectableItemsPrimary;
                    lcaLangItemNl.multiSelectableItemsSecondary = p.multiSelectableItemsSecondary;
                    lcaLangItemNl.multiSelectableItemsTertiary = p.multiSelectableItemsTertiary;
                    lcaLangItemNl.multiSelectableItemsQuaternary = p.multiSelectableItemsQuaternary;

                    lcaAddPricesCollection.LanguageDataMitgliedschaften.Add(lcaLangItemNl);
                }

                // Adds a German entry when missing. The exactly-one check below then matches it.
                if (p.getLanguages.LanguageDataMitgliedschaften.Where(x => x.language == languageChoise.languages.deDE).Count() == 0)
                {
                    tblMitgliedschaftLanguageItems lcaLangItemDe = new tblMitgliedschaftLanguageItems();
                    lcaLangItemDe.language = languageChoise.languages.deDE;
                    lcaLangItemDe.Description = p.Description;
                    lcaLangItemDe.Bemerkung = p.Bemerkung;
                    lcaLangItemDe.ReportTextBaustein = p.ReportTextBaustein;
                    lcaLangItemDe.TarifGruppe = p.TarifGruppe;
                    lcaLangItemDe.TarifCategory = p.TarifCategory;
                    lcaLangItemDe.Keywords = p.Keywords;
                    lcaLangItemDe.MetaDescription = p.MetaDescription;
                    lcaLangItemDe.Textbaustein1 = p.TextBaustein1;
                    lcaLangItemDe.Textbaustein2 = p.TextBaustein2;
                    lcaLangItemDe.Textbaustein3 = p.TextBaustein3;
                    lcaLangItemDe.Textbaustein4 = p.TextBaustein4;
                    lcaLangItemDe.multiSelectableItemsPrimary = p.multiSelectableItemsPrimary;
                    lcaLangItemDe.multiSelectableItemsSecondary = p.multiSelectableItemsSecondary;
                    lcaLangItemDe.multiSelectableItemsTertiary = p.multiSelectableItemsTertiary;
                    lcaLangItemDe.multiSelectableItemsQuaternary = p.multiSelectableItemsQuaternary;

                    lcaAddPricesCollection.LanguageDataMitgliedschaften.Add(lcaLangItemDe);
                }
                // This matches either the German entry just added (rewriting identical values) or
                // one already stored, which is refreshed from p. Two or more German entries make
                // the count differ from 1, so none is rewritten.
                if (p.getLanguages.LanguageDataMitgliedschaften.Where(x => x.language == languageChoise.languages.deDE).Count() == 1)
                {
                    // The count was exactly one, so this takes that single German entry.
                    tblMitgliedschaftLanguageItems lcaLangItemDe = p.getLanguages.LanguageDataMitgliedschaften.Where(x => x.language == languageChoise.languages.deDE).FirstOrDefault();

                    // The same 15 fields as a new entry are overwritten in place. Existing entries
                    // for the other languages are not refreshed.
                    lcaLangItemDe.language = languageChoise.languages.deDE;
                    lcaLangItemDe.Description = p.Description;
                    lcaLangItemDe.Bemerkung = p.Bemerkung;
                    lcaLangItemDe.ReportTextBaustein = p.ReportTextBaustein;
                    lcaLangItemDe.TarifGruppe = p.TarifGruppe;
                    lcaLangItemDe.TarifCategory = p.TarifCategory;
                    lcaLangItemDe.Keywords = p.Keywords;
                    lcaLangItemDe.MetaDescription = p.MetaDescription;
                    lcaLangItemDe.Textbaustein1 = p.TextBaustein1;
                    lcaLangItemDe.Textbaustein2 = p.TextBaustein2;
                    lcaLangItemDe.Textbaustein3 = p.TextBaustein3;
                    lcaLangItemDe.Textbaustein4 = p.TextBaustein4;
                    lcaLangItemDe.multiSelectableItemsPrimary = p.multiSelectableItemsPrimary;
                    lcaLangItemDe.multiSelectableItemsSecondary = p.multiSelectableItemsSecondary;
                    lcaLangItemDe.multiSelectableItemsTertiary = p.multiSelectableItemsTertiary;
                    lcaLangItemDe.multiSelectableItemsQuaternary = p.multiSelectableItemsQuaternary;

                }
                // The captured set goes back to the record, followed by the second Save. A newly
                // seeded record that reads back four entries never reaches this point.
                p.setINITLanguage(lcaAddPricesCollection);
                p.Save();
            }
            }
            finally
            {
                // Reset after both the create path and the top-up path have saved, and also when
                // either throws.
                languageChoise.loadOriginalValues = false;
            }
        }
    }
}
