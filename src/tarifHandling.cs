/*
 * Books and reverses per-visit tariff units for a participant's course date, and builds lists of
 * billing dates. reduceCountTarif and addCountTarif both reload the attendance link from its XPO
 * session and take the tariff stored on the link; only deduction falls back to the first
 * participant tariff whose GuidIDFromCourse matches the course guid. Both then count the
 * participant's attended dates for that course and compare the count with the tariff's unit count.
 * Deduction lowers CountDatesLeft or, after a Yes in a dialog, expires the tariff and deletes
 * unattended dates; addition raises CountDatesLeft again. Each save or delete is preceded by a
 * replication entry when global replication is on. createDate stands apart: it turns a table of
 * date texts without a year into dated rows for a yearly, monthly, two-monthly or quarterly
 * rhythm.
 */
using DevExpress.XtraEditors;
using DevExpress.Xpo;
using DevExpress.Data.Filtering;
using K3Daten;
using Simplified_tennis.Funktionen;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;
using DevExpress.XtraScheduler.iCalendar.Components;
using DevExpress.XtraEditors.Filtering;

namespace K3Daten
{
    /// <summary>
    /// Apart from the two dictionary fields at the end, all members are static, so callers use the
    /// methods without creating an instance.
    /// </summary>
    public class tarifHandling
    {

        /// <summary>
        /// Result of reduceCountTarif. BesuchAbgezogen means one unit was deducted, TarifEntwertet
        /// means the last unit was used and the tariff was expired, and NichtsPassiert covers no
        /// usable tariff or a No answer in the dialog.
        /// </summary>
        public enum buchungsart
        {
            [LocalizedEnumDescription("Besuch Abgezogen")]
            BesuchAbgezogen,
            [LocalizedEnumDescription("Nichts Passiert")]
            NichtsPassiert,
            [LocalizedEnumDescription("Tarif Entwertet")]
            TarifEntwertet
        }
        /// <summary>
        /// Result of addCountTarif. BesuchAddiert means one unit was given back, and
        /// TarifISTEntwertet means attendance already reached the unit count, so only a message was
        /// shown and nothing was saved.
        /// </summary>
        public enum buchungsartAdd
        {
            [LocalizedEnumDescription("Besuch Addiert")]
            BesuchAddiert,
            [LocalizedEnumDescription("Nichts Passiert")]
            NichtsPassiert,
            [LocalizedEnumDescription("Tarif IST Entwertet")]
            TarifISTEntwertet
        }

        // Ausnahme Besuche Reduzieren
        public static tarifHandling.buchungsart reduceCountTarif(tblNMKurseTeilnehmer nmTeil, tblTeilnehmer __teil)
        {

            #region INITIALISIERUNG DER BENÖTIGTEN HELPERS - MUSS BENUTZT WERDEN DA SONST WERTE IM SPEICHER NICHT MEHR VERFÜGBAR SIND

            // nmTeil is reloaded in its own session so that GuidIDKurs and VerrechnungsID below
            // are read from stored values and not from stale in-memory state.
            Session s = nmTeil.Session;

            // OBJEKT AUS SESSION HOLEN!
            s.Reload(nmTeil);

            // OBJEKT AUS NEUE SESSION DA OFFEN
            tblTeilnehmer teil = dbLookUp.getTeilnehmerByID(__teil.TNID);

            // sindErAlleNull marks "no tariff matches this course", and indValutaNull marks "the
            // link has no tariff of its own"; only both together end the method early.
            bool sindErAlleNull = false;
            bool indValutaNull = false;

            // KURSGUID AUS NMKURSETEILNEHMER DEN DES KURS BESUCHS
            Guid thisGuid = nmTeil.GuidIDKurs;

            tblTarifeTeilnehmer optionalTarif = null;

            tblTarifeTeilnehmer verrechnungsTarif = null;

            // TARIF ALLE
            teil.TarifeTeilnehmer.Load();
            // Only tariffs whose GuidIDFromCourse text matches the course guid of this date stay
            // visible in the collection.
            teil.TarifeTeilnehmer.Filter = CriteriaOperator.Parse(string.Format("GuidIDFromCourse like '{0}'", thisGuid));

            if (teil.TarifeTeilnehmer.Count == 0)
            {
                sindErAlleNull = true; // Ist Null SindAlleNull Ist True
            }
            else
            {
                // When several tariffs match the course, the first one in collection order is
                // used.
                optionalTarif = teil.TarifeTeilnehmer[0];
                verrechnungsTarif = optionalTarif;
            }

            // This runs before the link's own tariff is checked, so it receives the course tariff,
            // or null when none matched.
            HelperClassStreamHelper.reloadTarif(verrechnungsTarif);


            // TARIF VERRECHNUNG
            tblTarifeTeilnehmer o_tar = nmTeil.VerrechnungsID;

            if (o_tar == null)
            {
                indValutaNull = true;
            }
            else
            {
                // A tariff already stored on the link takes precedence over the one found through
                // the course guid.
                verrechnungsTarif = o_tar;
            }

            #endregion


            if (sindErAlleNull && indValutaNull)
            {
                return tarifHandling.buchungsart.NichtsPassiert;
            }

            // Tariffs whose definition does not bill single events are left untouched.
            if (verrechnungsTarif.RefIDToTarif.PaymentForSingleEvents == false)
            {
                return tarifHandling.buchungsart.NichtsPassiert;
            }

            int anzahlEinheiten = verrechnungsTarif.RefIDToTarif.CountSingleEvents;

            // Attendance is counted only over this participant's dates for the same course.
            teil.KursTermineDesTeilnehmers.Filter = CriteriaOperator.Parse(string.Format("GuidIDKurs like '{0}'", thisGuid));

            // Reload when already loaded, otherwise load, so the count below reflects the stored
            // Anwesend flags.
            if (teil.KursTermineDesTeilnehmers.IsLoaded)
            {
                teil.KursTermineDesTeilnehmers.Reload();
            }
            else
            {
                teil.KursTermineDesTeilnehmers.Load();
            }

            int anwesendeCount = 0;

            #region DIE ANWESENDEN ZÄHLEN DIE ANZAHL DER BESUCHTEN KURSE

            foreach (var __item in teil.KursTermineDesTeilnehmers)
            {
                if (__item.Anwesend)
                {
                    anwesendeCount++;
                }
            }


            #endregion

            // The +1 counts the visit being booked now. Example: 10 units with 8 attended gives 9
            // < 10, so one unit is deducted; with 9 attended, 10 is not below 10, so the expiry
            // dialog follows.
            if ((anwesendeCount + 1) < anzahlEinheiten)
            {
                // No lower bound is enforced here; the value is simply decremented.
                verrechnungsTarif.CountDatesLeft = verrechnungsTarif.CountDatesLeft - 1;
                // The replication entry is written before Save, keyed by the object's repGuid; the
                // same pattern repeats for every save and delete below.
                if (globaleWerte.Instance().nutzeReplikation)
                {
                    HelperClassStreamHelper.setReplikationsEintraege(replikationsStatus.propClass.TarifeTeilnehmer, replikationsStatus.repStatus.PropChange, verrechnungsTarif.repGuid);
                }
                verrechnungsTarif.Save();
                nmTeil.Anwesend = true;
                // An existing link to a tariff is kept. Only an empty link is filled, which here
                // means verrechnungsTarif is the course tariff.
                if (nmTeil.VerrechnungsID == null)
                {
                    nmTeil.VerrechnungsID = verrechnungsTarif.VerrechnungsID;
                }
                nmTeil.mitTarifVerrechnet = true;
                if (globaleWerte.Instance().nutzeReplikation)
                {
                    HelperClassStreamHelper.setReplikationsEintraege(replikationsStatus.propClass.NMKurseTeilnehmer, replikationsStatus.repStatus.PropChange, nmTeil.repGuid);
                }
                nmTeil.Save();
                return tarifHandling.buchungsart.BesuchAbgezogen;

            }
            else if ((anwesendeCount + 1) >= anzahlEinheiten)
            {
                // Yes expires the tariff. No falls through to the final return with nothing saved.
                DialogResult result = XtraMessageBox.Show(string.Format(TranslationStrings.TLS_KeineweiterenBesuchezulaessig, teil.DisplayName), TranslationStrings.TLS_MessageBoxTitleQ, MessageBoxButtons.YesNo);

                if (result == DialogResult.Yes)
                {
                    verrechnungsTarif.CountDatesLeft = 0;
                    verrechnungsTarif.Expired = true;

                    // The history is read as a list, extended with a cancellation entry, and
                    // written back through setContractHistory.
                    ContracthistoryList histList = verrechnungsTarif.getContractHistory(verrechnungsTarif.ContractHistory);
                    Contracthistory histObj = new Contracthistory
                    {
                        vertragStart = verrechnungsTarif.FromDate,
                        vertragEnde = verrechnungsTarif.ToDate,
                        isKuendigung = true,
                        letzteKuendigungDurch = "Letzte Einheit genutzt" + login_helper.GetUser,
                        letzteWiederaufnahmeDurch = string.Empty,
                        verlaengertDurch = string.Empty
                    };
                    histList.Data.Add(histObj);
                    verrechnungsTarif.setContractHistory(histList);

                    if (globaleWerte.Instance().nutzeReplikation)
                    {
                        HelperClassStreamHelper.setReplikationsEintraege(replikationsStatus.propClass.TarifeTeilnehmer, replikationsStatus.repStatus.PropChange, verrechnungsTarif.repGuid);
                    }
                    verrechnungsTarif.Save();
                    nmTeil.Anwesend = true;
                    // Unlike the deduction branch, the link is always overwritten with the
                    // tariff's VerrechnungsID here.
                    nmTeil.VerrechnungsID = verrechnungsTarif.VerrechnungsID;
                    nmTeil.mitTarifVerrechnet = true;
                    if (globaleWerte.Instance().nutzeReplikation)
                    {
                        HelperClassStreamHelper.setReplikationsEintraege(replikationsStatus.propClass.NMKurseTeilnehmer, replikationsStatus.repStatus.PropChange, nmTeil.repGuid);
                    }
                    nmTeil.Save();

                    // Walking from the end keeps the indices of unvisited items valid if a deleted
                    // object drops out of the collection.
                    for (int i = teil.KursTermineDesTeilnehmers.Count; i > 0; i--)
                    {
                        tblNMKurseTeilnehmer n_tnd = teil.KursTermineDesTeilnehmers[i - 1];
                        if (!n_tnd.Anwesend)
                        {
                            // Unattended dates with no absence reason, or a reason longer than two
                            // characters, are deleted. Reasons of one or two characters keep the
                            // date.
                            if (n_tnd.AbwesenheitsGrund != null)
                            {
                                if (n_tnd.AbwesenheitsGrund.Length > 2)
                                {
                                    if (globaleWerte.Instance().nutzeReplikation)
                                    {
                                        HelperClassStreamHelper.setReplikationsEintraege(replikationsStatus.propClass.NMKurseTeilnehmer, replikationsStatus.repStatus.Delete, n_tnd.repGuid);
                                    }
                                    n_tnd.Delete();
                                }
                            }
                            else
                            {
                                if (globaleWerte.Instance().nutzeReplikation)
                                {
                                    HelperClassStreamHelper.setReplikationsEintraege(replikationsStatus.propClass.NMKurseTeilnehmer, replikationsStatus.repStatus.Delete, n_tnd.repGuid);
                                }
                                n_tnd.Delete();
                            }
                        }
                    }
                    return tarifHandling.buchungsart.TarifEntwertet;
                }
            }
            // Reached only after a No in the dialog, because the else-if covers every count the
            // first branch leaves.
            return tarifHandling.buchungsart.NichtsPassiert;
        }

        // Ausnahme Besuche Hinzufügen
        public static tarifHandling.buchungsartAdd addCountTarif(tblNMKurseTeilnehmer nmTeil, tblTeilnehmer _teil)
        {
            #region INITIALISIERUNG DER BENÖTIGTEN HELPERS - MUSS BENUTZT WERDEN DA SONST WERTE IM SPEICHER NICHT MEHR VERFÜGBAR SIND

            // Unlike reduceCountTarif, the participant passed in is used directly and is not
            // fetched again by its ID.
            Session session = nmTeil.Session;

            // OBJEKT AUS SESSION HOLEN!
            session.Reload(nmTeil);

            bool sindErAlleNull;
            bool indValutaNull;

            Guid thisGuid = nmTeil.GuidIDKurs;

            _teil.TarifeTeilnehmer.Load();
            _teil.TarifeTeilnehmer.Filter = CriteriaOperator.Parse(string.Format("GuidIDFromCourse like '{0}'", thisGuid));

            if (_teil.TarifeTeilnehmer.Count == 0)
            {
                sindErAlleNull = true;
            }
            else
            {
                sindErAlleNull = false;
            }
            tblTarifeTeilnehmer optionalTarif;
            try
            {
                if (_teil.TarifeTeilnehmer[0] != null)
                {
                    optionalTarif = _teil.TarifeTeilnehmer[0];
                }
            }
            catch { }

            // TARIF VERRECHNUNG
            tblTarifeTeilnehmer o_tar = nmTeil.VerrechnungsID;
            if (o_tar == null)
            {
                indValutaNull = true;
            }
            else
            {
                indValutaNull = false;
            }

            if (sindErAlleNull && indValutaNull)
            {
                return tarifHandling.buchungsartAdd.NichtsPassiert;
            }

            HelperClassStreamHelper.reloadTarif(o_tar);

            // Only the link's own tariff counts here. A course-matched tariff lets the check above
            // pass, but without a link tariff the method still returns NichtsPassiert.
            if (o_tar == null || o_tar.RefIDToTarif.PaymentForSingleEvents == false)
            {
                return tarifHandling.buchungsartAdd.NichtsPassiert;
            }

            int anzahlEinheiten = o_tar.RefIDToTarif.CountSingleEvents;

            _teil.KursTermineDesTeilnehmers.Filter = CriteriaOperator.Parse(string.Format("GuidIDKurs like '{0}'", thisGuid));
            // Plain Load, not the Reload used in reduceCountTarif, so an already loaded collection
            // may keep its current items.
            _teil.KursTermineDesTeilnehmers.Load();

            int anwesendeCount = 0;

            #region DIE ANWESENDEN ZÄHLEN DIE ANZAHL DER BESUCHTEN KURSE

            foreach (var __item in _teil.KursTermineDesTeilnehmers)
            {
                if (__item.Anwesend)
                {
                    anwesendeCount++;
                }
            }


            #endregion
            #endregion
            // No +1 here. Example: 10 units with 7 attended gives 7 < 10, so one unit is returned;
            // with 10 attended, the tariff counts as used up.
            if (anwesendeCount < anzahlEinheiten)
            {
                // No upper bound is enforced; CountDatesLeft is simply incremented.
                o_tar.CountDatesLeft = o_tar.CountDatesLeft + 1;
                if (globaleWerte.Instance().nutzeReplikation)
                {
                    HelperClassStreamHelper.setReplikationsEintraege(replikationsStatus.propClass.TarifeTeilnehmer, replikationsStatus.repStatus.PropChange, o_tar.repGuid);
                }
                o_tar.Save();
                // The date is marked as not attended while mitTarifVerrechnet stays true.
                nmTeil.Anwesend = false;
                nmTeil.mitTarifVerrechnet = true;
                if (globaleWerte.Instance().nutzeReplikation)
                {
                    HelperClassStreamHelper.setReplikationsEintraege(replikationsStatus.propClass.NMKurseTeilnehmer, replikationsStatus.repStatus.PropChange, nmTeil.repGuid);
                }
                nmTeil.Save();
                return tarifHandling.buchungsartAdd.BesuchAddiert;

            }
            else if (anwesendeCount >= anzahlEinheiten)
            {
                // Only informs the user; neither the tariff nor the link is changed.
                XtraMessageBox.Show(string.Format(TranslationStrings.TLS_Tarifistentwertet, _teil.DisplayName));
                return tarifHandling.buchungsartAdd.TarifISTEntwertet;
            }
            return tarifHandling.buchungsartAdd.NichtsPassiert;
        }

        /// <summary>
        /// Returns true with no check.
        /// </summary>
        public static bool checkCountTarif()
        {
            return true;
        }
        /// <summary>
        /// Returns true with no check.
        /// </summary>
        public static bool checkTimeTarif()
        {
            return true;
        }

        /// <summary>
        /// dtTermine holds one row per period of the year in period order, as text without a year.
        /// aktuellerMonat is read as month 1 to 12, and countDates is the number of periods wanted.
        /// </summary>
        public static DataTable createDate(int aktuellerMonat, int countDates, string terminGroup, DataTable dtTermine)
        {
            DataTable dtDates = new DataTable();
            // The result table has a single DateTime column named Date and always starts empty.
            dtDates.Columns.Add("Date", typeof(DateTime));
            switch (terminGroup)
            {
                case "Year":
                    #region FALL JAHR
                    // The yearly rhythm always starts with today's date.
                    DataRow dr1 = dtDates.NewRow();
                    dr1[0] = DateTime.Today;
                    dtDates.Rows.Add(dr1);

                    // At most one of these three ifs matches, so the table holds today plus at
                    // most one more date: row 0 for 2, row 1 for 3, row 2 for 4.
                    if (countDates == 2)
                    {
                        string _result = dtTermine.Rows[0][0].ToString();
                        DataRow dr2 = dtDates.NewRow();
                        // The year is appended to the cell text and the combined string is parsed
                        // with the current culture, so the cell must parse once the year is
                        // appended.
                        dr2[0] = DateTime.Parse(_result + DateTime.Today.Year);
                        dtDates.Rows.Add(dr2);

                    }
                    if (countDates == 3)
                    {
                        string _result = dtTermine.Rows[1][0].ToString();
                        DataRow dr3 = dtDates.NewRow();
                        dr3[0] = DateTime.Parse(_result + DateTime.Today.Year);
                        dtDates.Rows.Add(dr3);

                    }
                    if (countDates == 4)
                    {
                        string _result = dtTermine.Rows[2][0].ToString();
                        DataRow dr4 = dtDates.NewRow();
                        dr4[0] = DateTime.Parse(_result + DateTime.Today.Year);
                        dtDates.Rows.Add(dr4);
                    }
                    #endregion
                    break;
                case "Month":
                    #region FALL MONAT
                    #region ZUERST ERSTES JAHR EINTRÄGE
                    // Months from the current one through December get this year. Example: month 5
                    // takes rows 4 to 11, eight dates.
                    for (int i = aktuellerMonat; i < 13; i++)
                    {
                        string _result = dtTermine.Rows[i - 1][0].ToString();
                        DataRow dr = dtDates.NewRow();
                        dr[0] = DateTime.Parse(_result + DateTime.Today.Year);
                        dtDates.Rows.Add(dr);
                    }
                    #endregion

                    #region ZWEITES JAHR EINTRÄGE
                    // The months before the current one get next year. Example: month 5 takes rows
                    // 0 to 3, for twelve dates in total.
                    for (int i = 0; i < (aktuellerMonat - 1); i++)
                    {
                        string _result = dtTermine.Rows[i][0].ToString();
                        DataRow dr = dtDates.NewRow();
                        dr[0] = DateTime.Parse(_result + (DateTime.Today.Year + 1));
                        dtDates.Rows.Add(dr);
                    }
                    #endregion

                    #region DRITTE JAHR EINTRÄGE
                    // Copies the first twelve dates one year later, so 13 to 23 requested dates
                    // yield 24 rows.
                    if (countDates > 12)
                    {
                        for (int i = 0; i < 12; i++)
                        {
                            string _result = dtDates.Rows[i][0].ToString();
                            DataRow dr = dtDates.NewRow();
                            // A row that fails to convert is still added, with an empty value, and
                            // the message goes to the console.
                            try
                            {
                                dr[0] = Convert.ToDateTime(_result).Date.AddYears(1);
                            }
                            catch (System.Exception ex)
                            {
                                Console.WriteLine(ex.Message);
                            }
                            dtDates.Rows.Add(dr);
                        }
                    }
                    #endregion

                    #region VIERTE JAHR EINTRÄGE
                    // Uses >= unlike the block above, so exactly 24 dates already adds a third run
                    // of twelve, for 36 rows.
                    if (countDates >= 24)
                    {
                        for (int i = 0; i < 12; i++)
                        {
                            string _result = dtDates.Rows[i][0].ToString();
                            DataRow dr = dtDates.NewRow();
                            // This block and the next have no try, so a conversion failure here
                            // leaves the method with an exception.
                            dr[0] = Convert.ToDateTime(_result).Date.AddYears(2);
                            dtDates.Rows.Add(dr);
                        }
                    }
                    #endregion

                    #region FÜNFTE JAHR EINTRÄGE
                    // 36 or more dates adds the last run of twelve, for 48 rows at most.
                    if (countDates >= 36)
                    {
                        for (int i = 0; i < 12; i++)
                        {
                            string _result = dtDates.Rows[i][0].ToString();
                            DataRow dr = dtDates.NewRow();
                            dr[0] = Convert.ToDateTime(_result).Date.AddYears(3);
                            dtDates.Rows.Add(dr);
                        }
                    }
                    #endregion
                    #endregion
                    break;

                case "Quarter":
                    #region FALL QUARTAL
                    #region ZUERST ERSTES JAHR EINTRÄGE
                    // The month becomes its quarter, rounded up. Example: month 5 gives 2, so rows
                    // 1 to 3 get this year and row 0 gets next year.
                    aktuellerMonat = Convert.ToInt32(Math.Ceiling(Convert.ToDecimal(aktuellerMonat) / 3));

                    // There is no try in this loop, so a missing row or unparsable text here
                    // leaves the method with an exception.
                    for (int i = aktuellerMonat; i < 5; i++)
                    {
                        string _result = dtTermine.Rows[i - 1][0].ToString();
                        DataRow dr = dtDates.NewRow();
                        dr[0] = DateTime.Parse(_result + DateTime.Today.Year);
                        dtDates.Rows.Add(dr);
                    }
                    #endregion
                    #region ZWEITES JAHR EINTRÄGE
                    // The quarters before the current one are appended with the next year. A
                    // row that is missing or does not parse is skipped silently.
                    for (int i = 0; i < (aktuellerMonat - 1); i++)
                    {
                        try
                        {
                            string _result = dtTermine.Rows[i][0].ToString();
                            DataRow dr = dtDates.NewRow();
                            dr[0] = DateTime.Parse(_result + (DateTime.Today.Year + 1));
                            dtDates.Rows.Add(dr);
                        }
                        catch { }
                    }
                    #endregion
                    #region DRITTE JAHR EINTRÄGE
                    // Rows are copied from the top of the growing table, one year later. Example:
                    // 6 dates after four base rows copies rows 0 and 1, for six in total.
                    if (countDates > 4)
                    {
                        for (int i = 0; i < countDates - 4; i++)
                        {
                            string _result = dtDates.Rows[i][0].ToString();
                            DataRow dr = dtDates.NewRow();
                            dr[0] = Convert.ToDateTime(_result).Date.AddYears(1);
                            dtDates.Rows.Add(dr);
                        }
                    }
                    #endregion

                    #region VIERTE JAHR EINTRÄGE
                    // Copies the first countDates - 8 rows two years later.
                    if (countDates > 8)
                    {
                        for (int i = 0; i < countDates - 8; i++)
                        {
                            string _result = dtDates.Rows[i][0].ToString();
                            DataRow dr = dtDates.NewRow();
                            dr[0] = Convert.ToDateTime(_result).Date.AddYears(2);
                            dtDates.Rows.Add(dr);
                        }
                    }
                    #endregion

                    #region FÜNFTE JAHR EINTRÄGE
                    // Copies the first countDates - 12 rows three years later.
                    if (countDates > 12)
                    {
                        for (int i = 0; i < countDates - 12; i++)
                        {
                            string _result = dtDates.Rows[i][0].ToString();
                            DataRow dr = dtDates.NewRow();
                            dr[0] = Convert.ToDateTime(_result).Date.AddYears(3);
                            dtDates.Rows.Add(dr);
                        }
                    }
                    #endregion
                    #endregion
                    break;
                case "TwoMonth":
                    #region FALL 2 MONATE
                    #region ZUERST ERSTES JAHR EINTRÄGE
                    // The month is halved and rounded up. Example: month 7 gives 4, so rows 3 to 5
                    // come first and rows 0 to 2 follow in the next year.
                    aktuellerMonat = Convert.ToInt32(Math.Ceiling(Convert.ToDecimal(aktuellerMonat) / 2));

                    // Periods from the current one through the sixth get this year; six rows are
                    // expected in dtTermine.
                    for (int i = aktuellerMonat; i < 7; i++)
                    {
                        string _result = dtTermine.Rows[i - 1][0].ToString();
                        DataRow dr = dtDates.NewRow();
                        dr[0] = DateTime.Parse(_result + DateTime.Today.Year);
                        dtDates.Rows.Add(dr);
                    }
                    #endregion
                    #region ZWEITES JAHR EINTRÄGE
                    // The periods before the current one get next year; failed rows are skipped
                    // silently, as in the quarter case.
                    for (int i = 0; i < (aktuellerMonat - 1); i++)
                    {
                        try
                        {
                            string _result = dtTermine.Rows[i][0].ToString();
                            DataRow dr = dtDates.NewRow();
                            dr[0] = DateTime.Parse(_result + (DateTime.Today.Year + 1));
                            dtDates.Rows.Add(dr);
                        }
                        catch { }
                    }
                    #endregion
                    #region DRITTE JAHR EINTRÄGE
                    // Example: 8 dates after six base rows copies rows 0 and 1 one year later, for
                    // eight in total.
                    if (countDates > 6)
                    {
                        for (int i = 0; i < countDates - 6; i++)
                        {
                            string _result = dtDates.Rows[i][0].ToString();
                            DataRow dr = dtDates.NewRow();
                            dr[0] = Convert.ToDateTime(_result).Date.AddYears(1);
                            dtDates.Rows.Add(dr);
                        }
                    }
                    #endregion

                    #region VIERTE JAHR EINTRÄGE
                    // Copies the first countDates - 12 rows two years later.
                    if (countDates > 12)
                    {
                        for (int i = 0; i < countDates - 12; i++)
                        {
                            string _result = dtDates.Rows[i][0].ToString();
                            DataRow dr = dtDates.NewRow();
                            dr[0] = Convert.ToDateTime(_result).Date.AddYears(2);
                            dtDates.Rows.Add(dr);
                        }
                    }
                    #endregion

                    #region FÜNFTE JAHR EINTRÄGE
                    // Copies the first countDates - 18 rows three years later.
                    if (countDates > 18)
                    {
                        for (int i = 0; i < countDates - 18; i++)
                        {
                            string _result = dtDates.Rows[i][0].ToString();
                            DataRow dr = dtDates.NewRow();
                            dr[0] = Convert.ToDateTime(_result).Date.AddYears(3);
                            dtDates.Rows.Add(dr);
                        }
                    }
                    #endregion
                    #endregion
                    break;

                // Any other terminGroup, null included, returns the table with no rows.
                default:
                    break;
            }

            return dtDates;
        }

        /// <summary>
        /// Instance field created empty with each tarifHandling object, holding decimal values
        /// keyed by an int.
        /// </summary>
        public Dictionary<int, decimal> MitgliedschaftspreiseAufEinzelBasis = new Dictionary<int, decimal>();

        /// <summary>
        /// Like the dictionary above, it is per instance and starts empty.
        /// </summary>
        public Dictionary<int, decimal> KursPreiseAufEinzelStundenBasis = new Dictionary<int, decimal>();

    }
}
