/*
 * Maps one contract of a contact: its holder, ordering contact and applicant, the booked tariff,
 * an optional course, the period, and many status, discount, voucher, SEPA, cancellation and
 * document fields. Three associations provide its instalments, invoice lines and ordered products.
 * Read-only properties pass through values of the holder, tariff and course and return null or a
 * default when a link is empty. totalTurnovers and lastInvoice filter and aggregate the loaded
 * instalments in memory, and the get/set helpers convert long text columns with XmlText.
 */
using System;
using System.Linq;
using DevExpress.Xpo;

namespace K3Daten
{
    /// <summary>
    /// A contract of a contact: a booked tariff (RefIDToTarif), for a course (GuidIDFromCourse)
    /// or on its own, with its instalments and invoices.
    /// </summary>
    public class tblTarifeTeilnehmer : XPCustomObject
    {
        public tblTarifeTeilnehmer(Session session) : base(session) { }
        public tblTarifeTeilnehmer() : base() { }

        // Column order: SELECT * readers take the ninth column (GuidIDFromCourse) by index.
        [Key(true)]
        public int AutoIDNMTeilnehmerTarife { get; set; }
        /// <summary>
        /// Pairs with tblTeilnehmer.TarifeTeilnehmer under the same association name;
        /// RefIDTeilnehmer and participantName both read through this reference.
        /// </summary>
        [Association("tblTeilnehmer-TarifeTeilnehmer")]
        public tblTeilnehmer RefToTeilnehmer { get; set; }
        /// <summary>
        /// When this is null, tarifKind falls back to the default value of
        /// tblMitgliedschaft.tarifArt and Description returns null.
        /// </summary>
        public tblMitgliedschaft RefIDToTarif { get; set; }
        public tblTeilnehmer Besteller { get; set; }
        public tblTeilnehmer Applicant { get; set; }
        public DateTime FromDate { get; set; }
        public DateTime ToDate { get; set; }
        public bool Expired { get; set; }
        /// <summary>
        /// This is null for a contract booked on its own; Kursnummer, DisplayedKursName,
        /// KursBezeichung and CourseGrouping then return null.
        /// </summary>
        public tblKursTimelineMainEntry GuidIDFromCourse { get; set; }
        /// <summary>
        /// References another contract row; ZurVerrechnungGenutzt is set independently of this
        /// reference.
        /// </summary>
        public tblTarifeTeilnehmer VerrechnungsID { get; set; }
        public bool ZurVerrechnungGenutzt { get; set; }
        public bool DurchMitgliedschaftAbgerechnet { get; set; }
        public DateTime dateCreate { get; set; }
        public string Creator { get; set; }
        public string Anmeldeart { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string Buchungsvermerk { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string InternalNote { get; set; }
        public int ContractsState { get; set; }
        public int CountDatesLeft { get; set; }
        public int GroupIndex { get; set; }
        public int KursGruppenBildung { get; set; }
        public string paymentMethod { get; set; }
        public languageChoise.languages CustomerLanguage { get; set; }
        public bool RabattCard { get; set; }
        public bool RabattCardUsedWithCourseTarif { get; set; }
        public decimal abweichenderRabattkartenwert { get; set; }
        public string RabattKartentext { get; set; }
        public string RabattText { get; set; }
        public bool verguenstigterPreis { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string ExtraKostenTabelle { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string AdditionalPricesPerProduct { get; set; }
        public string GutscheinCode { get; set; }
        public string PreDocumentedVoucherCodes { get; set; }
        public string GutscheinCodeUsedInOutputMedium { get; set; }
        public string gutscheinSendTo { get; set; }
        public string GutschriftstarifVerrechnungsIDs { get; set; }
        public bool useGeneralCourseUnitCredits { get; set; }
        public decimal courseUnitCredits { get; set; }
        public int courseUnitCreditMeasurement { get; set; }
        public decimal vorGemerkteVerbrauchteEinheiten { get; set; }
        public bool anmeldungGenerated { get; set; }
        public bool documentGenerated { get; set; }
        public bool CertificateGenerated { get; set; }
        public int docIDBooking { get; set; }
        public int docIDStornoDoc { get; set; }
        public bool passFailTest { get; set; }
        public bool hasFilledSurveyData { get; set; }
        public bool isFinalAccounted { get; set; }
        public bool alreadyRegisteredOnWebBooking { get; set; }
        public bool hasConfirmedContract { get; set; }
        public DateTime contractAndSepaConfirmedDate { get; set; }
        public string SEPAMandatsReference { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string SEPAAlteMandatsReferences { get; set; }
        public bool Prolongued { get; set; }
        public bool QuitByCustomer { get; set; }
        public DateTime dateQuitedOutOfConract { get; set; }
        public DateTime DateToCancelTheContract { get; set; }
        public string ContractQuitReason { get; set; }
        public string ContractQuitDocumentedBy { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string ContractHistory { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string PauseTimeStorage { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string ClassStorage { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string fieldExtensions { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string OfferInformation { get; set; }
        public string getOfferUnderlayingTarif { get; set; }
        public string CardID { get; set; }
        public string MiFareCardUID { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string EWVInformation { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string ExtendedEWVTickets { get; set; }
        public string repGuid { get; set; }

        /// <summary>
        /// Instalment rows of this contract; their entwertet, IsGutschrift, isProcessedCashTermine
        /// and GroupForSummaryInt values drive totalTurnovers and lastInvoice.
        /// </summary>
        [Association("tblTarifeTeilnehmer-gebuchteTarifeDesTeilnehmerCashTermine")]
        public XPCollection<tblCashTermine> gebuchteTarifeDesTeilnehmerCashTermine => GetCollection<tblCashTermine>(nameof(gebuchteTarifeDesTeilnehmerCashTermine));

        /// <summary>
        /// Pairs with tblRechnungsbetrag.ReferenzTeilnehmerTarif, and the association names on both
        /// sides must stay identical.
        /// </summary>
        [Association("tblTarifeTeilnehmer-gebuchteTarifeDesTeilnehmerRechnung")]
        public XPCollection<tblRechnungsbetrag> gebuchteTarifeDesTeilnehmerRechnung => GetCollection<tblRechnungsbetrag>(nameof(gebuchteTarifeDesTeilnehmerRechnung));

        /// <summary>
        /// Pairs with tblOrders.TarifReference under the same association name.
        /// </summary>
        [Association("tblTarifeTeilnehmer-ReferenceOrderToTarif")]
        public XPCollection<tblOrders> ReferenceOrderToTarif => GetCollection<tblOrders>(nameof(ReferenceOrderToTarif));

        public tblTeilnehmer RefIDTeilnehmer => RefToTeilnehmer;

        /// <summary>
        /// tarifKind is never null, so a missing tariff cannot be told apart from a tariff whose
        /// kind equals the default value.
        /// </summary>
        public tblMitgliedschaft.tarifArt tarifKind => RefIDToTarif == null ? default : RefIDToTarif.tarifDefinition;

        public string Description => RefIDToTarif?.Description;

        public string Kursnummer => GuidIDFromCourse?.Kursnummer;

        public string DisplayedKursName => GuidIDFromCourse?.DisplayedKursName;

        /// <summary>
        /// A missing course and a course without a pool entry both give null.
        /// </summary>
        public string KursBezeichung => GuidIDFromCourse?.KursIDReftblKursPool?.KursBezeichung;

        public string CourseGrouping => GuidIDFromCourse?.CourseGrouping;

        /// <summary>
        /// Uses the holder's DisplayNameFullTitels, which falls back to the organisation name when
        /// the contact has no name parts.
        /// </summary>
        public string participantName => RefToTeilnehmer?.DisplayNameFullTitels;

        /// <summary>
        /// The sum of the contract's valid instalments, credit notes and payouts counting negative.
        /// </summary>
        public decimal totalTurnovers => gebuchteTarifeDesTeilnehmerCashTermine.Where(x => !x.entwertet).Sum(x => x.getCashBetragPerType);

        /// <summary>
        /// The invoice number of the latest paid instalment; 0 without one.
        /// </summary>
        public int LastPaidInvoice => lastInvoice(true);

        /// <summary>
        /// The invoice number of the latest unpaid instalment; 0 without one.
        /// </summary>
        public int LastUnpaidInvoice => lastInvoice(false);

        /// <summary>
        /// Keeps instalments with the requested paid state and drops voided ones, credit notes and
        /// those with a GroupForSummaryInt of 0 or less. It then takes the group number of the
        /// latest Ausfuehrungstermin. FirstOrDefault gives 0 when nothing matches, and the &gt; 0
        /// filter keeps that apart from a real number. For example, paid groups 12 on 1 March and
        /// 15 on 1 May give 15.
        /// </summary>
        private int lastInvoice(bool paid)
        {
            return gebuchteTarifeDesTeilnehmerCashTermine
                .Where(x => x.isProcessedCashTermine == paid && !x.entwertet && !x.IsGutschrift && x.GroupForSummaryInt > 0)
                .OrderByDescending(x => x.Ausfuehrungstermin)
                .Select(x => x.GroupForSummaryInt)
                .FirstOrDefault();
        }

        /// <summary>
        /// Deserializes the string that is passed in, not the ContractHistory column, so pass
        /// ContractHistory to read the stored history.
        /// </summary>
        public ContracthistoryList getContractHistory(string history)
        {
            return XmlText<ContracthistoryList>.Read(history);
        }

        /// <summary>
        /// Replaces the whole ContractHistory column; to add an entry, read the list, change it and
        /// write it back.
        /// </summary>
        public void setContractHistory(ContracthistoryList history)
        {
            ContractHistory = XmlText<ContracthistoryList>.Write(history);
        }

        /// <summary>
        /// Reads only its argument, like getContractHistory, and this class has no matching setter
        /// for PauseTimeStorage.
        /// </summary>
        public PauseTimesList getPauseStorage(string pauses)
        {
            return XmlText<PauseTimesList>.Read(pauses);
        }

        /// <summary>
        /// Overwrites the ClassStorage column; this class has no getter that reads it back.
        /// </summary>
        public void setClassStorages(ClassStorage storage)
        {
            ClassStorage = XmlText<ClassStorage>.Write(storage);
        }
    }
}
