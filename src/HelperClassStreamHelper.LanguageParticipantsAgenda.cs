/*
 * Fills per-language text lists (German, French, Italian, English) on participant records and on
 * two kinds of agenda items, so that each object carries one entry per language. The bulk
 * participant routine queries every tblTeilnehmer without language information. It converts each
 * one's RTF notes to HTML, sends them through Google Translate for English, French and Italian,
 * keeps German as the stored text, and commits after each record it changes. The single-object
 * routines do no translation. They either seed all four entries with copies of the current field
 * values, or append copies for any language missing from a list shorter than four. Every routine
 * sets the static languageChoise.loadOriginalValues flag before reading fields and clears it in a
 * finally block, and each writes its result through setINITLanguage or SetINITLanguage followed by
 * Save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using K3.GlobalVariables;
using DevExpress.XtraRichEdit;
using K3.GlobalMethods;
using Google.Apis.Services;
using Google.Apis.Translate.v2;
using Google.Cloud.Translation.V2;
using DevExpress.Xpo;
using K3.classes;
using static K3.Extensions;

namespace K3Daten
{
    public partial class HelperClassStreamHelper
    {
        /// <summary>
        /// Runs over every participant in the given unit of work whose languagesInformation is null
        /// and builds its language list, translating the notes through Google Translate. Changes
        /// are committed one participant at a time. If a translation or commit throws midway,
        /// participants handled earlier stay committed, and the exception leaves the method once
        /// the finally block has run.
        /// </summary>
        public static void  setInitLanguageParticipantsAutoTranslate(UnitOfWork uow)
        {
            // The Translate v2 service is built from the base address and API key held in
            // publicProperties. Both are read once here, and the same client serves every
            // participant in the loop.
            var service = new TranslateService(new BaseClientService.Initializer
            {
                BaseUri = publicProperties.Instance().PropertiesClass.GoogleTranslateBasisAdresse,
                ApiKey = publicProperties.Instance().PropertiesClass.GoogleTranslateAPIKey
            });
            // TranslationClientImpl wraps the prebuilt service so that TranslateHtml can be called
            // on it; ServiceDefault leaves the model choice to the service.
            var client = new TranslationClientImpl(service, TranslationModel.ServiceDefault);

            // Set before any participant field is read, so every NotizSonstiges, NotizExtension
            // and Qualifikationen value taken in the loop is read with this flag on; the finally
            // block below clears it.
            languageChoise.loadOriginalValues = true;
            try
            {
                XPQuery<tblTeilnehmer> qq = new XPQuery<tblTeilnehmer>(uow);
                // The filter runs through the XPO LINQ provider against the unit of work, so only
                // participants with no stored language information are visited; participants that
                // already have a list are not touched by this method.
                var q = from x in qq where x.languagesInformation == null select x;
                foreach (var p in q)
                {
                    // init records whether this iteration built a fresh list, so the repair branch
                    // below is skipped for a participant that was just initialised.
                    bool init = false;
                    // The || short-circuits, so getLanguages is only read when
                    // languagesInformation is not null. An existing but empty list is treated the
                    // same as a missing one.
                    if (p.languagesInformation == null || p.getLanguages.data.Count == 0)
                    {
                        init = true;
                        // pl collects the items for all four languages and is written back only
                        // once, at the end, after every translation call for this participant has
                        // returned.
                        ParticipantsLanguages pl = new ParticipantsLanguages();
                        ParticipantsLanguageItems i = new ParticipantsLanguageItems();
                        i.language = languageChoise.languages.English;
                        

                    // The note is stored as RTF; loading it into a RichEditDocumentServer and
                    // reading HtmlText gives HTML that TranslateHtml can take. A new server is
                    // created for each field and language, so no earlier content carries over.
                    RichEditDocumentServer r = new RichEditDocumentServer();
                    r.RtfText = p.NotizSonstiges;
                    Dictionary<string, string> images;
                    // ReplaceAllImageNodes returns the HTML to send and fills images through its
                    // out parameter. That same map has to reach ReplaceFooWithImageNodes together
                    // with the translated text, so the two calls for a field must stay paired and
                    // share one dictionary.
                    string translationNotiz = HTMLHelper.ReplaceAllImageNodes(r.HtmlText, out images);
                    // Only the target code is passed, with no source language. Per participant
                    // this method makes six TranslateHtml calls: two note fields times three
                    // target languages.
                    TranslationResult result = client.TranslateHtml(translationNotiz, "en");
                    i.NotizSonstiges = HTMLHelper.ReplaceFooWithImageNodes(result.TranslatedText, images);
                        // The extension note takes the same round trip as NotizSonstiges, with its
                        // own server and image map.
                        r = new RichEditDocumentServer();
                        r.RtfText = p.NotizExtension;
                        images = new Dictionary<string, string>();
                        string extensionNotiz = HTMLHelper.ReplaceAllImageNodes(r.HtmlText, out images);
                        result = client.TranslateHtml(extensionNotiz, "en");
                        i.NotizExtension = HTMLHelper.ReplaceFooWithImageNodes(result.TranslatedText, images);
                        // Qualifikationen and QualifikationenZusatz skip the HTML path and go
                        // through TranslateOriginalTexts with the matching TranslatDestination.
                        i.Qualifikationen = StringAndMiscExtensions.TranslateOriginalTexts(p.Qualifikationen, StringAndMiscExtensions.TranslatDestination.English);
                        i.QualifikationenZusatz = StringAndMiscExtensions.TranslateOriginalTexts(p.QualifikationenZusatz, StringAndMiscExtensions.TranslatDestination.English);
                        pl.data.Add(i);
                        // i is replaced by a new item only after the previous one has been added
                        // to pl, so each language gets its own item object.
                        i = new ParticipantsLanguageItems();
                        i.language = languageChoise.languages.French;

                    // Same RTF to HTML to translation round trip as for English, here with target
                    // code fr.
                    r = new RichEditDocumentServer();
                    r.RtfText = p.NotizSonstiges;
                    images = new Dictionary<string, string>();
                    string translationNotizFR = HTMLHelper.ReplaceAllImageNodes(r.HtmlText, out images);
                    result = client.TranslateHtml(translationNotizFR, "fr");
                    i.NotizSonstiges = HTMLHelper.ReplaceFooWithImageNodes(result.TranslatedText, images);
                        r = new RichEditDocumentServer();
                        r.RtfText = p.NotizExtension;
                        images = new Dictionary<string, string>();
                        string extensionNotizFR = HTMLHelper.ReplaceAllImageNodes(r.HtmlText, out images);
                        result = client.TranslateHtml(extensionNotizFR, "fr");
                        i.NotizExtension = HTMLHelper.ReplaceFooWithImageNodes(result.TranslatedText, images);
                        i.Qualifikationen = StringAndMiscExtensions.TranslateOriginalTexts(p.Qualifikationen, StringAndMiscExtensions.TranslatDestination.French);
                        i.QualifikationenZusatz = StringAndMiscExtensions.TranslateOriginalTexts(p.QualifikationenZusatz, StringAndMiscExtensions.TranslatDestination.French);
                        pl.data.Add(i);
                        i = new ParticipantsLanguageItems();
                        i.language = languageChoise.languages.Italian;

                    // Italian repeats the round trip with target code it.
                    r = new RichEditDocumentServer();
                    r.RtfText = p.NotizSonstiges;
                    images = new Dictionary<string, string>();
                    string translationNotizIT = HTMLHelper.ReplaceAllImageNodes(r.HtmlText, out images);
                    result = client.TranslateHtml(translationNotizIT, "it");
                    i.NotizSonstiges = HTMLHelper.ReplaceFooWithImageNodes(result.TranslatedText, images);
                        r = new RichEditDocumentServer();
                        r.RtfText = p.NotizExtension;
                        images = new Dictionary<string, string>();
                        string extensionNotizIT = HTMLHelper.ReplaceAllImageNodes(r.HtmlText, out images);
                        result = client.TranslateHtml(extensionNotizIT, "it");
                        i.NotizExtension = HTMLHelper.ReplaceFooWithImageNodes(result.TranslatedText, images);
                        i.Qualifikationen = StringAndMiscExtensions.TranslateOriginalTexts(p.Qualifikationen, StringAndMiscExtensions.TranslatDestination.Italian);
                        i.QualifikationenZusatz = StringAndMiscExtensions.TranslateOriginalTexts(p.QualifikationenZusatz, StringAndMiscExtensions.TranslatDestination.Italian);
                        pl.data.Add(i);
                        i = new ParticipantsLanguageItems();
                        // German is not translated. Its item copies the four stored values
                        // unchanged and is added last, after the three translated items.
                        i.language = languageChoise.languages.German;
                        i.NotizSonstiges = p.NotizSonstiges;
                        i.NotizExtension = p.NotizExtension;
                        i.Qualifikationen = p.Qualifikationen;
                        i.QualifikationenZusatz = p.QualifikationenZusatz;
                        pl.data.Add(i);
                        // The list written back holds exactly four items, one per language:
                        // English, French, Italian, German.
                        p.setINITLanguage(pl);
                        // Save marks the participant in the unit of work and CommitChanges writes
                        // it at once, inside the loop, so each participant is persisted before the
                        // next one is translated.
                        p.Save();
                        uow.CommitChanges();
                    }
                    // Repair branch for a list that exists but holds fewer than four items; it
                    // appends untranslated copies of the stored values instead of calling the
                    // translator. For example, a list holding German and English has Count 2, so
                    // French and Italian copies are appended and the list ends with four items. A
                    // four-item list with one language twice fails Count < 4 and is left as it is,
                    // even though a language is missing.
                    if (p.getLanguages.data.Count < 4 && init == false)
                    {
                        // nl receives the added items and is what setINITLanguage writes back at
                        // the end of this branch.
                        ParticipantsLanguages nl = p.getLanguages;
                        // Each language is checked by counting its matches in the list, and a copy
                        // is added only when that count is zero. An existing entry, translated or
                        // not, is never replaced here.
                        if (p.getLanguages.data.Where(x => x.language == languageChoise.languages.German).Count() == 0)
                        {
                            ParticipantsLanguageItems i = new ParticipantsLanguageItems();

                            i.language = languageChoise.languages.German;
                            i.NotizSonstiges = p.NotizSonstiges;
                            i.NotizExtension = p.NotizExtension;
                            i.Qualifikationen = p.Qualifikationen;
                            i.QualifikationenZusatz = p.QualifikationenZusatz;
                            nl.data.Add(i);
                        }
                        if (p.getLanguages.data.Where(x => x.language == languageChoise.languages.French).Count() == 0)
                        {
                            ParticipantsLanguageItems i = new ParticipantsLanguageItems();

                            i.language = languageChoise.languages.French;
                            i.NotizSonstiges = p.NotizSonstiges;
                            i.NotizExtension = p.NotizExtension;
                            i.Qualifikationen = p.Qualifikationen;
                            i.QualifikationenZusatz = p.QualifikationenZusatz;
                            nl.data.Add(i);
                        }
                        if (p.getLanguages.data.Where(x => x.language == languageChoise.languages.Italian).Count() == 0)
                        {
                            ParticipantsLanguageItems i = new ParticipantsLanguageItems();

                            i.language = languageChoise.languages.Italian;
                            i.NotizSonstiges = p.NotizSonstiges;
                            i.NotizExtension = p.NotizExtension;
                            i.Qualifikationen = p.Qualifikationen;
                            i.QualifikationenZusatz = p.QualifikationenZusatz;
                            nl.data.Add(i);
                        }
                        if (p.getLanguages.data.Where(x => x.language == languageChoise.languages.English).Count() == 0)
                        {
                            ParticipantsLanguageItems i = new ParticipantsLanguageItems();

                            i.language = languageChoise.languages.English;
                            i.NotizSonstiges = p.NotizSonstiges;
                            i.NotizExtension = p.NotizExtension;
                            i.Qualifikationen = p.Qualifikationen;
                            i.QualifikationenZusatz = p.QualifikationenZusatz;
                            nl.data.Add(i);
                        }
                        if (p.getLanguages.data.Where(x => x.language == languageChoise.languages.English).Count() < 1)
                        {
                            ParticipantsLanguageItems i = p.getLanguages.data.Where(x => x.language == languageChoise.languages.English).FirstOrDefault();
                            i.language = languageChoise.languages.English;
                            i.NotizSonstiges = p.NotizSonstiges;
                            i.NotizExtension = p.NotizExtension;
                            i.Qualifikationen = p.Qualifikationen;
                            i.QualifikationenZusatz = p.QualifikationenZusatz;
                            nl.data.Add(i);
                        }
                        // Written back, saved and committed in the same order as after
                        // initialisation.
                        p.setINITLanguage(nl);
                        p.Save();
                        uow.CommitChanges();
                    }

                    
                }

            }
            finally
            {
                // Reset after the loop, and also when a translation or commit throws, so the flag
                // never stays true for the rest of the process.
                languageChoise.loadOriginalValues = false;
            }
            
            
        }

        /// <summary>
        /// Prepares the language list of a single participant without any translation: every item
        /// gets the participant's current field values. It saves the object but does not commit, so
        /// the commit belongs to whatever session holds the object.
        /// </summary>
        public static void setInitLanguageParticipants(tblTeilnehmer p)
        {
                // Same flag as in the bulk routine. It stays on while fields are copied and is
                // cleared in finally even if Save throws.
                languageChoise.loadOriginalValues = true;
                try
                {
               
                    // Only a null languagesInformation triggers full initialisation here. Unlike
                    // the bulk routine, an existing empty list goes to the repair branch instead,
                    // where each of the four language checks finds zero matches and all four
                    // copies are appended.
                    if (p.languagesInformation == null )
                    {
                        // Builds four identical copies in the order German, French, Italian,
                        // English.
                        ParticipantsLanguages pl = new ParticipantsLanguages();
                        ParticipantsLanguageItems i = new ParticipantsLanguageItems();
                        i.language = languageChoise.languages.German;
                        i.NotizSonstiges =p.NotizSonstiges;
                        i.NotizExtension = p.NotizExtension;
                        i.Qualifikationen = p.Qualifikationen;
                        i.QualifikationenZusatz = p.QualifikationenZusatz;
                        pl.data.Add(i);
                        i = new ParticipantsLanguageItems();
                        i.language = languageChoise.languages.French;
                        i.NotizSonstiges = p.NotizSonstiges;
                        i.NotizExtension = p.NotizExtension;
                        i.Qualifikationen = p.Qualifikationen;
                        i.QualifikationenZusatz = p.QualifikationenZusatz;
                        pl.data.Add(i);
                        i = new ParticipantsLanguageItems();
                        i.language = languageChoise.languages.Italian;
                        i.NotizSonstiges = p.NotizSonstiges;
                        i.NotizExtension = p.NotizExtension;
                        i.Qualifikationen = p.Qualifikationen;
                        i.QualifikationenZusatz = p.QualifikationenZusatz;
                        pl.data.Add(i);
                        i = new ParticipantsLanguageItems();
                        i.language = languageChoise.languages.English;
                        i.NotizSonstiges = p.NotizSonstiges;
                        i.NotizExtension = p.NotizExtension;
                        i.Qualifikationen = p.Qualifikationen;
                        i.QualifikationenZusatz = p.QualifikationenZusatz;
                        pl.data.Add(i);
                        // After this branch the Count < 4 check still runs; it only adds items if
                        // getLanguages then reports fewer than four.
                        p.setINITLanguage(pl);
                        p.Save();
                    }
                    if (p.getLanguages.data.Count < 4 )
                    {
                        // Same gap filling as in the bulk routine: each language with no entry
                        // gets a copy of the current values, appended to nl in the order German,
                        // French, Italian, English.
                        ParticipantsLanguages nl = p.getLanguages;
                        if (p.getLanguages.data.Where(x => x.language == languageChoise.languages.German).Count() == 0)
                        {
                            ParticipantsLanguageItems i = new ParticipantsLanguageItems();
                            i.language = languageChoise.languages.German;
                            i.NotizSonstiges = p.NotizSonstiges;
                            i.NotizExtension = p.NotizExtension;
                            i.Qualifikationen = p.Qualifikationen;
                            i.QualifikationenZusatz = p.QualifikationenZusatz;
                            nl.data.Add(i);
                        }
                        if (p.getLanguages.data.Where(x => x.language == languageChoise.languages.French).Count() == 0)
                        {
                            ParticipantsLanguageItems i = new ParticipantsLanguageItems();
                            i.language = languageChoise.languages.French;
                            i.NotizSonstiges = p.NotizSonstiges;
                            i.NotizExtension = p.NotizExtension;
                            i.Qualifikationen = p.Qualifikationen;
                            i.QualifikationenZusatz = p.QualifikationenZusatz;
                            nl.data.Add(i);
                        }
                        if (p.getLanguages.data.Where(x => x.language == languageChoise.languages.Italian).Count() == 0)
                        {
                            ParticipantsLanguageItems i = new ParticipantsLanguageItems();
                            i.language = languageChoise.languages.Italian;
                            i.NotizSonstiges = p.NotizSonstiges;
                            i.NotizExtension = p.NotizExtension;
                            i.Qualifikationen = p.Qualifikationen;
                            i.QualifikationenZusatz = p.QualifikationenZusatz;
                            nl.data.Add(i);
                        }
                        if (p.getLanguages.data.Where(x => x.language == languageChoise.languages.English).Count() == 0)
                        {
                            ParticipantsLanguageItems i = new ParticipantsLanguageItems();
                            i.language = languageChoise.languages.English;
                            i.NotizSonstiges = p.NotizSonstiges;
                            i.NotizExtension = p.NotizExtension;
                            i.Qualifikationen = p.Qualifikationen;
                            i.QualifikationenZusatz = p.QualifikationenZusatz;
                            nl.data.Add(i);
                        }
                        if (p.getLanguages.data.Where(x => x.language == languageChoise.languages.English).Count() < 1)
                        {
                            ParticipantsLanguageItems i = p.getLanguages.data.Where(x => x.language == languageChoise.languages.English).FirstOrDefault();
                            i.NotizSonstiges = p.NotizSonstiges;
                            i.NotizExtension = p.NotizExtension;
                            i.Qualifikationen = p.Qualifikationen;
                            i.QualifikationenZusatz = p.QualifikationenZusatz;
                            nl.data.Add(i);
                        }
                        // The extended list is written back and saved; as above, nothing is
                        // committed in this method.
                        p.setINITLanguage(nl);
                        p.Save();
                    }
                

                }
                finally
                {
                    // Cleared whatever the outcome, so reads made after this method returns run
                    // with the flag off.
                    languageChoise.loadOriginalValues = false;
                }
            
        }

        /// <summary>
        /// Same procedure as setInitLanguageParticipants, applied to an AgendaEditorKurspool. The
        /// fields copied into each agendaLanguageItems are Content, Overview and Prerequisits, and
        /// the list is written through SetINITLanguage.
        /// </summary>
        public static void setInitLanguageSingleAgendaItemKurspool(AgendaEditorKurspool p)
        {
            // Set around all reads of Content, Overview and Prerequisits and reset in finally,
            // matching the participant routines.
            languageChoise.loadOriginalValues = true;
            try
            {

            // A null languagesInformation gets a fresh AgendaLanguages with one copy per language.
            // Nothing is translated, so all four items start with the same text.
            if (p.languagesInformation == null)
            {
                AgendaLanguages pl = new AgendaLanguages();
                agendaLanguageItems i = new agendaLanguageItems();
                i.language = languageChoise.languages.German;
                i.Content = p.Content ;
                i.Overview = p.Overview;
                i.Prerequisits =  p.Prerequisits;
                pl.data.Add(i);

                i = new agendaLanguageItems();
                i.language = languageChoise.languages.French;
                i.Content = p.Content;
                i.Overview = p.Overview;
                i.Prerequisits = p.Prerequisits;
                pl.data.Add(i);

                i = new agendaLanguageItems();
                i.language = languageChoise.languages.Italian;
                i.Content = p.Content;
                i.Overview = p.Overview;
                i.Prerequisits = p.Prerequisits;
                pl.data.Add(i);

                i = new agendaLanguageItems();
                i.language = languageChoise.languages.English;
                i.Content = p.Content;
                i.Overview = p.Overview;
                i.Prerequisits = p.Prerequisits;
                pl.data.Add(i);
               
                p.SetINITLanguage(pl);
                p.Save();
            }
            // For example, an item whose list holds only German has Count 1, so French, Italian
            // and English copies are appended, giving four. Entries already present keep their own
            // text.
            if (p.getLanguages.data.Count < 4)
            {
                AgendaLanguages nl = p.getLanguages;
                if (p.getLanguages.data.Where(x => x.language == languageChoise.languages.German).Count() == 0)
                {
                    agendaLanguageItems i = new agendaLanguageItems();
                    i.language = languageChoise.languages.German;
                    i.Content = p.Content;
                    i.Overview = p.Overview;
                    i.Prerequisits = p.Prerequisits;
                    nl.data.Add(i);
                }
                if (p.getLanguages.data.Where(x => x.language == languageChoise.languages.French).Count() == 0)
                {
                    agendaLanguageItems i = new agendaLanguageItems();
                    i.language = languageChoise.languages.French;
                    i.Content = p.Content;
                    i.Overview = p.Overview;
                    i.Prerequisits = p.Prerequisits;
                    nl.data.Add(i);
                }
                if (p.getLanguages.data.Where(x => x.language == languageChoise.languages.Italian).Count() == 0)
                {
                    agendaLanguageItems i = new agendaLanguageItems();
                    i.language = languageChoise.languages.Italian;
                    i.Content = p.Content;
                    i.Overview = p.Overview;
                    i.Prerequisits = p.Prerequisits;
                    nl.data.Add(i);
                }
                if (p.getLanguages.data.Where(x => x.language == languageChoise.languages.English).Count() == 0)
                {
                    agendaLanguageItems i = new agendaLanguageItems();
                    i.language = languageChoise.languages.English;
                    i.Content = p.Content;
                    i.Overview = p.Overview;
                    i.Prerequisits = p.Prerequisits;
                    nl.data.Add(i);
                }
                if (p.getLanguages.data.Where(x => x.language == languageChoise.languages.English).Count() < 1)
                {
                    agendaLanguageItems i = p.getLanguages.data.Where(x => x.language == languageChoise.languages.English).FirstOrDefault();
                    i.language = languageChoise.languages.English;
                    i.Content = p.Content;
                    i.Overview = p.Overview;
                    i.Prerequisits = p.Prerequisits;
                    nl.data.Add(i);
                }
                
                // Saved but not committed, like the participant variant.
                p.SetINITLanguage(nl);
                p.Save();
            }


            }
            finally
            {
                languageChoise.loadOriginalValues = false;
            }

        }

        /// <summary>
        /// Body matches setInitLanguageSingleAgendaItemKurspool step for step, for an
        /// AgendaEditorKursTimeline; keeping the two agenda routines in step needs the same edit in
        /// both.
        /// </summary>
        public static void setInitLanguageSingleAgendaItemTimeLine(AgendaEditorKursTimeline p)
        {
            languageChoise.loadOriginalValues = true;
            try
            {

            // Initialises a null list with four copies, German first and English last.
            if (p.languagesInformation == null)
            {
                AgendaLanguages pl = new AgendaLanguages();
                agendaLanguageItems i = new agendaLanguageItems();
                i.language = languageChoise.languages.German;
                i.Content = p.Content;
                i.Overview = p.Overview;
                i.Prerequisits = p.Prerequisits;
                pl.data.Add(i);

                i = new agendaLanguageItems();
                i.language = languageChoise.languages.French;
                i.Content = p.Content;
                i.Overview = p.Overview;
                i.Prerequisits = p.Prerequisits;
                pl.data.Add(i);

                i = new agendaLanguageItems();
                i.language = languageChoise.languages.Italian;
                i.Content = p.Content;
                i.Overview = p.Overview;
                i.Prerequisits = p.Prerequisits;
                pl.data.Add(i);

                i = new agendaLanguageItems();
                i.language = languageChoise.languages.English;
                i.Content = p.Content;
                i.Overview = p.Overview;
                i.Prerequisits = p.Prerequisits;
                pl.data.Add(i);

                p.SetINITLanguage(pl);
                p.Save();
            }
            // Fills gaps only while the list has fewer than four items; a four-item list is left
            // untouched even if a language appears twice.
            if (p.getLanguages.data.Count < 4)
            {
                AgendaLanguages nl = p.getLanguages;
                if (p.getLanguages.data.Where(x => x.language == languageChoise.languages.German).Count() == 0)
                {
                    agendaLanguageItems i = new agendaLanguageItems();
                    i.language = languageChoise.languages.German;
                    i.Content = p.Content;
                    i.Overview = p.Overview;
                    i.Prerequisits = p.Prerequisits;
                    nl.data.Add(i);
                }
                if (p.getLanguages.data.Where(x => x.language == languageChoise.languages.French).Count() == 0)
                {
                    agendaLanguageItems i = new agendaLanguageItems();
                    i.language = languageChoise.languages.French;
                    i.Content = p.Content;
                    i.Overview = p.Overview;
                    i.Prerequisits = p.Prerequisits;
                    nl.data.Add(i);
                }
                if (p.getLanguages.data.Where(x => x.language == languageChoise.languages.Italian).Count() == 0)
                {
                    agendaLanguageItems i = new agendaLanguageItems();
                    i.language = languageChoise.languages.Italian;
                    i.Content = p.Content;
                    i.Overview = p.Overview;
                    i.Prerequisits = p.Prerequisits;
                    nl.data.Add(i);
                }
                if (p.getLanguages.data.Where(x => x.language == languageChoise.languages.English).Count() == 0)
                {
                    agendaLanguageItems i = new agendaLanguageItems();
                    i.language = languageChoise.languages.English;
                    i.Content = p.Content;
                    i.Overview = p.Overview;
                    i.Prerequisits = p.Prerequisits;
                    nl.data.Add(i);
                }
                if (p.getLanguages.data.Where(x => x.language == languageChoise.languages.English).Count() < 1)
                {
                    agendaLanguageItems i = p.getLanguages.data.Where(x => x.language == languageChoise.languages.English).FirstOrDefault();
                    i.language = languageChoise.languages.English;
                    i.Content = p.Content;
                    i.Overview = p.Overview;
                    i.Prerequisits = p.Prerequisits;
                    nl.data.Add(i);
                }

                // Written back through SetINITLanguage and saved, without a commit.
                p.SetINITLanguage(nl);
                p.Save();
            }


            }
            finally
            {
                // Cleared in finally so that an exception from Save does not leave the flag set.
                languageChoise.loadOriginalValues = false;
            }

        }



    }
}
