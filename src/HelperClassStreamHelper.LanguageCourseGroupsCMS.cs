/*
 * Fills in per-language content for two kinds of records, course groups (tblKursGruppen) and CMS
 * pages (tblCMS), so that each record carries entries for English, French, Italian and German.
 * Each method enumerates every record of its type through the given UnitOfWork. A record with no
 * language data gets a new list of four items built from its own single-language columns, and a
 * record with fewer than four items gets only the missing languages added. One course-group
 * variant fills the English, French and Italian entries through the Google Translate API instead
 * of copying. All three methods raise the static languageChoise.loadOriginalValues flag for the
 * whole pass and lower it in a finally block, and they commit the unit of work after each record
 * rather than once at the end.
 */
using DevExpress.Xpo;
using DevExpress.XtraRichEdit;
using Google.Apis.Translate.v2;
using Google.Cloud.Translation.V2;
using K3.Daten;
using K3.Daten.myMessage;
using K3.classes;
using K3CommonControlsLibrary;
using System;
using System.Collections.Generic;
using System.Linq;
using static K3.classes.DefaultOptions;
using K3.Daten.myMail;
using static K3Daten.languageChoise;

namespace K3Daten
{
    public partial class HelperClassStreamHelper
    {
        /// <summary>
        /// Copies each course group's own columns into four language items (en, fr, it, de) without
        /// translating them. Records that already have four or more items are left as they are.
        /// Because the commit happens per record, an exception thrown halfway through leaves the
        /// earlier records committed and the current one unsaved.
        /// </summary>
        public static void setInitLanguageBasisGroupsKursGruppen(UnitOfWork uow)
        {
            // The flag is static, so it stays raised for any other code running during the whole
            // pass; the finally block lowers it even when an exception leaves the loop.
            languageChoise.loadOriginalValues = true;
            try
            {
            // The query walks every tblKursGruppen in this unit of work, with no filter. The loop
            // commits as it goes, so each record's changes are stored before the next record is
            // read.
            var q = new XPQuery<tblKursGruppen>(uow);
            foreach (var x in q)
            { 
                // Set only by the branch that builds a fresh list, so that a record handled there
                // is not also sent through the top-up branch below in the same pass.
                bool hasWrote = false;   
                // A null languagesInformation is the only test for a record never set up. A record
                // whose stored list exists but is empty does not enter this branch; it reaches the
                // top-up branch instead, because its count of 0 is below 4.
                if (x.languagesInformation == null)
                {
                    hasWrote = true;
                    // Every item built here receives the same six values: additionalInformation,
                    // Beschreibung, BeschreibungsTextFormatiert, Keywords, MetaDescription and
                    // videoHeadline. So all four languages start with identical text, taken from
                    // the record's own columns.
                    var k = new basisGruppenLanguages();

                    var gi = new basisGruppenLanguageItem();
                    gi.language = languageChoise.languages.en;
                    gi.additionalInformation = x.additionalInformation;
                    gi.Beschreibung = x.Beschreibung;
                    gi.BeschreibungsTextFormatiert = x.BeschreibungsTextFormatiert;
                    gi.Keywords = x.Keywords;
                    gi.MetaDescription = x.MetaDescription;
                    gi.videoHeadline = x.videoHeadline;
                    k.data.Add(gi);

                    gi = new basisGruppenLanguageItem();
                    gi.language = languageChoise.languages.fr;
                    gi.additionalInformation = x.additionalInformation;
                    gi.Beschreibung = x.Beschreibung;
                    gi.BeschreibungsTextFormatiert = x.BeschreibungsTextFormatiert;
                    gi.Keywords = x.Keywords;
                    gi.MetaDescription = x.MetaDescription;
                    gi.videoHeadline = x.videoHeadline;
                    k.data.Add(gi);

                    gi = new basisGruppenLanguageItem();
                    gi.language = languageChoise.languages.it;
                    gi.additionalInformation = x.additionalInformation;
                    gi.Beschreibung = x.Beschreibung;
                    gi.BeschreibungsTextFormatiert = x.BeschreibungsTextFormatiert;
                    gi.Keywords = x.Keywords;
                    gi.MetaDescription = x.MetaDescription;
                    gi.videoHeadline = x.videoHeadline;
                    k.data.Add(gi);

                    gi = new basisGruppenLanguageItem();
                    gi.language = languageChoise.languages.de;
                    gi.additionalInformation = x.additionalInformation;
                    gi.Beschreibung = x.Beschreibung;
                    gi.BeschreibungsTextFormatiert = x.BeschreibungsTextFormatiert;
                    gi.Keywords = x.Keywords;
                    gi.MetaDescription = x.MetaDescription;
                    gi.videoHeadline = x.videoHeadline;
                    k.data.Add(gi);
                    // The list has to be handed to the record through setINITLanguage before Save,
                    // or the saved record would not carry the four new items; CommitChanges then
                    // writes this single record.
                    x.setINITLanguage(k);
                    x.Save();
                    uow.CommitChanges();
                }


                // Top-up path for records that already had language data. The gate counts items,
                // not distinct languages. For example, a list holding en and de has a count of 2,
                // so fr and it are appended as copies of the record's columns. A list that already
                // holds four items is skipped, whatever languages those items carry.
                if(x.getLanguages.data.Count < 4 && hasWrote == false)
                {
                    // Items are appended to this reference and handed back through setINITLanguage
                    // below. The presence checks that follow read x.getLanguages again rather than
                    // this local.
                    var getLangs = x.getLanguages;

                    // Each language is tested on its own, so only the languages that are absent
                    // get an item. Running the method again does not add a second entry for a
                    // language that is already present.
                    if (x.getLanguages.data.Where(l => l.language == languages.en).Count() == 0)
                    {
                        var gi = new basisGruppenLanguageItem();
                        gi.language = languageChoise.languages.en;
                        gi.additionalInformation = x.additionalInformation;
                        gi.Beschreibung = x.Beschreibung;
                        gi.BeschreibungsTextFormatiert = x.BeschreibungsTextFormatiert;
                        gi.Keywords = x.Keywords;
                        gi.MetaDescription = x.MetaDescription;
                        gi.videoHeadline = x.videoHeadline;
                        getLangs.data.Add(gi);
                    }

                    
                    if (x.getLanguages.data.Where(l => l.language == languages.fr).Count() == 0)
                    {
                        var gi = new basisGruppenLanguageItem();
                        gi.language = languageChoise.languages.fr;
                        gi.additionalInformation = x.additionalInformation;
                        gi.Beschreibung = x.Beschreibung;
                        gi.BeschreibungsTextFormatiert = x.BeschreibungsTextFormatiert;
                        gi.Keywords = x.Keywords;
                        gi.MetaDescription = x.MetaDescription;
                        gi.videoHeadline = x.videoHeadline;
                        getLangs.data.Add(gi);
                    }
                    
                    
                    if (x.getLanguages.data.Where(l => l.language == languages.it).Count() == 0)
                    {
                        var gi = new basisGruppenLanguageItem();
                        gi.language = languageChoise.languages.it;
                        gi.additionalInformation = x.additionalInformation;
                        gi.Beschreibung = x.Beschreibung;
                        gi.BeschreibungsTextFormatiert = x.BeschreibungsTextFormatiert;
                        gi.Keywords = x.Keywords;
                        gi.MetaDescription = x.MetaDescription;
                        gi.videoHeadline = x.videoHeadline;
                        getLangs.data.Add(gi);
                    }

                    
                    // German gets the same treatment as the others. When this block adds it, the
                    // item again copies the record's own columns.
                    if (x.getLanguages.data.Where(l => l.language == languages.de).Count() == 0)
                    {
                        var gi = new basisGruppenLanguageItem();
                        gi.language = languageChoise.languages.de;
                        gi.additionalInformation = x.additionalInformation;
                        gi.Beschreibung = x.Beschreibung;
                        gi.BeschreibungsTextFormatiert = x.BeschreibungsTextFormatiert;
                        gi.Keywords = x.Keywords;
                        gi.MetaDescription = x.MetaDescription;
                        gi.videoHeadline = x.videoHeadline;
                        getLangs.data.Add(gi);
                    }
                    if(x.getLanguages.data.Where(l => l.language == languages.de).Count() < 1)
                    {
                        var gi = x.getLanguages.data.Where(l => l.language == languages.de).FirstOrDefault();
                        gi.language = languageChoise.languages.de;
                        gi.additionalInformation = x.additionalInformation;
                        gi.Beschreibung = x.Beschreibung;
                        gi.BeschreibungsTextFormatiert = x.BeschreibungsTextFormatiert;
                        gi.Keywords = x.Keywords;
                        gi.MetaDescription = x.MetaDescription;
                        gi.videoHeadline = x.videoHeadline;
                        getLangs.data.Add(gi);

                    }

                    // The record is saved and committed only when it went through the top-up path.
                    // A record already at four or more items is not saved by this method at all.
                    x.setINITLanguage(getLangs);
                    x.Save();
                    uow.CommitChanges();


                }

                
            }


            }
            finally
            {
                // Runs on both normal completion and an exception, so the static flag never stays
                // raised after this method returns.
                languageChoise.loadOriginalValues = false;
            }
        }





       


        /// <summary>
        /// Same two paths as the copying variant, except for how the first path fills the en, fr
        /// and it items: their text fields are translated from the record's own columns. The de
        /// item still takes those columns unchanged. Each record on this path makes three
        /// TranslateHtml requests, plus whatever TranslateOriginalTexts does for each plain field.
        /// An exception from any of these calls ends the loop, and only records committed before it
        /// keep their changes.
        /// </summary>
        public static void setInitLanguageBasisGroupsKursGruppenAutoTranslate(UnitOfWork uow)
        {
            // The endpoint and key come from the shared publicProperties settings instance. The
            // TranslateService is built once per call and reused for every record and language.
            var service = new TranslateService(
                    new Google.Apis.Services.BaseClientService.Initializer()
                    {
                        BaseUri = publicProperties.Instance().PropertiesClass.GoogleTranslateBasisAdresse,
                        ApiKey = publicProperties.Instance().PropertiesClass.GoogleTranslateAPIKey,
                    });

            // Wraps the service in the Google.Cloud.Translation.V2 client with the Base model.
            // Here it is used only for the formatted rich text; the plain fields go through the
            // TranslateOriginalTexts extension.
            TranslationClient client = new TranslationClientImpl(service, TranslationModel.Base);


            languageChoise.loadOriginalValues = true;
            try
            {
            var q = new XPQuery<tblKursGruppen>(uow);
            foreach (var x in q)
            {
                bool hasWrote = false;
                // Unlike the copying variant, an existing but empty list also counts as "not set
                // up". Such a record gets a fully built and translated list, instead of
                // untranslated copies from the top-up branch.
                if (x.languagesInformation == null || x.getLanguages.data.Count == 0)
                {
                    hasWrote = true;
                    var k = new basisGruppenLanguages();

                    var gi = new basisGruppenLanguageItem();
                    gi.language = languageChoise.languages.en;
                    // The plain string fields are passed through TranslateOriginalTexts one by one
                    // with the target language, so each field is translated separately from the
                    // others.
                    gi.additionalInformation = x.additionalInformation.TranslateOriginalTexts(StringAndMiscExtensions.TranslatDestination.en);
                    gi.Beschreibung = x.Beschreibung.TranslateOriginalTexts(StringAndMiscExtensions.TranslatDestination.en);

                    // The RTF from BeschreibungsTextFormatiert is loaded into a DevExpress
                    // RichEditDocumentServer only to convert it: HtmlText exports it as HTML for
                    // the translator, and writing HtmlText back lets RtfText return the translated
                    // document as RTF again.
                    var renichtmal = new RichEditDocumentServer();
                    renichtmal.RtfText = x.BeschreibungsTextFormatiert;
                    Dictionary<string, string> dict = new Dictionary<string, string>();

                    // ReplaceAllImageNodes rewrites the exported HTML before it is sent and
                    // returns a dictionary through the out parameter. That dictionary must be kept
                    // for this language, because ReplaceFooWithImageNodes needs it to rebuild the
                    // translated HTML.
                    var replacedhtml = HTMLHelper.ReplaceAllImageNodes(renichtmal.HtmlText, out dict);
                    // TranslateHtml takes the target language code ("en" here); the source
                    // language is not given, so the service detects it.
                    var result = client.TranslateHtml(replacedhtml, "en");
                    // The restored HTML is written back into the same document server, so the
                    // RtfText read on the next line holds the translated content.
                    renichtmal.HtmlText = HTMLHelper.ReplaceFooWithImageNodes(result.TranslatedText, dict); 

                    // The translated item stores RTF, the same format as the source column.
                    gi.BeschreibungsTextFormatiert = renichtmal.RtfText;
                    gi.Keywords = x.Keywords.TranslateOriginalTexts(StringAndMiscExtensions.TranslatDestination.en);
                    gi.MetaDescription = x.MetaDescription.TranslateOriginalTexts(StringAndMiscExtensions.TranslatDestination.en);
                    gi.videoHeadline = x.videoHeadline.TranslateOriginalTexts(StringAndMiscExtensions.TranslatDestination.en);
                    k.data.Add(gi);

                    // French repeats the English steps with "fr". A new document server and
                    // dictionary are created, so no state from the English pass carries over.
                    gi = new basisGruppenLanguageItem();
                    gi.language = languageChoise.languages.fr;
                    gi.additionalInformation = x.additionalInformation.TranslateOriginalTexts(StringAndMiscExtensions.TranslatDestination.fr);
                    gi.Beschreibung = x.Beschreibung.TranslateOriginalTexts(StringAndMiscExtensions.TranslatDestination.fr);
                    
                    renichtmal = new RichEditDocumentServer();
                    renichtmal.RtfText = x.BeschreibungsTextFormatiert;
                    dict = new Dictionary<string, string>();

                    replacedhtml = HTMLHelper.ReplaceAllImageNodes(renichtmal.HtmlText, out dict);
                    result = client.TranslateHtml(replacedhtml, "fr");
                    renichtmal.HtmlText = HTMLHelper.ReplaceFooWithImageNodes(result.TranslatedText, dict);
                    gi.BeschreibungsTextFormatiert = renichtmal.RtfText;

                    gi.Keywords = x.Keywords.TranslateOriginalTexts(StringAndMiscExtensions.TranslatDestination.fr);
                    gi.MetaDescription = x.MetaDescription.TranslateOriginalTexts(StringAndMiscExtensions.TranslatDestination.fr);
                    gi.videoHeadline = x.videoHeadline.TranslateOriginalTexts(StringAndMiscExtensions.TranslatDestination.fr);
                    k.data.Add(gi);

                    // Italian repeats the same steps with "it" as the target code.
                    gi = new basisGruppenLanguageItem();
                    gi.language = languageChoise.languages.it;
                    gi.additionalInformation = x.additionalInformation.TranslateOriginalTexts(StringAndMiscExtensions.TranslatDestination.it);
                    gi.Beschreibung = x.Beschreibung.TranslateOriginalTexts(StringAndMiscExtensions.TranslatDestination.it);
                    
                    renichtmal = new RichEditDocumentServer();
                    renichtmal.RtfText = x.BeschreibungsTextFormatiert;
                    dict = new Dictionary<string, string>();

                    replacedhtml = HTMLHelper.ReplaceAllImageNodes(renichtmal.HtmlText, out dict);
                    result = client.TranslateHtml(replacedhtml, "it");
                    renichtmal.HtmlText = HTMLHelper.ReplaceFooWithImageNodes(result.TranslatedText, dict);
                    gi.BeschreibungsTextFormatiert = renichtmal.RtfText;

                    gi.Keywords = x.Keywords.TranslateOriginalTexts(StringAndMiscExtensions.TranslatDestination.it);
                    gi.MetaDescription = x.MetaDescription.TranslateOriginalTexts(StringAndMiscExtensions.TranslatDestination.it);
                    gi.videoHeadline = x.videoHeadline.TranslateOriginalTexts(StringAndMiscExtensions.TranslatDestination.it);
                    k.data.Add(gi);

                    // German is not translated: its item takes all six fields directly from the
                    // record's columns.
                    gi = new basisGruppenLanguageItem();
                    gi.language = languageChoise.languages.de;
                    gi.additionalInformation = x.additionalInformation;
                    gi.Beschreibung = x.Beschreibung;
                    gi.BeschreibungsTextFormatiert = x.BeschreibungsTextFormatiert;
                    gi.Keywords = x.Keywords;
                    gi.MetaDescription = x.MetaDescription;
                    gi.videoHeadline = x.videoHeadline;
                    k.data.Add(gi);

                    gi = new basisGruppenLanguageItem();
                    gi.language = languageChoise.languages.de;
                    gi.additionalInformation = x.additionalInformation;
                    gi.Beschreibung = x.Beschreibung;
                    gi.BeschreibungsTextFormatiert = x.BeschreibungsTextFormatiert;
                    gi.Keywords = x.Keywords;
                    gi.MetaDescription = x.MetaDescription;
                    gi.videoHeadline = x.videoHeadline;
                    if (k.data.Where(l => l.language == languages.de).Count() == 0)
                        k.data.Add(gi);
                    // The list is attached, saved and committed in that order, one record at a
                    // time, as in the copying variant.
                    x.setINITLanguage(k);
                    x.Save();
                    uow.CommitChanges();
                }


                // Records that already had items are topped up without translation. Any missing
                // language, en, fr or it included, receives a plain copy of the record's columns,
                // so translated text appears only on records that went through the first branch.
                if (x.getLanguages.data.Count < 4 && hasWrote == false)
                {
                    var getLangs = x.getLanguages;

                    if (x.getLanguages.data.Where(l => l.language == languages.en).Count() == 0)
                    {
                        var gi = new basisGruppenLanguageItem();
                        gi.language = languageChoise.languages.en;
                        gi.additionalInformation = x.additionalInformation;
                        gi.Beschreibung = x.Beschreibung;
                        gi.BeschreibungsTextFormatiert = x.BeschreibungsTextFormatiert;
                        gi.Keywords = x.Keywords;
                        gi.MetaDescription = x.MetaDescription;
                        gi.videoHeadline = x.videoHeadline;
                        getLangs.data.Add(gi);
                    }


                    if (x.getLanguages.data.Where(l => l.language == languages.fr).Count() == 0)
                    {
                        var gi = new basisGruppenLanguageItem();
                        gi.language = languageChoise.languages.fr;
                        gi.additionalInformation = x.additionalInformation;
                        gi.Beschreibung = x.Beschreibung;
                        gi.BeschreibungsTextFormatiert = x.BeschreibungsTextFormatiert;
                        gi.Keywords = x.Keywords;
                        gi.MetaDescription = x.MetaDescription;
                        gi.videoHeadline = x.videoHeadline;
                        getLangs.data.Add(gi);
                    }


                    if (x.getLanguages.data.Where(l => l.language == languages.it).Count() == 0)
                    {
                        var gi = new basisGruppenLanguageItem();
                        gi.language = languageChoise.languages.it;
                        gi.additionalInformation = x.additionalInformation;
                        gi.Beschreibung = x.Beschreibung;
                        gi.BeschreibungsTextFormatiert = x.BeschreibungsTextFormatiert;
                        gi.Keywords = x.Keywords;
                        gi.MetaDescription = x.MetaDescription;
                        gi.videoHeadline = x.videoHeadline;
                        getLangs.data.Add(gi);
                    }


                    if (x.getLanguages.data.Where(l => l.language == languages.de).Count() == 0)
                    {
                        var gi = new basisGruppenLanguageItem();
                        gi.language = languageChoise.languages.de;
                        gi.additionalInformation = x.additionalInformation;
                        gi.Beschreibung = x.Beschreibung;
                        gi.BeschreibungsTextFormatiert = x.BeschreibungsTextFormatiert;
                        gi.Keywords = x.Keywords;
                        gi.MetaDescription = x.MetaDescription;
                        gi.videoHeadline = x.videoHeadline;
                        getLangs.data.Add(gi);
                    }
                    if (x.getLanguages.data.Where(l => l.language == languages.de).Count() < 1)
                    {
                        var gi = x.getLanguages.data.Where(l => l.language == languages.de).FirstOrDefault();
                        gi.language = languageChoise.languages.de;
                        gi.additionalInformation = x.additionalInformation;
                        gi.Beschreibung = x.Beschreibung;
                        gi.BeschreibungsTextFormatiert = x.BeschreibungsTextFormatiert;
                        gi.Keywords = x.Keywords;
                        gi.MetaDescription = x.MetaDescription;
                        gi.videoHeadline = x.videoHeadline;
                        getLangs.data.Add(gi);

                    }

                    // Only records that reached the top-up path are saved and committed here.
                    x.setINITLanguage(getLangs);
                    x.Save();
                    uow.CommitChanges(); 
                }
            }

            }
            finally
            {
                // Lowers the static flag whether the translation loop finished or failed.
                languageChoise.loadOriginalValues = false;
            }
        }


        /// <summary>
        /// Builds the four-language list for CMS pages. The items hold Ueberschrift, Keywords,
        /// MetaDescription, Text and specialFilterParameter, but the formatted text is handled
        /// differently: when a list is built from scratch, it is copied into the page's own
        /// per-language columns (FormatierterTextEN, FR, IT, DE) rather than into the items.
        /// </summary>
        public static void setInitLanguageCMSSystem(UnitOfWork uow)
        {
            languageChoise.loadOriginalValues = true;
            try
            {
            // Walks every tblCMS record in this unit of work. Changes are committed inside the
            // loop, record by record.
            var q = new XPQuery<tblCMS>(uow);
            foreach (var x in q)
            {
                bool hasWrote = false;
                // As in the course-group copy method, only a null languagesInformation counts as
                // never set up.
                if (x.languagesInformation == null)
                {
                    hasWrote = true;
                    var k = new CMSLanguages();

                    var gi = new CMSLanguageItems();
                    gi.language = languageChoise.languages.en;
                    // The formatted text goes into a column on the page itself; the item built
                    // here does not carry formatted text.
                    x.FormatierterTextEN = x.FormatierterText;
                    gi.Ueberschrift = x.Ueberschrift;
                    gi.Keywords = x.Keywords;
                    gi.MetaDescription = x.MetaDescription;
                    gi.Text = x.Text;
                    gi.specialFilterParameter = x.specialFilterParameter;
                    k.data.Add(gi);
                    // The page is saved and committed once per language step. Each per-language
                    // formatted-text column is therefore stored before the item list is attached
                    // to the page.
                    x.Save();
                    uow.CommitChanges();


                    // French, Italian and German repeat the English step, each writing its own
                    // FormatierterText column on the page.
                    gi = new CMSLanguageItems();
                    gi.language = languageChoise.languages.fr;
                    x.FormatierterTextFR = x.FormatierterText;
                    gi.Ueberschrift = x.Ueberschrift;
                    gi.Keywords = x.Keywords;
                    gi.MetaDescription = x.MetaDescription;
                    gi.Text = x.Text;
                    gi.specialFilterParameter = x.specialFilterParameter;
                    k.data.Add(gi);
                    x.Save();
                    uow.CommitChanges();


                    gi = new CMSLanguageItems();
                    gi.language = languageChoise.languages.it;
                    x.FormatierterTextIT = x.FormatierterText; 
                    gi.Ueberschrift = x.Ueberschrift;
                    gi.Keywords = x.Keywords;
                    gi.MetaDescription = x.MetaDescription;
                    gi.Text = x.Text;
                    gi.specialFilterParameter = x.specialFilterParameter;
                    k.data.Add(gi);
                    x.Save();
                    uow.CommitChanges();


                    gi = new CMSLanguageItems();
                    gi.language = languageChoise.languages.de;
                    x.FormatierterTextDE = x.FormatierterText; 
                    gi.Ueberschrift = x.Ueberschrift;
                    gi.Keywords = x.Keywords;
                    gi.MetaDescription = x.MetaDescription;
                    gi.Text = x.Text;
                    gi.specialFilterParameter = x.specialFilterParameter;
                    k.data.Add(gi);
                    // The list, now holding four items, is attached to the page before the final
                    // save and commit.
                    x.setINITLanguage(k);
                    x.Save();
                    uow.CommitChanges();
                }


                // The top-up path adds only the missing language items. Here the per-language
                // formatted-text columns on the page are left unchanged. As with course groups,
                // the gate counts items rather than distinct languages.
                if (x.getLanguages.data.Count < 4 && hasWrote == false)
                {
                    var getLangs = x.getLanguages;

                    // Each language is checked separately, so only those missing from the current
                    // list get an item copied from the page's own fields.
                    if (x.getLanguages.data.Where(l => l.language == languages.en).Count() == 0)
                    {
                        var gi = new CMSLanguageItems();
                        gi.language = languageChoise.languages.en;
                        gi.Ueberschrift = x.Ueberschrift;
                        gi.Keywords = x.Keywords;
                        gi.MetaDescription = x.MetaDescription;
                        gi.Text = x.Text;
                        gi.specialFilterParameter = x.specialFilterParameter;
                        getLangs.data.Add(gi);
                    }


                    if (x.getLanguages.data.Where(l => l.language == languages.fr).Count() == 0)
                    {
                        var gi = new CMSLanguageItems();
                        gi.language = languageChoise.languages.fr;
                        gi.Ueberschrift = x.Ueberschrift;
                        gi.Keywords = x.Keywords;
                        gi.MetaDescription = x.MetaDescription;
                        gi.Text = x.Text;
                        gi.specialFilterParameter = x.specialFilterParameter;
                        getLangs.data.Add(gi);
                    }


                    if (x.getLanguages.data.Where(l => l.language == languages.it).Count() == 0)
                    {
                        var gi = new CMSLanguageItems();
                        gi.language = languageChoise.languages.it;
                        gi.Ueberschrift = x.Ueberschrift;
                        gi.Keywords = x.Keywords;
                        gi.MetaDescription = x.MetaDescription;
                        gi.Text = x.Text;
                        gi.specialFilterParameter = x.specialFilterParameter;
                        getLangs.data.Add(gi);
                    }


                    if (x.getLanguages.data.Where(l => l.language == languages.de).Count() == 0)
                    {
                        var gi = new CMSLanguageItems();
                        gi.language = languageChoise.languages.de;
                        gi.Ueberschrift = x.Ueberschrift;
                        gi.Keywords = x.Keywords;
                        gi.MetaDescription = x.MetaDescription;
                        gi.Text = x.Text;
                        gi.specialFilterParameter = x.specialFilterParameter;
                        getLangs.data.Add(gi);
                    }
                    if (x.getLanguages.data.Where(l => l.language == languages.de).Count() < 1)
                    {
                        var gi = x.getLanguages.data.Where(l => l.language == languages.de).FirstOrDefault();
                        gi.language = languageChoise.languages.de;
                        gi.Ueberschrift = x.Ueberschrift;
                        gi.Keywords = x.Keywords;
                        gi.MetaDescription = x.MetaDescription;
                        gi.Text = x.Text;
                        gi.specialFilterParameter = x.specialFilterParameter;
                        getLangs.data.Add(gi);

                    }

                    
                    // The topped-up list is handed back to the page, then saved and committed for
                    // this page alone.
                    x.setINITLanguage(getLangs);
                    x.Save();
                    uow.CommitChanges(); 
                }
            }

            }
            finally
            {
                // Lowers the static flag even if a save or commit threw inside the loop.
                languageChoise.loadOriginalValues = false;
            }
        }

    }
}
