/*
 * Tests mail handling: downloading IMAP mail into tblEMails from a local Dovecot mailbox fed by
 * doveadm, choosing the IMAP login method, linking stored mails to participants by sender,
 * building the cached mailing lists from contact details, and the DevExpress grids that select one
 * address per participant. Several tests change process-wide state: the MailBee licence flag,
 * eMailProcessing's static server fields and the loaded publicProperties. Dispose runs after each
 * test to reload the properties and clear the licence flag.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Dynamic;
using System.Linq;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using K3.classes;
using K3Daten;
using K3Daten.Data;
using K3Daten.Data.ContactAddressSelection;
using Xunit;

namespace K3DBALHelper.Tests
{
    public class MailTests : DatabaseTest, IDisposable
    {
        public MailTests(TestEnvironment environment) : base(environment) { }

        /// <summary>
        /// xUnit calls this after every test of the class. Reloading publicProperties follows tests
        /// that write IMAP settings into PropertiesClass, and clearing Licensed undoes the tests
        /// that set it.
        /// </summary>
        public void Dispose()
        {
            publicProperties.Instance().load();
            MailBee.Global.Licensed = false;
        }

        /// <summary>
        /// kindAndValue is read in pairs, kind first and content second. Each pair becomes a
        /// contact detail whose Reihenfolge is the pair's start index: 0, 2, 4 and so on. An odd
        /// count makes the last pair read past the end of the array and throw
        /// IndexOutOfRangeException.
        /// </summary>
        private tblTeilnehmer Person(string name, params string[] kindAndValue)
        {
            var tn = WebTests.Person(Session, name);
            for (int i = 0; i < kindAndValue.Length; i += 2)
                new tblContactDetails(Session) { RefTotblTeilnehmerCD = tn, methodName = kindAndValue[i], itemContent = kindAndValue[i + 1], Reihenfolge = i }.Save();
            return tn;
        }

        /// <summary>
        /// Runs doveadm with the fixed test configuration and writes the mail, or nothing, to its
        /// standard input. Closing standard input marks the end of the input before the wait. A
        /// non-zero exit code fails the test.
        /// </summary>
        private static void Doveadm(string command, string mail = null)
        {
            var start = new ProcessStartInfo("doveadm", "-c /etc/dovecot/k3dbalhelper/dovecot.conf " + command) { UseShellExecute = false, RedirectStandardInput = true };
            using (var process = Process.Start(start))
            {
                process.StandardInput.Write(mail ?? string.Empty);
                process.StandardInput.Close();
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
            }
        }

        [Fact]
        public void Mail_download_stores_new_inbox_mails_once_and_links_the_sender()
        {
            // Download needs the licence flag; Dispose clears it again afterwards.
            MailBee.Global.Licensed = true;
            string subject = Unique("Anfrage");
            string sender = Unique("absender") + "@test.example";
            var tn = Person(Unique("Mail"), "eMail", sender);
            centralTempDataStore.Instance().loadMails();
            // The EMailFolders storage entry lists the folders to download. It is created with
            // INBOX only when absent, so repeated runs do not add duplicates.
            if (Session.FindObject<centralStorageEngine>(new BinaryOperator("DocName", "EMailFolders")) == null)
                new centralStorageEngine(Session) { DocName = "EMailFolders", RtfText = "INBOX" }.Save();
            var props = publicProperties.Instance().PropertiesClass;
            props.IMAPServer = "127.0.0.1";
            props.IMAPUserName = props.IMAPUserPassword = "k3mail";
            // A minimal message: CRLF-separated headers, a blank line, then the body. The unique
            // subject later finds both the stored row and the message to expunge, and "r" gives an
            // RFC 1123 date header.
            Doveadm("save -u k3mail -m INBOX", "From: " + sender + "\r\nTo: k3mail@localhost\r\nSubject: " + subject + "\r\nDate: " + DateTime.Now.ToString("r") + "\r\n\r\nHallo\r\n");
            try
            {
                eMailProcessing.copyEmailsToDatabase(true);
                // The second download must not store the message again; the Assert.Single below
                // proves it.
                eMailProcessing.copyEmailsToDatabase(true);
            }
            finally
            {
                // The message is expunged by subject even when the download throws, so the shared
                // test mailbox does not keep it.
                Doveadm("expunge -u k3mail mailbox INBOX subject " + subject);
            }

            var mail = Assert.Single(new XPCollection<tblEMails>(Session, new BinaryOperator("Subject", subject)));
            Assert.Equal(tn.TNID, mail.AttachedTo.TNID);
            Assert.Equal("INBOX", mail.fullPathName);
            Assert.Equal("k3mail", mail.mailAccount);
            Assert.Equal(sender, mail.From);
            // OriginalMessage is a byte array, decoded as ASCII here to find the subject header
            // inside it.
            Assert.Contains("Subject: " + subject, System.Text.Encoding.ASCII.GetString(mail.OriginalMessage));
        }

        [Fact]
        public void Mail_download_is_refused_without_a_licence()
        {
            eMailProcessing.imp = null;

            // With imp cleared and the licence flag not set by this test, the download is expected
            // to throw MailBee's licence exception.
            Assert.Throws<MailBee.MailBeeLicenseException>(() => eMailProcessing.copyEmailsToDatabase(true));
        }

        [Fact]
        public void Imap_login_is_regular_where_set_and_automatic_for_basic_user_password()
        {
            var props = publicProperties.Instance().PropertiesClass;
            props.IMAPAuthMethod = KursOrganizer.CProperties.imapAuthService.Regular;
            // setCredentials maps the configured method onto eMailProcessing.authMethods: Regular
            // stays Regular.
            eMailProcessing.setCredentials();
            Assert.Equal(MailBee.AuthenticationMethods.Regular, eMailProcessing.authMethods);
            props.IMAPAuthMethod = KursOrganizer.CProperties.imapAuthService.NormalBasicUserPassword;
            // NormalBasicUserPassword maps to Auto.
            eMailProcessing.setCredentials();
            Assert.Equal(MailBee.AuthenticationMethods.Auto, eMailProcessing.authMethods);
        }

        [Fact]
        public void Stored_mails_of_a_folder_are_linked_to_the_sender_in_any_case()
        {
            string folder = Unique("Ordner");
            string sender = Unique("kunde") + "@test.example";
            var tn = Person(Unique("Link"), "eMail", sender);
            // Both mails share the folder. The recent one, three days old, has the sender in upper
            // case. The old one, 61 days old, has the exact address, so age is the only difference
            // that can keep it unlinked.
            var recent = new tblEMails(Session) { From = sender.ToUpper(), fullPathName = folder, UID = "7", DateReceived = DateTime.Today.AddDays(-3) };
            var old = new tblEMails(Session) { From = sender, fullPathName = folder, UID = "8", DateReceived = DateTime.Today.AddDays(-61) };
            recent.Save(); old.Save();
            centralTempDataStore.Instance().loadMails();

            eMailProcessing.getEMailsFromDatabase(folder);

            // dataEmails receives the UIDs of every stored mail in the folder, linked or not.
            Assert.Equal(new[] { "7", "8" }, eMailProcessing.dataEmails.OrderBy(u => u));
            // Both rows are re-read so AttachedTo shows what getEMailsFromDatabase saved.
            Session.Reload(recent); Session.Reload(old);
            Assert.Equal(tn.TNID, recent.AttachedTo?.TNID);
            Assert.Null(old.AttachedTo);
        }

        [Fact]
        public void Imap_folders_are_read_from_the_server_once()
        {
            MailBee.Global.Licensed = true;
            // These static fields point eMailProcessing directly at the local server on the IMAPS
            // port 993.
            eMailProcessing.IMAPServer = "127.0.0.1";
            eMailProcessing.IMAPPort = 993;
            eMailProcessing.IMAPUser = eMailProcessing.IMAPpwd = "k3mail";

            var folders = DataHelper.imapFolders(null);

            Assert.Contains(folders, f => f.Name == "INBOX");
            // The second call must return the very same list instance, so the folders are read
            // from the server once and then cached.
            Assert.Same(folders, DataHelper.imapFolders(null));
        }

        [Fact]
        public void Mailing_list_keeps_the_first_valid_address_of_each_active_participant()
        {
            // The first eMail entry by Reihenfolge wins and is trimmed and lower-cased: "
            // Erste.<unique>@Test.example " becomes "erste.<unique>@test.example". The second
            // address is ignored.
            var two = Person(Unique("Zwei"), "eMail", " Erste." + Unique("a") + "@Test.example ", "eMail", Unique("zweite") + "@test.example");
            var invalid = Person(Unique("Falsch"), "eMail", "keine-adresse");
            var mystified = Person(Unique("Anonym"), "eMail", Unique("anonym") + "@test.example");
            mystified.IsMystified = true;
            mystified.Save();
            var phone = Person(Unique("Tel"), "Mobil", Unique("mobil") + "@test.example");

            centralTempDataStore.Instance().loadMails();

            var list = centralTempDataStore.Instance().mailingList;
            Assert.Equal(two.TeilnehmerKontaktDetails.OrderBy(c => c.Reihenfolge).First().itemContent.Trim().ToLower(), list[two]);
            // Excluded are an entry that is not an address, a mystified participant, and an
            // address stored under the Mobil kind.
            Assert.False(list.ContainsKey(invalid));
            Assert.False(list.ContainsKey(mystified));
            Assert.False(list.ContainsKey(phone));
        }

        [Fact]
        public void Address_collectors_per_contact_method_keep_the_original_text()
        {
            string address = "Gross." + Unique("x") + "@Test.example";
            var tn = Person(Unique("Coll"), "eMail", address, "Mobil", "079 123 45 67");

            centralTempDataStore.Instance().loadMailsForDifferentEMailMethodNames();
            centralTempDataStore.Instance().loadContactDetailsList();

            // Unlike mailingList, the per-method collectors keep the content exactly as stored,
            // mixed case and spaces included. The e-mail collector is keyed by participant, and
            // the contact-details collector by TNID.
            Assert.Equal(address, GlobalEMailCollectorList.allEMailsList.Single(c => c.CollectionNameOfEmailIdentifier == "eMail").mailingList[tn]);
            Assert.Equal("079 123 45 67", GlobalContactDetailsCollectorList.internalList.Single(c => c.CollectionNameOfEmailIdentifier == "Mobil").mailingList[tn.TNID]);
        }

        [Fact]
        public void Participants_and_addresses_are_found_from_each_other()
        {
            string address = Unique("find") + "@test.example";
            var tn = Person(Unique("Find"), "eMail", address, "Mobil", "0791234567");

            // A blank entry is skipped, and the participant appears once even though its address
            // is given twice. The reverse lookup returns only eMail content, not the Mobil entry.
            Assert.Equal(new[] { tn.TNID }, DataHelper.getAllParticpantsByEmail(new List<string> { address, " ", address }));
            Assert.Equal(new[] { address }, DataHelper.GetAllEmailAdressesFromIDList(new List<int> { tn.TNID }, Session));
        }

        /// <summary>
        /// Builds a GridView bound to the factory's rows and adds one column per key of the first
        /// row's expando, so at least one row is required. PrepareDataGridView runs only after the
        /// columns exist; the column options it sets are checked later.
        /// </summary>
        private static (GridView, IList<ExpandoObject>) Grid(FlexibleEmailSelectionBaseFactory factory, params TeilnehmerExportConfiguration[] configs)
        {
            var view = new GridView();
            var grid = new GridControl { MainView = view };
            var rows = factory.CreateDataSource(view, configs);
            grid.DataSource = rows;
            foreach (string field in ((IDictionary<string, object>)rows[0]).Keys)
                view.Columns.Add(new GridColumn { FieldName = field });
            factory.PrepareDataGridView(view);
            return (view, rows);
        }

        /// <summary>
        /// Books tn on a course contract, with payer as its optional Besteller, and wraps it as a
        /// participant list row.
        /// </summary>
        private DataRepresentationParticipantslist Row(tblTeilnehmer tn, tblTeilnehmer payer = null)
        {
            var contract = WebTests.Contract(Session, tn, "Kurs", tblMitgliedschaft.tarifArt.Kurs);
            contract.Besteller = payer;
            contract.Save();
            return new DataRepresentationParticipantslist { TNID = tn.TNID, Nachname = tn.Nachname, Teilnehmer = true, Contract = contract };
        }

        [Fact]
        public void Mailing_grid_ticks_one_address_per_participant_and_warns_about_rows_without()
        {
            var payer = Person(Unique("Zahler"), "eMail", Unique("zahler") + "@test.example");
            var withMail = Person(Unique("Mit"), "eMail", Unique("mit") + "@test.example", "Mobil", "079");
            // The first row's participant has its own eMail and a Mobil entry. The second has no
            // details, but its contract names a payer who has an eMail.
            var factory = new FlexibleEmailSelectionSingleCourseFactory(new[] { Row(withMail), Row(Person(Unique("Ohne")), payer) });

            var (view, rows) = Grid(factory,
                new TeilnehmerExportConfiguration { TeilnehmerArt = TeilnehmerArt.Rechnungsempfaenger, KontaktArten = { "eMail" } },
                new TeilnehmerExportConfiguration { TeilnehmerArt = TeilnehmerArt.Teilnehmer, KontaktArten = { "eMail", "Mobil" } });

            var first = (IDictionary<string, object>)rows[0];
            var second = (IDictionary<string, object>)rows[1];
            Assert.Equal(withMail.DisplayNameFullTitels, first["TN_Name"]);
            // The Teilnehmer configuration yields TK_eMail_Auswahl and the Rechnungsempfaenger one
            // RK_eMail_Auswahl. The first row ticks its own address; the second, having none,
            // ticks the payer's.
            Assert.Equal(new object[] { true, false }, new[] { first["TK_eMail_Auswahl"], first["RK_eMail_Auswahl"] });
            Assert.Equal(new object[] { false, true }, new[] { second["TK_eMail_Auswahl"], second["RK_eMail_Auswahl"] });
            // Only the two eMail selection columns are editable, even though Mobil is configured
            // for participants.
            Assert.Equal(new[] { "RK_eMail_Auswahl", "TK_eMail_Auswahl" }, view.Columns.Where(c => c.OptionsColumn.AllowEdit).Select(c => c.FieldName).OrderBy(n => n));
            Assert.False(factory.TryGetCloseWarning(out _));

            // Ticking RK on the first row clears its TK tick, keeping one address per row.
            // Unticking the second row's only selection leaves it with none.
            first["RK_eMail_Auswahl"] = true;
            second["RK_eMail_Auswahl"] = false;

            Assert.False((bool)first["TK_eMail_Auswahl"]);
            // The second row now has addresses but no selection, so it counts as unassigned and
            // triggers the close warning.
            Assert.Equal(1, factory.GetUnassignedEmailCount());
            Assert.True(factory.TryGetCloseWarning(out string warning));
            Assert.Equal("Einer von zwei Teilnehmern hat keine aktive E-Mailadress-Selektion, obwohl E-Mailadressen hinterlegt sind.", warning);
        }

        [Fact]
        public void Mailing_grid_over_several_bookings_shows_each_participant_once()
        {
            var tn = Person(Unique("Viel"), "eMail", Unique("viel") + "@test.example");
            // Two bookings of the same participant collapse into one row in the many-courses
            // factory, with the eMail ticked.
            var records = new[] { Row(tn), Row(tn) };
            var factory = new FlexibleEmailSelectionManyCoursesFactory(records);

            var (_, rows) = Grid(factory, new TeilnehmerExportConfiguration { TeilnehmerArt = TeilnehmerArt.Teilnehmer, KontaktArten = { "eMail" } });

            Assert.True((bool)((IDictionary<string, object>)Assert.Single(rows))["TK_eMail_Auswahl"]);
            Assert.True(factory.CheckHasAssignedEmails());
        }
    }
}
