namespace K3Daten
{
    /// <summary>
    /// The billing model of course leaders towards customers.
    /// </summary>
    public class KundenKursleiterAbrechnung
    {
    }
}
