/*
 * Copies the last 30 days of mail from the configured IMAP folders into tblEMails records and
 * links stored mails to participants by matching the sender address. copyEmailsToDatabase reads
 * credentials and logs in. It links the unattached mails already in the database, then walks the
 * folders either in the background worker or on the calling thread. For each folder the walk sets
 * selectedFolderFullPath, selectedFolderShortName, uids and envelopes in static fields.
 * FillMessageList then reads those fields, so it must only run after they are set for the current
 * folder. All members are static and share one Imap connection and one XPO session.
 */
using BinaryAnalysis.UnidecodeSharp;
using DevExpress.Xpo;
using KursOrganizer;
using K3.classes;
using K3Daten.Data;
using MailBee;
using MailBee.ImapMail;
using MailBee.Mime;
using MailBee.Security;
using System;

using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace K3Daten
{
    /// <summary>
    /// Holds no instance state: every caller shares the same connection, folder selection and UID
    /// list.
    /// </summary>
    public class eMailProcessing

    {
        #region properties



        /// <summary>
        /// Falls back to XpoDefault.Session whenever nothing has been assigned, so assigning null
        /// restores that fallback.
        /// </summary>
        public static Session SessionToUse
        {
            get
            {
                if (_SessionToUse == null)
                {
                    return DevExpress.Xpo.XpoDefault.Session;
                }
                else
                {
                    return _SessionToUse;
                }
            }
            set
            {
                _SessionToUse = value;
            }
        }

        /// <summary>
        /// Envelopes of the folder being processed, replaced per folder and iterated by
        /// FillMessageList.
        /// </summary>
        public static EnvelopeCollection envelopes = null;
        public static Imap _imp = null;
        /// <summary>
        /// Result of the SINCE search for the current folder; its ToString form is passed as the
        /// message set to DownloadEnvelopes.
        /// </summary>
        public static MessageNumberCollection uids = null;
        /// <summary>
        /// UIDs already stored, used to skip messages; the overloads below replace it, and
        /// FillMessageList appends each newly saved UID.
        /// </summary>
        public static List<string> dataEmails = new List<string>();
        private static DevExpress.Xpo.Session _SessionToUse;
        public static Folder selectedFolder = null;
        /// <summary>
        /// Single shared worker; its DoWork and RunWorkerCompleted handlers are attached in
        /// copyEmailsToDatabase.
        /// </summary>
        static BackgroundWorker worker = new BackgroundWorker();
        /// <summary>
        /// Set to true only by the worker's completion handler, not by the synchronous path.
        /// </summary>
        public static bool EMailLoadedComplete = false;
        #endregion


        #region Methods
        private delegate void FillMessageListDelegate();


        /// <summary>
        /// Replaces dataEmails with the UIDs stored for this folder, since IMAP UIDs are only
        /// meaningful within one folder. It then links mails from this folder that have no
        /// participant and arrived within the last 60 days. A mail is linked when its lowercased
        /// sender equals a mailing-list value.
        /// </summary>
        public static void getEMailsFromDatabase(String specificFolder)
        {
            var emailsFromDB = new XPQuery<tblEMails>(SessionToUse);




            dataEmails = emailsFromDB.Where(c => c.fullPathName == specificFolder).Select(c => c.UID).ToList();



            // Mails received on or before midnight 60 days ago are never relinked here.
            DateTime startDate = DateTime.Today.AddDays(-60);

            // versuche über spezielle Mail-Adresse die jeweiligen Teilnehmer zu finden.. Problem für mehrere Importe, die von ein und derselben Mail-Adresse kommen..
            DevExpress.Data.Filtering.CriteriaOperator filter = DevExpress.Data.Filtering.CriteriaOperator.Parse("(AttachedTo is Null AND [fullPathName] = ? AND [DateReceived] > ?)", specificFolder, startDate);

            XPCollection<tblEMails> emails = new XPCollection<tblEMails>(SessionToUse, filter);


            foreach (tblEMails email in emails)
            {
                // Only the sender is lowercased and the comparison below is exact, so mailing-list
                // values containing capitals never match.
                var emailLower = email.From?.ToLower();
                if (centralTempDataStore.Instance().mailingList.ContainsValue(emailLower))
                {
                    {
                        // Every matching pair reassigns AttachedTo and saves, so when several
                        // participants share an address the last one in enumeration order wins.
                        foreach (KeyValuePair<tblTeilnehmer, string> mailAdress in centralTempDataStore.Instance().mailingList)
                        {
                            if ((string)mailAdress.Value == (string)emailLower)
                            {
                                email.AttachedTo = SessionToUse.GetObjectByKey<tblTeilnehmer>(mailAdress.Key.TNID);
                                email.Save();
                            }
                        }
                    }
                }


                // Collector lists are checked after the central store, so a match here overrides
                // the central assignment; ToList iterates a snapshot of the collector list.
                foreach (GlobalEMailCollector emailCollector in GlobalEMailCollectorList.allEMailsList.ToList())
                {
                    if (emailCollector.mailingList.ContainsValue(emailLower))
                    {
                        {
                            foreach (KeyValuePair<tblTeilnehmer, string> mailAdress in emailCollector.mailingList)
                            {
                                if ((string)mailAdress.Value == (string)emailLower)
                                {
                                    email.AttachedTo = SessionToUse.GetObjectByKey<tblTeilnehmer>(mailAdress.Key.TNID);
                                    email.Save();
                                }
                            }
                        }
                    }
                }
            }


        }



        /// <summary>
        /// Variant without a folder: dataEmails gets UIDs from every folder, and only the central
        /// mailing list is used for linking, not the collector lists.
        /// </summary>
        public static void getEMailsFromDatabase()
        {

            var xpc = new XPQuery<tblEMails>(SessionToUse);




            dataEmails = xpc.Select(c => c.UID).ToList();



            DateTime startDate = DateTime.Today.AddDays(-60);

            // versuche über spezielle Mail-Adresse die jeweiligen Teilnehmer zu finden.. Problem für mehrere Importe, die von ein und derselben Mail-Adresse kommen..
            DevExpress.Data.Filtering.CriteriaOperator filter = DevExpress.Data.Filtering.CriteriaOperator.Parse("(AttachedTo is Null AND [DateReceived] > ?)", startDate);

            XPCollection<tblEMails> emails = new XPCollection<tblEMails>(SessionToUse, filter);


            foreach (tblEMails email in emails)
            {
                var emailLower = email.From?.ToLower();
                if (centralTempDataStore.Instance().mailingList.ContainsValue(emailLower))
                {
                    {
                        foreach (KeyValuePair<tblTeilnehmer, string> mailAdress in centralTempDataStore.Instance().mailingList)
                        {
                            if ((string)mailAdress.Value == (string)emailLower)
                            {
                                email.AttachedTo = SessionToUse.GetObjectByKey<tblTeilnehmer>(mailAdress.Key.TNID);
                                email.Save();
                            }
                        }
                    }
                }
            }


        }


        /// <summary>
        /// Must run before loginToImap, which reads these fields. Port 993 goes with the
        /// SSL-on-connect mode set at login. The NormalBasicUserPassword setting maps to Auto
        /// authentication and every other setting maps to Regular.
        /// </summary>
        public static void setCredentials()
        {
            eMailProcessing.IMAPServer = publicProperties.Instance().PropertiesClass.IMAPServer;
            eMailProcessing.IMAPUser = publicProperties.Instance().PropertiesClass.IMAPUserName;
            eMailProcessing.IMAPpwd = publicProperties.Instance().PropertiesClass.IMAPUserPassword;
            eMailProcessing.IMAPPort = 993;
            if (publicProperties.Instance().PropertiesClass.IMAPAuthMethod == KursOrganizer.CProperties.imapAuthService.NormalBasicUserPassword)
            {
                eMailProcessing.authMethods = AuthenticationMethods.Auto;
            }
            else
            {
                eMailProcessing.authMethods = AuthenticationMethods.Regular;
            }
        }

        /// <summary>
        /// Closes the selected folder and disconnects, then logs in again. If any step throws, for
        /// example because _imp is null, a new Imap object replaces it and login is attempted once
        /// more before the error is printed.
        /// </summary>
        public static void ResetConnection()
        {
            try
            {
                _imp.Close();
                _imp.Disconnect();
                // check if the same object is connected and connect
                loginToImap();
            }
            catch (Exception ex)
            {
                _imp = null;
                _imp = new MailBee.ImapMail.Imap();

                loginToImap();


                Console.WriteLine(ex.Message);
            }
        }



        /// <summary>
        /// Creates the connection object on first use and tries to log in whenever it is not
        /// connected, so reading this property can open a network connection. It never returns
        /// null, but because login errors are swallowed the returned object may still be
        /// disconnected.
        /// </summary>
        public static Imap imp
        {
            get
            {
                if (_imp == null)
                    _imp = new Imap();
                if (!_imp.IsConnected)
                {
                    loginToImap();
                }
                return _imp;
            }
            set { _imp = value; }
        }

        /// <summary>
        /// Dereferences _imp directly, so the connection object must already exist. It does nothing
        /// when already connected or when no server is configured. Failures are only written to the
        /// console, so callers see them only as IsConnected staying false.
        /// </summary>
        public static void loginToImap()
        {
            if (!_imp.IsConnected)
            {
          
                if (!String.IsNullOrEmpty(IMAPServer))
                {
                    try
                    {
                        _imp.SslMode = SslStartupMode.OnConnect;
                        // TLS is negotiated immediately on connect, with versions 1.0 through 1.2
                        // allowed.
                        _imp.SslProtocol = SecurityProtocol.Tls1 | SecurityProtocol.Tls11 | SecurityProtocol.Tls12;
                        _imp.Connect(IMAPServer, IMAPPort);
                        _imp.Login(IMAPUser, IMAPpwd, authMethods);
                    
                    }
                    catch (Exception ex)
                    {

                        Console.WriteLine(ex.Message);
                    }
                }
            }


        }


        public static string IMAPServer;
        public static string IMAPpwd;
        public static string IMAPUser;
        public static int IMAPPort;
        public static AuthenticationMethods authMethods;
        /// <summary>
        /// Full path and short name of the folder being processed; the folder loops write them and
        /// FillMessageList stores them on each new mail.
        /// </summary>
        public static string selectedFolderFullPath;
        public static string selectedFolderShortName;


        /// <summary>
        /// With overwriteProgrammstart false, mail is fetched only if the startup setting is
        /// enabled, and the folder walk runs in the background worker. With true, the setting is
        /// ignored, the walk runs synchronously on the calling thread, and the connection is closed
        /// at the end.
        /// </summary>
        public static void copyEmailsToDatabase(bool overwriteProgrammstart = false)
        {
            worker.DoWork += new System.ComponentModel.DoWorkEventHandler(Worker_DoWork);
            worker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(Worker_RunWorkerCompleted);


            global::MailBee.Global.LicenseKey = "YOUR-MAILBEE-LICENSE-KEY";




            if (imp == null)
            {
                try
                {
                    imp = new Imap();


                }
                catch (MailBee.MailBeeException ex)
                {
                    MessageBox.Show(ex.Message, "Error");
                }
            }




            // Credentials are loaded before login; an empty server name ends the method before any
            // connection attempt.
            setCredentials();
            if (string.IsNullOrEmpty(IMAPServer))
                return;


            loginToImap();

            // Returns when fetching at startup is disabled and the call is not forced, after login
            // has already happened.
            if (!publicProperties.Instance().PropertiesClass.NutzeIMAPeMailAbholungBeiProgrammstart & !overwriteProgrammstart)
                return;


            try
            {
                // zuerst die Datenbank befüllen... 

                try
                {

                    // Links already stored mails first; a failure is shown but the download still
                    // proceeds.
                    getEMailsFromDatabase();
                }
                catch (System.Exception ex)
                {

                    DevExpress.XtraEditors.XtraMessageBox.Show("mails from DB" + ex.StackTrace);
                }


                // im hintergrund nachladen 

                if (!overwriteProgrammstart)
                    worker.RunWorkerAsync();



                else
                {




                    var folders = new List<string>();
                    // The folder list is a centralStorageEngine record named EMailFolders whose
                    // RtfText holds the folder names; this path converts it with convertToList and
                    // reads it through XpoDefault.Session.
                    var folderSetting = DevExpress.Xpo.XpoDefault.Session.FindObject<centralStorageEngine>(new DevExpress.Data.Filtering.BinaryOperator("DocName", "EMailFolders"));
                    if (folderSetting != null)
                    {
                        folders = HelperClassStreamHelper.convertToList(folderSetting.RtfText);
                    }
                    // All server folders are downloaded once so each configured full name can be
                    // mapped to its short name.
                    FolderCollection allfolders = imp.DownloadFolders();




                    foreach (var folder in folders)
                    {

                        selectedFolderFullPath = folder;
                        // If no server folder has this name, selectedFolderShortName keeps the
                        // value from the previous folder.
                        foreach (MailBee.ImapMail.Folder fld in allfolders)
                        {
                            if (fld.Name == folder)
                                selectedFolderShortName = fld.ShortName;


                        }
                        // Search and the downloads act on the selected folder, so selection must
                        // come first.
                        imp.SelectFolder(folder);

                        DateTime startDate = DateTime.Today.AddDays(-30);



                        // With false the search returns sequence numbers, and DownloadEnvelopes is
                        // called with false so it reads them the same way.
                        uids = imp.Search(false, "SINCE \"" + ImapUtils.GetImapDateString(startDate) + "\"");
                        if (uids.Count > 0)
                        {
                            envelopes = imp.DownloadEnvelopes((uids.ToString()), false);
                            if (envelopes != null)
                            {

                                // Uses the static envelopes and folder fields just set for this
                                // folder.
                                FillMessageList();

                            }
                        }
                    }

                    // The synchronous path disconnects here; the background path disconnects in
                    // Worker_RunWorkerCompleted.
                    imp.Disconnect();
                }


            }

            catch (Exception ex)
            {
                DevExpress.XtraEditors.XtraMessageBox.Show("copy mails: " + ex.Message);
                // After a failed forced run the connection is closed if still open, and any error
                // from that is ignored.
                if (overwriteProgrammstart && _imp != null && _imp.IsConnected)
                {
                    try
                    {
                        _imp.Disconnect();
                    }
                    catch
                    {
                    }
                }
            }

        }

        /// <summary>
        /// Runs after DoWork finishes, whether it succeeded or exhausted its retries. Reading imp
        /// here can reconnect before the disconnect.
        /// </summary>
        private static void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            EMailLoadedComplete = true;
            if (imp.IsConnected)
                imp.Disconnect();

        }

        /// <summary>
        /// Same folder walk as the forced path, but it reads the folder list through SessionToUse
        /// with convertToListWithoutTranslate. On an exception it retries from the first folder.
        /// Retries go 0 to 1 to 2, and the third exception reaches the break, so there are at most
        /// three attempts. Mails saved in an earlier attempt are skipped through dataEmails.
        /// </summary>
        private static void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            int retries = 0;
            while (true)
            {
                try
                {

                    var folders = new List<string>();
                    var folderSetting = SessionToUse.FindObject<centralStorageEngine>(new DevExpress.Data.Filtering.BinaryOperator("DocName", "EMailFolders"));
                    if (folderSetting != null)
                    {
                        folders = HelperClassStreamHelper.convertToListWithoutTranslate(folderSetting.RtfText);
                    }
                    FolderCollection allfolders = imp.DownloadFolders();




                    foreach (var folder in folders)
                    {
                        selectedFolderFullPath = folder;
                        foreach (MailBee.ImapMail.Folder fld in allfolders)
                        {
                            if (fld.Name == folder)
                                selectedFolderShortName = fld.ShortName;


                        }
                        imp.SelectFolder(folder);

                        DateTime startDate = DateTime.Today.AddDays(-30);



                        uids = imp.Search(false, "SINCE \"" + ImapUtils.GetImapDateString(startDate) + "\"");
                        if (uids.Count > 0)
                        {
                            envelopes = imp.DownloadEnvelopes((uids.ToString()), false);
                            if (envelopes != null)
                            {

                                FillMessageList();

                            }
                        }
                    }
                }

                catch (Exception ex)
                {

                    // noch mal versuchen zu verbinden.. 

                    if (retries < 2)
                    {
                        retries++;
                        // Abort drops the connection at once. If the following Disconnect throws,
                        // loginToImap is skipped, but the next access to imp logs in again.
                        imp.Abort();
                        try
                        {
                            imp.Disconnect();
                            loginToImap();
                        }
                        catch
                        {

                        }

                        continue;
                    }



                }

                break;
            }

        }



        /// <summary>
        /// For each envelope of the current folder whose UID is not yet stored, this downloads the
        /// whole message by UID and saves it as a tblEMails record. Before that, it refreshes
        /// dataEmails for the folder, which also reruns the linking pass.
        /// </summary>
        private static void FillMessageList()
        {

            try
            {




                getEMailsFromDatabase(selectedFolderFullPath);



                foreach (Envelope emailToCheck in envelopes)
                {
                    // UIDs are compared as strings, in the same form stored in mail.UID below.
                    if (!dataEmails.Contains(emailToCheck.Uid.ToString()))
                    {
                        try
                        {
                            // True makes the number a UID rather than a sequence number;
                            // Envelope.Uid is only usable because the envelopes carry UIDs.
                            MailMessage message = imp.DownloadEntireMessage(emailToCheck.Uid, true);

                            tblEMails mail = new tblEMails(SessionToUse);

                            mail.BCC = message.Bcc.AsString;
                            mail.CC = message.Cc.AsString;
                            mail.Date = message.Date;

                            mail.DateReceived = message.DateReceived;
                            mail.From = message.From.Email;
                            mail.hasAttachments = message.HasAttachments;
                            mail.isValid = emailToCheck.IsValid;
                            mail.MessageID = message.MessageID;

                            try
                            {
                                // Transliterates the subject to ASCII. If that throws, only
                                // letters are kept, so "Re: Kurs 12" becomes "ReKurs". A null
                                // subject also throws in the fallback, which ends this message in
                                // the catch below.
                                mail.Subject = Unidecoder.Unidecode(message.Subject);
                            }
                            catch (Exception ex)
                            {
                                String str = message.Subject;
                                string newSubject = new string(System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Where(str, Char.IsLetter)));


                                mail.Subject = newSubject;
                            }

                            mail.To = message.To.AsString;
                            mail.UID = message.UidOnServer.ToString();
                            mail.fullPathName = selectedFolderFullPath;
                            mail.pathName = selectedFolderShortName;
                            mail.mailAccount = IMAPUser;

                            // dieses if ist zwingend notwendig, da in settings in der adressliste auch unterschiedliche Mail Adressen gepflegt sein können.. deshalb sind die Teilnehmer, von denen eine Mail 
                            // kommt eindeutig festzustellen... Wenn bei Absender angehängt, dann nach hinten hängen...


                            foreach (GlobalEMailCollector emailCollector in GlobalEMailCollectorList.allEMailsList.ToList())
                            {

                                // Compares case-insensitively against each collector list.
                                // FirstOrDefault on a KeyValuePair yields a default pair with a
                                // null Key when nothing matches, hence the null check; a later
                                // collector with a match overrides an earlier one.
                                var contactToAdd = emailCollector.mailingList.Where(c =>
                                {
                                    var cc = c.Value?.ToLower();
                                    return cc == mail.From?.ToLower();
                                }

                                ).FirstOrDefault();

                                if (contactToAdd.Key != null)
                                    mail.AttachedTo = SessionToUse.GetObjectByKey<tblTeilnehmer>(contactToAdd.Key.TNID);
                            }

                            // The central list is compared case-sensitively and applied last, so a
                            // match here overrides any collector match.
                            var contactToAdd1 = centralTempDataStore.Instance().mailingList.Where(c =>
                            {
                                return c.Value == mail.From;
                            }

                            ).FirstOrDefault();

                            if (contactToAdd1.Key != null)
                                mail.AttachedTo = SessionToUse.GetObjectByKey<tblTeilnehmer>(contactToAdd1.Key.TNID);




                            mail.setOrignalMessage(message);

                            // The UID is recorded only after a successful save, so later envelopes
                            // and passes skip it. Errors per message are swallowed and leave the
                            // UID unrecorded, so that message is tried again on the next run.
                            mail.Save();
                            dataEmails.Add(emailToCheck.Uid.ToString());
                        }
                        catch (Exception ex)
                        {
                        }
                        // Pumps pending window messages between downloads so the UI stays
                        // responsive when this runs on the UI thread.
                        Application.DoEvents();
                    }
                }
            }
            catch (Exception ex)
            {

                // Errors outside the per-message block, such as refreshing the stored UIDs or
                // enumerating the envelopes, stop the folder and are shown with their stack trace.
                DevExpress.XtraEditors.XtraMessageBox.Show("fill list" + ex.StackTrace);

            }
        }
        #endregion

        #region Events

        private static void OnEnvelopeDownloaded(object sender, ImapEnvelopeDownloadedEventArgs e)
        {

        }
        #endregion
    }


}
