/*
 * Stores one fetched e-mail through DevExpress XPO: mailbox identifiers, address and subject
 * headers, dates, flags, the contact it is attached to, and the full raw message as bytes.
 * setOrignalMessage fills those bytes from a MailBee message object.
 */
using System;
using DevExpress.Xpo;
using MailBee.Mime;

namespace K3Daten
{
    /// <summary>
    /// An e-mail fetched from an IMAP folder, attached to the contact that sent it.
    /// </summary>
    public class tblEMails : XPCustomObject
    {
        public tblEMails(Session session) : base(session) { }
        public tblEMails() : base() { }

        public tblTeilnehmer AttachedTo { get; set; }
        public string UID { get; set; }
        public string MessageID { get; set; }
        public string mailAccount { get; set; }
        public string fullPathName { get; set; }
        public string pathName { get; set; }
        public string From { get; set; }
        /// <summary>
        /// Recipient lists and the subject have unlimited size, so long address lists fit, while
        /// From keeps the default column size.
        /// </summary>
        [Size(SizeAttribute.Unlimited)]
        public string To { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string CC { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string BCC { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string Subject { get; set; }
        public DateTime Date { get; set; }
        public DateTime DateReceived { get; set; }
        public bool hasAttachments { get; set; }
        public bool isValid { get; set; }
        /// <summary>
        /// The whole message as received (MIME source).
        /// </summary>
        public byte[] OriginalMessage { get; set; }

        public void setOrignalMessage(MailMessage message)
        {
            // A null message leaves OriginalMessage null instead of throwing, because of the
            // null-conditional call.
            OriginalMessage = message?.GetMessageRawData();
        }
    }
}
