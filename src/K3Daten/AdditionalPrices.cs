using System.Collections.Generic;

namespace K3Daten
{
    /// <summary>
    /// What a course template or tariff keeps in its additionalPriceInformation text: the language
    /// texts, the extra prices and the custom data and survey questions.
    /// </summary>
    public class AdditionalPrices
    {
        public List<kursPoolLanguageItems> LanguageData { get; set; } = new List<kursPoolLanguageItems>();
        public List<tblMitgliedschaftLanguageItems> LanguageDataMitgliedschaften { get; set; } = new List<tblMitgliedschaftLanguageItems>();
        public List<additionalPrice> ClientConfiguration { get; set; } = new List<additionalPrice>();
        public List<CustomDataExtensions> CustomDataExtension { get; set; } = new List<CustomDataExtensions>();
        public List<CustomDataExtensions> CustomDataSurvey { get; set; } = new List<CustomDataExtensions>();
    }

    /// <summary>
    /// An extra price of a course template, kept as net value with its VAT rate.
    /// </summary>
    public class additionalPrice
    {
        public string Description { get; set; }
        public decimal PreisNetto { get; set; }
        public decimal VAT { get; set; }

        /// <summary>
        /// The gross value with the VAT rate that applies for the given organiser.
        /// </summary>
        public decimal BruttoValueExtension(tblTeilnehmer veranstalterAdresse)
        {
            return KursOrganizer.classes.BruttoNetto.getCalculatedBruttoValue(PreisNetto, VAT.vatTranslator(veranstalterAdresse), K3.classes.publicProperties.Instance().PropertiesClass);
        }
    }
}
