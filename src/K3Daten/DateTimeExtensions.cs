using System;
using System.Collections.Generic;

namespace K3Daten
{
    public static class DateTimeExtensions
    {
        /// <summary>
        /// The overlap of two date ranges, whole days; an open end (null) does not limit. Null when
        /// the ranges do not meet.
        /// </summary>
        public static ITimeSlot GetDateRangeIntersect(DateTime? start1, DateTime? end1, DateTime? start2, DateTime? end2)
        {
            DateTime start = (start1 ?? DateTime.MinValue).Date;
            if (start2.HasValue && start2.Value.Date > start) start = start2.Value.Date;
            DateTime end = (end1 ?? DateTime.MaxValue).Date;
            if (end2.HasValue && end2.Value.Date < end) end = end2.Value.Date;
            return start > end ? null : new TimeSlot(start, end);
        }

        /// <summary>
        /// Every date of the given weekday from the start day to the end day of the slot.
        /// </summary>
        public static IList<DateTime> GetWeekDaysInPeriod(DayOfWeek dayOfWeek, ITimeSlot period)
        {
            List<DateTime> days = new List<DateTime>();
            DateTime day = period.Start.Date.AddDays(((int)dayOfWeek - (int)period.Start.DayOfWeek + 7) % 7);
            for (; day <= period.End.Date; day = day.AddDays(7))
            {
                days.Add(day);
            }
            return days;
        }
    }
}
