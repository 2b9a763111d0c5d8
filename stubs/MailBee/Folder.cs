// Stand-in for MailBee.NET, which no registry serves here: an IMAP folder with its full and short name, and the folder list.
using System.Collections.Generic;

namespace MailBee.ImapMail
{
    public class Folder
    {
        internal Folder(string name, string shortName)
        {
            Name = name;
            ShortName = shortName;
        }

        public string Name { get; }

        public string ShortName { get; }
    }

    public class FolderCollection : List<Folder>
    {
    }
}
