/*
 * Turns loose string values into saved XPO records for a participant (`tblTeilnehmer`), and
 * recalculates extra-cost tables in place. The address and contact-detail methods create or look
 * up `tblAdresse` and `tblContactDetails` objects and save each one right away. New records are
 * built in the participant's own session. The extra-cost methods all work on a `DataTable` in the
 * same order: ensure an "anzahlMinus1" flag column exists, rewrite columns 1–4 as invariant
 * decimals, then fill "Gesamtkosten" and "BruttoKosten" for each row and return a sum. The static
 * `emailMethodName` is shared state that only the `faxn` overload of `setNewContactDetails` reads.
 */
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using K3;
using K3.classes;
using K3.classes.Helper;
using K3.classes.Helper.Converter;
using K3.classes.LandKennzeichen;
using K3.classes.Tln;
using K3.forms.feiertage;
using K3.forms.ProofLicense;
using K3.Login.model;
using K3.tln;
using K3postalConections.classes;
using KursOrganizer.classes;
using KursOrganizer.forms;
using KursOrganizer.forms.ConfigRunning;
using KursOrganizer.forms.ConfigRunning.model;
using KursOrganizer.forms.extensions;
using KursOrganizer.forms.Licenses;
using KursOrganizer.forms.TlnVw;
using KursOrganizer.Replikation.model;
using KursOrganizer.reference;
using KursOrganizer.trainers;
using KursOrganizer.zertifikat_Tools.model_classes;
using MailBee.Mime;
using MailBee.Pop3Mail;
using MailBee.SmtpMail;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Windows.Forms;
using System.Xml.Serialization;
using tln;
using TranslationsInterOP;
using xpokurs;

namespace K3Daten
{
    public partial class HelperClassStreamHelper
    {
        #region Adress Data Konvert

        /// <summary>
        /// sets a new Adress Entry for any Teilnehmer from a single strings
        /// </summary>
        public static void setNewAdressDataSingleValue(string internationalSymbol, string postalCode, string houseNumber, string Adressart,
            string location, string street, string zusatzinfo, tblTeilnehmer newTeil)
        {

            // The address is built in the participant's session, not another session, so the
            // reference set at the end links two objects of the same session.
            Session ses = newTeil.Session;
            tblAdresse dummyAdress = new tblAdresse(ses);
            // A non-blank Adressart is kept. A null, empty or whitespace-only value such as "   "
            // falls back to "Hauptadresse".
            if (!string.IsNullOrEmpty(Adressart) && Adressart.Trim().Length > 0)
            {
                // Everything from the first "(" onward is replaced by "(0)". For example
                // "Rechnung(3)" becomes "Rechnung(0)", and "Büro (x" becomes "Büro (0)".
                if (Adressart.Contains("(")) dummyAdress.Adressart = string.Format("{0}({1})", Adressart.Substring(0, Adressart.IndexOf("(")), 0);
                else dummyAdress.Adressart = Adressart;


            }
            else dummyAdress.Adressart = "Hauptadresse";

            // Both null and empty symbols fall back to "D".
            if (!string.IsNullOrEmpty(internationalSymbol)) dummyAdress.Landeskennzeichen = internationalSymbol;
            else dummyAdress.Landeskennzeichen = "D";

            if (string.IsNullOrEmpty(postalCode)) dummyAdress.PLZ = string.Empty;
            else
            {
                // Replace removes each token wherever it occurs, not just at the start. "A-1010"
                // becomes "1010", and "12A-3" would become "123". "FL-9490" is untouched by the
                // "F-" step, because it holds "FL-" rather than "F-".
                postalCode = postalCode.Replace("F-", "");
                postalCode = postalCode.Replace("FL-", "");
                postalCode = postalCode.Replace("A-", "");
                postalCode = postalCode.Replace("I-", "");
                dummyAdress.PLZ = postalCode;

            }

            // Null or empty inputs are stored as empty strings rather than null, here and for
            // house number and extra info below.
            if (string.IsNullOrEmpty(location)) dummyAdress.Ort = string.Empty;
            else dummyAdress.Ort = location;


            if (string.IsNullOrEmpty(houseNumber)) dummyAdress.Hausnummer = string.Empty;
            else dummyAdress.Hausnummer = houseNumber;

            if (string.IsNullOrEmpty(zusatzinfo)) dummyAdress.ZusatzInfo = string.Empty;
            else dummyAdress.ZusatzInfo = zusatzinfo;

            if (!string.IsNullOrEmpty(street))
            {

                // Underscores become spaces before the text reaches getStreet, so "Haupt_str_5" is
                // passed on as "Haupt str 5".
                street = street.Replace("_", " ");


                dummyAdress.Strasse = getStreet(street);

            }
            else dummyAdress.Strasse = string.Empty;

            // The link and the save come last, so the record is persisted with every field already
            // filled in.
            dummyAdress.RefToTblTeilnehmerAd = newTeil;
            dummyAdress.Save();

        }

        /// <summary>
        /// updates an existing Adress Entry from a single string Value Set
        /// </summary>
        public static void UpdateAdressDataSingleValue(string internationalSymbol, string postalCode, string houseNumber, string Adressart,
            string location, string street, string zusatzinfo, int autoid, tblTeilnehmer newTeil, Session ses)
        {

            // Updates the address whose key equals autoid, or the first address of the participant
            // when none matches. The collection must hold at least one entry, otherwise indexing throws.
            tblAdresse newAdress = newTeil.TeilnehmerAdresse.FirstOrDefault(a => a.AutoIDAdr == autoid) ?? newTeil.TeilnehmerAdresse[0];

            // Unlike the insert path, Adressart is stored exactly as given, with no "(0)" rewrite.
            // Only null or empty falls back to "Hauptadresse", so a whitespace-only value is kept.
            if (!string.IsNullOrEmpty(Adressart)) newAdress.Adressart = Adressart;
            else newAdress.Adressart = "Hauptadresse";

            // A missing country symbol defaults to "D", as in the insert path.
            if (!string.IsNullOrEmpty(internationalSymbol)) newAdress.Landeskennzeichen = internationalSymbol;
            else newAdress.Landeskennzeichen = "D";

            if (string.IsNullOrEmpty(postalCode))

                newAdress.PLZ = string.Empty;
            else
            {
                // The same prefix tokens are stripped as when inserting, so "I-00100" is stored as
                // "00100".
                postalCode = postalCode.Replace("F-", "");
                postalCode = postalCode.Replace("FL-", "");
                postalCode = postalCode.Replace("A-", "");
                postalCode = postalCode.Replace("I-", "");
                newAdress.PLZ = postalCode;
            }

            if (string.IsNullOrEmpty(location))

                newAdress.Ort = string.Empty;
            else newAdress.Ort = location;

            if (string.IsNullOrEmpty(houseNumber)) newAdress.Hausnummer = string.Empty;
            else newAdress.Hausnummer = houseNumber;

            if (string.IsNullOrEmpty(zusatzinfo)) newAdress.ZusatzInfo = string.Empty;
            else newAdress.ZusatzInfo = zusatzinfo;

            if (!string.IsNullOrEmpty(street))
            {

                // Underscores are turned into spaces before getStreet, matching the insert path.
                street = street.Replace("_", " ");


                newAdress.Strasse = getStreet(street);

            }
            else newAdress.Strasse = string.Empty;

            // Only the chosen address is saved; the participant object itself is not saved here.
            newAdress.Save();
        }

        #endregion

        #region ContactDetails Data Konvert


        /// <summary>
        /// Overwrites the name and content of one contact entry found by its key in the given
        /// session. Nothing else on the entry changes.
        /// </summary>
        public static void setCustomContactDetails(int AutoIDCD, string methodName, string methodContent, Session ses)
        {
            // The key goes in as a criteria parameter, not by string concatenation.
            CriteriaOperator rule = CriteriaOperator.Parse("AutoIDCD = ?", AutoIDCD);
            tblContactDetails conDet = ses.FindObject<tblContactDetails>(rule);
            // An unknown key is a silent no-op: nothing is changed and no error is raised.
            if (conDet == null) return;
            conDet.methodName = methodName;
            conDet.itemContent = methodContent;
            conDet.Save();
        }

        /// <summary>
        /// Creates a single contact entry in the participant's session, saves it and adds it to the
        /// participant's collection.
        /// </summary>
        public static void setAddNewContactDetails(tblTeilnehmer RefTotblTeilnehmerCD, string methodName, string methodContent, Session ses)
        {

            Session sesTln = RefTotblTeilnehmerCD.Session;
            tblContactDetails dummyDetails =
                 new tblContactDetails(sesTln)
                 {
                     methodName = methodName,
                     itemContent = methodContent,
                     RefTotblTeilnehmerCD = RefTotblTeilnehmerCD
                 };
            dummyDetails.Save();
            // The entry is added to the collection after saving, so the participant's in-memory
            // list shows it without a reload.
            RefTotblTeilnehmerCD.TeilnehmerKontaktDetails.Add(dummyDetails);
        }

        /// <summary>
        /// Deletes one contact entry found by its key. An unknown key returns without doing
        /// anything.
        /// </summary>
        public static void DeleteCustomContactDetails(int AutoIDCD, Session ses)
        {
            CriteriaOperator rule = CriteriaOperator.Parse("AutoIDCD = ?", AutoIDCD);
            tblContactDetails conDet = ses.FindObject<tblContactDetails>(rule);
            if (conDet == null) return;
            conDet.Delete();


        }

        /// <summary>
        /// inserts contact details from single strings and an explicit datatable that should contain UDFContacatDetails
        /// </summary>
        public static void setNewContactDetails(string phone1, string phone2, string mobil, string eMail, tblTeilnehmer newTeil, DataTable dtAnrede, bool useWeb = false)
        {

            // Five fixed entries are always created, in this order: "Telefon Privat", "Telefon
            // geschäftlich", "Fax", "Mobil", "eMail". Each one gets a fresh repGuid and is saved
            // at once. Extra empty entries for the names in dtAnrede follow.
            Session sesTln = newTeil.Session;
            tblContactDetails contDetails = new tblContactDetails(sesTln);
            // Only null becomes empty; an empty string passes through unchanged, and so does a
            // whitespace-only string.
            if (phone1 == null) contDetails.itemContent = string.Empty;
            else contDetails.itemContent = phone1;
            contDetails.methodName = "Telefon Privat";
            contDetails.RefTotblTeilnehmerCD = newTeil;
            contDetails.repGuid = getGuid();

            contDetails.Save();


            contDetails = new tblContactDetails(sesTln);
            if (phone2 == null) contDetails.itemContent = string.Empty;
            else contDetails.itemContent = phone2;
            contDetails.methodName = "Telefon geschäftlich";
            contDetails.RefTotblTeilnehmerCD = newTeil;
            contDetails.repGuid = getGuid();
            contDetails.Save();


            // In this overload the fax entry is always created empty.
            contDetails = new tblContactDetails(sesTln)
            {
                itemContent = string.Empty,
                methodName = "Fax",
                RefTotblTeilnehmerCD = newTeil,
                repGuid = getGuid()
            };
            contDetails.Save();


            contDetails = new tblContactDetails(sesTln);
            if (mobil == null) contDetails.itemContent = string.Empty;
            else contDetails.itemContent = mobil;
            contDetails.methodName = "Mobil";
            contDetails.RefTotblTeilnehmerCD = newTeil;
            contDetails.repGuid = getGuid();
            contDetails.Save();


            contDetails = new tblContactDetails(sesTln);
            if (eMail == null) contDetails.itemContent = string.Empty;
            else contDetails.itemContent = eMail;
            contDetails.methodName = "eMail";
            contDetails.RefTotblTeilnehmerCD = newTeil;
            contDetails.repGuid = getGuid();
            contDetails.Save();


            // These are the names of the fixed entries, plus "Natel". Any dtAnrede row with one of
            // these names is skipped so it is not created twice. The match is exact and
            // case-sensitive, so "email" would still produce an extra entry.
            List<string> mustNotContain = new List<string>();
            mustNotContain.Add("Fax");
            mustNotContain.Add("eMail");
            mustNotContain.Add("Mobil");
            mustNotContain.Add("Natel");
            mustNotContain.Add("Telefon Privat");
            mustNotContain.Add("Telefon geschäftlich");

            if (dtAnrede != null)
            {
                // Only the first column of each row is read. A name that appears twice in dtAnrede
                // produces two entries.
                foreach (DataRow dr in dtAnrede.Rows)
                {
                    if (!mustNotContain.Contains(dr[0].ToString()))
                    {
                        contDetails = new tblContactDetails(sesTln);
                        contDetails.itemContent = string.Empty;
                        contDetails.methodName = dr[0].ToString();
                        contDetails.RefTotblTeilnehmerCD = newTeil;
                        contDetails.repGuid = getGuid();
                        contDetails.Save();
                        // Only these extra entries are added explicitly to the participant's
                        // collection; the five fixed entries are linked through the reference
                        // alone.
                        newTeil.TeilnehmerKontaktDetails.Add(contDetails);
                        // With replication on, a second guid replaces the first and an ADD entry
                        // is recorded under it before saving again. The guid must be assigned
                        // before setReplikationsEintraege so the stored record and the replication
                        // entry carry the same value. The five fixed entries get no replication
                        // entry here.
                        if (globaleWerte.Instance().nutzeReplikation)
                        {
                            contDetails.repGuid = getGuid();
                            setReplikationsEintraege(replikationsStatus.propClass.contactDetails, replikationsStatus.repStatus.ADD, contDetails.repGuid);
                            contDetails.Save();
                        }
                    }
                }
            }

            // The order is applied only after every entry exists, so the extras are included.
            newTeil.SetContactDetailsOrderFromConfig();
        }


        /// <summary>
        /// Static, so one value applies to every later call until it is changed. It is read only by
        /// the overload below that takes faxn.
        /// </summary>
        public static string emailMethodName { get; set; }
        /// <summary>
        /// Works like the overload above, with two differences: the fax content comes from faxn,
        /// and the email entry's name comes from emailMethodName when that is set.
        /// </summary>
        public static void setNewContactDetails(string phone1, string phone2, string mobil, string eMail, tblTeilnehmer newTeil, DataTable dtAnrede, string faxn, bool useWeb = false)
        {
            Session sesTln = newTeil.Session;
            tblContactDetails contDetails = new tblContactDetails(sesTln);
            if (phone1 == null) contDetails.itemContent = string.Empty;
            else contDetails.itemContent = phone1;
            contDetails.methodName = "Telefon Privat";
            contDetails.RefTotblTeilnehmerCD = newTeil;
            contDetails.repGuid = getGuid();

            contDetails.Save();


            contDetails = new tblContactDetails(sesTln);
            if (phone2 == null) contDetails.itemContent = string.Empty;
            else contDetails.itemContent = phone2;
            contDetails.methodName = "Telefon geschäftlich";
            contDetails.RefTotblTeilnehmerCD = newTeil;
            contDetails.repGuid = getGuid();
            contDetails.Save();


            // faxn is stored as given, with no null check, unlike the other four values.
            contDetails = new tblContactDetails(sesTln)
            {
                itemContent = faxn,
                methodName = "Fax",
                RefTotblTeilnehmerCD = newTeil,
                repGuid = getGuid()
            };
            contDetails.Save();


            contDetails = new tblContactDetails(sesTln);
            if (mobil == null) contDetails.itemContent = string.Empty;
            else contDetails.itemContent = mobil;
            contDetails.methodName = "Mobil";
            contDetails.RefTotblTeilnehmerCD = newTeil;
            contDetails.repGuid = getGuid();
            contDetails.Save();


            contDetails = new tblContactDetails(sesTln);
            if (eMail == null) contDetails.itemContent = string.Empty;
            else contDetails.itemContent = eMail;
            // A non-empty emailMethodName renames the email entry; otherwise "eMail" is used.
            if (!string.IsNullOrEmpty(HelperClassStreamHelper.emailMethodName))
                contDetails.methodName = HelperClassStreamHelper.emailMethodName;
            else
                contDetails.methodName = "eMail";
            contDetails.RefTotblTeilnehmerCD = newTeil;
            contDetails.repGuid = getGuid();
            contDetails.Save();


            List<string> mustNotContain = new List<string>();
            mustNotContain.Add("Fax");
            mustNotContain.Add("eMail");
            mustNotContain.Add("Mobil");
            mustNotContain.Add("Natel");
            mustNotContain.Add("Telefon Privat");
            mustNotContain.Add("Telefon geschäftlich");

            // The configured email name is excluded too, so a dtAnrede row with that name does not
            // create a second, empty email entry.
            if (!string.IsNullOrEmpty(emailMethodName))
                mustNotContain.Add(emailMethodName);

            if (dtAnrede != null)
            {
                foreach (DataRow dr in dtAnrede.Rows)
                {
                    if (!mustNotContain.Contains(dr[0].ToString()))
                    {
                        contDetails = new tblContactDetails(sesTln);
                        contDetails.itemContent = string.Empty;
                        contDetails.methodName = dr[0].ToString();
                        contDetails.RefTotblTeilnehmerCD = newTeil;
                        contDetails.repGuid = getGuid();
                        contDetails.Save();
                        newTeil.TeilnehmerKontaktDetails.Add(contDetails);
                        // Same two-step guid and replication handling as in the other overload.
                        if (globaleWerte.Instance().nutzeReplikation)
                        {
                            contDetails.repGuid = getGuid();
                            setReplikationsEintraege(replikationsStatus.propClass.contactDetails, replikationsStatus.repStatus.ADD, contDetails.repGuid);
                            contDetails.Save();
                        }
                    }
                }
            }

            // Ordering runs after all fixed and extra entries are saved.
            newTeil.SetContactDetailsOrderFromConfig();
        }


        #endregion

        #region extrakosten extensions

        /// <summary>
        /// Uses Kurseinheiten as the unit count for every row. Each row's "Gesamtkosten" and
        /// "BruttoKosten" are rewritten and "AnzahlEinheiten" is overwritten with Kurseinheiten.
        /// The method returns the sum of the rounded gross totals for the selected rows.
        /// </summary>
        public static decimal getExtraKostenBruttoSumme(DataTable dt, decimal Kurseinheiten)
        {
            decimal retval;
            retval = 0;
            #region check/add anzahlminus1

            // Adds the boolean flag column if it is missing and sets every existing row to false.
            // After this, the per-row lookup of "anzahlMinus1" cannot fail.
            if (!dt.Columns.Contains("anzahlMinus1"))
            {
                DataColumn column =
                     new DataColumn()
                     {
                         Caption = "anzahlMinus1",
                         ColumnName = "anzahlMinus1",
                         DataType = Type.GetType("System.Boolean"),
                         DefaultValue = false,


                     };
                dt.Columns.Add(column);
                foreach (DataRow dr in dt.Rows)
                {
                    dr["anzahlMinus1"] = false;
                }
            }

            #endregion check/add anzahlminus1

            #region decimal correct

            // Columns 1–4 are addressed by position, and each must hold a value that parses. A
            // comma is turned into a dot, so "12,50" becomes 12.50. "1.234,5" turns into
            // "1.234.5", which Convert rejects with a FormatException. An empty cell fails the
            // same way.
            foreach (DataRow dr in dt.Rows)
            {
                dr[1] = Convert.ToDecimal(dr[1].ToString().Replace(",", "."), CultureInfo.InvariantCulture);
                dr[2] = Convert.ToDecimal(dr[2].ToString().Replace(",", "."), CultureInfo.InvariantCulture);
                dr[3] = Convert.ToDecimal(dr[3].ToString().Replace(",", "."), CultureInfo.InvariantCulture);
                dr[4] = Convert.ToDecimal(dr[4].ToString().Replace(",", "."), CultureInfo.InvariantCulture);

            }
            #endregion

            #region dt calc

            foreach (DataRow dr in dt.Rows)
            {
                var ust = getValidUST(Convert.ToDecimal(dr["Umsatzsteuer"].ToString(), CultureInfo.InvariantCulture));
                // The flag counts when it is boolean true or when its text contains "true", such
                // as "True". In that case one unit is taken off the count.
                int minus1 = ((dr["anzahlMinus1"].Equals(true)) | (dr["anzahlMinus1"].ToString().ToLower().Contains("true"))) ? 1 : 0;

                var KostenJeEinheit = Convert.ToDecimal(dr["KostenJeEinheit"].ToString().Replace(",", "."), CultureInfo.InvariantCulture);
                string testVal = dr["AnzahlEinheiten"].ToString().Replace(",", ".");
                string testbrutto = dr["Umsatzsteuer"].ToString().Replace(",", ".");
                string teststunde = dr["KostenJeEinheit"].ToString().Replace(",", ".");
                decimal anzahl = Convert.ToDecimal(testVal, CultureInfo.InvariantCulture);
                // "brutto" actually holds the row's Umsatzsteuer rate, and "stunde" the cost per
                // unit. Both go to getCalculatedBruttoValue together with the global property set.
                decimal brutto = Convert.ToDecimal(testbrutto, CultureInfo.InvariantCulture);
                decimal stunde = Convert.ToDecimal(teststunde, CultureInfo.InvariantCulture);

                // Gesamtkosten is (Kurseinheiten − minus1) × the gross unit price, passed through
                // checkForRoundedValue. For example, with 10 units, the flag set and a gross unit
                // price of 11.90, the product is 9 × 11.90 = 107.10 before rounding.
                dr["Gesamtkosten"] = checkForRoundedValue(Convert.ToDecimal((Convert.ToDecimal(Kurseinheiten - minus1) * BruttoNetto.getCalculatedBruttoValue(stunde, brutto, K3.classes.publicProperties.Instance().PropertiesClass)), CultureInfo.InvariantCulture));
                dr["BruttoKosten"] = checkForRoundedValue(Convert.ToDecimal(BruttoNetto.getCalculatedBruttoValue(stunde, brutto, K3.classes.publicProperties.Instance().PropertiesClass), CultureInfo.InvariantCulture));
                // When a "Selected" column exists, only rows marked true add to the sum. Without
                // that column every row counts.
                if (dt.Columns.Contains("Selected"))
                {
                    if ((dr["Selected"].Equals(true)) |
                                 (dr["Selected"].ToString().ToLower().Contains("true")))
                        retval += checkForRoundedValue(Convert.ToDecimal(BruttoNetto.getCalculatedBruttoValue(stunde, brutto, K3.classes.publicProperties.Instance().PropertiesClass) * Convert.ToDecimal(Kurseinheiten - minus1), CultureInfo.InvariantCulture));

                }
                else
                    retval += checkForRoundedValue(Convert.ToDecimal(BruttoNetto.getCalculatedBruttoValue(stunde, brutto, K3.classes.publicProperties.Instance().PropertiesClass) * Convert.ToDecimal(Kurseinheiten - minus1), CultureInfo.InvariantCulture));
                // The unit count is overwritten only after the row is computed, so the table
                // afterwards shows the course units actually used.
                dr["AnzahlEinheiten"] = Kurseinheiten;

            }
            #endregion
            // Each row is rounded before summing, so the result can differ from rounding the plain
            // total.
            return retval;
        }
        /// <summary>
        /// Uses each row's own "AnzahlEinheiten" instead of a course-wide count, and leaves that
        /// column unchanged.
        /// </summary>
        public static decimal getExtraKostenBruttoSumme(DataTable dt)
        {
            decimal retval;
            retval = 0;
            #region check/add anzahlminus1

            // Ensures the flag column exists, as in the other overload, so the later lookup cannot
            // fail.
            if (!dt.Columns.Contains("anzahlMinus1"))
            {
                DataColumn column =
                     new DataColumn()
                     {
                         Caption = "anzahlMinus1",
                         ColumnName = "anzahlMinus1",
                         DataType = Type.GetType("System.Boolean"),
                         DefaultValue = false,


                     };
                dt.Columns.Add(column);
                foreach (DataRow dr in dt.Rows)
                {
                    dr["anzahlMinus1"] = false;
                }
            }

            #endregion check/add anzahlminus1

            #region decimal correct

            foreach (DataRow dr in dt.Rows)
            {
                // Columns 1–4 are normalised to invariant decimals; a comma in the text is read as
                // the decimal point.
                dr[1] = Convert.ToDecimal(dr[1].ToString().Replace(",", "."), CultureInfo.InvariantCulture);
                dr[2] = Convert.ToDecimal(dr[2].ToString().Replace(",", "."), CultureInfo.InvariantCulture);
                dr[3] = Convert.ToDecimal(dr[3].ToString().Replace(",", "."), CultureInfo.InvariantCulture);
                dr[4] = Convert.ToDecimal(dr[4].ToString().Replace(",", "."), CultureInfo.InvariantCulture);

            }
            #endregion

            #region dt calc

            foreach (DataRow dr in dt.Rows)
            {
                var ust = getValidUST(Convert.ToDecimal(dr["Umsatzsteuer"].ToString(), CultureInfo.InvariantCulture));
                // One unit is subtracted when the flag is true or its text contains "true".
                int minus1 = ((dr["anzahlMinus1"].Equals(true)) | (dr["anzahlMinus1"].ToString().ToLower().Contains("true"))) ? 1 : 0;

                var KostenJeEinheit = Convert.ToDecimal(dr["KostenJeEinheit"].ToString().Replace(",", "."), CultureInfo.InvariantCulture);
                string testVal = dr["AnzahlEinheiten"].ToString().Replace(",", ".");
                string testbrutto = dr["Umsatzsteuer"].ToString().Replace(",", ".");
                string teststunde = dr["KostenJeEinheit"].ToString().Replace(",", ".");
                decimal anzahl = Convert.ToDecimal(testVal, CultureInfo.InvariantCulture);
                decimal brutto = Convert.ToDecimal(testbrutto, CultureInfo.InvariantCulture);
                decimal stunde = Convert.ToDecimal(teststunde, CultureInfo.InvariantCulture);

                // Gesamtkosten is (AnzahlEinheiten − minus1) × the gross unit price. For example,
                // 4 units with no flag at a gross unit price of 5.95 gives 23.80 before
                // checkForRoundedValue.
                dr["Gesamtkosten"] = checkForRoundedValue(Convert.ToDecimal(((anzahl) - minus1) * BruttoNetto.getCalculatedBruttoValue(stunde, brutto, K3.classes.publicProperties.Instance().PropertiesClass), CultureInfo.InvariantCulture));
                dr["BruttoKosten"] = checkForRoundedValue(Convert.ToDecimal(BruttoNetto.getCalculatedBruttoValue(stunde, brutto, K3.classes.publicProperties.Instance().PropertiesClass), CultureInfo.InvariantCulture));
                // Rows count toward the sum only when selected, or all rows count if there is no
                // "Selected" column.
                if (dt.Columns.Contains("Selected"))
                {
                    if ((dr["Selected"].Equals(true)) |
                                 (dr["Selected"].ToString().ToLower().Contains("true")))
                        retval += checkForRoundedValue(Convert.ToDecimal(BruttoNetto.getCalculatedBruttoValue(stunde, brutto, K3.classes.publicProperties.Instance().PropertiesClass) * ((anzahl) - minus1), CultureInfo.InvariantCulture));

                }
                else
                    retval += checkForRoundedValue(Convert.ToDecimal(BruttoNetto.getCalculatedBruttoValue(stunde, brutto, K3.classes.publicProperties.Instance().PropertiesClass) * ((anzahl) - minus1), CultureInfo.InvariantCulture));

            }
            #endregion
            return retval;
        }

        /// <summary>
        /// Switches every row whose Umsatzsteuer equals oldVat to newVAT and recomputes that row's
        /// totals. The return value sums only the changed rows, not the whole table.
        /// </summary>
        public static decimal changeExtraKostenVATFromBruttoValue(DataTable dt, decimal oldVat, decimal newVAT)
        {
            decimal retval;
            retval = 0;
            #region check/add anzahlminus1

            // The flag column is ensured first, so rows without it can still be recomputed.
            if (!dt.Columns.Contains("anzahlMinus1"))
            {
                DataColumn column =
                     new DataColumn()
                     {
                         Caption = "anzahlMinus1",
                         ColumnName = "anzahlMinus1",
                         DataType = Type.GetType("System.Boolean"),
                         DefaultValue = false,


                     };
                dt.Columns.Add(column);
                foreach (DataRow dr in dt.Rows)
                {
                    dr["anzahlMinus1"] = false;
                }
            }

            #endregion check/add anzahlminus1

            #region decimal correct

            foreach (DataRow dr in dt.Rows)
            {
                // Normalises columns 1–4 before the rate comparison, so a value like "19,0"
                // compares as 19.0.
                dr[1] = Convert.ToDecimal(dr[1].ToString().Replace(",", "."), CultureInfo.InvariantCulture);
                dr[2] = Convert.ToDecimal(dr[2].ToString().Replace(",", "."), CultureInfo.InvariantCulture);
                dr[3] = Convert.ToDecimal(dr[3].ToString().Replace(",", "."), CultureInfo.InvariantCulture);
                dr[4] = Convert.ToDecimal(dr[4].ToString().Replace(",", "."), CultureInfo.InvariantCulture);

            }
            #endregion

            #region dt calc

            foreach (DataRow dr in dt.Rows)
            {
                var ust = getValidUST(Convert.ToDecimal(dr["Umsatzsteuer"].ToString(), CultureInfo.InvariantCulture));
                int minus1 = ((dr["anzahlMinus1"].Equals(true)) | (dr["anzahlMinus1"].ToString().ToLower().Contains("true"))) ? 1 : 0;

                var KostenJeEinheit = Convert.ToDecimal(dr["KostenJeEinheit"].ToString().Replace(",", "."), CultureInfo.InvariantCulture);
                string testVal = dr["AnzahlEinheiten"].ToString().Replace(",", ".");
                string testbrutto = dr["Umsatzsteuer"].ToString().Replace(",", ".");
                string teststunde = dr["KostenJeEinheit"].ToString().Replace(",", ".");
                decimal anzahl = Convert.ToDecimal(testVal, CultureInfo.InvariantCulture);
                decimal brutto = Convert.ToDecimal(testbrutto, CultureInfo.InvariantCulture);



                // Decimal equality ignores scale, so 19 matches 19.0. Rows with any other rate
                // keep their old totals and add nothing to the result.
                if (brutto == oldVat)
                {
                    brutto = newVAT;
                    // The new rate is written back to the row before the totals are recomputed
                    // with it.
                    dr["Umsatzsteuer"] = newVAT;
                    decimal stunde = Convert.ToDecimal(teststunde, CultureInfo.InvariantCulture);
                    // Gesamtkosten uses the row's own unit count minus the flag, and the new rate.
                    dr["Gesamtkosten"] = checkForRoundedValue(Convert.ToDecimal(((anzahl) - minus1) * BruttoNetto.getCalculatedBruttoValue(stunde, brutto, K3.classes.publicProperties.Instance().PropertiesClass), CultureInfo.InvariantCulture));
                    dr["BruttoKosten"] = checkForRoundedValue(Convert.ToDecimal(BruttoNetto.getCalculatedBruttoValue(stunde, brutto, K3.classes.publicProperties.Instance().PropertiesClass), CultureInfo.InvariantCulture));
                    // The changed rows are summed only when selected, or all of them if there is
                    // no "Selected" column.
                    if (dt.Columns.Contains("Selected"))
                    {
                        if ((dr["Selected"].Equals(true)) |
                                     (dr["Selected"].ToString().ToLower().Contains("true")))
                            retval += checkForRoundedValue(Convert.ToDecimal(BruttoNetto.getCalculatedBruttoValue(stunde, brutto, K3.classes.publicProperties.Instance().PropertiesClass) * ((anzahl) - minus1), CultureInfo.InvariantCulture));

                    }
                    else
                        retval += checkForRoundedValue(Convert.ToDecimal(BruttoNetto.getCalculatedBruttoValue(stunde, brutto, K3.classes.publicProperties.Instance().PropertiesClass) * ((anzahl) - minus1), CultureInfo.InvariantCulture));
                }

            }
            #endregion
            return retval;
        }


        /// <summary>
        /// Rewrites the row totals at gross value, exactly as the gross method with Kurseinheiten
        /// does, but returns a net sum of (Kurseinheiten − minus1) × cost per unit.
        /// </summary>
        public static decimal getExtraKostenNettoSumme(DataTable dt, decimal Kurseinheiten)
        {
            decimal retval;
            retval = 0;



            #region decimal correct

            // Normalisation runs here before the flag column is added. The new column is appended
            // at the end, so positions 1–4 are the same either way.
            foreach (DataRow dr in dt.Rows)
            {
                dr[1] = Convert.ToDecimal(dr[1].ToString().Replace(",", "."), CultureInfo.InvariantCulture);
                dr[2] = Convert.ToDecimal(dr[2].ToString().Replace(",", "."), CultureInfo.InvariantCulture);
                dr[3] = Convert.ToDecimal(dr[3].ToString().Replace(",", "."), CultureInfo.InvariantCulture);
                dr[4] = Convert.ToDecimal(dr[4].ToString().Replace(",", "."), CultureInfo.InvariantCulture);

            }
            #endregion

            #region check/add anzahlminus1

            // Existing rows get false for the new flag, so no unit is subtracted for them.
            if (!dt.Columns.Contains("anzahlMinus1"))
            {
                DataColumn column =
                     new DataColumn()
                     {
                         Caption = "anzahlMinus1",
                         ColumnName = "anzahlMinus1",
                         DataType = Type.GetType("System.Boolean"),
                         DefaultValue = false,
                     };
                dt.Columns.Add(column);
                foreach (DataRow dr in dt.Rows)
                {
                    dr["anzahlMinus1"] = false;
                }
            }

            #endregion check/add anzahlminus1

            #region dt calc

            foreach (DataRow dr in dt.Rows)
            {
                var ust = getValidUST(Convert.ToDecimal(dr["Umsatzsteuer"].ToString(), CultureInfo.InvariantCulture));
                int minus1 = ((dr["anzahlMinus1"].Equals(true)) | (dr["anzahlMinus1"].ToString().ToLower().Contains("true"))) ? 1 : 0;

                var KostenJeEinheit = Convert.ToDecimal(dr["KostenJeEinheit"].ToString().Replace(",", "."), CultureInfo.InvariantCulture);
                string testVal = dr["AnzahlEinheiten"].ToString().Replace(",", ".");
                string testbrutto = dr["Umsatzsteuer"].ToString().Replace(",", ".");
                string teststunde = dr["KostenJeEinheit"].ToString().Replace(",", ".");
                decimal anzahl = Convert.ToDecimal(testVal, CultureInfo.InvariantCulture);
                decimal brutto = Convert.ToDecimal(testbrutto, CultureInfo.InvariantCulture);
                decimal stunde = Convert.ToDecimal(teststunde, CultureInfo.InvariantCulture);

                // The gross row total again uses Kurseinheiten for every row, not the row's own
                // count.
                dr["Gesamtkosten"] = checkForRoundedValue(Convert.ToDecimal(Convert.ToDecimal(Kurseinheiten - minus1) * BruttoNetto.getCalculatedBruttoValue(stunde, brutto, K3.classes.publicProperties.Instance().PropertiesClass), CultureInfo.InvariantCulture));
                dr["BruttoKosten"] = checkForRoundedValue(Convert.ToDecimal(BruttoNetto.getCalculatedBruttoValue(stunde, brutto, K3.classes.publicProperties.Instance().PropertiesClass), CultureInfo.InvariantCulture));
                // The "Selected" filter works as in the gross methods.
                if (dt.Columns.Contains("Selected"))
                {

                    if ((dr["Selected"].Equals(true)) |
                                 (dr["Selected"].ToString().ToLower().Contains("true")))
                        retval += Convert.ToDecimal(Kurseinheiten - minus1) * stunde;
                }
                else
                    retval += Convert.ToDecimal(Kurseinheiten - minus1) * stunde;

                // As in the gross method, the unit count is overwritten with Kurseinheiten after
                // the row is computed.
                dr["AnzahlEinheiten"] = Kurseinheiten;

            }
            #endregion
            // Returns the unrounded net sum of the counted rows.
            return retval;
        }

        #endregion

    }
}
