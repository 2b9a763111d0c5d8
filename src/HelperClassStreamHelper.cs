/*
 * Static helpers used across the application: they copy participants' e-mail addresses into their
 * repGuid and pass it on to grouped records, rename, delete and merge contact-detail rows by
 * method name, check password rules, append dunning or returned-debit fees to price tables, and
 * check voucher codes. The contact-detail methods each open their own UnitOfWork from globaleWerte
 * and commit through it. The participant methods work on the list held by centralTempDataStore and
 * save each object directly. Voucher checks combine a membership's validity dates with a marketing
 * filter taken from a static cache that ConfiguredVouchers fills on first use. The fee helpers
 * append one price entry and also record the tax through addRowdtUmsatzsteuer, so the fee table
 * and the tax table passed in change together.
 */
using DevExpress.Xpo;
using DevExpress.XtraExport.Helpers;
using DevExpress.XtraPrinting.Native;
using DevExpress.XtraTreeList.Nodes;
using DevExpress.XtraTreeList.ViewInfo;
using DevExpress.XtraWaitForm;
using K3;
using K3.classes;
using K3.forms;
using K3Daten.Data;
using K3DBAL1.AboAnlage;
using K3DBAL1.AboOrdner;
using K3DBAL1.Base;
using K3DBAL1.Documents;
using K3DBAL1.Preise;
using KursOrganizer.classes;
using KursOrganizer.forms;
using KursOrganizer.ownControls;
using KursOrganizer.zeiterfassung1.forms;
using KursOrganizer100;
using KursOrganizer100.classes;
using KursOrganizer100.forms;
using Login;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Xml.Schema;
using Tailor;
using TranslationsInterops;
using UnidecodeSharpFork;

namespace K3Daten
{
    public partial class HelperClassStreamHelper
    {
        /// <summary>
        /// Cache of voucher-type marketing filters that have a membership relation; it is null
        /// until ConfiguredVouchers first runs, and after that ConfiguredVouchers returns this same
        /// list object.
        /// </summary>
        static List<K3.MarketingTool.MarketingFilterStorage> _internalMarketingFilterStorages;


        #region SEPA

        string createSEPAMandatsReferenz;

        static RegionInfo ri;
        static string strasse;
        static string hausnummer;
        static int d;

        private static HelperClassStreamHelper _instance;

        #endregion SEPA

        #region BareBone and Installer

        /// <summary>
        /// Win32 call that makes the named printer the default; CharSet.Auto binds the Unicode
        /// entry point on current Windows, and SetLastError lets a false result be explained
        /// through Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("Winspool.drv", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool SetDefaultPrinter(string printerName);

        #endregion BareBone and Installer

        /// <summary>
        /// Handles every participant not flagged IsMystified that has an e-mail address. It
        /// replaces a repGuid that has no "@" with the cleaned address, then copies the
        /// participant's repGuid into GroupIndexRepGuid and ReferenceRepGuid of every other
        /// participant whose GroupIndex is its TNID. An error for one participant is swallowed, and
        /// the loop goes on with the next.
        /// </summary>
        public static void SetEmailAdressesAsRepGuid()
        {
            List<tblTeilnehmer> teilnehmers = centralTempDataStore.Instance().xpTeilnehmerIntern.Where(x => !x.IsMystified).ToList();

            foreach (tblTeilnehmer teilnehmer in teilnehmers)
            {
                try
                {
                    string EMail = teilnehmer.getEMail;

                    if (!string.IsNullOrEmpty(EMail))
                    {
                        string UserName = teilnehmer.UserName;

                        EMail = EMail.TrimEnd(Environment.NewLine.ToCharArray());
                        EMail = EMail.Replace(" ", "");

                        // A null repGuid is left alone, and one that already holds an "@" is kept,
                        // so running the method again does not overwrite addresses written
                        // earlier; GroupIndexRepGuid is only rewritten when it already has a
                        // value.
                        if (teilnehmer.repGuid != null && !teilnehmer.repGuid.Contains("@"))
                        {
                            teilnehmer.repGuid = EMail;
                            if (!string.IsNullOrEmpty(teilnehmer.GroupIndexRepGuid))
                                teilnehmer.GroupIndexRepGuid = EMail;
                            teilnehmer.Save();
                        }

                        // Group members are looked up in the same in-memory list, and the TNID
                        // check keeps a participant that is its own group index from being
                        // rewritten here. Members get the participant's current repGuid, which is
                        // still the old value when the condition above did not replace it.
                        List<tblTeilnehmer> alleAnderenIndizes = teilnehmers.Where(x => x.GroupIndex == teilnehmer.TNID && x.TNID != teilnehmer.TNID).ToList();
                        foreach (tblTeilnehmer thisTeilnehmer in alleAnderenIndizes)
                        {
                            thisTeilnehmer.GroupIndexRepGuid = teilnehmer.repGuid;
                            thisTeilnehmer.ReferenceRepGuid = teilnehmer.repGuid;
                            thisTeilnehmer.Save();
                        }
                    }
                }
                catch (Exception exp)
                {

                }
            }
        }

        /// <summary>
        /// Single-participant variant: the repGuid is overwritten every time, even when it already
        /// holds an address or is null, and exceptions are not caught. The full non-mystified list
        /// is loaded first because group members are searched in it.
        /// </summary>
        public static void SetEmailAdressesAsRepGuid(int TNID)
        {
            List<tblTeilnehmer> teilnehmers = centralTempDataStore.Instance().xpTeilnehmerIntern.Where(x => !x.IsMystified).ToList();

            foreach (tblTeilnehmer teilnehmer in teilnehmers.Where(x => x.TNID == TNID))
            {
                string EMail = teilnehmer.getEMail;

                if (!string.IsNullOrEmpty(EMail))
                {
                    string UserName = teilnehmer.UserName;

                    EMail = EMail.TrimEnd(Environment.NewLine.ToCharArray());

                    EMail = EMail.Replace(" ", "");

                    teilnehmer.repGuid = EMail;

                    if (!string.IsNullOrEmpty(teilnehmer.GroupIndexRepGuid))
                        teilnehmer.GroupIndexRepGuid = EMail;

                    teilnehmer.Save();

                    // Unlike the parameterless overload, this selection does not exclude the
                    // participant itself, so a participant whose GroupIndex equals its own TNID
                    // also gets its GroupIndexRepGuid and ReferenceRepGuid set to the new address.
                    List<tblTeilnehmer> alleAnderenIndizes = teilnehmers.Where(x => x.GroupIndex == teilnehmer.TNID).ToList();
                    foreach (tblTeilnehmer thisTeilnehmer in alleAnderenIndizes)
                    {
                        thisTeilnehmer.GroupIndexRepGuid = teilnehmer.repGuid;
                        thisTeilnehmer.ReferenceRepGuid = teilnehmer.repGuid;
                        thisTeilnehmer.Save();
                    }
                }
            }
        }

        /// <summary>
        /// Check if the password passes all complexity checks
        /// </summary>
        /// <param name="passwd">Password to test</param>
        /// <returns>PwdReturnReason</returns>
        public static PwdReturnReason isValidPwd(string passwd)
        {
            // Checks run in a fixed order and only the first failure is reported, so a short
            // password returns NotEnoughLetters even if it lacks everything else. char.IsUpper and
            // char.IsLower accept upper and lower case in any Unicode script, not only A–Z.
            if (passwd.Length < 8) return PwdReturnReason.NotEnoughLetters;

            if (passwd.Any(char.IsUpper) == false) return PwdReturnReason.NoUpperCase;

            if (passwd.Any(char.IsLower) == false) return PwdReturnReason.NoLowerCase;

            // A space anywhere is reported as NoSpecials, before the digit test runs.
            if (passwd.Contains(" ")) return PwdReturnReason.NoSpecials;

            string numbers = "1234567890";
            // Only ASCII digits count. Reaching the label means at least one was found; otherwise
            // NoNumbers is returned. Example: "Abcdefgh!" fails here with NoNumbers, while
            // "Abcdefg1!" moves on to the special-character test.
            foreach (char item in numbers.ToCharArray())
            {
                if (passwd.Contains(item)) goto NumbersDetected;
            }
            return PwdReturnReason.NoNumbers;

            NumbersDetected:

            string specials = "%!@§#$%^&*()?/>.<,:;'\\|}]{[_~`+=-\"";
            // One character from this set is enough; a password of only letters and digits, such
            // as "Abcdefg1", ends with NoSpecials.
            foreach (char item in specials.ToCharArray())
            {
                if (passwd.Contains(item)) return PwdReturnReason.PassedTest;
            }

            return PwdReturnReason.NoSpecials;
        }

        /// <summary>
        /// Appends "doing time" as one line to EventsToReport.txt on the current user's desktop and
        /// creates the file if needed; any I/O failure is ignored, so logging never interrupts the
        /// caller.
        /// </summary>
        public static void writeEventsToFile(string time, string doing)
        {
            try
            {
                string desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                string fullPath = $@"{desktopPath}\{"EventsToReport.txt"}";

                File.AppendAllText(fullPath, doing + " " + time + Environment.NewLine);

            }
            catch
            {
            }
        }

        /// <summary>
        /// Static wrapper around the skipChangesOnStartup field; SetSkipStatus writes through this
        /// setter.
        /// </summary>
        public static bool SkipChangesOnStartup
        {
            get
            {
                return skipChangesOnStartup;
            }
            set
            {
                skipChangesOnStartup = value;
            }
        }

        public static void SetSkipStatus(bool val)
        {
            SkipChangesOnStartup = val; ;
        }

        /// <summary>
        /// Opens a fresh UnitOfWork, renames every contact-detail row that has the old method name,
        /// and commits after each row, so rows already handled stay renamed if a later save fails.
        /// </summary>
        public static void RenameContactDetails(string oldMethodName, string newMethodName)
        {
            DevExpress.Xpo.UnitOfWork uof = globaleWerte.Instance().dbConnect.GetNewUnitOfWork();
            XPQuery<tblContactDetails> xps = new XPQuery<tblContactDetails>(uof);

            IQueryable<tblContactDetails> cds = xps.Where(x => x.methodName == oldMethodName);

            foreach (tblContactDetails cd in cds)
            {
                cd.methodName = newMethodName;
                cd.Save();
                uof.CommitChanges();
            }
        }

        /// <summary>
        /// Deletes all contact-detail rows with the given method name in one commit of a fresh
        /// UnitOfWork; when nothing matches, an empty list is passed to Delete.
        /// </summary>
        public static void DeleteUnwantedContactDetails(string methodName)
        {
            DevExpress.Xpo.UnitOfWork uof = globaleWerte.Instance().dbConnect.GetNewUnitOfWork();

            XPQuery<tblContactDetails> xps = new XPQuery<tblContactDetails>(uof);

            List<tblContactDetails> cds = xps.Where(x => x.methodName == methodName).ToList();

            List<tblContactDetails> cdstoDelete = new List<tblContactDetails>();

            foreach (tblContactDetails cd in cds)
            {
                // Re-checks the name with C# string equality, which is ordinal and case-sensitive;
                // if the database compares case-insensitively, rows that differ only in case are
                // kept.
                if (cd.methodName == methodName)
                    cdstoDelete.Add(cd);
            }

            uof.Delete(cdstoDelete);
            uof.CommitChanges();
        }

        /// <summary>
        /// Moves each old-method value onto the same participant's new-method row, appending it to
        /// existing content with ";" or creating the row when none exists; the old rows stay in
        /// place. Each row runs in its own try, so a failure, such as a row with no participant
        /// failing at Reload, skips only that row.
        /// </summary>
        public static void MapContactDetailsValuesFromOldToNewMethodWithAddingData(string oldMethodName, string newMethodName)
        {
            DevExpress.Xpo.UnitOfWork uof = globaleWerte.Instance().dbConnect.GetNewUnitOfWork();

            XPQuery<tblContactDetails> xps = new XPQuery<tblContactDetails>(uof);

            List<tblContactDetails> cds = xps.Where(x => x.methodName == oldMethodName).ToList();

            List<tblContactDetails> cdsFiltered = new List<tblContactDetails>();

            foreach (tblContactDetails cd in cds)
            {
                if (cd.methodName == oldMethodName)
                    cdsFiltered.Add(cd);
            }

            foreach (tblContactDetails cd in cdsFiltered)
            {
                try
                {
                    tblTeilnehmer thisTeilnehmer = cd.RefTotblTeilnehmerCD;
                    // Reloading the participant's contact-detail collection lets it see rows
                    // created or changed in earlier passes for the same participant.
                    thisTeilnehmer.TeilnehmerKontaktDetails.Reload();

                    tblContactDetails newCd = thisTeilnehmer.TeilnehmerKontaktDetails.Where(x => x.methodName == newMethodName).FirstOrDefault();
                    if (newCd != null)
                    {
                        newCd.itemContent = ((!string.IsNullOrWhiteSpace(newCd.itemContent) && !string.IsNullOrEmpty(newCd.itemContent)) ? newCd.itemContent + ";" : "") + cd.itemContent;

                        if (string.IsNullOrEmpty(cd.itemContent))
                            newCd.itemContent = newCd.itemContent.TrimLastCharacterOnly();

                        newCd.Save();
                        uof.CommitChanges();
                    }
                    else
                    {
                        if (thisTeilnehmer != null)
                        {
                            // The new row is created in the same UnitOfWork, so the commit that
                            // follows stores it together with its participant reference.
                            tblContactDetails cdnew = new tblContactDetails(uof);
                            cdnew.methodName = newMethodName;
                            cdnew.itemContent = cd.itemContent;
                            cdnew.RefTotblTeilnehmerCD = thisTeilnehmer;

                            cdnew.Save();
                            uof.CommitChanges();
                        }
                    }
                    uof.CommitChanges();
                }
                catch (Exception exp)
                {
                }
            }
        }

        /// <summary>
        /// Same mapping as the adding variant, except that the new-method row's content is replaced
        /// by the old value. There is no per-row try and no reload of the participant's collection,
        /// so the first exception stops the loop, and the rows before it are already committed.
        /// </summary>
        public static void MapContactDetailsValuesFromOldToNewMethodWithOverwritingData(string oldMethodName, string newMethodName)
        {
            DevExpress.Xpo.UnitOfWork uof = globaleWerte.Instance().dbConnect.GetNewUnitOfWork();

            XPQuery<tblContactDetails> xps = new XPQuery<tblContactDetails>(uof);

            List<tblContactDetails> cds = xps.Where(x => x.methodName == oldMethodName).ToList();

            foreach (tblContactDetails cd in cds)
            {
                tblTeilnehmer thisTeilnehmer = cd.RefTotblTeilnehmerCD;

                tblContactDetails newCd = thisTeilnehmer.TeilnehmerKontaktDetails.Where(x => x.methodName == newMethodName).FirstOrDefault();
                if (newCd != null)
                {
                    newCd.itemContent = cd.itemContent;
                    newCd.Save();
                    uof.CommitChanges();
                }
                else
                {
                    tblContactDetails cdnew = new tblContactDetails(uof);
                    cdnew.methodName = newMethodName;
                    cdnew.itemContent = cd.itemContent;
                    cdnew.RefTotblTeilnehmerCD = thisTeilnehmer;

                    cdnew.Save();
                    uof.CommitChanges();
                }
                uof.CommitChanges();
            }
        }

        /// <summary>
        /// Turns the stored JSON into an AdditionalPricesPerProducts. A null or empty string and
        /// JSON that fails to parse both give a new empty instance; the parse error is only written
        /// to the console. Json.NET returns null for the literal text "null", and that null is
        /// passed through.
        /// </summary>
        public static AdditionalPricesPerProducts GetAdditionalPricesPerProduct(string AdditionalPricesPerProduct)
        {
            AdditionalPricesPerProducts result;
            if (!string.IsNullOrEmpty(AdditionalPricesPerProduct))
            {
                try
                {
                    var obj = JsonConvert.DeserializeObject<AdditionalPricesPerProducts>(AdditionalPricesPerProduct);
                    result = obj; ;
                }
                catch (Exception exp)
                {
                    Console.WriteLine(exp.Message);
                    result = new AdditionalPricesPerProducts();
                }
            }
            else
                result = new AdditionalPricesPerProducts();

            return result;
        }

        #region Extrakosten Tarife

        /// <summary>
        /// Appends a returned-debit fee row to dtO and the matching tax row to dtUST. The fee is
        /// taken as gross: PreisBrutto is the amount given, and PreisNetto is derived from it with
        /// ustWert.
        /// </summary>
        public static DataTable extendExtrakostenTarifeRuecklastschriftsgebuehr(DataTable dtO, decimal ruecklastschriftsgebuehr, decimal ustWert, DataTable dtUST)
        {
            // Adds the Selected flag column when the table lacks it, so tables from any source can
            // take the row; the other columns written below must already exist, or the indexer
            // throws.
            if (!dtO.Columns.Contains("Selected"))
                dtO.Columns.Add("Selected", typeof(bool));

            DataRow row = dtO.NewRow();

            row["Beschreibung"] = "Gebühr Rücklastschrift ";
            row["PreisNetto"] = KursOrganizer.classes.BruttoNetto.getCalculatedNettoValue(ruecklastschriftsgebuehr, ustWert, K3.classes.publicProperties.Instance().PropertiesClass);
            row["PreisBrutto"] = ruecklastschriftsgebuehr;
            row["Umsatzsteuer"] = ustWert;
            row["Selected"] = true;
            row["Display"] = "Gebühr Rücklastschrift";

            // The tax row is given the gross fee and is added before the fee row itself is
            // appended.
            HelperClassStreamHelper.addRowdtUmsatzsteuer(dtUST, ruecklastschriftsgebuehr, ustWert, true);

            dtO.Rows.Add(row);

            return dtO;
        }

        /// <summary>
        /// Object-model counterpart of the DataTable overload. The fee is taken as gross, but only
        /// the derived net price, VAT rate, description and Selected flag are set on the entry.
        /// dtO.PricesList must already exist.
        /// </summary>
        public static AdditionalPricesPerProducts extendExtrakostenTarifeRuecklastschriftsgebuehr(AdditionalPricesPerProducts dtO, decimal ruecklastschriftsgebuehr, decimal ustWert, DataTable dtUST)
        {
            PreisDetailsOnTarifsAndProducts prdt = new PreisDetailsOnTarifsAndProducts();
            prdt.VAT = ustWert;
            prdt.Selected = true;

            prdt.PreisNetto = (KursOrganizer.classes.BruttoNetto.getCalculatedNettoValue(ruecklastschriftsgebuehr, ustWert, K3.classes.publicProperties.Instance().PropertiesClass));
            prdt.Description = "Gebühr Rücklastschrift";

            HelperClassStreamHelper.addRowdtUmsatzsteuer(dtUST, ruecklastschriftsgebuehr, ustWert, true);
            dtO.PricesList.Add(prdt);
            return dtO;
        }

        /// <summary>
        /// Appends a dunning fee for the given level. Unlike the returned-debit fee, the amount is
        /// taken as net and the gross price is derived; level 2, for example, gives the description
        /// "Mahngebühr Mahnstufe 2".
        /// </summary>
        public static DataTable extendExtrakostenTarife(DataTable dtO, decimal mahngebuehr, int Mahnstufe, decimal ustWert, DataTable dtUST)
        {
            if (!dtO.Columns.Contains("Selected"))
                dtO.Columns.Add("Selected", typeof(bool));

            DataRow row = dtO.NewRow();

            row["Beschreibung"] = "Mahngebühr Mahnstufe " + Mahnstufe.ToString();
            row["PreisNetto"] = mahngebuehr;
            row["PreisBrutto"] = KursOrganizer.classes.BruttoNetto.getCalculatedBruttoValue(mahngebuehr, ustWert, K3.classes.publicProperties.Instance().PropertiesClass);
            row["Umsatzsteuer"] = ustWert;
            row["Selected"] = true;
            // Writing Display is wrapped, so a table without a Display column still gets the row;
            // the other columns are required.
            try
            {
                row["Display"] = "Mahngebühr Mahnstufe " + Mahnstufe.ToString();
            }
            catch
            {
            }
            dtO.Rows.Add(row);

            // Here the tax row gets the net dunning fee and is added after the fee row.
            HelperClassStreamHelper.addRowdtUmsatzsteuer(dtUST, mahngebuehr, ustWert, true);

            return dtO;
        }

        /// <summary>
        /// Like the DataTable overload, this one treats the dunning fee as net.
        /// </summary>
        public static AdditionalPricesPerProducts extendExtrakostenTarife(AdditionalPricesPerProducts dtO, decimal mahngebuehr, int Mahnstufe, decimal ustWert, DataTable dtUST)
        {
            PreisDetailsOnTarifsAndProducts prdt = new PreisDetailsOnTarifsAndProducts();
            prdt.VAT = ustWert;
            prdt.Selected = true;

            prdt.PreisNetto = mahngebuehr;
            prdt.Description = ("Mahngebühr Mahnstufe " + Mahnstufe.ToString());

            // As in the DataTable variant, the tax row gets the net fee.
            HelperClassStreamHelper.addRowdtUmsatzsteuer(dtUST, mahngebuehr, ustWert, true);
            dtO.PricesList.Add(prdt);

            return dtO;
        }
        #endregion Extrakosten Tarife

        #region Marketing enrichments

        /// <summary>
        /// Builds a new list on every read, so a caller can change the returned list without
        /// affecting later reads; it holds five document types.
        /// </summary>
        public static List<centralGeneratedDocuments.documentType> DocTypesToCopy
        {
            get
            {
                List<centralGeneratedDocuments.documentType> list = new List<centralGeneratedDocuments.documentType>() {
                                centralGeneratedDocuments.documentType.Rechnung,
                                centralGeneratedDocuments.documentType.Gutschrift,
                                centralGeneratedDocuments.documentType.EmailTemplate,
                                centralGeneratedDocuments.documentType.Brief,
                                centralGeneratedDocuments.documentType.MyBilling,
             };

                return list;
            }
        }

        /// <summary>
        /// On the first call, loads the cache from the given session, or from XpoDefault.Session
        /// when none is passed. Once the cache is filled, the same list is returned whatever
        /// session is passed later, so its objects stay bound to the session used on the first
        /// call.
        /// </summary>
        public static List<K3.MarketingTool.MarketingFilterStorage> ConfiguredVouchers(DevExpress.Xpo.Session ses = null)
        {
            if (_internalMarketingFilterStorages is null)
            {
                if (ses is null)
                {
                    XPQuery<K3.MarketingTool.MarketingFilterStorage> xpq = new(DevExpress.Xpo.XpoDefault.Session);
                    _internalMarketingFilterStorages = new();
                    _internalMarketingFilterStorages.AddRange(xpq.Where(x => x.FilterType == K3.MarketingTool.FilterType.Vouchers && x.K3MitgliedschaftenRelation != null).ToList());
                }
                else
                {
                    XPQuery<K3.MarketingTool.MarketingFilterStorage> xpq = new(ses);
                    _internalMarketingFilterStorages = new();
                    _internalMarketingFilterStorages.AddRange(xpq.Where(x => x.FilterType == K3.MarketingTool.FilterType.Vouchers && x.K3MitgliedschaftenRelation != null).ToList());
                }
            }

            return _internalMarketingFilterStorages;
        }

        /// <summary>
        /// Returns true only when a voucher membership exists for the code, its dates allow use
        /// today, and either no voucher filter is set up for the code or the filter's course
        /// criteria match this course.
        /// </summary>
        public static bool ValidateVoucherCodeAgainstProducts(string voucherCode, tblKursPool KursPoolToCheck)
        {
            bool result = false;
            bool validateProduct = false;
            tblMitgliedschaft mitgliedschaft = dbLookUp.getVoucherMitgliedschaft(voucherCode, KursPoolToCheck.Session);
            bool definitlyValid = false;

            if (mitgliedschaft != null)
            {
                // Date rule: a start date on or before today makes the voucher valid; an end date,
                // when set, then decides alone and gives valid when it is today or later; with
                // neither date the voucher is valid. Example: start tomorrow with an end next
                // month still counts as valid because the end date decides, while start tomorrow
                // with no end date does not.
                if (mitgliedschaft.VoucherValidFrom != null && mitgliedschaft.VoucherValidFrom <= DateTime.Today)
                    definitlyValid = true;

                if (mitgliedschaft.VoucherValidTill != null)
                {
                    if (mitgliedschaft.VoucherValidTill >= DateTime.Today)
                        definitlyValid = true;
                    else
                        definitlyValid = false;
                }

                if (mitgliedschaft.VoucherValidFrom is null && mitgliedschaft.VoucherValidTill is null)
                    definitlyValid = true;
            }
            else
            {
                return false;
            }


            // The cache only holds filters that have a membership relation, so the VoucherCode
            // access here does not meet a null relation.
            K3.MarketingTool.MarketingFilterStorage mcs1 = ConfiguredVouchers(KursPoolToCheck.Session).Where(x => x.K3MitgliedschaftenRelation.VoucherCode == voucherCode).FirstOrDefault();

            if (mcs1 is not null)
            {
                K3.MarketingTool.MarketingFilter mf = mcs1.GetFilterContents();

                // Any one match is enough: all courses, the course's repGuid among the assigned
                // courses (only when course assignment is switched on), its course group, or its
                // category. A filter without course criteria leaves validateProduct false, so the
                // voucher is rejected.
                if (mf.CourseFilterContents.HasCourseFilterCriteria)
                {
                    if (mf.CourseFilterContents.UseAllCoursesGenerically)
                        validateProduct = true;

                    if (mf.CourseFilterContents.UseCourseAssignment && mf.CourseFilterContents.CourseAssignments.Contains(KursPoolToCheck.repGuid))
                        validateProduct = true;

                    if (mf.CourseFilterContents.CourseGroupAssignment.Contains(KursPoolToCheck.Kursgruppe))
                        validateProduct = true;

                    if (mf.CourseFilterContents.CourseCategoryAssignment.Contains(KursPoolToCheck.CourseCategory))
                        validateProduct = true;
                }
            }

            if (mcs1 is null && definitlyValid)
                return true;
            else if ((mcs1 is not null) && definitlyValid && validateProduct)
                return true;

            return result;
        }

        /// <summary>
        /// Product variant with the same date rule. The product matches when the filter covers all
        /// products, or when ProductAssignment lists the product's ID as text, its Kursgruppe or
        /// its CourseCategory; all three are checked against that one list.
        /// </summary>
        public static bool ValidateVoucherCodeAgainstProducts(string voucherCode, tblProducts ProductToCheck)
        {
            bool result = false;
            K3.MarketingTool.MarketingFilterStorage mcs1 = ConfiguredVouchers(ProductToCheck.Session).Where(x => x.K3MitgliedschaftenRelation != null && x.K3MitgliedschaftenRelation.VoucherCode == voucherCode).FirstOrDefault();
            bool validateProduct = false;

            tblMitgliedschaft mitgliedschaft = dbLookUp.getVoucherMitgliedschaft(voucherCode, ProductToCheck.Session);
            bool definitlyValid = false;

            if (mitgliedschaft != null)
            {
                if (mitgliedschaft.VoucherValidFrom != null && mitgliedschaft.VoucherValidFrom <= DateTime.Today)
                    definitlyValid = true;

                if (mitgliedschaft.VoucherValidTill != null)
                {
                    if (mitgliedschaft.VoucherValidTill >= DateTime.Today)
                        definitlyValid = true;
                    else
                        definitlyValid = false;
                }

                if (mitgliedschaft.VoucherValidFrom is null && mitgliedschaft.VoucherValidTill is null)
                    definitlyValid = true;
            }
            else
            {
                return false;
            }



            if (mcs1 is not null)
            {
                K3.MarketingTool.MarketingFilter mf = mcs1.GetFilterContents();

                // The check is gated on HasAnyFilterCriteria, not on the course-only flag the
                // course overload uses.
                if (mf.CourseFilterContents.HasAnyFilterCriteria)
                {
                    if (mf.CourseFilterContents.UseAllProductsGenerically)
                        validateProduct = true;

                    if (mf.CourseFilterContents.ProductAssignment.Contains(ProductToCheck.ID.ToString()))
                        validateProduct = true;

                    if (mf.CourseFilterContents.ProductAssignment.Contains(ProductToCheck.Kursgruppe))
                        validateProduct = true;

                    if (mf.CourseFilterContents.ProductAssignment.Contains(ProductToCheck.CourseCategory))
                        validateProduct = true;
                }
            }

            if (mcs1 is null && definitlyValid)
                return true;
            else if ((mcs1 is not null) && definitlyValid && validateProduct)
                return true;

            return result;
        }

        /// <summary>
        /// Tariff variant with the same date rule; a set-up filter matches when it covers all
        /// tariffs or lists this membership's repGuid in TarifAssignment.
        /// </summary>
        public static bool ValidateVoucherCodeAgainstProducts(string voucherCode, tblMitgliedschaft ProductToCheck)
        {
            bool result = false;
            bool validateProduct = false;
            tblMitgliedschaft mitgliedschaft = dbLookUp.getVoucherMitgliedschaft(voucherCode, ProductToCheck.Session);
            bool definitlyValid = false;

            if (mitgliedschaft != null)
            {
                if (mitgliedschaft.VoucherValidFrom != null && mitgliedschaft.VoucherValidFrom <= DateTime.Today)
                    definitlyValid = true;

                if (mitgliedschaft.VoucherValidTill != null)
                {
                    if (mitgliedschaft.VoucherValidTill >= DateTime.Today)
                        definitlyValid = true;
                    else
                        definitlyValid = false;
                }
                if (mitgliedschaft.VoucherValidFrom is null && mitgliedschaft.VoucherValidTill is null)
                    definitlyValid = true;
            }
            else
            {
                return false;
            }




            K3.MarketingTool.MarketingFilterStorage mcs1 = ConfiguredVouchers(ProductToCheck.Session).Where(x => x.K3MitgliedschaftenRelation.VoucherCode == voucherCode).FirstOrDefault();

            if (mcs1 is not null)
            {
                K3.MarketingTool.MarketingFilter mf = mcs1.GetFilterContents();

                if (mf.CourseFilterContents.HasAnyFilterCriteria)
                {
                    if (mf.CourseFilterContents.UseAllTarifGenerically)
                        validateProduct = true;

                    if (mf.CourseFilterContents.TarifAssignment.Contains(ProductToCheck.repGuid))
                        validateProduct = true;
                }
            }

            if (mcs1 is null && definitlyValid)
                return true;
            else if (mcs1 is not null && definitlyValid && validateProduct)
                return true;

            return result;
        }
        /// <summary>
        /// Timeline-entry variant: any membership found for the code counts as valid, with no date
        /// check. With a filter set up, true comes only from a match between the entry's location
        /// repGuid (through room and site) and the filter's location list; validateProduct is never
        /// set here, so every other case with a filter ends false.
        /// </summary>
        public static bool ValidateVoucherCodeAgainstProducts(string voucherCode, tblKursTimelineMainEntry ProductToCheck)
        {
            bool result = false;
            bool validateProduct = false;
            tblMitgliedschaft mitgliedschaft = dbLookUp.getVoucherMitgliedschaft(voucherCode, ProductToCheck.Session);
            bool definitlyValid = false;

            if (mitgliedschaft != null)
            {
                definitlyValid = true;
            }
            else
            {
                return false;
            }


            K3.MarketingTool.MarketingFilterStorage mcs1 = ConfiguredVouchers(ProductToCheck.Session).Where(x => x.K3MitgliedschaftenRelation.VoucherCode == voucherCode).FirstOrDefault();

            if (mcs1 is not null)
            {
                K3.MarketingTool.MarketingFilter mf = mcs1.GetFilterContents();

                if (mf.CourseFilterContents.HasAnyFilterCriteria)
                {
                    // The null-conditional chain makes an entry without a room or site fail the
                    // location test instead of throwing.
                    if (!string.IsNullOrEmpty(ProductToCheck?.KursRaumID?.tblKursstandorte?.repGuid) && mf.CourseFilterContents.CourseLocationsAssignment.Contains(ProductToCheck.KursRaumID.tblKursstandorte.repGuid))
                        return true;
                }
            }

            if (mcs1 is null && definitlyValid)
                return true;
            else if (mcs1 is not null && definitlyValid && validateProduct)
                return true;

            return result;
        }
        #endregion


        #region SEPA Functions

        List<tblTeilnehmer> companyList;
        List<tblTeilnehmer> bossesList;
        List<tblTeilnehmer> subordinatesList;
        ladenFuerBuchungsart _buchungsart;

        /// <summary>
        /// The reference is TNID followed by two-digit day, two-digit month and four-digit year; for
        /// example, TNID 42 on 5 March 2024 gives "4205032024". The fixed-width date keeps
        /// different dates and participants apart.
        /// </summary>
        public static string CreateSEPAMandatsReferenz(tblTeilnehmer teilnehmer)
        {
            string referenz = string.Empty;
            // The reference depends only on TNID and the local date, so calls for the same
            // participant on the same day return the same string.
            referenz = teilnehmer.TNID.ToString();

            string tag = DateTime.Today.Day.ToString("00");
            string monat = DateTime.Today.Month.ToString("00");
            string jahr = DateTime.Today.Year.ToString();

            referenz = referenz + tag + monat + jahr;
            return referenz;
        }

        #endregion SEPA Functions

    }
}
