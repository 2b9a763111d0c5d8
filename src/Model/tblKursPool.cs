/*
 * Stores a course template through DevExpress XPO: capacity, unit, price, VAT, account, fee,
 * booking, web, video and text fields, plus string columns that hold structured data as text.
 * Small read helpers turn those strings back into objects for additional prices, payment methods,
 * to-do items and per-lesson credit points. getBruttoPreis derives a gross price from GesamtPreis
 * and the VAT value chosen for an organiser. tblKursTimeline reads getMaxTeilnehmer, TeilnehmerMin
 * and the per-lesson credit points of the template its dates point at.
 */
using System;
using DevExpress.Xpo;

namespace K3Daten
{
    /// <summary>
    /// A course template: the catalogue entry from which courses are planned.
    /// </summary>
    public class tblKursPool : XPCustomObject
    {
        /// <summary>
        /// XPO stores fields of this type as integers, with warenkorb as 0 and kursIstNichtBuchbar
        /// as 1. A template whose field was never set therefore holds warenkorb, and reordering the
        /// members would change what saved rows mean.
        /// </summary>
        public enum webSchnittstelleBuchungsmechanismus
        {
            warenkorb,
            kursIstNichtBuchbar
        }

        /// <summary>
        /// Has one member with value 0, so every unset field of this type already equals
        /// hatMehrereOptionsWerte.
        /// </summary>
        public enum webSchnittstelleMultiBookingOption
        {
            hatMehrereOptionsWerte
        }

        /// <summary>
        /// Helper for AdditionalPrices that getLanguages and setINITLanguage use on
        /// additionalPriceInformation; getAdditionalPrices reads without it, through the static
        /// Read.
        /// </summary>
        private readonly XmlText<AdditionalPrices> languages = new XmlText<AdditionalPrices>();

        public tblKursPool(Session session) : base(session) { }
        public tblKursPool() : base() { }

        /// <summary>
        /// Database-generated key, which stays at the int default of 0 until the record is first
        /// saved.
        /// </summary>
        [Key(true)]
        public int IDKursPool { get; set; }
        /// <summary>
        /// Unlimited columns here hold long text or structured data kept as text, such as the
        /// additional prices, payment methods, to-do items and per-lesson credit points read by the
        /// helpers below.
        /// </summary>
        [Size(SizeAttribute.Unlimited)]
        public string AbweichendeHonorareJeLocation { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string AbweichendeMaxTeilnehmer { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string additionalPriceInformation { get; set; }
        public int addParticipantsForStatistics { get; set; }
        public bool Aktiv { get; set; }
        public bool AnmeldungErfoderlich { get; set; }
        public int AnzahlEinheiten { get; set; }
        public decimal AssistentenHonorarJeStunde { get; set; }
        public decimal BasispreisBrutto { get; set; }
        public decimal BasispreisEinheit { get; set; }
        public bool BeachteWochentag { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string Bemerkung { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string BemerkungLang { get; set; }
        public int BenoetigteZertifikatsTage { get; set; }
        public webSchnittstelleBuchungsmechanismus courseBookingOptionsGeneral { get; set; }
        public string CourseCategory { get; set; }
        public bool createDetailedData { get; set; }
        public string creditPoints { get; set; }
        public int DauerDerEinheit { get; set; }
        public string DifferentCourseUnits { get; set; }
        public decimal EinmalBetragNetto { get; set; }
        public string EinmalBetragText { get; set; }
        public bool erlaubePsychologischePreise { get; set; }
        public string ErloeskontoEinmalbetrag { get; set; }
        public string ErloeskontoGrundumsatz { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string ExtraKostenTabelle { get; set; }
        /// <summary>
        /// GesamtPreis is the input of getBruttoPreis, while GesamtPreisBrutto is a separate stored
        /// value that getBruttoPreis neither reads nor updates.
        /// </summary>
        public decimal GesamtPreis { get; set; }
        public decimal GesamtPreisBrutto { get; set; }
        public bool hasExtendetTemplateBase { get; set; }
        public bool hasLocationBasedParticipants { get; set; }
        public bool hasMultiTicketCapabilities { get; set; }
        public bool hasParentChildInternetRegistration { get; set; }
        public bool inZeitpaketenEnthalten { get; set; }
        public bool isGroupable { get; set; }
        public bool isShadowItem { get; set; }
        public bool isSpontanNutzbar { get; set; }
        public bool isVerlaengerbar { get; set; }
        public string Keywords { get; set; }
        public string KostenstelleEinmalbetrag { get; set; }
        public string KostenstelleGrundumsatz { get; set; }
        public string KursBezeichung { get; set; }
        public int KursFarbe { get; set; }
        public string Kursgruppe { get; set; }
        public byte[] KursIcon { get; set; }
        public string KursShort { get; set; }
        public string MetaDescription { get; set; }
        public int MonitorTeilnahmeAnzahl { get; set; }
        public int MultiTicketPostTicketTime { get; set; }
        public int MultiTicketPreEntryTime { get; set; }
        public string MultiTicketProductID { get; set; }
        public bool nutzeZusatzbeitrag { get; set; }
        public int OnCourseFilled { get; set; }
        public bool PartialBooking { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string paymentMethods { get; set; }
        public bool PraeventionNachGKV { get; set; }
        public bool PreisBasiertAufEinzelstunden { get; set; }
        public bool Rabatt { get; set; }
        public decimal ReduzierterBetragEinzelstunden { get; set; }
        public decimal ReduzierterBetragNetto { get; set; }
        public decimal ReduzierterSonderBetrag { get; set; }
        public string repGuid { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string ReportTextBaustein { get; set; }
        public bool roulierendeUnterrichtseinheiten { get; set; }
        public string shadowDescription { get; set; }
        /// <summary>
        /// ShadowParent, tblKursPoolSelected and SameProductGroup refer to other templates of this
        /// same class, and XPO stores each as the key of the referenced row.
        /// </summary>
        public tblKursPool ShadowParent { get; set; }
        public int sortierung { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string SpaltenUeberschriftenTestate { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string StundenEinzelbeschreibungen { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string StundenZuordnungFachgebiete { get; set; }
        public decimal TeamleaderHonorarJeStunde { get; set; }
        public decimal TeamleiterHonorarJeStundeReduziert { get; set; }
        /// <summary>
        /// getMaxTeilnehmer ignores TeilnehmerLimit while TeilnehmerUnlimited is true: with a limit
        /// of 12 and the flag set it returns 1000, and with the flag clear it returns 12.
        /// </summary>
        public int TeilnehmerLimit { get; set; }
        /// <summary>
        /// tblKursTimeline reads TeilnehmerMin directly when a course does not override its
        /// participant numbers, and getMaxTeilnehmer does not consider it.
        /// </summary>
        public int TeilnehmerMin { get; set; }
        public bool TeilnehmerUnlimited { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string TextBaustein1 { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string TextBaustein2 { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string TextBaustein3 { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string TextBaustein4 { get; set; }
        /// <summary>
        /// UmsatzsteuerWert is passed through vatTranslator with the organiser before
        /// getBruttoPreis computes the gross value.
        /// </summary>
        public decimal UmsatzsteuerWert { get; set; }
        public decimal UmsatzsteuerWertSonderbeitrag { get; set; }
        public DateTime validFromDate { get; set; }
        public DateTime validToDate { get; set; }
        /// <summary>
        /// The parameterless getBruttoPreis uses this organiser; the reference can be null and is
        /// passed on to vatTranslator unchanged.
        /// </summary>
        public tblTeilnehmer VeranstalterAdresse { get; set; }
        public string Zielgruppen { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string Zulassungsvoraussetzung { get; set; }
        public string CourseGroupingDetail { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string videoDescription { get; set; }
        public string videoHeadline { get; set; }
        public string videoLink { get; set; }
        public bool PromoteThatKindOfCourse { get; set; }
        public int lastBookingDateCalculationHelper { get; set; }
        public byte[] KursIconForHeader { get; set; }
        public bool nutzePauschalierteMWST { get; set; }
        public string bamfIntegrationKursabschnitt { get; set; }
        public string bamfIntegrationKursart { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string languageItems { get; set; }
        public int bookingFormType { get; set; }
        public int LessonDurationForOneUnit { get; set; }
        public bool isUsedForFinalAccount { get; set; }
        public bool hasTeammodus { get; set; }
        public int teamMaxParticipants { get; set; }
        public int teamMinParticipants { get; set; }
        public string preVisitedCourses { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string semigatorDescription { get; set; }
        public string CoursePredecessors { get; set; }
        public string underTitel { get; set; }
        public bool useEducationsHelpVoucher { get; set; }
        public string multiSelectableItemsPrimary { get; set; }
        public string multiSelectableItemsSecondary { get; set; }
        public string multiSelectableItemsTertiary { get; set; }
        public string multiSelectableItemsQuaternary { get; set; }
        public tblKursPool tblKursPoolSelected { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string alternativePriceInformation { get; set; }
        public bool useAlternativePriceInformation { get; set; }
        public string Alternativelink { get; set; }
        public string EWVAlternateProductID { get; set; }
        public string ChannelSet { get; set; }
        public bool IsWebinar { get; set; }
        public bool HasInnerSeparator { get; set; }
        public string InnerSeperator { get; set; }
        public bool OverwriteLoanFromPersonalData { get; set; }
        public bool UseParticpantQualificationOverride { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string ParticipantQualificationOverrideText { get; set; }
        public string ShortURLName { get; set; }
        public bool UseExternalLinkForBooking { get; set; }
        public string ExternalLinkForBooking { get; set; }
        public string HiddenField1 { get; set; }
        public bool IsScholarCourse { get; set; }
        public webSchnittstelleMultiBookingOption webMultiBookingMechanism { get; set; }
        public tblKursPool SameProductGroup { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string ToDoListInformation { get; set; }
        /// <summary>
        /// Read through getCreditPointInformationPerLesson. tblKursTimeline takes the entry whose
        /// index equals a date's position among the course's dates ordered by StartTime, and uses 0
        /// past the end of the list.
        /// </summary>
        [Size(SizeAttribute.Unlimited)]
        public string CreditPointInformationPerLesson { get; set; }

        /// <summary>
        /// The most participants a course of this template takes; an unlimited template counts
        /// as 1000.
        /// </summary>
        public int getMaxTeilnehmer => TeilnehmerUnlimited ? 1000 : TeilnehmerLimit;

        /// <summary>
        /// The language texts kept in additionalPriceInformation.
        /// </summary>
        public AdditionalPrices getLanguages => languages.Get(additionalPriceInformation);

        /// <summary>
        /// Replaces additionalPriceInformation with the helper's text for value, so earlier
        /// additional prices are overwritten, not merged.
        /// </summary>
        public void setINITLanguage(AdditionalPrices value)
        {
            additionalPriceInformation = languages.Set(value);
        }

        /// <summary>
        /// Reads the given string, not this template's own column, so pass
        /// additionalPriceInformation to get the template's prices; unlike getLanguages, it does
        /// not use the instance helper.
        /// </summary>
        public AdditionalPrices getAdditionalPrices(string information)
        {
            return XmlText<AdditionalPrices>.Read(information);
        }

        /// <summary>
        /// Like the other read helpers, it works only on its argument, so pass paymentMethods to
        /// read the template's stored payment methods.
        /// </summary>
        public KursOrganizer.PaymentMethodList getPaymentMethods(string methods)
        {
            return XmlText<KursOrganizer.PaymentMethodList>.Read(methods);
        }

        public ClassStorage getToDoListInformation(string information)
        {
            return XmlText<ClassStorage>.Read(information);
        }

        /// <summary>
        /// tblKursTimeline calls this with CreditPointInformationPerLesson of the date's template
        /// and indexes the returned CreditPointsList.
        /// </summary>
        public CreditPointDetailsList getCreditPointInformationPerLesson(string information)
        {
            return XmlText<CreditPointDetailsList>.Read(information);
        }

        /// <summary>
        /// The gross total price with the VAT rate of the template's own organiser.
        /// </summary>
        public decimal getBruttoPreis()
        {
            // Delegates so that both overloads share one calculation, and only the organiser
            // differs.
            return getBruttoPreis(VeranstalterAdresse);
        }

        /// <summary>
        /// The gross total price with the VAT rate that applies for the given organiser.
        /// </summary>
        public decimal getBruttoPreis(tblTeilnehmer veranstalterAdresse)
        {
            // The gross value comes from the shared BruttoNetto calculation, given GesamtPreis,
            // the VAT value vatTranslator picks for the organiser, and the global properties
            // instance; here the argument replaces the template's own organiser.
            return KursOrganizer.classes.BruttoNetto.getCalculatedBruttoValue(GesamtPreis, UmsatzsteuerWert.vatTranslator(veranstalterAdresse), K3.classes.publicProperties.Instance().PropertiesClass);
        }
    }
}
