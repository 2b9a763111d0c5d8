using DevExpress.Xpo;

namespace K3Daten
{
    /// <summary>
    /// An entry of a personnel file.
    /// </summary>
    public class personalAkteDetails : XPCustomObject
    {
        public personalAkteDetails(Session session) : base(session) { }
        public personalAkteDetails() : base() { }

        [Key(true)]
        public int ID { get; set; }
        public Personalakte PersonalakteDetails { get; set; }
    }
}
