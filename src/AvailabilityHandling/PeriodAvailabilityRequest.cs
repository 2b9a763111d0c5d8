using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using KursOrganizer.Common.DateAndTime;

namespace K3Daten.AvailabilityHandling
{
    /// <summary>
    /// This class contains all information about the desired course planning situation.
    /// It is used as a selection criteria (along with LoginUser client id) for
    /// querying course leader availability. It is NOT the result of such a query.
    /// </summary>
    public class PeriodAvailabilityRequest
    {
        private readonly Lazy<IReadOnlyList<ITimeSlot>> _slotsForAllWeekDays;

        public PeriodAvailabilityRequest(tblKursPool coursePool, DayOfWeek weekDayRequested,
            DateTime weekDayStartTime, DateTime weekDayEndTime, DateTime periodStartDate, DateTime periodEndDate,
            TimeSpan courseDuration, bool isInitialTrainingDayRequest)
        {
            // Period and daytime checks compare only the date and the time-of-day parts
            // respectively, so equal values are allowed.
            if (coursePool == null) throw new ArgumentNullException("coursePool");
            if (periodStartDate.Date > periodEndDate.Date) throw new ArgumentException("Ende der Suchperiode vor Anfang", "periodStartDate");
            // A window crossing midnight, such as 22:00 to 02:00, is rejected.
            if (weekDayStartTime.TimeOfDay > weekDayEndTime.TimeOfDay) throw new ArgumentException("Ende der Such-Tageszeit vor Anfang", "weekDayStartTime");
            // Catches integer values cast to DayOfWeek outside Sunday to Saturday.
            if (!Enum.IsDefined(typeof(DayOfWeek), weekDayRequested)) throw new ArgumentException("Ungültiger Wochentag", "weekDayRequested");
            // Zero duration is allowed.
            if (courseDuration < TimeSpan.Zero) throw new ArgumentException("Ungültige negative Mindestdauer", "courseDuration");

            CoursePool = coursePool;
            WeekDayRequested = weekDayRequested;
            WeekDayStartTime = weekDayStartTime;
            WeekDayEndTime = weekDayEndTime;
            PeriodStartDate = periodStartDate;
            PeriodEndDate = periodEndDate;
            CourseDuration = courseDuration;
            IsInitialTrainingDayRequest = isInitialTrainingDayRequest;

            DayTimeSlot = new TimeSlot(weekDayStartTime, weekDayEndTime);
            PeriodSlot = new TimeSlot(periodStartDate, periodEndDate);
            // Slots are built on first access; PublicationOnly lets concurrent callers compute in
            // parallel, and the first finished result is kept for everyone.
            _slotsForAllWeekDays = new Lazy<IReadOnlyList<ITimeSlot>>(GetSlotsForAllWeekDaysInPeriod, LazyThreadSafetyMode.PublicationOnly);
        }

        public bool IsInitialTrainingDayRequest { get; }
        public tblKursPool CoursePool { get; }
        public DayOfWeek WeekDayRequested { get; }
        public DateTime WeekDayStartTime { get; }
        public DateTime WeekDayEndTime { get; }
        public DateTime PeriodStartDate { get; }
        public DateTime PeriodEndDate { get; }
        public TimeSpan CourseDuration { get; }
        public ITimeSlot DayTimeSlot { get; }
        public ITimeSlot PeriodSlot { get; }
        public IReadOnlyList<ITimeSlot> SlotsForAllWeekDaysInPeriod => _slotsForAllWeekDays.Value;

        private IReadOnlyList<ITimeSlot> GetSlotsForAllWeekDaysInPeriod()
        {
            // We want the requested week day time slot for every occurance between period start and end dates.
            // E.g. Request: Tuesday, 8am - 12pm between 1.1.2010 and 30.1.2010.
            // Then our slots to search are: "8am to 12pm on 5.1.2010, 12.1.2010, 19.1.2010, 26.1.2010".
            return DateTimeExtensions.GetWeekDaysInPeriod(WeekDayRequested, PeriodSlot)
                .Select(dt => (ITimeSlot)new TimeSlot(dt.Add(WeekDayStartTime.TimeOfDay), dt.Add(WeekDayEndTime.TimeOfDay)))
                .ToList();
        }
    }
}
