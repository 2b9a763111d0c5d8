using System;
using System.Linq;
using DevExpress.Xpo;

namespace K3Daten
{
    /// <summary>
    /// One date of a course; the course itself is GuidKursID.
    /// </summary>
    public class tblKursTimeline : XPCustomObject
    {
        public tblKursTimeline(Session session) : base(session) { }
        public tblKursTimeline() : base() { }

        [Key(true)]
        public int AutoIDKursDates { get; set; }
        [Association("tblKursTimelineMainEntry-KursTimeLine")]
        public tblKursTimelineMainEntry GuidKursID { get; set; }
        public tblKursPool KursIDReftblKursPool { get; set; }
        public tblKursstandorte KursOrtID { get; set; }
        public tblKursortDetails KursRaumID { get; set; }
        public tblTeilnehmer VeranstalterAdresse { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public bool allDay { get; set; }
        public int AppType { get; set; }
        public int Label { get; set; }
        public buchungsStatus Status { get; set; }
        public string Kursname { get; set; }
        public string Kurskurz { get; set; }
        public string Kursnummer { get; set; }
        public string DisplayedKursName { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string DetaillierteInfos { get; set; }
        public int KursFarbe { get; set; }
        public bool isFull { get; set; }
        public bool KursGestrichen { get; set; }
        public DateTime DateKursstreichung { get; set; }
        public string StreichungsGrund { get; set; }
        public int notContinued { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string RecurrenceStore { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string ReminderStore { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string SchedulerMemo { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string SchedulerMemoPlainText { get; set; }
        [Size(1000)]
        public string ResourceIDs { get; set; }
        public string GebietsZuordnung { get; set; }
        public string InnerGroupingMarker { get; set; }
        public string OldIDsBeforeDelete { get; set; }
        public bool useEinmalkostenBeiBuchung { get; set; }
        public bool useExtrakostenTabelleBeiBuchung { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string PriceInformation { get; set; }
        public string repGuid { get; set; }
        public string RepGuidFromSplittTimeLine { get; set; }

        /// <summary>
        /// The bookings on this date.
        /// </summary>
        [Association("tblKursTimeline-TeilnehmerDesKurses")]
        public XPCollection<tblNMKurseTeilnehmer> TeilnehmerDesKurses => GetCollection<tblNMKurseTeilnehmer>(nameof(TeilnehmerDesKurses));

        /// <summary>
        /// Length of the date in minutes.
        /// </summary>
        public double Duration => (EndTime - StartTime).TotalMinutes;

        /// <summary>
        /// Start and end time, e.g. "18:00 - 19:30".
        /// </summary>
        public string Uhrzeiten => StartTime.ToString("HH:mm") + " - " + EndTime.ToString("HH:mm");

        /// <summary>
        /// The status as a number, for the calendar's status mapping.
        /// </summary>
        public int StatusInt => (int)Status;

        public int VeranstalterAdresseID => VeranstalterAdresse == null ? 0 : VeranstalterAdresse.TNID;

        public string DisplayedKursNameLong => Kursnummer + " - " + DisplayedKursName;

        /// <summary>
        /// The room and location of the date.
        /// </summary>
        public string Location => KursRaumID == null ? string.Empty : KursRaumID.DisplayName;

        /// <summary>
        /// The lesson content of this date as plain text.
        /// </summary>
        public string getStundenbeschreibungLerninhaltPlainText => SchedulerMemoPlainText;

        /// <summary>
        /// The course leaders of this date with first and last name, separated by ", ".
        /// </summary>
        public string getCourseleadersWithFullName => string.Join(", ", TeilnehmerDesKurses.Where(x => x.Teamleiter && x.RefIDtblTeilnehmer != null).Select(x => x.RefIDtblTeilnehmer.Vorname + " " + x.RefIDtblTeilnehmer.Nachname));

        /// <summary>
        /// Participants booked on this date, without make-up participants and waiting list.
        /// </summary>
        public int countParticipants => TeilnehmerDesKurses.Count(x => x.Teilnehmer && !x.Nachholer && !x.WarteListe);

        /// <summary>
        /// Make-up participants on this date.
        /// </summary>
        public int countNachholer => TeilnehmerDesKurses.Count(x => x.Nachholer && !x.WarteListe);

        public int countTotalParticipants => countParticipants + countNachholer;

        /// <summary>
        /// The participant limit of the date: the course's own limit when it overrides the
        /// template, otherwise the template's.
        /// </summary>
        public int maxParticipantsForThisCourse => GuidKursID != null && GuidKursID.OverrideModeParticipants ? GuidKursID.MaxParticipantPersistent : KursIDReftblKursPool?.getMaxTeilnehmer ?? 0;

        public int minParticipantsNeededForThisCourse => GuidKursID != null && GuidKursID.OverrideModeParticipants ? GuidKursID.MinParticipantPersistent : KursIDReftblKursPool?.TeilnehmerMin ?? 0;

        /// <summary>
        /// The credit points that the template assigns to this date: the entry of the template's
        /// per-lesson list at this date's position in the course.
        /// </summary>
        public decimal CreditPointsAssignedToThatLesson
        {
            get
            {
                if (KursIDReftblKursPool == null || GuidKursID == null)
                    return 0;
                var lessons = KursIDReftblKursPool.getCreditPointInformationPerLesson(KursIDReftblKursPool.CreditPointInformationPerLesson).CreditPointsList;
                int index = GuidKursID.KursTimeLine.OrderBy(x => x.StartTime).ToList().IndexOf(this);
                return index >= 0 && index < lessons.Count ? lessons[index].CreditPoints : 0;
            }
        }

        public CBasePriceCourseUnit getPriceInformation(string information)
        {
            return XmlText<CBasePriceCourseUnit>.Read(information);
        }
    }
}
