using System;
using System.Threading.Tasks;
using DevExpress.Xpo;

namespace K3Daten
{
    /// <summary>
    /// A generated document (invoice, credit note, letter, ...) of a contact; the text is RtfText.
    /// </summary>
    public class centralGeneratedDocuments : XPCustomObject
    {
        public enum documentType
        {
            Rechnung,
            Gutschrift,
            Brief,
            EmailTemplate,
            MyBilling
        }

        public centralGeneratedDocuments(Session session) : base(session) { }
        public centralGeneratedDocuments() : base() { }

        [Key(true)]
        public int centralStorageID { get; set; }
        [Association("tblTeilnehmer-TeilnehmerGeneratedDocuments")]
        public tblTeilnehmer RefTotblTeilnehmerGD { get; set; }
        [Association("tblOffersToConfirm-AttachedDocs")]
        public tblOffersToConfirm RefTotblOffersToConfirm { get; set; }
        public string DocName { get; set; }
        public documentType DocumentType { get; set; }
        public DateTime docDate { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string RtfText { get; set; }
        public string repGuid { get; set; }

        /// <summary>
        /// Copies the document in the background to the contact's superior or group head.
        /// </summary>
        public Task SaveDocToSuperior()
        {
            return HelperClassStreamHelper.SaveDocToSuperior(this);
        }
    }
}
