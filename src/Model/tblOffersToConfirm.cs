using DevExpress.Xpo;

namespace K3Daten
{
    /// <summary>
    /// An offer that a customer confirms online, for the contract RepGuidTarifeTeilnehmer.
    /// </summary>
    public class tblOffersToConfirm : XPCustomObject
    {
        public tblOffersToConfirm(Session session) : base(session) { }
        public tblOffersToConfirm() : base() { }

        public string RepGuidTarifeTeilnehmer { get; set; }

        [Association("tblOffersToConfirm-AttachedDocs")]
        public XPCollection<centralGeneratedDocuments> AttachedDocs => GetCollection<centralGeneratedDocuments>(nameof(AttachedDocs));
    }
}
