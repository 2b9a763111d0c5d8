// Stand-in for MailBee.NET, which no registry serves here: the header fields and the raw source of a downloaded message, read with MimeKit.
using System;
using System.Linq;
using MimeKit;
using MimeKit.Utils;

namespace MailBee.Mime
{
    /// <summary>
    /// Builds every header field once, in the constructor, from a MimeKit message and the given
    /// UID; DateReceived falls back to Date when the topmost Received header has no date that
    /// parses.
    /// </summary>
    public class MailMessage
    {
        private readonly MimeMessage message;

        internal MailMessage(MimeMessage message, long uid)
        {
            this.message = message;
            To = new EmailAddressCollection(message.To);
            Cc = new EmailAddressCollection(message.Cc);
            Bcc = new EmailAddressCollection(message.Bcc);
            From = new EmailAddress(message.From.Mailboxes.FirstOrDefault()?.Address);
            Date = message.Headers.Contains(HeaderId.Date) ? message.Date.LocalDateTime : DateTime.MinValue;
            // The topmost Received header says when the receiving server got the message.
            string received = message.Headers[HeaderId.Received];
            DateReceived = received != null && DateUtils.TryParse(received.Substring(received.LastIndexOf(';') + 1), out DateTimeOffset at)
                ? at.LocalDateTime
                : Date;
            HasAttachments = message.Attachments.Any();
            MessageID = message.Headers[HeaderId.MessageId]?.Trim();
            Subject = message.Subject ?? string.Empty;
            UidOnServer = uid;
        }

        public EmailAddressCollection To { get; }

        public EmailAddressCollection Cc { get; }

        public EmailAddressCollection Bcc { get; }

        public EmailAddress From { get; }

        public DateTime Date { get; }

        public DateTime DateReceived { get; }

        public bool HasAttachments { get; }

        public string MessageID { get; }

        public string Subject { get; }

        public object UidOnServer { get; }

        public byte[] GetMessageRawData()
        {
            using (var stream = new System.IO.MemoryStream())
            {
                message.WriteTo(stream);
                return stream.ToArray();
            }
        }
    }
}
