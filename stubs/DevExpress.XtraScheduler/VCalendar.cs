// Stand-in for DevExpress XtraScheduler, which no registry serves here: a vCalendar event with extra properties and their parameters.
using System.Collections.Generic;

namespace DevExpress.XtraScheduler.VCalendar
{
    public class VCalendarAppointmentExportingEventArgs : System.EventArgs
    {
        /// <summary>
        /// Nothing in this stub sets Appointment or VEvent, so both stay null, while DevExpress
        /// fills them.
        /// </summary>
        public Appointment Appointment { get; }

        public VEvent VEvent { get; }
    }

    public class VEvent
    {
        public List<VEventExtension> Extensions { get; } = new List<VEventExtension>();
    }

    public class VEventExtension
    {
        public VEventExtension(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }

        public string Value { get; }

        public List<VCalendarParameter> Parameters { get; } = new List<VCalendarParameter>();
    }

    public class VCalendarParameter
    {
        public VCalendarParameter(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }

        public string Value { get; }
    }
}
