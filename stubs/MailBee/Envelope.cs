// Stand-in for MailBee.NET, which no registry serves here: the envelope of a message (its UID, and whether the server's envelope data was read).
using System.Collections.Generic;

namespace MailBee.ImapMail
{
    public class Envelope
    {
        internal Envelope(long uid, bool isValid)
        {
            Uid = uid;
            IsValid = isValid;
        }

        public long Uid { get; }

        public bool IsValid { get; }
    }

    public class EnvelopeCollection : List<Envelope>
    {
    }
}
