namespace KursOrganizer
{
    /// <summary>
    /// A payment method: its name, the number of instalments and their date group (Year, Quarter
    /// or Month) and whether it needs a bank account or runs by SEPA.
    /// </summary>
    public class paymentItem
    {
        public string NameDesZahlverfahrens { get; set; }
        public int anzahlZahlungen { get; set; }
        public string TerminGroup { get; set; }
        public bool KontoRequired { get; set; }
        public bool isSEPABased { get; set; }
        public bool SetAsStandardAndFallbackPayment { get; set; }
    }
}
