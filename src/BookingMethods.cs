/*
 * Turns a booked tariff into saved payment schedule entries. ZahlungsstromBuchen works out the
 * number of instalments, splits discount cards and extra costs by the configured rule, and then
 * creates one tblCashTermine per instalment. Each entry gets a due date, an amount, bank or cash
 * data, tax and ESR data, and is added to the in-memory cash lists. The remaining members are
 * static booking state that callers set before calling it: prices, tax rates, the base amount, the
 * discount, the orderer and which account to use, and group numbers. Several price properties are
 * recomputed from that state on every read. Because all of this is shared static state, values
 * must be in place before the call, and the method also changes dtRabattkartenTabelle,
 * dtExtraKosten and dtAusfuehrung in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Windows.Forms;
using System.Globalization;
using System.Threading;
using DevExpress.Data.Filtering;

using DevExpress.Xpo;
using K3Daten;
using DevExpress.XtraEditors;
using DevExpress.XtraTreeList.Nodes;
using DevExpress.XtraTreeList;
using DevExpress.XtraPrinting.Drawing;
using DevExpress.XtraPrinting.HtmlExport;
using DevExpress.XtraPrinting;
using K3.classes;
using DevExpress.XtraLayout.Utils;
using DevExpress.XtraLayout;

namespace K3Daten
{
    public static partial class BookingMethods
    {
        public static tblTarifeTeilnehmer lastContract { get; set; }

        /// <summary>
        /// Uralte Einzelverbuchung
        /// </summary>
        public static void ZahlungsstromBuchen(tblTarifeTeilnehmer tarifReferenz, DataTable dtAusfuehrung, tblKursTimelineMainEntry main, KursOrganizer.paymentItem selectedZahlart, IWin32Window window)
        {
            // When the booking is already marked as billed, the method returns before anything is
            // created or shown.
            if (BereitsAbgerechnet)
                return;
            DataTable dtZahlungstermine = globaleWerte.Instance().dsLegacy.Tables["Zahlungstermine"].Copy();

            DataTable dtTerminliste = globaleWerte.Instance().dsLegacy.Tables["Zahlungstermine"].Clone();

            int MonatJetzt = DateTime.Today.Month;

            int ZeilenTerminListe = dtTerminliste.Rows.Count;

            int Zahlung;

            // Instalment count: 1 when no payment method is selected or when reading
            // anzahlZahlungen throws, otherwise the method's own count. The loop below creates
            // exactly this many entries.
            if (selectedZahlart == null)
                Zahlung = 1;
            else
            {
                try
                {
                    Zahlung = selectedZahlart.anzahlZahlungen;
                }
                catch
                {
                    Zahlung = 1;
                }
            }

            Boolean BareinnahmeBestaetigt = false;

            bool isAuszahlung = false;

            // The flow counts as a payout when the tariff's first invoice amount record has
            // Rechnung false. Every instalment inherits this flag. With no such record it stays a
            // normal charge.
            if (tarifReferenz.gebuchteTarifeDesTeilnehmerRechnung.Count > 0)
            {
                tblRechnungsbetrag rechnungsbetrag = (tblRechnungsbetrag)tarifReferenz.gebuchteTarifeDesTeilnehmerRechnung[0];

                if (!rechnungsbetrag.Rechnung)
                    isAuszahlung = true;
            }

            // Copies of the extra costs and discount cards are taken before they are divided
            // below. They are the undivided versions stored on entries under the invoice-group
            // rule or with a single payment.
            DataTable temporaryextrCosts = dtExtraKosten.Copy();

            DataTable dtHelperTable = dtRabattkartenTabelle.Copy();

            var dtExtraKostenCol = new List<DataTable>();

            var extraKostenPreis = 0M;

            var baseRabattkarten = new List<DataTable>();
            // Since | binds tighter than &&, this reads as: more than one instalment and at least
            // one of the two tables has rows. With one instalment, or with both tables empty, the
            // else branch runs instead.
            if (Zahlung > 1 && dtExtraKosten.Rows.Count > 0 | dtRabattkartenTabelle.Rows.Count > 0)
            {

                // Divides each discount card amount by the instalment count in place, in the
                // shared dtRabattkartenTabelle. Example: 30 over 3 instalments becomes 10. The
                // value goes through a string and is parsed with the current culture.
                foreach (DataRow item in dtRabattkartenTabelle.Rows)
                {

                    string helpTable = item["RabattBetrag"].ToString();
                    decimal test = Convert.ToDecimal(helpTable, CultureInfo.CurrentCulture);
                    item["RabattBetrag"] = test / Zahlung;

                }
                // One copy per instalment is made after the division, so every instalment carries
                // its own table with the divided amounts.
                for (int i = 0; i < Zahlung; i++)
                {
                    baseRabattkarten.Add(dtRabattkartenTabelle.Copy());
                }

                // Rule "extra costs only on the first payment": the first instalment gets an
                // untouched copy, and later ones get a copy in which every row has zero units.
                if (K3.classes.publicProperties.Instance().PropertiesClass.RegelZurVerteilungDerExtrakostenBeiTeilzahlung == KursOrganizer.CProperties.teilZahlungsRegelExtrakosten.extraKostenNurBeiErsterZahlung)
                {

                    // extraKostenPreis is the gross extra-cost total divided by the instalment
                    // count. It is subtracted from every instalment's CashBetrag further down.
                    extraKostenPreis = HelperClassStreamHelper.getExtraKostenBruttoSumme(dtExtraKosten) / Zahlung;
                    for (int i = 0; i < Zahlung; i++)
                    {
                        if (i == 0)
                            dtExtraKostenCol.Add(dtExtraKosten.Copy());
                        else
                        {
                            // These rows belong to the shared dtExtraKosten, so after the first
                            // copy the source table itself is left at zero units. Each row is
                            // recalculated so its derived columns match the new unit count.
                            foreach (DataRow item in dtExtraKosten.Rows)
                            {
                                item["AnzahlEinheiten"] = 0;
                                HelperClassStreamHelper.getCalculatedDataRowExtrakosten(item);
                            }
                            dtExtraKostenCol.Add(dtExtraKosten.Copy());
                        }
                    }

                }
                else if (K3.classes.publicProperties.Instance().PropertiesClass.RegelZurVerteilungDerExtrakostenBeiTeilzahlung == KursOrganizer.CProperties.teilZahlungsRegelExtrakosten.extraKostenAufAlleZahlungenAufteilen)
                {
                    // Rule "spread extra costs over all payments": units are divided in place, and
                    // each row is recomputed before the table is used for every instalment.
                    extraKostenPreis = HelperClassStreamHelper.getExtraKostenBruttoSumme(dtExtraKosten) / Zahlung;
                    foreach (DataRow temp in dtExtraKosten.Rows)
                    {
                        string helpValue = temp["AnzahlEinheiten"].ToString();
                        var helpCount = Convert.ToDecimal(helpValue, CultureInfo.CurrentCulture);
                        // Example: 3 units over 2 instalments become 1.5 units per row.
                        temp["AnzahlEinheiten"] = helpCount / Zahlung;
                        HelperClassStreamHelper.getCalculatedDataRowExtrakosten(temp);
                    }
                    for (int i = 0; i < Zahlung; i++)
                    {
                        // The same table reference is added for every instalment, not a copy, so
                        // all entries point to one object.
                        dtExtraKostenCol.Add(dtExtraKosten);


                    }

                }
            }
            else
            {

                // This branch covers a single payment, and also several payments when both tables
                // are empty. The lists then hold one entry each, which the index fallback further
                // down relies on.
                dtExtraKostenCol.Add(dtExtraKosten);
                baseRabattkarten.Add(dtRabattkartenTabelle.Copy());
            }

            // Several instalments with immediate due dates (or zero lead days) take their dates
            // from dtAusfuehrung. When that table is missing or has fewer rows than instalments, a
            // message is shown and nothing is saved.
            if (Zahlung > 1 && (K3.classes.publicProperties.Instance().PropertiesClass.FaelligkeitSofort || Convert.ToInt32(K3.classes.publicProperties.Instance().PropertiesClass.BankeinzugEinmalzahlungTageImVorraus) == 0) && (dtAusfuehrung == null || dtAusfuehrung.Rows.Count < Zahlung))
            {
                XtraMessageBox.Show(window, TranslationStrings.TLS_AnzahlZahlungsterminepruefen);
                return;
            }

            // firstRun is false only during the first pass (it is set to true after that pass), so
            // only the first instalment receives the full base amount.
            bool firstRun = false;
            for (int i = 0; i < Zahlung; i++)
            {
                tblCashTermine dataCash = new tblCashTermine();

                dataCash.AnzahlZahlungen = Zahlung;
                // The instalment number is zero-based, so the third instalment stores 2.
                dataCash.zahlungsNummerTeilzahlung = i;


                dataCash.CreatorCashTermin = login_helper.GetUser;

                dataCash.Auszahlung = isAuszahlung;



                dataCash.isProcessedCashTermine = false;

                // Under the part-payment grouping rule each instalment gets its own group number.
                // Example: base 500 with 3 instalments gives 500, 501 and 502. Otherwise all
                // instalments share the base number.
                if (K3.classes.publicProperties.Instance().PropertiesClass.RegelZurTeilzahlungsErzeugung == KursOrganizer.CProperties.teilzahlungsRegelRechnungsnummerErzeugung.teilzahlungNeuenGrupierungsspeicher)
                    dataCash.GroupForSummaryInt = MehrfachbuchungCashNummer + i;
                else
                    dataCash.GroupForSummaryInt = MehrfachbuchungCashNummer;

                dataCash.dateCreateCashTermine = DateTime.Now;



                // With a single payment, the due date is FromDate minus the lead days (passed
                // through validateAusfuehrungstermin) when lead days apply and due dates are not
                // immediate. Otherwise it is today.
                if (Zahlung == 1)
                {
                    int VorziehFaelligkeit = 0;

                    if (!K3.classes.publicProperties.Instance().PropertiesClass.FaelligkeitSofort)
                    {
                        if (K3.classes.publicProperties.Instance().PropertiesClass.BankeinzugEinmalzahlungTageImVorraus != 0)
                            VorziehFaelligkeit = Convert.ToInt32(K3.classes.publicProperties.Instance().PropertiesClass.BankeinzugEinmalzahlungTageImVorraus);
                    }

                    if (VorziehFaelligkeit != 0)
                        dataCash.Ausfuehrungstermin = validateAusfuehrungstermin(tarifReferenz.FromDate.AddDays(-1 * VorziehFaelligkeit));
                    else
                        dataCash.Ausfuehrungstermin = DateTime.Today;

                }
                else
                {
                    try
                    {
                        DateTime firstDate = DateTime.MinValue;


                        int VorziehFaelligkeit = 0;

                        if (!K3.classes.publicProperties.Instance().PropertiesClass.FaelligkeitSofort)
                        {
                            if (K3.classes.publicProperties.Instance().PropertiesClass.BankeinzugEinmalzahlungTageImVorraus != 0)
                                VorziehFaelligkeit = Convert.ToInt32(K3.classes.publicProperties.Instance().PropertiesClass.BankeinzugEinmalzahlungTageImVorraus);
                        }

                        // With lead days, instalment i falls 30*i days after FromDate minus the
                        // lead days. Example: lead 5, i = 2 gives FromDate plus 55 days before
                        // validation. The i == 0 branch is the same formula with i at zero.
                        if (VorziehFaelligkeit != 0)
                        {
                            if (i == 0)
                            {
                                firstDate = validateAusfuehrungstermin(tarifReferenz.FromDate.AddDays(-1 * VorziehFaelligkeit));
                            }
                            else
                            {
                                firstDate = validateAusfuehrungstermin(tarifReferenz.FromDate.AddDays(-1 * VorziehFaelligkeit + i * 30));
                            }

                            dataCash.Ausfuehrungstermin = firstDate;

                        }
                        else
                        {
                            firstDate = DateTime.Today;
                            // Without a lead time, dates come from row i of dtAusfuehrung. If that
                            // table holds an unparsable date, the catch shows a message and
                            // returns. Entries already saved for earlier instalments stay saved.
                            dataCash.Ausfuehrungstermin = Convert.ToDateTime(dtAusfuehrung.Rows[i][0].ToString());


                            // A parsed date in an earlier year than today has its year digits
                            // replaced in the text by the current year. The edited text is written
                            // back into dtAusfuehrung and parsed again.
                            if (dataCash.Ausfuehrungstermin.Year < firstDate.Year)
                            {

                                dtAusfuehrung.Rows[i][0] = dtAusfuehrung.Rows[i][0].ToString().Replace(dataCash.Ausfuehrungstermin.Year.ToString(), firstDate.Year.ToString());

                                dataCash.Ausfuehrungstermin = Convert.ToDateTime(dtAusfuehrung.Rows[i][0].ToString());

                            }

                        }
                    }
                    catch
                    {
                        XtraMessageBox.Show(window, TranslationStrings.TLS_AnzahlZahlungsterminepruefen);
                        return;
                    }
                }

                // Example: EndBetragBrutto 330, base amount 30, 3 instalments, extraKostenPreis 0.
                // The first instalment is 300/3 + 30 = 130 and each later one is 100, so the sum
                // is 330.
                if (firstRun)
                    dataCash.CashBetrag = ((EndBetragBrutto - PreisSockelBetragBruttoNachAuswahl) / Zahlung) - extraKostenPreis;
                else
                    dataCash.CashBetrag = ((EndBetragBrutto - PreisSockelBetragBruttoNachAuswahl) / Zahlung) + PreisSockelBetragBruttoNachAuswahl - extraKostenPreis;


                // The discount is divided evenly: a discount of 15 over 3 instalments stores 5 on
                // each.
                dataCash.Rabatt = Rabatt / Zahlung;

                if (Bareinnahme == false)
                {
                    tblKonto tkonto;
                    // A different orderer means that orderer's first bank account is copied. If
                    // loading it or indexing [0] throws, a message is shown and the entry is still
                    // saved without bank data.
                    if (BestellerID != null && !(BestellerID == teil))
                    {
                        //Bestellerkonto nutzen

                        try
                        {
                            BestellerID.TeilnehmerBank.Load();
                            tkonto = BestellerID.TeilnehmerBank[0];
                            dataCash.Bank = tkonto.Bank;
                            dataCash.Blz = tkonto.Blz;
                            dataCash.Konto = tkonto.Konto;
                            dataCash.KontoInhaber = tkonto.KontoInhaber;
                            dataCash.Ort = tkonto.Ort;
                            dataCash.IBANKunde = tkonto.IBANCode;
                            dataCash.BICKunde = tkonto.BICCode;
                        }
                        catch
                        {
                            XtraMessageBox.Show(window, TranslationStrings.TLS_Kontodatenpruefen);
                        }

                        // The customer number in the first booking note is either ZusatzID or
                        // TNID, depending on the SetzenDerKundennummer setting.
                        if (KursOrganizer.CProperties.Instance.SetzenDerKundennummer == KursOrganizer.CProperties.Kundennummersetzen.Zusatznummer)
                            dataCash.Buchungsvermerk1 = "KDNR " + BestellerID.ZusatzID;
                        else
                            dataCash.Buchungsvermerk1 = "KDNR " + BestellerID.TNID.ToString();

                        // The counter in the note uses the zero-based i, so the second of three
                        // instalments reads "(1/3)".
                        dataCash.Buchungsvermerk2 = "BNr " + tarifReferenz.AutoIDNMTeilnehmerTarife + " (" + i + "/" + Zahlung + ")";
                        dataCash.Barzahlung = false;
                    }
                    else
                    {
                        // Without a different orderer, externesKonto is used when
                        // boolNutzeExternesKonto is set. The customer number still comes from
                        // BestellerID.
                        if (boolNutzeExternesKonto)
                        {
                            tkonto = externesKonto;
                            dataCash.Bank = tkonto.Bank;
                            dataCash.Blz = tkonto.Blz;
                            dataCash.Konto = tkonto.Konto;
                            dataCash.KontoInhaber = tkonto.KontoInhaber;
                            dataCash.Ort = tkonto.Ort;
                            dataCash.BICKunde = tkonto.BICCode;
                            dataCash.IBANKunde = tkonto.IBANCode;

                            if (KursOrganizer.CProperties.Instance.SetzenDerKundennummer == KursOrganizer.CProperties.Kundennummersetzen.Zusatznummer)
                                dataCash.Buchungsvermerk1 = "KDNR " + BestellerID.ZusatzID;
                            else
                                dataCash.Buchungsvermerk1 = "KDNR " + BestellerID.TNID.ToString();

                            dataCash.Buchungsvermerk2 = "BNr " + tarifReferenz.AutoIDNMTeilnehmerTarife + " (" + i + "/" + Zahlung + ")";
                            dataCash.Barzahlung = false;
                        }
                        else
                        {
                            //Kontonutzen

                            tarifReferenz.RefToTeilnehmer.TeilnehmerBank.Load();
                            // Falls back to the participant's own first account. With no account a
                            // message is shown, and the entry is saved with empty bank fields.
                            if (tarifReferenz.RefToTeilnehmer.TeilnehmerBank.Count > 0)
                            {
                                tkonto = tarifReferenz.RefToTeilnehmer.TeilnehmerBank[0];
                                dataCash.Bank = tkonto.Bank;
                                dataCash.Blz = tkonto.Blz;
                                dataCash.Konto = tkonto.Konto;
                                dataCash.KontoInhaber = tkonto.KontoInhaber;
                                dataCash.Ort = tkonto.Ort;
                                dataCash.IBANKunde = tkonto.IBANCode;
                                dataCash.BICKunde = tkonto.BICCode;
                            }
                            else
                                XtraMessageBox.Show(window, TranslationStrings.TLS_Kontodatenpruefen);

                            if (KursOrganizer.CProperties.Instance.SetzenDerKundennummer == KursOrganizer.CProperties.Kundennummersetzen.Zusatznummer)
                                dataCash.Buchungsvermerk1 = "KDNR " + tarifReferenz.RefToTeilnehmer.ZusatzID;
                            else
                                dataCash.Buchungsvermerk1 = "KDNR " + tarifReferenz.RefToTeilnehmer.TNID.ToString();

                            dataCash.Buchungsvermerk2 = "BNr " + tarifReferenz.AutoIDNMTeilnehmerTarife + " (" + i + "/" + Zahlung + ")";

                            dataCash.Barzahlung = false;
                        }
                    }
                }
                else
                {
                    //Barzahlung
                    dataCash.Barzahlung = true;

                    // BareinnahmeBestaetigt lets only one cash instalment per call be marked as
                    // received now, processed and manually documented. Later cash instalments stay
                    // open.
                    if (BarGeldErhalten & BareinnahmeBestaetigt == false)
                    {
                        BareinnahmeBestaetigt = true;
                        dataCash.bezahltAm = DateTime.Now;
                        dataCash.paymentManuallyDocumented = true;
                        dataCash.isProcessedCashTermine = true;
                        dataCash.processedSpecialESR = true;
                        dataCash.ProcessIDCashTermine = "manuell - Kasse";
                    }


                    dataCash.Buchungsvermerk1 = "Barzahlung";
                }


                dataCash.OriginalNetto = EndBetragNetto;

                dataCash.ReferenzTeilnehmerTarif = tarifReferenz;

                if (dataCash.Rabatt != 0)
                    dataCash.RabattText = addRabattText;


                dataCash.AnzeigeString = HelperClassStreamHelper.txtPreisAnzeige;

                dataCash.Mahnstufe = 0;

                dataCash.RabattText = addRabattText;

                //Sockelbetrag erfassen.

                if (i == 0)
                {
                    // The base amount's net value and its description are stored only on the first
                    // instalment. The net is computed from the gross with the special-contribution
                    // tax rate.
                    dataCash.SockelBetragNetto = KursOrganizer.classes.BruttoNetto.getCalculatedNettoValue(PreisSockelBetragBruttoNachAuswahl,
                        UmsatzSteuerSatzSonderBeitrag,
                        K3.classes.publicProperties.Instance().PropertiesClass);
                    dataCash.SockelBetragText = PreisSockelBetragBeschreibung;
                }


                // Tax rates and the tax amount (EndBetragEnthalteneUST) are stored in full on
                // every instalment, not divided by Zahlung.
                dataCash.UmsatzSteuerHauptbetrag = UmsatzSteuerSatz;
                dataCash.UmsatzSteuerSockelBetrag = UmsatzSteuerSatzSonderBeitrag;
                dataCash.UmsatzsteuerWertWaehrung = EndBetragEnthalteneUST;



                // The invoice-group rule (any count), and the part-payment rule with one payment,
                // store the undivided copies taken before the split. Only the part-payment rule
                // with several payments stores per-instalment tables. Under any other rule value,
                // both fields are left unset.
                if (K3.classes.publicProperties.Instance().PropertiesClass.RegelZurTeilzahlungsErzeugung == KursOrganizer.CProperties.teilzahlungsRegelRechnungsnummerErzeugung.rechnungNeuenGrupierungsspeicher && Zahlung == 1)
                {
                    dataCash.ExtraKostenTabelle = HelperClassStreamHelper.getStringFromTabelle(temporaryextrCosts);
                    dataCash.RabattkartenSpeicher = HelperClassStreamHelper.getStringFromTabelle(dtHelperTable);
                }
                else if (K3.classes.publicProperties.Instance().PropertiesClass.RegelZurTeilzahlungsErzeugung == KursOrganizer.CProperties.teilzahlungsRegelRechnungsnummerErzeugung.rechnungNeuenGrupierungsspeicher && Zahlung > 1)
                {
                    dataCash.ExtraKostenTabelle = HelperClassStreamHelper.getStringFromTabelle(temporaryextrCosts);
                    dataCash.RabattkartenSpeicher = HelperClassStreamHelper.getStringFromTabelle(dtHelperTable);
                }
                else if (K3.classes.publicProperties.Instance().PropertiesClass.RegelZurTeilzahlungsErzeugung == KursOrganizer.CProperties.teilzahlungsRegelRechnungsnummerErzeugung.teilzahlungNeuenGrupierungsspeicher && Zahlung == 1)
                {
                    dataCash.ExtraKostenTabelle = HelperClassStreamHelper.getStringFromTabelle(temporaryextrCosts);
                    dataCash.RabattkartenSpeicher = HelperClassStreamHelper.getStringFromTabelle(dtHelperTable);
                }
                else if (K3.classes.publicProperties.Instance().PropertiesClass.RegelZurTeilzahlungsErzeugung == KursOrganizer.CProperties.teilzahlungsRegelRechnungsnummerErzeugung.teilzahlungNeuenGrupierungsspeicher && Zahlung > 1)
                {

                    // When fewer per-instalment tables exist than instalments, for example several
                    // payments with empty tables, entry 0 is reused for every instalment.
                    if (i >= dtExtraKostenCol.Count)
                    {
                        dataCash.ExtraKostenTabelle = HelperClassStreamHelper.getStringFromTabelle(dtExtraKostenCol[0]);

                        dataCash.RabattkartenSpeicher = HelperClassStreamHelper.getStringFromTabelle(baseRabattkarten[0]);

                    }
                    else
                    {

                        dataCash.ExtraKostenTabelle = HelperClassStreamHelper.getStringFromTabelle(dtExtraKostenCol[i]);

                        dataCash.RabattkartenSpeicher = HelperClassStreamHelper.getStringFromTabelle(baseRabattkarten[i]);

                    }

                }

                // Every period in the serialized extra-cost text is replaced with a comma before
                // storing.
                if (dataCash.ExtraKostenTabelle != null)
                    dataCash.ExtraKostenTabelle = dataCash.ExtraKostenTabelle.Replace(".", ",");

                firstRun = true;

                // The entry gets the organizer address from main when one is set, and null
                // otherwise.
                if (K3.classes.publicProperties.Instance().PropertiesClass.BWLErlaubeMehrereFirmenKonten == KursOrganizer.CProperties.mehrereKonten.MandantNutztMehrereKontenDirekt | main.VeranstalterAdresse != null)
                {
                    if (main.VeranstalterAdresse != null)
                        dataCash.VeranstalterAdresse = main.VeranstalterAdresse;
                    else
                        dataCash.VeranstalterAdresse = null;
                }
                else
                    dataCash.VeranstalterAdresse = null;





                // The tax detail table is serialized undivided onto every instalment.
                dataCash.UmsatzsteuerDetailBetraege = HelperClassStreamHelper.getStringFromTabelle(dtUmsatzsteuer);

                dataCash.IsGutschrift = false;

                dataCash.inBuchhaltungUebertragen = false;
                dataCash.entwertet = false;
                dataCash.forDeletion = false;

                dataCash.Besteller = BestellerID;


                // Without a selected payment method, the payment type is stored as "Bar".
                if (selectedZahlart != null)
                    dataCash.Zahlart = selectedZahlart.NameDesZahlverfahrens;
                else
                    dataCash.Zahlart = "Bar";

                // The first save comes before the steps below, which depend on the final
                // CashBetrag and save the entry again.
                dataCash.Save();
                // A negative instalment, with the credit mechanism enabled and a configured tariff
                // ID, prompts the user. The question is asked once for each negative instalment.
                if (dataCash.CashBetrag < 0 && publicProperties.Instance().PropertiesClass.nutzeWertguthabenMechanismus && publicProperties.Instance().PropertiesClass.TarifIDWertguthabenMechanismus > 0)
                {
                    if (DevExpress.XtraEditors.XtraMessageBox.Show(window, TranslationStrings.TLS_Rabattkarteerstellen, TranslationStrings.TLS_MessageBoxTitleQ, MessageBoxButtons.YesNo) == DialogResult.Yes)
                    {
                        // When no membership exists for the configured key, nothing is created and
                        // no message is shown.
                        var mit = XpoDefault.Session.GetObjectByKey<tblMitgliedschaft>(publicProperties.Instance().PropertiesClass.TarifIDWertguthabenMechanismus);
                        if (mit != null)
                        {
                            var tempTarif = new tblTarifeTeilnehmer();
                            // The credit value is the negated instalment amount. Example:
                            // CashBetrag -25 gives a discount card worth 25.
                            tempTarif.abweichenderRabattkartenwert = dataCash.CashBetrag * -1;
                            tempTarif.Anmeldeart = "automatische Erzeugung";
                            tempTarif.Besteller = tarifReferenz.RefToTeilnehmer;
                            tempTarif.Buchungsvermerk = "Wertguthaben Store";
                            tempTarif.CountDatesLeft = 1;
                            tempTarif.CustomerLanguage = tarifReferenz.CustomerLanguage;
                            tempTarif.dateCreate = DateTime.Now;
                            tempTarif.Expired = false;
                            tempTarif.FromDate = DateTime.Today;
                            tempTarif.GutscheinCode = HelperClassStreamHelper.getGuid();
                            tempTarif.RabattCard = true;
                            tempTarif.RabattKartentext = "wertguthaben";
                            tempTarif.RabattText = "wertguthaben";
                            tempTarif.RefIDToTarif = mit;
                            tempTarif.RefToTeilnehmer = tarifReferenz.RefToTeilnehmer;
                            tempTarif.repGuid = HelperClassStreamHelper.getGuid();
                            // The credit runs from today for three years, with one remaining date
                            // and a new GUID as its voucher code.
                            tempTarif.ToDate = DateTime.Today.AddYears(3);
                            tempTarif.Save();

                            if (globaleWerte.Instance().nutzeReplikation)
                            {
                                HelperClassStreamHelper.setReplikationsEintraege(replikationsStatus.propClass.tarifbuchung, replikationsStatus.repStatus.saveAndMafInsert, tempTarif.repGuid, null);
                            }
                        }
                    }
                }
                //Falls Pauschalversteuerung genutzt wird die Ust neu berechnen
                if (K3.classes.publicProperties.Instance().PropertiesClass.NutzePauschaleVersteuerungsberechnung == KursOrganizer.CProperties.pauschalVersteuerung.nutzepauschalisierung)
                {
                    // With flat-rate taxation the price fields are recalculated. Two or more
                    // instalments use the multi-part option with the instalment count, and the
                    // entry is saved again.
                    if (Zahlung >= 2)
                        K3Daten.streamHelperCalculations.calculatePreis(dataCash, K3Daten.streamHelperCalculations.teilbuchungsoption.mehrereTeilbuchungen, Zahlung);
                    else
                        streamHelperCalculations.calculatePreis(dataCash);

                    dataCash.Save();
                }


               
                if (publicProperties.Instance().PropertiesClass.nutzeESR)
                {
                    try
                    {
                        // The organizer's own account is used for the ESR reference only when all
                        // three settings (multiple accounts direct, multiple organizer addresses,
                        // organizer account from the address book) are active.
                        if (publicProperties.Instance().PropertiesClass.BWLErlaubeMehrereFirmenKonten == KursOrganizer.CProperties.mehrereKonten.MandantNutztMehrereKontenDirekt && publicProperties.Instance().PropertiesClass.BWLMandantenVeranstalterAdressen == KursOrganizer.CProperties.mehrerVeranstalterAdressen.mandantNutztMehrereVeranstalterAdressen && publicProperties.Instance().PropertiesClass.BWLNutzeVeranstalterKontoAusAdressbuch == KursOrganizer.CProperties.nutzeVeranstalterKonto.nutzeKonto)
                        {
                            tblTeilnehmer veranstalter = dbLookUp.getTeilnehmerByID(main.VeranstalterAdresseID);
                            // If the organizer record is missing or has no bank account, the
                            // company account number is used instead.
                            if(veranstalter != null && veranstalter.TeilnehmerBank.Count > 0)
                            {
                                dataCash.ESRKontoInformation = streamHelperESR.ESREigeneReferenznummer(veranstalter.TeilnehmerBank[0].Konto.ToString(), K3.classes.publicProperties.Instance().PropertiesClass.AbrechnungInWaehrung, true);
                                // The currency is stored as the numeric value of the
                                // AbrechnungInWaehrung enum, written as text.
                                dataCash.Waehrung = ((int)publicProperties.Instance().PropertiesClass.AbrechnungInWaehrung).ToString();
                                // This resets processedSpecialESR, overriding the true set above
                                // for cash marked as received.
                                dataCash.processedSpecialESR = false;
                                dataCash.Save();
                            }
                            else
                            {
                                dataCash.ESRKontoInformation = streamHelperESR.ESREigeneReferenznummer(publicProperties.Instance().PropertiesClass.KontonummerDesUnternehmens.ToString(), K3.classes.publicProperties.Instance().PropertiesClass.AbrechnungInWaehrung, true);
                                dataCash.Waehrung = ((int)publicProperties.Instance().PropertiesClass.AbrechnungInWaehrung).ToString();
                                dataCash.processedSpecialESR = false;
                                dataCash.Save();
                            }
                        }
                        else
                        {
                            dataCash.ESRKontoInformation = streamHelperESR.ESREigeneReferenznummer(K3.classes.publicProperties.Instance().PropertiesClass.KontonummerDesUnternehmens.ToString(), K3.classes.publicProperties.Instance().PropertiesClass.AbrechnungInWaehrung, true);
                            dataCash.Waehrung = ((int)publicProperties.Instance().PropertiesClass.AbrechnungInWaehrung).ToString();
                            dataCash.processedSpecialESR = false;
                            dataCash.Save();
                        }
                    }
                    catch
                    {
                        // An ESR failure shows a message but does not stop the loop. The entry
                        // stays saved without the ESR data.
                        XtraMessageBox.Show(window, TranslationStrings.TLS_SpeichernESRCodesFehler);
                    }
                }

                if (globaleWerte.Instance().nutzeReplikation)
                {
                    // A new replication GUID is set after the ESR save and is persisted by the
                    // save below.
                    dataCash.repGuid = HelperClassStreamHelper.getGuid();

                    HelperClassStreamHelper.setReplikationsEintraege(replikationsStatus.propClass.Zahlungstermine, replikationsStatus.repStatus.saveAndMafInsert, dataCash.repGuid, null);

                    dataCash.Save();
                }

                // Called after all saves, for every instalment.
                setSEPADates(dataCash);

                // The saved entry is added to the loaded cash list, and a wrapper filled from it
                // is added to the wrapper list.
                Data.CashLoaders.Instance().xpCashTermine.Add(dataCash);
                K3Daten.Data.cashTermineWrapper temp = new K3Daten.Data.cashTermineWrapper();
                K3Daten.Data.CashLoaders.copyCashTerminToWrapper(temp, dataCash);
                K3Daten.Data.CashLoaders.Instance().cashWrapperList.Add(temp);


            }


        }



        /// <summary>
        /// Kept apart from AnzahlKurseinheitenOriginal, which the price properties below use for
        /// proration.
        /// </summary>
        public static int OrignialAnzahlKurseinheiten { get; set; }

        public static kursTeilBuchungsModus Teilbuchungsmodus
        {
            get { return _Teilbuchungsmodus; }
            set { _Teilbuchungsmodus = value; }
        }


        static bool buchungMitSpätererRechnungslegung = false;

        public static bool BuchungMitSpätererRechnungslegung
        {
            get { return BookingMethods.buchungMitSpätererRechnungslegung; }
            set { BookingMethods.buchungMitSpätererRechnungslegung = value; }
        }





        /// <summary>
        /// Neue Bestimmungen zum Terminwechsel nach dem 01.01. Für Verträge mit bestehenden Mitgliedschaften gelten die bereits vereinbarten Bedingungen, für neue Kunden gelten diese.
        /// </summary>
        public static K3Daten.BookingMethods.eindeutigeTarifeJahreswechsel ModusJahresWechselEindeutigeTarife
        {
            get { return _ModusJahresWechselEindeutigeTarife; }
            set { _ModusJahresWechselEindeutigeTarife = value; }
        }


        public static bool PeridenWechselAktivieren
        {
            get { return _PeridenWechselAktivieren; }
            set { _PeridenWechselAktivieren = value; }
        }



        public static bool _noDates { get; set; } = false;


        /// <summary>
        /// When true, ZahlungsstromBuchen marks the first cash instalment as paid at call time.
        /// </summary>
        public static bool BarGeldErhalten
        {
            get { return _BarGeldErhalten; }
            set { _BarGeldErhalten = value; }
        }


        public static DateTime PeriodenwechselTermin
        {
            get { return _PeriodenwechselTermin; }
            set { _PeriodenwechselTermin = value; }
        }

        public static tblMitgliedschaft BuchungsIDMitgliedschaft { get; set; }





        /// <summary>
        /// Mehrfachbuchung durch Expertenmenü aktiviert.
        /// </summary>
        public static bool MehrfachBuchungTeilnehmer
        {
            get { return _MehrfachBuchungTeilnehmer; }
            set { _MehrfachBuchungTeilnehmer = value; }
        }



        /// <summary>
        /// Used together with the two group numbers below when several participants are booked in
        /// one run.
        /// </summary>
        public static int MehrfachBuchungLaufendeNummer { get; set; }
        //Syncronnummern für Gruppenbuchung

        public static int MehrfachbuchungRechungsGruppenNummer { get; set; }

        /// <summary>
        /// Base group number for the entries. Under the part-payment grouping rule, instalment i
        /// adds i to it.
        /// </summary>
        public static int MehrfachbuchungCashNummer
        { get; set; }


        public static bool istPsychologischerPreis { get; set; }

        public static decimal PsychologischerPreisBrutto { get; set; }
        static decimal _PsychologischerPreisNetto;

        /// <summary>
        /// Automatisch errechnet...
        /// </summary>
        public static decimal PsychologischerPreisNetto
        {
            get { return _PsychologischerPreisNetto; }
            // The assigned value is ignored. The setter always stores the net computed from
            // PsychologischerPreisBrutto and UmsatzSteuerSatz, so set the gross price and tax rate
            // first, then assign any value here.
            set { _PsychologischerPreisNetto = KursOrganizer.classes.BruttoNetto.getCalculatedNettoValue(PsychologischerPreisBrutto, UmsatzSteuerSatz, K3.classes.publicProperties.Instance().PropertiesClass); }
        }

        static decimal _PsychologischePreisDifferenz;
        public static decimal PsychologischePreisDifferenz
        {
            get { return _PsychologischePreisDifferenz; }
            set
            {
                // The assigned value is overwritten at once. The stored difference is always
                // PreisBrutto minus PsychologischerPreisBrutto. Example: 119.00 and 99.00 give
                // 20.00 whatever was assigned.
                _PsychologischePreisDifferenz = value;
                _PsychologischePreisDifferenz = PreisBrutto - PsychologischerPreisBrutto;
            }
        }

        public static decimal UmsatzSteuerSatzReduzierterHauptBetrag { get; set; }




        public static DateTime ersterKursTag { get; set; }


        /// <summary>
        /// Mehrfachbuchung aktiv.
        /// </summary>
        public static bool mehrfachBuchung { get { return _MehrfachBuchung; } set { _MehrfachBuchung = value; } }



        public static bool isMehrfachBuchung { get; set; } = false;

        /// <summary>
        /// Speicher für die Umsatzsteuer
        /// </summary>
        public static decimal UmsatzSteuerSatz { get; set; }

        public static decimal UmsatzSteuerSatzSonderBeitrag { get; set; }

        /// <summary>
        /// Speicher für Preis nach vorheriger Berechnung des Preises
        /// </summary>

        public static decimal PreisEinzelStundenNetto { get; set; }
        public static decimal PreisEinzelStundeNettoReduziert { get; set; }

        static decimal _PreisNetto;

        /// <summary>
        /// Automatisch errechnet...
        /// </summary>
        public static decimal PreisNetto
        {
            get
            {
                // Only course-defined bookings are adjusted. Any other booking returns the stored
                // net unchanged.
                if (DefinedByCourse)
                {
                    if (PreisBasiertAufEinzelStunden)
                    {
                        // Per-hour pricing multiplies the hourly net by the adjusted unit count,
                        // unless the setting is "always charge the full amount". In that case it
                        // multiplies by the full unit count.
                        if (K3.classes.publicProperties.Instance().PropertiesClass.kursbuchungPreisAnpassungSpaeteinstieg != KursOrganizer.CProperties.kursPreisAnpassungBeiSpaeteinstieg.immerKomplettenBetragBerechnen)
                            return PreisEinzelStundenNetto * AnzahlKursEinheitenPreisAnpassung;
                        else
                            return PreisEinzelStundenNetto * AnzahlKurseinheiten;

                    }
                    else
                    {

                        if (K3.classes.publicProperties.Instance().PropertiesClass.kursbuchungPreisAnpassungSpaeteinstieg == KursOrganizer.CProperties.kursPreisAnpassungBeiSpaeteinstieg.immerKomplettenBetragBerechnen)
                            return _PreisNetto;
                        else
                        {
                            // Prorates the stored net by adjusted over original units, multiplying
                            // first to keep precision. Example: 200 net, 6 of 10 units gives 120.
                            // AnzahlKurseinheitenOriginal must not be zero, since decimal division
                            // by zero throws.
                            return _PreisNetto * AnzahlKursEinheitenPreisAnpassung / AnzahlKurseinheitenOriginal;
                        }
                    }
                }
                else
                    return _PreisNetto;

            }
            set { _PreisNetto = value; }
        }


        public static decimal PreisBrutto
        {
            // Computed on every read from the current PreisNetto and UmsatzSteuerSatz, so it
            // follows later changes to either.
            get { return KursOrganizer.classes.BruttoNetto.getCalculatedBruttoValue(PreisNetto, UmsatzSteuerSatz, K3.classes.publicProperties.Instance().PropertiesClass); }

        }

        static decimal _PreisNettoReduzierterBetrag;

        public static decimal PreisNettoReduzierterBetrag
        {
            get
            {
                // Same proration as PreisNetto, applied to the reduced net and the reduced hourly
                // rate.
                if (DefinedByCourse)
                {
                    if (PreisBasiertAufEinzelStunden)
                    {
                        if (K3.classes.publicProperties.Instance().PropertiesClass.kursbuchungPreisAnpassungSpaeteinstieg != KursOrganizer.CProperties.kursPreisAnpassungBeiSpaeteinstieg.immerKomplettenBetragBerechnen)
                            return PreisEinzelStundeNettoReduziert * AnzahlKursEinheitenPreisAnpassung;
                        else
                            return PreisEinzelStundeNettoReduziert * AnzahlKurseinheiten;

                    }
                    else
                    {
                        if (K3.classes.publicProperties.Instance().PropertiesClass.kursbuchungPreisAnpassungSpaeteinstieg == KursOrganizer.CProperties.kursPreisAnpassungBeiSpaeteinstieg.immerKomplettenBetragBerechnen)
                            return _PreisNettoReduzierterBetrag;
                        else
                            return _PreisNettoReduzierterBetrag * AnzahlKursEinheitenPreisAnpassung / AnzahlKurseinheitenOriginal;
                    }
                }
                else
                    return _PreisNettoReduzierterBetrag;

            }
            set { _PreisNettoReduzierterBetrag = value; }
        }
        public static decimal PreisReduzierterBetragBrutto
        {
            // Uses the reduced main-amount tax rate, not UmsatzSteuerSatz.
            get { return KursOrganizer.classes.BruttoNetto.getCalculatedBruttoValue(PreisNettoReduzierterBetrag, UmsatzSteuerSatzReduzierterHauptBetrag, K3.classes.publicProperties.Instance().PropertiesClass); }

        }



        /// <summary>
        /// Ermittelt, ob ein kursabhängiger Preis vorliegt (Einzelstundenbuchung, Preiskalkulation auf Basis von Blöcken, etc...
        /// </summary>
        public static bool PreisBasiertAufEinzelStunden { get; set; } = false;





        /// <summary>
        /// Held separately. ZahlungsstromBuchen works from the extra-cost table instead.
        /// </summary>
        public static decimal ExtraKostenGesamtBrutto
        {
            get { return _ExtraKostenGesamtBrutto; }
            set { _ExtraKostenGesamtBrutto = value; }
        }


        public static decimal ExtraKostenGesamtNetto
        {
            get { return _ExtraKostenGesamtNetto; }
            set { _ExtraKostenGesamtNetto = value; }
        }


    


   


        /// <summary>
        /// Written as RabattText onto every instalment entry.
        /// </summary>
        public static String addRabattText
        {
            get { return faddRabattText; }
            set { faddRabattText = value; }
        }


        public static decimal gewaehlterPreis
        {
            get { return p; }
            // Rounds with Math.Round's default midpoint-to-even rule, so 10.125 is stored as 10.12
            // and 10.135 as 10.14.
            set { p = Math.Round(value , 2); }
        }

        public static int IDMitgliedschaft { get; set; }

        public static bool zahlungsstromBuchen { get; set; }

        public static DataTable Teminliste { get; set; }

        /// <summary>
        /// Falls von Anmeldung aus gebucht wird (setzt boolTarifeCheckedEventAutohandling)
        /// </summary>
        public static bool DefinedByCourse { get; set; } = false;

        /// <summary>
        /// When true, ZahlungsstromBuchen returns at its first line without creating anything.
        /// </summary>
        public static bool BereitsAbgerechnet { get; set; } = false;

     

        /// <summary>
        /// ZahlungsstromBuchen divides this amount evenly across the instalments.
        /// </summary>
        public static decimal Rabatt { get; set; }

        public static decimal RabattFix { get; set; }


        public static Boolean boolRabattFix
        {
            get { return fboolRabattFix; }
            set { fboolRabattFix = value; }
        }

        //Preis und Preisverhältnis


        public static string PreisSockelBetragBeschreibung
        {
            get { return _PreisSockelBetragBeschreibung; }
            set { _PreisSockelBetragBeschreibung = value; }
        }

        public static decimal PreisSockelBetrag { get; set; }

        public static decimal PreisSockelBetragNettoNachAuswahl { get; set; }

        /// <summary>
        /// Gross base amount, derived on read from the net PreisSockelBetrag using the
        /// special-contribution tax rate.
        /// </summary>
        public static decimal PreisSockelBetragBrutto { get { return KursOrganizer.classes.BruttoNetto.getCalculatedBruttoValue(PreisSockelBetrag, UmsatzSteuerSatzSonderBeitrag, K3.classes.publicProperties.Instance().PropertiesClass); } }

        public static decimal PreisSockelBetragReduziertBrutto { 
            // Same calculation for the reduced base amount.
            get { return KursOrganizer.classes.BruttoNetto.getCalculatedBruttoValue(PreisSockelBetragReduziert, UmsatzSteuerSatzSonderBeitrag, K3.classes.publicProperties.Instance().PropertiesClass); } 
        }

        public static decimal PreisSockelBetragReduziert { get; set; }

        /// <summary>
        /// Added in full to the first instalment only. It is also subtracted from EndBetragBrutto
        /// before the remainder is divided.
        /// </summary>
        public static decimal PreisSockelBetragBruttoNachAuswahl { get; set; }

        /// <summary>
        /// Ist derzeit nicht verwendet
        /// </summary>
        public static Boolean PreisNutzeSonderBetrag { get; set; }

        

       

        /// <summary>
        /// Shared static field, replaced on every getCurVal call.
        /// </summary>
        public static System.Globalization.RegionInfo ri;

        public static String getCurVal(decimal Preis)
        {

        
            // Built from the current thread culture's LCID. The RegionInfo constructor throws for
            // a neutral culture.
            ri = new System.Globalization.RegionInfo(Thread.CurrentThread.CurrentCulture.LCID);

            // Formats with two decimals in the current culture, followed by the ISO currency code.
            // Example: under a German culture, 12.5 becomes "12,50 EUR".
            string val = String.Format("{0:F2}", (Preis)) + " " + ri.ISOCurrencySymbol;
            return val;
        }

        public static String Buchungstext { get; set; }

        public static tblTarifeTeilnehmer VerrechnungsID { get; set; }
        /// <summary>
        /// Selects the cash branch in ZahlungsstromBuchen. When false, bank data is copied from the
        /// orderer, the external account or the participant.
        /// </summary>
        public static Boolean Bareinnahme { get; set; }

        public static String Buchungsart { get; set; }
        public static String Zahlungsmethode { get; set; }


        public static bool boolZahlungsmethodeExternDefiniert { get; set; } = false;


        /// <summary>
        /// Ist der TNID des Buchers identisch mit dem Teilnehmer
        /// </summary>
        public static Boolean boolNutzeExternesKonto { get; set; }

        /// <summary>
        /// Read by ZahlungsstromBuchen when boolNutzeExternesKonto is true and no different orderer
        /// is set, so it must be non-null in that case.
        /// </summary>
        public static tblKonto externesKonto { get; set; }

        /// <summary>
        /// Hat ein Bucher aus Sicht des Teilnehmer, der gebucht werden soll, verschiedene Konten, nutze diese Klasse
        /// </summary>
        public static tblTeilnehmer BestellerID { get; set; }

        /// <summary>
        /// Ist der TNID des Buchers identisch mit dem Teilnehmer
        /// </summary>
        public static Boolean boolNutzeExterneBestellerID { get; set; }


        /// <summary>
        /// Cashtermin zwecks Neuerstellung oder Gutschrifterstellung nach Neuerstellung, der Cashtermin ist der gesamte Buchungsvorgang eines Vertrages.
        /// </summary>
        public static tblCashTermine SelectedCashTermineForRedoInvoicing { get; set; }



        /// <summary>
        /// Mehrere Elemente auf einmal buchen.(Gruppenbuchung)
        /// </summary>
        public static bool MultipleBuchungen { get { return fmultipleBuchungen; } set { fmultipleBuchungen = value; } }


        /// <summary>
        /// Timelinehelper möchte hiermit seinen Timelinebeginn an das Formular übergeben, damit der alte Preis errechnet wird bzw. eingefroren wird
        /// </summary>
        public static DateTime getStartDate { get; set; }

        /// <summary>
        /// Created when the class is first initialized, in the unit of work returned by
        /// getActUnitOfWork at that moment. Later assignments replace it.
        /// </summary>
        static K3Daten.tblMitgliedschaft fMit = new K3Daten.tblMitgliedschaft(K3Daten.Data.sessionHelper.getActUnitOfWork());
        public static K3Daten.tblMitgliedschaft Mit
        {
            get { return fMit; }
            set { fMit = value; }
        }


    }





}
