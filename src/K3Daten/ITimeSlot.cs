using System;

namespace K3Daten
{
    /// <summary>
    /// A span of time between two points.
    /// </summary>
    public interface ITimeSlot
    {
        DateTime Start { get; }
        DateTime End { get; }
        TimeSpan Duration { get; }
    }
}
