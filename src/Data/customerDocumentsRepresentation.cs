/*
 * Holds the data for one customer document or e-mail entry: icon index, internal ID, key id,
 * topic, file extension, date, document type, creator, and for mail an IMAP flag and the MailBee
 * MailMessage. Every property passes straight to its backing field without checks.
 */
using System;
using DevExpress.Xpo;
using MailBee;
using K3Daten;
using MailBee.Mime;
using static K3Daten.LocalizedEnumDescription;

namespace K3Daten.Data
{
    public class customerDocumentsRepresentation
    {
        private int _Icon;
        public int icon
        {
            get { return _Icon; }
            set { _Icon = value; }
        }

        private int _InternID;
        public int internID
        {
            get { return _InternID; }
            set { _InternID = value; }
        }

        private int _Id;
        [Key(true)]
        public int id
        {
            get { return _Id; }
            set { _Id = value; }
        }

        private string _Topic;
        public string topic
        {
            get { return _Topic; }
            set { _Topic = value; }
        }

        private string _DocExt;
        public string docExt
        {
            get { return _DocExt; }
            set { _DocExt = value; }
        }

        private DateTime _DocDate;
        public DateTime docDate
        {
            get { return _DocDate; }
            set { _DocDate = value; }
        }

        public centralGeneratedDocuments.documentType DocType { get; set; }

        private string _Creator;
        public string Creator
        {
            get { return _Creator; }
            set { _Creator = value; }
        }

        private bool _IsFromIMAP;
        public bool isFromIMAP
        {
            get { return _IsFromIMAP; }
            set { _IsFromIMAP = value; }
        }

        /// <summary>
        /// isFromIMAP is not derived from this message and must be set on its own.
        /// </summary>
        private MailMessage _OriginalEmail;
        public MailMessage originalEmail
        {
            get { return _OriginalEmail; }
            set { _OriginalEmail = value; }
        }
    }
}
