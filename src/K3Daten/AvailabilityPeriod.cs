using System;
using System.Collections.Generic;
using System.Linq;

namespace K3Daten
{
    /// <summary>
    /// A period of a course leader's availability plan with the weekly time slots that apply in
    /// it; open ends are null.
    /// </summary>
    public class AvailabilityPeriod
    {
        public bool IsActive { get; set; }
        public DateTime? StartDatePeriod { get; set; }
        public DateTime? EndDatePeriod { get; set; }
        public List<WeekdayAvailTimeSlot> WeekdayTimeSlots { get; set; } = new List<WeekdayAvailTimeSlot>();

        public bool HasValidTimeSlots => WeekdayTimeSlots != null && WeekdayTimeSlots.Any(ts => ts.IsValidRange);
    }
}
