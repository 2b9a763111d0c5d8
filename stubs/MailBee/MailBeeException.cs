// Stand-in for MailBee.NET, which no registry serves here: the base of the component's exceptions, and the one for a licence it cannot verify.
namespace MailBee
{
    public class MailBeeException : System.Exception
    {
        internal MailBeeException(string message) : base(message)
        {
        }
    }

    public class MailBeeLicenseException : MailBeeException
    {
        internal MailBeeLicenseException(string message) : base(message)
        {
        }
    }
}
