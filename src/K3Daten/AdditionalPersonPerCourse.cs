namespace K3Daten
{
    /// <summary>
    /// An additional person registered for a course.
    /// </summary>
    public class AdditionalPersonPerCourse
    {
    }
}
