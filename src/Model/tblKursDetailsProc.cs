/*
 * Stores one display row of a course list through DevExpress XPO. It holds identifiers of the
 * source course, date, template, product or tariff, a language, and ready-to-show texts, times,
 * descriptions, prices, capacity counts, course-leader lists and location data. Almost every
 * member is a plain stored value, and the only computed member is WochentagKurz, derived from
 * StartTime. Several fields reuse the enum types declared in tblKursPool, so this row shares their
 * numbering with templates.
 */
using System;
using DevExpress.Xpo;

namespace K3Daten
{
    /// <summary>
    /// A row of the web shop's course list (web database): a course, an undated course template,
    /// a product or a tariff, prepared for display in one language.
    /// </summary>
    public class tblKursDetailsProc : XPCustomObject
    {
        public tblKursDetailsProc(Session session) : base(session) { }
        public tblKursDetailsProc() : base() { }

        /// <summary>
        /// Source identifiers are kept as plain strings and ints rather than XPO references, so
        /// nothing in this class ties them to the source records.
        /// </summary>
        public string GuidKursID { get; set; }
        public int AutoIDKursDates { get; set; }
        public int IDKursPool { get; set; }
        public string GuidKursPool { get; set; }
        public string GuidIDFromProducts { get; set; }
        public string RepGuidFromMitgliedschaften { get; set; }
        public int unscheduledCourseIDFromKursPool { get; set; }
        public string unscheduledCourseRepGuidFromKursPool { get; set; }
        /// <summary>
        /// The kind of source is marked by separate flags rather than one enum, so more than one of
        /// them can be true at once.
        /// </summary>
        public bool isUnscheduledCourse { get; set; }
        public bool IsProductResource { get; set; }
        public bool IsTarifProduct { get; set; }
        public languageChoise.languages language { get; set; }
        public string Kursnummer { get; set; }
        public string KursBezeichung { get; set; }
        public string DisplayedKursName { get; set; }
        public string underTitel { get; set; }
        public string ToDisplay { get; set; }
        /// <summary>
        /// Datum is a display string, separate from the DateTime fields below, and this class does
        /// not keep the two in step.
        /// </summary>
        public string Datum { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        /// <summary>
        /// Despite the get prefix, these are stored properties, not computed values.
        /// </summary>
        public DateTime getRealLastDate { get; set; }
        public DateTime ParsedNextTrainingDate { get; set; }
        public DateTime lastCalculatedBookingDate { get; set; }
        public string StartTimeForDifferentCourseTypes { get; set; }
        public string allUniqueWeekdays { get; set; }
        /// <summary>
        /// Unlimited columns hold long text such as timeline listings and rich-text descriptions;
        /// fields without Size keep XPO's default string length.
        /// </summary>
        [Size(SizeAttribute.Unlimited)]
        public string TimeLineDate { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string TimeLineDateWithLocationLink { get; set; }
        public int getKursStunden { get; set; }
        public string CourseUnitTranslation { get; set; }
        /// <summary>
        /// Status is stored as a number, with its name in the separate StatusName column.
        /// </summary>
        public int Status { get; set; }
        public string StatusName { get; set; }
        public bool AnmeldungErfoderlich { get; set; }
        public bool isNotBookable { get; set; }
        public bool isWebPublished { get; set; }
        public bool isPromotedCourse { get; set; }
        public bool IsScholarCourse { get; set; }
        public bool IsWebinar { get; set; }
        public string WebinarLink { get; set; }
        public string PreviewVideoLink { get; set; }
        /// <summary>
        /// KursForm is stored as its enum value.
        /// </summary>
        public KursFormen KursForm { get; set; }
        public int KursFarbe { get; set; }
        public string Kursgruppe { get; set; }
        public string CourseGroupingDetail { get; set; }
        public string courseCategory { get; set; }
        public string repGuidKursgruppe { get; set; }
        public string repGuidCourseDetailedGrouping { get; set; }
        public string repGuidCourseCategory { get; set; }
        /// <summary>
        /// Each sort key is an int, so a row whose order was never set holds 0.
        /// </summary>
        public int customOrderKurspool { get; set; }
        public int customOrderKursgruppen { get; set; }
        public int customOrderCourseDetailedGrouping { get; set; }
        public int customOrderCourseCategories { get; set; }
        public int KursPoolSortOrder { get; set; }
        public int shadowitemGroup { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string DescriptiontblKursPoolRTF { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string DescriptionTblKursgruppenRTF { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string DescriptionTblCourseDetailedGroupingRTF { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string DescriptionTblCourseCategoryRTF { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string parsedHTML { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string ReportTextBaustein { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string StundenEinzelbeschreibungen { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string TextBaustein1 { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string TextBaustein2 { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string TextBaustein3 { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string TextBaustein4 { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string WebBemerkung { get; set; }
        public string Keywords { get; set; }
        public string MetaDescription { get; set; }
        public string HiddenField1 { get; set; }
        public string ShortURLName { get; set; }
        public string Zielgruppen { get; set; }
        public string CreditPoints { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string customersPreRequisits { get; set; }
        public string CoursePredecessorsFromCourseBasics { get; set; }
        public string preVisitedCoursesFromCourseBasics { get; set; }
        public string SameKursPoolProductAsRepGuid { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string groupedCourseItems { get; set; }
        public string multiSelectableItemsPrimary { get; set; }
        public string multiSelectableItemsSecondary { get; set; }
        public string multiSelectableItemsTertiary { get; set; }
        public string multiSelectableItemsQuaternary { get; set; }
        public bool UseParticpantQulificationOverride { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string ParticipantQualificationOverrideText { get; set; }
        public bool UseExternalLinkForBooking { get; set; }
        public string ExternalLinkForBooking { get; set; }
        /// <summary>
        /// These fields use the enums of tblKursPool, and an unset value is 0, which is warenkorb
        /// and hatMehrereOptionsWerte respectively.
        /// </summary>
        public tblKursPool.webSchnittstelleBuchungsmechanismus courseBookingOptionsGeneral { get; set; }
        public tblKursPool.webSchnittstelleMultiBookingOption webMultiBookingMechanism { get; set; }
        /// <summary>
        /// Prices are decimal, which avoids binary rounding of money amounts.
        /// </summary>
        public decimal BruttoPreis { get; set; }
        public decimal AnzeigePreis { get; set; }
        /// <summary>
        /// Sonderpreis is an int and istSonderPreis a separate flag, and this class does not link
        /// them.
        /// </summary>
        public int Sonderpreis { get; set; }
        public bool istSonderPreis { get; set; }
        public decimal VAT { get; set; }
        public string PricePerUnitForDisplay { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string extendedPriceInformation { get; set; }
        public bool useAlternativePriceInformation { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string alternativePriceInformation { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string AdditionalPricesPerProduct { get; set; }
        public bool NutzeTarife { get; set; }
        public bool useExtrakostenTabelleBeiBuchung { get; set; }
        public bool useEducationsHelpVoucher { get; set; }
        /// <summary>
        /// TeilnehmerUnlimited is stored beside TeilnehmerLimit, so a reader must check it before
        /// using the limit, as tblKursPool.getMaxTeilnehmer does by returning 1000.
        /// </summary>
        public int TeilnehmerLimit { get; set; }
        public int TeilnehmerMin { get; set; }
        public bool TeilnehmerUnlimited { get; set; }
        /// <summary>
        /// Booking, waiting-list and make-up counts are plain stored ints that change only when the
        /// row itself is rewritten.
        /// </summary>
        public int TeilnehmerAnzahl { get; set; }
        public int Warteliste { get; set; }
        public int NachholerAnzahl { get; set; }
        public int TNID { get; set; }
        public string Trainer { get; set; }
        public string DisplayedName { get; set; }
        public string GuidCourseleader { get; set; }
        /// <summary>
        /// Course-leader lists are unlimited text columns, since a course with many leaders over
        /// many days yields long strings.
        /// </summary>
        [Size(SizeAttribute.Unlimited)]
        public string allCourseleadersNames { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string allCourseLeadersAsGuid { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string allCourseLeadersNamesAsLink { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string allCourseLeadersOfAllDays { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string allCourseLeadersOfAllDaysAsLink { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string allCourseleadersGuidsAllDays { get; set; }
        /// <summary>
        /// VeranstalterAdresse and KursOrtID are plain ints here, whereas tblKursPool and
        /// tblKursTimeline hold object references under these names.
        /// </summary>
        public int VeranstalterAdresse { get; set; }
        public int KursOrtID { get; set; }
        public string Ort { get; set; }
        public string Standort { get; set; }
        public string Standortname { get; set; }
        public string Raum { get; set; }
        public int RaumFarbe { get; set; }
        public string GuidCourseRoom { get; set; }
        public string RoomsRepGuid { get; set; }
        public string locationsRepGuid { get; set; }
        /// <summary>
        /// The location address is held both as whole strings and split into street, postal code
        /// and city.
        /// </summary>
        public string adressLocation { get; set; }
        public string adressLocationReverse { get; set; }
        public string adressLocationStreet { get; set; }
        public string adressLocationPostalCode { get; set; }
        public string adressLocationCity { get; set; }
        /// <summary>
        /// ChannelID and ChannelSet are plain strings, and this class gives them no format or
        /// check.
        /// </summary>
        public string ChannelID { get; set; }
        public string ChannelSet { get; set; }

        /// <summary>
        /// The short weekday of the start, e.g. "Mo".
        /// </summary>
        public string WochentagKurz => StartTime.ToString("ddd");
    }
}
