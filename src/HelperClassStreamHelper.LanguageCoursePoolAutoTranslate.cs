/*
 * Walks all course-pool records in a unit of work and gives each one per-language text sets for
 * English, French, Italian and German. A record with no language data gets a new container: most
 * text fields go through the TranslateOriginalTexts extension, while the rich-text remark is
 * turned from RTF into HTML, has its image nodes swapped out, is sent to the Google Translation
 * API as HTML, and is rebuilt into RTF. The German set in that container is a plain copy of the
 * record's own fields. A record that already has fewer than four sets gets each missing language
 * filled with copies of the original texts, and its German set refreshed from the current fields.
 * Each changed record is saved and the unit of work committed before the next record, while the
 * loadOriginalValues flag stays true for the whole run and is cleared in a finally block.
 */
using DevExpress.XtraRichEdit;
using Google.Cloud.Translation.V2;
using MITETOR.classes;
using System;
using System.Collections.Generic;
using System.Linq;
using static K3Daten.languageChoise;


namespace K3Daten
{
    public partial class HelperClassStreamHelper
    {
        /// <summary>
        /// The caller owns uow. Every record is read through it and every commit goes through it,
        /// so changes the caller has pending in the same unit of work are committed by the first
        /// record this method writes. Nothing is returned: results show up only as stored language
        /// data on the records.
        /// </summary>
        public static void setInitLanguageKursPoolAutoTranslate(DevExpress.Xpo.UnitOfWork uow)
        {
            // Set before the query is built or any record is read, and cleared only in the finally
            // block at the end. The flag therefore covers every read of record fields during the
            // run, including reads inside the translation helpers, and does not stay set if a
            // translation call throws.
            languageChoise.loadOriginalValues = true;


            // XPQuery is lazy, so the records are loaded only when the foreach below starts
            // enumerating; nothing is filtered here, so every tblKursPool in the unit of work is
            // visited.
            DevExpress.Xpo.XPQuery<tblKursPool> Kurse = new DevExpress.Xpo.XPQuery<tblKursPool>(uow);

            // The API key and the base address both come from the shared properties singleton;
            // they are read once per call, and the one client built from them serves every record
            // in the loop.
            string key = K3.classes.publicProperties.Instance().PropertiesClass.GoogleTranslateAPIKey;
            // Setting BaseUri from configuration lets the requests go to an address other than the
            // library's default endpoint.
            var service = new Google.Apis.Translate.v2.TranslateService(new Google.Apis.Services.BaseClientService.Initializer { ApiKey = key, BaseUri = K3.classes.publicProperties.Instance().PropertiesClass.GoogleTranslateBasisAdresse });
            // This client is used only for the remark field in all three target languages and for
            // the Italian course title; all other fields are translated by the
            // TranslateOriginalTexts extension and do not go through it.
            var client = new Google.Cloud.Translation.V2.TranslationClientImpl(service);

            // The try covers only the loop, so a failure while building the service or client
            // above happens before the try is entered.
            try
            {
            // Commits happen inside this loop, one per changed record, so an exception on a later
            // record leaves the records committed before it saved.
            foreach (tblKursPool kurs in Kurse)
            {

                // Marks that the first branch built this record's language data, so the repair
                // branch below does not also run on the same record in this pass.
                bool firstly = false;

                // Short-circuit order matters: when additionalPriceInformation is null,
                // getLanguages is not evaluated here at all. Either a null container or an empty
                // LanguageData list sends the record down the full initialisation path.
                if(kurs.additionalPriceInformation == null || kurs.getLanguages.LanguageData.Count == 0 )
                {
                    firstly = true;

                    // A fresh container is built and handed to setINITLanguage at the end, so any
                    // existing but empty language data is replaced rather than appended to.
                    AdditionalPrices zusatzPreise = new AdditionalPrices();

                    // English set. Every text field of the record is translated one by one, in the
                    // same field order that the French and Italian blocks use.
                    kursPoolLanguageItems languageItemsEN = new kursPoolLanguageItems();

                    languageItemsEN.language = languages.english;
                    // The destEN, destFR and destIT values pick the target language for the
                    // extension; the Bemerkung field is the exception and is translated through
                    // the Google client below.
                    languageItemsEN.Kursbezeichung = kurs.KursBezeichung.TranslateOriginalTexts(StringAndMiscExtensions.TranslatDestination.destEN);

                    // The RichEditDocumentServer is used only as a format converter: RTF goes in,
                    // HTML is read out for translation, and translated HTML goes back in so RTF
                    // can be read out again.
                    RichEditDocumentServer rssDE = new RichEditDocumentServer();
                    rssDE.RtfText = kurs.Bemerkung;                                         // Text haben wir initial selbst in RTF generiert, daher wieder in RTF parsen

                    // Receives the mapping from placeholder to original image node, filled by
                    // ReplaceAllImageNodes through the out parameter; the dictionary created here
                    // is replaced by that call.
                    Dictionary<string, string> ListeDerImageNodes = new Dictionary<string, string>();

                    // Image nodes are taken out before translation so that embedded image data is
                    // not sent to the translation service; the returned text contains placeholders
                    // in their place.
                    string tex = HTMLHelper.ReplaceAllImageNodes(rssDE.HtmlText, out ListeDerImageNodes);

                    // TranslateHtml sends the text as HTML, so markup is kept and only the text
                    // between tags is translated; the target is given as the ISO code "en".
                    var result = client.TranslateHtml(tex, "en");

                    // Uses the dictionary from the matching ReplaceAllImageNodes call. If the
                    // service changes a placeholder during translation, that image cannot be put
                    // back.
                    rssDE.HtmlText = HTMLHelper.ReplaceFooWithImageNodes(result.TranslatedText, ListeDerImageNodes);

                    // Reading RtfText after setting HtmlText yields the translated remark in RTF,
                    // the same format the German remark is stored in.
                    languageItemsEN.Bemerkung = rssDE.RtfText;

                    languageItemsEN.ReportTextBaustein = kurs.ReportTextBaustein.TranslateOriginalTexts(StringAndMiscExtensions.TranslatDestination.destEN);
                    languageItemsEN.Kursgruppe = kurs.Kursgruppe.TranslateOriginalTexts(StringAndMiscExtensions.TranslatDestination.destEN);
                    languageItemsEN.CourseCategory = kurs.CourseCategory.TranslateOriginalTexts(StringAndMiscExtensions.TranslatDestination.destEN);
                    languageItemsEN.CourseGroupingDetail = kurs.CourseGroupingDetail.TranslateOriginalTexts(StringAndMiscExtensions.TranslatDestination.destEN);
                    languageItemsEN.Keywords = kurs.Keywords.TranslateOriginalTexts(StringAndMiscExtensions.TranslatDestination.destEN);

                    languageItemsEN.MetaDescription = kurs.MetaDescription.TranslateOriginalTexts(StringAndMiscExtensions.TranslatDestination.destEN);

                    languageItemsEN.creditPoints = kurs.creditPoints.TranslateOriginalTexts(StringAndMiscExtensions.TranslatDestination.destEN);

                    languageItemsEN.DifferentCourseUnits = kurs.DifferentCourseUnits.TranslateOriginalTexts(StringAndMiscExtensions.TranslatDestination.destEN);

                    languageItemsEN.Zulassungsvoraussetzung = kurs.Zulassungsvoraussetzung.TranslateOriginalTexts(StringAndMiscExtensions.TranslatDestination.destEN);

                    languageItemsEN.Textbaustein1 = kurs.TextBaustein1.TranslateOriginalTexts(StringAndMiscExtensions.TranslatDestination.destEN);
                    languageItemsEN.Textbaustein2 = kurs.TextBaustein2.TranslateOriginalTexts(StringAndMiscExtensions.TranslatDestination.destEN);
                    languageItemsEN.Textbaustein3 = kurs.TextBaustein3.TranslateOriginalTexts(StringAndMiscExtensions.TranslatDestination.destEN);
                    languageItemsEN.Textbaustein4 = kurs.TextBaustein4.TranslateOriginalTexts(StringAndMiscExtensions.TranslatDestination.destEN);
                    languageItemsEN.underTitel = kurs.underTitel.TranslateOriginalTexts(StringAndMiscExtensions.TranslatDestination.destEN);

                    // The four multi-selectable item fields are passed through
                    // TranslateOriginalTexts like any other text; they are not split into single
                    // items here.
                    languageItemsEN.multiSelectableItemsPrimary = kurs.multiSelectableItemsPrimary.TranslateOriginalTexts(StringAndMiscExtensions.TranslatDestination.destEN);
                    languageItemsEN.multiSelectableItemsSecondary = kurs.multiSelectableItemsSecondary.TranslateOriginalTexts(StringAndMiscExtensions.TranslatDestination.destEN);
                    languageItemsEN.multiSelectableItemsTertiary = kurs.multiSelectableItemsTertiary.TranslateOriginalTexts(StringAndMiscExtensions.TranslatDestination.destEN);
                    languageItemsEN.multiSelectableItemsQuaternary = kurs.multiSelectableItemsQuaternary.TranslateOriginalTexts(StringAndMiscExtensions.TranslatDestination.destEN);

                    // Order of the list in a new container: English, French, Italian, then German.
                    zusatzPreise.LanguageData.Add(languageItemsEN);

                    // French set, built in the same way as the English one with destFR and the
                    // code "fr".
                    kursPoolLanguageItems languageItemsFR = new kursPoolLanguageItems();

                    languageItemsFR.language = languages.french;
                    languageItemsFR.Kursbezeichung = kurs.KursBezeichung.TranslateOriginalTexts(StringAndMiscExtensions.TranslatDestination.destFR);

                    // A new server is created for each language so that the HTML sent for
                    // translation is always produced from the untranslated German RTF and never
                    // from the previous language's result.
                    rssDE = new RichEditDocumentServer();
                    rssDE.RtfText = kurs.Bemerkung;                                         // Text haben wir initial selbst in RTF generiert, daher wieder in RTF parsen

                    // A fresh dictionary per language keeps the placeholders of one translation
                    // pass from being matched against another pass's text.
                    ListeDerImageNodes = new Dictionary<string, string>();

                    tex = HTMLHelper.ReplaceAllImageNodes(rssDE.HtmlText, out ListeDerImageNodes);

                    // The same client and key serve all three HTML translations of this record, so
                    // each record costs three remark requests plus one title request for Italian.
                    result = client.TranslateHtml(tex, "fr");

                    rssDE.HtmlText = HTMLHelper.ReplaceFooWithImageNodes(result.TranslatedText, ListeDerImageNodes);

                    languageItemsFR.Bemerkung = rssDE.RtfText;

                    languageItemsFR.ReportTextBaustein = kurs.ReportTextBaustein.TranslateOriginalTexts(StringAndMiscExtensions.TranslatDestination.destFR);
                    languageItemsFR.Kursgruppe = kurs.Kursgruppe.TranslateOriginalTexts(StringAndMiscExtensions.TranslatDestination.destFR);
                    languageItemsFR.CourseCategory = kurs.CourseCategory.TranslateOriginalTexts(StringAndMiscExtensions.TranslatDestination.destFR);
                    languageItemsFR.CourseGroupingDetail = kurs.CourseGroupingDetail.TranslateOriginalTexts(StringAndMiscExtensions.TranslatDestination.destFR);
                    languageItemsFR.Keywords = kurs.Keywords.TranslateOriginalTexts(StringAndMiscExtensions.TranslatDestination.destFR);
                    languageItemsFR.MetaDescription = kurs.MetaDescription.TranslateOriginalTexts(StringAndMiscExtensions.TranslatDestination.destFR);
                    languageItemsFR.creditPoints = kurs.creditPoints.TranslateOriginalTexts(StringAndMiscExtensions.TranslatDestination.destFR);
                    languageItemsFR.DifferentCourseUnits = kurs.DifferentCourseUnits.TranslateOriginalTexts(StringAndMiscExtensions.TranslatDestination.destFR);
                    languageItemsFR.Zulassungsvoraussetzung = kurs.Zulassungsvoraussetzung.TranslateOriginalTexts(StringAndMiscExtensions.TranslatDestination.destFR);

                    languageItemsFR.Textbaustein1 = kurs.TextBaustein1.TranslateOriginalTexts(StringAndMiscExtensions.TranslatDestination.destFR);
                    languageItemsFR.Textbaustein2 = kurs.TextBaustein2.TranslateOriginalTexts(StringAndMiscExtensions.TranslatDestination.destFR);
                    languageItemsFR.Textbaustein3 = kurs.TextBaustein3.TranslateOriginalTexts(StringAndMiscExtensions.TranslatDestination.destFR);
                    languageItemsFR.Textbaustein4 = kurs.TextBaustein4.TranslateOriginalTexts(StringAndMiscExtensions.TranslatDestination.destFR);
                    languageItemsFR.underTitel = kurs.underTitel.TranslateOriginalTexts(StringAndMiscExtensions.TranslatDestination.destFR);

                    languageItemsFR.multiSelectableItemsPrimary = kurs.multiSelectableItemsPrimary.TranslateOriginalTexts(StringAndMiscExtensions.TranslatDestination.destFR);
                    languageItemsFR.multiSelectableItemsSecondary = kurs.multiSelectableItemsSecondary.TranslateOriginalTexts(StringAndMiscExtensions.TranslatDestination.destFR);
                    languageItemsFR.multiSelectableItemsTertiary = kurs.multiSelectableItemsTertiary.TranslateOriginalTexts(StringAndMiscExtensions.TranslatDestination.destFR);
                    languageItemsFR.multiSelectableItemsQuaternary = kurs.multiSelectableItemsQuaternary.TranslateOriginalTexts(StringAndMiscExtensions.TranslatDestination.destFR);

                    zusatzPreise.LanguageData.Add(languageItemsFR);

                    // Italian set. It follows the same pattern as English and French except for
                    // the course title.
                    kursPoolLanguageItems languageItemsIT = new kursPoolLanguageItems();


                    // Unlike English and French, the Italian course title is sent straight to the
                    // Google client as plain text instead of through TranslateOriginalTexts.
                    var resultTXT = client.TranslateText(kurs.KursBezeichung, "it");

                    languageItemsIT.language = languages.italian;
                    languageItemsIT.Kursbezeichung = resultTXT.TranslatedText;

                    // Again rebuilt from the stored German RTF, not from the French result held in
                    // rssDE.
                    rssDE = new RichEditDocumentServer();
                    rssDE.RtfText = kurs.Bemerkung;                                         // Text haben wir initial selbst in RTF generiert, daher wieder in RTF parsen

                    ListeDerImageNodes = new Dictionary<string, string>();

                    tex = HTMLHelper.ReplaceAllImageNodes(rssDE.HtmlText, out ListeDerImageNodes);

                    // Target code "it"; the image restore on the next line reuses the dictionary
                    // filled just above for this pass.
                    result = client.TranslateHtml(tex, "it");

                    rssDE.HtmlText = HTMLHelper.ReplaceFooWithImageNodes(result.TranslatedText, ListeDerImageNodes);

                    languageItemsIT.Bemerkung = rssDE.RtfText;

                    languageItemsIT.ReportTextBaustein = kurs.ReportTextBaustein.TranslateOriginalTexts(StringAndMiscExtensions.TranslatDestination.destIT);
                    languageItemsIT.Kursgruppe = kurs.Kursgruppe.TranslateOriginalTexts(StringAndMiscExtensions.TranslatDestination.destIT);
                    languageItemsIT.CourseCategory = kurs.CourseCategory.TranslateOriginalTexts(StringAndMiscExtensions.TranslatDestination.destIT);
                    languageItemsIT.CourseGroupingDetail = kurs.CourseGroupingDetail.TranslateOriginalTexts(StringAndMiscExtensions.TranslatDestination.destIT);
                    languageItemsIT.Keywords = kurs.Keywords.TranslateOriginalTexts(StringAndMiscExtensions.TranslatDestination.destIT);
                    languageItemsIT.MetaDescription = kurs.MetaDescription.TranslateOriginalTexts(StringAndMiscExtensions.TranslatDestination.destIT);
                    languageItemsIT.creditPoints = kurs.creditPoints.TranslateOriginalTexts(StringAndMiscExtensions.TranslatDestination.destIT);
                    languageItemsIT.DifferentCourseUnits = kurs.DifferentCourseUnits.TranslateOriginalTexts(StringAndMiscExtensions.TranslatDestination.destIT);
                    languageItemsIT.Zulassungsvoraussetzung = kurs.Zulassungsvoraussetzung.TranslateOriginalTexts(StringAndMiscExtensions.TranslatDestination.destIT);

                    languageItemsIT.Textbaustein1 = kurs.TextBaustein1.TranslateOriginalTexts(StringAndMiscExtensions.TranslatDestination.destIT);
                    languageItemsIT.Textbaustein2 = kurs.TextBaustein2.TranslateOriginalTexts(StringAndMiscExtensions.TranslatDestination.destIT);
                    languageItemsIT.Textbaustein3 = kurs.TextBaustein3.TranslateOriginalTexts(StringAndMiscExtensions.TranslatDestination.destIT);
                    languageItemsIT.Textbaustein4 = kurs.TextBaustein4.TranslateOriginalTexts(StringAndMiscExtensions.TranslatDestination.destIT);
                    languageItemsIT.underTitel = kurs.underTitel.TranslateOriginalTexts(StringAndMiscExtensions.TranslatDestination.destIT);

                    languageItemsIT.multiSelectableItemsPrimary = kurs.multiSelectableItemsPrimary.TranslateOriginalTexts(StringAndMiscExtensions.TranslatDestination.destIT);
                    languageItemsIT.multiSelectableItemsSecondary = kurs.multiSelectableItemsSecondary.TranslateOriginalTexts(StringAndMiscExtensions.TranslatDestination.destIT);
                    languageItemsIT.multiSelectableItemsTertiary = kurs.multiSelectableItemsTertiary.TranslateOriginalTexts(StringAndMiscExtensions.TranslatDestination.destIT);
                    languageItemsIT.multiSelectableItemsQuaternary = kurs.multiSelectableItemsQuaternary.TranslateOriginalTexts(StringAndMiscExtensions.TranslatDestination.destIT);

                    // After this line the container holds three translated sets; the untranslated
                    // German set is added last.
                    zusatzPreise.LanguageData.Add(languageItemsIT);


                    // German set. Every field is copied from the record as it is, including the
                    // remark in its original RTF, so no translation call is made for it.
                    kursPoolLanguageItems languageItemsXX = new kursPoolLanguageItems();

                    languageItemsXX.language = languages.deutsch;
                    languageItemsXX.Kursbezeichung = kurs.KursBezeichung;
                    languageItemsXX.Bemerkung = kurs.Bemerkung;
                    languageItemsXX.ReportTextBaustein = kurs.ReportTextBaustein;
                    languageItemsXX.Kursgruppe = kurs.Kursgruppe;
                    languageItemsXX.CourseCategory = kurs.CourseCategory;
                    languageItemsXX.CourseGroupingDetail = kurs.CourseGroupingDetail;
                    languageItemsXX.Keywords = kurs.Keywords;
                    languageItemsXX.MetaDescription = kurs.MetaDescription;
                    languageItemsXX.creditPoints = kurs.creditPoints;
                    languageItemsXX.DifferentCourseUnits = kurs.DifferentCourseUnits;
                    languageItemsXX.Zulassungsvoraussetzung = kurs.Zulassungsvoraussetzung;
                    languageItemsXX.Textbaustein1 = kurs.TextBaustein1;
                    languageItemsXX.Textbaustein2 = kurs.TextBaustein2;
                    languageItemsXX.Textbaustein3 = kurs.TextBaustein3;
                    languageItemsXX.Textbaustein4 = kurs.TextBaustein4;
                    languageItemsXX.underTitel = kurs.underTitel;
                    languageItemsXX.multiSelectableItemsPrimary = kurs.multiSelectableItemsPrimary;
                    languageItemsXX.multiSelectableItemsSecondary = kurs.multiSelectableItemsSecondary;
                    languageItemsXX.multiSelectableItemsTertiary = kurs.multiSelectableItemsTertiary;
                    languageItemsXX.multiSelectableItemsQuaternary = kurs.multiSelectableItemsQuaternary;

                    zusatzPreise.LanguageData.Add(languageItemsXX);

                    // setINITLanguage receives the complete four-entry container; Save marks the
                    // record changed and CommitChanges writes it through the shared unit of work
                    // at once.
                    kurs.setINITLanguage(zusatzPreise);
                    kurs.Save();
                    uow.CommitChanges();
                }


                // Runs only for records that already had language data before this pass. The
                // threshold of four matches the four languages handled here, so a record with four
                // or more sets is left untouched, including its German set. getLanguages is
                // evaluated before firstly, so it is read even for records just initialised above.
                if (kurs.getLanguages.LanguageData.Count < 4 && firstly == false)
                {
                    // The record's existing container is reused and appended to, so sets already
                    // there, translated or not, are kept as they are.
                    AdditionalPrices zusatzPreise = kurs.getLanguages;

                    // These checks read kurs.getLanguages again instead of zusatzPreise; entries
                    // added in this block count for the later checks only if getLanguages hands
                    // back that same container.
                    if (kurs.getLanguages.LanguageData.Where(x => x.language == languages.english).Count() == 0)
                    {

                        // A missing English set is filled with the record's original, untranslated
                        // fields; no translation call is made anywhere in this repair branch.
                        kursPoolLanguageItems languageItemsXX = new kursPoolLanguageItems();

                        languageItemsXX.language = languages.english;
                        languageItemsXX.Kursbezeichung = kurs.KursBezeichung;
                        languageItemsXX.Bemerkung = kurs.Bemerkung;
                        languageItemsXX.ReportTextBaustein = kurs.ReportTextBaustein;
                        languageItemsXX.Kursgruppe = kurs.Kursgruppe;
                        languageItemsXX.CourseCategory = kurs.CourseCategory;
                        languageItemsXX.CourseGroupingDetail = kurs.CourseGroupingDetail;
                        languageItemsXX.Keywords = kurs.Keywords;
                        languageItemsXX.MetaDescription = kurs.MetaDescription;
                        languageItemsXX.creditPoints = kurs.creditPoints;
                        languageItemsXX.DifferentCourseUnits = kurs.DifferentCourseUnits;
                        languageItemsXX.Zulassungsvoraussetzung = kurs.Zulassungsvoraussetzung;
                        languageItemsXX.Textbaustein1 = kurs.TextBaustein1;
                        languageItemsXX.Textbaustein2 = kurs.TextBaustein2;
                        languageItemsXX.Textbaustein3 = kurs.TextBaustein3;
                        languageItemsXX.Textbaustein4 = kurs.TextBaustein4;
                        languageItemsXX.underTitel = kurs.underTitel;
                        languageItemsXX.multiSelectableItemsPrimary = kurs.multiSelectableItemsPrimary;
                        languageItemsXX.multiSelectableItemsSecondary = kurs.multiSelectableItemsSecondary;
                        languageItemsXX.multiSelectableItemsTertiary = kurs.multiSelectableItemsTertiary;
                        languageItemsXX.multiSelectableItemsQuaternary = kurs.multiSelectableItemsQuaternary;


                        zusatzPreise.LanguageData.Add(languageItemsXX);
                    }


                    // Same fill for French. Example: a record holding only English and German sets
                    // (count 2) gets a French copy here and an Italian copy below, ending with
                    // four sets if getLanguages returns the shared container.
                    if (kurs.getLanguages.LanguageData.Where(x => x.language == languages.french).Count() == 0)
                    {

                        kursPoolLanguageItems languageItemsXX = new kursPoolLanguageItems();

                        languageItemsXX.language = languages.french;
                        languageItemsXX.Kursbezeichung = kurs.KursBezeichung;
                        languageItemsXX.Bemerkung = kurs.Bemerkung;
                        languageItemsXX.ReportTextBaustein = kurs.ReportTextBaustein;
                        languageItemsXX.Kursgruppe = kurs.Kursgruppe;
                        languageItemsXX.CourseCategory = kurs.CourseCategory;
                        languageItemsXX.CourseGroupingDetail = kurs.CourseGroupingDetail;
                        languageItemsXX.Keywords = kurs.Keywords;
                        languageItemsXX.MetaDescription = kurs.MetaDescription;
                        languageItemsXX.creditPoints = kurs.creditPoints;
                        languageItemsXX.DifferentCourseUnits = kurs.DifferentCourseUnits;
                        languageItemsXX.Zulassungsvoraussetzung = kurs.Zulassungsvoraussetzung;
                        languageItemsXX.Textbaustein1 = kurs.TextBaustein1;
                        languageItemsXX.Textbaustein2 = kurs.TextBaustein2;
                        languageItemsXX.Textbaustein3 = kurs.TextBaustein3;
                        languageItemsXX.Textbaustein4 = kurs.TextBaustein4;
                        languageItemsXX.underTitel = kurs.underTitel;
                        languageItemsXX.multiSelectableItemsPrimary = kurs.multiSelectableItemsPrimary;
                        languageItemsXX.multiSelectableItemsSecondary = kurs.multiSelectableItemsSecondary;
                        languageItemsXX.multiSelectableItemsTertiary = kurs.multiSelectableItemsTertiary;
                        languageItemsXX.multiSelectableItemsQuaternary = kurs.multiSelectableItemsQuaternary;

                        zusatzPreise.LanguageData.Add(languageItemsXX);
                    }


                    // Same fill for Italian, again copying the original fields without
                    // translation.
                    if (kurs.getLanguages.LanguageData.Where(x => x.language == languages.italian).Count() == 0)
                    {

                        kursPoolLanguageItems languageItemsXX = new kursPoolLanguageItems();

                        languageItemsXX.language = languages.italian;
                        languageItemsXX.Kursbezeichung = kurs.KursBezeichung;
                        languageItemsXX.Bemerkung = kurs.Bemerkung;
                        languageItemsXX.ReportTextBaustein = kurs.ReportTextBaustein;
                        languageItemsXX.Kursgruppe = kurs.Kursgruppe;
                        languageItemsXX.CourseCategory = kurs.CourseCategory;
                        languageItemsXX.CourseGroupingDetail = kurs.CourseGroupingDetail;
                        languageItemsXX.Keywords = kurs.Keywords;
                        languageItemsXX.MetaDescription = kurs.MetaDescription;
                        languageItemsXX.creditPoints = kurs.creditPoints;
                        languageItemsXX.DifferentCourseUnits = kurs.DifferentCourseUnits;
                        languageItemsXX.Zulassungsvoraussetzung = kurs.Zulassungsvoraussetzung;
                        languageItemsXX.Textbaustein1 = kurs.TextBaustein1;
                        languageItemsXX.Textbaustein2 = kurs.TextBaustein2;
                        languageItemsXX.Textbaustein3 = kurs.TextBaustein3;
                        languageItemsXX.Textbaustein4 = kurs.TextBaustein4;
                        languageItemsXX.underTitel = kurs.underTitel;
                        languageItemsXX.multiSelectableItemsPrimary = kurs.multiSelectableItemsPrimary;
                        languageItemsXX.multiSelectableItemsSecondary = kurs.multiSelectableItemsSecondary;
                        languageItemsXX.multiSelectableItemsTertiary = kurs.multiSelectableItemsTertiary;
                        languageItemsXX.multiSelectableItemsQuaternary = kurs.multiSelectableItemsQuaternary;

                        zusatzPreise.LanguageData.Add(languageItemsXX);
                    }

                    // Same fill for German; here copying the original fields is the correct
                    // content and not a placeholder.
                    if (kurs.getLanguages.LanguageData.Where(x => x.language == languages.deutsch).Count() == 0)
                    {

                        kursPoolLanguageItems languageItemsXX = new kursPoolLanguageItems();

                        languageItemsXX.language = languages.deutsch;
                        languageItemsXX.Kursbezeichung = kurs.KursBezeichung;
                        languageItemsXX.Bemerkung = kurs.Bemerkung;
                        languageItemsXX.ReportTextBaustein = kurs.ReportTextBaustein;
                        languageItemsXX.Kursgruppe = kurs.Kursgruppe;
                        languageItemsXX.CourseCategory = kurs.CourseCategory;
                        languageItemsXX.CourseGroupingDetail = kurs.CourseGroupingDetail;
                        languageItemsXX.Keywords = kurs.Keywords;
                        languageItemsXX.MetaDescription = kurs.MetaDescription;
                        languageItemsXX.creditPoints = kurs.creditPoints;
                        languageItemsXX.DifferentCourseUnits = kurs.DifferentCourseUnits;
                        languageItemsXX.Zulassungsvoraussetzung = kurs.Zulassungsvoraussetzung;
                        languageItemsXX.Textbaustein1 = kurs.TextBaustein1;
                        languageItemsXX.Textbaustein2 = kurs.TextBaustein2;
                        languageItemsXX.Textbaustein3 = kurs.TextBaustein3;
                        languageItemsXX.Textbaustein4 = kurs.TextBaustein4;
                        languageItemsXX.underTitel = kurs.underTitel;
                        languageItemsXX.multiSelectableItemsPrimary = kurs.multiSelectableItemsPrimary;
                        languageItemsXX.multiSelectableItemsSecondary = kurs.multiSelectableItemsSecondary;
                        languageItemsXX.multiSelectableItemsTertiary = kurs.multiSelectableItemsTertiary;
                        languageItemsXX.multiSelectableItemsQuaternary = kurs.multiSelectableItemsQuaternary;


                        zusatzPreise.LanguageData.Add(languageItemsXX);
                    }

                    // Runs only when exactly one German set is found. With two or more German sets
                    // none of them is refreshed, and with none the whole block is skipped.
                    if (kurs.getLanguages.LanguageData.Where(x => x.language == languages.deutsch).Count() == 1)
                    {

                        // FirstOrDefault cannot return null here because the count check just
                        // above found exactly one match.
                        kursPoolLanguageItems languageItemsXX = kurs.getLanguages.LanguageData.Where(x => x.language == languages.deutsch).FirstOrDefault();


                        // Overwrites the existing German set in place with the record's current
                        // fields, so edits made to the record since its language data was first
                        // built reach its German set. The other languages are not refreshed.
                        languageItemsXX.language = languages.deutsch;
                        languageItemsXX.Kursbezeichung = kurs.KursBezeichung;
                        languageItemsXX.Bemerkung = kurs.Bemerkung;
                        languageItemsXX.ReportTextBaustein = kurs.ReportTextBaustein;
                        languageItemsXX.Kursgruppe = kurs.Kursgruppe;
                        languageItemsXX.CourseCategory = kurs.CourseCategory;
                        languageItemsXX.CourseGroupingDetail = kurs.CourseGroupingDetail;
                        languageItemsXX.Keywords = kurs.Keywords;
                        languageItemsXX.MetaDescription = kurs.MetaDescription;
                        languageItemsXX.creditPoints = kurs.creditPoints;
                        languageItemsXX.DifferentCourseUnits = kurs.DifferentCourseUnits;
                        languageItemsXX.Zulassungsvoraussetzung = kurs.Zulassungsvoraussetzung;
                        languageItemsXX.Textbaustein1 = kurs.TextBaustein1;
                        languageItemsXX.Textbaustein2 = kurs.TextBaustein2;
                        languageItemsXX.Textbaustein3 = kurs.TextBaustein3;
                        languageItemsXX.Textbaustein4 = kurs.TextBaustein4;
                        languageItemsXX.underTitel = kurs.underTitel;
                        languageItemsXX.multiSelectableItemsPrimary = kurs.multiSelectableItemsPrimary;
                        languageItemsXX.multiSelectableItemsSecondary = kurs.multiSelectableItemsSecondary;
                        languageItemsXX.multiSelectableItemsTertiary = kurs.multiSelectableItemsTertiary;
                        languageItemsXX.multiSelectableItemsQuaternary = kurs.multiSelectableItemsQuaternary;
                    }

                    // The possibly extended container is written back through setINITLanguage,
                    // then saved and committed just like in the first branch, one commit per
                    // record.
                    kurs.setINITLanguage(zusatzPreise);
                    kurs.Save();
                    uow.CommitChanges();
                }
            }

            }
            finally
            {
                // Runs whether the loop finishes or throws, so the flag set at the start never
                // stays true after this method ends; commits already made for earlier records are
                // not undone.
                languageChoise.loadOriginalValues = false;
            }

        }

    }
}
