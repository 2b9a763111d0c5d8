using System.Collections.Generic;

namespace KursOrganizer
{
    /// <summary>
    /// The payment methods offered for a course template, a tariff or the whole client.
    /// </summary>
    public class PaymentMethodList
    {
        public List<paymentItem> ClientConfiguration { get; set; } = new List<paymentItem>();
    }
}
