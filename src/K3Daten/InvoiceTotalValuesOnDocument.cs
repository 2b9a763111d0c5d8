namespace K3Daten
{
    /// <summary>
    /// A value line of the totals printed on an invoice.
    /// </summary>
    public class InvoiceTotalValuesOnDocument
    {
        public enum lineType
        {
            total
        }

        public lineType LineType { get; set; }
        public decimal BruttoValue { get; set; }
    }
}
