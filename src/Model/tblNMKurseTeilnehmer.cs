/*
 * Links one course date (tblKursTimeline) to one contact (tblTeilnehmer) through XPO associations,
 * and carries that contact's role, attendance and billing state for the date. The roles are
 * separate booleans, so a row can have any mix of them set. tblKursTimelineMainEntry reads
 * WarteListe, Teamleiter and RefIDtblTeilnehmer from each date's TeilnehmerDesKurses to count
 * waiting lists and list leaders. getTermineKundenabrechnung turns stored billing text into
 * objects and loads each referenced booking through this row's Session.
 */
using System;
using DevExpress.Xpo;

namespace K3Daten
{
    /// <summary>
    /// A contact on one course date: as participant, course leader (Teamleiter), assistant,
    /// waiting list or undecided, with attendance and billing state.
    /// </summary>
    public class tblNMKurseTeilnehmer : XPCustomObject
    {
        public tblNMKurseTeilnehmer(Session session) : base(session) { }
        public tblNMKurseTeilnehmer() : base() { }

        /// <summary>
        /// Database-generated key; a new row gets its number on save.
        /// </summary>
        [Key(true)]
        public int AutoIDNMKursTeilnehmer { get; set; }
        /// <summary>
        /// The association name must equal the one on the tblKursTimeline side for XPO to pair this
        /// reference with that date's TeilnehmerDesKurses collection.
        /// </summary>
        [Association("tblKursTimeline-TeilnehmerDesKurses")]
        public tblKursTimeline RefIDtblKursTimeline { get; set; }
        /// <summary>
        /// Paired with tblTeilnehmer.KursTermineDesTeilnehmers by association name. Rows whose
        /// contact is null are skipped when course leader names are built.
        /// </summary>
        [Association("tblTeilnehmer-KursTermineDesTeilnehmers")]
        public tblTeilnehmer RefIDtblTeilnehmer { get; set; }
        public Guid GuidIDKurs { get; set; }
        public DateTime BookingDate { get; set; }
        /// <summary>
        /// Rows with Teamleiter set and a contact supply tblKursTimelineMainEntry's leader list.
        /// Names follow date order and each appears once: leaders A on Monday and A, B on Tuesday
        /// give "A, B".
        /// </summary>
        public bool Teamleiter { get; set; }
        public bool CoTrainer { get; set; }
        public bool Assistent { get; set; }
        public bool Teilnehmer { get; set; }
        public bool Unentschlossen { get; set; }
        public bool Nachholer { get; set; }
        public int TeilnehmernummerIndex { get; set; }
        /// <summary>
        /// Counted per date. maxWaitingListCandidatesInCourse takes the largest count of any one
        /// date, so dates with 2 and 3 waiting give 3, not 5.
        /// </summary>
        public bool WarteListe { get; set; }
        public bool WarteListeProcessed { get; set; }
        public bool AppointmentToConfirm { get; set; }
        public bool AppointmentToConfirmForThisDate { get; set; }
        public bool Anwesend { get; set; }
        public decimal AttendanceInPercent { get; set; }
        public string AbwesenheitsGrund { get; set; }
        public bool KursGestrichen { get; set; }
        public DateTime DateKursstreichung { get; set; }
        public string StreichungsGrund { get; set; }
        public bool ClosedCase { get; set; }
        public tblTarifeTeilnehmer VerrechnungsID { get; set; }
        public tblMitgliedschaft VerrechnungstarifTeilnahme { get; set; }
        public bool mitTarifVerrechnet { get; set; }
        public bool mitZertifikatAbgerechnet { get; set; }
        public bool NachtraeglicheRechnungslegung { get; set; }
        public string AbrechnungsIDRechnung { get; set; }
        public int AbrechnungsID { get; set; }
        public int AbrechnungsIDBroker { get; set; }
        public DateTime abgerechnetAm { get; set; }
        public bool InAbrechnungEingetragen { get; set; }
        public bool isProcessedCourseLeaderPayment { get; set; }
        public bool isProcessedWithBroker { get; set; }
        public decimal AbrechnungsbetragKursleiter { get; set; }
        public decimal AbrechnungsBetragKursleiterZuschlag { get; set; }
        public decimal ProvisionsGebuehr { get; set; }
        public int billedParticipants { get; set; }
        public string CostCentre { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string Note { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string UniqueNoteFromBooking { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string PriceInformation { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string termineTrainerAbrechnung { get; set; }
        public string repGuid { get; set; }

        /// <summary>
        /// The participants' course dates this course-leader date was billed with
        /// (termineTrainerAbrechnung), each with its booking in Data.
        /// </summary>
        public CAbrechnungsdatenJeTermin getTermineKundenabrechnung(string termine)
        {
            // Parses the string passed in, not termineTrainerAbrechnung itself, so callers supply
            // that text.
            CAbrechnungsdatenJeTermin result = XmlText<CAbrechnungsdatenJeTermin>.Read(termine);
            // Each entry's AutoIDNMTeilnehmerKurse is looked up in this row's Session and the
            // loaded row replaces Data. XPO's GetObjectByKey gives null when no row has that key.
            foreach (sonderTermineAbrechnung item in result.Data)
                item.Data = Session.GetObjectByKey<tblNMKurseTeilnehmer>(item.AutoIDNMTeilnehmerKurse);
            // The loaded rows live only in the returned object; nothing is saved or written back
            // to termineTrainerAbrechnung.
            return result;
        }
    }
}
