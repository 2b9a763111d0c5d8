using System;

namespace K3Daten
{
    /// <summary>
    /// A webinar date of a channel that a tariff gives access to.
    /// </summary>
    public class ChannelListSerie
    {
        public string Coursenumber { get; set; }
        public string CourseName { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
    }
}
