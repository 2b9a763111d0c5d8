/*
 * Builds billing wrappers (abrechnungsWrapper) from course-participant records in two variants,
 * provides month-boundary helpers, and collects participants with few unbilled dates. The instance
 * variant takes the higher of a creditor's hourly rate and the course pool's rate, adds a location
 * surcharge, and may replace that with a per-participant sum scaled by cash payments. The static
 * variant pays team leaders a percentage of base price times billed participants.
 * findMembersWithLessDates rebuilds listLessDates from unbilled attendance before the current
 * month. All queries run on XpoDefault.Session, and the code also reads the shared fields
 * nutzeTrainerHonorarJeTeilnehmer, AuslastungsList and Instance().NichtAbgerechnetList.
 */
using DevExpress.Xpo;
using K3DBAL;
using K3Daten;
using KursOrganizer;
using System;
using System.Collections.Generic;
using System.Linq;

namespace K3Daten.Data
{
    public partial class centralTempDataStore : IDisposable
    {
        /// <summary>
        /// Fills the passed wrapper in place and returns the same object. A nonzero
        /// AbrechnungsbetragKursleiter on the entry is kept as the paid amount. Otherwise the
        /// amount is computed from the creditor and course pool dictionaries, looked up by
        /// participant TNID and by IDKursPool, plus a location surcharge.
        /// </summary>
        public abrechnungsWrapper copyAbrechnungsWrapper(abrechnungsWrapper a, tblNMKurseTeilnehmer eintrag, Dictionary<int, tblKursPool> dictKurspool, Dictionary<int, tblDebitorenKreditorenManagement> dictKreditoren, bool switchBetrag, bool switchIt)
        {
            //ET 12.02.2023 HAnling der vereinheitlichten Anwesenheiten gegenüber den nicht bezahlt
            //ET 02.03.2023 einbindung des Cashmoduls zur Optimierung der Anwesenden Teilnehmer, siehe auch im Panel einzelabrechnung
            IEnumerable<cashTermineWrapper> all = CashLoaders.Instance().cashWrapperList.Where(c => c.GuidIDKurs == eintrag.GuidIDKurs.ToString());
            // The course's timeline main entry supplies standardBrutto for the per-participant
            // branch. If no entry exists, the value stays 0: a participant with a positive net
            // payment then counts at full rate, and one with a negative net balance hits a
            // division by zero that the inner catch swallows, so that participant adds nothing.
            XPQuery<tblKursTimelineMainEntry> query = new XPQuery<tblKursTimelineMainEntry>(XpoDefault.Session);

            // Execute the query
            tblKursTimelineMainEntry entry = query.Where(c => c.GuidKursID == eintrag.GuidIDKurs).FirstOrDefault();

            // Access the result
            decimal standardBrutto = 0;
            if (entry != null)
            {
                standardBrutto = entry.BruttoPreis;
            }

            // genutzerBetrag starts as the stored amount and may be overwritten further down.
            a.Datensatz = eintrag;
            a.Abrechnungsnummer = eintrag.AbrechnungsID;
            a.Anwesend = eintrag.Anwesend;
            a.DatensatzNMKursTeilnehmer = eintrag.AutoIDNMKursTeilnehmer;
            a.DisplayName = eintrag.RefIDtblTeilnehmer.DisplayName;
            a.genutzerBetrag = eintrag.AbrechnungsbetragKursleiter;
            // The total including the surcharge is taken from the stored values only and is not
            // recomputed when genutzerBetrag changes later.
            a.genutzerGesamtBetrag = eintrag.AbrechnungsbetragKursleiter + eintrag.AbrechnungsBetragKursleiterZuschlag;
            a.inAbrechnungEingetragen = eintrag.InAbrechnungEingetragen;
            a.isAssistent = eintrag.Assistent;
            a.CostCentre = eintrag.CostCentre;
            a.Note = eintrag.Note;
            a.Uhrzeiten = eintrag.RefIDtblKursTimeline.Uhrzeiten;
            // Duration is in minutes and is converted to hours rounded to two places, e.g. 90
            // gives 1.5 and 50 gives 0.83.
            a.DauerInStunden = Math.Round(Convert.ToDecimal(eintrag.RefIDtblKursTimeline.Duration / 60d), 2);
            // A reason counts as a sick day only if it has more than two characters, so "ok" gives
            // false and "krank" gives true.
            if (!String.IsNullOrEmpty(eintrag.AbwesenheitsGrund) && eintrag.AbwesenheitsGrund.Length > 2)
                a.isKrankheitstag = true;
            else a.isKrankheitstag = false;
            a.isTeamleiter = eintrag.Teamleiter;
            a.KrankheitsText = eintrag.AbwesenheitsGrund;
            a.Kursname = eintrag.RefIDtblKursTimeline.DisplayedKursName;
            a.Kursnummer = eintrag.RefIDtblKursTimeline.Kursnummer;
            a.Nachname = eintrag.RefIDtblTeilnehmer.Nachname;
            a.StartTime = eintrag.RefIDtblKursTimeline.StartTime;
            a.kursStatus = eintrag.RefIDtblKursTimeline.Status;
            bool nutzeReduziertenHonorarbetragAusKursPool = false;
            // provisionsBetrag is the creditor's HonorarKalkulation minus its team leader hourly
            // rate, e.g. 45 − 35 = 10.
            if (dictKreditoren.ContainsKey(eintrag.RefIDtblTeilnehmer.TNID) == true)
            {
                a.StundensatzAssistent = dictKreditoren[eintrag.RefIDtblTeilnehmer.TNID].AssistentenHonorarJeStunde;
                a.StundensatzTeamleiter = dictKreditoren[eintrag.RefIDtblTeilnehmer.TNID].TeamleaderHonorarJeStunde;
                a.provisionsBetrag = dictKreditoren[eintrag.RefIDtblTeilnehmer.TNID].HonorarKalkulation - dictKreditoren[eintrag.RefIDtblTeilnehmer.TNID].TeamleaderHonorarJeStunde;

                // This flag switches the pool team leader rate below to the reduced pool rate.
                nutzeReduziertenHonorarbetragAusKursPool = dictKreditoren[eintrag.RefIDtblTeilnehmer.TNID].nutzeReduziertenHonorarbetragAusKursPool;
            }
            else
            {
                // Without a creditor record, both individual rates are 0, so the pool rate is
                // chosen in the comparison further down.
                a.StundensatzTeamleiter = 0;
                a.StundensatzAssistent = 0;
                a.provisionsBetrag = 0;
            }
            if (dictKurspool.ContainsKey(eintrag.RefIDtblKursTimeline.KursIDReftblKursPool.IDKursPool) == true)
            {
                a.StundensatzAssistentVonKursGrundlagen = dictKurspool[eintrag.RefIDtblKursTimeline.KursIDReftblKursPool.IDKursPool].AssistentenHonorarJeStunde;
                // The reduced pool rate is used only for team leaders; the assistant pool rate is
                // always the normal one.
                if (nutzeReduziertenHonorarbetragAusKursPool)
                    a.StundensatzTeamleiterVonKrusGrundlagen = dictKurspool[eintrag.RefIDtblKursTimeline.KursIDReftblKursPool.IDKursPool].TeamleiterHonorarJeStundeReduziert;
                else
                    a.StundensatzTeamleiterVonKrusGrundlagen = dictKurspool[eintrag.RefIDtblKursTimeline.KursIDReftblKursPool.IDKursPool].TeamleaderHonorarJeStunde;
                bool zwischen = false;
                // A creditor marked nutzeKeineHonorarAbrechnung gets a pool team leader rate of 0,
                // which overrides the reduced or normal choice above; the assistant pool rate is
                // not affected.
                if (dictKreditoren.ContainsKey(eintrag.RefIDtblTeilnehmer.TNID) == true)
                {
                    zwischen = dictKreditoren[eintrag.RefIDtblTeilnehmer.TNID].nutzeKeineHonorarAbrechnung;
                    if (zwischen == true)
                    {
                        a.StundensatzTeamleiterVonKrusGrundlagen = 0;
                    }
                }

            }
            else
            {
                a.StundensatzTeamleiterVonKrusGrundlagen = 0;
                a.StundensatzAssistentVonKursGrundlagen = 0;
            }
            decimal honorarAssistent = 0;
            decimal honorarKL = 0;
            if (dictKurspool.ContainsKey(eintrag.RefIDtblKursTimeline.KursIDReftblKursPool.IDKursPool))
            {
                // The pool's AbweichendeHonorareJeLocation setting is resolved into per-location
                // amounts. The first configuration whose locID matches the location of the course
                // room supplies both surcharges; with no match, or no pool entry, both stay 0.
                abweichendeAbrechnungJeLocation ab1 = globaleWerteZentral.Instance().AbweichenderBetragJeLocation(dictKurspool[eintrag.RefIDtblKursTimeline.KursIDReftblKursPool.IDKursPool].AbweichendeHonorareJeLocation);
                IEnumerable<AbrechnungsbetragJeLocation> values1 = ab1.ClientConfiguration.Where(c => c.locID == eintrag.RefIDtblKursTimeline.KursRaumID.IDtblStandortDetails);
                if (values1.Count() > 0)
                {
                    AbrechnungsbetragJeLocation configuration = values1.FirstOrDefault();
                    {
                        honorarAssistent = configuration.BetragAssistent;
                        honorarKL = configuration.BetragKL;
                    }
                }
            }
            a.TNIDTeilnehmer = eintrag.RefIDtblTeilnehmer.TNID;
            a.Vorname = eintrag.RefIDtblTeilnehmer.Vorname;
            a.GuidIDKurs = eintrag.RefIDtblKursTimeline.GuidKursID.GuidKursID.ToString();
            // The rate is chosen only when no amount is stored: the higher of the individual and
            // pool rates plus the location surcharge, and ties go to the pool rate. Example:
            // creditor team leader rate 30, pool 25, surcharge 5 gives 35 with
            // TeamleiterHonorarJeStundeIndirekt. Abrechungssatz is set only in this branch.
            if (eintrag.AbrechnungsbetragKursleiter == 0)
            {
                if (eintrag.Teamleiter == true)
                {
                    if (a.StundensatzTeamleiter > a.StundensatzTeamleiterVonKrusGrundlagen)
                    {
                        a.genutzerBetrag = a.StundensatzTeamleiter + honorarKL;
                        a.Abrechungssatz = abrechnungsWrapper.AbrechungsBetrag.TeamleiterHonorarJeStundeIndirekt;
                    }
                    else
                    {
                        a.genutzerBetrag = a.StundensatzTeamleiterVonKrusGrundlagen + honorarKL;
                        a.Abrechungssatz = abrechnungsWrapper.AbrechungsBetrag.TeamleiterHonorarJeStundePool;
                    }
                }
                else
                {
                    if (a.StundensatzAssistent > a.StundensatzAssistentVonKursGrundlagen)
                    {
                        a.genutzerBetrag = a.StundensatzAssistent + honorarAssistent;
                        a.Abrechungssatz = abrechnungsWrapper.AbrechungsBetrag.AssistentHonorarJeStundeIndirekt;
                    }
                    else
                    {
                        a.genutzerBetrag = a.StundensatzAssistentVonKursGrundlagen + honorarAssistent;
                        a.Abrechungssatz = abrechnungsWrapper.AbrechungsBetrag.AssistentHonorarJeStundePool;
                    }
                }
            }
            else
                a.genutzerBetrag = eintrag.AbrechnungsbetragKursleiter;

            auslastungsWrapper aw = null;
            // When the shared switch nutzeTrainerHonorarJeTeilnehmer is set, the hourly amount is
            // replaced by a value that depends on participant numbers and payments. Any exception
            // inside the try leaves genutzerBetrag at whatever value it had reached.
            if (nutzeTrainerHonorarJeTeilnehmer)
            {
                // ET 28.09.2023, erweiterung bzgl nutzt berechnung einzeln je Teilnehmer, dazu übergabe der anzahl Teilnehmer im kurs

                try
                {
                    // The utilization entry of this date provides the minimum participant count.
                    // If none is found, the amount becomes 0.
                    aw = AuslastungsList.Where(x => x.AutoIDKursdates == eintrag.RefIDtblKursTimeline.AutoIDKursDates).FirstOrDefault();
                    // The timeline is reloaded so that countParticipants and countNachholer
                    // reflect the database and not a cached object.
                    XpoDefault.Session.Reload(eintrag.RefIDtblKursTimeline);
                    int valuesofUse = eintrag.RefIDtblKursTimeline.countParticipants + eintrag.RefIDtblKursTimeline.countNachholer;
                    if (aw != null)
                    {
                        // Regular participants plus makeup attendees below the minimum gives 0 and
                        // an explanatory text. Example: minimum 5 with 3 participants and 1 makeup
                        // attendee gives 4 < 5, so the amount is 0. The amount is zeroed even when
                        // an amount is stored.
                        if (aw.MindestTeilnehmer > valuesofUse)
                        {
                            a.genutzerBetrag = 0;
                            a.KrankheitsText = "zu wenig Teilnehmer";

                        }
                        else
                        {
                            // Abruf aller Teilnehmer eines Kurses zur Berechnung des Honorars je Teilnehmer.
                            if (eintrag.AbrechnungsbetragKursleiter == 0)
                            {
                                // Every participant record of the same course and the same
                                // timeline date is visited, and each adds a share of the current
                                // hourly amount.
                                XPQuery<tblNMKurseTeilnehmer> quBestandPriceCourse = new XPQuery<tblNMKurseTeilnehmer>(XpoDefault.Session);
                                var datenBestandPrice = quBestandPriceCourse.Where(c => c.GuidIDKurs == eintrag.GuidIDKurs && c.Teilnehmer == true && c.RefIDtblKursTimeline == eintrag.RefIDtblKursTimeline);
                                decimal summarizeValue = 0;
                                foreach (tblNMKurseTeilnehmer einzelDaten in datenBestandPrice)
                                {
                                    // Net cash per participant is payments minus credit notes from
                                    // the course's cash entries loaded at the start.
                                    var valuesZahlungen = all.Where(c => c.TNID == einzelDaten.RefIDtblTeilnehmer.TNID);
                                    decimal cashBetrag = 0;
                                    foreach (cashTermineWrapper co in valuesZahlungen)
                                    {
                                        if (co.IsGutschrift == false)
                                            cashBetrag = cashBetrag + co.CashBetrag;
                                        else
                                            cashBetrag = cashBetrag - co.CashBetrag;

                                    }
                                    // A participant with no cash entries at all contributes
                                    // nothing, unlike one whose entries net to zero, who reaches
                                    // the scaling below and adds 0.
                                    if (valuesZahlungen.Count() == 0)
                                    {
                                        continue;
                                    }
                                    // Partial payment scales the share: with amount 40,
                                    // standardBrutto 20 and cash 10, the share is 40 × 0.5 = 20.
                                    // Payment equal to or above the price adds the full 40.
                                    if (standardBrutto > cashBetrag)
                                    {
                                        try
                                        {
                                            decimal valueCheck = cashBetrag / standardBrutto;
                                            summarizeValue = summarizeValue + a.genutzerBetrag * valueCheck;
                                        }
                                        catch
                                        {

                                        }
                                    }
                                    else
                                    {
                                        summarizeValue = summarizeValue + a.genutzerBetrag;
                                    }

                                }
                                // The result is the sum over paying participants. For example, two
                                // full payers and one half payer at 40 give 100.
                                a.genutzerBetrag = summarizeValue;
                            }
                        }
                    }
                    else a.genutzerBetrag = 0;
                }
                catch
                {


                }


            }

            return a;
        }

        /// <summary>
        /// Returns midnight of the first day of the given date's month; the time of day is dropped.
        /// </summary>
        public static DateTime GetFirstDayOfMonth(DateTime givenDate)
        {
            return new DateTime(givenDate.Year, givenDate.Month, 1);
        }

        /// <summary>
        /// Moves to the first of the next month and subtracts one day, at midnight. For any
        /// February date in a leap year, the first of March minus one day gives the 29th.
        /// </summary>
        public static DateTime GetTheLastDayOfMonth(DateTime givenDate)
        {
            DateTime firstDay = GetFirstDayOfMonth(givenDate);
            firstDay = firstDay.AddMonths(1);
            return firstDay.Subtract(new TimeSpan(1, 0, 0, 0));
        }


        #region lessDates

        /// <summary>
        /// Recomputes listLessDates: participants whose unbilled, non-cancelled attendance up to
        /// the end of the previous month totals fewer than lessThanDates records.
        /// </summary>
        public void findMembersWithLessDates(int lessThanDates)
        {

            XPQuery<tblMitgliedschaft> queryMembers = new XPQuery<tblMitgliedschaft>(XpoDefault.Session);
            // Only the first membership with AsDefinedByCourse is excluded. If none exists,
            // courseMarker is empty and no tariff is excluded.
            var members2 = queryMembers.Where(c => c.AsDefinedByCourse == true).FirstOrDefault();

            List<tblMitgliedschaft> courseMarker = new List<tblMitgliedschaft>();
            if (members2 != null)
                courseMarker.Add(members2);

            XPQuery<tblNMKurseTeilnehmer> query = new XPQuery<tblNMKurseTeilnehmer>(XpoDefault.Session);

            // The cutoff is midnight of the previous month's last day. Because StartTime is
            // compared with <=, sessions later on that day fall outside the range.
            DateTime lastDayPreMonth = GetTheLastDayOfMonth(DateTime.Today.AddMonths(-1));

            // Records count as unbilled when AbrechnungsIDRechnung is null, empty or "0". The
            // results are grouped by participant TNID, so each participant forms one group.
            var members = query
                .Where(c => c.Teilnehmer == true
                       && c.RefIDtblKursTimeline.StartTime <= lastDayPreMonth
                       && (String.IsNullOrEmpty(c.AbrechnungsIDRechnung) || c.AbrechnungsIDRechnung == "0")
                       && c.RefIDtblKursTimeline.Status != CourseHeaderStatus.Abgesagt
                       && !courseMarker.Contains(c.VerrechnungstarifTeilnahme)
                       )
                       .OrderBy(c => c.RefIDtblTeilnehmer)
                       .ThenBy(c => c.GuidIDKurs)
                       .GroupBy(c => c.RefIDtblTeilnehmer.TNID);

            // ET 29.01.2024 anpassung wg dmnfehler
            var aktuellReduziertTeilnehmer =
                 (
                     from temp in members
                     select new
                     {
                         // Each group yields the TNID, its record count, and the lexicographically
                         // greatest course GUID string and greatest tariff id. These are maxima,
                         // not values taken from one particular record.
                         v = temp.Key,
                         cccount = temp.Count(),
                         guid = temp.Max(x => x.RefIDtblKursTimeline.GuidKursID.GuidKursID.ToString()),
                         vnr = temp.Max(x => x.VerrechnungsID.AutoIDNMTeilnehmerTarife)
                     });

            // The shared list is cleared before refilling, so calling this again replaces earlier
            // results.
            this.listLessDates.Clear();

            List<lessDatesParticipant> mem = new List<lessDatesParticipant>();

            foreach (var projRelevantTelnehmer in aktuellReduziertTeilnehmer)
            {
                lessDatesParticipant cs2 = new lessDatesParticipant();
                cs2.count = projRelevantTelnehmer.cccount;
                cs2.guid = projRelevantTelnehmer.guid;
                cs2.TNID = projRelevantTelnehmer.v;
                cs2.vnr = projRelevantTelnehmer.vnr;
                mem.Add(cs2);
            }
            // Because mem holds one item per TNID, countInn is 1 for every item. The filter
            // therefore reduces to count < lessThanDates whenever lessThanDates is above 1; for
            // example, with a limit of 4, a participant with 3 records is listed.
            foreach (lessDatesParticipant relevantDaten in mem)
            {
                var cl = mem.Where(c => c.TNID == relevantDaten.TNID && c.vnr == relevantDaten.vnr);
                int countInn = cl.Count();
                if (relevantDaten.count < lessThanDates && countInn < lessThanDates)
                {
                    lessDatesParticipant cs = new lessDatesParticipant();
                    cs.count = relevantDaten.count;
                    cs.guid = relevantDaten.guid;
                    cs.TNID = relevantDaten.TNID;
                    cs.vnr = relevantDaten.vnr;
                    listLessDates.Add(cs);
                }
            }


        }

        #endregion


        #region intern EMUT Birne
        /// <summary>
        /// A static variant with a different pay model. Team leaders receive percentages of base
        /// price times billed participants, and assistants receive the creditor's hourly rate plus
        /// the location surcharge. RueckwirkendeAbrechnung is not read here.
        /// </summary>
        public static abrechnungsWrapper copyAbrechnungsWrapper(abrechnungsWrapper a, tblNMKurseTeilnehmer eintrag, Dictionary<int, tblKursPool> dictKurspool, Dictionary<int, tblDebitorenKreditorenManagement> dictKreditoren, bool RueckwirkendeAbrechnung)
        {
            a.Datensatz                         = eintrag;
            a.Abrechnungsnummer                 = eintrag.AbrechnungsID;
            a.Anwesend                          = eintrag.Anwesend;
            a.DatensatzNMKursTeilnehmer         = eintrag.AutoIDNMKursTeilnehmer;
            a.DisplayName                       = eintrag.RefIDtblTeilnehmer.DisplayName;
            a.genutzerBetrag                    = eintrag.AbrechnungsbetragKursleiter;
            a.genutzerGesamtBetrag              = eintrag.AbrechnungsbetragKursleiter + eintrag.AbrechnungsBetragKursleiterZuschlag;
            a.inAbrechnungEingetragen           = eintrag.InAbrechnungEingetragen;
            // Also copies the broker billing number, which the instance variant does not set.
            a.AbrechnungsnummerGebietsleiter    = eintrag.AbrechnungsIDBroker;
            a.isAssistent                       = eintrag.Assistent;
            a.CostCentre                        = eintrag.CostCentre;
            a.Uhrzeiten                         = eintrag.RefIDtblKursTimeline.Uhrzeiten;
            a.Note = eintrag.Note;
            a.DauerInStunden = Math.Round(Convert.ToDecimal(eintrag.RefIDtblKursTimeline.Duration / 60d), 2);
            if (!String.IsNullOrEmpty(eintrag.AbwesenheitsGrund) && eintrag.AbwesenheitsGrund.Length > 2)
                a.isKrankheitstag = true;
            else a.isKrankheitstag = false;
            a.isTeamleiter       = eintrag.Teamleiter;
            a.KrankheitsText     = eintrag.AbwesenheitsGrund;
            a.Kursname           = eintrag.RefIDtblKursTimeline.DisplayedKursName;
            a.Kursnummer         = eintrag.RefIDtblKursTimeline.Kursnummer;
            a.Nachname           = eintrag.RefIDtblTeilnehmer.Nachname;
            a.StartTime          = eintrag.RefIDtblKursTimeline.StartTime;
            // billedParticipants from the record is the participant count used in the percentage
            // calculation below.
            a.AnzahlValiderTeilnehmer = eintrag.billedParticipants;
             a.kursStatus = eintrag.RefIDtblKursTimeline.Status;
            // ET 02.05.2023 umbau zeitraume
            #region billedParticipants

            terminNichtAbrechnung ter
                          = Instance().NichtAbgerechnetList.Where(c => c.Data == eintrag).FirstOrDefault();
            // The non-billed count comes from the singleton's NichtAbgerechnetList entry whose
            // Data equals this record. Without a match, AnzahlNichtBezahlterTeilnehmer keeps its
            // previous value.
            if (ter != null)
                a.AnzahlNichtBezahlterTeilnehmer = ter.nichtAbgerechnet;
            #endregion
            // The price entry described as "Basispreis" supplies the net base price, stored in
            // standardBrutto. If that entry is absent, the price is 0 and so are the team leader
            // percentages below.
            CBasePriceCourseUnit all                    = eintrag.RefIDtblKursTimeline.getPriceInformation(eintrag.RefIDtblKursTimeline.PriceInformation);
            basePriceCourseUnit all2 = all.Data
              .Where(c => c.BasePriceDescription == "Basispreis")
              .FirstOrDefault();

            decimal standardBrutto = 0;
            if (all2 != null)
                standardBrutto              = all2.basePriceNetto;

            // VAT is set to VATCourseleader only for creditors with Vorsteuerabzug, and to 0
            // otherwise.
            if (dictKreditoren.ContainsKey(eintrag.RefIDtblTeilnehmer.TNID) == true)
            {
                a.prozentAnteil             = dictKreditoren[eintrag.RefIDtblTeilnehmer.TNID].KursleiterHonorarInProzent;
                a.prozentAnzteilVorgesetzter = dictKreditoren[eintrag.RefIDtblTeilnehmer.TNID].KursleiterverwaltungInProzent;
                if (dictKreditoren[eintrag.RefIDtblTeilnehmer.TNID].Vorsteuerabzug == true)
                    a.Umsatzsteuer              = dictKreditoren[eintrag.RefIDtblTeilnehmer.TNID].VATCourseleader;
                else
                    a.Umsatzsteuer              = 0;
                a.StundensatzAssistent          = dictKreditoren[eintrag.RefIDtblTeilnehmer.TNID].AssistentenHonorarJeStunde;
                a.StundensatzTeamleiter         = dictKreditoren[eintrag.RefIDtblTeilnehmer.TNID].TeamleaderHonorarJeStunde;
                a.provisionsBetrag              = dictKreditoren[eintrag.RefIDtblTeilnehmer.TNID].HonorarKalkulation - dictKreditoren[eintrag.RefIDtblTeilnehmer.TNID].TeamleaderHonorarJeStunde;
            }
            else
            {
                a.prozentAnteil                 = 0;
                a.StundensatzTeamleiter         = 0;
                a.StundensatzAssistent          = 0;
                a.provisionsBetrag              = 0;
                a.Umsatzsteuer                  = 0;
            }
            // Unlike the instance variant, no reduced pool rate or no-fee flag applies here.
            if (dictKurspool.ContainsKey(eintrag.RefIDtblKursTimeline.KursIDReftblKursPool.IDKursPool) == true)
            {
                a.StundensatzAssistentVonKursGrundlagen = dictKurspool[eintrag.RefIDtblKursTimeline.KursIDReftblKursPool.IDKursPool].AssistentenHonorarJeStunde;
                a.StundensatzTeamleiterVonKrusGrundlagen = dictKurspool[eintrag.RefIDtblKursTimeline.KursIDReftblKursPool.IDKursPool].TeamleaderHonorarJeStunde;
            }
            else
            {
                a.StundensatzTeamleiterVonKrusGrundlagen = 0;
                a.StundensatzAssistentVonKursGrundlagen = 0;
            }
            decimal honorarAssistent = 0;
            decimal honorarKL = 0;
            // Same location surcharge lookup as the instance variant, keyed by the course room's
            // location.
            if (dictKurspool.ContainsKey(eintrag.RefIDtblKursTimeline.KursIDReftblKursPool.IDKursPool))
            {
                abweichendeAbrechnungJeLocation ab1 = globaleWerteZentral.Instance().AbweichenderBetragJeLocation(dictKurspool[eintrag.RefIDtblKursTimeline.KursIDReftblKursPool.IDKursPool].AbweichendeHonorareJeLocation);
                IEnumerable<AbrechnungsbetragJeLocation> values1 = ab1.ClientConfiguration.Where(c => c.locID == eintrag.RefIDtblKursTimeline.KursRaumID.IDtblStandortDetails);
                if (values1.Count() > 0)
                {
                    // ET 16.05.2023 Zuweisung Honorlar Assistenz abweichende vergütung, Korrektur durch erneuter Checkingfunktion Berlin.
                    AbrechnungsbetragJeLocation configuration = values1.FirstOrDefault();
                    {
                        honorarAssistent = configuration.BetragAssistent;
                        honorarKL = configuration.BetragKL;
                    }
                }
            }
            a.TNIDTeilnehmer                = eintrag.RefIDtblTeilnehmer.TNID;
            a.Vorname                       = eintrag.RefIDtblTeilnehmer.Vorname;
            a.GuidIDKurs                    = eintrag.RefIDtblKursTimeline.GuidKursID.GuidKursID.ToString();
            // With no stored amount, a team leader gets, for example, 0.3 × (8 × 12.50) = 30, and
            // with a supervisor share of 0.05, Provisionsbetrag = 5. Provisionsbetrag is a
            // separate member from provisionsBetrag set above. Assistants get the creditor rate
            // plus surcharge, with no comparison against the pool rate.
            if (eintrag.AbrechnungsbetragKursleiter == 0)
            {
                if (eintrag.Teamleiter == true)
                {
                    a.genutzerBetrag = a.prozentAnteil * (a.AnzahlValiderTeilnehmer * standardBrutto);
                    a.Abrechungssatz = abrechnungsWrapper.AbrechungsBetrag.TeamleiterHonorarJeStundeIndirekt;
                    a.Provisionsbetrag = a.prozentAnzteilVorgesetzter * (a.AnzahlValiderTeilnehmer * standardBrutto);
                }
                else
                {
                    a.genutzerBetrag                = a.StundensatzAssistent + honorarAssistent;
                    a.Abrechungssatz                = abrechnungsWrapper.AbrechungsBetrag.AssistentHonorarJeStundeIndirekt;
                }
            }
            else
            {
                // A stored amount is kept as is, together with the stored fee from
                // ProvisionsGebuehr.
                a.Provisionsbetrag = eintrag.ProvisionsGebuehr;
                a.genutzerBetrag = eintrag.AbrechnungsbetragKursleiter;
            }
            
            return a;
        }
        #endregion


    }
}
