using System;

namespace K3Daten
{
    /// <summary>
    /// A weekly available time of day, e.g. Monday 09:00 to 12:00; only the time of day of
    /// StartTime and EndTime counts.
    /// </summary>
    public class WeekdayAvailTimeSlot
    {
        public DayOfWeek DayOfWeek { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }

        public bool IsValidRange => StartTime.TimeOfDay < EndTime.TimeOfDay;

        /// <summary>
        /// The slot on the given date.
        /// </summary>
        public ITimeSlot ToRealTimeSlot(DateTime date)
        {
            return new TimeSlot(date.Date + StartTime.TimeOfDay, date.Date + EndTime.TimeOfDay);
        }
    }
}
