using DevExpress.Xpo;

namespace K3Daten
{
    /// <summary>
    /// Links a course leader to a course template he is qualified for
    /// (tblTeilnehmer.AssociatedTeilnehmerToCourseTypes).
    /// </summary>
    public class tblNMKursPoolTeilnehmer : XPCustomObject
    {
        public tblNMKursPoolTeilnehmer(Session session) : base(session) { }
        public tblNMKursPoolTeilnehmer() : base() { }

        [Association("tblTeilnehmer-AssociatedTeilnehmerToCourseTypes")]
        public tblTeilnehmer TeilnehmerData { get; set; }
        public tblKursPool KursPoolData { get; set; }
    }
}
