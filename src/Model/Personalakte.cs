using DevExpress.Xpo;

namespace K3Daten
{
    /// <summary>
    /// A personnel file of a contact, possibly for a job posting.
    /// </summary>
    public class Personalakte : XPCustomObject
    {
        public Personalakte(Session session) : base(session) { }
        public Personalakte() : base() { }

        [Key(true)]
        public int ID { get; set; }
        public tblTeilnehmer AssignedTo { get; set; }
        public Stellenausschreibung ZuStellenausschreibung { get; set; }
    }
}
