/*
 * Builds, for a list of course appointments, the rows that pair each appointment with a course
 * leader who could take it or already holds it. The constructor does all the work. It takes the
 * course pool item of the first appointment and picks candidate leaders from the central data
 * store, either by that exact pool item or by its course group. It can drop leaders with no
 * planned availability over the whole span of the appointments, and it adds leaders already
 * assigned on any appointment. It then pairs every appointment with every remaining leader and
 * records in findResults either a bookable row or an already-assigned row.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using K3Daten.Data;
using KursOrganizer.Common.DateAndTime;

namespace K3Daten.AvailabilityHandling
{
    public class CourseleaderMatchingForGivenTimeline
    {
        /// <summary>
        /// Pool item of the first appointment. It is set in the constructor before either leader
        /// query runs, because both queries compare against it.
        /// </summary>
        private tblKursPool _courseWeNeedACoachFor;

        #region properties

        public List<tblKursTimeline> TimelineList
        {
            get { return timelineList; }
            set { timelineList = value; }
        }

        public FindUsage Usage
        {
            get { return usage; }
            set { usage = value; }
        }

        #endregion properties

        /// <summary>
        /// Chooses the candidate query: DefinedCourse matches the exact pool item ID, CourseGroup
        /// matches its course group, and Undefiend makes the constructor return with no results.
        /// </summary>
        public enum FindUsage
        {
            [LocalizedEnumDescription("Defined Course")]
            DefinedCourse,

            [LocalizedEnumDescription("Course Group")]
            CourseGroup,

            [LocalizedEnumDescription("Undefiend")]
            Undefiend,
        }

        private FindUsage usage;
        private List<tblKursTimeline> timelineList;

        /// <summary>
        /// Filled only by the constructor, with at most one row per appointment and leader pair. It
        /// stays empty for an empty timeline list or for Undefiend.
        /// </summary>
        public BindingList<FindResults> findResults = new BindingList<FindResults>();

        private int TopResults = 5;

        /// <summary>
        /// Constructor - fills findResults with the matching course leaders
        /// </summary>
        /// <param name="list"></param>
        /// <param name="usage"></param>
        public CourseleaderMatchingForGivenTimeline(List<tblKursTimeline> list, FindUsage usage = FindUsage.DefinedCourse,
            bool CheckAvailibility = true, int ReturnResults = 5)
        {
            TimelineList = list;
            TopResults = ReturnResults;

            // An empty list ends construction here, so findResults stays empty and no pool item is
            // read.
            if (TimelineList.Count == 0)
            {
                return;
            }

            _courseWeNeedACoachFor = TimelineList.FirstOrDefault().KursIDReftblKursPool;

            List<tblTeilnehmer> courseLeaderList = null;
            switch (usage)
            {
                case FindUsage.DefinedCourse:
                    courseLeaderList = GetCourseLeaderSpecificPoolItem;
                    break;

                case FindUsage.CourseGroup:
                    courseLeaderList = GetCourseLeaderCourseGroup;
                    break;

                case FindUsage.Undefiend:
                    return;
            }

            //Remove CourseLeaders which are not available in this time period
            List<tblTeilnehmer> finalCourseLeaderList = new List<tblTeilnehmer>();

            // Availability is checked once per leader over the span from the earliest appointment
            // start to the latest end, not per appointment, so one long-enough slot anywhere in
            // that span lets the leader pass.
            if (CheckAvailibility)
            {
                foreach (tblTeilnehmer coachInPool in courseLeaderList)
                {
                    if 
                    (CheckAvailability
                        (
                            TimelineList.Min(x => x.StartTime),
                            TimelineList.Max(x => x.EndTime),
                            coachInPool
                        )
                    )
                        finalCourseLeaderList.Add(coachInPool);
                }
            }
            else
            {
                finalCourseLeaderList.AddRange(courseLeaderList);
            }




            //Now get all the Course leaders in appointmen which are not elegible
            //but already assigned in a course
            foreach (tblKursTimeline appointment in TimelineList)
            {
                // Leaders holding a team-leader entry on any appointment are kept even if the pool
                // query or the availability filter dropped them, so their assignments still show;
                // the Contains check below prevents duplicates.
                var currentCourseLeaders = (from c in appointment.TeilnehmerDesKurses where c.Teamleiter select c.RefIDtblTeilnehmer);

                foreach (tblTeilnehmer courseLeader in currentCourseLeaders)
                {
                    if (finalCourseLeaderList.Contains(courseLeader) == false)
                        finalCourseLeaderList.Add(courseLeader);

                }
            }

            foreach (tblKursTimeline appointment in TimelineList)
            {
                foreach (tblTeilnehmer courseLeader in finalCourseLeaderList)
                {
                    var attendCourseLeader = (from c in appointment.TeilnehmerDesKurses
                                              where ((c.RefIDtblTeilnehmer.TNID == courseLeader.TNID) && (c.Teamleiter == true))
                                              select c).FirstOrDefault<tblNMKurseTeilnehmer>();

                    // A leader with no overlapping booking gets a bookable row. A leader with an
                    // overlapping booking gets a row only if this appointment lists them as team
                    // leader, and is otherwise left out for this appointment.
                    if (CourseLeadersBookedAppointments(appointment.StartTime, appointment.EndTime, courseLeader) == false)
                    {
                        FindResults ci = new FindResults()
                        {
                            TimelineData = appointment,
                            CourseLeaders = courseLeader,
                            IsBookable = true
                        };

                        findResults.Add(ci);
                    }
                    else
                    {
                        if (attendCourseLeader != null)
                        {
                            // AlreadyAssignedButOpen carries the AppointmentToConfirm flag of the
                            // leader's entry on this appointment.
                            FindResults ci = new FindResults()
                            {
                                TimelineData = appointment,
                                CourseLeaders = courseLeader,
                                AlreadyAssigned = true,
                                AlreadyAssignedButOpen = attendCourseLeader.AppointmentToConfirm
                            };

                            findResults.Add(ci);
                        }
                    }

                }
            }

        }

        /// <summary>
        /// Checks if the Courseleader has Availability in this Time - but NOT if he already has an appointment - can we double
        /// </summary>
        /// <param name="StartTime"></param>
        /// <param name="EndTime"></param>
        /// <param name="coach"></param>
        /// <returns></returns>
        private bool CheckAvailability(DateTime StartTime, DateTime EndTime, tblTeilnehmer coach)
        {
            var plannedAvailabilities = GetPlannedAvailabilitiesOfCourseLeader(coach, StartTime, EndTime).ToList();

            // Only a planned slot strictly longer than 45 minutes counts: a 9:00 to 9:45 slot
            // lasts exactly 45 minutes and fails, while 9:00 to 10:00 passes. Existing bookings
            // are not considered here.
            TimeSpan durationOfNecessaryAvailableSlot = new TimeSpan(0,45,0);

            var availabilitiesWithEnoughTime =
                    plannedAvailabilities?
                    .Where(pa => pa.Duration > durationOfNecessaryAvailableSlot)
                    .ToList();

            return availabilitiesWithEnoughTime.Count > 0;
        }

        /// <summary>
        /// Return rows from the DB
        /// </summary>
        /// <param name="courseLeader"></param>
        /// <param name="periodStartDate"></param>
        /// <param name="periodEndDate"></param>
        /// <returns></returns>
        public IReadOnlyList<ITimeSlot> GetPlannedAvailabilitiesOfCourseLeader(tblTeilnehmer courseLeader, DateTime? periodStartDate,
            DateTime? periodEndDate)
        {
            // A null leader or a null plan yields null here and an empty list below. Only active
            // periods with valid time slots are expanded.
            IEnumerable<AvailabilityPeriod> courseLeaderAvailPeriods = courseLeader?.getAvailabilityPlan()?.AvailabilityPeriods
                .Where(p => p?.IsActive == true && p.HasValidTimeSlots);

            if (courseLeaderAvailPeriods == null || !courseLeaderAvailPeriods.Any())
            {
                return new List<TimeSlot>();
            }

            List<TimeSlot> plannedAvailabilities = new List<TimeSlot>();
            foreach (AvailabilityPeriod courseLeaderAvailPeriod in courseLeaderAvailPeriods)
            {
                // Each period is clipped to the requested range; a period with no overlap
                // contributes nothing.
                ITimeSlot availPeriod = DateTimeExtensions.GetDateRangeIntersect(courseLeaderAvailPeriod.StartDatePeriod,
                    courseLeaderAvailPeriod.EndDatePeriod, periodStartDate, periodEndDate);
                if (availPeriod == null) continue;

                IEnumerable<WeekdayAvailTimeSlot> dailySlots = courseLeaderAvailPeriod.WeekdayTimeSlots.Where(ts => ts.IsValidRange);
                // Caches the dates of each weekday within this clipped period, so several slots on
                // the same weekday compute them once. The cache is rebuilt for each period because
                // each period clips the range differently.
                Dictionary<DayOfWeek, IList<DateTime>> dayOfWeekMap = new Dictionary<DayOfWeek, IList<DateTime>>();
                foreach (WeekdayAvailTimeSlot dailySlot in dailySlots)
                {
                    IList<DateTime> occurancesInPeriod;
                    if (!dayOfWeekMap.TryGetValue(dailySlot.DayOfWeek, out occurancesInPeriod))
                    {
                        occurancesInPeriod = DateTimeExtensions.GetWeekDaysInPeriod(dailySlot.DayOfWeek, availPeriod);
                        dayOfWeekMap.Add(dailySlot.DayOfWeek, occurancesInPeriod);
                    }

                    if (occurancesInPeriod == null || !occurancesInPeriod.Any()) continue;
                    foreach (DateTime occurance in occurancesInPeriod)
                    {
                        // Each weekday slot becomes one concrete slot per matching date. For
                        // example, a Monday 9:00 to 12:00 slot over a clipped range holding two
                        // Mondays yields two slots.
                        TimeSlot realTimeSlot = (TimeSlot)dailySlot.ToRealTimeSlot(occurance);
                        plannedAvailabilities.Add(realTimeSlot);
                    }
                }
            }

            return plannedAvailabilities;
        }

        /// <summary>
        /// <returns>Is the Courseleader already in an appointment in this Timeslot</returns>
        /// </summary>
        private bool CourseLeadersBookedAppointments(DateTime StartTime, DateTime EndTime, tblTeilnehmer coach)
        {
            // Overlap test: a booking counts when it starts before EndTime and ends after
            // StartTime, so one ending exactly at StartTime or starting exactly at EndTime is
            // not a conflict.
            var courseVeronstaltungen = (from c in coach.KursTermineDesTeilnehmers
                                         where ((c.RefIDtblKursTimeline.StartTime < EndTime) && (c.RefIDtblKursTimeline.EndTime > StartTime))
                                         select c).FirstOrDefault<tblNMKurseTeilnehmer>();


            // Returns true as soon as one overlapping entry exists. The search covers every course
            // entry of the coach and excludes no appointment, so the coach's entry on the
            // appointment being tested also counts.
            return courseVeronstaltungen != null;

        }

        /// <summary>
        /// Re-queried from the central data store on every read. It keeps leaders flagged
        /// CourseLeader and linked to a course type whose pool ID equals that of the first
        /// appointment. Null entries and null association lists drop out through the == true
        /// comparisons.
        /// </summary>
        private List<tblTeilnehmer> GetCourseLeaderSpecificPoolItem
        {
            get
            {
                var CourseLeader = (from t in centralTempDataStore.Instance().xpTeilnehmerIntern
                                    where
                                    (
                                        t?.CourseLeader == true
                                              && (t?.AssociatedTeilnehmerToCourseTypes?.Any
                                            (assoc => assoc.KursPoolData.IDKursPool == _courseWeNeedACoachFor.IDKursPool) == true)
                                    )
                                    select t).ToList();
                return CourseLeader;
            }
        }

        /// <summary>
        /// Same query as the pool-item one, but it compares the course group, so leaders linked to
        /// any course in that group qualify.
        /// </summary>
        private List<tblTeilnehmer> GetCourseLeaderCourseGroup
        {
            get
            {
                var CourseLeader = (from t in centralTempDataStore.Instance().xpTeilnehmerIntern
                                    where
                                    (
                                        t?.CourseLeader == true
                                            && (t?.AssociatedTeilnehmerToCourseTypes?.Any
                                            (assoc => assoc.KursPoolData.Kursgruppe == _courseWeNeedACoachFor.Kursgruppe) == true)
                                    )
                                    select t).ToList();
                return CourseLeader;
            }
        }




    }
}
