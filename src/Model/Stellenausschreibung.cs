using DevExpress.Xpo;

namespace K3Daten
{
    /// <summary>
    /// A job posting.
    /// </summary>
    public class Stellenausschreibung : XPCustomObject
    {
        public Stellenausschreibung(Session session) : base(session) { }
        public Stellenausschreibung() : base() { }

        /// <summary>
        /// The key is generated on save. Personalakte.ZuStellenausschreibung points to this record.
        /// </summary>
        [Key(true)]
        public int Id { get; set; }
    }
}
