/*
 * Fills in per-language text entries (en, fr, it, de) for every tblCoursGroupingDetailed and
 * tblCourseCategory record reachable through a given UnitOfWork. Two methods copy the record's own
 * descriptive fields into each language entry unchanged. The third does the same for categories
 * but sends the English, French and Italian entries through Google Translate first. All three
 * raise the shared static languageChoise.loadOriginalValues flag for the whole run and lower it in
 * a finally block. Each changed record is saved and committed on its own, so a failure part way
 * leaves the records handled before it stored.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Xpo;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using K3;
using K3.classes;
using KursOrganizer.modules.cheksender;
using KursOrganizer.modules.dozent;
using KursOrganizer.modules.dozent.dozentWeb.dozentPartner;
using KursOrganizer.tools.course;
using Login;
using Newtonsoft.Json;
using Google.Cloud.Translation.V2;
using DevExpress.XtraRichEdit;
using Google.Apis.Services;
using Google.Apis.Translate.v2;


namespace K3Daten
{
  public partial class HelperClassStreamHelper
  {
    /// <summary>
    /// Walks every detailed course grouping and makes sure its language list holds entries for en,
    /// fr, it and de, each a plain copy of the grouping's own fields. Records with no language data
    /// get a fresh list of four. Records with fewer than four entries get only the missing
    /// languages appended. The caller supplies the UnitOfWork, and this method commits it once per
    /// changed record.
    /// </summary>
    public static void setInitLanguageBasisGroupsCourseDetailedGroup(UnitOfWork uow)
    {
      // SET LANGUAGEINFORMATION
      languageChoise.loadOriginalValues = true;
      // The flag set just above is static and shared, so the finally block lowers it again even
      // when a query, Save or CommitChanges throws.
      try
      {
      // XPQuery runs against the caller's UnitOfWork, so the Save and CommitChanges calls below
      // persist through that same session.
      XPQuery<tblCoursGroupingDetailed> groups = new XPQuery<tblCoursGroupingDetailed>(uow);
      foreach (var group in groups)
      {
        // Marks records built from scratch in this pass, so the fill-in branch further down skips
        // them even though it tests the same list.
        bool isSetOriginalJSON = false;
        // A null languagesInformation means the record has no language data at all. For example, a
        // grouping with none gets four entries, in the order en, fr, it, de, all holding identical
        // copies of additionalInformation, Beschreibung, BeschreibungsTextFormatiert, Keywords,
        // MetaDescription and videoHeadline.
        if (group.languagesInformation == null)
        {
          isSetOriginalJSON = true;
          basisGruppenLanguages b = new basisGruppenLanguages();
          basisGruppenLanguageItem d = new basisGruppenLanguageItem()
          {
            language = languageChoise.languages.en,
            additionalInformation = group.additionalInformation,
            Beschreibung = group.Beschreibung,
            BeschreibungsTextFormatiert = group.BeschreibungsTextFormatiert,
            Keywords = group.Keywords,
            MetaDescription = @group.MetaDescription,
            videoHeadline = @group.videoHeadline
          };
          b.data.Add(d);

          d = new basisGruppenLanguageItem()
          {
            language = languageChoise.languages.fr,
            additionalInformation = group.additionalInformation,
            Beschreibung = group.Beschreibung,
            BeschreibungsTextFormatiert = group.BeschreibungsTextFormatiert,
            Keywords = group.Keywords,
            MetaDescription = @group.MetaDescription,
            videoHeadline = @group.videoHeadline
          };
          b.data.Add(d);

          d = new basisGruppenLanguageItem()
          {
            language = languageChoise.languages.it,
            additionalInformation = group.additionalInformation,
            Beschreibung = group.Beschreibung,
            BeschreibungsTextFormatiert = group.BeschreibungsTextFormatiert,
            Keywords = group.Keywords,
            MetaDescription = @group.MetaDescription,
            videoHeadline = @group.videoHeadline
          };
          b.data.Add(d);

          d = new basisGruppenLanguageItem()
          {
            language = languageChoise.languages.de,
            additionalInformation = group.additionalInformation,
            Beschreibung = group.Beschreibung,
            BeschreibungsTextFormatiert = group.BeschreibungsTextFormatiert,
            Keywords = group.Keywords,
            MetaDescription = @group.MetaDescription,
            videoHeadline = @group.videoHeadline
          };
          b.data.Add(d);

          // The finished list goes to setINITLanguage before Save, and the commit follows right
          // away, so this record is stored before the next one is read.
          group.setINITLanguage(b);
          group.Save();
          uow.CommitChanges();
        }
        // Only partly filled lists are touched. For example, a list holding en and de (count 2)
        // gains fr and then it, ending with four entries. A list with four or more entries is left
        // as it is, whatever languages it holds.
        if (group.getLanguages.data.Count < 4 && !isSetOriginalJSON)
        {
          // New entries are appended to l, while each check below reads group.getLanguages again
          // to test whether a language is already present.
          basisGruppenLanguages l = group.getLanguages;

          // Each of the four checks adds a language only when no entry with that code exists, so
          // entries already there keep their content and are never overwritten with the record's
          // fields.
          if (group.getLanguages.data.Where(x => x.language == languageChoise.languages.en).Count() == 0)
          {
            var en = new basisGruppenLanguageItem()
            {
              language = languageChoise.languages.en,
              additionalInformation = group.additionalInformation,
              Beschreibung = group.Beschreibung,
              BeschreibungsTextFormatiert = group.BeschreibungsTextFormatiert,
              Keywords = group.Keywords,
              MetaDescription = group.MetaDescription,
              videoHeadline = group.videoHeadline
            };
            l.data.Add(en);
          }

          if (group.getLanguages.data.Where(x => x.language == languageChoise.languages.fr).Count() == 0)
          {
            var fr = new basisGruppenLanguageItem()
            {
              language = languageChoise.languages.fr,
              additionalInformation = group.additionalInformation,
              Beschreibung = group.Beschreibung,
              BeschreibungsTextFormatiert = group.BeschreibungsTextFormatiert,
              Keywords = group.Keywords,
              MetaDescription = group.MetaDescription,
              videoHeadline = group.videoHeadline
            };
            l.data.Add(fr);
          }

          if (group.getLanguages.data.Where(x => x.language == languageChoise.languages.it).Count() == 0)
          {
            var it = new basisGruppenLanguageItem()
            {
              language = languageChoise.languages.it,
              additionalInformation = group.additionalInformation,
              Beschreibung = group.Beschreibung,
              BeschreibungsTextFormatiert = group.BeschreibungsTextFormatiert,
              Keywords = group.Keywords,
              MetaDescription = group.MetaDescription,
              videoHeadline = group.videoHeadline
            };
            l.data.Add(it);
          }

          if (group.getLanguages.data.Where(x => x.language == languageChoise.languages.de).Count() == 0)
          {
            var de = new basisGruppenLanguageItem()
            {
              language = languageChoise.languages.de,
              additionalInformation = group.additionalInformation,
              Beschreibung = group.Beschreibung,
              BeschreibungsTextFormatiert = group.BeschreibungsTextFormatiert,
              Keywords = group.Keywords,
              MetaDescription = group.MetaDescription,
              videoHeadline = group.videoHeadline
            };
            l.data.Add(de);
          }

          if (group.getLanguages.data.Where(x => x.language == languageChoise.languages.de).Count() < 1)
          {
            var de = group.getLanguages.data.Where(x => x.language == languageChoise.languages.de).FirstOrDefault();
            de.language = languageChoise.languages.de;
            de.additionalInformation = group.additionalInformation;
            de.Beschreibung = group.Beschreibung;
            de.BeschreibungsTextFormatiert = group.BeschreibungsTextFormatiert;
            de.Keywords = group.Keywords;
            de.MetaDescription = group.MetaDescription;
            de.videoHeadline = group.videoHeadline;
            l.data.Add(de);
          }

          // The extended list is written back the same way as in the first branch:
          // setINITLanguage, then Save, then an immediate commit for this record.
          group.setINITLanguage(l);
          group.Save();
          uow.CommitChanges();
        }
      }
      }
      finally
      {
          // Lowering the flag here restores the shared state for any code that runs after this
          // method, whether the loop finished or threw.
          languageChoise.loadOriginalValues = false;
      }
    }

    /// <summary>
    /// Applies the same two-step pass to course categories (tblCourseCategory). A category with no
    /// language data gets four copied entries. A category with fewer than four gets the missing en,
    /// fr, it or de entries appended. Untranslated copies of the category's fields are used
    /// throughout, and the caller's UnitOfWork is committed once per changed category.
    /// </summary>
    public static void setInitLanguageBasisGroupsKursCategory(UnitOfWork uow)
    {
      // SET LANGUAGEINFORMATION
      languageChoise.loadOriginalValues = true;
      try
      {
      // The loop variable is named group here too, but these are category records, read through
      // the caller's session.
      XPQuery<tblCourseCategory> groups = new XPQuery<tblCourseCategory>(uow);
      foreach (var group in groups)
      {
        bool isSetOriginalJSON = false;
        // As with groupings, only a null languagesInformation triggers a full rebuild. An existing
        // but empty list is left to the fill-in branch below, where its count of 0 is under 4.
        if (group.languagesInformation == null)
        {
          isSetOriginalJSON = true;
          basisGruppenLanguages b = new basisGruppenLanguages();
          basisGruppenLanguageItem d = new basisGruppenLanguageItem()
          {
            language = languageChoise.languages.en,
            additionalInformation = group.additionalInformation,
            Beschreibung = group.Beschreibung,
            BeschreibungsTextFormatiert = group.BeschreibungsTextFormatiert,
            Keywords = group.Keywords,
            MetaDescription = @group.MetaDescription,
            videoHeadline = @group.videoHeadline
          };
          b.data.Add(d);

          d = new basisGruppenLanguageItem()
          {
            language = languageChoise.languages.fr,
            additionalInformation = group.additionalInformation,
            Beschreibung = group.Beschreibung,
            BeschreibungsTextFormatiert = group.BeschreibungsTextFormatiert,
            Keywords = group.Keywords,
            MetaDescription = @group.MetaDescription,
            videoHeadline = @group.videoHeadline
          };
          b.data.Add(d);

          d = new basisGruppenLanguageItem()
          {
            language = languageChoise.languages.it,
            additionalInformation = group.additionalInformation,
            Beschreibung = group.Beschreibung,
            BeschreibungsTextFormatiert = group.BeschreibungsTextFormatiert,
            Keywords = group.Keywords,
            MetaDescription = @group.MetaDescription,
            videoHeadline = @group.videoHeadline
          };
          b.data.Add(d);

          d = new basisGruppenLanguageItem()
          {
            language = languageChoise.languages.de,
            additionalInformation = group.additionalInformation,
            Beschreibung = group.Beschreibung,
            BeschreibungsTextFormatiert = group.BeschreibungsTextFormatiert,
            Keywords = group.Keywords,
            MetaDescription = @group.MetaDescription,
            videoHeadline = @group.videoHeadline
          };
          b.data.Add(d);

          group.setINITLanguage(b);
          group.Save();
          uow.CommitChanges();
        }
        // The flag keeps a category built a moment ago out of this branch. Otherwise, a category
        // with, say, only en and fr (count 2) gets it and de appended.
        if (group.getLanguages.data.Count < 4 && !isSetOriginalJSON)
        {
          basisGruppenLanguages l = group.getLanguages;

          // Each presence check looks for the language code alone, so an existing entry with that
          // code counts as present no matter what its fields contain.
          if (group.getLanguages.data.Where(x => x.language == languageChoise.languages.en).Count() == 0)
          {
            var en = new basisGruppenLanguageItem()
            {
              language = languageChoise.languages.en,
              additionalInformation = group.additionalInformation,
              Beschreibung = group.Beschreibung,
              BeschreibungsTextFormatiert = group.BeschreibungsTextFormatiert,
              Keywords = group.Keywords,
              MetaDescription = group.MetaDescription,
              videoHeadline = group.videoHeadline
            };
            l.data.Add(en);
          }

          if (group.getLanguages.data.Where(x => x.language == languageChoise.languages.fr).Count() == 0)
          {
            var fr = new basisGruppenLanguageItem()
            {
              language = languageChoise.languages.fr,
              additionalInformation = group.additionalInformation,
              Beschreibung = group.Beschreibung,
              BeschreibungsTextFormatiert = group.BeschreibungsTextFormatiert,
              Keywords = group.Keywords,
              MetaDescription = group.MetaDescription,
              videoHeadline = group.videoHeadline
            };
            l.data.Add(fr);
          }

          if (group.getLanguages.data.Where(x => x.language == languageChoise.languages.it).Count() == 0)
          {
            var it = new basisGruppenLanguageItem()
            {
              language = languageChoise.languages.it,
              additionalInformation = group.additionalInformation,
              Beschreibung = group.Beschreibung,
              BeschreibungsTextFormatiert = group.BeschreibungsTextFormatiert,
              Keywords = group.Keywords,
              MetaDescription = group.MetaDescription,
              videoHeadline = group.videoHeadline
            };
            l.data.Add(it);
          }


          if (group.getLanguages.data.Where(x => x.language == languageChoise.languages.de).Count() == 0)
          {
            var de = new basisGruppenLanguageItem()
            {
              language = languageChoise.languages.de,
              additionalInformation = group.additionalInformation,
              Beschreibung = group.Beschreibung,
              BeschreibungsTextFormatiert = group.BeschreibungsTextFormatiert,
              Keywords = group.Keywords,
              MetaDescription = group.MetaDescription,
              videoHeadline = group.videoHeadline
            };
            l.data.Add(de);
          }

          if (group.getLanguages.data.Where(x => x.language == languageChoise.languages.de).Count() < 1)
          {
            var de = group.getLanguages.data.Where(x => x.language == languageChoise.languages.de).FirstOrDefault();
            de.language = languageChoise.languages.de;
            de.additionalInformation = group.additionalInformation;
            de.Beschreibung = group.Beschreibung;
            de.BeschreibungsTextFormatiert = group.BeschreibungsTextFormatiert;
            de.Keywords = group.Keywords;
            de.MetaDescription = group.MetaDescription;
            de.videoHeadline = group.videoHeadline;
            l.data.Add(de);
          }


          // Writes the extended list back and commits this category before the loop moves on.
          group.setINITLanguage(l);
          group.Save();
          uow.CommitChanges();
        }
      }
      }
      finally
      {
          // Resets the shared static flag even if an exception left the loop early.
          languageChoise.loadOriginalValues = false;
      }
    }

    /// <summary>
    /// Builds language entries for course categories like the method above, but a category with no
    /// language data gets machine-translated en, fr and it entries plus an untranslated de entry.
    /// Categories that already have one to three entries are only topped up with plain copies, as
    /// in the other methods. Every category rebuilt here calls the Google Translate API once per
    /// language for the formatted text, so the configured key and base address must work for the
    /// run to finish.
    /// </summary>
    public static void setInitLanguageBasisGroupsKursCategoryAutoTranslate(UnitOfWork uow)
    {
      // The API key and service base URI both come from the application's publicProperties
      // settings, so changing either changes which endpoint every translation call below hits.
      var apikey = publicProperties.Instance().PropertiesClass.GoogleTranslateAPIKey;
      TranslateService service = new TranslateService(new BaseClientService.Initializer() { ApiKey = apikey, BaseUri = publicProperties.Instance().PropertiesClass.GoogleTranslateBasisAdresse});
      // One TranslationClient is created per call and shared by all categories and all three
      // target languages in the loop.
      TranslationClient client = new TranslationClientImpl(service, TranslationModel.ServiceDefault);
      // SET LANGUAGEINFORMATION
      languageChoise.loadOriginalValues = true;
      try
      {
      XPQuery<tblCourseCategory> groups = new XPQuery<tblCourseCategory>(uow);
      foreach (var group in groups)
      {
        bool isSetOriginalJSON = false;
        // Unlike the other two methods, a category whose list exists but is empty is also rebuilt
        // here. The || short-circuits, so getLanguages is read only when languagesInformation is
        // not null.
        if (group.languagesInformation == null || group.getLanguages.data.Count == 0)
        {
          isSetOriginalJSON = true;
          basisGruppenLanguages b = new basisGruppenLanguages();

          // Plain-text fields go through the TranslateOriginalTexts extension with a
          // TranslatDestination value. The formatted RTF description is handled separately below,
          // through an HTML round trip.
          basisGruppenLanguageItem d1 = new basisGruppenLanguageItem()
          {
            language = languageChoise.languages.en,
            additionalInformation = group.additionalInformation.TranslateOriginalTexts(StringAndMiscExtensions.TranslatDestination.English),
            Beschreibung = group.Beschreibung.TranslateOriginalTexts(StringAndMiscExtensions.TranslatDestination.English)
          };
          // RichEditDocumentServer converts the stored RTF to HTML, because the client's
          // TranslateHtml call takes HTML, and converts the result back to RTF afterwards.
          RichEditDocumentServer richServer = new RichEditDocumentServer();
          richServer.RtfText = @group.BeschreibungsTextFormatiert;
          Dictionary<string, string> containedImages = new Dictionary<string, string>();
          // ReplaceAllImageNodes returns the text that is sent for translation and fills
          // containedImages. The same dictionary is handed back after translation so
          // ReplaceFooWithImageNodes can rebuild the image nodes in the translated HTML.
          string text = HTMLHelper.ReplaceAllImageNodes(richServer.HtmlText, out containedImages);
          // This is a network call per category and language. If it throws, the exception leaves
          // the loop, the current category is not saved, and the finally block still resets the
          // flag.
          var result = client.TranslateHtml(text, "en");
          // Setting HtmlText on the same server replaces its document, so reading RtfText on the
          // next line yields the translated document as RTF.
          richServer.HtmlText = HTMLHelper.ReplaceFooWithImageNodes(result.TranslatedText, containedImages);
          d1.BeschreibungsTextFormatiert = richServer.RtfText;
          d1.Keywords = @group.Keywords.TranslateOriginalTexts(StringAndMiscExtensions.TranslatDestination.English);
          d1.MetaDescription = @group.MetaDescription.TranslateOriginalTexts(StringAndMiscExtensions.TranslatDestination.English);
          d1.videoHeadline = @group.videoHeadline.TranslateOriginalTexts(StringAndMiscExtensions.TranslatDestination.English);
          b.data.Add(d1);

          basisGruppenLanguageItem d2 = new basisGruppenLanguageItem()
          {
            language = languageChoise.languages.fr,
            additionalInformation = group.additionalInformation.TranslateOriginalTexts(StringAndMiscExtensions.TranslatDestination.Français),
            Beschreibung = group.Beschreibung.TranslateOriginalTexts(StringAndMiscExtensions.TranslatDestination.Français)
          };

          // A fresh server and dictionary are made for each target language, so every translation
          // starts from the untouched source RTF rather than from the English result.
          richServer = new RichEditDocumentServer();
          richServer.RtfText = @group.BeschreibungsTextFormatiert;
          containedImages = new Dictionary<string, string>();
          text = HTMLHelper.ReplaceAllImageNodes(richServer.HtmlText, out containedImages);
          // Same HTML round trip as for English, with the target code "fr". The Italian block
          // repeats it with "it".
          result = client.TranslateHtml(text, "fr");
          richServer.HtmlText = HTMLHelper.ReplaceFooWithImageNodes(result.TranslatedText, containedImages);
          d2.BeschreibungsTextFormatiert = richServer.RtfText;

          d2.Keywords = @group.Keywords.TranslateOriginalTexts(StringAndMiscExtensions.TranslatDestination.Français);
          d2.MetaDescription = @group.MetaDescription.TranslateOriginalTexts(StringAndMiscExtensions.TranslatDestination.Français);
          d2.videoHeadline = @group.videoHeadline.TranslateOriginalTexts(StringAndMiscExtensions.TranslatDestination.Français);
          b.data.Add(d2);

          basisGruppenLanguageItem d3 = new basisGruppenLanguageItem()
          {
            language = languageChoise.languages.it,
            additionalInformation = group.additionalInformation.TranslateOriginalTexts(StringAndMiscExtensions.TranslatDestination.Italiano),
            Beschreibung = group.Beschreibung.TranslateOriginalTexts(StringAndMiscExtensions.TranslatDestination.Italiano)
          };

          richServer = new RichEditDocumentServer();
          richServer.RtfText = @group.BeschreibungsTextFormatiert;
          containedImages = new Dictionary<string, string>();
          text = HTMLHelper.ReplaceAllImageNodes(richServer.HtmlText, out containedImages);
          result = client.TranslateHtml(text, "it");
          richServer.HtmlText = HTMLHelper.ReplaceFooWithImageNodes(result.TranslatedText, containedImages);
          d3.BeschreibungsTextFormatiert = richServer.RtfText;

          d3.Keywords = @group.Keywords.TranslateOriginalTexts(StringAndMiscExtensions.TranslatDestination.Italiano);
          d3.MetaDescription = @group.MetaDescription.TranslateOriginalTexts(StringAndMiscExtensions.TranslatDestination.Italiano);
          d3.videoHeadline = @group.videoHeadline.TranslateOriginalTexts(StringAndMiscExtensions.TranslatDestination.Italiano);
          b.data.Add(d3);


          // The de entry takes the category's fields unchanged, with no translation. It is added
          // last, after en, fr and it, giving the order en, fr, it, de.
          var d = new basisGruppenLanguageItem()
          {
            language = languageChoise.languages.de,
            additionalInformation = @group.additionalInformation,
            Beschreibung = @group.Beschreibung,
            BeschreibungsTextFormatiert = @group.BeschreibungsTextFormatiert,
            Keywords = @group.Keywords,
            MetaDescription = @group.MetaDescription,
            videoHeadline = @group.videoHeadline
          };
          b.data.Add(d);

          d = new basisGruppenLanguageItem()
          {
            language = languageChoise.languages.de,
            additionalInformation = @group.additionalInformation,
            Beschreibung = @group.Beschreibung,
            BeschreibungsTextFormatiert = @group.BeschreibungsTextFormatiert,
            Keywords = @group.Keywords,
            MetaDescription = @group.MetaDescription,
            videoHeadline = @group.videoHeadline
          };
          if (b.data.Where(x => x.language == languageChoise.languages.de).Count() == 0)
            b.data.Add(d);

          // A rebuilt category is saved and committed right after its translations finish, so
          // categories handled before a failed translation call stay stored.
          group.setINITLanguage(b);
          group.Save();
          uow.CommitChanges();
        }
        // Categories rebuilt in this pass are skipped here. Others with one to three entries are
        // topped up with untranslated copies rather than translations. For example, a list with en
        // and fr only gains copied it and de entries.
        if (group.getLanguages.data.Count < 4 && !isSetOriginalJSON)
        {
          basisGruppenLanguages l = group.getLanguages;

          if (group.getLanguages.data.Where(x => x.language == languageChoise.languages.en).Count() == 0)
          {
            var en = new basisGruppenLanguageItem()
            {
              language = languageChoise.languages.en,
              additionalInformation = group.additionalInformation,
              Beschreibung = group.Beschreibung,
              BeschreibungsTextFormatiert = group.BeschreibungsTextFormatiert,
              Keywords = group.Keywords,
              MetaDescription = group.MetaDescription,
              videoHeadline = group.videoHeadline
            };
            l.data.Add(en);
          }

          if (group.getLanguages.data.Where(x => x.language == languageChoise.languages.fr).Count() == 0)
          {
            var fr = new basisGruppenLanguageItem()
            {
              language = languageChoise.languages.fr,
              additionalInformation = group.additionalInformation,
              Beschreibung = group.Beschreibung,
              BeschreibungsTextFormatiert = group.BeschreibungsTextFormatiert,
              Keywords = group.Keywords,
              MetaDescription = group.MetaDescription,
              videoHeadline = group.videoHeadline
            };
            l.data.Add(fr);
          }

          if (group.getLanguages.data.Where(x => x.language == languageChoise.languages.it).Count() == 0)
          {
            var it = new basisGruppenLanguageItem()
            {
              language = languageChoise.languages.it,
              additionalInformation = group.additionalInformation,
              Beschreibung = group.Beschreibung,
              BeschreibungsTextFormatiert = group.BeschreibungsTextFormatiert,
              Keywords = group.Keywords,
              MetaDescription = group.MetaDescription,
              videoHeadline = group.videoHeadline
            };
            l.data.Add(it);
          }


          if (group.getLanguages.data.Where(x => x.language == languageChoise.languages.de).Count() == 0)
          {
            var de = new basisGruppenLanguageItem()
            {
              language = languageChoise.languages.de,
              additionalInformation = group.additionalInformation,
              Beschreibung = group.Beschreibung,
              BeschreibungsTextFormatiert = group.BeschreibungsTextFormatiert,
              Keywords = group.Keywords,
              MetaDescription = group.MetaDescription,
              videoHeadline = group.videoHeadline
            };
            l.data.Add(de);
          }

          if (group.getLanguages.data.Where(x => x.language == languageChoise.languages.de).Count() < 1)
          {
            var de = group.getLanguages.data.Where(x => x.language == languageChoise.languages.de).FirstOrDefault();
            de.language = languageChoise.languages.de;
            de.additionalInformation = group.additionalInformation;
            de.Beschreibung = group.Beschreibung;
            de.BeschreibungsTextFormatiert = group.BeschreibungsTextFormatiert;
            de.Keywords = group.Keywords;
            de.MetaDescription = group.MetaDescription;
            de.videoHeadline = group.videoHeadline;
            l.data.Add(de);
          }


          // Writes back the topped-up list and commits this category before moving to the next
          // one.
          group.setINITLanguage(l);
          group.Save();
          uow.CommitChanges();
        }
      }
      }
      finally
      {
          // Lowers the shared flag whether the loop finished, a translation call failed or a
          // commit threw.
          languageChoise.loadOriginalValues = false;
      }
    }
  }
}
