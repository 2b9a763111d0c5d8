/*
 * Tests the address helpers: exporting chosen participants to an XML file through the save dialog,
 * and creating or updating tblAdresse rows from raw country, postcode, house number, kind, city,
 * street and extra-info values. The export test answers the modal file dialog with SaveAs. The
 * address tests read the rows back in AutoIDAdr order, join the fields with '|' and compare the
 * result. Person comes from ReportData through using static.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using K3Daten;
using Xunit;
using static K3DBALHelper.Tests.ReportData;

namespace K3DBALHelper.Tests
{
    public class ParticipantAddressTests : DatabaseTest
    {
        public ParticipantAddressTests(TestEnvironment e) : base(e) { }

        /// <summary>Types a file name into the open file dialog and presses its Save button, as a person would.</summary>
        private sealed class SaveAs : IDisposable
        {
            /// <summary>
            /// This is a WinForms timer, so it ticks on the UI message loop. It can fire while the
            /// blocking export shows its modal dialog, because that dialog pumps messages.
            /// </summary>
            private readonly Timer timer = new Timer { Interval = 50 };

            public SaveAs(string path)
            {
                timer.Tick += (s, e) =>
                {
                    // The dialog is taken as the last visible modal form that has an accept button
                    // and a combo box still showing the default AddressToXML.xml. Until such a
                    // form is found, each tick returns and the next one retries.
                    Form f = Application.OpenForms.Cast<Form>().LastOrDefault(x => x.Modal && x.Visible && x.AcceptButton != null);
                    ComboBox name = f?.Controls.OfType<ComboBox>().FirstOrDefault(c => c.Text == "AddressToXML.xml");
                    if (name == null) return;
                    // The timer stops before the click, so the path is entered and confirmed only
                    // once.
                    timer.Stop();
                    name.Text = path;
                    f.AcceptButton.PerformClick();
                };
                timer.Start();
            }

            public void Dispose() => timer.Dispose();
        }

        [Fact]
        public void Selected_addresses_are_exported_to_the_chosen_xml_file()
        {
            var herr = Person(Session, Unique("Herr"), "Max");
            herr.Gender = "Männlich";
            herr.Anrede = "Herr";
            herr.Save();
            // This Person overload is called without a first name, yet Eva appears in the expected
            // export, so the helper supplies that name.
            var frau = Person(Session, Unique("Frau"));
            new tblContactDetails(Session) { RefTotblTeilnehmerCD = frau, methodName = "eMail", itemContent = "o'neil@example.org" }.Save();
            string file = Path.Combine(Path.GetTempPath(), Unique("adressen") + ".xml");
            try
            {
                using (new SaveAs(file))
                    AdressExportXML.exportAdressdataToXML(Session, AdressExportXML.adressKind.selectedList, new List<tblTeilnehmer> { herr, frau });

                // Each Adressat element is flattened to its child values joined with '|'.
                // "Männlich" appears as m, an unset salutation and gender as Frau and w, and a
                // missing e-mail as an empty field.
                var rows = XDocument.Load(file).Root.Elements("Adressat").Select(a => string.Join("|", a.Elements().Select(x => x.Value))).ToArray();
                Assert.Equal(new[]
                {
                    herr.TNID + "|Herr|m|Max|" + herr.Nachname + "||Deutsch",
                    frau.TNID + "|Frau|w|Eva|" + frau.Nachname + "|o'neil@example.org|Deutsch"
                }, rows);
            }
            finally
            {
                // The temporary file is removed even when the export or an assertion fails.
                File.Delete(file);
            }
        }

        [Fact]
        public void New_addresses_take_street_number_placeholders_and_numbered_kinds()
        {
            var p = Person(Session, Unique("Adr"));
            // The short form splits "Haupt_Str. 12," into the street "Haupt Str. " and the number
            // 12. The underscore becomes a space and the trailing comma is dropped, A-1010 gives
            // postcode 1010, and a null country is stored as D. A missing kind becomes
            // Hauptadresse.
            HelperClassStreamHelper.setNewAdressData(null, "A-1010", "Wien", "Haupt_Str. 12,", p);
            // In the long form, the given number wins: "Bahnhofstr. 3" keeps the street without
            // the 3 and stores number 1. A missing extra becomes xxx and a missing street xx, and
            // a second Rechnung is numbered Rechnung(1).
            HelperClassStreamHelper.setNewAdressData("CH", "8000", "1", "Rechnung", "Zürich", "Bahnhofstr. 3", null, p);
            HelperClassStreamHelper.setNewAdressData("CH", "8001", "2", "Rechnung", "Zürich", "Seestr.", "c/o", p);
            HelperClassStreamHelper.setNewAdressData("CH", "8002", "4", "Rechnung(7)", "Zürich", null, null, p);
            // The single-value variant leaves a missing number and extra empty instead of using
            // placeholders. Its "Post(3)" is expected back as Post(0), just as Rechnung(7) comes
            // back as Rechnung(0).
            HelperClassStreamHelper.setNewAdressDataSingleValue("FL", "FL-9490", null, "Post(3)", "Vaduz", "Städtle 5", null, p);

            string[] adr = p.TeilnehmerAdresse.OrderBy(a => a.AutoIDAdr).Select(a => string.Join("|", a.Adressart, a.Landeskennzeichen, a.PLZ, a.Ort, a.Strasse, a.Hausnummer, a.ZusatzInfo)).ToArray();
            Assert.Equal(new[]
            {
                "Hauptadresse|D|1010|Wien|Haupt Str. |12|",
                "Rechnung|CH|8000|Zürich|Bahnhofstr. |1|xxx",
                "Rechnung(1)|CH|8001|Zürich|Seestr.|2|c/o",
                "Rechnung(0)|CH|8002|Zürich|xx|4|xxx",
                "Post(0)|FL|9490|Vaduz|Städtle ||"
            }, adr);
        }

        [Fact]
        public void Addresses_are_updated_by_id_or_as_the_first_address()
        {
            var p = Person(Session, Unique("Upd"));
            HelperClassStreamHelper.setNewAdressData("D", "10115", "Berlin", "Alte Str. 1", p);
            HelperClassStreamHelper.setNewAdressData("D", "10117", "3", "Rechnung", "Berlin", "Neue Str.", null, p);
            tblAdresse[] a = p.TeilnehmerAdresse.OrderBy(x => x.AutoIDAdr).ToArray();

            // The row is found by AutoIDAdr. A null country keeps D, I-39100 is cut to 39100, and
            // the kind Rechnung(5) is kept as given. The missing number and extra become xxx.
            HelperClassStreamHelper.UpdateAdressData(null, "I-39100", null, "Rechnung(5)", "Bozen", "Laubengasse", null, a[1].AutoIDAdr, p, Session);
            Assert.Equal("Rechnung(5)|D|39100|Bozen|Laubengasse|xxx|xxx", string.Join("|", a[1].Adressart, a[1].Landeskennzeichen, a[1].PLZ, a[1].Ort, a[1].Strasse, a[1].Hausnummer, a[1].ZusatzInfo));

            // The single-value update turns an empty kind into Hauptadresse and Markt_gasse into
            // "Markt gasse", and stores the country and extra as given. The row is reloaded before
            // the check.
            HelperClassStreamHelper.UpdateAdressDataSingleValue("AT", "A-6020", "9", "", "Innsbruck", "Markt_gasse", "Tor 2", a[1].AutoIDAdr, p, Session);
            a[1].Reload();
            Assert.Equal("Hauptadresse|AT|6020|Innsbruck|Markt gasse|9|Tor 2", string.Join("|", a[1].Adressart, a[1].Landeskennzeichen, a[1].PLZ, a[1].Ort, a[1].Strasse, a[1].Hausnummer, a[1].ZusatzInfo));
        }
    }
}
