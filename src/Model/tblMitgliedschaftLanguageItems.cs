/*
 * Holds the translatable texts of a tariff for one language: description, remark, report and text
 * blocks, grouping, keywords and meta description, and the multi-select lists. None of the prices,
 * VAT rates or booking flags of tblMitgliedschaft appear here.
 */
using DevExpress.Xpo;

namespace K3Daten
{
    /// <summary>
    /// The texts of a tariff in one language (kept in tblMitgliedschaft.additionalPriceInformation).
    /// </summary>
    public class tblMitgliedschaftLanguageItems : XPCustomObject
    {
        public tblMitgliedschaftLanguageItems(Session session) : base(session) { }
        public tblMitgliedschaftLanguageItems() : base() { }

        /// <summary>
        /// Marks which language the texts belong to. Nothing in this class stops two items in one
        /// list from naming the same language.
        /// </summary>
        public languageChoise.languages language { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// The long texts use unbounded columns, matching the Unlimited size of the corresponding
        /// fields on tblMitgliedschaft.
        /// </summary>
        [Size(SizeAttribute.Unlimited)]
        public string Bemerkung { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string ReportTextBaustein { get; set; }
        public string TarifGruppe { get; set; }
        public string TarifCategory { get; set; }
        public string Keywords { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string MetaDescription { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string Textbaustein1 { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string Textbaustein2 { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string Textbaustein3 { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string Textbaustein4 { get; set; }
        public string multiSelectableItemsPrimary { get; set; }
        public string multiSelectableItemsSecondary { get; set; }
        public string multiSelectableItemsTertiary { get; set; }
        public string multiSelectableItemsQuaternary { get; set; }
    }
}
