/*
 * Exports Teilnehmer records as an XML address list. One method picks records by the requested
 * kind, maps each one to an AllAdressat, wraps them in an All root and serialises that with
 * XmlSerializer to a file the user chooses. All and AllAdressat only shape the XML, and each
 * AllAdressat is written as an Adressat element under a root named All. After writing, the file is
 * read back, quote pairs are rewritten and the text is saved again. Any exception while choosing
 * or writing the file is shown in a message box instead of being thrown.
 */
using DevExpress.Xpo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace K3Daten
{

    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class All
    {
        /// <summary>
        /// Each array entry becomes its own Adressat element directly under the root, with no
        /// wrapping array element.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Adressat")]
        public AllAdressat[] Adressat { get; set; }
    }

   

    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class AllAdressat
    {
        public int ID { get; set; }
        public string Anrede { get; set; }
        public string Geschlecht { get; set; }
        public string Vorname { get; set; }
        public string Name { get; set; }
        public string EMail { get; set; }
        public string Korrespondenzsprache { get; set; }
        
    }
    public class AdressExportXML
    {
        /// <summary>
        /// Selects which records exportAdressdataToXML exports; selectedList uses the caller's list
        /// instead of querying the session.
        /// </summary>
        public enum adressKind
        {
            [LocalizedEnumDescription("Course leaders")]
            Courseleaders = 1,
            [LocalizedEnumDescription("Participants")]
            Participants = 2,
            [LocalizedEnumDescription("internal Members")]
            internalMemers = 3,
            [LocalizedEnumDescription("selected List")]
            selectedList = 4,
        }
        /// <summary>
        /// Builds the address list for kindOfAdresses, then asks for a target file and writes it;
        /// selectedPArticipants is read only for selectedList.
        /// </summary>
        public static void exportAdressdataToXML(Session ses, adressKind kindOfAdresses, List< tblTeilnehmer> selectedPArticipants = null)
        {
           


            // This is a lazy XPO query over the session, so the where clauses below filter it only
            // when they are enumerated.
            var trs = new XPQuery<tblTeilnehmer>(ses);
            All aR = new All();

            List<AllAdressat> allAdressen = new List<AllAdressat>();
                switch (kindOfAdresses)
            {
                case adressKind.Courseleaders:
                    
                    var cls = from cl in trs where cl.CourseLeader == true select cl;
                    foreach (var cr in cls)
                    {
                        AllAdressat addy = new AllAdressat();
                        addy.Anrede = cr.Anrede;
                        addy.EMail = cr.getEMail;
                        // Any gender text that does not contain "männlich" after lowercasing maps
                        // to "w", so only that one value yields "m".
                        if (cr.Gender.ToLower().Contains("männlich"))
                            addy.Geschlecht = "m";
                        else
                            addy.Geschlecht = "w";

                        addy.ID = cr.TNID;
                        // Korrespondenzsprache is always "Deutsch" and is not taken from the
                        // record.
                        addy.Korrespondenzsprache = "Deutsch";
                        addy.Name = cr.Nachname;
                        addy.Vorname = cr.Vorname;
                        allAdressen.Add(addy);
                    }
                    break;
                case adressKind.Participants:
                    var trns = from cl in trs where cl.Participant == true select cl;
                    foreach (var tr in trns)
                    {
                        AllAdressat addy = new AllAdressat();
                        addy.Anrede = tr.Anrede;
                        addy.EMail = tr.getEMail;
                        if (tr.Gender.ToLower().Contains("männlich"))
                            addy.Geschlecht = "m";
                        else
                            addy.Geschlecht = "w";

                        addy.ID = tr.TNID;
                        addy.Korrespondenzsprache = "Deutsch";
                        addy.Name = tr.Nachname;
                        addy.Vorname = tr.Vorname;
                        allAdressen.Add(addy);
                    }
                    break;
                // Adds nothing, so the written file has a root with no Adressat elements.
                case adressKind.internalMemers:
                    break;
                case adressKind.selectedList:

                    foreach (var selp in selectedPArticipants)
                    {
                        AllAdressat addy = new AllAdressat();
                        addy.Anrede = selp.Anrede;
                        addy.EMail = selp.getEMail;
                        if (selp.Gender.ToLower().Contains("männlich"))
                            addy.Geschlecht = "m";
                        else
                            addy.Geschlecht = "w";

                        addy.ID = selp.TNID;
                        addy.Korrespondenzsprache = "Deutsch";
                        addy.Name = selp.Nachname;
                        addy.Vorname = selp.Vorname;
                        allAdressen.Add(addy);
                    }
                    break;
                default:
                    break;
            }
            aR.Adressat = allAdressen.ToArray();
            try
            {
                var FilePath = System.IO.Path.Combine(HelperClassStreamHelper.AssemblyDirectory, System.IO.Path.Combine("abacus", "AddressToXML.xml"));
                SaveFileDialog sD = new SaveFileDialog();
                sD.Filter = "abacus xml (*.xml|*.xml";
                sD.FileName = "AddressToXML.xml";

                // Cancelling only shows a message and reopens the dialog, so the method goes on
                // only once a file name is confirmed.
                while (sD.ShowDialog() == DialogResult.Cancel)
                {
                    MessageBox.Show("Sie können diese Funktion nicht abbrechen");
                    
                }
                XmlSerializer writengFS = new XmlSerializer(typeof(All));
                // StreamWriter creates the chosen file or overwrites it if it exists.
                using (System.IO.StreamWriter fileStream = new System.IO.StreamWriter(sD.FileName))
                {
                    writengFS.Serialize(fileStream, aR);
                }
                using (System.IO.StreamReader sr = new System.IO.StreamReader(sD.FileName))
                {
                    string content = sr.ReadToEnd();
                    sr.Close();
                    sr.Dispose();
                    // Collapses a double quote next to a single quote into the single quote; for
                    // example "'x'" becomes 'x'.
                    string content2 = content.Replace("\"'", "'").Replace("'\"", "'");
                    // Prints the text as it was read, before the replacement.
                    Console.WriteLine(content);
                    // Overwrites the serialised file with the adjusted text.
                    System.IO.File.WriteAllText(sD.FileName, content2);
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show("Export fehlgeschlagen: " + ex.Message);

            }
        }

       



    }

}
