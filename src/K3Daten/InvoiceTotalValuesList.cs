using System.Collections.Generic;

namespace K3Daten
{
    /// <summary>
    /// The value lines of an invoice's totals (tblCashTermine.getValuesfromInvoicePrintig).
    /// </summary>
    public class InvoiceTotalValuesList
    {
        public List<InvoiceTotalValuesOnDocument> InvoiceValueCollection { get; set; } = new List<InvoiceTotalValuesOnDocument>();
    }
}
