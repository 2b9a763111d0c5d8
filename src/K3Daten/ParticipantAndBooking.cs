namespace K3Daten
{
    /// <summary>
    /// Key of the e-mail address assignment per participant and booking in a single-course
    /// mailing.
    /// </summary>
    public class ParticipantAndBooking
    {
    }
}
