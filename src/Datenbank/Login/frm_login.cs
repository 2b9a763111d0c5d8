namespace Datenbank.Login
{
    /// <summary>
    /// The login of the program: the program sets the user and the database at its start.
    /// </summary>
    public class frm_login
    {
        private static frm_login _instance;

        public static frm_login Instance()
        {
            if (_instance == null)
            {
                _instance = new frm_login();
            }
            return _instance;
        }

        /// <summary>
        /// The name of the logged-in user.
        /// </summary>
        public string User { get; set; }

        /// <summary>
        /// The name of the main database.
        /// </summary>
        public string DataBaseName { get; set; }
    }
}
