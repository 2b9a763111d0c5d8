// Stand-in for MailBee.NET, which no registry serves here: the component-wide licence key and the login methods.
namespace MailBee
{
    public static class Global
    {
        public static string LicenseKey { get; set; }
    }

    public enum AuthenticationMethods
    {
        Auto,
        Regular
    }
}
