/*
 * Tests contact-detail helpers: creating the fixed and configured contact kinds, editing and
 * deleting single entries, renaming, merging and deleting whole kinds, using an e-mail address as
 * replication key, and comparing or merging contact, address and bank data from registrations,
 * forms and duplicates. Details reads the stored entries as kind=content pairs. Prompting calls
 * run inside Dialogs, which supplies the given DialogResults; its Answered count is checked.
 * Settings and static fields changed by a test are restored in finally blocks.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using K3.classes;
using K3Daten;
using K3Daten.Data;
using KursOrganizer;
using Xunit;
using static K3DBALHelper.Tests.ReportData;

namespace K3DBALHelper.Tests
{
    public class ParticipantContactTests : DatabaseTest
    {
        public ParticipantContactTests(TestEnvironment e) : base(e) { }

        /// <summary>
        /// Reads the participant through a new session from the global connection, so entries saved
        /// by the helpers appear. Equal Reihenfolge values are ordered by AutoIDCD.
        /// </summary>
        private static string Details(tblTeilnehmer p)
        {
            var frisch = globaleWerte.Instance().dbConnect.GetNewSession().GetObjectByKey<tblTeilnehmer>(p.TNID);
            return string.Join(";", frisch.TeilnehmerKontaktDetails.OrderBy(c => c.Reihenfolge).ThenBy(c => c.AutoIDCD).Select(c => c.methodName + "=" + c.itemContent));
        }

        private tblContactDetails Detail(tblTeilnehmer p, string kind, string content)
        {
            var cd = new tblContactDetails(Session) { RefTotblTeilnehmerCD = p, methodName = kind, itemContent = content };
            cd.Save();
            return cd;
        }

        [Fact]
        public void Contact_details_are_created_in_configured_order_edited_and_read()
        {
            var p = Person(Session, Unique("Kontakt"));
            var udf = new DataTable();
            udf.Columns.Add("Kontaktart");
            foreach (string k in new[] { "Skype", "Telefon Privat", "Skype" }) udf.Rows.Add(k);
            // Writes the fixed kinds Telefon Privat, Telefon geschäftlich, Mobil, eMail and Fax,
            // with empty content for null. Then each Kontaktart row of udf adds an empty entry, so
            // Skype appears twice. "Telefon Privat", already a fixed kind, is not added again.
            HelperClassStreamHelper.setNewContactDetails("01 11", null, "079 1", "eva@example.org", p, udf);
            Assert.Equal("Telefon Privat=01 11;Telefon geschäftlich=;Mobil=079 1;eMail=eva@example.org;Fax=;Skype=;Skype=", Details(p));

            var skype = p.TeilnehmerKontaktDetails.First(c => c.methodName == "Skype");
            // setCustomContactDetails changes the kind and content of one entry by id, and
            // DeleteCustomContactDetails removes an entry by id.
            HelperClassStreamHelper.setCustomContactDetails(skype.AutoIDCD, "Teams", "eva.t", Session);
            HelperClassStreamHelper.DeleteCustomContactDetails(p.TeilnehmerKontaktDetails.Last(c => c.methodName == "Skype").AutoIDCD, Session);
            // The added Web entry sorts first in Reihenfolge order. Deleting the unknown id -1
            // changes nothing and does not throw.
            HelperClassStreamHelper.setAddNewContactDetails(p, "Web", "eva.example.org", Session);
            HelperClassStreamHelper.DeleteCustomContactDetails(-1, Session);
            Assert.Equal("Web=eva.example.org;Telefon Privat=01 11;Telefon geschäftlich=;Mobil=079 1;eMail=eva@example.org;Fax=;Teams=eva.t", Details(p));

            DataTable t = procHelper.dtMapqryGetContactDetails(Session, p.TNID);
            // Contact rows hold TNID, kind and content in that order.
            Assert.Equal(new object[] { p.TNID, "Teams", "eva.t" }, t.Rows.Cast<DataRow>().Single(r => (string)r[1] == "Teams").ItemArray);
            DataTable r2 = procHelper.dtMapqryGetReferenceContactDetails(Session, p.TNID);
            // Reference rows start with 0, then surname, first name, TNID, kind and content.
            Assert.Equal(new object[] { 0, p.Nachname, "Eva", p.TNID, "eMail", "eva@example.org" }, r2.Rows.Cast<DataRow>().Single(r => (string)r[4] == "eMail").ItemArray);
        }

        [Fact]
        public void The_fax_variant_takes_the_fax_and_a_configured_email_kind()
        {
            var p = Person(Session, Unique("Fax"));
            var udf = new DataTable();
            udf.Columns.Add("Kontaktart");
            udf.Rows.Add("E-Mail privat");
            // emailMethodName redirects the address to the "E-Mail privat" kind instead of eMail.
            // The finally block resets it to null so other tests are not affected.
            HelperClassStreamHelper.emailMethodName = "E-Mail privat";
            try
            {
                // The extra last argument becomes the Fax content. No eMail entry is written, and
                // the udf kind is not added twice.
                HelperClassStreamHelper.setNewContactDetails(null, "02", null, "eva@example.org", p, udf, "03");
            }
            finally
            {
                HelperClassStreamHelper.emailMethodName = null;
            }
            Assert.Equal("Telefon Privat=;Telefon geschäftlich=02;Mobil=;Fax=03;E-Mail privat=eva@example.org", Details(p));
        }

        [Fact]
        public void Contact_kinds_are_renamed_merged_overwritten_and_deleted()
        {
            string alt = Unique("Alt"), neu = Unique("Neu"), dritt = Unique("Dritt");
            tblTeilnehmer a = Person(Session, Unique("A")), b = Person(Session, Unique("B")), c = Person(Session, Unique("C"));
            Detail(a, neu, "a1");
            Detail(a, alt, "a2");
            Detail(b, alt, "b");
            Detail(c, neu, "c");
            Detail(c, alt, "");

            // Merging by adding appends the old kind's value to an existing new-kind entry with
            // ';', as in a1;a2. It creates the new kind where it is missing (b), leaves it
            // untouched when the old value is empty (c), and keeps every old-kind entry.
            HelperClassStreamHelper.MapContactDetailsValuesFromOldToNewMethodWithAddingData(alt, neu);
            Assert.Equal(new[] { neu + "=a1;a2;" + alt + "=a2", alt + "=b;" + neu + "=b", neu + "=c;" + alt + "=" }, new[] { a, b, c }.Select(Details));

            Detail(b, dritt, "alt-b");
            // Overwriting replaces the content of b's new-kind entry with the old kind's value and
            // keeps the old entry.
            HelperClassStreamHelper.MapContactDetailsValuesFromOldToNewMethodWithOverwritingData(dritt, neu);
            Assert.Equal(alt + "=b;" + neu + "=alt-b;" + dritt + "=alt-b", Details(b));

            // Renaming the third kind to alt, then deleting alt, removes both the renamed entry
            // and every original alt entry. Only the new kind is left on a and b.
            HelperClassStreamHelper.RenameContactDetails(dritt, alt);
            HelperClassStreamHelper.DeleteUnwantedContactDetails(alt);
            Assert.Equal(neu + "=alt-b", Details(b));
            Assert.Equal(neu + "=a1;a2", Details(a));
        }

        [Fact]
        public void The_email_address_becomes_the_replication_key_of_the_person_and_its_group()
        {
            tblTeilnehmer chef = Person(Session, Unique("Chef")), mitarbeiter = Person(Session, Unique("Mit")), ohne = Person(Session, Unique("Ohne"));
            chef.GroupIndexRepGuid = "alt";
            chef.Save();
            // GroupIndex links the employee to the boss by TNID; the boss's GroupIndexRepGuid
            // starts as "alt".
            mitarbeiter.GroupIndex = chef.TNID;
            mitarbeiter.Save();
            string mail = Unique("chef") + "@example.org";
            // The address is stored with a leading space and a trailing line break, and the
            // expected repGuid is the trimmed address.
            Detail(chef, "eMail", " " + mail + Environment.NewLine);
            string ohneKey = ohne.repGuid;
            centralTempDataStore.Instance().xpTeilnehmerLoad();

            HelperClassStreamHelper.SetEmailAdressesAsRepGuid(chef.TNID);
            HelperClassStreamHelper.SetEmailAdressesAsRepGuid(ohne.TNID);

            foreach (var p in new[] { chef, mitarbeiter, ohne }) p.Reload();
            // The boss's repGuid and GroupIndexRepGuid become the address, and the employee's
            // GroupIndexRepGuid and ReferenceRepGuid follow. A participant without an eMail keeps
            // its repGuid.
            Assert.Equal((mail, mail), (chef.repGuid, chef.GroupIndexRepGuid));
            Assert.Equal((mail, mail), (mitarbeiter.GroupIndexRepGuid, mitarbeiter.ReferenceRepGuid));
            Assert.Equal(ohneKey, ohne.repGuid);
        }

        /// <summary>
        /// A registration with a fixed mobile number, Krankenkasse and address; only the first
        /// phone and the e-mail vary.
        /// </summary>
        private static webanmeldung Anmeldung(string tel, string mail) => new webanmeldung
        {
            Telefon = tel, Telefon2 = "", Handy = "079 9", Email = mail, Krankenkasse = "KK", Strasse = "Weg", Hausnummer = "1", PLZ = "8000", Wohnort = "Zürich", Landeskennzeichen = "CH"
        };

        [Fact]
        public void Registration_contact_data_are_merged_after_yes_no_prompts()
        {
            var neu = Person(Session, Unique("Neu"));
            // A participant without details gets the entries without prompts. Handy is stored
            // under the Natel kind, Krankenkasse becomes its own kind, and empty values still
            // create entries.
            HelperClassStreamHelper.changeKontaktDetails(neu, Anmeldung("01", "n@example.org"), "Musterkunde AG", null);
            Assert.Equal("Telefon Privat=01;Telefon geschäftlich=;Natel=079 9;eMail=n@example.org;Fax=;Krankenkasse=KK", Details(neu));

            var p = Person(Session, Unique("Alt"));
            Detail(p, "Telefon Privat", "01 alt");
            Detail(p, "eMail", "alt@example.org");
            Detail(p, "Mobil", "");
            using (var d = new Dialogs(DialogResult.Yes, DialogResult.No))
            {
                // Two prompts are answered Yes, then No. Afterwards the phone holds the trimmed
                // "02", the empty Mobil holds the registration's mobile, and the e-mail keeps the
                // old address.
                HelperClassStreamHelper.changeKontaktDetails(p, Anmeldung(" 02 ", "neu@example.org"), "Kunde", null);
                Assert.Equal(2, d.Answered);
            }
            Assert.Equal("Telefon Privat=02;Mobil=079 9;eMail=alt@example.org", Details(p));

            using (new Dialogs(DialogResult.Yes))
                HelperClassStreamHelper.changeKontaktDetails(p, Anmeldung("02", "Neu@Example.org "), "Kunde", null);
            Assert.Equal("neu@example.org", centralTempDataStore.Instance().mailingList[p]);
            Assert.EndsWith("eMail=Neu@Example.org", Details(p));
        }

        [Fact]
        public void An_address_with_gaps_is_filled_with_placeholders_only_when_the_setting_says_so()
        {
            var p = Person(Session, Unique("Lücke"));
            HelperClassStreamHelper.setNewAdressData("CH", "8000", null, "Hauptadresse", "Zürich", "Weg", null, p);
            var adr = p.TeilnehmerAdresse[0];
            // The house number is emptied so that the address has a gap.
            adr.Hausnummer = "";
            adr.Save();
            CProperties props = publicProperties.Instance().PropertiesClass;
            var vorher = props.UnvollständigeAdressdatenBeiWebanmeldungenUndVorliegendenDoublettenMitPlatzhalternErsetzen;
            try
            {
                props.UnvollständigeAdressdatenBeiWebanmeldungenUndVorliegendenDoublettenMitPlatzhalternErsetzen = CProperties.boolVal.ja;
                using (var d = new Dialogs(DialogResult.OK))
                {
                    // With the setting ja, the call returns keineDatenVorhanden after one prompt.
                    Assert.Equal(datenStatus.keineDatenVorhanden, HelperClassStreamHelper.checkAdress(p, Anmeldung("", ""), null));
                    Assert.Equal(1, d.Answered);
                }
                // With AFFIRMATIVE, the gap is filled with the placeholder xx and the address
                // counts as different. Once the number matches the registration's 1, the data are
                // identical.
                props.UnvollständigeAdressdatenBeiWebanmeldungenUndVorliegendenDoublettenMitPlatzhalternErsetzen = CProperties.boolVal.AFFIRMATIVE;
                using (new Dialogs(DialogResult.OK))
                    Assert.Equal(datenStatus.datenUnterschiedlich, HelperClassStreamHelper.checkAdress(p, Anmeldung("", ""), null));
                adr.Reload();
                Assert.Equal("xx", adr.Hausnummer);
                adr.Hausnummer = "1";
                adr.Save();
                Assert.Equal(datenStatus.datenIdentisch, HelperClassStreamHelper.checkAdress(p, Anmeldung("", ""), null));
            }
            finally
            {
                // The setting is restored even when an assertion fails.
                props.UnvollständigeAdressdatenBeiWebanmeldungenUndVorliegendenDoublettenMitPlatzhalternErsetzen = vorher;
            }
        }

        [Fact]
        public void Address_and_bank_of_forms_and_duplicates_are_compared()
        {
            var p = Person(Session, Unique("Orig"));
            HelperClassStreamHelper.setNewAdressData("CH", "8000", "1", "Hauptadresse", "Zürich", "Weg", null, p);
            var dublette = Person(Session, Unique("Dubl"));
            // A duplicate without an address yields adressdatenFehlen.
            Assert.Equal(datenStatus.adressdatenFehlen, HelperClassStreamHelper.checkAdress(dublette, p, null));
            HelperClassStreamHelper.setNewAdressData("CH", "8000", " 1 ", "Hauptadresse", "Zürich", "Weg", null, dublette);
            // " 1 " matches 1 once trimmed, so the duplicate's address counts as identical.
            Assert.Equal(datenStatus.datenIdentisch, HelperClassStreamHelper.checkAdress(p, dublette, null));
            Assert.Equal(datenStatus.datenUnterschiedlich, HelperClassStreamHelper.checkAdress(p, new tblAnmeldeformular(Session) { Strasse = "Weg", Hausnummer = "1", PLZ = "8001", Wohnort = "Zürich", Landeskennzeichen = "CH" }, null));
            Assert.Equal(datenStatus.datenIdentisch, HelperClassStreamHelper.checkAdress(p, new tblKontaktformular(Session) { Strasse = "Weg", Hausnummer = "1", PLZ = "8000", Wohnort = "Zürich", Landeskennzeichen = "CH" }, null));

            var web = Anmeldung("", "");
            web.Konto = "123";
            web.Blz = "700";
            web.IBAN = "CH93";
            // Bank data: a participant without an account yields bankDatenFehlen. Once an account
            // exists, a registration without a BIC yields keineDatenVorhanden. " POFI " matches
            // when trimmed, and a differing IBAN makes the data different.
            Assert.Equal(datenStatus.bankDatenFehlen, HelperClassStreamHelper.checkBankAccount(p, web, null));
            new tblKonto(Session) { RefTotblTeilnehmerKTO = p, Konto = "123", Blz = "700", IBANCode = "CH93", BICCode = "POFI" }.Save();
            Assert.Equal(datenStatus.keineDatenVorhanden, HelperClassStreamHelper.checkBankAccount(p, web, null));
            web.BIC = " POFI ";
            Assert.Equal(datenStatus.datenIdentisch, HelperClassStreamHelper.checkBankAccount(p, web, null));
            web.IBAN = "CH94";
            Assert.Equal(datenStatus.datenUnterschiedlich, HelperClassStreamHelper.checkBankAccount(p, web, null));
        }
    }
}
