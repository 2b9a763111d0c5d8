using System;
using DevExpress.Xpo;

namespace K3Daten
{
    /// <summary>
    /// A waiting-list entry of a contact for a special course, a course template or a location.
    /// </summary>
    public class tblGlobalWaitingList : XPCustomObject
    {
        public tblGlobalWaitingList(Session session) : base(session) { }
        public tblGlobalWaitingList() : base() { }

        [Key(true)]
        public int ID { get; set; }
        public int idTeilnehmer { get; set; }
        public Guid GuidSpeziellerKurs { get; set; }
        public int idKursart { get; set; }
        public int idLocation { get; set; }
        public string Headline { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string Notiz { get; set; }
        public bool Erledigt { get; set; }
        public string repGuid { get; set; }
    }
}
