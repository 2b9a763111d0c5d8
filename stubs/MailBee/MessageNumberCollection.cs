// Stand-in for MailBee.NET, which no registry serves here: the message numbers a search found; ToString gives the IMAP message set.
using System.Collections.Generic;
using System.Linq;

namespace MailBee.ImapMail
{
    public class MessageNumberCollection
    {
        private readonly List<long> numbers;

        internal MessageNumberCollection(IEnumerable<long> numbers)
        {
            this.numbers = numbers.ToList();
        }

        public int Count => numbers.Count;

        public override string ToString() => string.Join(",", numbers);
    }
}
