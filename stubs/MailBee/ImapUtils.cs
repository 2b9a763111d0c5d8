// Stand-in for MailBee.NET, which no registry serves here: IMAP date text such as 01-Jan-2024, and the envelope event's arguments.
using System;
using System.Globalization;

namespace MailBee.ImapMail
{
    public static class ImapUtils
    {
        public static string GetImapDateString(DateTime date) => date.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture);
    }

    public class ImapEnvelopeDownloadedEventArgs : EventArgs
    {
    }
}
