/*
 * Persistent calendar entry of a project date, holding start and end, all-day and full flags,
 * type, label and status codes, headline, description and location. It also keeps unlimited text
 * stores for recurrence, reminders and resource ids. It links to a course date, a course template
 * and a Projects record, and copies course name, short name and number as plain strings.
 */
using System;
using DevExpress.Xpo;

namespace K3Daten
{
    /// <summary>
    /// A project date in the calendar of the internal course.
    /// </summary>
    public class ProjectsAppointment : XPCustomObject
    {
        public ProjectsAppointment(Session session) : base(session) { }
        public ProjectsAppointment() : base() { }

        [Key(true)]
        public int BaseID { get; set; }
        public int ReferenceToParent { get; set; }
        /// <summary>
        /// XPO pairs this reference with a member of tblKursTimelineMainEntry that carries the same
        /// association name, so the name must change on both sides together.
        /// </summary>
        [Association("tblKursTimelineMainEntry-ProjectDates")]
        public tblKursTimelineMainEntry GuidKursID { get; set; }
        public tblKursPool KursIDReftblKursPool { get; set; }
        public Projects BaseProject { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public string DisplayedKursName { get; set; }
        public string Kursname { get; set; }
        public string Kurskurz { get; set; }
        public string Kursnummer { get; set; }
        public bool isFull { get; set; }
        public bool allDay { get; set; }
        public int AppType { get; set; }
        public int Label { get; set; }
        public int StatusInternalAppointments { get; set; }
        public string Headline { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string Description { get; set; }
        public string AppointmentLocation { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string RecurrenceStore { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string ReminderStore { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string ResourceIDs { get; set; }
    }
}
