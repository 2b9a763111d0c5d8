using DevExpress.Xpo;

namespace K3Daten
{
    /// <summary>
    /// A document (centralStorageID) of a personnel file.
    /// </summary>
    public class personalAkteDokumente : XPCustomObject
    {
        public personalAkteDokumente(Session session) : base(session) { }
        public personalAkteDokumente() : base() { }

        public Personalakte PersonalAkteDokumente { get; set; }
        public int centralStorageID { get; set; }
    }
}
