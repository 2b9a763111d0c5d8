/*
 * A plain data holder with no logic: each property is only set and read by other code, so nothing
 * here checks that its values agree with each other or with the referenced contract.
 */
using System;

namespace K3Daten
{
    /// <summary>
    /// A contract, waiting-list or interest entry of a participant as listed in the booking
    /// history.
    /// </summary>
    public class BookingHistory
    {
        /// <summary>
        /// Holds the persistent contract object beside the plain key in AutoIDNMTeilnehmerTarife;
        /// both are set separately, so neither is derived from the other.
        /// </summary>
        public tblTarifeTeilnehmer Contract { get; set; }
        public int Chance { get; set; }
        public int AutoIDNMTeilnehmerTarife { get; set; }
        public int RefToTeilnehmer { get; set; }
        public languageChoise.languages CustomerLanguage { get; set; }
        public string Description { get; set; }
        public string Beschriftung { get; set; }
        public string Beschriftung_neu { get; set; }
        public string Kursnummer { get; set; }
        public string DisplayedKursName { get; set; }
        public string LocationCity { get; set; }
        /// <summary>
        /// FromDate and ToDate are not nullable, so an entry given no date keeps DateTime.MinValue.
        /// </summary>
        public DateTime FromDate { get; set; }
        public DateTime ToDate { get; set; }
        public bool Expired { get; set; }
        public bool abgelaufen { get; set; }
        public bool Storno { get; set; }
        public bool AsDefinedByCourse { get; set; }
        public bool DurchMitgliedschaftAbgerechnet { get; set; }
        public bool bestanden { get; set; }
        public bool BestaetigungBrief1 { get; set; }
        public bool InvoiceGenerated { get; set; }
        public string InternalNote { get; set; }
        public int LastPaidInvoice { get; set; }
        public int LastUnpaidInvoice { get; set; }
        public decimal letzterVerkaufspreis { get; set; }
    }
}
