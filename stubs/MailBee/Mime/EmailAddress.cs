// Stand-in for MailBee.NET, which no registry serves here: one e-mail address, and a header's address list as text.
using MimeKit;

namespace MailBee.Mime
{
    public class EmailAddress
    {
        internal EmailAddress(string email)
        {
            Email = email ?? string.Empty;
        }

        public string Email { get; }
    }

    public class EmailAddressCollection
    {
        internal EmailAddressCollection(InternetAddressList addresses)
        {
            AsString = addresses.ToString();
        }

        /// <summary>The addresses as a header shows them, separated by commas.</summary>
        public string AsString { get; }
    }
}
