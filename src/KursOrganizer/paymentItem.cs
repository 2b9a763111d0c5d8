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
        public string TerminGroup { get; set; } = string.Empty;
        public bool KontoRequired { get; set; }
        public bool isSEPABased { get; set; }
        public bool SetAsStandardAndFallbackPayment { get; set; }

        /// <summary>
        /// Two items are the same payment method when their names are equal, so that the method
        /// of a web booking is found among the methods read from the course.
        /// </summary>
        public static bool operator ==(paymentItem a, paymentItem b)
        {
            return ReferenceEquals(a, b) || (!ReferenceEquals(a, null) && !ReferenceEquals(b, null) && a.NameDesZahlverfahrens == b.NameDesZahlverfahrens);
        }

        public static bool operator !=(paymentItem a, paymentItem b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return obj is paymentItem other && this == other;
        }

        public override int GetHashCode()
        {
            return NameDesZahlverfahrens == null ? 0 : NameDesZahlverfahrens.GetHashCode();
        }
    }
}
