/*
 * Maps a product sold over the web: names and catalog texts, category and channel strings, gross
 * price with VAT, availability flags and dates, and links to the resource and its preview. Apart
 * from the columns, the class has one behaviour: WebResourseLinkWithAuthentication builds the
 * authentication query part that a contract uses to open the product.
 */
using System;
using DevExpress.Xpo;

namespace K3Daten
{
    /// <summary>
    /// A product sold over the web: a video, document or other online resource.
    /// </summary>
    public class tblProducts : XPCustomObject
    {
        public tblProducts(Session session) : base(session) { }
        public tblProducts() : base() { }

        /// <summary>
        /// Key(true) makes XPO generate the Guid when a new product is saved, and
        /// tblOrders.ProductID refers to this value.
        /// </summary>
        [Key(true)]
        public Guid ID { get; set; }
        public string ProductName { get; set; }
        /// <summary>
        /// Unlimited size removes XPO's default string length of 100 characters for this column, so
        /// long descriptions are not cut off.
        /// </summary>
        [Size(SizeAttribute.Unlimited)]
        public string ProductDescription { get; set; }
        public string InternalShortCode { get; set; }
        public string ShortURLName { get; set; }
        public string Categories { get; set; }
        public string CourseCategory { get; set; }
        public string Kursgruppe { get; set; }
        public string Zielgruppen { get; set; }
        public string ChannelID { get; set; }
        public string ChannelSet { get; set; }
        public string multiSelectableItemsPrimary { get; set; }
        public string multiSelectableItemsSecondary { get; set; }
        public string multiSelectableItemsTertiary { get; set; }
        public string multiSelectableItemsQuaternary { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string TextBaustein1 { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string TextBaustein2 { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string TextBaustein3 { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string TextBaustein4 { get; set; }
        public decimal BruttoPreis { get; set; }
        public decimal VAT { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string AdditionalPricesPerProduct { get; set; }
        public bool Available { get; set; }
        public bool IsWebVisible { get; set; }
        public bool IsWebRessource { get; set; }
        public bool MoodleAssociatedProduct { get; set; }
        public bool ShowAsSingleProductForWarehouse { get; set; }
        /// <summary>
        /// This date is not nullable, so an unset start reads as DateTime.MinValue, while
        /// ExpiredDate can be null.
        /// </summary>
        public DateTime ProductIsAvailableFrom { get; set; }
        public DateTime? ExpiredDate { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string LinkToRessource { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string LinkToPreviewRessource { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string MultiTargetUrls { get; set; }
        public string VideoLength { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string CourseleadersRepGuids { get; set; }

        /// <summary>
        /// The query part "?AuthCode=..." with which the contract (repGuid) may open the product.
        /// </summary>
        public string WebResourseLinkWithAuthentication(string contractRepGuid = "")
        {
            // The code comes from HelperClassStreamHelper.GetVideoValidationCode for this
            // product's ID and the given contract. Uri.EscapeDataString percent-encodes characters
            // such as '+', '/' and '=' so the code stays a single query value. Because the result
            // starts with '?', it belongs on a URL that has no query string yet.
            return "?AuthCode=" + Uri.EscapeDataString(HelperClassStreamHelper.GetVideoValidationCode(validationSource.Product, contractRepGuid, ID.ToString(), Session));
        }
    }
}
