/*
 * Backfills per-language text entries for membership records, so each record carries items for DE,
 * EN, NL and a fourth slot, each seeded from the record's own text, tariff and selection fields.
 * The single method walks every tblMitgliedschaft from the given UnitOfWork and takes one of two
 * paths. Records whose additionalPriceInformation is null get a fresh AdditionalPrices with four
 * items. Records that already have language data but fewer than four items get the missing
 * languages appended and their UNKNOWN item overwritten. Each changed record is stored with
 * setINITLanguage, saved and committed on its own, while the static
 * languageChoise.loadOriginalValues flag is held true for the whole run.
 */
using DevExpress.Xpo;
using System;
using System.ComponentModel.Design;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Xml.Serialization;


namespace K3Daten
{
    public partial class HelperClassStreamHelper
    {
        /// <summary>
        /// Initialization or repair pass over all memberships; the caller supplies the UnitOfWork,
        /// and this method commits it once per changed record, so records handled before an
        /// exception stay committed.
        /// </summary>
        public static void setInitLanguageMitgliedschaft(UnitOfWork uow)
        {
            // The shared static flag is switched on before any record is read and stays on for
            // every getter and setter call in the loop; the finally block switches it off again
            // even if a query, save or commit throws.
            languageChoise.loadOriginalValues = true;
            try
            {

            // Enumerating the XPQuery loads the tblMitgliedschaft objects through the same
            // UnitOfWork that is committed inside the loop.
            XPQuery<tblMitgliedschaft> mitgliedschaften = new XPQuery<tblMitgliedschaft>(uow);
            foreach (tblMitgliedschaft mitgliedschaft in mitgliedschaften)
            {
                // Set once the first branch has built the language data, so the repair branch
                // below skips that record in the same iteration instead of examining it a second
                // time.
                bool saveAlready = false;
                // A null additionalPriceInformation is taken to mean the record has no language
                // data yet, so all items are built from scratch rather than merged into existing
                // ones.
                if (mitgliedschaft.additionalPriceInformation == null)
                {
                    saveAlready = true;
                    // New container that receives the four items and is handed to setINITLanguage
                    // once they are built.
                    AdditionalPrices prices = new AdditionalPrices();

                    // Every language item copies the same fifteen fields from the record
                    // (description, remark, report text block, tariff group and category,
                    // keywords, meta description, four text blocks and four multi-select lists);
                    // only the language value differs between items.
                    tblMitgliedschaftLanguageItems newdata1 = new tblMitgliedschaftLanguageItems();
                    newdata1.language = languageChoise.languages.DE;
                    newdata1.Description = mitgliedschaft.Description;
                    newdata1.Bemerkung = mitgliedschaft.Bemerkung;
                    newdata1.ReportTextBaustein = mitgliedschaft.ReportTextBaustein;
                    newdata1.TarifGruppe = mitgliedschaft.TarifGruppe;
                    newdata1.TarifCategory = mitgliedschaft.TarifCategory;
                    newdata1.Keywords = mitgliedschaft.Keywords;
                    newdata1.MetaDescription = mitgliedschaft.MetaDescription;
                    newdata1.Textbaustein1 = mitgliedschaft.TextBaustein1;
                    newdata1.Textbaustein2 = mitgliedschaft.TextBaustein2;
                    newdata1.Textbaustein3 = mitgliedschaft.TextBaustein3;
                    newdata1.Textbaustein4 = mitgliedschaft.TextBaustein4;
                    newdata1.multiSelectableItemsPrimary = mitgliedschaft.multiSelectableItemsPrimary;
                    newdata1.multiSelectableItemsSecondary = mitgliedschaft.multiSelectableItemsSecondary;
                    newdata1.multiSelectableItemsTertiary = mitgliedschaft.multiSelectableItemsTertiary;
                    newdata1.multiSelectableItemsQuaternary = mitgliedschaft.multiSelectableItemsQuaternary;
                    prices.LanguageDataMitgliedschaften.Add(newdata1);

                    tblMitgliedschaftLanguageItems newdata2 = new tblMitgliedschaftLanguageItems();
                    newdata2.language = languageChoise.languages.EN;
                    newdata2.Description = mitgliedschaft.Description;
                    newdata2.Bemerkung = mitgliedschaft.Bemerkung;
                    newdata2.ReportTextBaustein = mitgliedschaft.ReportTextBaustein;
                    newdata2.TarifGruppe = mitgliedschaft.TarifGruppe;
                    newdata2.TarifCategory = mitgliedschaft.TarifCategory;
                    newdata2.Keywords = mitgliedschaft.Keywords;
                    newdata2.MetaDescription = mitgliedschaft.MetaDescription;
                    newdata2.Textbaustein1 = mitgliedschaft.TextBaustein1;
                    newdata2.Textbaustein2 = mitgliedschaft.TextBaustein2;
                    newdata2.Textbaustein3 = mitgliedschaft.TextBaustein3;
                    newdata2.Textbaustein4 = mitgliedschaft.TextBaustein4;
                    newdata2.multiSelectableItemsPrimary = mitgliedschaft.multiSelectableItemsPrimary;
                    newdata2.multiSelectableItemsSecondary = mitgliedschaft.multiSelectableItemsSecondary;
                    newdata2.multiSelectableItemsTertiary = mitgliedschaft.multiSelectableItemsTertiary;
                    newdata2.multiSelectableItemsQuaternary = mitgliedschaft.multiSelectableItemsQuaternary;
                    prices.LanguageDataMitgliedschaften.Add(newdata2);

                    tblMitgliedschaftLanguageItems newdata3 = new tblMitgliedschaftLanguageItems();
                    newdata3.language = languageChoise.languages.NL;
                    newdata3.Description = mitgliedschaft.Description;
                    newdata3.Bemerkung = mitgliedschaft.Bemerkung;
                    newdata3.ReportTextBaustein = mitgliedschaft.ReportTextBaustein;
                    newdata3.TarifGruppe = mitgliedschaft.TarifGruppe;
                    newdata3.TarifCategory = mitgliedschaft.TarifCategory;
                    newdata3.Keywords = mitgliedschaft.Keywords;
                    newdata3.MetaDescription = mitgliedschaft.MetaDescription;
                    newdata3.Textbaustein1 = mitgliedschaft.TextBaustein1;
                    newdata3.Textbaustein2 = mitgliedschaft.TextBaustein2;
                    newdata3.Textbaustein3 = mitgliedschaft.TextBaustein3;
                    newdata3.Textbaustein4 = mitgliedschaft.TextBaustein4;
                    newdata3.multiSelectableItemsPrimary = mitgliedschaft.multiSelectableItemsPrimary;
                    newdata3.multiSelectableItemsSecondary = mitgliedschaft.multiSelectableItemsSecondary;
                    newdata3.multiSelectableItemsTertiary = mitgliedschaft.multiSelectableItemsTertiary;
                    newdata3.multiSelectableItemsQuaternary = mitgliedschaft.multiSelectableItemsQuaternary;
                    prices.LanguageDataMitgliedschaften.Add(newdata3);

                    // Fourth item, filled with the same fifteen fields as the three before it.
                    tblMitgliedschaftLanguageItems newdata4 = new tblMitgliedschaftLanguageItems();
                    newdata4.Description = mitgliedschaft.Description;
                    newdata4.Bemerkung = mitgliedschaft.Bemerkung;
                    newdata4.ReportTextBaustein = mitgliedschaft.ReportTextBaustein;
                    newdata4.TarifGruppe = mitgliedschaft.TarifGruppe;
                    newdata4.TarifCategory = mitgliedschaft.TarifCategory;
                    newdata4.Keywords = mitgliedschaft.Keywords;
                    newdata4.MetaDescription = mitgliedschaft.MetaDescription;
                    newdata4.Textbaustein1 = mitgliedschaft.TextBaustein1;
                    newdata4.Textbaustein2 = mitgliedschaft.TextBaustein2;
                    newdata4.Textbaustein3 = mitgliedschaft.TextBaustein3;
                    newdata4.Textbaustein4 = mitgliedschaft.TextBaustein4;
                    newdata4.multiSelectableItemsPrimary = mitgliedschaft.multiSelectableItemsPrimary;
                    newdata4.multiSelectableItemsSecondary = mitgliedschaft.multiSelectableItemsSecondary;
                    newdata4.multiSelectableItemsTertiary = mitgliedschaft.multiSelectableItemsTertiary;
                    newdata4.multiSelectableItemsQuaternary = mitgliedschaft.multiSelectableItemsQuaternary;
                    prices.LanguageDataMitgliedschaften.Add(newdata4);

                    // The filled container is handed to the record before saving, so the saved
                    // record carries the four new items.
                    mitgliedschaft.setINITLanguage(prices);

                    // Save marks the object as changed in the UnitOfWork, and CommitChanges writes
                    // it at once, so each record is persisted before the next one is processed.
                    mitgliedschaft.Save();
                    uow.CommitChanges();
                }
                // Repair path for records that already had language data: it runs only when the
                // list holds fewer than four items. A record holding four items, whichever
                // languages they are, is left unchanged.
                if (mitgliedschaft.getLanguages.LanguageDataMitgliedschaften.Count < 4 && saveAlready == false)
                {
                    // Missing items are added to this local reference, while each presence check
                    // below re-reads mitgliedschaft.getLanguages.
                    AdditionalPrices prices = mitgliedschaft.getLanguages;

                    // Each language is added only when no item with that language exists. Example:
                    // a list holding DE and EN (count 2) skips the DE and EN blocks and gets NL
                    // and UNKNOWN appended.
                    if (mitgliedschaft.getLanguages.LanguageDataMitgliedschaften.Where(x => x.language == languageChoise.languages.DE).Count() == 0)
                    {
                        tblMitgliedschaftLanguageItems newdata1 = new tblMitgliedschaftLanguageItems();
                        newdata1.language = languageChoise.languages.DE;
                        newdata1.Description = mitgliedschaft.Description;
                        newdata1.Bemerkung = mitgliedschaft.Bemerkung;
                        newdata1.ReportTextBaustein = mitgliedschaft.ReportTextBaustein;
                        newdata1.TarifGruppe = mitgliedschaft.TarifGruppe;
                        newdata1.TarifCategory = mitgliedschaft.TarifCategory;
                        newdata1.Keywords = mitgliedschaft.Keywords;
                        newdata1.MetaDescription = mitgliedschaft.MetaDescription;
                        newdata1.Textbaustein1 = mitgliedschaft.TextBaustein1;
                        newdata1.Textbaustein2 = mitgliedschaft.TextBaustein2;
                        newdata1.Textbaustein3 = mitgliedschaft.TextBaustein3;
                        newdata1.Textbaustein4 = mitgliedschaft.TextBaustein4;
                        newdata1.multiSelectableItemsPrimary = mitgliedschaft.multiSelectableItemsPrimary;
                        newdata1.multiSelectableItemsSecondary = mitgliedschaft.multiSelectableItemsSecondary;
                        newdata1.multiSelectableItemsTertiary = mitgliedschaft.multiSelectableItemsTertiary;
                        newdata1.multiSelectableItemsQuaternary = mitgliedschaft.multiSelectableItemsQuaternary;
                        prices.LanguageDataMitgliedschaften.Add(newdata1);
                    }
                    // Same presence check for EN; an existing EN item keeps its current text.
                    if (mitgliedschaft.getLanguages.LanguageDataMitgliedschaften.Where(x => x.language == languageChoise.languages.EN).Count() == 0)
                    {

                        tblMitgliedschaftLanguageItems newdata2 = new tblMitgliedschaftLanguageItems();
                        newdata2.language = languageChoise.languages.EN;
                        newdata2.Description = mitgliedschaft.Description;
                        newdata2.Bemerkung = mitgliedschaft.Bemerkung;
                        newdata2.ReportTextBaustein = mitgliedschaft.ReportTextBaustein;
                        newdata2.TarifGruppe = mitgliedschaft.TarifGruppe;
                        newdata2.TarifCategory = mitgliedschaft.TarifCategory;
                        newdata2.Keywords = mitgliedschaft.Keywords;
                        newdata2.MetaDescription = mitgliedschaft.MetaDescription;
                        newdata2.Textbaustein1 = mitgliedschaft.TextBaustein1;
                        newdata2.Textbaustein2 = mitgliedschaft.TextBaustein2;
                        newdata2.Textbaustein3 = mitgliedschaft.TextBaustein3;
                        newdata2.Textbaustein4 = mitgliedschaft.TextBaustein4;
                        newdata2.multiSelectableItemsPrimary = mitgliedschaft.multiSelectableItemsPrimary;
                        newdata2.multiSelectableItemsSecondary = mitgliedschaft.multiSelectableItemsSecondary;
                        newdata2.multiSelectableItemsTertiary = mitgliedschaft.multiSelectableItemsTertiary;
                        newdata2.multiSelectableItemsQuaternary = mitgliedschaft.multiSelectableItemsQuaternary;
                        prices.LanguageDataMitgliedschaften.Add(newdata2);
                    }
                    // Same presence check for NL; an existing NL item keeps its current text.
                    if (mitgliedschaft.getLanguages.LanguageDataMitgliedschaften.Where(x => x.language == languageChoise.languages.NL).Count() == 0)
                    {

                        tblMitgliedschaftLanguageItems newdata3 = new tblMitgliedschaftLanguageItems();
                        newdata3.language = languageChoise.languages.NL;
                        newdata3.Description = mitgliedschaft.Description;
                        newdata3.Bemerkung = mitgliedschaft.Bemerkung;
                        newdata3.ReportTextBaustein = mitgliedschaft.ReportTextBaustein;
                        newdata3.TarifGruppe = mitgliedschaft.TarifGruppe;
                        newdata3.TarifCategory = mitgliedschaft.TarifCategory;
                        newdata3.Keywords = mitgliedschaft.Keywords;
                        newdata3.MetaDescription = mitgliedschaft.MetaDescription;
                        newdata3.Textbaustein1 = mitgliedschaft.TextBaustein1;
                        newdata3.Textbaustein2 = mitgliedschaft.TextBaustein2;
                        newdata3.Textbaustein3 = mitgliedschaft.TextBaustein3;
                        newdata3.Textbaustein4 = mitgliedschaft.TextBaustein4;
                        newdata3.multiSelectableItemsPrimary = mitgliedschaft.multiSelectableItemsPrimary;
                        newdata3.multiSelectableItemsSecondary = mitgliedschaft.multiSelectableItemsSecondary;
                        newdata3.multiSelectableItemsTertiary = mitgliedschaft.multiSelectableItemsTertiary;
                        newdata3.multiSelectableItemsQuaternary = mitgliedschaft.multiSelectableItemsQuaternary;
                        prices.LanguageDataMitgliedschaften.Add(newdata3);
                    }
                    // The UNKNOWN item is created here only when none is found; either way it is
                    // overwritten by the next block.
                    if (mitgliedschaft.getLanguages.LanguageDataMitgliedschaften.Where(x => x.language == languageChoise.languages.UNKNOWN).Count() == 0)
                    {

                        tblMitgliedschaftLanguageItems newdata4 = new tblMitgliedschaftLanguageItems();
                        newdata4.language = languageChoise.languages.UNKNOWN;
                        newdata4.Description = mitgliedschaft.Description;
                        newdata4.Bemerkung = mitgliedschaft.Bemerkung;
                        newdata4.ReportTextBaustein = mitgliedschaft.ReportTextBaustein;
                        newdata4.TarifGruppe = mitgliedschaft.TarifGruppe;
                        newdata4.TarifCategory = mitgliedschaft.TarifCategory;
                        newdata4.Keywords = mitgliedschaft.Keywords;
                        newdata4.MetaDescription = mitgliedschaft.MetaDescription;
                        newdata4.Textbaustein1 = mitgliedschaft.TextBaustein1;
                        newdata4.Textbaustein2 = mitgliedschaft.TextBaustein2;
                        newdata4.Textbaustein3 = mitgliedschaft.TextBaustein3;
                        newdata4.Textbaustein4 = mitgliedschaft.TextBaustein4;
                        newdata4.multiSelectableItemsPrimary = mitgliedschaft.multiSelectableItemsPrimary;
                        newdata4.multiSelectableItemsSecondary = mitgliedschaft.multiSelectableItemsSecondary;
                        newdata4.multiSelectableItemsTertiary = mitgliedschaft.multiSelectableItemsTertiary;
                        newdata4.multiSelectableItemsQuaternary = mitgliedschaft.multiSelectableItemsQuaternary;
                        prices.LanguageDataMitgliedschaften.Add(newdata4);
                    }

                    // Runs only when exactly one UNKNOWN item is found, which includes the case
                    // where the block above just added it. With two or more UNKNOWN items this
                    // step is skipped and none of them is refreshed.
                    if (mitgliedschaft.getLanguages.LanguageDataMitgliedschaften.Where(x => x.language == languageChoise.languages.UNKNOWN).Count() == 1)
                    {
                        // Unlike DE, EN and NL, an existing UNKNOWN item is not kept as it is: its
                        // fifteen fields are overwritten in place with the record's current
                        // values.
                        tblMitgliedschaftLanguageItems newdata4 = mitgliedschaft.getLanguages.LanguageDataMitgliedschaften.Where(x => x.language == languageChoise.languages.UNKNOWN).FirstOrDefault();
                        newdata4.language = languageChoise.languages.UNKNOWN;
                        newdata4.Description = mitgliedschaft.Description;
                        newdata4.Bemerkung = mitgliedschaft.Bemerkung;
                        newdata4.ReportTextBaustein = mitgliedschaft.ReportTextBaustein;
                        newdata4.TarifGruppe = mitgliedschaft.TarifGruppe;
                        newdata4.TarifCategory = mitgliedschaft.TarifCategory;
                        newdata4.Keywords = mitgliedschaft.Keywords;
                        newdata4.MetaDescription = mitgliedschaft.MetaDescription;
                        newdata4.Textbaustein1 = mitgliedschaft.TextBaustein1;
                        newdata4.Textbaustein2 = mitgliedschaft.TextBaustein2;
                        newdata4.Textbaustein3 = mitgliedschaft.TextBaustein3;
                        newdata4.Textbaustein4 = mitgliedschaft.TextBaustein4;
                        newdata4.multiSelectableItemsPrimary = mitgliedschaft.multiSelectableItemsPrimary;
                        newdata4.multiSelectableItemsSecondary = mitgliedschaft.multiSelectableItemsSecondary;
                        newdata4.multiSelectableItemsTertiary = mitgliedschaft.multiSelectableItemsTertiary;
                        newdata4.multiSelectableItemsQuaternary = mitgliedschaft.multiSelectableItemsQuaternary;
                    }
                    // The container, with any added items, is handed back to the record, then
                    // saved and committed exactly as in the first branch.
                    mitgliedschaft.setINITLanguage(prices);

                    mitgliedschaft.Save();
                    uow.CommitChanges();
                }
            }
            }
            finally
            {
                // Runs on normal completion and on any exception, so the static flag does not stay
                // on for code that runs after this method.
                languageChoise.loadOriginalValues = false;
            }
        }

    }
}
