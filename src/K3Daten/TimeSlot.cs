using System;

namespace K3Daten
{
    /// <summary>
    /// A concrete span from Start to End.
    /// </summary>
    public class TimeSlot : ITimeSlot
    {
        public TimeSlot(DateTime start, DateTime end)
        {
            Start = start;
            End = end;
        }

        public DateTime Start { get; }
        public DateTime End { get; }
        public TimeSpan Duration => End - Start;
    }
}
