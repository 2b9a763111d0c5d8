namespace K3Daten
{
    /// <summary>
    /// The logged-in user, as the records name their creator.
    /// </summary>
    public static class login_helper
    {
        public static string GetUser => Datenbank.Login.frm_login.Instance().User;
    }
}
