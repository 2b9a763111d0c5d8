using DevExpress.Xpo;

namespace K3Daten
{
    /// <summary>
    /// Links a tariff to a course template whose courses it may be used for.
    /// </summary>
    public class tblNMKurseTarife : XPCustomObject
    {
        public tblNMKurseTarife(Session session) : base(session) { }
        public tblNMKurseTarife() : base() { }

        [Key(true)]
        public int AutoIDNMKT { get; set; }
        public tblKursPool RefToKursPool { get; set; }
        public tblMitgliedschaft RefIDToTarif { get; set; }
        public string repGuid { get; set; }
    }
}
