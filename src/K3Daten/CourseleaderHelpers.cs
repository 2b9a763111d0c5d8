using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Xpo;

namespace K3Daten
{
    /// <summary>
    /// The course leaders (Teamleiter bookings) of a course or of a web resource.
    /// </summary>
    public static class CourseleaderHelpers
    {
        /// <summary>
        /// The distinct leaders of the course, in the order of their first date; with
        /// onlyFirstDate only those of the course's first date.
        /// </summary>
        private static List<tblTeilnehmer> leadersOfOneCourse(Guid kursGuid, bool onlyFirstDate, Session session)
        {
            List<tblNMKurseTeilnehmer> leaderBookings = new XPQuery<tblNMKurseTeilnehmer>(session)
                .Where(n => n.GuidIDKurs == kursGuid && n.Teamleiter && n.RefIDtblTeilnehmer != null && n.RefIDtblKursTimeline != null)
                .OrderBy(n => n.RefIDtblKursTimeline.StartTime)
                .ToList();
            if (onlyFirstDate && leaderBookings.Count > 0)
            {
                tblKursTimeline firstDate = leaderBookings[0].RefIDtblKursTimeline;
                leaderBookings = leaderBookings.Where(n => n.RefIDtblKursTimeline == firstDate).ToList();
            }
            return leaderBookings.Select(n => n.RefIDtblTeilnehmer).Distinct().ToList();
        }

        public static List<int> getCourseleaderIDsOfOneCourse(Guid kursGuid, bool onlyFirstDate, Session session = null)
        {
            return leadersOfOneCourse(kursGuid, onlyFirstDate, session ?? XpoDefault.Session).Select(t => t.TNID).ToList();
        }

        public static List<string> getCourseleaderNamesOfOneCourse(Guid kursGuid, bool onlyFirstDate, Session session)
        {
            return leadersOfOneCourse(kursGuid, onlyFirstDate, session).Select(t => t.DisplayName).ToList();
        }

        /// <summary>
        /// The leaders named by repGuid in a web resource, in that order; unknown ones are left out.
        /// </summary>
        private static List<tblTeilnehmer> leadersOfOneWebResource(List<string> repGuids, Session session)
        {
            return repGuids.Select(r => dbLookUp.getTeilnehmerByRepID(r, session)).Where(t => t != null).ToList();
        }

        public static List<int> getCourseleaderIDsOfOneWebResource(List<string> repGuids, Session session)
        {
            return leadersOfOneWebResource(repGuids, session).Select(t => t.TNID).ToList();
        }

        public static List<string> getCourseleaderNamesOfOneWebResource(List<string> repGuids, Session session)
        {
            return leadersOfOneWebResource(repGuids, session).Select(t => t.DisplayName).ToList();
        }
    }
}
