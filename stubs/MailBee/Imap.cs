// Stand-in for MailBee.NET, which no registry serves here: the IMAP client (TLS, login, folders, search, envelopes, messages) on MailKit; it refuses to work unless licensed.
using System.Collections.Generic;
using System.Linq;
using System.Security.Authentication;
using MailBee.Mime;
using MailBee.Security;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Security;

namespace MailBee.ImapMail
{
    public class Imap
    {
        private const MessageSummaryItems envelopeItems = MessageSummaryItems.UniqueId | MessageSummaryItems.Envelope;

        private readonly ImapClient client = new ImapClient();
        private ImapFolder folder;

        public Imap()
        {
            if (!Global.Licensed)
                throw new MailBeeLicenseException("The licence key is not valid.");
        }

        public SslStartupMode SslMode { get; set; }

        public SecurityProtocol SslProtocol { get; set; }

        public bool IsConnected => client.IsConnected;

        public void Connect(string host, int port)
        {
            if (SslProtocol != 0)
                client.SslProtocols = (SslProtocol.HasFlag(SecurityProtocol.Tls1) ? SslProtocols.Tls : SslProtocols.None)
                    | (SslProtocol.HasFlag(SecurityProtocol.Tls11) ? SslProtocols.Tls11 : SslProtocols.None)
                    | (SslProtocol.HasFlag(SecurityProtocol.Tls12) ? SslProtocols.Tls12 : SslProtocols.None);
            client.Connect(host, port, SslMode == SslStartupMode.OnConnect ? SecureSocketOptions.SslOnConnect : SecureSocketOptions.None);
        }

        public void Login(string user, string password) => Login(user, password, AuthenticationMethods.Auto);

        /// <summary>Regular uses the plain IMAP LOGIN command; Auto lets the server's SASL mechanisms decide.</summary>
        public void Login(string user, string password, AuthenticationMethods methods)
        {
            if (methods == AuthenticationMethods.Regular)
                client.AuthenticationMechanisms.Clear();
            client.Authenticate(user, password);
        }

        public FolderCollection DownloadFolders()
        {
            var folders = new FolderCollection();
            folders.AddRange(client.GetFolders(client.PersonalNamespaces[0]).Select(f => new Folder(f.FullName, f.Name)));
            return folders;
        }

        public void SelectFolder(string folderName)
        {
            folder = (ImapFolder)client.GetFolder(folderName);
            folder.Open(FolderAccess.ReadWrite);
        }

        /// <summary>Runs an IMAP SEARCH with the given criteria; returns UIDs or message sequence numbers.</summary>
        public MessageNumberCollection Search(bool returnUids, string searchCondition)
        {
            IList<UniqueId> uids = folder.Search(searchCondition).UniqueIds;
            if (returnUids || uids.Count == 0)
                return new MessageNumberCollection(uids.Select(u => (long)u.Id));
            return new MessageNumberCollection(folder.Fetch(uids, MessageSummaryItems.UniqueId).Select(s => (long)s.Index + 1));
        }

        /// <summary>The envelopes of a message set such as 1,4:6, given as UIDs or as sequence numbers.</summary>
        public EnvelopeCollection DownloadEnvelopes(string messageIndexSet, bool indexIsUid)
        {
            var numbers = new List<long>();
            foreach (string range in messageIndexSet.Split(','))
            {
                long[] ends = range.Split(':').Select(long.Parse).ToArray();
                for (long n = ends.Min(); n <= ends.Max(); n++)
                    numbers.Add(n);
            }
            IList<IMessageSummary> summaries = indexIsUid
                ? folder.Fetch(numbers.Select(n => new UniqueId((uint)n)).ToList(), envelopeItems)
                : folder.Fetch(numbers.Select(n => (int)n - 1).ToList(), envelopeItems);
            var envelopes = new EnvelopeCollection();
            envelopes.AddRange(summaries.Select(s => new Envelope(s.UniqueId.Id, s.Envelope != null)));
            return envelopes;
        }

        public MailMessage DownloadEntireMessage(long index, bool indexIsUid)
        {
            if (!indexIsUid)
                index = folder.Fetch(new[] { (int)index - 1 }, MessageSummaryItems.UniqueId)[0].UniqueId.Id;
            return new MailMessage(folder.GetMessage(new UniqueId((uint)index)), index);
        }

        /// <summary>Closes the selected folder (IMAP CLOSE, which removes the messages marked as deleted).</summary>
        public void Close()
        {
            folder?.Close(true);
            folder = null;
        }

        public void Disconnect()
        {
            folder = null;
            client.Disconnect(true);
        }

        /// <summary>Drops the connection at once, without logging out.</summary>
        public void Abort()
        {
            folder = null;
            client.Disconnect(false);
        }
    }
}
