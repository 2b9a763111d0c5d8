using DevExpress.Data.Filtering;
using DevExpress.Xpo;

namespace K3Daten
{
    /// <summary>
    /// The payment methods of the whole client, kept as XML of a KursOrganizer.PaymentMethodList
    /// in the centralStorageEngine document "PaymentMethods" of the main database. They are read
    /// again when a different session asks.
    /// </summary>
    public class globalPaymentMethods
    {
        private static globalPaymentMethods _instance;
        private readonly Session session;

        private globalPaymentMethods(Session session)
        {
            this.session = session;
            centralStorageEngine dokument = session.FindObject<centralStorageEngine>(new BinaryOperator("DocName", "PaymentMethods"));
            PaymentClient = XmlText<KursOrganizer.PaymentMethodList>.Read(dokument?.RtfText);
        }

        public static globalPaymentMethods Instance(Session session)
        {
            if (_instance == null || _instance.session != session)
            {
                _instance = new globalPaymentMethods(session);
            }
            return _instance;
        }

        public KursOrganizer.PaymentMethodList PaymentClient { get; }
    }
}
