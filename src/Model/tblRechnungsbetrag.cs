/*
 * Maps one invoice or payout line of a contract, linked to tblTarifeTeilnehmer through the
 * gebuchteTarifeDesTeilnehmerRechnung association. It carries the ordering contact, billing date,
 * net, discount, base and tax amounts, display and booking texts, and processing state. No amount
 * is calculated in this class; callers fill in and read every value.
 */
using System;
using DevExpress.Xpo;

namespace K3Daten
{
    /// <summary>
    /// The invoice (or payout when Rechnung is false) of a contract.
    /// </summary>
    public class tblRechnungsbetrag : XPCustomObject
    {
        public tblRechnungsbetrag(Session session) : base(session) { }
        public tblRechnungsbetrag() : base() { }

        /// <summary>
        /// The association name must be identical to the one on
        /// tblTarifeTeilnehmer.gebuchteTarifeDesTeilnehmerRechnung, or XPO cannot pair this
        /// reference with that collection.
        /// </summary>
        [Association("tblTarifeTeilnehmer-gebuchteTarifeDesTeilnehmerRechnung")]
        public tblTarifeTeilnehmer ReferenzTeilnehmerTarif { get; set; }
        public tblTeilnehmer Besteller { get; set; }
        public bool Rechnung { get; set; }
        public bool RechnungErzeugt { get; set; }
        public int FortlaufendeRENumb { get; set; }
        public int FortlaufendeGutschriftNumber { get; set; }
        public DateTime Abrechnungstag { get; set; }
        public string GuidDesKurses { get; set; }
        public int Einheiten { get; set; }
        public decimal NettoBetrag { get; set; }
        public decimal Steuer { get; set; }
        public decimal Rabatt { get; set; }
        public decimal RabattBetrag { get; set; }
        public decimal SockelBetragNetto { get; set; }
        public string SockelBetragText { get; set; }
        public decimal UmsatzSteuerHauptbetrag { get; set; }
        public decimal UmsatzSteuerSockelBetrag { get; set; }
        public decimal UmsatzsteuerWertWaehrung { get; set; }
        /// <summary>
        /// These unlimited-size columns hold free-form text such as the display string and the
        /// extra-cost table, which can exceed XPO's default length.
        /// </summary>
        [Size(SizeAttribute.Unlimited)]
        public string AnzeigeString { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string ExtraKostenTabelle { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string RabattkartenSpeicher { get; set; }
        public string Buchungstextbasal { get; set; }
        public string Zahlungsart { get; set; }
        public bool Bareinnahme { get; set; }
        public bool Processed { get; set; }
        public string ProcessID { get; set; }
        public string CreatorRE { get; set; }
        public DateTime dateCreateRE { get; set; }
        public string repGuid { get; set; }
    }
}
