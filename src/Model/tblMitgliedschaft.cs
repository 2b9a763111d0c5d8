/*
 * Stores one tariff as a persistent XPO record: its kind, prices and VAT rates, booking and
 * renewal rules, voucher and discount settings, and web texts. Several text columns hold
 * structured data. additionalPriceInformation goes through an XmlText helper as AdditionalPrices.
 * Payment-method text is read through XmlText as PaymentMethodList. preisDetails is parsed by
 * HelperClassStreamHelper, and zulaessigeZahlungen is read as XML into a DataTable. The gross
 * price comes from BasePrice and a VAT rate chosen for the organiser, so changing
 * VeranstalterAdresse can change getBruttoPreis without any price field changing.
 */
using System;
using System.Data;
using System.IO;
using DevExpress.Xpo;

namespace K3Daten
{
    /// <summary>
    /// A tariff: membership, subscription, discount card, voucher or course tariff, with its
    /// prices, duration and web texts.
    /// </summary>
    public class tblMitgliedschaft : XPCustomObject
    {
        /// <summary>
        /// Stored in tarifDefinition. XPO persists an enum as its underlying integer, so reordering
        /// members or inserting one before the end changes the meaning of rows already saved.
        /// </summary>
        public enum tarifArt
        {
            Kurs,
            Abonnement,
            Kursguthaben,
            Sonderkurs,
            Ausbildung,
            Gutscheintarif,
            Voucher,
            CertificateVoucher,
            Creditcard,
            Secondary,
            ownKindOfTarif
        }

        /// <summary>
        /// Values for DateInMonthToSetForProlongue. It is persisted as an integer like tarifArt, so
        /// member order matters here too.
        /// </summary>
        public enum prolongueOnDateInMonth
        {
            kein,
            m01,
            m15
        }

        /// <summary>
        /// One helper per instance, shared by getLanguages and setINITLanguage to convert between
        /// an AdditionalPrices object and the additionalPriceInformation string.
        /// </summary>
        private readonly XmlText<AdditionalPrices> languages = new XmlText<AdditionalPrices>();

        public tblMitgliedschaft(Session session) : base(session) { }
        public tblMitgliedschaft() : base() { }

        /// <summary>
        /// Key(true) makes the key database-generated, so it is only set once the tariff has been
        /// saved.
        /// </summary>
        [Key(true)]
        public int AutoIDMitgliedschaft { get; set; }
        public tarifArt tarifDefinition { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string Description { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string Bemerkung { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string Details { get; set; }
        public string InternalShortCode { get; set; }
        public string ShortURLName { get; set; }
        public string TarifGruppe { get; set; }
        public string TarifCategory { get; set; }
        public string Keywords { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string MetaDescription { get; set; }
        public string Zielgruppen { get; set; }
        public string ChannelSet { get; set; }
        public string multiSelectableItemsPrimary { get; set; }
        public string multiSelectableItemsSecondary { get; set; }
        public string multiSelectableItemsTertiary { get; set; }
        public string multiSelectableItemsQuaternary { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string ReportTextBaustein { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string TextBaustein1 { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string TextBaustein2 { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string TextBaustein3 { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string TextBaustein4 { get; set; }
        public bool aktiv { get; set; }
        public bool isVisibleOnWebSelection { get; set; }
        public bool UseExternalPageForProductLinking { get; set; }
        public string ExternalPageForProductLinking { get; set; }
        public tblTeilnehmer VeranstalterAdresse { get; set; }
        public decimal BasePrice { get; set; }
        public decimal BasePriceReduziert { get; set; }
        public bool isReduzierterPreisBeiMehrfachBuchung { get; set; }
        public decimal UmsatzsteuerWert { get; set; }
        public decimal UmsatzsteuerWertReduzierterHauptBetrag { get; set; }
        public bool nutzeSonderBeitrag { get; set; }
        public decimal EinmalBetragNetto { get; set; }
        public string EinmalBetragText { get; set; }
        public decimal UmsatzsteuerWertSonderbeitrag { get; set; }
        public bool nutze3rdParty { get; set; }
        public decimal Betrag3rdPartyNetto { get; set; }
        public decimal Betrag3rdPartyBrutto { get; set; }
        public decimal UmsatzsteuerWert3rdParty { get; set; }
        public decimal MaxAmountForThirdPartyAmountOnRabattcard { get; set; }
        public decimal PercentageForThirdPartyAmountOnRabattcard { get; set; }
        public string ErloeskontoGrundumsatz { get; set; }
        public string ErloeskontoEinmalbetrag { get; set; }
        public string KostenstelleGrundumsatz { get; set; }
        public string KostenstelleEinmalbetrag { get; set; }
        public bool PaymentForDuration { get; set; }
        public int PaymentDuration { get; set; }
        public bool PaymentForSingleEvents { get; set; }
        public int CountSingleEvents { get; set; }
        /// <summary>
        /// Held as a double, so the stored value may be a fraction of a day.
        /// </summary>
        public double daysUntilExpires { get; set; }
        public bool AutomaticProlongue { get; set; }
        public prolongueOnDateInMonth DateInMonthToSetForProlongue { get; set; }
        public bool isMehrfachBuchbar { get; set; }
        public bool StrikteEinmalNutzung { get; set; }
        public bool AsDefinedByCourse { get; set; }
        public bool isRueckwirkendeKursAbrechnung { get; set; }
        public bool isPersonalabrechnung { get; set; }
        public bool isUsedAsGutscheinTarif { get; set; }
        public string VoucherCode { get; set; }
        public DateTime? VoucherValidFrom { get; set; }
        public DateTime? VoucherValidTill { get; set; }
        public bool Rabattierbar { get; set; }
        public bool RabattkarteGet { get; set; }
        public bool RabattkarteProzent { get; set; }
        public bool RabattkarteFreieBetragsEingabe { get; set; }
        public decimal RabattInProzent { get; set; }
        public decimal RabattInWaehrung { get; set; }
        public bool useGeneralCourseUnitCredits { get; set; }
        public decimal courseUnitCredits { get; set; }
        public int BenoetigteZertifikatsTage { get; set; }
        public int MonitorTeilnahmeAnzahl { get; set; }
        public bool usePreisDetails { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string preisDetails { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string zulaessigeZahlungen { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string paymentMethods { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string AdditionalPricesPerProduct { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string additionalPriceInformation { get; set; }
        public string repGuid { get; set; }

        /// <summary>
        /// Returns 0 when no organiser is set, otherwise the organiser's TNID.
        /// </summary>
        public int VeranstalterAdresseID => VeranstalterAdresse == null ? 0 : VeranstalterAdresse.TNID;

        /// <summary>
        /// The gross price: BasePrice with the VAT rate that applies for the organiser.
        /// </summary>
        public decimal getBruttoPreis => KursOrganizer.classes.BruttoNetto.getCalculatedBruttoValue(BasePrice, UmsatzsteuerWert.vatTranslator(VeranstalterAdresse), K3.classes.publicProperties.Instance().PropertiesClass);

        /// <summary>
        /// The language texts kept in additionalPriceInformation.
        /// </summary>
        public AdditionalPrices getLanguages => languages.Get(additionalPriceInformation);

        /// <summary>
        /// Replaces the whole additionalPriceInformation text with the serialised value; the change
        /// reaches the database only when the object is saved.
        /// </summary>
        public void setINITLanguage(AdditionalPrices value)
        {
            additionalPriceInformation = languages.Set(value);
        }

        /// <summary>
        /// Parses the string passed in, not the paymentMethods field. Callers must hand over the
        /// text themselves, for example paymentMethods.
        /// </summary>
        public KursOrganizer.PaymentMethodList getPaymentMethods(string methods)
        {
            return XmlText<KursOrganizer.PaymentMethodList>.Read(methods);
        }

        /// <summary>
        /// The price details table kept in preisDetails.
        /// </summary>
        public DataTable getPreisDetailsFromString()
        {
            // Parsing is left to the helper, so how an empty or null preisDetails comes back
            // depends on HelperClassStreamHelper.
            return HelperClassStreamHelper.getPreisDetailsFromString(preisDetails);
        }

        /// <summary>
        /// The table of allowed payments kept in zulaessigeZahlungen; empty without one.
        /// </summary>
        public DataTable getPaymentMethodsSheetFromString()
        {
            // Null, empty or whitespace-only text returns a fresh empty table without parsing,
            // because DataSet.ReadXml throws on text that has no root element.
            if (string.IsNullOrWhiteSpace(zulaessigeZahlungen))
                return new DataTable();
            // ReadXml reads an inline schema if one is stored and otherwise infers one, so the
            // table's columns come from the stored XML.
            DataSet ds = new DataSet();
            // The StringReader is disposed as soon as ReadXml has consumed it.
            using (StringReader reader = new StringReader(zulaessigeZahlungen))
                ds.ReadXml(reader);
            // XML that yields no tables gives an empty DataTable rather than null. When several
            // tables are read, only the first is returned.
            return ds.Tables.Count > 0 ? ds.Tables[0] : new DataTable();
        }
    }
}
