/*
 * Stores one course location as a persistent XPO record, keyed by a database-generated integer.
 * The rooms reach it through tblKursortDetails.refTotblKurstandorte. Their DisplayName and
 * DisplayNameKomplett read Standortname, Strasse, STHausnummer, PLZ and Standort from here.
 */
using DevExpress.Xpo;

namespace K3Daten
{
    /// <summary>
    /// A course location with its address; its rooms are tblKursortDetails.
    /// </summary>
    public class tblKursstandorte : XPCustomObject
    {
        public tblKursstandorte(Session session) : base(session) { }
        public tblKursstandorte() : base() { }

        /// <summary>
        /// Key(true) lets the database generate KursStandortID on save, so a new location has no
        /// usable ID until it is saved.
        /// </summary>
        [Key(true)]
        public int KursStandortID { get; set; }
        public bool Aktiv { get; set; }
        public string FaxZentrale { get; set; }
        public bool ImWebAktiv { get; set; }
        /// <summary>
        /// Unlimited size maps these texts to unbounded columns instead of the default string
        /// length.
        /// </summary>
        [Size(SizeAttribute.Unlimited)]
        public string Infos { get; set; }
        public string Kurszeiten1 { get; set; }
        public string Kurszeiten2 { get; set; }
        public string Landeskennzeichen { get; set; }
        public decimal Miete { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string NotizMemo { get; set; }
        public string PLZ { get; set; }
        public string repGuid { get; set; }
        public string Standort { get; set; }
        public string Standortkuerzel { get; set; }
        public string Standortname { get; set; }
        public string STHausnummer { get; set; }
        public string Strasse { get; set; }
        public string TelefonZentrale { get; set; }
        public string ZusatzInfo { get; set; }
        public byte[] allgemeinesBild { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string Zusatzbeschreibung { get; set; }
    }
}
