using System.Collections.Generic;

namespace K3Daten
{
    /// <summary>
    /// The texts of an agenda item in one language.
    /// </summary>
    public class agendaLanguageItems
    {
        public languageChoise.languages language { get; set; }
        public string Content { get; set; }
        public string Overview { get; set; }
        public string Prerequisits { get; set; }
    }

    /// <summary>
    /// The language texts of an agenda item (AgendaEditorKurspool / AgendaEditorKursTimeline).
    /// </summary>
    public class AgendaLanguages
    {
        public List<agendaLanguageItems> data { get; set; } = new List<agendaLanguageItems>();
    }

    /// <summary>
    /// The texts of a group, category or tariff group in one language.
    /// </summary>
    public class basisGruppenLanguageItem
    {
        public languageChoise.languages language { get; set; }
        public string additionalInformation { get; set; }
        public string Beschreibung { get; set; }
        public string BeschreibungsTextFormatiert { get; set; }
        public string Keywords { get; set; }
        public string MetaDescription { get; set; }
        public string videoHeadline { get; set; }
    }

    /// <summary>
    /// The language texts of a group, category or tariff group.
    /// </summary>
    public class basisGruppenLanguages
    {
        public List<basisGruppenLanguageItem> data { get; set; } = new List<basisGruppenLanguageItem>();
    }

    /// <summary>
    /// The texts of a CMS entry in one language.
    /// </summary>
    public class CMSLanguageItems
    {
        public languageChoise.languages language { get; set; }
        public string Ueberschrift { get; set; }
        public string Keywords { get; set; }
        public string MetaDescription { get; set; }
        public string Text { get; set; }
        public string specialFilterParameter { get; set; }
    }

    /// <summary>
    /// The language texts of a CMS entry.
    /// </summary>
    public class CMSLanguages
    {
        public List<CMSLanguageItems> data { get; set; } = new List<CMSLanguageItems>();
    }

    /// <summary>
    /// The texts of a course template in one language.
    /// </summary>
    public class kursPoolLanguageItems
    {
        public languageChoise.languages language { get; set; }
        public string Kursbezeichung { get; set; }
        public string Bemerkung { get; set; }
        public string ReportTextBaustein { get; set; }
        public string Kursgruppe { get; set; }
        public string CourseCategory { get; set; }
        public string CourseGroupingDetail { get; set; }
        public string Keywords { get; set; }
        public string MetaDescription { get; set; }
        public string creditPoints { get; set; }
        public string DifferentCourseUnits { get; set; }
        public string Zulassungsvoraussetzung { get; set; }
        public string Textbaustein1 { get; set; }
        public string Textbaustein2 { get; set; }
        public string Textbaustein3 { get; set; }
        public string Textbaustein4 { get; set; }
        public string underTitel { get; set; }
        public string multiSelectableItemsPrimary { get; set; }
        public string multiSelectableItemsSecondary { get; set; }
        public string multiSelectableItemsTertiary { get; set; }
        public string multiSelectableItemsQuaternary { get; set; }
    }
}
