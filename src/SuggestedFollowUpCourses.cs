/*
 * Pairs an original course with a suggested follow-up course by GUID and resolves each one to its
 * timeline entry on demand. The Get properties query dbLookUp on every read and yield null for an
 * empty GUID. The name properties format the course number, name, weekday, time and location, or
 * return an empty string when there is no course.
 */
using System;

namespace K3Daten;

public class SuggestedFollowUpCourses
{
    private string kursnameMitOriginalFollowUp;

    private string kursnameMitNummerOriginal;

    public Guid GuidOriginalCourse { get; set; }
    public Guid GuidFollowUpCourse { get; set; }

    /// <summary>
    /// Guid.Empty means no course is set, so the lookup is skipped.
    /// </summary>
    public tblKursTimelineMainEntry GetOriginalCourse
    {
        get
        {
            if (Guid.Empty != GuidOriginalCourse)
                return dbLookUp.getMaintimelineByGuid(GuidOriginalCourse);
            else
                return null;
        }
    }
    public tblKursTimelineMainEntry GetFollowUpCourse
    {
        get
        {
            if (Guid.Empty != GuidFollowUpCourse)
                return dbLookUp.getMaintimelineByGuid(GuidFollowUpCourse);
            else
                return null;
        }
    }
    public string KursnameMitNummerOriginal
    {
        get
        {
            // Each GetOriginalCourse access repeats the database lookup, so one read of this
            // property can run it up to six times.
            if (GetOriginalCourse != null)
                return $"{GetOriginalCourse.Kursnummer} - {GetOriginalCourse.Kursname} ({GetOriginalCourse.Wochentag}-{GetOriginalCourse.Time} in {GetOriginalCourse.Location})";
            else
                return string.Empty;
        }
    }

    public string KursnameMitOriginalFollowUp
    {
        get
        {
            // Same format as the original course, built from the follow-up entry, with one lookup
            // per GetFollowUpCourse access.
            if (GetFollowUpCourse != null)
                return $"{GetFollowUpCourse.Kursnummer} - {GetFollowUpCourse.Kursname} ({GetFollowUpCourse.Wochentag}-{GetFollowUpCourse.Time} in {GetFollowUpCourse.Location})";
            else
                return string.Empty;
        }
    }
}
