/*
 * Maps one product ordered with a contract. The row points to its tblTarifeTeilnehmer through the
 * ReferenceOrderToTarif association and holds the product only as a nullable Guid, which
 * ProductInfos looks up on demand.
 */
using System;
using DevExpress.Xpo;

namespace K3Daten
{
    /// <summary>
    /// A product ordered with a contract (TarifReference).
    /// </summary>
    public class tblOrders : XPCustomObject
    {
        public tblOrders(Session session) : base(session) { }
        public tblOrders() : base() { }

        [Key(true)]
        public Guid Id { get; set; }
        [Association("tblTarifeTeilnehmer-ReferenceOrderToTarif")]
        public tblTarifeTeilnehmer TarifReference { get; set; }
        /// <summary>
        /// When null there is no product, and ProductInfos returns null without querying.
        /// </summary>
        public Guid? ProductID { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string URLToProduct { get; set; }
        public bool IsOnlineResource { get; set; }
        public bool OrderAlreadyCanceled { get; set; }

        /// <summary>
        /// The product of ProductID.
        /// </summary>
        public tblProducts ProductInfos => ProductID.HasValue ? Session.GetObjectByKey<tblProducts>(ProductID.Value) : null;
    }
}
