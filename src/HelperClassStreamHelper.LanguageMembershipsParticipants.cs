/*
 * Fills per-language text sets on membership records (tblMitgliedschaft) and participant records
 * (tblTeilnehmer), with items for English, French and Italian plus one item holding the
 * untranslated values. Both methods set the shared languageChoise.loadOriginalValues flag for
 * their whole run. Each one walks its records through an XPO query on the caller's UnitOfWork and
 * commits after every record it changes. Membership records with no language data get machine
 * translations; their RTF remark is translated as HTML, and its images are put back afterwards.
 * Membership records with some but fewer than four items, and participant records with no language
 * information, get untranslated copies of their current fields.
 */
using DevExpress.Xpo;
using DevExpress.XtraRichEdit;
using Google.Apis.Services;
using Google.Apis.Translate.v2;
using Google.Cloud.Translation.V2;
using K3.classes;
using K3Daten.Interfaces;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Xml.Serialization;
using static K3Daten.TranslationStrings;
using static K3.classes.publicEnums;
using static K3Daten.StringAndMiscExtensions;

namespace K3Daten
{
    public partial class HelperClassStreamHelper
    {


        /// <summary>
        /// Each record is saved and committed on its own, so an exception part way leaves earlier
        /// records stored and later ones untouched. Per record and per target language, 14
        /// plain-text fields go through the TranslateOriginalTexts extension. The remark goes
        /// through one TranslateHtml request per language.
        /// </summary>
        public static void setInitLanguageMitgliedschaftAutoTranslate(UnitOfWork uow)
        {
            // The base address and the API key are read from the publicProperties singleton each
            // time this method runs, so the service uses whatever is configured there at that
            // moment.
            var service = new TranslateService(new BaseClientService.Initializer()
            {
                BaseUri = publicProperties.Instance().PropertiesClass.GoogleTranslateBasisAdresse,
                ApiKey = publicProperties.Instance().PropertiesClass.GoogleTranslateAPIKey,
            });

            // One client is shared by every record in the loop. It is used only for the remark
            // HTML; all other fields go through TranslateOriginalTexts.
            var client = new TranslationClientImpl(service);

            // The flag is process-wide and stays set for the whole loop, so every property read
            // while it is set uses original values. It is reset after the last record, and also
            // when a translation call or commit throws.
            languageChoise.loadOriginalValues = true;
            try
            {
            // The query has no filter, so every membership record is visited. Records that already
            // have full language data are passed over only by the two conditions below.
            XPQuery<tblMitgliedschaft> mitglieder = new XPQuery<tblMitgliedschaft>(uow);
            foreach (tblMitgliedschaft mitglied in mitglieder)
            {

                // isSet marks a record filled by the first branch in this pass. This keeps the
                // second branch from running on it again right after its commit.
                bool isSet = false;
                // The || short-circuits: when additionalPriceInformation is null, getLanguages is
                // not read at all. Otherwise a record whose LanguageData list is empty is treated
                // like one with nothing stored. The second branch counts
                // LanguageDataMitgliedschaften instead.
                if ((mitglied.additionalPriceInformation == null || mitglied.getLanguages.LanguageData.Count == 0))
                {
                    isSet = true;
                    // The new set is built from scratch from the record's current field values,
                    // and nothing already stored in its language data is read.
                    AdditionalPrices prices = new AdditionalPrices();
                   
                    #region englisch
                    tblMitgliedschaftLanguageItems e = new tblMitgliedschaftLanguageItems();
                    e.language = languageChoise.languages.en;
                    // Plain-text fields go through the TranslateOriginalTexts extension with a
                    // TranslatDestination target. The remark needs its own path below because it
                    // is stored as RTF.
                    e.Description = mitglied.Description.TranslateOriginalTexts(TranslatDestination.en);

                    // The RichEditDocumentServer converts between formats. Setting RtfText loads
                    // the document and reading HtmlText exports it as HTML; the reverse happens on
                    // the way back.
                    RichEditDocumentServer re = new RichEditDocumentServer();

                    re.RtfText = mitglied.Bemerkung;
                    Dictionary<string, string> imageForHTML = new Dictionary<string, string>();
                    // Image nodes are taken out of the HTML and collected in imageForHTML before
                    // translation. The dictionary filled here is the one that
                    // ReplaceFooWithImageNodes needs to put them back, so the two calls must share
                    // it.
                    string translatText = HTMLHelper.ReplaceAllImageNodes(re.HtmlText, out imageForHTML);

                    // TranslateHtml asks the Google Translate API to treat the text as HTML, so
                    // markup is kept and only text content is translated. No source language is
                    // passed, so the service detects it.
                    var ert = client.TranslateHtml(translatText, "en");

                    // Assigning HtmlText reloads the document from the translated HTML with the
                    // images restored. Reading RtfText next gives the translated remark back in
                    // the RTF form the record stores.
                    re.HtmlText = HTMLHelper.ReplaceFooWithImageNodes(ert.TranslatedText, imageForHTML);

                    e.Bemerkung = re.RtfText;

                    // The remaining plain-text fields are translated one call each with the same
                    // target: the report text block, tariff group and category, keywords, meta
                    // description, the four text blocks and the four multi-select lists.
                    e.ReportTextBaustein = mitglied.ReportTextBaustein.TranslateOriginalTexts(TranslatDestination.en);
                    e.TarifGruppe = mitglied.TarifGruppe.TranslateOriginalTexts(TranslatDestination.en);
                    e.TarifCategory = mitglied.TarifCategory.TranslateOriginalTexts(TranslatDestination.en);
                    e.Keywords = mitglied.Keywords.TranslateOriginalTexts(TranslatDestination.en);
                    e.MetaDescription = mitglied.MetaDescription.TranslateOriginalTexts(TranslatDestination.en);


                    e.Textbaustein1 = mitglied.TextBaustein1.TranslateOriginalTexts(TranslatDestination.en);
                    e.Textbaustein2 = mitglied.TextBaustein2.TranslateOriginalTexts(TranslatDestination.en);
                    e.Textbaustein3 = mitglied.TextBaustein3.TranslateOriginalTexts(TranslatDestination.en);
                    e.Textbaustein4 = mitglied.TextBaustein4.TranslateOriginalTexts(TranslatDestination.en);

                    e.multiSelectableItemsPrimary = mitglied.multiSelectableItemsPrimary.TranslateOriginalTexts(TranslatDestination.en);
                    e.multiSelectableItemsSecondary = mitglied.multiSelectableItemsSecondary.TranslateOriginalTexts(TranslatDestination.en);
                    e.multiSelectableItemsTertiary = mitglied.multiSelectableItemsTertiary.TranslateOriginalTexts(TranslatDestination.en);
                    e.multiSelectableItemsQuaternary = mitglied.multiSelectableItemsQuaternary.TranslateOriginalTexts(TranslatDestination.en);

                    // The English item goes into LanguageDataMitgliedschaften. French and Italian
                    // repeat the same steps with their own target, a fresh document server and a
                    // fresh image dictionary.
                    prices.LanguageDataMitgliedschaften.Add(e);
                    #endregion
                    #region französisch
                    tblMitgliedschaftLanguageItems f = new tblMitgliedschaftLanguageItems();
                    f.language = languageChoise.languages.fr;
                    f.Description = mitglied.Description.TranslateOriginalTexts(TranslatDestination.fr);

                    re = new RichEditDocumentServer();

                    // Bemerkung is loaded again from the record, so the French remark is
                    // translated from the original text and not from the English result.
                    re.RtfText = mitglied.Bemerkung;
                    imageForHTML = new Dictionary<string, string>();
                    translatText = HTMLHelper.ReplaceAllImageNodes(re.HtmlText, out imageForHTML);

                    var frt = client.TranslateHtml(translatText, "fr");

                    re.HtmlText = HTMLHelper.ReplaceFooWithImageNodes(frt.TranslatedText, imageForHTML);

                    f.Bemerkung = re.RtfText;

                    f.ReportTextBaustein = mitglied.ReportTextBaustein.TranslateOriginalTexts(TranslatDestination.fr);
                    f.TarifGruppe = mitglied.TarifGruppe.TranslateOriginalTexts(TranslatDestination.fr);
                    f.TarifCategory = mitglied.TarifCategory.TranslateOriginalTexts(TranslatDestination.fr);
                    f.Keywords = mitglied.Keywords.TranslateOriginalTexts(TranslatDestination.fr);
                    f.MetaDescription = mitglied.MetaDescription.TranslateOriginalTexts(TranslatDestination.fr);

                    f.Textbaustein1 = mitglied.TextBaustein1.TranslateOriginalTexts(TranslatDestination.fr);
                    f.Textbaustein2 = mitglied.TextBaustein2.TranslateOriginalTexts(TranslatDestination.fr);
                    f.Textbaustein3 = mitglied.TextBaustein3.TranslateOriginalTexts(TranslatDestination.fr);
                    f.Textbaustein4 = mitglied.TextBaustein4.TranslateOriginalTexts(TranslatDestination.fr);


                    f.multiSelectableItemsPrimary = mitglied.multiSelectableItemsPrimary.TranslateOriginalTexts(TranslatDestination.fr);
                    f.multiSelectableItemsSecondary = mitglied.multiSelectableItemsSecondary.TranslateOriginalTexts(TranslatDestination.fr);
                    f.multiSelectableItemsTertiary = mitglied.multiSelectableItemsTertiary.TranslateOriginalTexts(TranslatDestination.fr);
                    f.multiSelectableItemsQuaternary = mitglied.multiSelectableItemsQuaternary.TranslateOriginalTexts(TranslatDestination.fr);

                    prices.LanguageDataMitgliedschaften.Add(f);
                    #endregion



                    #region italienisch
                    // Italian repeats the same steps with target it. If a request here throws, the
                    // English and French calls for this record have already been made, but nothing
                    // of this record is saved, because Save comes only after all items are built.
                    tblMitgliedschaftLanguageItems i = new tblMitgliedschaftLanguageItems();
                    i.language = languageChoise.languages.it;
                    i.Description = mitglied.Description.TranslateOriginalTexts(TranslatDestination.it);

                    re = new RichEditDocumentServer();

                    re.RtfText = mitglied.Bemerkung;
                    imageForHTML = new Dictionary<string, string>();
                    translatText = HTMLHelper.ReplaceAllImageNodes(re.HtmlText, out imageForHTML);

                    var itrt = client.TranslateHtml(translatText, "it");

                    re.HtmlText = HTMLHelper.ReplaceFooWithImageNodes(itrt.TranslatedText, imageForHTML);

                    i.Bemerkung = re.RtfText;
                    
                    i.ReportTextBaustein = mitglied.ReportTextBaustein.TranslateOriginalTexts(TranslatDestination.it);
                    i.TarifGruppe = mitglied.TarifGruppe.TranslateOriginalTexts(TranslatDestination.it);
                    i.TarifCategory = mitglied.TarifCategory.TranslateOriginalTexts(TranslatDestination.it);
                    i.Keywords = mitglied.Keywords.TranslateOriginalTexts(TranslatDestination.it);
                    i.MetaDescription = mitglied.MetaDescription.TranslateOriginalTexts(TranslatDestination.it);

                    i.Textbaustein1 = mitglied.TextBaustein1.TranslateOriginalTexts(TranslatDestination.it);
                    i.Textbaustein2 = mitglied.TextBaustein2.TranslateOriginalTexts(TranslatDestination.it);
                    i.Textbaustein3 = mitglied.TextBaustein3.TranslateOriginalTexts(TranslatDestination.it);
                    i.Textbaustein4 = mitglied.TextBaustein4.TranslateOriginalTexts(TranslatDestination.it);

                    i.multiSelectableItemsPrimary = mitglied.multiSelectableItemsPrimary.TranslateOriginalTexts(TranslatDestination.it);
                    i.multiSelectableItemsSecondary = mitglied.multiSelectableItemsSecondary.TranslateOriginalTexts(TranslatDestination.it);
                    i.multiSelectableItemsTertiary = mitglied.multiSelectableItemsTertiary.TranslateOriginalTexts(TranslatDestination.it);
                    i.multiSelectableItemsQuaternary = mitglied.multiSelectableItemsQuaternary.TranslateOriginalTexts(TranslatDestination.it);

                    prices.LanguageDataMitgliedschaften.Add(i);
                    #endregion


                    #region initLanguage
                    // The fourth item holds the record's current values untranslated, so the
                    // original texts are kept next to the three translations.
                    tblMitgliedschaftLanguageItems m = new tblMitgliedschaftLanguageItems();
                    m.Description = mitglied.Description;
                    m.Bemerkung = mitglied.Bemerkung;
                    m.ReportTextBaustein = mitglied.ReportTextBaustein;
                    m.TarifGruppe = mitglied.TarifGruppe;
                    m.TarifCategory = mitglied.TarifCategory;
                    m.Keywords = mitglied.Keywords;
                    m.MetaDescription = mitglied.MetaDescription;


                    m.Textbaustein1 = mitglied.TextBaustein1;
                    m.Textbaustein2 = mitglied.TextBaustein2;
                    m.Textbaustein3 = mitglied.TextBaustein3;
                    m.Textbaustein4 = mitglied.TextBaustein4;

                    m.multiSelectableItemsPrimary = mitglied.multiSelectableItemsPrimary;
                    m.multiSelectableItemsSecondary = mitglied.multiSelectableItemsSecondary;
                    m.multiSelectableItemsTertiary = mitglied.multiSelectableItemsTertiary;
                    m.multiSelectableItemsQuaternary = mitglied.multiSelectableItemsQuaternary;

                    prices.LanguageDataMitgliedschaften.Add(m);
                    #endregion
                    // setINITLanguage hands the assembled set to the record. Save marks the record
                    // in the unit of work, and CommitChanges writes it at once, one commit per
                    // record.
                    mitglied.setINITLanguage(prices);
                  
                    mitglied.Save();
                    uow.CommitChanges();
                }



                // Four is the full set: en, fr, it and initial. A record with fewer gets only its
                // missing languages here. Example: a record holding en and initial has a count of
                // 2, so fr and it are appended below and the existing two are kept.
                if ((mitglied.getLanguages.LanguageDataMitgliedschaften.Count) < 4 && isSet == false)
                {
                    // The set returned by getLanguages is extended rather than rebuilt, so items
                    // already in it, including earlier translations, are kept.
                    AdditionalPrices prices = mitglied.getLanguages;

                    // A missing language is filled with an untranslated copy of the record's
                    // current values. The translation client is not used anywhere in this branch.
                    if(mitglied.getLanguages.LanguageDataMitgliedschaften.Where(x => x.language == languageChoise.languages.en).Count() == 0)
                    {
                        tblMitgliedschaftLanguageItems en = new tblMitgliedschaftLanguageItems();
                        en.language = languageChoise.languages.en;
                        en.Description = mitglied.Description;
                        en.Bemerkung = mitglied.Bemerkung;
                        en.ReportTextBaustein = mitglied.ReportTextBaustein;
                        en.TarifGruppe = mitglied.TarifGruppe;
                        en.TarifCategory = mitglied.TarifCategory;
                        en.Keywords = mitglied.Keywords;
                        en.MetaDescription = mitglied.MetaDescription;

                        en.Textbaustein1 = mitglied.TextBaustein1;
                        en.Textbaustein2 = mitglied.TextBaustein2;
                        en.Textbaustein3 = mitglied.TextBaustein3;
                        en.Textbaustein4 = mitglied.TextBaustein4;

                        en.multiSelectableItemsPrimary = mitglied.multiSelectableItemsPrimary;
                        en.multiSelectableItemsSecondary = mitglied.multiSelectableItemsSecondary;
                        en.multiSelectableItemsTertiary = mitglied.multiSelectableItemsTertiary;
                        en.multiSelectableItemsQuaternary = mitglied.multiSelectableItemsQuaternary;
                        prices.LanguageDataMitgliedschaften.Add(en);
                    }
                    if(mitglied.getLanguages.LanguageDataMitgliedschaften.Where(x => x.language == languageChoise.languages.fr).Count() == 0)
                    {
                        tblMitgliedschaftLanguageItems fr = new tblMitgliedschaftLanguageItems();
                        fr.language = languageChoise.languages.fr;
                        fr.Description = mitglied.Description;
                        fr.Bemerkung = mitglied.Bemerkung;
                        fr.ReportTextBaustein = mitglied.ReportTextBaustein;
                        fr.TarifGruppe = mitglied.TarifGruppe;
                        fr.TarifCategory = mitglied.TarifCategory;
                        fr.Keywords = mitglied.Keywords;
                        fr.MetaDescription = mitglied.MetaDescription;

                        fr.Textbaustein1 = mitglied.TextBaustein1;
                        fr.Textbaustein2 = mitglied.TextBaustein2;
                        fr.Textbaustein3 = mitglied.TextBaustein3;
                        fr.Textbaustein4 = mitglied.TextBaustein4;

                        fr.multiSelectableItemsPrimary = mitglied.multiSelectableItemsPrimary;
                        fr.multiSelectableItemsSecondary = mitglied.multiSelectableItemsSecondary;
                        fr.multiSelectableItemsTertiary = mitglied.multiSelectableItemsTertiary;
                        fr.multiSelectableItemsQuaternary = mitglied.multiSelectableItemsQuaternary;

                        prices.LanguageDataMitgliedschaften.Add(fr);
                    }
                    if(mitglied.getLanguages.LanguageDataMitgliedschaften.Where(x => x.language == languageChoise.languages.it).Count() == 0)
                    {
                        tblMitgliedschaftLanguageItems it = new tblMitgliedschaftLanguageItems();
                        it.language = languageChoise.languages.it;
                        it.Description = mitglied.Description;
                        it.Bemerkung = mitglied.Bemerkung;
                        it.ReportTextBaustein = mitglied.ReportTextBaustein;
                        it.TarifGruppe = mitglied.TarifGruppe;
                        it.TarifCategory = mitglied.TarifCategory;
                        it.Keywords = mitglied.Keywords;
                        it.MetaDescription = mitglied.MetaDescription;

                        it.Textbaustein1 = mitglied.TextBaustein1;
                        it.Textbaustein2 = mitglied.TextBaustein2;
                        it.Textbaustein3 = mitglied.TextBaustein3;
                        it.Textbaustein4 = mitglied.TextBaustein4;
                        it.multiSelectableItemsPrimary = mitglied.multiSelectableItemsPrimary;
                        it.multiSelectableItemsSecondary = mitglied.multiSelectableItemsSecondary;
                        it.multiSelectableItemsTertiary = mitglied.multiSelectableItemsTertiary;
                        it.multiSelectableItemsQuaternary = mitglied.multiSelectableItemsQuaternary;
                        prices.LanguageDataMitgliedschaften.Add(it);
                    }
                    // The initial item is added with the same copied values when none exists.
                    if(mitglied.getLanguages.LanguageDataMitgliedschaften.Where(x => x.language == languageChoise.languages.initial).Count() == 0)
                    {

                        tblMitgliedschaftLanguageItems initLang = new tblMitgliedschaftLanguageItems();
                        initLang.language = languageChoise.languages.initial;
                        initLang.Description = mitglied.Description;
                        initLang.Bemerkung = mitglied.Bemerkung;
                        initLang.ReportTextBaustein = mitglied.ReportTextBaustein;
                        initLang.TarifGruppe = mitglied.TarifGruppe;
                        initLang.TarifCategory = mitglied.TarifCategory;
                        initLang.Keywords = mitglied.Keywords;
                        initLang.MetaDescription = mitglied.MetaDescription;

                        initLang.Textbaustein1 = mitglied.TextBaustein1;
                        initLang.Textbaustein2 = mitglied.TextBaustein2;
                        initLang.Textbaustein3 = mitglied.TextBaustein3;
                        initLang.Textbaustein4 = mitglied.TextBaustein4;

                        initLang.multiSelectableItemsPrimary = mitglied.multiSelectableItemsPrimary;
                        initLang.multiSelectableItemsSecondary = mitglied.multiSelectableItemsSecondary;
                        initLang.multiSelectableItemsTertiary = mitglied.multiSelectableItemsTertiary;
                        initLang.multiSelectableItemsQuaternary = mitglied.multiSelectableItemsQuaternary;

                        prices.LanguageDataMitgliedschaften.Add(initLang);
                    }
                    

                    // When exactly one initial item is found, its fields are overwritten with the
                    // record's current values, so that item follows the latest original text even
                    // if it existed before. When two or more initial items exist, all of them are
                    // left unchanged.
                    if (mitglied.getLanguages.LanguageDataMitgliedschaften.Where(x => x.language == languageChoise.languages.initial).Count() == 1)
                    {
                        // FirstOrDefault returns the single match that the count above just
                        // confirmed.
                        var init = mitglied.getLanguages.LanguageDataMitgliedschaften.Where(x => x.language == languageChoise.languages.initial).FirstOrDefault();
                        init.language = languageChoise.languages.initial;
                        init.Description = mitglied.Description;
                        init.Bemerkung = mitglied.Bemerkung;
                        init.ReportTextBaustein = mitglied.ReportTextBaustein;
                        init.TarifGruppe = mitglied.TarifGruppe;
                        init.TarifCategory = mitglied.TarifCategory;
                        init.Keywords = mitglied.Keywords;
                        init.MetaDescription = mitglied.MetaDescription;

                        init.Textbaustein1 = mitglied.TextBaustein1;
                        init.Textbaustein2 = mitglied.TextBaustein2;
                        init.Textbaustein3 = mitglied.TextBaustein3;
                        init.Textbaustein4 = mitglied.TextBaustein4;

                        init.multiSelectableItemsPrimary = mitglied.multiSelectableItemsPrimary;
                        init.multiSelectableItemsSecondary = mitglied.multiSelectableItemsSecondary;
                        init.multiSelectableItemsTertiary = mitglied.multiSelectableItemsTertiary;
                        init.multiSelectableItemsQuaternary = mitglied.multiSelectableItemsQuaternary;

                    }

                    // The extended set is handed back through setINITLanguage, and then this
                    // record alone is saved and committed.
                    mitglied.setINITLanguage(prices);
                    mitglied.Save();
                    uow.CommitChanges();
                }
                
            }
            }
            finally
            {
                languageChoise.loadOriginalValues = false;
            }


        }


        /// <summary>
        /// Participant records carry four text fields per language and get no machine translation:
        /// each language item starts as a copy of the record's current values.
        /// </summary>
        public static void setInitLanguageParticipants(UnitOfWork uow)
        {
            // The flag stays set for the whole loop and is reset after it ends, also when an
            // exception stops it part way.
            languageChoise.loadOriginalValues = true;
            try
            {
            // Only participants whose languagesInformation is null are selected. Records that
            // already hold any language information are not visited by this method at all.
            XPQuery<tblTeilnehmer> teilnehmer = new XPQuery<tblTeilnehmer>(uow);
            var teletems = from x in teilnehmer 
                           where x.languagesInformation == null 
                           select x;
            
            foreach (tblTeilnehmer mitglied in teletems)
            {

                bool isSet = false;
                
                // Records selected by the query have a null languagesInformation, so they take
                // this branch and receive a full set of four items.
                if (mitglied.languagesInformation == null)
                {
                    isSet = true;
                    ParticipantsLanguages prices = new ParticipantsLanguages();

                    // Items for en, fr, it and initial each copy NotizSonstiges, NotizExtension,
                    // Qualifikationen and QualifikationenZusatz unchanged.
                    ParticipantsLanguageItems e = new ParticipantsLanguageItems();
                    e.language = languageChoise.languages.en;
                    e.NotizSonstiges = mitglied.NotizSonstiges;
                    e.NotizExtension = mitglied.NotizExtension;
                    e.Qualifikationen = mitglied.Qualifikationen;
                    e.QualifikationenZusatz = mitglied.QualifikationenZusatz;
                    prices.data.Add(e);
                    ParticipantsLanguageItems f = new ParticipantsLanguageItems();
                    f.language = languageChoise.languages.fr;
                    f.NotizSonstiges = mitglied.NotizSonstiges;
                    f.NotizExtension = mitglied.NotizExtension;
                    f.Qualifikationen = mitglied.Qualifikationen;
                    f.QualifikationenZusatz = mitglied.QualifikationenZusatz;
                    prices.data.Add(f);
                    ParticipantsLanguageItems i = new ParticipantsLanguageItems();
                    i.language = languageChoise.languages.it;
                    i.NotizSonstiges = mitglied.NotizSonstiges;
                    i.NotizExtension = mitglied.NotizExtension;
                    i.Qualifikationen = mitglied.Qualifikationen;
                    i.QualifikationenZusatz = mitglied.QualifikationenZusatz;
                    prices.data.Add(i);

                    ParticipantsLanguageItems initLang = new ParticipantsLanguageItems();
                    initLang.language = languageChoise.languages.initial;
                    initLang.NotizSonstiges = mitglied.NotizSonstiges;
                    initLang.NotizExtension = mitglied.NotizExtension;
                    initLang.Qualifikationen = mitglied.Qualifikationen;
                    initLang.QualifikationenZusatz = mitglied.QualifikationenZusatz;
                    prices.data.Add(initLang);
                    
                    // Each participant is stored and committed on its own, so an exception later
                    // in the loop leaves earlier participants saved.
                    mitglied.setINITLanguage(prices);
                    mitglied.Save();
                    uow.CommitChanges();
                }



                // The rule is the same as for memberships: fewer than four items means some of en,
                // fr, it and initial are missing. Because the first branch sets isSet, this branch
                // runs only when languagesInformation was already non-null at the check above.
                if ((mitglied.getLanguages.data.Count) < 4 && isSet == false)
                {
                    ParticipantsLanguages prices = mitglied.getLanguages;

                    // Each missing language gets a copy of the four fields, and languages already
                    // present are left as they are. Example: data holding en, fr and it has a
                    // count of 3, so only an initial item is appended.
                    if (mitglied.getLanguages.data.Where(x => x.language == languageChoise.languages.en).Count() == 0)
                    {
                        ParticipantsLanguageItems en = new ParticipantsLanguageItems();
                        en.language = languageChoise.languages.en;
                        en.NotizSonstiges = mitglied.NotizSonstiges;
                        en.NotizExtension = mitglied.NotizExtension;
                        en.Qualifikationen = mitglied.Qualifikationen;
                        en.QualifikationenZusatz = mitglied.QualifikationenZusatz;
                        prices.data.Add(en);
                    }
                    if (mitglied.getLanguages.data.Where(x => x.language == languageChoise.languages.fr).Count() == 0)
                    {
                        ParticipantsLanguageItems fr = new ParticipantsLanguageItems();
                        fr.language = languageChoise.languages.fr;
                        fr.NotizSonstiges = mitglied.NotizSonstiges;
                        fr.NotizExtension = mitglied.NotizExtension;
                        fr.Qualifikationen = mitglied.Qualifikationen;
                        fr.QualifikationenZusatz = mitglied.QualifikationenZusatz;
                        prices.data.Add(fr);
                    }
                    if (mitglied.getLanguages.data.Where(x => x.language == languageChoise.languages.it).Count() == 0)
                    {
                        ParticipantsLanguageItems it = new ParticipantsLanguageItems();
                        it.language = languageChoise.languages.it;
                        it.NotizSonstiges = mitglied.NotizSonstiges;
                        it.NotizExtension = mitglied.NotizExtension;
                        it.Qualifikationen = mitglied.Qualifikationen;
                        it.QualifikationenZusatz = mitglied.QualifikationenZusatz;
                        prices.data.Add(it);
                    }
                    // The initial item is appended with the same copied values when none exists
                    // yet.
                    if (mitglied.getLanguages.data.Where(x => x.language == languageChoise.languages.initial).Count() == 0)
                    {
                        ParticipantsLanguageItems initLang = new ParticipantsLanguageItems();
                        initLang.language = languageChoise.languages.initial;
                        initLang.NotizSonstiges = mitglied.NotizSonstiges;
                        initLang.NotizExtension = mitglied.NotizExtension;
                        initLang.Qualifikationen = mitglied.Qualifikationen;
                        initLang.QualifikationenZusatz = mitglied.QualifikationenZusatz;
                        prices.data.Add(initLang);
                    }
                    if (mitglied.getLanguages.data.Where(x => x.language == languageChoise.languages.initial).Count() < 1)
                    {
                        var item = mitglied.getLanguages.data.Where(x => x.language == languageChoise.languages.initial).FirstOrDefault();
                        item.language = languageChoise.languages.initial;
                        item.NotizSonstiges = mitglied.NotizSonstiges;
                        item.NotizExtension = mitglied.NotizExtension;
                        item.Qualifikationen = mitglied.Qualifikationen;
                        item.QualifikationenZusatz = mitglied.QualifikationenZusatz;
                        prices.data.Add(item);
                    }


                    // The extended set is passed back through setINITLanguage, and this
                    // participant is then saved and committed.
                    mitglied.setINITLanguage(prices);
                    mitglied.Save();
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
