// Stand-in for MailBee.NET, which no registry serves here: the component-wide licence key.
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
