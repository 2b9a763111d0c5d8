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
    }
}
