namespace KursOrganizer
{
    /// <summary>
    /// The instalment recalculation under the name the booking form qualifies with KursOrganizer.
    /// </summary>
    public class streamHelperCalculations : K3Daten.streamHelperCalculations
    {
    }
}
