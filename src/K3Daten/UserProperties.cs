namespace K3Daten
{
    /// <summary>
    /// The rights of the logged-in user.
    /// </summary>
    public class UserProperties
    {
        public enum RechteInvers
        {
            deaktiviert,
            aktiviert
        }

        public RechteInvers NachtraeglichesBuchenVonKursen { get; set; }
    }
}
