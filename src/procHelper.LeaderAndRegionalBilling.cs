/*
 * Builds the billing data for course leaders, assistants and regional leaders. It fills the shared
 * centralTempDataStore lists and the static nachberechnungen, regulaereAbrechnung,
 * alleAbrechnungstermineDerTeilnehmer and nachberechnungenGebietsleiter collections. The
 * five-argument MapTeamleiterAbrechnung first resets the unbilled leader rows. It then walks the
 * unprocessed participant rows of that leader's courses and sorts each one, using the matching
 * cash date wrapper from CashLoaders, into regular billing, re-billing or the not-billed list.
 * MapGebietsleiterAbrechnung lists the leader rows of a set of subordinate leaders and adds the
 * remaining dates stored on their credit notes, while the two shorter overloads only rebuild
 * AbrechnungsList. Every shared list these methods add items to is cleared earlier in the same
 * method, so a call replaces the previous results.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using DevExpress.Xpo;
using System.Windows.Forms;
using DevExpress.XtraSplashScreen;
using K3Daten.Data;
using DevExpress.XtraEditors;

namespace K3Daten
{
    public static partial class procHelper
    {
        /// <summary>
        /// Prepares one leader's billing for dates starting no later than endTime, while startTime
        /// decides which rows go into the final AbrechnungsList. The wait form sp is shown again
        /// before each long step if it is not visible, and this method never closes it.
        /// </summary>
        public static void MapTeamleiterAbrechnung(Session ses, tblTeilnehmer teil, DateTime endTime, DateTime startTime, SplashScreenManager sp) {

            XPQuery<tblKursPool> kp = new XPQuery<tblKursPool>(ses);

            IEnumerable<tblKursPool> kpOl = (from c in kp select c);

            // Course pool entries keyed by IDKursPool, handed to copyAbrechnungsWrapper at the
            // end; ToDictionary throws if two entries share an ID.
            Dictionary<int, tblKursPool> kpDictionary = kpOl.ToDictionary(x => x.IDKursPool);

            // This is read through the default session rather than ses, and only the first
            // membership marked AsDefinedByCourse is used. If none exists the set stays empty, so
            // the as-defined check in the re-billing branch never matches and the invoice ID is
            // parsed instead.
            XPQuery<tblMitgliedschaft> memberships = new XPQuery<tblMitgliedschaft>(XpoDefault.Session);
            tblMitgliedschaft asDefined = memberships.Where(c => c.AsDefinedByCourse == true).FirstOrDefault();
            List<tblMitgliedschaft> setOfAbgestimmtBetrieb = new List<tblMitgliedschaft>();
            if (asDefined != null)
                setOfAbgestimmtBetrieb.Add(asDefined);


            XPQuery<tblNMKurseTeilnehmer> abrechnungskurseAusstehend = new XPQuery<tblNMKurseTeilnehmer>(ses);
            IQueryable<tblNMKurseTeilnehmer> kursleiterKurse = abrechnungskurseAusstehend.Where(c => (c.Teamleiter == true | c.Assistent == true) && c.RefIDtblTeilnehmer == teil && c.AbrechnungsID == 0);
            // Leader or assistant rows of this participant whose date starts no later than
            // endTime, billed or not. Being an IQueryable, it is run against the database again
            // each time it is enumerated or filtered below.
            IQueryable<tblNMKurseTeilnehmer> kursleiterKurse2 = abrechnungskurseAusstehend.Where(c => (c.Teamleiter == true | c.Assistent == true) && c.RefIDtblTeilnehmer == teil && c.RefIDtblKursTimeline.StartTime <= endTime);

            List<CBasePriceCourseUnit> courseList = new List<CBasePriceCourseUnit>();

            // Distinct course GUIDs of these leader rows; they limit both the occupancy load and
            // the participant query.
            List<Guid> guids = new List<Guid>();
            foreach (var d in kursleiterKurse2)
            {
                if (!guids.Contains(d.GuidIDKurs))
                    guids.Add(d.GuidIDKurs);
            }

            if (!sp.IsSplashFormVisible)
                sp.ShowWaitForm();
            sp.SetWaitFormDescription(TranslationStrings.TLS_Auslastungsliste);
            // Loads the occupancy list for only these courses into the shared store before any
            // billing step.
            centralTempDataStore.Instance().loadAuslastungslist(true, 270, guids);


            // Participant rows of the same courses not yet processed for leader payment. This
            // compares the date part of the start time, while the leader query compares the full
            // timestamp. Example: with endTime at midnight of the 31st, a participant date at
            // 10:00 that day is included here, but its leader row is not, so no leader row is
            // found for it below.
            IQueryable<tblNMKurseTeilnehmer> allMembers = abrechnungskurseAusstehend.Where(c => guids.Contains(c.GuidIDKurs) && c.Teilnehmer == true && c.isProcessedCourseLeaderPayment == false && c.RefIDtblKursTimeline.StartTime.Date <= endTime);

            int candidatesForNextYear = allMembers.Where(c => c.RefIDtblKursTimeline.EndTime < startTime).Count();



            int countNichtAbgerechnetTermine = 0;

            if (!sp.IsSplashFormVisible)
                sp.ShowWaitForm();
            sp.SetWaitFormDescription(TranslationStrings.TLS_Abrechnungsdaten);
            // Resets every still unbilled leader row to zero counts and amounts before counting
            // again, so a repeated run does not add to earlier totals; rows already billed keep
            // their figures.
            foreach (var kurs in kursleiterKurse2)
            {
                Session s = kurs.Session;
                // Reloaded so the AbrechnungsID check uses the stored value rather than a cached
                // one.
                s.Reload(kurs);

                if (kurs.AbrechnungsID == 0) {
                    kurs.billedParticipants = 0;
                    kurs.AbrechnungsbetragKursleiter = 0;
                    kurs.AbrechnungsBetragKursleiterZuschlag = 0;
                    kurs.ProvisionsGebuehr = 0;
                    kurs.Save();
                    // With replication enabled, the reset row is also registered for replication
                    // after it is saved.
                    if (globaleWerte.Instance().nutzeReplikation)
                    {
                        HelperClassStreamHelper.setReplikationsEintraege(replikationsStatus.propClass.tblNMKurseTeilnehmer, replikationsStatus.repStatus.einfuegen, kurs.repGuid, null);
                    }
                }

            }

            // Clears the shared result lists that the loop below fills, so they hold only this
            // run's dates.
            centralTempDataStore.Instance().SonderterminWrapperList.Clear();
            centralTempDataStore.Instance().NichtAbgerechnetList.Clear();
            nachberechnungen.Data.Clear();
            regulaereAbrechnung.Data.Clear();
            alleAbrechnungstermineDerTeilnehmer.Data.Clear();

            // The list of participants with too few dates is only built when it is empty; later
            // runs reuse whatever it already holds.
            if (centralTempDataStore.Instance().listLessDates.Count == 0)
            {
                if (!sp.IsSplashFormVisible)
                    sp.ShowWaitForm();
                sp.SetWaitFormDescription(TranslationStrings.TLS_InitialesLadenbrauchtZeit);
                centralTempDataStore.Instance().findMembersWithLessDates(3);
            }


            if (!sp.IsSplashFormVisible)
                sp.ShowWaitForm();
            sp.SetWaitFormDescription(TranslationStrings.TLS_Abrechnungsdatenaufbereitet);
            XPQuery<tblDebitorenKreditorenManagement> querydk = new XPQuery<tblDebitorenKreditorenManagement>(ses);

            // Debtor and creditor settings keyed by the TNID of the participant they belong to;
            // ToDictionary throws if two records point to the same participant.
            Dictionary<int, tblDebitorenKreditorenManagement> rDictDebitoren = querydk.ToDictionary(x => x.RefTotblTeilnehmerDeKr.TNID);



            // Each participant date is counted for the leader, re-billed, listed as not billed, or
            // dropped when no cash wrapper is found. Participants listed in listLessDates for this
            // course are skipped entirely.
            foreach (var teilnehmerEinzelDatensatz in allMembers) {
                int count = centralTempDataStore.Instance().listLessDates.Where(c => c.TNID == teilnehmerEinzelDatensatz.RefIDtblTeilnehmer.TNID && c.guid == teilnehmerEinzelDatensatz.GuidIDKurs.ToString()).Count();
                if (count == 0)
                {
                    // Matches the leader row by the same timeline date. The Where composes onto
                    // the leader query, so a database query runs for every participant row, and
                    // with several leader rows on one date only one is used.
                    tblNMKurseTeilnehmer KursleiterDatensatz = kursleiterKurse2.Where(c => c.RefIDtblKursTimeline == teilnehmerEinzelDatensatz.RefIDtblKursTimeline).FirstOrDefault();

                    if (KursleiterDatensatz != null) //wieso auch immer der Kursleiter noch vor Erstellung der Endabrechung aus einem Kurs gelöscht wurde!
                    {
                        Session s = KursleiterDatensatz.Session;
                        s.Reload(KursleiterDatensatz);

                        // Leader row not yet billed: a paid date raises billedParticipants, and an
                        // unpaid one goes to the not-billed list.
                        if (KursleiterDatensatz.AbrechnungsID == 0 && !KursleiterDatensatz.InAbrechnungEingetragen) {
                            int RechnungsnummerTeilnehmer = 0;
                            cashTermineWrapper cash = null;
                            // A value that cannot be converted leaves the number at 0, which then
                            // only matches cash wrappers grouped under 0.
                            try { RechnungsnummerTeilnehmer = Convert.ToInt32(teilnehmerEinzelDatensatz.AbrechnungsIDRechnung); } catch { }

                            tblMitgliedschaft zahlart = teilnehmerEinzelDatensatz.VerrechnungstarifTeilnahme;
                            // A course-defined or missing tariff finds the cash wrapper by course
                            // GUID and participant, while any other tariff finds it by the invoice
                            // number as its summary group.
                            if (zahlart == null || zahlart.AsDefinedByCourse) {
                                cash = CashLoaders.Instance().cashWrapperList.Where(c => c.GuidIDKurs == teilnehmerEinzelDatensatz.GuidIDKurs.ToString() && c.TNID == teilnehmerEinzelDatensatz.RefIDtblTeilnehmer.TNID).FirstOrDefault();

                            } else {
                                cash = CashLoaders.Instance().cashWrapperList.Where(c => c.GroupForSummaryInt == RechnungsnummerTeilnehmer && c.TNID == teilnehmerEinzelDatensatz.RefIDtblTeilnehmer.TNID).FirstOrDefault();
                            }
                            if (cash != null) {
                                Session s2 = XpoDefault.Session;
                                // Reloads the cash record and its tariff before their processed
                                // and contract flags are read.
                                s2.Reload(cash.Datensatz);
                                s2.Reload(cash.Datensatz.ReferenzTeilnehmerTarif);
                                // A date is counted when its payment is processed and either the
                                // tariff is defined by the course or the contract is confirmed;
                                // with a null tariff only the second case can apply. Example: a
                                // processed but unconfirmed date on a separate tariff goes to the
                                // not-billed list.
                                if ((zahlart != null && zahlart.AsDefinedByCourse && cash.isProcessedCashTermine) || (cash.isProcessedCashTermine && cash.Datensatz.ReferenzTeilnehmerTarif.hasConfirmedContract && count == 0)) {
                                    KursleiterDatensatz.billedParticipants += 1;
                                    if (globaleWerte.Instance().nutzeReplikation) {
                                        HelperClassStreamHelper.setReplikationsEintraege(replikationsStatus.propClass.tblNMKurseTeilnehmer, replikationsStatus.repStatus.einfuegen, KursleiterDatensatz.repGuid, null);
                                    }

                                    KursleiterDatensatz.Save();

                                    sonderTermineAbrechnung reg = new sonderTermineAbrechnung();
                                    reg.AutoIDNMTeilnehmerKurse = teilnehmerEinzelDatensatz.AutoIDNMKursTeilnehmer;
                                    regulaereAbrechnung.Data.Add(reg);
                                    alleAbrechnungstermineDerTeilnehmer.Data.Add(reg);
                                } else {
                                    // One entry per leader row collects its unpaid dates.
                                    // countNichtAbgerechnetTermine grows only when a new entry is
                                    // created, so the message below reports leader rows with
                                    // unpaid dates. Example: three unpaid dates on one leader row
                                    // give nichtAbgerechnet 3 and a count of 1.
                                    terminNichtAbrechnung t = centralTempDataStore.Instance().NichtAbgerechnetList.Where(c => c.Data == KursleiterDatensatz).FirstOrDefault();
                                    if (t != null) {
                                        t.nichtAbgerechnet += 1;
                                    } else {
                                        terminNichtAbrechnung tt = new terminNichtAbrechnung();
                                        tt.Data = KursleiterDatensatz;
                                        tt.nichtAbgerechnet += 1;
                                        centralTempDataStore.Instance().NichtAbgerechnetList.Add(tt);
                                        countNichtAbgerechnetTermine += 1;

                                    }
                                }
                            }

                        } else {
                            // Leader row already billed or entered: a paid date is re-billed with
                            // amounts computed from the course's base price instead of being
                            // counted.
                            int RechnungsnummerTeilnehmer = 0;
                            // For the course-defined membership, the invoice number comes from the
                            // participant's own tariffs for this course. Each tariff contributes
                            // its first cash date that is neither invalidated nor a credit note,
                            // and a later tariff overwrites the number taken from an earlier one.
                            if (setOfAbgestimmtBetrieb.Contains(teilnehmerEinzelDatensatz.VerrechnungstarifTeilnahme)) {
                                XPQuery<tblTarifeTeilnehmer> q = new XPQuery<tblTarifeTeilnehmer>(XpoDefault.Session);
                                IQueryable<tblTarifeTeilnehmer> listTarife = q.Where(c => c.RefToTeilnehmer == teilnehmerEinzelDatensatz.RefIDtblTeilnehmer && c.GuidIDFromCourse == teilnehmerEinzelDatensatz.RefIDtblKursTimeline.GuidKursID);
                                foreach (var t in listTarife) {
                                    foreach (var ttt in t.gebuchteTarifeDesTeilnehmerCashTermine) {
                                        if (!ttt.entwertet && !ttt.IsGutschrift) {
                                            RechnungsnummerTeilnehmer = ttt.GroupForSummaryInt;
                                            break;
                                        }
                                    }
                                }
                            } else {
                                try { RechnungsnummerTeilnehmer = Convert.ToInt32(teilnehmerEinzelDatensatz.AbrechnungsIDRechnung); } catch { }
                            }
                            // Looked up by invoice group and participant whatever the tariff type,
                            // unlike the branch above.
                            cashTermineWrapper cash = CashLoaders.Instance().cashWrapperList.Where(
                            c => c.GroupForSummaryInt == RechnungsnummerTeilnehmer && c.TNID == teilnehmerEinzelDatensatz.RefIDtblTeilnehmer.TNID
                            ).FirstOrDefault();
                            if (cash != null) {
                                // Reloads through ses here, then passes the reloaded record to
                                // updateCashTerminToWrapper before the check below reads the
                                // wrapper.
                                ses.Reload(cash.Datensatz.ReferenzTeilnehmerTarif);
                                ses.Reload(cash.Datensatz);
                                CashLoaders.updateCashTerminToWrapper(cash, cash.Datensatz);

                                if (cash.isProcessedCashTermine && cash.Datensatz.ReferenzTeilnehmerTarif.hasConfirmedContract) {
                                    sonderTermineAbrechnung reg = new sonderTermineAbrechnung();
                                    reg.AutoIDNMTeilnehmerKurse = teilnehmerEinzelDatensatz.AutoIDNMKursTeilnehmer;
                                    CBasePriceCourseUnit itemFromCourse = teilnehmerEinzelDatensatz.RefIDtblKursTimeline.getPriceInformation(teilnehmerEinzelDatensatz.RefIDtblKursTimeline.PriceInformation);

                                    // Only the price entry named exactly "Basispreis" is used;
                                    // without it the base stays 0 and both amounts come out 0.
                                    basePriceCourseUnit bpr = itemFromCourse.Data.Where(c => c.BasePriceDescription == "Basispreis").FirstOrDefault();
                                    decimal basis = 0;
                                    if (bpr != null)
                                        basis = bpr.basePriceNetto;
                                    decimal hno = 0;
                                    decimal vproz = 0;
                                    decimal umsatz = 0;

                                    // The fee and administration percentages and the course leader
                                    // VAT come from the leader's debtor record, not the
                                    // participant's, and VAT is kept only when Vorsteuerabzug is
                                    // set.
                                    if (rDictDebitoren.ContainsKey(KursleiterDatensatz.RefIDtblTeilnehmer.TNID))
                                    {
                                        tblDebitorenKreditorenManagement dk = rDictDebitoren[KursleiterDatensatz.RefIDtblTeilnehmer.TNID];
                                        hno = dk.KursleiterHonorarInProzent;
                                        vproz = dk.KursleiterverwaltungInProzent;
                                        if (dk.Vorsteuerabzug)
                                        {
                                            umsatz = dk.VATCourseleader;
                                        }

                                    }
                                    else
                                    {
                                        hno = 0;
                                        vproz = 0;
                                        umsatz = 0;

                                    }

                                    // The percentage is multiplied directly without dividing by
                                    // 100, so the stored value's scale sets the amount; a base of
                                    // 100 with 0.2 gives 20.
                                    reg.Abrechnungsbetrag = basis * hno;
                                    if (rDictDebitoren.ContainsKey(KursleiterDatensatz.RefIDtblTeilnehmer.TNID) && rDictDebitoren[KursleiterDatensatz.RefIDtblTeilnehmer.TNID].Vorsteuerabzug)
                                    {
                                        umsatz = rDictDebitoren[KursleiterDatensatz.RefIDtblTeilnehmer.TNID].VATCourseleader;
                                    }

                                    reg.umsatzsteuer = umsatz;
                                    reg.AbrechnungsbetragProvision = basis * vproz;
                                    nachberechnungen.Data.Add(reg);
                                    alleAbrechnungstermineDerTeilnehmer.Data.Add(reg);
                                }
                            }
                        }


                    }

                }
            }

            // Shown once after the loop, only when at least one leader row had unpaid dates.
            if (countNichtAbgerechnetTermine > 0)
                XtraMessageBox.Show($"Es sind: {countNichtAbgerechnetTermine} unbezahlte Termine offen und nicht in der Abrechnung enthalten.");

            centralTempDataStore _res = centralTempDataStore.Instance();
            // Fills listLessDates again only if it is still empty at this point.
            if (centralTempDataStore.Instance().listLessDates.Count==0)
            {
                _res.findMembersWithLessDates(3);
            }

            _res.AbrechnungsList.Clear();

            // Lists rows not yet entered in billing and rows starting on or after startTime; older
            // rows already entered are left out.
            foreach (var dr in kursleiterKurse2)
            {
                if (dr.InAbrechnungEingetragen == false || dr.RefIDtblKursTimeline.StartTime >= startTime)
                {
                    abrechnungsWrapper cb1 = new abrechnungsWrapper();
                    // Static overload with the extra flag true; the two shorter overloads call the
                    // instance overload without it.
                    centralTempDataStore.copyAbrechnungsWrapper(cb1, dr, kpDictionary, rDictDebitoren, true);
                    _res.AbrechnungsList.Add(cb1);
                }
            }
        }

        /// <summary>
        /// Regional leader version for the leaders in subsList. It lists their leader rows and the
        /// remaining dates from their credit notes, but does not reset, count or sort participant
        /// dates.
        /// </summary>
        public static void MapGebietsleiterAbrechnung(Session ses,tblTeilnehmer teil, DateTime endTime, DateTime startTime, List<tblTeilnehmer> subsList) {
            XPQuery<tblKursPool> kp = new XPQuery<tblKursPool>(ses);

            IEnumerable<tblKursPool> kpOl = (from c in kp select c);

            Dictionary<int, tblKursPool> kpDictionary = kpOl.ToDictionary(x => x.IDKursPool);

            XPQuery<tblNMKurseTeilnehmer> abrechnungskurseAusstehend = new XPQuery<tblNMKurseTeilnehmer>(ses);
            IQueryable<tblNMKurseTeilnehmer> kursleiterKurse = abrechnungskurseAusstehend.Where(c => (c.Teamleiter == true | c.Assistent == true) && subsList.Contains(c.RefIDtblTeilnehmer));
            IQueryable<tblNMKurseTeilnehmer> kursleiterKurse2 = abrechnungskurseAusstehend.Where(c => (c.Teamleiter == true | c.Assistent == true) && subsList.Contains(c.RefIDtblTeilnehmer) && c.RefIDtblKursTimeline.StartTime <= endTime);

            List<CBasePriceCourseUnit> courseList = new List<CBasePriceCourseUnit>();


            List<Guid> guids = new List<Guid>();
            foreach (var d in kursleiterKurse2)
            {
                if (!guids.Contains(d.GuidIDKurs))
                    guids.Add(d.GuidIDKurs);
            }

            IQueryable<tblNMKurseTeilnehmer> allMembers = abrechnungskurseAusstehend.Where(c => guids.Contains(c.GuidIDKurs) && c.Teilnehmer == true && c.isProcessedCourseLeaderPayment == false && c.RefIDtblKursTimeline.StartTime.Date <= endTime);
            int candidatesForNextYear = allMembers.Where(c => c.RefIDtblKursTimeline.EndTime < startTime).Count();

            

            // Clears the shared lists, but alleAbrechnungstermineDerTeilnehmer and AbrechnungsList
            // are not cleared here, so a single-leader run's results remain beside these.
            centralTempDataStore.Instance().SonderterminWrapperList.Clear();
            centralTempDataStore.Instance().NichtAbgerechnetList.Clear();
            nachberechnungen.Data.Clear();
            regulaereAbrechnung.Data.Clear();
            nachberechnungenGebietsleiter.Data.Clear();
            

            XPQuery<tblDebitorenKreditorenManagement> querydk = new XPQuery<tblDebitorenKreditorenManagement>(ses);

            Dictionary<int, tblDebitorenKreditorenManagement> rDictDebitoren = querydk.ToDictionary(x => x.RefTotblTeilnehmerDeKr.TNID);

            centralTempDataStore res = centralTempDataStore.Instance();

            res.AbrechnungsListGebietsleiter.Clear();

            foreach (var dr in kursleiterKurse2)
            {
                // Only rows starting on or after startTime are listed, without the
                // InAbrechnungEingetragen check used in the single-leader version.
                if (dr.RefIDtblKursTimeline.StartTime >= startTime)
                {
                    abrechnungsWrapper cb1 = new abrechnungsWrapper();
                    centralTempDataStore.copyAbrechnungsWrapper(cb1, dr, kpDictionary, rDictDebitoren, true);
                    res.AbrechnungsListGebietsleiter.Add(cb1);
                }
            }

            XPQuery<tblCashTermine> tblCashTermine = new XPQuery<tblCashTermine>(ses);
            // Credit-note cash dates on tariffs belonging to the subordinate leaders that carry a
            // stored remainder of customer billing dates.
            IQueryable<tblCashTermine> tblCashTermineList = tblCashTermine.Where(c => subsList.Contains(c.ReferenzTeilnehmerTarif.RefToTeilnehmer) && c.IsGutschrift == true && c.RestTermineKundenabrechnung != null);
            foreach (var ch in tblCashTermineList) {
                // Each stored remainder is read back into billing entries, and each entry is
                // tagged with the ID of its credit note before it is added to
                // nachberechnungenGebietsleiter.
                BindingList<sonderTermineAbrechnung> col = ch.getRestTermineKundenabrechnung(ch.RestTermineKundenabrechnung).Data;
                foreach (var cr in col) {
                    cr.cashTerminGebietsleiterAbrechnung = ch.AutoIDCashTermin;
                    nachberechnungenGebietsleiter.Data.Add(cr);
                }
            }
        }

        /// <summary>
        /// Rebuilds AbrechnungsList from every leader or assistant row in the database, with no
        /// date, participant or billing filter.
        /// </summary>
        public static void MapTeamleiterAbrechnung(Session ses)
        {

            XPQuery<tblKursPool> kp = new XPQuery<tblKursPool>(ses);

            IEnumerable<tblKursPool> kpOl = (from c in kp select c);

            Dictionary<int, tblKursPool> kpDictionary = kpOl.ToDictionary(x => x.IDKursPool);

            XPQuery<tblNMKurseTeilnehmer> abrechnungskurseAusstehend = new XPQuery<tblNMKurseTeilnehmer>(ses);
            IQueryable<tblNMKurseTeilnehmer> kursleiterKurse = abrechnungskurseAusstehend.Where(c => (c.Teamleiter == true | c.Assistent == true));

            XPQuery<tblDebitorenKreditorenManagement> querydk = new XPQuery<tblDebitorenKreditorenManagement>(ses);
            Dictionary<int, tblDebitorenKreditorenManagement> rDictDebitoren = querydk.ToDictionary(x => x.RefTotblTeilnehmerDeKr.TNID);


            centralTempDataStore _res = centralTempDataStore.Instance();
            _res.AbrechnungsList.Clear();

            foreach (var dr in kursleiterKurse)
            {
                // A row that fails to map is written to the console and skipped, so the list can
                // be shorter than the query without any message to the user.
                try
                {
                    abrechnungsWrapper cb1 = new abrechnungsWrapper();
                    _res.copyAbrechnungsWrapper(cb1, dr, kpDictionary, rDictDebitoren);
                    _res.AbrechnungsList.Add(cb1);

                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
        }


        /// <summary>
        /// Same as the overload above, but limited to leader rows whose timeline has this course
        /// number; an unknown number leaves AbrechnungsList empty.
        /// </summary>
        public static void MapTeamleiterAbrechnung(Session ses,String kursnummer)
        {


            XPQuery<tblKursPool> kp = new XPQuery<tblKursPool>(ses);

            IEnumerable<tblKursPool> kpOl = (from c in kp select c);

            Dictionary<int, tblKursPool> kpDictionary = kpOl.ToDictionary(x => x.IDKursPool);

            XPQuery<tblNMKurseTeilnehmer> abrechnungskurseAusstehend = new XPQuery<tblNMKurseTeilnehmer>(ses);
            IQueryable<tblNMKurseTeilnehmer> kursleiterKurse = abrechnungskurseAusstehend.Where(c => (c.Teamleiter == true | c.Assistent == true) && c.RefIDtblKursTimeline.Kursnummer == kursnummer);

            XPQuery<tblDebitorenKreditorenManagement> querydk = new XPQuery<tblDebitorenKreditorenManagement>(ses);
            Dictionary<int, tblDebitorenKreditorenManagement> rDictDebitoren = querydk.ToDictionary(x => x.RefTotblTeilnehmerDeKr.TNID);


            centralTempDataStore _res = centralTempDataStore.Instance();
            _res.AbrechnungsList.Clear();

            foreach (var dr in kursleiterKurse)
            {
                // As above, a row that fails to map is logged to the console and left out.
                try
                {
                    abrechnungsWrapper cb1 = new abrechnungsWrapper();
                    _res.copyAbrechnungsWrapper(cb1, dr, kpDictionary, rDictDebitoren);
                    _res.AbrechnungsList.Add(cb1);

                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
        }
    }
}
