using DevExpress.Xpo;
using K3Daten;

namespace K3.MarketingTool
{
    /// <summary>
    /// A stored marketing filter: for a voucher tariff, the courses, products and tariffs the
    /// voucher may be used for.
    /// </summary>
    public class MarketingFilterStorage : XPCustomObject
    {
        public MarketingFilterStorage(Session session) : base(session) { }
        public MarketingFilterStorage() : base() { }

        public FilterType FilterType { get; set; }
        public tblMitgliedschaft K3MitgliedschaftenRelation { get; set; }
        /// <summary>
        /// The MarketingFilter as XML.
        /// </summary>
        [Size(SizeAttribute.Unlimited)]
        public string FilterContents { get; set; }

        public MarketingFilter GetFilterContents()
        {
            return XmlText<MarketingFilter>.Read(FilterContents);
        }
    }
}
