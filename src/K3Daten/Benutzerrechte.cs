namespace K3Daten
{
    /// <summary>
    /// The rights of the logged-in user; the program sets them at its start.
    /// </summary>
    public class Benutzerrechte
    {
        private static Benutzerrechte _instance;

        public static Benutzerrechte Instance()
        {
            if (_instance == null)
            {
                _instance = new Benutzerrechte();
            }
            return _instance;
        }

        public UserProperties UserPropertiesFile { get; set; } = new UserProperties();
    }
}
