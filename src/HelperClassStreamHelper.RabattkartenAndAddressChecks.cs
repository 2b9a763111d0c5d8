using DevExpress.Xpo;
using DevExpress.Data.Filtering;
using KursOrganizer;
using KursOrganizer.classes;
using K3;
using K3.classes;
using Login;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using static Datenbank.Classes.backupAssistentHelper;
using System.Globalization;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Views.Grid;
using K3CommonControlsLibrary;
using DevExpress.XtraGrid.Columns;
using Datenbank.Classes;
using CompleteLoginVertrieb;
using K3.Translations;
using KursVerfuegbarkeit;
using Newtonsoft.Json;
using WebService;
using constants;
using Datenbank;
using System.Runtime.Remoting.Contexts;
using System.Net.NetworkInformation;
using static System.Collections.Specialized.BitVector32;
using K3_ML;

namespace K3Daten
{
    public partial class HelperClassStreamHelper
    {
       
        /// <summary>
        /// Returns one row per discount use, built in three ways: one row for each stored card
        /// entry in a cash entry's RabattkartenSpeicher, one row for each cash entry with a
        /// positive Rabatt, and one row for each participant tariff flagged RabattCard. Rows based
        /// on cash entries are marked as settled and carry amounts, while rows based on tariffs
        /// carry zero amounts and take their settlement flags from the tariff.
        /// </summary>
        public static DataTable dtMapAktivierteRabattkarten()
        {
            // The invariant locale keeps the table's string comparison, sorting and filtering
            // independent of the culture of the machine that runs it.
            DataTable dataTable = new DataTable() { Locale = CultureInfo.InvariantCulture };
            // The table is new at this point, so this check always passes and the block defines
            // the layout exactly once.
            if (!dataTable.Columns.Contains("DisplayName"))
            {
                // Column order is a contract, because the rows below write by index: 0
                // DisplayName, 1 Rabattname, 2 and 3 course name and group, 4 to 6 settlement
                // flags, 7 gross, 8 net, 9 VAT difference, 10 VirtuellerBetrag, 11 Rabattkarte, 12
                // age, 13 gender, 14 KursOrtID, 15 KursORtDetailsID. Inserting or reordering a
                // column shifts every one of these writes.
                dataTable.Columns.Add("DisplayName", typeof(string));
                dataTable.Columns.Add("Rabattname", typeof(string));
                dataTable.Columns.Add("VerrechnetMitKursName", typeof(string));
                dataTable.Columns.Add("VerrechnetMitKursGruppe", typeof(string));
                dataTable.Columns.Add("Verrechnet", typeof(bool));
                dataTable.Columns.Add("nochOffen", typeof(bool));
                dataTable.Columns.Add("ohneVerrechnungAbgelaufen", typeof(bool));
                dataTable.Columns.Add("Bruttobetrag", typeof(decimal));
                dataTable.Columns.Add("NettoBetrag", typeof(decimal));
                dataTable.Columns.Add("EnfalleneUST", typeof(decimal));
                dataTable.Columns.Add("VirtuellerBetrag", typeof(decimal));
                dataTable.Columns.Add("Rabattkarte", typeof(bool));
                dataTable.Columns.Add("Kundenalter", typeof(int));
                dataTable.Columns.Add("Geschlecht", typeof(string));
                // KursOrtID (index 14) is filled only by the tariff rows, with 0; rows based on
                // cash entries leave it DBNull. This method never fills Kursort or Kursraum.
                dataTable.Columns.Add("KursOrtID", typeof(int));
                dataTable.Columns.Add("KursORtDetailsID", typeof(int));
                dataTable.Columns.Add("Kursort", typeof(string));
                dataTable.Columns.Add("Kursraum", typeof(string));
                dataTable.Columns.Add("Anzahl", typeof(int));
                dataTable.Columns.Add("DatumEinloesung", typeof(DateTime));
            }
            // The collection has no criteria, so it loads all cash entries; the filtering is done
            // in the loop.
            using (XPCollection<tblCashTermine> tblCash = new XPCollection<tblCashTermine>())
            {

                foreach (tblCashTermine cash in tblCash)
                {
                    // Only entries that are not credit notes, not voided and at Mahnstufe 0 are
                    // counted as redeemed discounts.
                    if (!cash.IsGutschrift && !cash.entwertet && cash.Mahnstufe == 0)
                    {
                        // The parsed card table is read by position: column 0 is the card name and
                        // column 1 is the gross amount as text.
                        DataTable dtRabattkarten = getRabattkartenFromString(cash.RabattkartenSpeicher);
                        // An entry without a tariff or without a course is skipped completely,
                        // including its Rabatt, because course name and group are needed for every
                        // cash row.
                        if (cash.ReferenzTeilnehmerTarif != null)
                        {
                            tblKursTimelineMainEntry kurs = cash.ReferenzTeilnehmerTarif.GuidIDFromCourse;
                            if (kurs != null)
                            {
                                if (dtRabattkarten.Rows.Count > 0)
                                {
                                    foreach (DataRow row in dtRabattkarten.Rows)
                                    {
                                        // Card entries with an empty amount column produce no row.
                                        if (!string.IsNullOrEmpty(row[1].ToString()))
                                        {
                                            DataRow newRow = dataTable.NewRow();
                                            newRow[0] = cash.ReferenzTeilnehmerTarif.RefToTeilnehmer.DisplayName;
                                            newRow[1] = row[0].ToString();
                                            newRow[2] = kurs.DisplayedKursName;
                                            newRow[3] = kurs.KursIDReftblKursPool.Kursgruppe;
                                            // Rows based on cash entries are always written as
                                            // settled: Verrechnet true, nochOffen false and
                                            // ohneVerrechnungAbgelaufen false.
                                            newRow[4] = true;
                                            newRow[5] = false;
                                            newRow[6] = false;
                                            // The amount text is parsed with the invariant culture
                                            // after turning a decimal comma into a point, so
                                            // "12,50" becomes "12.50" and then 12.50m.
                                            newRow[7] = Convert.ToDecimal(row[1].ToString().Replace(",", "."), CultureInfo.InvariantCulture);
                                            // The net value comes from
                                            // BruttoNetto.getCalculatedNettoValue, using the main
                                            // VAT rate of the cash entry and the global
                                            // properties; the same value is computed again below
                                            // to get the VAT difference.
                                            newRow[8] = BruttoNetto.getCalculatedNettoValue(Convert.ToDecimal(row[1].ToString().Replace(",", "."), CultureInfo.InvariantCulture), cash.UmsatzSteuerHauptbetrag, K3.classes.publicProperties.Instance().PropertiesClass);
                                            decimal bruttowert = 0;
                                            bruttowert = Convert.ToDecimal(row[1].ToString().Replace(",", "."), CultureInfo.InvariantCulture);

                                            // Ermittlung von Nettowert zu Bruttowert anhand der MwSt. Hauptkategorie
                                            decimal nettowert = BruttoNetto.getCalculatedNettoValue(bruttowert, cash.UmsatzSteuerHauptbetrag, K3.classes.publicProperties.Instance().PropertiesClass);

                                            // Ermittlung der Differenz des Betrages -> entfallende MwSt. die für Steuerpflichtige gestrichen wird
                                            decimal entfallendeUST = bruttowert - nettowert;
                                            // The stored VAT difference is gross minus net. For
                                            // example, if a gross of 12.00 returns a net of 10.00,
                                            // then 2.00 is stored.
                                            newRow[9] = entfallendeUST;
                                            // VirtuellerBetrag is 0 in every row this method
                                            // writes.
                                            newRow[10] = 0;

                                            // Rabattkarte is true for rows that come from the card
                                            // store; the Rabatt row below sets it to false.
                                            newRow[11] = true;

                                            newRow[12] = Convert.ToInt32(cash.ReferenzTeilnehmerTarif.RefToTeilnehmer.AktuellesAlter);
                                            newRow[13] = cash.ReferenzTeilnehmerTarif.RefToTeilnehmer.Gender;
                                            // Index 15 is KursORtDetailsID, taken from the
                                            // location-details ID of the course room.
                                            newRow[15] = kurs.KursRaumID.IDtblStandortDetails;
                                            //Ab der Rabattgeschichte wird the Anzahl gebraucht. Die Anzahl stellt auf 1 ein, weil immer nur eine Rabattkarte genutzt wird. Mehre Rabattkarten verlängern den Kurs
                                            newRow["Anzahl"] = 1;
                                            //Datum der Einlösung ist angelehnt an die Erstellung der Cashbeträge. Eine andere, genauere Datenbasis steht nicht zur Verfügung. Angabe ist DATETIME.
                                            newRow["DatumEinloesung"] = cash.dateCreateCashTermine;
                                            dataTable.Rows.Add(newRow);
                                        }
                                    }
                                }

                                // A positive Rabatt on the same cash entry adds one more row,
                                // separate from the card rows, named by RabattText.
                                if (cash.Rabatt > 0)
                                {
                                    DataRow newRow = dataTable.NewRow();
                                    newRow[0] = cash.ReferenzTeilnehmerTarif.RefToTeilnehmer.DisplayName;
                                    newRow[1] = cash.RabattText;
                                    newRow[2] = kurs.DisplayedKursName;
                                    newRow[3] = kurs.KursIDReftblKursPool.Kursgruppe;
                                    newRow[4] = true;
                                    newRow[5] = false;
                                    newRow[6] = false;
                                    // Rabatt is used as a number directly, so no comma handling is
                                    // needed here.
                                    newRow[7] = Convert.ToDecimal(cash.Rabatt, CultureInfo.InvariantCulture);
                                    newRow[8] = BruttoNetto.getCalculatedNettoValue(cash.Rabatt, cash.UmsatzSteuerHauptbetrag, K3.classes.publicProperties.Instance().PropertiesClass);
                                    decimal bruttowert = 0;
                                    bruttowert = Convert.ToDecimal(cash.Rabatt, CultureInfo.InvariantCulture);

                                    // Ermittlung von Nettowert zu Bruttowert anhand der MwSt. Hauptkategorie
                                    decimal nettowert = BruttoNetto.getCalculatedNettoValue(cash.Rabatt, cash.UmsatzSteuerHauptbetrag, K3.classes.publicProperties.Instance().PropertiesClass);

                                    // Ermittlung der Differenz des Betrages -> entfallende MwSt. die für Steuerpflichtige gestrichen wird
                                    decimal entfallendeUST = bruttowert - nettowert;

                                    newRow[9] = entfallendeUST;
                                    newRow[10] = 0;
                                    // False here separates plain discounts from card redemptions
                                    // in the Rabattkarte column.
                                    newRow[11] = false;

                                    newRow[12] = Convert.ToInt32(cash.ReferenzTeilnehmerTarif.RefToTeilnehmer.AktuellesAlter);
                                    newRow[13] = cash.ReferenzTeilnehmerTarif.RefToTeilnehmer.Gender;
                                    newRow[15] = kurs.KursRaumID.IDtblStandortDetails;
                                    newRow["Anzahl"] = 1;
                                    newRow["DatumEinloesung"] = cash.dateCreateCashTermine;
                                    dataTable.Rows.Add(newRow);
                                }
                            }
                        }
                    }
                }
            }

            // This pass reads the card tariffs themselves; the RabattCard filter is applied in the
            // database query.
            using (XPCollection<tblTarifeTeilnehmer> tblTarif = new XPCollection<tblTarifeTeilnehmer>())
            {
                var filter = CriteriaOperator.Parse("RabattCard = true");
                tblTarif.Criteria = filter;
                foreach (tblTarifeTeilnehmer tarif in tblTarif)
                {
                    DataRow newRow = dataTable.NewRow();
                    newRow[0] = tarif.RefToTeilnehmer.DisplayName;
                    newRow[1] = tarif.RefIDToTarif.Description;
                    if (tarif.RefIDToTarif.Description.Contains("durch")) Console.WriteLine(tarif.AutoIDNMTeilnehmerTarife.ToString());
                    // Tariff rows have no course, so fixed placeholder texts fill the course name
                    // and group columns.
                    newRow[2] = "kein Kurs";
                    newRow[3] = "keine Gruppe";
                    // Verrechnet mirrors ZurVerrechnungGenutzt and nochOffen is its inverse;
                    // ohneVerrechnungAbgelaufen is true only for a tariff that expired unused. For
                    // example, Expired true with ZurVerrechnungGenutzt false gives false, true,
                    // true.
                    newRow[4] = tarif.ZurVerrechnungGenutzt;
                    if (tarif.ZurVerrechnungGenutzt) newRow[5] = false;
                    else newRow[5] = true;
                    if (tarif.Expired && !tarif.ZurVerrechnungGenutzt) newRow[6] = true;
                    else newRow[6] = false;

                    // Fictive values für die Ermittlung der entfallenden USt.
                    newRow[7] = 0;
                    newRow[8] = 0;
                    newRow[9] = 0;
                    newRow[10] = 0;
                    newRow[11] = true;
                    newRow[12] = Convert.ToInt32(tarif.RefToTeilnehmer.AktuellesAlter);
                    newRow[13] = tarif.RefToTeilnehmer.Gender;
                    // Both location IDs are 0 here because a tariff row has no course location.
                    newRow[14] = 0;
                    newRow[15] = 0;
                    newRow["Anzahl"] = 1;
                    // DateTime.MinValue marks an unknown redemption date, unlike the cash rows,
                    // which use the creation date of the cash entry.
                    newRow["DatumEinloesung"] = DateTime.MinValue;
                    dataTable.Rows.Add(newRow);
                }
            }
            // Rows from cash entries come first, followed by the card tariff rows.
            return dataTable;
        }

        /// <summary>
        /// Voids cash entries when the two amounts match, or when they differ and the original's
        /// tariff has no order left that is not canceled. In either case an original already
        /// processed (processedSpecialESR or isProcessedCashTermine) is voided alone; otherwise
        /// both entries are voided. Example: both at 80.00 with the original unprocessed, so both
        /// are voided; original 80.00 and comparer 60.00 with one open order, so nothing changes.
        /// </summary>
        public static void CompareAndDoProcessingOfProductInvoicings(tblCashTermine original, tblCashTermine comparer)
        {
            bool compared = false;
            if (original.CashBetrag == comparer.CashBetrag)
            {
                compared = true;
                // When this test fails, processedSpecialESR is already false, so the else-if
                // always holds and both entries are voided.
                if (original.processedSpecialESR || original.isProcessedCashTermine) 
                {
                    original.entwertet = true;  
                }
                else if (original.processedSpecialESR == false)
                {
                    original.entwertet = true;
                    comparer.entwertet = true;  
                }
                // Both entries are saved, even when only the original was changed.
                original.Save();
                comparer.Save();
            }
            // compared is still false only when the amounts differ.
            if (compared == false)
            {
                // A count of zero means that every order linked to the tariff is canceled, or that
                // the tariff has no orders.
                if (original.ReferenzTeilnehmerTarif.ReferenceOrderToTarif.Where(x => x.OrderAlreadyCanceled == false).Count() == 0)
                {
                    {
                        if (original.processedSpecialESR || original.isProcessedCashTermine) { original.entwertet = true; }
                        else if (original.processedSpecialESR == false) { original.entwertet = true; comparer.entwertet = true; }
                        original.Save();
                        comparer.Save();
                    }
                }
            }
        }

        /// <summary>
        /// For each expired tariff billed against the given tariff, clears Expired, appends a
        /// reactivation note, optionally writes a replication entry and saves the tariff. It then
        /// books the participant onto the later dates of every course collected so far. The order
        /// matters: a course ID has to be in guidIDList before its dates can be added.
        /// </summary>
        public static void kursbuchungZuVertragWiederherstellen(tblTarifeTeilnehmer tarif)
        {
            XPQuery<tblTarifeTeilnehmer> allTarifeTeilnehmers = new XPQuery<tblTarifeTeilnehmer>(DevExpress.Xpo.XpoDefault.Session);
            // The marker condition tests the Buchungsvermerk of the tariff passed in, not of each
            // row, so it either lets all rows through or none.
            var allTarifeID = from c in allTarifeTeilnehmers
                              where c.VerrechnungsID == tarif && c.Expired == true && tarif.Buchungsvermerk.Contains("StartEntwertung + 26.08.2013")
                              select c;
            var guidIDList = new List<Guid>();
            foreach (var item in allTarifeID)
            {
                // reloadTarif is called on each item before any field of that item is changed.
                reloadTarif(item);
                // Course IDs are kept distinct, and the list keeps growing across iterations of
                // this loop.
                if (!guidIDList.Contains(item.GuidIDFromCourse.GuidKursID)) guidIDList.Add(item.GuidIDFromCourse.GuidKursID);
                item.Expired = false;
                // The note is appended to the existing text and adds the AutoID of the passed
                // tariff, the logged-in user and the current time.
                item.Buchungsvermerk = string.Format("{0} Reaktivierung durch Vertragsverlängerung: {1} durch {2} am: {3}", item.Buchungsvermerk,
                    tarif.AutoIDNMTeilnehmerTarife,
                    Datenbank.Login.frm_login.Instance().User, DateTime.Now);
                // When replication is on, a replication entry for the edited tariff is registered
                // under the item's existing repGuid before the save.
                if (globaleWerte.Instance().nutzeReplikation)
                {
                    setReplikationsEintraege(replikationsStatus.propClass.tblTarifeTeilnehmer_Bearbeiten,
                                             replikationsStatus.repStatus.zuLoeschen, item.repGuid, null);
                }
                item.Save();
                // The booking query is built inside the item loop from the growing guidIDList, so
                // courses found for earlier items are examined again on later iterations. The
                // check against the participant's existing booking rows below skips dates that
                // already have a row.
                var max = new XPQuery<tblNMKurseTeilnehmer>(DevExpress.Xpo.XpoDefault.Session);
                var allKurse = from c in max
                               where guidIDList.Contains(c.GuidIDKurs) && c.RefIDtblTeilnehmer.TNID == tarif.RefToTeilnehmer.TNID
                               select c;
                // If the participant has no booking rows in these courses, there is no anchor date
                // and nothing is added.
                if (allKurse.Count() > 0)
                {
                    // In each course, the participant's latest booked date is the anchor. Only
                    // course dates after it are added.
                    foreach (var kursGruppe in allKurse.ToList().GroupBy(x => x.GuidIDKurs))
                    {
                    // The anchor is the participant's booking with the latest StartTime in this
                    // course; its billing fields are copied into the new bookings.
                    var rtt = kursGruppe.MaxBy(x => x.RefIDtblKursTimeline.StartTime);
                    var kursTimelines = new XPQuery<tblKursTimeline>(DevExpress.Xpo.XpoDefault.Session);
                    var allTimelines = from c in kursTimelines
                                       where c.GuidKursID.GuidKursID == rtt.GuidIDKurs
                                       select c;
                    foreach (var rtTim in allTimelines)
                    {
                        // The date part of the candidate is compared with the full timestamp of
                        // the anchor. If the anchor starts at 10:00, a date at 18:00 on the same
                        // day has a date part of midnight, which is not later, so it is skipped;
                        // dates on the next day are added.
                        if (rtTim.StartTime.Date > rtt.RefIDtblKursTimeline.StartTime)
                        {
                            bool add = true;
                            // A date is skipped if any of the participant's booking rows in these
                            // courses already points at this timeline entry.
                            foreach (var all in allKurse)
                            {
                                if (all.RefIDtblKursTimeline == rtTim)
                                {
                                    add = false;
                                    break;
                                }
                            }
                            if (add)
                            {
                                // The new booking is a participant booking that is not marked
                                // present and not on the waiting list, stamped with the current
                                // time, and copies VerrechnungsID, billing tariff and participant
                                // from the anchor.
                                var newTimeEntry = new tblNMKurseTeilnehmer()
                                {
                                    Anwesend = false,
                                    Assistent = false,
                                    GuidIDKurs = rtt.GuidIDKurs,
                                    RefIDtblKursTimeline = rtTim,
                                    VerrechnungsID = rtt.VerrechnungsID,
                                    VerrechnungstarifTeilnahme = rtt.VerrechnungstarifTeilnahme,
                                    RefIDtblTeilnehmer = rtt.RefIDtblTeilnehmer,
                                    Teamleiter = false,
                                    Teilnehmer = true,
                                    Unentschlossen = false,
                                    WarteListe = false,
                                    BookingDate = DateTime.Now,
                                    ClosedCase = false
                                };
                                // With replication on, the new row gets a fresh repGuid that is
                                // registered with status zuErstellen before the save.
                                if (globaleWerte.Instance().nutzeReplikation)
                                {
                                    newTimeEntry.repGuid = getGuid();
                                    setReplikationsEintraege(replikationsStatus.propClass.tblNMKurseTeilnehmer_Bearbeiten,
                                                             replikationsStatus.repStatus.zuErstellen, newTimeEntry.repGuid, null);
                                }
                                newTimeEntry.Save();
                            }
                        }
                    }
                    }
                }
            }
        }

        /// <summary>
        /// Compares the first address of two participant records. If both have addresses, an empty
        /// required field in the original shows a message and returns keineDatenVorhanden;
        /// otherwise the trimmed fields are compared. Fallbacks: no original address but a new one
        /// gives adressdatenFehlen, an original address but no new one gives datenIdentisch, and
        /// neither gives adressdatenFehlen.
        /// </summary>
        public static datenStatus checkAdress(tblTeilnehmer teilOriginal, tblTeilnehmer teilNeueDaten, IWin32Window window)
        {
            if (teilOriginal.TeilnehmerAdresse.Count > 0 && teilNeueDaten.TeilnehmerAdresse.Count > 0)
            {
                bool hasDifferences;
                // Only index 0 of each address collection is used; any further addresses are
                // ignored.
                tblAdresse eTarifAdresse = teilOriginal.TeilnehmerAdresse[0];
                tblAdresse eWebanmeldungAdresse = teilNeueDaten.TeilnehmerAdresse[0];

                // Required fields are checked in a fixed order, and only the first empty one is
                // reported. PLZ is not checked here but is still compared below.
                if (string.IsNullOrEmpty(eTarifAdresse.Hausnummer))
                {
                    DevExpress.XtraEditors.XtraMessageBox.Show(window, TranslationStrings.TLS_FehlerHausnummer);
                    return datenStatus.keineDatenVorhanden;
                }
                else if (string.IsNullOrEmpty(eTarifAdresse.Landeskennzeichen))
                {
                    DevExpress.XtraEditors.XtraMessageBox.Show(window, TranslationStrings.TLS_FehlerKennzeichen);
                    return datenStatus.keineDatenVorhanden;
                }
                else if (string.IsNullOrEmpty(eTarifAdresse.Ort))
                {
                    DevExpress.XtraEditors.XtraMessageBox.Show(window, TranslationStrings.TLS_FehlerOrt);
                    return datenStatus.keineDatenVorhanden;
                }
                else if (string.IsNullOrEmpty(eTarifAdresse.Strasse))
                {
                    DevExpress.XtraEditors.XtraMessageBox.Show(window, TranslationStrings.TLS_FehlerStrasse);
                    return datenStatus.keineDatenVorhanden;
                }
                // Both sides are trimmed at the ends and compared case-sensitively, so "12 "
                // equals "12" while "Hauptstr" differs from "hauptstr". This first test sets
                // hasDifferences, and the tests after it can only turn it true.
                if (eTarifAdresse.Hausnummer.Trim() != eWebanmeldungAdresse.Hausnummer.Trim()) hasDifferences = true;
                else hasDifferences = false;
                if (eTarifAdresse.Landeskennzeichen.Trim() != eWebanmeldungAdresse.Landeskennzeichen.Trim()) hasDifferences = true;
                if (eTarifAdresse.Ort.Trim() != eWebanmeldungAdresse.Ort.Trim()) hasDifferences = true;
                if (eTarifAdresse.PLZ.Trim() != eWebanmeldungAdresse.PLZ.Trim()) hasDifferences = true;
                if (eTarifAdresse.Strasse.Trim() != eWebanmeldungAdresse.Strasse.Trim()) hasDifferences = true;
                if (hasDifferences) return datenStatus.datenUnterschiedlich;
                else return datenStatus.datenIdentisch;
            }
            else if (teilOriginal.TeilnehmerAdresse.Count == 0 && teilNeueDaten.TeilnehmerAdresse.Count > 0) return datenStatus.adressdatenFehlen;
            else if (teilOriginal.TeilnehmerAdresse.Count > 0) return datenStatus.datenIdentisch;
            else return datenStatus.adressdatenFehlen;
        }

        /// <summary>
        /// Compares the first stored address with a registration form, and enters the comparison
        /// only when the form has both Strasse and Wohnort. The messages use the texts that ask for
        /// revision. If the stored participant has an address but the form lacks street or Wohnort,
        /// the result is datenIdentisch, and if the participant has no address, it is
        /// adressdatenFehlen.
        /// </summary>
        public static datenStatus checkAdress(tblTeilnehmer teilOriginal, tblAnmeldeformular teilNeueDaten, IWin32Window window)
        {
            if (teilOriginal.TeilnehmerAdresse.Count > 0 && !string.IsNullOrEmpty(teilNeueDaten.Strasse) && !string.IsNullOrEmpty(teilNeueDaten.Wohnort))
            {
                bool hasDifferences;
                tblAdresse eTarifAdresse = teilOriginal.TeilnehmerAdresse[0];
                if (string.IsNullOrEmpty(eTarifAdresse.Hausnummer))
                {
                    DevExpress.XtraEditors.XtraMessageBox.Show(window, TranslationStrings.TLS_FehlerHausnummerueberarbeiten);
                    return datenStatus.keineDatenVorhanden;
                }
                else if (string.IsNullOrEmpty(eTarifAdresse.Landeskennzeichen))
                {
                    DevExpress.XtraEditors.XtraMessageBox.Show(window, TranslationStrings.TLS_FehlerKennzeichenueberarbeiten);
                    return datenStatus.keineDatenVorhanden;
                }
                else if (string.IsNullOrEmpty(eTarifAdresse.Ort))
                {
                    DevExpress.XtraEditors.XtraMessageBox.Show(window, TranslationStrings.TLS_FehlerOrtueberarbeiten);
                    return datenStatus.keineDatenVorhanden;
                }
                else if (string.IsNullOrEmpty(eTarifAdresse.Strasse))
                {
                    DevExpress.XtraEditors.XtraMessageBox.Show(window, TranslationStrings.TLS_FehlerStrasseueberarbeiten);
                    return datenStatus.keineDatenVorhanden;
                }
                if (eTarifAdresse.Hausnummer.Trim() != teilNeueDaten.Hausnummer.Trim()) hasDifferences = true;
                else hasDifferences = false;
                if (!string.IsNullOrEmpty(eTarifAdresse.Landeskennzeichen) && eTarifAdresse.Landeskennzeichen.Trim() != teilNeueDaten.Landeskennzeichen.Trim()) hasDifferences = true;
                // The form's Wohnort is the field compared with the stored Ort.
                if (eTarifAdresse.Ort.Trim() != teilNeueDaten.Wohnort.Trim()) hasDifferences = true;
                if (eTarifAdresse.PLZ.Trim() != teilNeueDaten.PLZ.Trim()) hasDifferences = true;
                if (eTarifAdresse.Strasse.Trim() != teilNeueDaten.Strasse.Trim()) hasDifferences = true;
                if (hasDifferences) return datenStatus.datenUnterschiedlich;
                else return datenStatus.datenIdentisch;
            }
            else if (teilOriginal.TeilnehmerAdresse.Count == 0) return datenStatus.adressdatenFehlen;
            else if (teilOriginal.TeilnehmerAdresse.Count > 0) return datenStatus.datenIdentisch;
            else return datenStatus.adressdatenFehlen;
        }

        /// <summary>
        /// Compares the participant's first bank account with the web registration. The web data
        /// needs Konto, Blz and IBAN to enter the comparison, but BIC is not required there. If no
        /// account is stored, the result is bankDatenFehlen; if the web data lacks one of the three
        /// fields, it is datenIdentisch.
        /// </summary>
        public static datenStatus checkBankAccount(tblTeilnehmer teilOriginal, webanmeldung teilNeueDaten, IWin32Window window)
        {
            if (teilOriginal.TeilnehmerBank.Count > 0 && !string.IsNullOrEmpty(teilNeueDaten.Konto) && !string.IsNullOrEmpty(teilNeueDaten.Blz) && !string.IsNullOrEmpty(teilNeueDaten.IBAN))
            {
                bool hasDifferences = false;
                tblKonto eTarifKonto = teilOriginal.TeilnehmerBank[0];
                // All four stored fields, BICCode included, must be non-empty before anything is
                // compared; the first empty one is reported.
                if (string.IsNullOrEmpty(eTarifKonto.Konto))
                {
                    DevExpress.XtraEditors.XtraMessageBox.Show(window, TranslationStrings.TLS_FehlerKontonummer);
                    return datenStatus.keineDatenVorhanden;
                }
                else if (string.IsNullOrEmpty(eTarifKonto.Blz))
                {
                    DevExpress.XtraEditors.XtraMessageBox.Show(window, TranslationStrings.TLS_FehlerBLZ);
                    return datenStatus.keineDatenVorhanden;
                }
                else if (string.IsNullOrEmpty(eTarifKonto.IBANCode))
                {
                    DevExpress.XtraEditors.XtraMessageBox.Show(window, TranslationStrings.TLS_FehlerIBAN);
                    return datenStatus.keineDatenVorhanden;
                }
                else if (string.IsNullOrEmpty(eTarifKonto.BICCode))
                {
                    DevExpress.XtraEditors.XtraMessageBox.Show(window, TranslationStrings.TLS_FehlerBIC);
                    return datenStatus.keineDatenVorhanden;
                }

                // Any exception during the comparison, such as a null BIC in the web data that the
                // entry test does not cover, returns keineDatenVorhanden instead of a comparison
                // result.
                try
                {
                    if (eTarifKonto.Konto.Trim() != teilNeueDaten.Konto.Trim()) hasDifferences = true;
                    if (eTarifKonto.Blz.Trim() != teilNeueDaten.Blz.Trim()) hasDifferences = true;
                    if (eTarifKonto.IBANCode.Trim() != teilNeueDaten.IBAN.Trim()) hasDifferences = true;
                    if (eTarifKonto.BICCode.Trim() != teilNeueDaten.BIC.Trim()) hasDifferences = true;
                }
                catch
                {
                    return datenStatus.keineDatenVorhanden;
                }
                if (hasDifferences) return datenStatus.datenUnterschiedlich;
                else return datenStatus.datenIdentisch;
            }
            else if (teilOriginal.TeilnehmerBank.Count == 0) return datenStatus.bankDatenFehlen;
            else if (teilOriginal.TeilnehmerBank.Count > 0) return datenStatus.datenIdentisch;
            else return datenStatus.bankDatenFehlen;
        }

        /// <summary>
        /// Prüfe Adressdifferenzen zwischen BaseData Teilnehmer adresse und Webanmeldeformular
        /// </summary>
        public static datenStatus checkAdress(tblTeilnehmer teilOriginal, webanmeldung teilNeueDaten, IWin32Window window)
        {
            // Same entry rule and fallbacks as the registration form overload. It also depends on
            // a global setting: when the setting is AFFIRMATIVE, empty stored fields are filled
            // with placeholders and saved, so the comparison always runs instead of stopping at
            // the first empty field.
            if (teilOriginal.TeilnehmerAdresse.Count > 0 && !string.IsNullOrEmpty(teilNeueDaten.Strasse) && !string.IsNullOrEmpty(teilNeueDaten.Wohnort))
            {
                bool hasDifferences;
                tblAdresse eTarifAdresse = teilOriginal.TeilnehmerAdresse[0];

                // With the setting on, each empty field, PLZ included, gets a placeholder and is
                // saved at once, one Save per field. A single message is shown afterwards if any
                // field was filled.
                if (K3.classes.publicProperties.Instance().PropertiesClass.UnvollständigeAdressdatenBeiWebanmeldungenUndVorliegendenDoublettenMitPlatzhalternErsetzen ==
                    CProperties.boolVal.AFFIRMATIVE)
                {
                    bool neededSave = false;
                    if (string.IsNullOrEmpty(eTarifAdresse.Hausnummer))
                    {
                        eTarifAdresse.Hausnummer = "xx";
                        eTarifAdresse.Save();
                        neededSave = true;
                    }
                    if (string.IsNullOrEmpty(eTarifAdresse.Landeskennzeichen))
                    {
                        eTarifAdresse.Landeskennzeichen = "xx";
                        eTarifAdresse.Save();
                        neededSave = true;
                    }
                    if (string.IsNullOrEmpty(eTarifAdresse.Ort))
                    {
                        eTarifAdresse.Ort = "unbekannt";
                        eTarifAdresse.Save();
                        neededSave = true;
                    }
                    if (string.IsNullOrEmpty(eTarifAdresse.Strasse))
                    {
                        eTarifAdresse.Strasse = "unbekannt";
                        eTarifAdresse.Save();
                        neededSave = true;
                    }
                    if (string.IsNullOrEmpty(eTarifAdresse.PLZ))
                    {
                        eTarifAdresse.PLZ = "00000";
                        eTarifAdresse.Save();
                        neededSave = true;
                    }
                    if (neededSave)
                        DevExpress.XtraEditors.XtraMessageBox.Show(window, TranslationStrings.TLS_Adresseeventuellunvollstaendig);
                }
                else
                {
                    // With the setting off, this matches the other overloads: the first empty
                    // required field is reported and keineDatenVorhanden is returned.
                    if (string.IsNullOrEmpty(eTarifAdresse.Hausnummer))
                    {
                        DevExpress.XtraEditors.XtraMessageBox.Show(window, TranslationStrings.TLS_FehlerHausnummerueberarbeiten);
                        return datenStatus.keineDatenVorhanden;
                    }
                    else if (string.IsNullOrEmpty(eTarifAdresse.Landeskennzeichen))
                    {
                        DevExpress.XtraEditors.XtraMessageBox.Show(window, TranslationStrings.TLS_FehlerKennzeichenueberarbeiten);
                        return datenStatus.keineDatenVorhanden;
                    }
                    else if (string.IsNullOrEmpty(eTarifAdresse.Ort))
                    {
                        DevExpress.XtraEditors.XtraMessageBox.Show(window, TranslationStrings.TLS_FehlerOrtueberarbeiten);
                        return datenStatus.keineDatenVorhanden;
                    }
                    else if (string.IsNullOrEmpty(eTarifAdresse.Strasse))
                    {
                        DevExpress.XtraEditors.XtraMessageBox.Show(window, TranslationStrings.TLS_FehlerStrasseueberarbeiten);
                        return datenStatus.keineDatenVorhanden;
                    }
                }

                // Placeholders take part in the comparison. For example, an empty stored
                // Hausnummer becomes "xx", and against a web value of "12" the result is
                // datenUnterschiedlich.
                if (eTarifAdresse.Hausnummer.Trim() != teilNeueDaten.Hausnummer.Trim()) hasDifferences = true;
                else hasDifferences = false;
                // The empty check guards the Trim on the stored country code; the value from the
                // web data is trimmed without a check.
                if (!string.IsNullOrEmpty(eTarifAdresse.Landeskennzeichen) && eTarifAdresse.Landeskennzeichen.Trim() != teilNeueDaten.Landeskennzeichen.Trim()) hasDifferences = true;
                if (eTarifAdresse.Ort.Trim() != teilNeueDaten.Wohnort.Trim()) hasDifferences = true;
                if (eTarifAdresse.PLZ.Trim() != teilNeueDaten.PLZ.Trim()) hasDifferences = true;
                if (eTarifAdresse.Strasse.Trim() != teilNeueDaten.Strasse.Trim()) hasDifferences = true;
                if (hasDifferences)
                {
                    return datenStatus.datenUnterschiedlich;
                }
                else return datenStatus.datenIdentisch;
            }
            else if (teilOriginal.TeilnehmerAdresse.Count == 0) return datenStatus.adressdatenFehlen;
            else if (teilOriginal.TeilnehmerAdresse.Count > 0) return datenStatus.datenIdentisch;
            else return datenStatus.adressdatenFehlen;
        }

        /// <summary>
        /// Compares the first stored address with a contact form, using the same rules as the
        /// registration form overload. The form needs Strasse and Wohnort, and its Wohnort is
        /// compared with the stored Ort.
        /// </summary>
        public static datenStatus checkAdress(tblTeilnehmer teilOriginal, tblKontaktformular teilNeueDaten, IWin32Window window)
        {
            if (teilOriginal.TeilnehmerAdresse.Count > 0 && !string.IsNullOrEmpty(teilNeueDaten.Strasse) && !string.IsNullOrEmpty(teilNeueDaten.Wohnort))
            {
                bool hasDifferences;
                tblAdresse eTarifAdresse = teilOriginal.TeilnehmerAdresse[0];
                if (string.IsNullOrEmpty(eTarifAdresse.Hausnummer))
                {
                    DevExpress.XtraEditors.XtraMessageBox.Show(window, TranslationStrings.TLS_FehlerHausnummerueberarbeiten);
                    return datenStatus.keineDatenVorhanden;
                }
                else if (string.IsNullOrEmpty(eTarifAdresse.Landeskennzeichen))
                {
                    DevExpress.XtraEditors.XtraMessageBox.Show(window, TranslationStrings.TLS_FehlerKennzeichenueberarbeiten);
                    return datenStatus.keineDatenVorhanden;
                }
                else if (string.IsNullOrEmpty(eTarifAdresse.Ort))
                {
                    DevExpress.XtraEditors.XtraMessageBox.Show(window, TranslationStrings.TLS_FehlerOrtueberarbeiten);
                    return datenStatus.keineDatenVorhanden;
                }
                else if (string.IsNullOrEmpty(eTarifAdresse.Strasse))
                {
                    DevExpress.XtraEditors.XtraMessageBox.Show(window, TranslationStrings.TLS_FehlerStrasseueberarbeiten);
                    return datenStatus.keineDatenVorhanden;
                }
                // hasDifferences starts from the house number test, and each later field can only
                // turn it true; any difference gives datenUnterschiedlich.
                if (eTarifAdresse.Hausnummer.Trim() != teilNeueDaten.Hausnummer.Trim()) hasDifferences = true;
                else hasDifferences = false;
                if (!string.IsNullOrEmpty(eTarifAdresse.Landeskennzeichen) && eTarifAdresse.Landeskennzeichen.Trim() != teilNeueDaten.Landeskennzeichen.Trim()) hasDifferences = true;
                if (eTarifAdresse.Ort.Trim() != teilNeueDaten.Wohnort.Trim()) hasDifferences = true;
                if (eTarifAdresse.PLZ.Trim() != teilNeueDaten.PLZ.Trim()) hasDifferences = true;
                if (eTarifAdresse.Strasse.Trim() != teilNeueDaten.Strasse.Trim()) hasDifferences = true;
                if (hasDifferences) return datenStatus.datenUnterschiedlich;
                else return datenStatus.datenIdentisch;
            }
            else if (teilOriginal.TeilnehmerAdresse.Count == 0) return datenStatus.adressdatenFehlen;
            else if (teilOriginal.TeilnehmerAdresse.Count > 0) return datenStatus.datenIdentisch;
            else return datenStatus.adressdatenFehlen;
        }
    }
}
