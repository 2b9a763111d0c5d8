namespace K3Daten
{
    /// <summary>
    /// States of a course date (course header) under the names the settlement lists use.
    /// </summary>
    public static class CourseHeaderStatus
    {
        public const buchungsStatus Abgesagt = buchungsStatus.abgesagt;
    }
}
