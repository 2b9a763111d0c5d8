using DevExpress.Xpo;

namespace K3Daten
{
    /// <summary>
    /// A contact person of a location (RefIDtblTeilnehmer holds the contact's TNID).
    /// </summary>
    public class tblNMStandortTeilnehmer : XPCustomObject
    {
        public tblNMStandortTeilnehmer(Session session) : base(session) { }
        public tblNMStandortTeilnehmer() : base() { }

        [Key(true)]
        public int AutoIDNMStandortAnsprechpartner { get; set; }
        public tblKursstandorte RefIDtblStandort { get; set; }
        public int RefIDtblTeilnehmer { get; set; }

        /// <summary>
        /// The contact of RefIDtblTeilnehmer.
        /// </summary>
        public tblTeilnehmer lodadedTeilnehmer => Session.GetObjectByKey<tblTeilnehmer>(RefIDtblTeilnehmer);
    }
}
