/*
 * Works out the next free invoice and credit-note numbers for tblCashTermine records, copies one
 * cash record onto another, splits and joins delimited strings, and checks whether a participant
 * or a location is already booked at given times. It also turns stored XML strings back into VAT
 * and extras objects or DataTables. The number generators open their own unit of work from
 * globaleWerte and read their settings from publicProperties. Each one takes a starting value from
 * the stored maximum, then asks dbLookUp for that number and counts upward until no record
 * matches. The XML and number parsers replace commas with dots before parsing, so German-style
 * decimals are read with invariant culture.
 */
using System;
using System.Collections.Generic;
using K3.classes;
using System.Linq;
using System.IO;
using DevExpress.Xpo;
using DevExpress.XtraPrinting;
using System.Xml.Serialization;
using System.Data;
using System.Globalization;
using System.Windows.Forms;
using DevExpress.XtraScheduler;



namespace K3Daten
{
    public partial class HelperClassStreamHelper
    {
        #region Kommunikation DB zu anderen Referenzen

        /// <summary>
        /// Returns the next unused invoice number (GroupForSummaryInt). There are three modes:
        /// classic global counting, extended generation set to global counting (the same
        /// algorithm), and year-based numbering. Year and VeranstalterID are read only in the
        /// year-based mode.
        /// </summary>
        public static int CashNummernCheck(DevExpress.Xpo.Session ses,
            int Year = 0,
            int VeranstalterID = 0)
        {
            // Every query below runs in this separate unit of work from the global connection, not
            // in the session passed in.
            DevExpress.Xpo.UnitOfWork uow = globaleWerte.Instance().dbConnect.GetNewUnitOfWork();
            var currentCashNummer = 0;

            if (K3.classes.publicProperties.Instance().PropertiesClass.NutzeErweiterteRechnungsnummerGenerierung == false)
            {
                while (true)
                {
                    // The candidate is the highest stored number plus one. For example, a maximum
                    // of 1041 gives 1042.
                    currentCashNummer = uow.Query<tblCashTermine>().Max(x => x.GroupForSummaryInt) + 1;

                    while (true)
                    {
                        // A non-null lookup result means the number is already taken, so the
                        // candidate moves up by one and is checked again until the lookup returns
                        // null.
                        var test = dbLookUp.getCashNummer(currentCashNummer.ToString(), uow);

                        if (test == null)
                        {
                            break;
                        }
                        else
                        {
                            currentCashNummer = currentCashNummer + 1;
                        }
                    }

                    // The outer loop ends as soon as the probing yields a nonzero number.
                    if (currentCashNummer != 0)
                    {
                        break;
                    }
                    else
                    {
                        currentCashNummer = currentCashNummer + 1;
                    }

                }

                return currentCashNummer;
            }
            else
            {
                // Extended generation with global counting uses the same max-plus-one-and-probe
                // sequence as the classic branch above.
                if (K3.classes.publicProperties.Instance().PropertiesClass.RechnungsNummerMechanismus == KursOrganizer.CProperties.rechnungsnummernErzeugungsMechanismus.globaleFortzählung)
                {
                    while (true)
                    {
                        currentCashNummer = uow.Query<tblCashTermine>().Max(x => x.GroupForSummaryInt) + 1;

                        while (true)
                        {
                            var test = dbLookUp.getCashNummer(currentCashNummer.ToString(), uow);

                            if (test == null)
                            {
                                break;
                            }
                            else
                            {
                                currentCashNummer = currentCashNummer + 1;
                            }
                        }


                        if (currentCashNummer != 0)
                        {
                            break;
                        }
                        else
                        {
                            currentCashNummer = currentCashNummer + 1;
                        }
                    }

                    return currentCashNummer;
                }
                else
                {
                    // The middle part stays empty unless organizer-specific address mode is on. In
                    // that mode it comes from the prefix-context entry whose VeranstalterID
                    // matches the argument.
                    string middleFix = string.Empty;
                    
                    if (publicProperties.Instance().PropertiesClass.BWLMandantenVeranstalterAdressen == KursOrganizer.CProperties.mehrerVeranstalterAdressen.Ja)
                    {
                        try
                        {
                            // If no entry matches, FirstOrDefault returns null and the member
                            // access throws. The empty catch then leaves middleFix empty.
                            middleFix = publicProperties.Instance().PropertiesClass.PraefixRechnungsnummerGeneratorVeranstalterKontext.Where(c => c.VeranstalterID == VeranstalterID).FirstOrDefault().RechnungsPraeOderMiddleFix.ToString();

                        }
                        catch
                        {

                        }

                    }
                    
                    string sConfig = string.Empty;
                    // The configured prefix is used only when it is positive. Otherwise it adds
                    // nothing to the number.
                    if (K3.classes.publicProperties.Instance().PropertiesClass.PraefixRechnungsnummerGenerator > 0) sConfig =  K3.classes.publicProperties.Instance().PropertiesClass.PraefixRechnungsnummerGenerator.ToString();

                    while (true)
                    {
                        var query = new XPQuery<tblCashTermine>(uow);
                        // Finds the highest stored number whose decimal text starts with the year
                        // followed by the middle part. For Year 2024 and middleFix "7", this
                        // matches numbers beginning with "20247". The configured prefix is not
                        // part of this filter.
                        currentCashNummer = query.Where(c1 => c1.GroupForSummaryInt.ToString().StartsWith(Year.ToString() + middleFix)).Max(x => x.GroupForSummaryInt);
                        // The found value is continued (+1) only if it is nonzero, is not two
                        // digits long, and either there is no middle part or it has more than five
                        // digits. In every other case a new series starts.
                        if ((currentCashNummer != 0 && currentCashNummer.ToString().Length != 2) && (string.IsNullOrEmpty(middleFix) || currentCashNummer.ToString().Length > 5))
                        {
                            currentCashNummer = currentCashNummer + 1;
                        }
                        else
                        {
                            // The first number of a series is year, prefix, middle part, then
                            // "00001". For example, 2024 with no prefix and no middle part gives
                            // 202400001.
                            string jahr = Year.ToString() + sConfig + middleFix+ "00001";
                            // The joined digits must fit in an Int32 (at most 2147483647),
                            // otherwise Convert.ToInt32 throws OverflowException. For example,
                            // 2024 + "1" + "00001" = 2024100001 fits, but adding a one-digit
                            // middle part makes eleven digits.
                            currentCashNummer = Convert.ToInt32(jahr);
                        }

                        while (true)
                        {
                            // As in the other modes, each taken number is skipped until dbLookUp
                            // finds no record.
                            var test = dbLookUp.getCashNummer(currentCashNummer.ToString(), uow);

                            if (test == null)
                            {
                                break;
                            }
                            else
                            {
                                currentCashNummer++;
                                
                            }
                        }

                        if (currentCashNummer != 0)
                        {
                            break;
                        }
                        else
                        {
                            currentCashNummer = currentCashNummer + 1;
                        }
                    }

                    return currentCashNummer;

                  }

                }

        }

        /// <summary>
        /// Returns the next unused credit-note number (GroupForGutschrift). In manual-start mode,
        /// customer credit notes and staff credit notes have separate number ranges, chosen by
        /// chooser. In every other mode a single range covers all records.
        /// </summary>
        public static int CashGutschriftsnummernCheck(DevExpress.Xpo.Session session, gutschriftsChooser chooser)
        {
            int currentNumber = 0;
            DevExpress.Xpo.UnitOfWork uow = globaleWerte.Instance().dbConnect.GetNewUnitOfWork();
            if (K3.classes.publicProperties.Instance().PropertiesClass.VergabeDerNummernKreiseGutschriftenUndPersonalAbrechnung == KursOrganizer.CProperties.gutschriftsnummernvergabe.StarteManuell)
            {
                var q = new DevExpress.Xpo.XPQuery<tblCashTermine>(uow);
                if (chooser == gutschriftsChooser.NurKundengutschriften)
                {
                    // Customer credit notes are records whose tariff is neither staff billing
                    // nor of the definition personalaufwand.
                    currentNumber = (from c in q where c.ReferenzTeilnehmerTarif.RefIDToTarif.isPersonalabrechnung == false && (int)c.ReferenzTeilnehmerTarif.RefIDToTarif.tarifDefinition != (int)KursOrganizer.CTarif.kursTarifDefinition.personalaufwand
                                        select c.GroupForGutschrift).Max() + 1;

                    while (true)
                    {
                        // Counts upward past every number that already has a credit-note record,
                        // so the result can be higher than max + 1.
                        var test = dbLookUp.getCashGutschriftsNummer(currentNumber.ToString(), uow);

                        if (test == null)
                        {
                            break;
                        }
                        else
                        {
                            currentNumber = currentNumber + 1;
                        }
                    }

                    
                }
                else
                {
                    // This branch handles every chooser value other than NurKundengutschriften. It
                    // selects the exact complement of the customer filter: staff billing or
                    // personalaufwand tariffs.
                    currentNumber = (from c in q
                                     where c.ReferenzTeilnehmerTarif.RefIDToTarif.isPersonalabrechnung == true || (int)c.ReferenzTeilnehmerTarif.RefIDToTarif.tarifDefinition == (int)KursOrganizer.CTarif.kursTarifDefinition.personalaufwand
                                     select c.GroupForGutschrift).Max() + 1;

                    while (true)
                    {
                        var test = dbLookUp.getCashGutschriftsNummer(currentNumber.ToString(), uow);

                        if (test == null)
                        {
                            break;
                        }
                        else
                        {
                            currentNumber = currentNumber + 1;
                        }
                    }
                }

            }
            else
            {
                // Shared mode ignores the tariff and continues from the highest credit-note number
                // across all cash records.
                currentNumber = uow.Query<tblCashTermine>().Max(x => x.GroupForGutschrift) + 1;

                while (true)
                {
                    var test = dbLookUp.getCashGutschriftsNummer(currentNumber.ToString(), uow);

                    if (test == null)
                    {
                        break;
                    }
                    else
                    {
                        currentNumber = currentNumber + 1;
                    }
                }
            }
            return currentNumber;

        }
        /// <summary>
        /// Copies the values of oldC onto newC and returns newC. Only the creator (the current
        /// login user), the creation time (now) and repGuid (a new GUID) get fresh values. Invoice
        /// and credit-note numbers, references and SEPA state are carried over, so the copy shares
        /// its GroupForSummaryInt with the source.
        /// </summary>
        public static tblCashTermine copyCashTerminNotToBeUsed(tblCashTermine oldC, tblCashTermine newC)
        {
            newC.AnzahlZahlungen = oldC.AnzahlZahlungen;
            newC.AnzeigeString = oldC.AnzeigeString;
            newC.Ausfuehrungstermin = oldC.Ausfuehrungstermin;
            newC.Auszahlung = oldC.Auszahlung;
            newC.Bank = oldC.Bank;
            newC.Barzahlung = oldC.Barzahlung;
            newC.Besteller = oldC.Besteller;
            newC.bezahltAm = oldC.bezahltAm;
            newC.Blz = oldC.Blz;
            newC.Buchungsvermerk1 = oldC.Buchungsvermerk1;
            newC.Buchungsvermerk2 = oldC.Buchungsvermerk2;
            newC.Buchungsvermerk3 = oldC.Buchungsvermerk3;
            newC.BuchungsvermerkLong = oldC.BuchungsvermerkLong;
            newC.CashBetrag = oldC.CashBetrag;
            newC.CreatorCashTermin = login_helper.GetUser;
            newC.dateCreateCashTermine = DateTime.Now;
            newC.entwertet = oldC.entwertet;
            newC.ESRCodierZeileKurz = oldC.ESRCodierZeileKurz;
            newC.ESRCodierZeileLang = oldC.ESRCodierZeileLang;
            newC.ESRKontoInformation = oldC.ESRKontoInformation;
            newC.ExtraKostenTabelle = oldC.ExtraKostenTabelle;
            newC.forDeletion = oldC.forDeletion;
            newC.GroupForSummaryInt = oldC.GroupForSummaryInt;
            newC.inBuchhaltungUebertragen = oldC.inBuchhaltungUebertragen;
            newC.isProcessedCashTermine = oldC.isProcessedCashTermine;
            newC.Konto = oldC.Konto;
            newC.IBANKunde = oldC.IBANKunde;
            newC.BICKunde = oldC.BICKunde;
            newC.SEPAUsedEndToEndReference = oldC.SEPAUsedEndToEndReference;
            newC.KontoInhaber = oldC.KontoInhaber;
            newC.Mahnstufe = oldC.Mahnstufe;
            newC.OriginalNetto = oldC.OriginalNetto;
            newC.Ort = oldC.Ort;
            newC.AdditionalPricesPerProduct = oldC.AdditionalPricesPerProduct;
            newC.processedSpecialESR = oldC.processedSpecialESR;
            newC.ProcessIDCashTermine = oldC.ProcessIDCashTermine;
            newC.Rabatt = oldC.Rabatt;
            newC.RabattkartenSpeicher = oldC.RabattkartenSpeicher;
            newC.RabattText = oldC.RabattText;
            // The reference is assigned, not duplicated, so both records point at the same
            // participant-tariff object.
            newC.ReferenzTeilnehmerTarif = oldC.ReferenzTeilnehmerTarif;
            // A new GUID gives the copy its own repGuid, unlike every other identifying field
            // here.
            newC.repGuid = getGuid();
            newC.SockelBetragNetto = oldC.SockelBetragNetto;
            newC.SockelBetragText = oldC.SockelBetragText;
            newC.UmsatzsteuerDetailBetraege = oldC.UmsatzsteuerDetailBetraege;
            newC.UmsatzSteuerHauptbetrag = oldC.UmsatzSteuerHauptbetrag;
            newC.UmsatzSteuerSockelBetrag = oldC.UmsatzSteuerSockelBetrag;
            newC.UmsatzsteuerWertWaehrung = oldC.UmsatzsteuerWertWaehrung;
            newC.UrsprungsIDMahnung = oldC.UrsprungsIDMahnung;
            newC.VeranstalterAdresse = oldC.VeranstalterAdresse;
            newC.Waehrung = oldC.Waehrung;
            newC.zahlungsNummerTeilzahlung = oldC.zahlungsNummerTeilzahlung;

            newC.IsGutschrift = oldC.IsGutschrift;
            newC.GroupForGutschrift = oldC.GroupForGutschrift;
            newC.inBuchhaltungUebertragenKasse = oldC.inBuchhaltungUebertragenKasse;
            newC.docID = oldC.docID;
            // The target property is dokErstelltAm and the source property is docErstelltAm.
            newC.dokErstelltAm = oldC.docErstelltAm;
            newC.GutschriftsVorgaenger = oldC.GutschriftsVorgaenger;
            newC.Zahlart = oldC.Zahlart;
            newC.isRestAbrechnungProcessed = oldC.isRestAbrechnungProcessed;
            newC.RestTermineKundenabrechnung = oldC.RestTermineKundenabrechnung;
            newC.MahngebuerGesamt = oldC.MahngebuerGesamt;
            newC.RuecklastschriftVerbuchen = oldC.RuecklastschriftVerbuchen;
            newC.IBANKunde = oldC.IBANKunde;
            newC.UrsprungsrechungsID = oldC.UrsprungsrechungsID;
            newC.KontonummerBankabgleich = oldC.KontonummerBankabgleich;

            newC.BICKunde = oldC.BICKunde;
            newC.SEPAUsedEndToEndReference = oldC.SEPAUsedEndToEndReference;
            newC.SEPAUsedCompanyIBAN = oldC.SEPAUsedCompanyIBAN;
            newC.calculatedPaymentDay = oldC.calculatedPaymentDay;
            newC.isSEPAProcessed = oldC.isSEPAProcessed;
            newC.usedSEPACore = oldC.usedSEPACore;
            newC.SEPAStateAbbuchungAbfolge = oldC.SEPAStateAbbuchungAbfolge;
            newC.isProcessedJournal = oldC.isProcessedJournal;
            newC.reportNumber = oldC.reportNumber;
            newC.paymentAmountStatus = oldC.paymentAmountStatus;
            newC.StornoReferenceToTblTarifeTeilnehmerID = oldC.StornoReferenceToTblTarifeTeilnehmerID;
            newC.paymentManuallyDocumented = oldC.paymentManuallyDocumented;
            newC.inBuchhaltungUebertragenVerrechnungen = oldC.inBuchhaltungUebertragenVerrechnungen;
            newC.GutschriftsTarifIDs = oldC.GutschriftsTarifIDs;
            newC.receiptDocID = oldC.receiptDocID;
            newC.lastCreatedReceiptDate = oldC.lastCreatedReceiptDate;
            return newC;
        }


        /// <summary>
        /// Appends a semicolon after every item, the last one included. ["a","b"] becomes "a;b;"
        /// and an empty list gives an empty string. The convertToList overloads drop the empty
        /// piece after the trailing semicolon when splitting again.
        /// </summary>
        public static string ConvertListToSemicolonString(List<string> list)
        {
            string str = string.Empty;
            foreach (var a in list)
                str = str + a + ";";
            return str;
        }

        /// <summary>
        /// Splits on the first character of Delimiter only, drops empty pieces, and passes each
        /// remaining piece through TranslateSingleText. With ";" as the delimiter, "a;;b" yields
        /// two entries.
        /// </summary>
        public static List<string> convertToList(string semikolonString, string Delimiter)
        {
            // An empty Delimiter makes Delimiter[0] throw IndexOutOfRangeException here, outside
            // the try block.
            char[] delimiterChars = { Delimiter[0] };

            List<string> returnList = new List<string>();


            try
            {
                // Null input gives an empty list rather than an exception.
                if (semikolonString != null)
                {
                    foreach (string s in semikolonString.Split(delimiterChars))
                    {
                        if (!string.IsNullOrEmpty(s))
                        {
                            returnList.Add(s.TranslateSingleText());

                        }
                    }
                }

            }
            catch
            {
                returnList.Add(string.Empty);
            }

            return returnList;
        }

        /// <summary>
        /// Same as the overload above with ';' fixed as the delimiter.
        /// </summary>
        public static List<string> convertToList(string semikolonString)
        {
            char[] delimiterChars = { ';' };

            List<string> returnList = new List<string>();


            try
            {
                if (semikolonString != null)
                {
                    foreach (string s in semikolonString.Split(delimiterChars))
                    {
                        if (!string.IsNullOrEmpty(s))
                        {
                            returnList.Add(s.TranslateSingleText());

                        }
                    }
                }

            }
            catch
            {
                returnList.Add(string.Empty);
            }

            return returnList;
        }

        /// <summary>
        /// Splits on ';' and drops empty pieces, but keeps each piece exactly as written, without
        /// translation.
        /// </summary>
        public static List<string> convertToListWithoutTranslate(string semikolonString)
        {
            char[] delimiterChars = { ';' };

            List<string> returnList = new List<string>();


            try
            {
                if (semikolonString != null)
                {
                    foreach (string s in semikolonString.Split(delimiterChars))
                    {
                        if (!string.IsNullOrEmpty(s))
                        {
                            returnList.Add(s);

                        }

                    }
                }

            }
            catch
            {
                returnList.Add(string.Empty);
            }

            return returnList;
        }

        /// <summary>
        /// Splits on commas and removes leading whitespace only. "a, b ,c" gives "a", "b " and "c".
        /// </summary>
        public static List<string> convertToListWithKomma(string semikolonString)
        {
            char[] delimiterChars = { ',' };

            List<string> returnList = new List<string>();


            try
            {
                if (semikolonString != null)
                {
                    foreach (string s in semikolonString.Split(delimiterChars))
                    {
                        // The emptiness check runs before trimming, so a whitespace-only piece is
                        // still added as an empty string. For example, "a, ,b" yields three
                        // entries.
                        if (!string.IsNullOrEmpty(s))
                        {
                            string a = s.TrimStart();
                            returnList.Add(a);

                        }

                    }
                }

            }
            catch
            {
                returnList.Add(string.Empty);
            }

            return returnList;
        }

        /// <summary>
        /// Splits on '|' and drops empty pieces. There is no null check: null input throws inside
        /// the try and ends up as a list with one empty string.
        /// </summary>
        public static List<string> convertToListForeMailClientConfiguration(string eMailAccountString)
        {
            char[] delimiterChars = { '|' };

            List<string> returnList = new List<string>();


            try
            {
                foreach (string s in eMailAccountString.Split(delimiterChars))
                {
                    if (!string.IsNullOrEmpty(s))
                    {
                        returnList.Add(s);

                    }
                }
            }
            catch
            {
                returnList.Add(string.Empty);
            }
            return returnList;
        }

        /// <summary>
        /// Converts the email into a list, where the first item is the "first part of the email", the second item is the "second part of the email"
        /// This function is intended for the identification record for the FIBU
        /// </summary>
        public static List<string> convertEmailToList(string semikolonString)
        {
            char[] delimiterChars = { '@' };

            List<string> returnList = new List<string>();


            try
            {
                foreach (string s in semikolonString.Split(delimiterChars))
                {
                    returnList.Add(s);
                }
            }
            catch
            {
                // Null input is caught here, so the list holds one empty string and the result is
                // ["@"].
                returnList.Add(string.Empty);
            }

            // The '@' goes back onto the first part. Input without '@' gives a single entry, so
            // "abc" becomes ["abc@"].
            returnList[0] = returnList[0] + "@";

            return returnList;
        }

        /// <summary>
        /// Returns a new random GUID in the default 36-character hyphenated text form. It is used
        /// above to stamp repGuid on copied cash records.
        /// </summary>
        public static string getGuid()
        {

            return Guid.NewGuid().ToString();
        }
        #endregion



        #region Überschneidung von Zeiträumen prüfen

        /// <summary>
        /// Wenn die gleiche Resource in den gesetzten Zeiten bereits verplant ist so wird eine Liste mit den KusIds ausgegeben
        /// Prüfen ob der Teilnehmer gerade von den Zeitangaben bereits verplant ist
        /// </summary>
        public static List<int> checkTeilnehmerDate(tblTeilnehmer teil, List<DateTime> von, List<DateTime> bis)
        {

            List<int> path = new List<int>();
            // The unit of work is disposed at the end of the using block. The result keeps only
            // the integer IDs, no persistent objects.
            using (DevExpress.Xpo.UnitOfWork uow = globaleWerte.Instance().dbConnect.GetNewUnitOfWork())
            {
                var q = new DevExpress.Xpo.XPQuery<tblNMKurseTeilnehmer>(uow);
                // Selects all course assignments of this participant whose timeline entry is
                // neither cancelled nor a no-show.
                var nmste = from c in q
                            where c.RefIDtblTeilnehmer.TNID == teil.TNID && c.RefIDtblKursTimeline.Status != buchungsStatus.storniert && c.RefIDtblKursTimeline.Status != buchungsStatus.noShow
                            select c;

               

                foreach (var r in nmste)
                {
                    
                    // von and bis are paired by index, so bis needs at least as many entries as
                    // von.
                    for (int i = 0; i < von.Count; i++)
                    {

                        // Unlike the location checks, this tests containment, not overlap. Entries
                        // carrying OldIDsBeforeDelete are skipped. An entry is a hit if it starts
                        // at or before von[i] and ends at or after bis[i], or if it is marked
                        // allDay. A booking from 9:00 to 12:00 hits a request from 10:00 to 11:00
                        // but not one from 11:00 to 13:00. An entry that matches several intervals
                        // is added once per match.
                        if (string.IsNullOrEmpty(r.RefIDtblKursTimeline.OldIDsBeforeDelete)) if (((r.RefIDtblKursTimeline.StartTime <= von[i] & r.RefIDtblKursTimeline.EndTime >= bis[i]) || r.RefIDtblKursTimeline.allDay) & r.RefIDtblKursTimeline.Status != buchungsStatus.storniert) path.Add(r.RefIDtblKursTimeline.AutoIDKursDates);
                    }
                
                }
            }
            return path;
        }



        /// <summary>
        /// Wenn die gleiche Resource in den gesetzten Zeiten bereits verplant ist so wird eine Liste mit den KusIds ausgegeben
        /// Prüfen ob der Ort gerade von den Zeitangaben bereits verplant ist
        /// </summary>
        public static List<int> checkLocationsDate(tblKursortDetails ort, List<DateTime> von, List<DateTime> bis)
        {

            // Returns the IDs of timeline entries in the same location whose times overlap any
            // requested interval. The same ID can appear once per overlapping interval.
            List<int> path = new List<int>();

            using (DevExpress.Xpo.UnitOfWork uow = globaleWerte.Instance().dbConnect.GetNewUnitOfWork())
            {
                var q = new DevExpress.Xpo.XPQuery<tblKursTimeline>(uow);
                // The location is matched through the room's IDtblStandortDetails. Cancelled and
                // no-show entries never count as conflicts.
                var nmste = from c in q where c.KursRaumID.IDtblStandortDetails == ort.IDtblStandortDetails && c.Status != buchungsStatus.storniert && c.Status != buchungsStatus.noShow
                            select c;


                

                foreach (var r in nmste)
                {

                    for (int i = 0; i < von.Count; i++)
                    {
                        // Entries with OldIDsBeforeDelete are skipped. Overlap is decided by
                        // checkInterceptionOfTwoPeriodsOfTime with the stored start and end times
                        // and the requested pair.
                        if (string.IsNullOrEmpty(r.OldIDsBeforeDelete))  if (streamHelperTimeCalculations.checkInterceptionOfTwoPeriodsOfTime(r.StartTime, r.EndTime, von[i], bis[i], false)) path.Add(r.AutoIDKursDates);
                    }
                }
            }
            return path;
        }

        /// <summary>
        /// Wenn die gleiche Resource in den gesetzten Zeiten bereits verplant ist so wird eine Liste mit den KusIds ausgegeben
        /// Prüfen ob der Ort gerade von den Zeitangaben bereits verplant ist
        /// </summary>
        public static List<int> checkLocationsDate(tblKursortDetails ort, List<DateTime> von, List<DateTime> bis, tblKursTimeline selectedDate)
        {

            // This overload also takes the entry being edited, so that entry is not reported as a
            // conflict with itself.
            List<int> path = new List<int>();

            using (DevExpress.Xpo.UnitOfWork uow = globaleWerte.Instance().dbConnect.GetNewUnitOfWork())
            {
                // Only a positive AutoIDKursDates is excluded from the query. With an ID of zero
                // or less, the query matches the overload without selectedDate.
                if (selectedDate.AutoIDKursDates > 0)
                {
                    var q = new DevExpress.Xpo.XPQuery<tblKursTimeline>(uow);
                    var nmste = from c in q where c.AutoIDKursDates != selectedDate.AutoIDKursDates && c.KursRaumID.IDtblStandortDetails == ort.IDtblStandortDetails && c.Status != buchungsStatus.storniert && c.Status != buchungsStatus.noShow
                                select c;
                    foreach (var r in nmste)
                    {

                        for (int i = 0; i < von.Count; i++)
                        {
                            if (string.IsNullOrEmpty(r.OldIDsBeforeDelete))  if (streamHelperTimeCalculations.checkInterceptionOfTwoPeriodsOfTime(r.StartTime, r.EndTime, von[i], bis[i], false)) path.Add(r.AutoIDKursDates);
                        }
                    }
                }
                else
                {
                    var q = new DevExpress.Xpo.XPQuery<tblKursTimeline>(uow);
                    var nmste = from c in q where c.KursRaumID.IDtblStandortDetails == ort.IDtblStandortDetails && c.Status != buchungsStatus.storniert && c.Status != buchungsStatus.noShow
                                select c;
                    foreach (var r in nmste)
                    {

                        for (int i = 0; i < von.Count; i++)
                        {
                            if (string.IsNullOrEmpty(r.OldIDsBeforeDelete)) if (streamHelperTimeCalculations.checkInterceptionOfTwoPeriodsOfTime(r.StartTime, r.EndTime, von[i], bis[i], false)) path.Add(r.AutoIDKursDates);
                        }
                    }
                }
            }
            return path;
        }

        #endregion


        #region Definition der Umsatzsteuertabelle
        /// <summary>
        /// Builds an empty VAT breakdown table named "UmsatzsteuerDetails" with invariant culture
        /// and four decimal columns: rate, net, tax and gross. getdtUmsatzsteuerFromString falls
        /// back to this table when a stored string is empty or cannot be read.
        /// </summary>
        public static DataTable createdtUmsatzsteuer()
        {
            DataTable dtUST = new DataTable();
            dtUST.Locale = CultureInfo.InvariantCulture;
            dtUST.TableName = "UmsatzsteuerDetails";
            if (!dtUST.Columns.Contains("UST"))
            {
                dtUST.Columns.Add("UST", typeof(decimal));
                dtUST.Columns.Add("NettoBetrag", typeof(decimal));
                dtUST.Columns.Add("USTBetrag", typeof(decimal));
                dtUST.Columns.Add("BruttoBetrag", typeof(decimal));
            }

            return dtUST;
        }
        #endregion


        #region Input Stream Extractions from DB

        /// <summary>
        /// Joins the descriptions of the selected extra-cost rows, with " | " after each one, so
        /// two rows give "A | B | ". A null val throws, because only its table is checked for null.
        /// </summary>
        public static string getExtrasFromCourses(DocumentElementExtraKosten val)
        {
            string Extras = string.Empty;
            if (val.ExtraKostenTabelle != null)
            {
                foreach (var r in from x in val.ExtraKostenTabelle where x.Selected == true select x)
                {
                    Extras = Extras + r.Beschreibung + " | ";
                }
            }
            return Extras;
        }

        /// <summary>
        /// Same joining as above for tariff price details. Here a null val or null details give an
        /// empty string.
        /// </summary>
        public static string getExtrasFromTarife(DocumentElementExtrasTarife val)
        {
            string Extras = string.Empty;
            if (val != null && val.PreisDetails != null)
            {
                foreach (var r in from x in val.PreisDetails where x.Selected == true select x)
                {
                    Extras = Extras + r.Beschreibung + " | ";
                }
            }
            return Extras;
        }


        /// <summary>
        /// Rebuilds the tariff extras object from stored XML. An empty string, or one that contains
        /// the empty element "&lt;DocumentElement /&gt;", gives a new empty object, never null.
        /// </summary>
        public static DocumentElementExtrasTarife getExtraTarifeFromSTring(string strg)
        {
            DocumentElementExtrasTarife rueckgabe = null;

            if (string.IsNullOrEmpty(strg) || strg.Contains("<DocumentElement />"))
            {
                return new DocumentElementExtrasTarife();
            }
            else
            {
                XmlSerializer serializer = new XmlSerializer(typeof(DocumentElementExtrasTarife));
                // The root element is renamed to the class name so XmlSerializer accepts it.
                // Replace affects every occurrence, including any inside text.
                strg = strg.Replace("DocumentElement", "DocumentElementExtrasTarife");
                // Commas become dots so decimals parse as XML numbers. This also changes commas in
                // descriptions, so "Kurs, Extra" turns into "Kurs. Extra".
                strg = strg.Replace(",", ".");
                using (TextReader reader = new StringReader(strg))
                {
                    try
                    {

                        rueckgabe = Deserialize<DocumentElementExtrasTarife>(strg);
                        // The namespace-ignoring reader's result replaces the one from the line
                        // above. If this second call throws, the method returns the first result,
                        // or null if both calls fail.
                        rueckgabe = (DocumentElementExtrasTarife)serializer.Deserialize(new NamespaceIgnorantXmlTextReader( reader));

                        reader.Close();
                    }
                    catch (Exception ex)
                    {
                    }

                }
                return rueckgabe;
            }

        }

        /// <summary>
        /// Null or empty input returns null. Any other text is deserialized after the same
        /// root-rename and comma-to-dot replacements. There is no catch, so malformed XML throws to
        /// the caller.
        /// </summary>
        public static DocumentElementUST getUSTDetailsFromSTring(string strg)
        {
          
            DocumentElementUST rueckgabe = null;


            if (string.IsNullOrEmpty(strg))
            {
                rueckgabe = null;
                return null;
            }
            else
            {
          
                XmlSerializer serializer = new XmlSerializer(typeof(DocumentElementUST));
                strg = strg.Replace("DocumentElement", "DocumentElementUST");
                strg = strg.Replace(",", ".");
                using (TextReader reader = new StringReader(strg))
                {
                    rueckgabe = (DocumentElementUST)serializer.Deserialize(reader);
                    reader.Close();
                }

                return rueckgabe;
            }
        }

        /// <summary>
        /// Same approach as getExtraTarifeFromSTring, for extra costs. Empty input or input
        /// containing the empty element gives a new empty object. A failed parse gives null or the
        /// result of the first deserialization.
        /// </summary>
        public static DocumentElementExtraKosten getExtrakostenFromSTring(string strg)
        {
            DocumentElementExtraKosten rueckgabe = null;



            if (string.IsNullOrEmpty(strg) || strg.Contains("<DocumentElement />"))
            {
                return new DocumentElementExtraKosten();
            }
            else
            {
                XmlSerializer serializer = new XmlSerializer(typeof(DocumentElementExtraKosten));
                strg = strg.Replace("DocumentElement", "DocumentElementExtraKosten");
                // Undoes a doubled rename. If the stored root was already
                // "DocumentElementExtraKosten", the first replace produces
                // "DocumentElementExtraKostenExtraKosten", and this line restores it.
                strg = strg.Replace("DocumentElementExtraKostenExtraKosten", "DocumentElementExtraKosten");
                
                strg = strg.Replace(",", ".");
                using (TextReader reader = new StringReader(strg))
                {
                    try
                    {
                        rueckgabe = Deserialize<DocumentElementExtraKosten>(strg);
                        rueckgabe = (DocumentElementExtraKosten)serializer.Deserialize(new NamespaceIgnorantXmlTextReader(reader));
                        reader.Close();
                    }
                    catch (Exception ex)
                    {
                    }

                }
           
            }
            return rueckgabe;

        }

        /// <summary>
        /// Reads a stored VAT breakdown into a DataTable through DataSet.ReadXml and returns the
        /// first table. Empty input, the exact empty element, or any read or conversion error gives
        /// the empty four-column table instead.
        /// </summary>
        public static DataTable getdtUmsatzsteuerFromString(string strg)
        {
            DataTable dtUST = new DataTable();
            dtUST.Locale = CultureInfo.InvariantCulture;


            DataSet ds = new DataSet();
            if (!string.IsNullOrEmpty(strg))
            {
                if (strg != "<DocumentElement />")
                {
                    try
                    {
                        StringReader sreadeer = new StringReader(strg);
                        ds.ReadXml(sreadeer);
                        dtUST = ds.Tables[0];
                        foreach (DataRow r in dtUST.Rows)
                        {
                            // Only columns 1 to 3 are normalized. "19,50" becomes 19.50 under
                            // invariant culture, and column 0 is left as read. A table with fewer
                            // than four columns throws and falls back to the empty table.
                            r[1] = Convert.ToDecimal(r[1].ToString().Replace(",", "."), CultureInfo.InvariantCulture);
                            r[2] = Convert.ToDecimal(r[2].ToString().Replace(",", "."), CultureInfo.InvariantCulture);
                            r[3] = Convert.ToDecimal(r[3].ToString().Replace(",", "."), CultureInfo.InvariantCulture);

                        }
                    }
                    catch
                    {
                        dtUST = createdtUmsatzsteuer();
                    }

                }
                else
                    dtUST = createdtUmsatzsteuer();

            }
            else
            {
                dtUST = createdtUmsatzsteuer();
            }

            return dtUST;
        }

        #endregion

        /// <summary>
        /// Parses a multi-line display string into rows of text and price. Lines are split on
        /// Environment.NewLine, then on ':'. A line with two or more colons is skipped. A line
        /// without a colon fills only the Text column, and an empty line adds a row with empty
        /// text. A null string throws.
        /// </summary>
        public static DataTable getDTFromAnzeigeString(string anzeigestring)
        {

            char[] delimiterChars = { ':' };
            DataTable output = new DataTable();

            output.Columns.Add("Text", typeof(string));
            output.Columns.Add("Preis", typeof(string));

            foreach (string i in anzeigestring.Split(new string[] { Environment.NewLine }, StringSplitOptions.None))
            {
                int count = 0;
                DataRow dr = output.NewRow();
                if (i.Split(delimiterChars).Count() < 3)
                {
                    foreach (string x in i.Split(delimiterChars))
                    {
                        string myX = x;
                        // Strips the " +" and " =" markers. A negative price gets a leading minus:
                        // " - 10,00" loses " -" to become " 10,00", loses its first character to
                        // become "10,00", and is then returned as "-10,00".
                        myX = myX.Replace(" +", "");
                        if (myX.Contains(" -"))
                        {
                            myX = myX.Replace(" -", "");
                            myX = myX.Remove(0, 1);
                            myX = "-" + myX;
                            
                        }
                        myX = myX.Replace(" =", "");
                        dr[count] = myX;
                        count++;
                    }
                    output.Rows.Add(dr);
                }

            }
            return output;

        }


        /// <summary>
        /// Parses a VAT value written with a comma or a dot, for example "19,5" gives 19.5. Unlike
        /// the decimal overload, it does not scale percentages.
        /// </summary>
        public static decimal getValidUST(string ust)
        {
            string a = ust.Replace(",", ".");
            return Convert.ToDecimal(a, System.Globalization.CultureInfo.InvariantCulture);
        }
        public static decimal getValidUST(decimal ust)
        {
            // The string round-trip uses the current culture for ToString, and the comma
            // replacement lets invariant parsing read it back.
            string a = ust.ToString().Replace(",", ".");
            ust = Convert.ToDecimal(a, System.Globalization.CultureInfo.InvariantCulture);
            // Values above 1 are treated as percentages, so 19 gives 0.19. Values of 1 or below,
            // such as 0.19 or exactly 1, are returned unchanged.
            if (ust > 1)
                ust = ust / 100;
            return ust;
        }
    }
}
