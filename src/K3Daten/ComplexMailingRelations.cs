namespace K3Daten
{
    /// <summary>
    /// An e-mail address assignment of a participant across the bookings of a many-course
    /// mailing.
    /// </summary>
    public class ComplexMailingRelations
    {
    }
}
