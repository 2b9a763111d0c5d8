using DevExpress.Xpo;

namespace K3Daten
{
    /// <summary>
    /// A room of a course location.
    /// </summary>
    public class tblKursortDetails : XPCustomObject
    {
        public tblKursortDetails(Session session) : base(session) { }
        public tblKursortDetails() : base() { }

        [Key(true)]
        public int IDtblStandortDetails { get; set; }
        public bool Aktiv { get; set; }
        public string Merkmal3 { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string Merkmale { get; set; }
        public decimal Mietpreis { get; set; }
        public string Nutzungszeiten { get; set; }
        public string Raum { get; set; }
        public int RaumFarbe { get; set; }
        public byte[] RaumIcon { get; set; }
        public tblKursstandorte refTotblKurstandorte { get; set; }
        public tblKursstandorte tblKursstandorte { get; set; }
        public string repGuid { get; set; }
        public int TeilnehmerLimit { get; set; }
        public int Reihenfolge { get; set; }

        /// <summary>
        /// The location of the room.
        /// </summary>
        public tblKursstandorte KursOrtID => refTotblKurstandorte;

        /// <summary>
        /// The room with its location name, e.g. "Raum 1 (Zentrum)".
        /// </summary>
        public string DisplayName => refTotblKurstandorte == null ? Raum : Raum + " (" + refTotblKurstandorte.Standortname + ")";

        /// <summary>
        /// The room with its location's name and address, e.g. "Raum 1 (Zentrum, Hauptstr. 1, 8000 Zürich)".
        /// </summary>
        public string DisplayNameKomplett => refTotblKurstandorte == null ? Raum : Raum + " (" + refTotblKurstandorte.Standortname + ", " + refTotblKurstandorte.Strasse + " " + refTotblKurstandorte.STHausnummer + ", " + refTotblKurstandorte.PLZ + " " + refTotblKurstandorte.Standort + ")";
    }
}
