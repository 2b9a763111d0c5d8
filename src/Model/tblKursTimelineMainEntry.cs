using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DevExpress.Xpo;

namespace K3Daten
{
    /// <summary>
    /// A course: its dates are KursTimeLine. Start, end, participant counts and leaders are
    /// worked out from the dates on first use and again by updateCalculatedFields.
    /// </summary>
    public class tblKursTimelineMainEntry : XPCustomObject
    {
        /// <summary>
        /// Usage states of a course as the states of Status they are: Undefiniert is the unset
        /// default.
        /// </summary>
        public static class nutzungsStatusType
        {
            public const buchungsStatus Undefiniert = default(buchungsStatus);
            public const buchungsStatus Abgesagt = buchungsStatus.abgesagt;
            public const buchungsStatus Storniert = buchungsStatus.storniert;
        }

        /// <summary>
        /// The state of Status that marks a listing as deleted.
        /// </summary>
        public static class row_Status
        {
            public const buchungsStatus STATUS_ANZEIGE_LOESCHEN = buchungsStatus.istGeloescht;
        }

        private readonly XmlText<tblKurstimeLineMainEntryLanguages> languages = new XmlText<tblKurstimeLineMainEntryLanguages>();
        private bool datesCalculated;
        private bool countsCalculated;
        private DateTime startTime;
        private DateTime endTime;
        private DateTime realFirstDate;
        private DateTime realLastDate;
        private int participants;
        private int participantsFromTodayOn;
        private int waitingList;
        private int nachholer;
        private int participantsPlusNachholer;
        private string leaders;

        public tblKursTimelineMainEntry(Session session) : base(session) { }
        public tblKursTimelineMainEntry() : base() { }

        [Key(true)]
        public Guid GuidKursID { get; set; }
        public tblKursPool KursIDReftblKursPool { get; set; }
        public tblKursortDetails KursRaumID { get; set; }
        public tblTeilnehmer VeranstalterAdresse { get; set; }
        public tblTeilnehmer WebSpezielleKursleiterID { get; set; }
        public tblTeilnehmer AttachedCustomer { get; set; }
        public buchungsStatus Status { get; set; }
        public string Kursname { get; set; }
        public string Kurskurz { get; set; }
        public string Kursnummer { get; set; }
        public string DisplayedKursName { get; set; }
        public DateTime StartTimePersistent { get; set; }
        public DateTime EndTimePersistent { get; set; }
        public bool allDay { get; set; }
        public int AppType { get; set; }
        public int Label { get; set; }
        public int notContinued { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string RecurrenceStore { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string ReminderStore { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string SchedulerMemo { get; set; }
        public decimal BruttoPreis { get; set; }
        public decimal BruttoPreisReduziert { get; set; }
        public bool hatPsychologischenPreis { get; set; }
        public int PsychologischerPreis { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string ExtraKostenTabelle { get; set; }
        public bool useEinmalkostenBeiBuchung { get; set; }
        public bool useExtrakostenTabelleBeiBuchung { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string spezielleWebBemerkung { get; set; }
        public bool isFull { get; set; }
        public bool isNotBookable { get; set; }
        public bool IsWebPublished { get; set; }
        public bool isSpontanBuchung { get; set; }
        public KursFormen KursForm { get; set; }
        public bool OverrideModeParticipants { get; set; }
        public int MaxParticipantPersistent { get; set; }
        public int MinParticipantPersistent { get; set; }
        public string WebinarLink { get; set; }
        public string WebinarAfterVideoLink { get; set; }
        public Guid? ProductIDAfterWebinar { get; set; }
        public Guid SplitGuidID { get; set; }
        public SplitStatusCourse SplitMarkerForSegmentedCourses { get; set; }
        public bool splitProcessed { get; set; }
        public string repGuid { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string languagesInformation { get; set; }

        [Association("tblKursTimelineMainEntry-KursTimeLine")]
        public XPCollection<tblKursTimeline> KursTimeLine => GetCollection<tblKursTimeline>(nameof(KursTimeLine));

        [Association("tblKursTimelineMainEntry-ProjectDates")]
        public XPCollection<ProjectsAppointment> ProjectDates => GetCollection<ProjectsAppointment>(nameof(ProjectDates));

        [Association("tblKursTimelineMainEntry-ToDoListForCourse")]
        public XPCollection<ToDoListsForCourses> ToDoListForCourse => GetCollection<ToDoListsForCourses>(nameof(ToDoListForCourse));

        /// <summary>
        /// Works the start, end, participant counts and leaders out from the course's dates
        /// again, and stores a moved start or end in StartTimePersistent/EndTimePersistent.
        /// </summary>
        public void updateCalculatedFields()
        {
            calculateDates();
            calculateCounts();
            if (StartTimePersistent != startTime || EndTimePersistent != endTime)
            {
                StartTimePersistent = startTime;
                EndTimePersistent = endTime;
                Save();
            }
        }

        private void calculateDates()
        {
            List<tblKursTimeline> dates = KursTimeLine.ToList();
            List<tblKursTimeline> realDates = dates.Where(x => x.Status != buchungsStatus.abgesagt && x.Status != buchungsStatus.istGeloescht).ToList();
            startTime = dates.Count == 0 ? StartTimePersistent : dates.Min(x => x.StartTime);
            endTime = dates.Count == 0 ? EndTimePersistent : dates.Max(x => x.EndTime);
            realFirstDate = realDates.Count == 0 ? startTime : realDates.Min(x => x.StartTime);
            realLastDate = realDates.Count == 0 ? endTime : realDates.Max(x => x.EndTime);
            datesCalculated = true;
        }

        private void calculateCounts()
        {
            List<tblKursTimeline> dates = KursTimeLine.ToList();
            participants = dates.Select(x => x.countParticipants).DefaultIfEmpty().Max();
            participantsFromTodayOn = dates.Where(x => x.StartTime >= DateTime.Today).Select(x => x.countParticipants).DefaultIfEmpty().Max();
            waitingList = dates.Select(x => x.TeilnehmerDesKurses.Count(t => t.WarteListe)).DefaultIfEmpty().Max();
            nachholer = dates.Select(x => x.countNachholer).DefaultIfEmpty().Max();
            participantsPlusNachholer = dates.Select(x => x.countTotalParticipants).DefaultIfEmpty().Max();
            leaders = string.Join(", ", dates.OrderBy(x => x.StartTime).SelectMany(x => x.TeilnehmerDesKurses).Where(x => x.Teamleiter && x.RefIDtblTeilnehmer != null).Select(x => x.RefIDtblTeilnehmer.DisplayName).Distinct());
            countsCalculated = true;
        }

        public DateTime StartTime
        {
            get { if (!datesCalculated) calculateDates(); return startTime; }
        }

        public DateTime EndTime
        {
            get { if (!datesCalculated) calculateDates(); return endTime; }
        }

        /// <summary>
        /// The first date that is not cancelled or deleted.
        /// </summary>
        public DateTime getRealFirstDate
        {
            get { if (!datesCalculated) calculateDates(); return realFirstDate; }
        }

        /// <summary>
        /// The end of the last date that is not cancelled or deleted.
        /// </summary>
        public DateTime getRealLastDate
        {
            get { if (!datesCalculated) calculateDates(); return realLastDate; }
        }

        /// <summary>
        /// The most participants booked on one date.
        /// </summary>
        public int maxParticipantsInCourse
        {
            get { if (!countsCalculated) calculateCounts(); return participants; }
        }

        /// <summary>
        /// The most participants booked on one date from today on.
        /// </summary>
        public int maxParticipantsInCourseFromTodayOn
        {
            get { if (!countsCalculated) calculateCounts(); return participantsFromTodayOn; }
        }

        public int maxWaitingListCandidatesInCourse
        {
            get { if (!countsCalculated) calculateCounts(); return waitingList; }
        }

        public int maxNachholerInCourse
        {
            get { if (!countsCalculated) calculateCounts(); return nachholer; }
        }

        public int maxParticipantsPlusNachholerInCourse
        {
            get { if (!countsCalculated) calculateCounts(); return participantsPlusNachholer; }
        }

        /// <summary>
        /// The special web course leader if one is set, otherwise the leaders of all dates,
        /// separated by ", ".
        /// </summary>
        public string courseLeaderName
        {
            get
            {
                if (WebSpezielleKursleiterID != null)
                    return WebSpezielleKursleiterID.DisplayName;
                if (!countsCalculated)
                    calculateCounts();
                return leaders;
            }
        }

        /// <summary>
        /// The number of dates.
        /// </summary>
        public int anzEinheiten => KursTimeLine.Count;

        /// <summary>
        /// The key of the first date, 0 without dates.
        /// </summary>
        public int AutoIDKursDates => KursTimeLine.OrderBy(x => x.StartTime).Select(x => x.AutoIDKursDates).FirstOrDefault();

        public string DisplayedKursNameLong => Kursnummer + " - " + DisplayedKursName;

        public string Location => KursRaumID == null ? string.Empty : KursRaumID.DisplayName;

        public string courseCity => KursRaumID?.refTotblKurstandorte?.Standort;

        public string courseLocation => KursRaumID?.refTotblKurstandorte?.Standortname;

        /// <summary>
        /// The weekday of the start, e.g. "Montag".
        /// </summary>
        public string Wochentag => StartTime.ToString("dddd");

        /// <summary>
        /// Start and end time of day, e.g. "18:00 - 19:30".
        /// </summary>
        public string Time => StartTime.ToString("HH:mm") + " - " + EndTime.ToString("HH:mm");

        public string CourseGrouping => KursIDReftblKursPool?.CourseGroupingDetail;

        public string Zielgruppen => KursIDReftblKursPool?.Zielgruppen;

        public bool IsWebinar => KursIDReftblKursPool != null && KursIDReftblKursPool.IsWebinar;

        public bool isPromotedCourse => KursIDReftblKursPool != null && KursIDReftblKursPool.PromoteThatKindOfCourse;

        public string PreviewVideoLink => KursIDReftblKursPool?.videoLink;

        public int VeranstalterAdresseID => VeranstalterAdresse == null ? 0 : VeranstalterAdresse.TNID;

        /// <summary>
        /// The price shown: the psychological price when the course has one, else the gross price.
        /// </summary>
        public decimal displayPrice => hatPsychologischenPreis ? PsychologischerPreis : BruttoPreis;

        /// <summary>
        /// True when the course's gross price differs from its template's.
        /// </summary>
        public bool hatUeberarbeitetenAnzeigePreisImWeb => KursIDReftblKursPool != null && BruttoPreis != KursIDReftblKursPool.getBruttoPreis(VeranstalterAdresse);

        /// <summary>
        /// The language texts kept in languagesInformation.
        /// </summary>
        public tblKurstimeLineMainEntryLanguages getLanguages => languages.Get(languagesInformation);

        public void setINITLanguage(tblKurstimeLineMainEntryLanguages value)
        {
            languagesInformation = languages.Set(value);
        }

        /// <summary>
        /// The extra costs of the course as table, read from ExtraKostenTabelle.
        /// </summary>
        public DataTable getExtraKostenTabelleFromString()
        {
            return HelperClassStreamHelper.getExtraKostenTabelleFromString(ExtraKostenTabelle);
        }

        /// <summary>
        /// The webinar link with the participant's authentication code as AuthCode parameter.
        /// </summary>
        public string WebResourseLinkWithAuthentication(string contractRepGuid)
        {
            return withAuthCode(WebinarLink, contractRepGuid);
        }

        /// <summary>
        /// The link to the recording after the webinar with the participant's authentication code
        /// as AuthCode parameter.
        /// </summary>
        public string WebResourseLinkAuthenticationAfterWebinar(string contractRepGuid)
        {
            return withAuthCode(WebinarAfterVideoLink, contractRepGuid);
        }

        private string withAuthCode(string link, string contractRepGuid)
        {
            string code = HelperClassStreamHelper.GetVideoValidationCode(validationSource.Webinar, contractRepGuid, GuidKursID.ToString(), Session);
            return link + (link != null && link.Contains("?") ? "&" : "?") + "AuthCode=" + Uri.EscapeDataString(code);
        }
    }
}
