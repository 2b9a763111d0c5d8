using DevExpress.Xpo;

namespace K3Daten
{
    /// <summary>
    /// A boss-subordinate relation between two contacts (repGuids) within a segment.
    /// </summary>
    public class tblTeilnehmerRelations : XPCustomObject
    {
        public tblTeilnehmerRelations(Session session) : base(session) { }
        public tblTeilnehmerRelations() : base() { }

        public string RefBossGuid { get; set; }
        public string RefSubordinateGuid { get; set; }
        public string RefSegmentID { get; set; }
        public string repGuid { get; set; }
    }
}
