namespace K3Daten.Data
{
    /// <summary>
    /// A loaded cash entry (Datensatz) with the values that the lists and invoice totals read.
    /// </summary>
    public class cashTermineWrapper
    {
        public tblCashTermine Datensatz { get; set; }
        public int AutoIDCashTermin { get; set; }

        /// <summary>
        /// The key of the wrapped entry, by which procHelper.reloadCashtermin finds it.
        /// </summary>
        public int AutoIDKursDates { get; set; }

        /// <summary>
        /// The participant of the entry's tariff.
        /// </summary>
        public int TNID { get; set; }

        /// <summary>
        /// The GUID of the course of the entry's tariff, as text.
        /// </summary>
        public string GuidIDKurs { get; set; }

        public decimal CashBetrag { get; set; }
        public bool entwertet { get; set; }
        public bool IsGutschrift { get; set; }
        public bool isProcessedCashTermine { get; set; }
        public int GroupForSummaryInt { get; set; }
        public int GroupForGutschrift { get; set; }
    }
}
