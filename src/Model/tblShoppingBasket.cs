/*
 * Maps a web shop basket whose only declared column is OrderID, an integer key generated on save.
 */
using DevExpress.Xpo;

namespace K3Daten
{
    /// <summary>
    /// A web shop basket.
    /// </summary>
    public class tblShoppingBasket : XPCustomObject
    {
        public tblShoppingBasket(Session session) : base(session) { }
        public tblShoppingBasket() : base() { }

        [Key(true)]
        public int OrderID { get; set; }
    }
}
