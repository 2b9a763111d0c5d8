// Stand-in for DevExpress XtraScheduler, which no registry serves here: writes appointments as iCalendar text (RFC 5545).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace DevExpress.XtraScheduler.iCalendar
{
    public class iCalendarExporter
    {
        private readonly AppointmentBaseCollection appointments;

        public iCalendarExporter(SchedulerStorage storage, AppointmentBaseCollection appointments)
        {
            this.appointments = appointments;
        }

        public string ProductIdentifier { get; set; }

        public event AppointmentExportingEventHandler AppointmentExporting;

        /// <summary>Writes the calendar in UTF-8 and leaves the stream open, positioned after the text.</summary>
        public void Export(Stream stream)
        {
            var lines = new List<string> { "BEGIN:VCALENDAR", "VERSION:2.0", "PRODID:" + ProductIdentifier };
            foreach (Appointment apt in appointments)
            {
                var args = new AppointmentExportingEventArgs(apt);
                AppointmentExporting?.Invoke(this, args);
                if (args.Cancel)
                    continue;
                // This stub writes no recurrence rule, reminder or time zone, while the DevExpress
                // exporter writes recurring appointments with RRULE and reminders as VALARM.
                string format = apt.AllDay ? ";VALUE=DATE:{0:yyyyMMdd}" : ":{0:yyyyMMdd'T'HHmmss}";
                lines.Add("BEGIN:VEVENT");
                lines.Add("UID:" + (apt.Id ?? Guid.NewGuid()));
                lines.Add("DTSTAMP:" + DateTime.UtcNow.ToString("yyyyMMdd'T'HHmmss'Z'"));
                lines.Add("DTSTART" + string.Format(format, apt.Start));
                lines.Add("DTEND" + string.Format(format, apt.AllDay && apt.End == apt.Start ? apt.End.AddDays(1) : apt.End));
                if (apt.Subject != null)
                    lines.Add("SUMMARY:" + Escape(apt.Subject));
                if (apt.Description != null)
                    lines.Add("DESCRIPTION:" + Escape(apt.Description));
                if (apt.Location != null)
                    lines.Add("LOCATION:" + Escape(apt.Location));
                if (apt.Status != null)
                    lines.Add("TRANSP:" + (apt.Status == AppointmentStatusType.Free ? "TRANSPARENT" : "OPAQUE"));
                lines.Add("END:VEVENT");
            }
            lines.Add("END:VCALENDAR");
            var writer = new StreamWriter(stream, new UTF8Encoding(false), 1024, true);
            foreach (string line in lines)
                WriteFolded(writer, line);
            writer.Flush();
        }

        private static string Escape(string text) =>
            text.Replace("\\", "\\\\").Replace(";", "\\;").Replace(",", "\\,").Replace("\r\n", "\\n").Replace("\n", "\\n").Replace("\r", "");

        /// <summary>Writes a content line, folded after 75 octets with CRLF and a space.</summary>
        private static void WriteFolded(TextWriter writer, string line)
        {
            int octets = 0;
            foreach (char c in line)
            {
                int size = c < 0x80 ? 1 : c < 0x800 || char.IsSurrogate(c) ? 2 : 3;
                if (octets + size > 75 && !char.IsLowSurrogate(c))
                {
                    writer.Write("\r\n ");
                    octets = 1;
                }
                writer.Write(c);
                octets += size;
            }
            writer.Write("\r\n");
        }
    }
}
