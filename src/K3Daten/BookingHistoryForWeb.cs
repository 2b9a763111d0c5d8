/*
 * Extends the channel-set product record with the booking's own fields, so one object carries both
 * the product part inherited from ChannelSetsData and the contract or course-booking part; like
 * its base, it only holds data set and read elsewhere.
 */
using System;

namespace K3Daten
{
    /// <summary>
    /// A booking of a customer as listed on the web: the product with its links plus the contract
    /// or course booking it comes from.
    /// </summary>
    public class BookingHistoryForWeb : ChannelSetsData
    {
        /// <summary>
        /// The contract key and the course-booking key are ints, and repGuidNMKurseTeilnehmer gives
        /// the course booking a second key; an unset int stays 0.
        /// </summary>
        public int AutoIDNMTeilnehmerTarife { get; set; }
        public int AutoIDNMKurseTeilnehmer { get; set; }
        public string repGuidNMKurseTeilnehmer { get; set; }
        public int RefToTeilnehmer { get; set; }
        public string repTnid { get; set; }
        public string CustomerName { get; set; }
        public languageChoise.languages CustomerLanguage { get; set; }
        public int DokumentID { get; set; }
        public string UID { get; set; }
        public string Description { get; set; }
        public string Beschriftung { get; set; }
        public string Beschriftung_neu { get; set; }
        public string Kursnummer { get; set; }
        public string SeminarNr { get; set; }
        public string DisplayedKursName { get; set; }
        /// <summary>
        /// Uses the buchungsStatus enum, the same type whose abgesagt value CourseHeaderStatus
        /// exposes as Abgesagt.
        /// </summary>
        public buchungsStatus KursStatus { get; set; }
        public string LocationCity { get; set; }
        public string Standortname { get; set; }
        public string TimesForCourses { get; set; }
        public DateTime FromDate { get; set; }
        public DateTime ToDate { get; set; }
        public bool Expired { get; set; }
        public bool abgelaufen { get; set; }
        public bool Storno { get; set; }
        public bool Available { get; set; }
        public bool AsDefinedByCourse { get; set; }
        public bool DurchMitgliedschaftAbgerechnet { get; set; }
        public bool bestanden { get; set; }
        public bool BestaetigungBrief1 { get; set; }
        public bool InvoiceGenerated { get; set; }
        public string InternalNote { get; set; }
        public int LastPaidInvoice { get; set; }
        public int LastUnpaidInvoice { get; set; }
        public decimal letzterVerkaufspreis { get; set; }
        /// <summary>
        /// A decimal separate from letzterVerkaufspreis; nothing here derives one from the other.
        /// </summary>
        public decimal ItemPreis { get; set; }
        public bool UseExternalLinking { get; set; }
        public bool WaitingList { get; set; }
        public string WaitingListidentifier { get; set; }
    }
}
