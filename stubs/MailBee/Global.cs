// Stand-in for MailBee.NET, which no registry serves here: the component-wide licence key, the switch that only a test's own call sets licensed (no key is verified here), and the login methods.
namespace MailBee
{
    public static class Global
    {
        public static string LicenseKey { get; set; }

        internal static bool Licensed { get; set; }
    }

    public enum AuthenticationMethods
    {
        Auto,
        Regular
    }
}
