/*
 * Turns a booked tariff into saved payment records (tblCashTermine), one per instalment, and adds
 * small helpers for execution dates, SEPA mandate references, discount-card loading and price-item
 * lookup. ZahlungsstromBuchen takes the instalment count from the payment method and splits
 * discount cards and extra costs across instalments according to the configured rule. For each
 * instalment it then sets the amount, due date, bank or cash details and serialized tables, and
 * saves the record. Each saved record also goes into the shared CashLoaders collections and the
 * returned list. Settings read from publicProperties and CProperties drive most of the choices.
 */
using K3.classes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using DevExpress.Utils;
using DevExpress.Xpo;
using System.ComponentModel;
using System.Reflection.Emit;
using Login.Interfaces;
using Login.Containers;
using DevExpress.Data.Filtering;
using System.Data;
using KursOrganizer.classes;
using KursOrganizer;

namespace K3Daten
{
    public static partial class BookingMethods
    {
        public static decimal AnzahlKurseinheiten
        {
            get
            {
                return fAnzahlKurseinheiten;
            }
            set
            {
                fAnzahlKurseinheiten = value;
            }
        }

        public static decimal AnzahlKursEinheitenPreisAnpassung { get; set; }

        public static decimal AnzahlKurseinheitenOriginal { get; set; }

        public static bool rabattKArteVorhanden { get;set;}

        public static string RabattkartenAnzeigeText { get; set; }

        public static bool mehrAlsEineRabattkarte
        {
            get
            {
                return _MehrAlsEineRabattkarte;
            }
            set
            {
                _MehrAlsEineRabattkarte = value;
            }
        }

        /// <summary>
        /// Inside ZahlungsstromBuchen a parameter of the same name hides this property, as it also
        /// hides EndBetragBrutto, EndBetragNetto and EndBetragEnthalteneUST, so that method uses
        /// its arguments and not these static values.
        /// </summary>
        public static DataTable dtRabattkartenTabelle { get; set; }

        public static decimal GesamtRabatt { get; set; }

        public static decimal EndBetragBrutto { get; set; }

        public static decimal EndBetragNetto { get; set; }

        public static decimal EndBetragEnthalteneUST { get; set; }

        public static bool SetRabattOptionsAndTarifOptions
        {
            get
            {
                return _SetRabattOptionsAndTarifOptions;
            }
            set
            {
                _SetRabattOptionsAndTarifOptions = value;
            }
        }

        public static decimal courseUnitsForCalculation { get; set; }

        /// <summary>
        /// Creates, saves and returns the instalment payment records for a booked tariff. When
        /// BereitsAbgerechnet is true it returns null and does nothing else. The caller's
        /// dtRabattkartenTabelle, dtExtraKosten and dtAusfuehrung tables can change in place:
        /// amounts are divided, units zeroed and years corrected. It throws when the instalment
        /// dates cannot be determined.
        /// </summary>
        public static List<tblCashTermine> ZahlungsstromBuchen(tblTarifeTeilnehmer tarifReferenz,
                DataTable dtAusfuehrung,
                tblKursTimelineMainEntry main,
                paymentItem selectedZahlart,
                DataTable dtExtraKosten,
                DataTable dtRabattkartenTabelle,
                DataTable dtUmsatzsteuer,
                KursOrganizer.CProperties PropertiesKO,
                string Creator,
                string txtPreisAnzeige,
                string addRabattText,
                string PreisSockelBetragBeschreibung,
                int MehrfachbuchungCashNummer,
                tblTeilnehmer BestellerID,
                tblTeilnehmer teil,
                tblKonto externesKonto,
                decimal EndBetragBrutto,
                decimal PreisSockelBetragBruttoNachAuswahl,
                decimal Rabatt,
                decimal EndBetragNetto,
                decimal UmsatzSteuerSatz,
                decimal UmsatzSteuerSatzSonderBeitrag,
                decimal EndBetragEnthalteneUST,
                bool Bareinnahme,
                bool boolNutzeExternesKonto,
                bool BarGeldErhalten,
                bool BereitsAbgerechnet,
                bool barGeldAbgewickelt,
                string window,
                bool forWebUse = false
                )

        {
            if (BereitsAbgerechnet == true)
                return null;

            List<tblCashTermine> returnArray = new List<tblCashTermine>();

            int anzahlZahlungen;
            DataTable dtAI= globaleWerte.Instance().dsLegacy.Tables["Zahlungstermine"].Copy();
            DataTable dtAusfuehrungsterminSingular = globaleWerte.Instance().dsLegacy.Tables["Zahlungstermine"].Clone();
            int monat = DateTime.Today.Month;
            int rowCount = dtAusfuehrungsterminSingular.Rows.Count;

            // Without a payment method the booking is a single payment. An exception while reading
            // the count from the method also falls back to one.
            if (selectedZahlart == null)
            {
                anzahlZahlungen = 1;
            }
            else
            {
                try
                {
                    anzahlZahlungen = selectedZahlart.anzahlZahlungen;
                }
                catch
                {
                    anzahlZahlungen = 1;
                }
            }
            // With several instalments and no lead-day offset, each due date is read from
            // dtAusfuehrung by row index, so the table needs at least one row per instalment. With
            // an offset the dates are computed from FromDate and the table is not read.
            if (anzahlZahlungen > 1)
            {
                int abbuchungVorab = 0;
                if (!publicProperties.Instance().PropertiesClass.FaelligkeitSofort && publicProperties.Instance().PropertiesClass.BankeinzugEinmalzahlungTageImVorraus != 0)
                    abbuchungVorab = Convert.ToInt32(publicProperties.Instance().PropertiesClass.BankeinzugEinmalzahlungTageImVorraus);
                if (abbuchungVorab == 0 && (dtAusfuehrung == null || dtAusfuehrung.Rows.Count < anzahlZahlungen))
                    throw new Exception("Bitte überprüfen Sie die Anzahl Zahlungstermine mit der Anzahl möglicher Abbuchungstermine");
            }
            // The incoming value is replaced here, so within this call only the first cash
            // instalment can be marked as already paid.
            barGeldAbgewickelt = false;
            bool Auszahlung = false;
            // The booking counts as a payout when the tariff's first linked invoice amount is not
            // flagged as an invoice.
            if (tarifReferenz.gebuchteTarifeDesTeilnehmerRechnung.Count > 0)
            {
                tblRechnungsbetrag rechnungsObject = (tblRechnungsbetrag)tarifReferenz.gebuchteTarifeDesTeilnehmerRechnung.get_Object(0);
                if (rechnungsObject.Rechnung == false)
                    Auszahlung = true;
            }
            // These undivided snapshots are taken before the splitting below changes the tables.
            // They are serialized when no new invoice is made per instalment, or when there is
            // only one payment.
            DataTable extrakostenSingular = dtExtraKosten.Copy();
            DataTable rabattkartenSingular = dtRabattkartenTabelle.Copy();
            List<DataTable> dtExtrakostenTabelleZahlungssatz = new List<DataTable>();
            decimal extraKostenCorrection = 0;
            List<DataTable> dtRabattkartenTabelleZahlungssatz = new List<DataTable>();

            // Splitting happens only when there are several instalments and at least one
            // extra-cost or discount-card row. The non-short-circuit | evaluates both counts.
            if (anzahlZahlungen > 1 && (dtExtraKosten.Rows.Count > 0 | dtRabattkartenTabelle.Rows.Count > 0))
            {
                // Each discount amount in the caller's table is divided by the instalment count,
                // for example 30 over 3 instalments gives 10 per row. Each instalment then gets
                // its own copy of the table.
                foreach (DataRow dr in dtRabattkartenTabelle.Rows)
                {
             
                    string temp = dr["RabattBetrag"].ToString();
                    decimal val = Convert.ToDecimal(temp, CultureInfo.CurrentCulture);
                    dr["RabattBetrag"] = val / anzahlZahlungen;
                }

                
                for (int i=0; i<anzahlZahlungen;i++)
                {
                    dtRabattkartenTabelleZahlungssatz.Add(dtRabattkartenTabelle.Copy());
                }

                // Distribute mode: the first instalment's table keeps the full extra costs, and
                // each later table has its units set to zero and every row recalculated.
                // extraKostenCorrection is the gross extra-cost sum divided by the instalment
                // count, and it is later subtracted from each instalment amount.
                if (publicProperties.Instance().PropertiesClass.RegelZurVerteilungDerExtrakostenBeiTeilzahlung == CProperties.teilZahlungsRegelExtrakosten._auf_Zahlungstranchen_verteilen)
                {
                    extraKostenCorrection = HelperClassStreamHelper.getExtraKostenBruttoSumme(dtExtraKosten) / anzahlZahlungen;

                    for (int i = 0; i < anzahlZahlungen; i++)
                    {
                        if (i == 0)
                            dtExtrakostenTabelleZahlungssatz.Add(dtExtraKosten.Copy());
                        else
                        {
                            // Zeroing changes dtExtraKosten itself, which is why the first
                            // instalment's copy is taken before this branch runs.
                            foreach (DataRow dr in dtExtraKosten.Rows)
                            {
                                dr["AnzahlEinheiten"] = 0;
                                HelperClassStreamHelper.getCalculatedDataRowExtrakosten(dr);
                            }
                            dtExtrakostenTabelleZahlungssatz.Add(dtExtraKosten.Copy());
                        }
                    }

                }
                else if (publicProperties.Instance().PropertiesClass.RegelZurVerteilungDerExtrakostenBeiTeilzahlung == CProperties.teilZahlungsRegelExtrakosten._auf_alle_Zahlungstranchen)
                {
                    // All-instalments mode: each row's unit count is parsed with the current
                    // culture, divided by the instalment count and recalculated, for example 3
                    // units over 2 instalments become 1.5. Since every instalment gets the same
                    // values, all of them share the same table object.
                    extraKostenCorrection = HelperClassStreamHelper.getExtraKostenBruttoSumme(dtExtraKosten) / anzahlZahlungen;
                    foreach (DataRow dr in dtExtraKosten.Rows)
                    {
                        string temp2 = dr["AnzahlEinheiten"].ToString();
                        decimal val2 = Convert.ToDecimal(temp2, CultureInfo.CurrentCulture);
                        dr["AnzahlEinheiten"] = val2 / anzahlZahlungen;
                        HelperClassStreamHelper.getCalculatedDataRowExtrakosten(dr);
                    }
                    for (int i = 0; i < anzahlZahlungen; i++)
                    {
                        dtExtrakostenTabelleZahlungssatz.Add(dtExtraKosten);
                    }
                }


            }
            else
            {
                // One table covers the unsplit case. With several instalments this list has a
                // single entry, and later instalments fall back to index 0.
                dtExtrakostenTabelleZahlungssatz.Add(dtExtraKosten);
                dtRabattkartenTabelleZahlungssatz.Add(dtRabattkartenTabelle.Copy());
            }

                // False only during the first iteration; it is set after the first record so that
                // only the first record carries the base amount.
                bool firstLoopSatz = false;
            for (int i = 0; i < anzahlZahlungen; i++)
            {
                tblCashTermine cashText = new tblCashTermine();
                cashText.AnzahlZahlungen = anzahlZahlungen;
                cashText.zahlungsNummerTeilzahlung = i;
                cashText.CreatorCashTermin = Creator;
                cashText.Auszahlung = Auszahlung;
                cashText.isProcessedCashTermine = false;
                // With one invoice per instalment, each record gets its own group number (base +
                // i, so base 40 with 3 instalments gives 40, 41, 42). Otherwise all records share
                // the base number.
                if (publicProperties.Instance().PropertiesClass.RegelZurTeilzahlungsErzeugung == CProperties.teilzahlungsRegelRechnungsnummerErzeugung._neue_Rechnungserzeugung_pro_Zahlungssatz)
                    cashText.GroupForSummaryInt = MehrfachbuchungCashNummer + i;
                else
                cashText.GroupForSummaryInt = MehrfachbuchungCashNummer;
                cashText.dateCreateCashTermine = DateTime.Now;

                if (anzahlZahlungen == 1)
                {
                    int abbuchungSofort;
                    // For a single payment the due date is FromDate minus the configured lead
                    // days, clamped to today. When payment is due immediately or no lead days are
                    // set, the due date is today.
                    if (!publicProperties.Instance().PropertiesClass.FaelligkeitSofort && publicProperties.Instance().PropertiesClass.BankeinzugEinmalzahlungTageImVorraus != 0)
                        abbuchungSofort = Convert.ToInt32(publicProperties.Instance().PropertiesClass.BankeinzugEinmalzahlungTageImVorraus);
                    else
                        abbuchungSofort = 0;
                    if (abbuchungSofort != 0)
                    cashText.Ausfuehrungstermin = validateAusfuehrungstermin(tarifReferenz.FromDate.AddDays(-1 * abbuchungSofort));
                else
                    cashText.Ausfuehrungstermin = DateTime.Today;
                }
                else
                {
                    try
                    {
                        DateTime date1 = DateTime.MinValue;
                        int abbuchungSofort;
                        if (!publicProperties.Instance().PropertiesClass.FaelligkeitSofort && publicProperties.Instance().PropertiesClass.BankeinzugEinmalzahlungTageImVorraus != 0)
                            abbuchungSofort = Convert.ToInt32(publicProperties.Instance().PropertiesClass.BankeinzugEinmalzahlungTageImVorraus);
                        else
                            abbuchungSofort = 0;
                        // With lead days, each instalment after the first falls 30 days later than
                        // the previous one. For example, i = 2 with 5 lead days gives FromDate
                        // plus 55 days. Each date is clamped to today.
                        if (abbuchungSofort != 0)
                        {
                            if (i == 0)
                                date1 = validateAusfuehrungstermin(tarifReferenz.FromDate.AddDays(-1 * abbuchungSofort));
                            else
                                date1 = validateAusfuehrungstermin(tarifReferenz.FromDate.AddDays(-1 * abbuchungSofort + (i * 30)));
                            cashText.Ausfuehrungstermin = date1;
                        }
                        else
                        {
                            // Without lead days the date is parsed from row i of dtAusfuehrung. If
                            // that date lies in an earlier year, the year text is replaced with
                            // the current year, written back to the row and parsed again.
                            date1 = DateTime.Today;
                            cashText.Ausfuehrungstermin = Convert.ToDateTime(dtAusfuehrung.Rows[i][0].ToString());
                            if (cashText.Ausfuehrungstermin.Year < date1.Year)
                            {
                                dtAusfuehrung.Rows[i][0] = dtAusfuehrung.Rows[i][0].ToString().Replace(cashText.Ausfuehrungstermin.Year.ToString(), date1.Year.ToString());
                                cashText.Ausfuehrungstermin = Convert.ToDateTime(dtAusfuehrung.Rows[i][0].ToString());
                            }
                        }

                    }
                    catch
                    {
                        // Any failure above, such as a missing row or a date that cannot be
                        // parsed, is reported with this same instalment-count message.
                        throw new Exception("Bitte überprüfen Sie die Anzahl Zahlungstermine mit der Anzahl möglicher Abbuchungstermine");
                    }
                }

      
                // The amount minus the base is split evenly, the first instalment also carries the
                // whole base amount, and every instalment has extraKostenCorrection subtracted.
                // Example: gross 330, base 30, 3 instalments, extra costs 30 gross give a first
                // instalment of 100 + 30 − 10 = 120 and two more of 100 − 10 = 90. With one
                // payment the correction stays 0, so the amount is the full gross.
                if (firstLoopSatz == true)
                    cashText.CashBetrag = ((EndBetragBrutto - PreisSockelBetragBruttoNachAuswahl) / anzahlZahlungen) - extraKostenCorrection;
                else
                cashText.CashBetrag = ((EndBetragBrutto - PreisSockelBetragBruttoNachAuswahl) / anzahlZahlungen) + PreisSockelBetragBruttoNachAuswahl - extraKostenCorrection;


                // Each instalment records its share of the discount.
                cashText.Rabatt = Rabatt / anzahlZahlungen;

                if (Bareinnahme == false)
                {
                    // When a separate orderer exists, that person's first stored bank account is
                    // used. Errors while loading it are swallowed and leave the bank fields unset.
                    if (BestellerID != null && BestellerID != teil)
                    {
                        try
                        {
                            BestellerID.TeilnehmerBank.Load();
                            tblKonto kontoObj = BestellerID.TeilnehmerBank.get_Object(0);

                            cashText.Bank = kontoObj.Bank;
                            cashText.Blz = kontoObj.Blz;
                            cashText.Konto = kontoObj.Konto;
                            cashText.KontoInhaber = kontoObj.KontoInhaber;
                            cashText.Ort = kontoObj.Ort;
                            cashText.IBANKunde = kontoObj.IBANCode;
                            cashText.BICKunde = kontoObj.BICCode;
                        }
                        catch
                        { }

                        // This branch reads the customer-number setting from CProperties.Instance,
                        // while the other branches read it from publicProperties.
                        if (KursOrganizer.CProperties.Instance.SetzenDerKundennummer == KursOrganizer.CProperties.Kundennummersetzen._ZusatzID)
                            cashText.Buchungsvermerk1 = "KDNR " + BestellerID.ZusatzID;
                        else
                            cashText.Buchungsvermerk1 = "KDNR " + BestellerID.TNID.ToString();


                        // i is zero-based, so the first of three instalments reads "(0/3)".
                        cashText.Buchungsvermerk2 = string.Format("BNr {0} ({1}/{2})", tarifReferenz.AutoIDNMTeilnehmerTarife, i , anzahlZahlungen);
                        cashText.Barzahlung = false;
                    }
                    else
                    {
                        // An external account supplies the bank data, but the customer number is
                        // still taken from BestellerID.
                        if (boolNutzeExternesKonto == true)
                        {
                            tblKonto kontoObject = externesKonto;
                            cashText.Bank = kontoObject.Bank;
                            cashText.Blz = kontoObject.Blz;
                            cashText.Konto = kontoObject.Konto;
                            cashText.KontoInhaber = kontoObject.KontoInhaber;
                            cashText.Ort = kontoObject.Ort;
                            cashText.BICKunde = kontoObject.BICCode;
                            cashText.IBANKunde = kontoObject.IBANCode;

                            if (publicProperties.Instance().PropertiesClass.SetzenDerKundennummer == CProperties.Kundennummersetzen._ZusatzID)
                                cashText.Buchungsvermerk1 = "KDNR " + BestellerID.ZusatzID;
                            else
                                cashText.Buchungsvermerk1 = "KDNR " + BestellerID.TNID.ToString();
                            cashText.Buchungsvermerk2 = string.Format("BNr {0} ({1}/{2})", tarifReferenz.AutoIDNMTeilnehmerTarife, i, anzahlZahlungen);
                            cashText.Barzahlung = false;
                        }
                        else
                        {

                            // Otherwise the first bank account of the tariff's participant is
                            // used.
                            tblKonto kontoObject = tarifReferenz.RefToTeilnehmer.TeilnehmerBank.get_Object(0);
                            cashText.Bank = kontoObject.Bank;
                            cashText.Blz = kontoObject.Blz;
                            cashText.Konto = kontoObject.Konto;
                            cashText.KontoInhaber = kontoObject.KontoInhaber;
                            cashText.Ort = kontoObject.Ort;
                            cashText.IBANKunde = kontoObject.IBANCode;
                            cashText.BICKunde = kontoObject.BICCode;

                            if (publicProperties.Instance().PropertiesClass.SetzenDerKundennummer == CProperties.Kundennummersetzen._ZusatzID)
                                cashText.Buchungsvermerk1 = "KDNR " + tarifReferenz.RefToTeilnehmer.ZusatzID;
                            else
                                cashText.Buchungsvermerk1 = "KDNR " + tarifReferenz.RefToTeilnehmer.TNID.ToString();
                            cashText.Buchungsvermerk2 = string.Format("BNr {0} ({1}/{2})", tarifReferenz.AutoIDNMTeilnehmerTarife, i, anzahlZahlungen);
                            cashText.Barzahlung = false;
                        }
                    }
                }
                else
                {
                    cashText.Barzahlung = true;

                    // When cash was taken, only the first cash instalment is marked as paid now,
                    // with manual-processing flags. Later instalments stay open.
                    if (BarGeldErhalten == true && barGeldAbgewickelt == false)
                    {
                        barGeldAbgewickelt = true;
                        cashText.bezahltAm = DateTime.Now;
                        cashText.paymentManuallyDocumented = true;
                        cashText.isProcessedCashTermine = true;
                        cashText.processedSpecialESR = true;
                        cashText.ProcessIDCashTermine = "manuell - Kasse";
                    }
                    cashText.Buchungsvermerk1 = "Barzahlung";
                }

                // OriginalNetto and the VAT fields below hold the full booking's values on every
                // instalment, not divided values.
                cashText.OriginalNetto = EndBetragNetto;
                cashText.ReferenzTeilnehmerTarif = tarifReferenz;

                if (cashText.Rabatt != 0) cashText.RabattText = addRabattText;
                cashText.AnzeigeString = txtPreisAnzeige;
                cashText.Mahnstufe = 0;
                cashText.RabattText = addRabattText;

                // The base amount's net value, calculated with the special VAT rate, and its
                // description go only on the first instalment, which matches the amount
                // calculation above.
                if (i == 0)
                {
                    cashText.SockelBetragNetto = BruttoNetto.getCalculatedNettoValue(PreisSockelBetragBruttoNachAuswahl, UmsatzSteuerSatzSonderBeitrag, K3.classes.publicProperties.Instance().PropertiesClass);
                    cashText.SockelBetragText = PreisSockelBetragBeschreibung;
                }
                cashText.UmsatzSteuerHauptbetrag = UmsatzSteuerSatz;
                cashText.UmsatzSteuerSockelBetrag = UmsatzSteuerSatzSonderBeitrag;
                cashText.UmsatzsteuerWertWaehrung = EndBetragEnthalteneUST;
                // Without new invoices, or with a single payment, the undivided snapshots are
                // stored. With one invoice per instalment, instalment i stores its own split
                // table, or the first table when the list is shorter, as with the single-entry
                // list from the unsplit path.
                if (publicProperties.Instance().PropertiesClass.RegelZurTeilzahlungsErzeugung == CProperties.teilzahlungsRegelRechnungsnummerErzeugung._keine_neue_Rechnung && anzahlZahlungen == 1)
                {
                    cashText.ExtraKostenTabelle = HelperClassStreamHelper.getStringFromTabelle(extrakostenSingular);
                    cashText.RabattkartenSpeicher = HelperClassStreamHelper.getStringFromTabelle(rabattkartenSingular);
                }
                else if (publicProperties.Instance().PropertiesClass.RegelZurTeilzahlungsErzeugung == CProperties.teilzahlungsRegelRechnungsnummerErzeugung._keine_neue_Rechnung && anzahlZahlungen > 1)
                {
                    cashText.ExtraKostenTabelle = HelperClassStreamHelper.getStringFromTabelle(extrakostenSingular);
                    cashText.RabattkartenSpeicher = HelperClassStreamHelper.getStringFromTabelle(rabattkartenSingular);
                }
                else if (publicProperties.Instance().PropertiesClass.RegelZurTeilzahlungsErzeugung == CProperties.teilzahlungsRegelRechnungsnummerErzeugung._neue_Rechnungserzeugung_pro_Zahlungssatz && anzahlZahlungen == 1)
                {
                    cashText.ExtraKostenTabelle = HelperClassStreamHelper.getStringFromTabelle(extrakostenSingular);
                    cashText.RabattkartenSpeicher = HelperClassStreamHelper.getStringFromTabelle(rabattkartenSingular);

                }    
                else if (publicProperties.Instance().PropertiesClass.RegelZurTeilzahlungsErzeugung == CProperties.teilzahlungsRegelRechnungsnummerErzeugung._neue_Rechnungserzeugung_pro_Zahlungssatz && anzahlZahlungen > 1)
                {
                    if (i >= dtExtrakostenTabelleZahlungssatz.Count)
                    {
                        cashText.ExtraKostenTabelle = HelperClassStreamHelper.getStringFromTabelle(dtExtrakostenTabelleZahlungssatz[0]);
                        cashText.RabattkartenSpeicher = HelperClassStreamHelper.getStringFromTabelle(dtRabattkartenTabelleZahlungssatz[0]);
                    }
                    else
                    {
                        cashText.ExtraKostenTabelle = HelperClassStreamHelper.getStringFromTabelle(dtExtrakostenTabelleZahlungssatz[i]);
                        cashText.RabattkartenSpeicher = HelperClassStreamHelper.getStringFromTabelle(dtRabattkartenTabelleZahlungssatz[i]);
                    }
                }


              

                // KORREKTUR BEI KOMMATA
                if (cashText.ExtraKostenTabelle !=null)
                    cashText.ExtraKostenTabelle = cashText.ExtraKostenTabelle.Replace(".", ",");

                // From here on, later iterations use the amount formula without the base amount.
                firstLoopSatz = true;

                // Both settings lead to the same result: the organizer address is copied from main
                // when main has one, and is cleared otherwise.
                if (publicProperties.Instance().PropertiesClass.BWLErlaubeMehrereFirmenKonten == CProperties.mehrereKonten._JA || main.VeranstalterAdresse != null)
                {
                    if (main.VeranstalterAdresse != null)
                    {
                        tblTeilnehmer t = main.VeranstalterAdresse;
                        cashText.VeranstalterAdresse = t;
                    }
                    else
                    {
                        cashText.VeranstalterAdresse = null;
                    }
                }
                else
                {
                    cashText.VeranstalterAdresse = null;
                }

                cashText.UmsatzsteuerDetailBetraege = HelperClassStreamHelper.getStringFromTabelle(dtUmsatzsteuer);
                cashText.IsGutschrift = false;
                cashText.inBuchhaltungUebertragen = false;
                cashText.entwertet = false;
                cashText.forDeletion = false;
                cashText.Besteller = BestellerID;
                // Without a payment method the record is labelled "Bar".
                if (selectedZahlart != null) 
                    cashText.Zahlart = selectedZahlart.NameDesZahlverfahrens;
                else
                    cashText.Zahlart = "Bar";
                // The record is saved before the optional credit, tax recalculation and
                // replication steps, which may save it again.
                cashText.Save();
                  
           
                // A negative instalment amount becomes a stored-value credit only for web use, and
                // only when the mechanism and its tariff ID are configured. The credit tariff
                // carries the negated amount (−25 becomes 25), is valid for three years from today
                // and gets fresh GUIDs.
                if (cashText.CashBetrag < 0 && PropertiesKO.nutzeWertguthabenMechanismus
                    && PropertiesKO.TarifIDWertguthabenMechanismus > 0)
                {
                    bool forRestUse = false;
                    if (!forWebUse)
                    {
                    }
                    else forRestUse = true;

                    if (forRestUse)
                    {
                        tblMitgliedschaft mitgliedschaft = XpoDefault.Session.GetObjectByKey<tblMitgliedschaft>(PropertiesKO.TarifIDWertguthabenMechanismus);
                        if (mitgliedschaft != null)
                        {
                            tblTarifeTeilnehmer abbitte = new tblTarifeTeilnehmer
                            {
                                abweichenderRabattkartenwert = cashText.CashBetrag * -1,
                                Anmeldeart = "automatische Erzeugung",
                                Besteller = tarifReferenz.RefToTeilnehmer,
                                Buchungsvermerk = "Wertguthaben Store",
                                CountDatesLeft = 1,
                                CustomerLanguage = tarifReferenz.CustomerLanguage,
                                dateCreate = DateTime.Now,
                                Expired = false,
                                FromDate = DateTime.Today,
                                GutscheinCode = HelperClassStreamHelper.getGuid(),
                                RabattCard = true,
                                RabattKartentext = "wertguthaben",
                                RabattText = "wertguthaben",
                                RefIDToTarif = mitgliedschaft,
                                RefToTeilnehmer = tarifReferenz.RefToTeilnehmer,
                                repGuid = HelperClassStreamHelper.getGuid(),
                                ToDate = DateTime.Today.AddYears(3)
                            };

                            abbitte.Save();

                            if (globaleWerte.Instance().nutzeReplikation)
                            {
                            }
                        }
                    }

                }


                // In flat-rate tax mode each record's price is recalculated: as a split booking
                // for two or more instalments, or as a single global booking otherwise.
                if (publicProperties.Instance().PropertiesClass.NutzePauschaleVersteuerungsberechnung == CProperties.pauschalVersteuerung._JA)
                {
                    if (anzahlZahlungen >= 2)
                        streamHelperCalculations.calculatePreis(cashText, streamHelperCalculations.teilbuchungsoption.Gleitkommabuchung, anzahlZahlungen);
                    else
                        streamHelperCalculations.calculatePreis(cashText, streamHelperCalculations.teilbuchungsoption.Global, 1);
                    cashText.Save();
                }



                // With replication on, the record gets a new GUID before it is passed to
                // replication, and is then saved again.
                if (globaleWerte.Instance().nutzeReplikation == true)
                {
                    cashText.repGuid = HelperClassStreamHelper.getGuid();
                    Replication.setCashReplikation(cashText);
                    cashText.Save();
                }

                // SEPA dates are set last, and then the record is added to the shared cash
                // collection, the wrapper list and the returned list.
                setSEPADates(cashText);
                K3Daten.Data.CashLoaders.Instance().xpCashTermine.Add(cashText);
                K3Daten.Data.cashTermineWrapper c_wrapper = new K3Daten.Data.cashTermineWrapper();
                K3Daten.Data.CashLoaders.copyCashTerminToWrapper(c_wrapper, cashText);
                K3Daten.Data.CashLoaders.Instance().cashWrapperList.Add(c_wrapper);
                returnArray.Add(cashText);
            }
            return returnArray;
        }


        /// <summary>
        /// Moves any date before today up to today. A time later today is kept unchanged.
        /// </summary>
        public static DateTime validateAusfuehrungstermin(DateTime dt)
        {
            if (dt < DateTime.Today) return DateTime.Today;
            else return dt;
        }
        /// <summary>
        /// Sets the tariff's SEPA mandate reference according to the configured mode, after
        /// reloading the tariff. In per-tariff mode the reference is the tariff ID. In
        /// per-participant mode it reuses the orderer's reference and falls back to the tariff ID
        /// when that reference is empty. Any other mode leaves the tariff unchanged.
        /// </summary>
        public static void setSEPAMandatsnummer(tblTarifeTeilnehmer tarif)
        {
            HelperClassStreamHelper.reloadTarif(tarif);
            CProperties prop = K3.classes.publicProperties.Instance().PropertiesClass;

            if (prop.SEPAMandatsIDErmittlung == CProperties.sepaMandatsIDErmittlung._je_einzelnem_Tarif_auf_TarifID_generieren)
            {
                tarif.SEPAMandatsReference = tarif.AutoIDNMTeilnehmerTarife.ToString();
                tarif.Save();
            }
            if (prop.SEPAMandatsIDErmittlung == CProperties.sepaMandatsIDErmittlung._anhand_Teilnehmer_ID_generieren)
            {
                if (string.IsNullOrEmpty(tarif.Besteller.SEPAMandatsReferenz))
                {
                    tarif.SEPAMandatsReference = tarif.AutoIDNMTeilnehmerTarife.ToString();
                    tarif.Save();
                }
                else
                {
                    tarif.SEPAMandatsReference = tarif.Besteller.SEPAMandatsReferenz;
                    tarif.Save();
                }
            }
        }

        /// <summary>
        /// Loads the participant's non-expired discount cards that are not tied to a course into
        /// xpRabattKarte, then reloads each one.
        /// </summary>
        public static void LoadRabattCardForPArticipant(tblTeilnehmer _teil)
        {

            string rabattKarteCriteria = string.Format("(RefToTeilnehmer = {0} AND Expired = false AND RabattCard = true)  AND (GuidIDFromCourse is null OR GuidIDFromCourse == '')", _teil.TNID);
            xpRabattKarte.Criteria = CriteriaOperator.Parse(rabattKarteCriteria);
            xpRabattKarte.Load();
            foreach (tblTarifeTeilnehmer tt in xpRabattKarte)
            {
                HelperClassStreamHelper.reloadTarif(tt);
            }
        }

        /// <summary>
        /// Returns the price item whose description matches v without regard to case, or the first
        /// item when v is empty. It returns null when nothing matches or the list is empty. The
        /// result is also stored in getSelectedPriceItem.
        /// </summary>
        public static priceDetails getSelectedPriceItemLookupAndSetter(string v)
        {
            priceDetails _p = null;
            if (!string.IsNullOrEmpty(v))
            {
                _p = priceData.Where(c => c.Description.ToLower() == v.ToLower()).FirstOrDefault();
            }
            else if (priceData.Count > 0)
            {
                _p = priceData[0];
            }
            getSelectedPriceItem = _p;
            return _p;
        }
        public static priceDetails overWritePriceDetails { get; set; }


        public static priceDetails getSelectedPriceItem { get; set; }
    }
}
