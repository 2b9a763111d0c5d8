// Stand-in for MailBee.NET, which no registry serves here: the base of the component's exceptions.
namespace MailBee
{
    public class MailBeeException : System.Exception
    {
    }
}
