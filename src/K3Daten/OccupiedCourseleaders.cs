namespace K3Daten
{
    /// <summary>
    /// A course leader who is already booked at the time of a course date, with the reason.
    /// </summary>
    public class OccupiedCourseleaders
    {
        public int TNIDofCourseLeader { get; set; }
        public string OccupiedReason { get; set; }
    }
}
