/*
 * Persistent instalment of a booked tariff, joined to tblTarifeTeilnehmer through an association
 * and carrying amount, tax, bank, SEPA, reminder and accounting fields. CashBetrag is stored as
 * entered. The computed members sign the amount by type and expose two stored fields under other
 * names. They also load the bookings behind credit-note dates from a text passed in, and total an
 * invoice by querying the session for all instalments with the same GroupForSummaryInt.
 */
using System;
using System.Linq;
using DevExpress.Xpo;

namespace K3Daten
{
    /// <summary>
    /// An instalment of a contract: amount, due date, payment data and invoice or credit-note
    /// number (GroupForSummaryInt / GroupForGutschrift).
    /// </summary>
    public class tblCashTermine : XPCustomObject
    {
        public tblCashTermine(Session session) : base(session) { }
        public tblCashTermine() : base() { }

        [Key(true)]
        public int AutoIDCashTermin { get; set; }
        /// <summary>
        /// XPO pairs this with a member of tblTarifeTeilnehmer that carries the same association
        /// name, so the name must never change on one side only.
        /// </summary>
        [Association("tblTarifeTeilnehmer-gebuchteTarifeDesTeilnehmerCashTermine")]
        public tblTarifeTeilnehmer ReferenzTeilnehmerTarif { get; set; }
        /// <summary>
        /// Plain references without Association attributes, so no reverse collection on
        /// tblTeilnehmer is declared through them.
        /// </summary>
        public tblTeilnehmer Besteller { get; set; }
        public tblTeilnehmer VeranstalterAdresse { get; set; }
        public int GroupForSummaryInt { get; set; }
        public int GroupForGutschrift { get; set; }
        public bool IsGutschrift { get; set; }
        public int GutschriftsVorgaenger { get; set; }
        public string GutschriftsTarifIDs { get; set; }
        public int StornoReferenceToTblTarifeTeilnehmerID { get; set; }
        public string UrsprungsIDMahnung { get; set; }
        public int UrsprungsrechungsID { get; set; }
        public int Mahnstufe { get; set; }
        public decimal MahngebuerGesamt { get; set; }
        public int AnzahlZahlungen { get; set; }
        public int zahlungsNummerTeilzahlung { get; set; }
        public DateTime Ausfuehrungstermin { get; set; }
        public DateTime calculatedPaymentDay { get; set; }
        /// <summary>
        /// Kept as entered, positive or negative: getValuesfromInvoicePrintig sums it raw, while
        /// getCashBetragPerType applies the sign rule.
        /// </summary>
        public decimal CashBetrag { get; set; }
        public decimal OriginalNetto { get; set; }
        public decimal Rabatt { get; set; }
        public string RabattText { get; set; }
        public decimal SockelBetragNetto { get; set; }
        public string SockelBetragText { get; set; }
        public decimal UmsatzSteuerHauptbetrag { get; set; }
        public decimal UmsatzSteuerSockelBetrag { get; set; }
        public decimal UmsatzsteuerWertWaehrung { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string UmsatzsteuerDetailBetraege { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string ExtraKostenTabelle { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string RabattkartenSpeicher { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string AdditionalPricesPerProduct { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string AnzeigeString { get; set; }
        public string Waehrung { get; set; }
        public string Zahlart { get; set; }
        public string VoucherCodeUsedForThatInvoice { get; set; }
        public bool Auszahlung { get; set; }
        public bool Barzahlung { get; set; }
        public string KontoInhaber { get; set; }
        public string Bank { get; set; }
        public string Ort { get; set; }
        public string Blz { get; set; }
        public string Konto { get; set; }
        public string IBANKunde { get; set; }
        public string BICKunde { get; set; }
        public string KontonummerBankabgleich { get; set; }
        public string ESRKontoInformation { get; set; }
        public string ESRCodierZeileKurz { get; set; }
        public string ESRCodierZeileLang { get; set; }
        public bool processedSpecialESR { get; set; }
        public bool isSEPAProcessed { get; set; }
        public bool usedSEPACore { get; set; }
        public string SEPAStateAbbuchungAbfolge { get; set; }
        public string SEPAUsedCompanyIBAN { get; set; }
        public string SEPAUsedEndToEndReference { get; set; }
        public bool RuecklastschriftVerbuchen { get; set; }
        public string Buchungsvermerk1 { get; set; }
        public string Buchungsvermerk2 { get; set; }
        public string Buchungsvermerk3 { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string BuchungsvermerkLong { get; set; }
        public bool isProcessedCashTermine { get; set; }
        public DateTime bezahltAm { get; set; }
        /// <summary>
        /// The amount already paid on an instalment that is not fully paid.
        /// </summary>
        public decimal paymentAmountStatus { get; set; }
        public bool paymentManuallyDocumented { get; set; }
        public string ProcessIDCashTermine { get; set; }
        public bool entwertet { get; set; }
        public bool forDeletion { get; set; }
        public bool isRestAbrechnungProcessed { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string RestTermineKundenabrechnung { get; set; }
        public bool inBuchhaltungUebertragen { get; set; }
        public bool inBuchhaltungUebertragenKasse { get; set; }
        public bool inBuchhaltungUebertragenVerrechnungen { get; set; }
        public bool isProcessedJournal { get; set; }
        public int BuchhaltungsstapelNummer { get; set; }
        public int BuchhaltungsstapelNummerVProbe { get; set; }
        public int reportNumber { get; set; }
        public int docID { get; set; }
        public DateTime dokErstelltAm { get; set; }
        public int receiptDocID { get; set; }
        public DateTime lastCreatedReceiptDate { get; set; }
        public string CreatorCashTermin { get; set; }
        public DateTime dateCreateCashTermine { get; set; }
        public string repGuid { get; set; }

        /// <summary>
        /// Read-only second name for dokErstelltAm; it has no setter, so writes must go to
        /// dokErstelltAm.
        /// </summary>
        public DateTime docErstelltAm => dokErstelltAm;

        /// <summary>
        /// The amount with its sign: credit notes and payouts count negative.
        /// </summary>
        public decimal getCashBetragPerType => IsGutschrift || Auszahlung ? -Math.Abs(CashBetrag) : CashBetrag;

        /// <summary>
        /// Read-only second name for paymentAmountStatus.
        /// </summary>
        public decimal getPaymentAmountPaidValue => paymentAmountStatus;

        /// <summary>
        /// The course dates billed to a course leader afterwards with this credit note
        /// (RestTermineKundenabrechnung), each with its booking in Data.
        /// </summary>
        public CNachberechnungsDaten getRestTermineKundenabrechnung(string termine)
        {
            // Parses the string passed in, not the RestTermineKundenabrechnung property, so the
            // caller chooses the source text.
            CNachberechnungsDaten result = XmlText<CNachberechnungsDaten>.Read(termine);
            // Each item's Data gets the booking whose key is AutoIDNMTeilnehmerKurse, loaded in
            // this object's Session; GetObjectByKey yields null when no such booking exists, so
            // Data can be null.
            foreach (sonderTermineAbrechnung item in result.Data)
                item.Data = Session.GetObjectByKey<tblNMKurseTeilnehmer>(item.AutoIDNMTeilnehmerKurse);
            return result;
        }

        /// <summary>
        /// The totals of the invoice (GroupForSummaryInt) as printed: the gross total of its valid
        /// instalments that are not credit notes or reminders (Mahnstufe 0).
        /// </summary>
        public InvoiceTotalValuesList getValuesfromInvoicePrintig()
        {
            InvoiceTotalValuesList values = new InvoiceTotalValuesList();
            // A group number of zero or below means there is no invoice to total, so the empty
            // list returns without a query.
            if (GroupForSummaryInt <= 0)
                return values;
            // Sums raw CashBetrag over every instalment of the same group that is not entwertet,
            // not a credit note and at Mahnstufe 0. For example, a group holding 100, 100 and an
            // entwertet 50 totals 200. ToList loads the matches before summing in memory.
            decimal total = new XPQuery<tblCashTermine>(Session)
                .Where(x => x.GroupForSummaryInt == GroupForSummaryInt && !x.entwertet && !x.IsGutschrift && x.Mahnstufe == 0)
                .ToList()
                .Sum(x => x.CashBetrag);
            // Exactly one total line is added, even when nothing matched, in which case its
            // BruttoValue is 0.
            values.InvoiceValueCollection.Add(new InvoiceTotalValuesOnDocument { LineType = InvoiceTotalValuesOnDocument.lineType.total, BruttoValue = total });
            return values;
        }
    }
}
