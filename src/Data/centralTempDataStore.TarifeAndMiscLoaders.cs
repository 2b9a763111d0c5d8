/*
 * Part of a central data store that fills billing wrappers, keeps a shared tariff collection under
 * different filters, and builds participant and course lists for trainer views, course splitting,
 * coordinator areas and utilisation. The tariff loaders create `dataTarife` if it is missing or
 * not loaded, then set its criteria, so `loadAdditionalDataTarife` needs one of them to have run
 * first. Other methods fill shared lists that callers read afterwards: `TrainerGuidKurse`,
 * `splitList`, `ESRV11LeseListe`, `xpKursKoordinatoren` and `kursKoordinatorenKurse`, plus the
 * filter on `xpTeilnehmerIntern`. Most queries run on `XpoDefault.Session`; only the tariff,
 * custom-data and reload-by-session methods take a session argument.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;

namespace K3Daten.Data {
    /// <summary>
    /// Central Datastore for adding local references to 
    /// </summary>
    public partial class centralTempDataStore : IDisposable {
        /// <summary>
        /// For Class that has gotten Class Data
        /// </summary>
        /// <param name="a">Wrapper that receives the data</param>
        public static abrechnungsWrapper copyAbrechnungsWrapper(abrechnungsWrapper a, tblNMKurseTeilnehmer eintrag, Dictionary<Int32, tblKursPool> dictKurspool, Dictionary<Int32, tblDebitorenKreditorenManagement> dictKreditoren, Int32 Gebietsleiter) {
            // Fills the passed wrapper in place and returns that same instance, so the caller's
            // object is changed as well.
            a.Datensatz = eintrag;
            a.Abrechnungsnummer = eintrag.AbrechnungsID;
            a.Anwesend = eintrag.Anwesend;
            a.DatensatzNMKursTeilnehmer = eintrag.AutoIDNMKursTeilnehmer;
            a.DisplayName = eintrag.RefIDtblTeilnehmer.DisplayName;
            a.genutzerBetrag = eintrag.ProvisionsGebuehr;
            // The total is the course leader amount plus its surcharge, e.g. 40 + 10 gives 50.
            a.genutzerGesamtBetrag = eintrag.AbrechnungsbetragKursleiter + eintrag.AbrechnungsBetragKursleiterZuschlag;
            a.inAbrechnungEingetragen = eintrag.InAbrechnungEingetragen;
            a.isAssistent = eintrag.Assistent;
            a.CostCentre = eintrag.CostCentre;
            a.Uhrzeiten = eintrag.RefIDtblKursTimeline.Uhrzeiten;
            a.Note = eintrag.Note;
            // Duration is in minutes and becomes hours rounded to two places, e.g. 90 gives 1.5
            // and 50 gives 0.83.
            a.DauerInStunden = Math.Round(Convert.ToDecimal(eintrag.RefIDtblKursTimeline.Duration / 60.0), 2);

            // Only an absence reason longer than two characters marks a sick day, e.g. "ab" gives
            // false and "krank" gives true; null or empty also gives false.
            if (!String.IsNullOrEmpty(eintrag.AbwesenheitsGrund) && eintrag.AbwesenheitsGrund.Length > 2)
                a.isKrankheitstag = true;
            else
                a.isKrankheitstag = false;

            a.isTeamleiter = eintrag.Teamleiter;
            a.KrankheitsText = eintrag.AbwesenheitsGrund;
            a.Kursname = eintrag.RefIDtblKursTimeline.DisplayedKursName;
            a.Kursnummer = eintrag.RefIDtblKursTimeline.Kursnummer;
            a.Nachname = eintrag.RefIDtblTeilnehmer.Nachname;
            a.StartTime = eintrag.RefIDtblKursTimeline.StartTime;
            a.AnzahlValiderTeilnehmer = (Decimal)eintrag.billedParticipants;

            // Looks up the unbilled-participant count kept in the store's `NichtAbgerechnetList`
            // for this exact entry.
            var v = from c in Instance().NichtAbgerechnetList
                    where c.Data == eintrag
                    select c;

            var teilnehmerAnzahl = v.FirstOrDefault();

            // With no matching entry, the unbilled count keeps whatever value the wrapper already
            // held.
            if (teilnehmerAnzahl != null)
                a.AnzahlNichtBezahlterTeilnehmer = (Decimal)teilnehmerAnzahl.nichtAbgerechnet;

            a.kursStatus = eintrag.RefIDtblKursTimeline.Status;
            a.TNIDTeilnehmer = eintrag.RefIDtblTeilnehmer.TNID;
            a.Vorname = eintrag.RefIDtblTeilnehmer.Vorname;
            a.GuidIDKurs = eintrag.RefIDtblKursTimeline.GuidKursID.GuidKursID.ToString();

            // The standard billing rate is set only when the entry was not processed with a
            // broker; otherwise `Abrechungssatz` keeps its prior value.
            if (!eintrag.isProcessedWithBroker) {
                a.genutzerBetrag = eintrag.ProvisionsGebuehr;
                a.Abrechungssatz = abrechnungsWrapper.AbrechungsBetrag.Standard;
            }
            else
                a.genutzerBetrag = eintrag.ProvisionsGebuehr;

            a.AbrechnungsnummerGebietsleiter = eintrag.AbrechnungsIDBroker;
         
            return a;
        }



        /// <summary>
        /// Calling / Using central DataStore
        /// </summary>
        /// <param name="uow">Session</param>
        public void loadDataTarife(Session uow, bool UseStartUpReducedDataLoading) {
            // Reuses the loaded collection so other holders of the reference see the new criteria;
            // a new collection is bound to the given session.
            if (this.dataTarife == null || !this.dataTarife.IsLoaded)
                this.dataTarife = new XPCollection<tblTarifeTeilnehmer>(uow);

            DateTime fromDate = DateTime.Today;
            // Round-tripping through the short date string yields midnight of today, so tariffs
            // ending today still match.
            CriteriaOperator fromDateCriteria = CriteriaOperator.Parse("[ToDate] >= ?", DateTime.Parse(fromDate.ToShortDateString()));
            CriteriaOperator note = CriteriaOperator.Parse("[Expired] = false");

            // Both conditions must hold: the tariff has not expired and its ToDate is today or
            // later.
            dataTarife.Criteria = CriteriaOperator.And(fromDateCriteria, note);
            System.Console.WriteLine(" loadDataTarife XPColl STart: " + DateTime.Now.ToString("hh:mm:ss.fff"));
            this.dataTarife.Load();
            System.Console.WriteLine(" loadDataTarife XPColl End: " + DateTime.Now.ToString("hh:mm:ss.fff"));
        }

        public void loadDataTarife(Session uow) {
            if (this.dataTarife == null || !this.dataTarife.IsLoaded)
                this.dataTarife = new XPCollection<tblTarifeTeilnehmer>(uow);

            // Replaces any earlier criteria, such as the date limit set by the other overload,
            // with only the expiry check.
            this.dataTarife.Criteria = CriteriaOperator.Parse("[Expired] = false");
            this.dataTarife.Load();
        }

        public void loadDataTarifeAll(Session uow) {
            if (this.dataTarife == null || !this.dataTarife.IsLoaded)
                this.dataTarife = new XPCollection<tblTarifeTeilnehmer>(uow);

            // A collection that still carries a filter is cleared and refetched, so this call
            // always ends up with all tariffs.
            if (this.dataTarife != null && !String.IsNullOrEmpty(this.dataTarife.CriteriaString)) {
                // An empty string parses to a null criteria, which removes the filter.
                dataTarife.Criteria = CriteriaOperator.Parse(String.Empty);
                this.dataTarife.Reload();
            }

            this.dataTarife.Load();
        }

        public static void reloadTarif(tblTarifeTeilnehmer t, UnitOfWork uow)
        {
            uow.Reload(t);
        }

        public static void reloadTarif(tblTarifeTeilnehmer t, Session uow)
        {
            uow.Reload(t);
        }

        /// <summary>
        /// Drops the filter and refetches all tariffs into the existing collection; `dataTarife`
        /// must already exist from a load call.
        /// </summary>
        public void loadAdditionalDataTarife(Session uow) {
            dataTarife.Criteria = CriteriaOperator.Parse(String.Empty);
            this.dataTarife.Reload();
        }

        /// <summary>
        /// Collects the trainers' courses and, when `kundenausblenden` is true, limits
        /// `xpTeilnehmerIntern` to everyone who shares a course date with the trainers, plus each
        /// such person's whole group.
        /// </summary>
        public void handleTrainerSichten(List<Int32> TrainerIDs, bool kurseaufblenden, bool kundenausblenden) {

            var w = from c in new XPQuery<tblNMKurseTeilnehmer>(XpoDefault.Session)
                    where TrainerIDs.Contains(c.RefIDtblTeilnehmer.TNID)
                    select c;

            var qq = from c in w

                     select new {
                         AutoIDKursDates = c.RefIDtblKursTimeline.AutoIDKursDates,
                         Guid = c.RefIDtblKursTimeline.GuidKursID
                     };


            // Each course GUID is added to `TrainerGuidKurse` only once, even across repeated
            // calls.
            foreach (var o in qq.Distinct()) {
                if (!TrainerGuidKurse.Contains(o.Guid.GuidKursID)) TrainerGuidKurse.Add(o.Guid.GuidKursID);
            }

            List<Int32> KursenummernDerSichten = new List<Int32>();

            var qqa = from c in w
                      select new {
                          AutoIDKursDates = c.RefIDtblKursTimeline.AutoIDKursDates
                      };
            KursenummernDerSichten.AddRange(qqa.Distinct().Select(d => d.AutoIDKursDates).ToList());


            // All participants of the trainers' course dates; the query is enumerated twice below,
            // so it runs against the database twice.
            var teilnehmerIDSichten = from c in (from c in new XPQuery<tblNMKurseTeilnehmer>(XpoDefault.Session)
                                                 where KursenummernDerSichten.Contains(c.RefIDtblKursTimeline.AutoIDKursDates)
                                                 select c)
                                      select new {
                                          TNID = c.RefIDtblTeilnehmer.TNID
                                      };

            List<Int32> filterTeilnehmerIDs = new List<Int32>();

            foreach (var tn in teilnehmerIDSichten.Distinct()) {

                filterTeilnehmerIDs.Add(tn.TNID);

            }
            // Trainers are added too, so they stay visible even without other participants; the
            // list may hold repeats, which the `InOperator` tolerates.
            filterTeilnehmerIDs.AddRange(TrainerIDs);
            foreach (var tnn in teilnehmerIDSichten.Distinct()) {

                var v = from c in this.xpTeilnehmerIntern
                        where c.TNID == tnn.TNID
                        select c;

                var teilnehmer = v.FirstOrDefault();
                if (teilnehmer != null) {
                    // Everyone with the same `GroupIndex` as a found participant is added, e.g.
                    // all people of one company when one of them attends.
                    int group = teilnehmer.GroupIndex;
                    var vv = from c in this.xpTeilnehmerIntern
                             where c.GroupIndex == @group
                             select c;

                    foreach (var tv in vv) {
                        if (!filterTeilnehmerIDs.Contains(tv.TNID))
                            filterTeilnehmerIDs.Add(tv.TNID);
                    }
                }
            }

            if (kundenausblenden)
                this.xpTeilnehmerIntern.Filter = new InOperator("TNID", filterTeilnehmerIDs);
        }

        public void getKurseZumSplitten() {
            // Pools flagged `OnCourseFilled == 1`, keyed by `IDKursPool`; `ToDictionary` throws if
            // two pools share that ID.
            var kursPools = (from x in new XPQuery<tblKursPool>(XpoDefault.Session) where x.OnCourseFilled == 1 select x).ToDictionary(x => x.IDKursPool);

            // Cleared first, so the list holds only the result of this call.
            splitList.Clear();

            var vk = from c in new XPQuery<tblKursTimelineMainEntry>(XpoDefault.Session)
                     where kursPools.Keys.Contains(c.KursIDReftblKursPool.IDKursPool) && c.Status == EnumKursStatus.eSal
                     select c;

            foreach (var o in vk) {
                // Calculated fields are refreshed before the entry is put in the split list.
                o.updateCalculatedFields();
                splitList.Add(o);

            }


        }

        /// <summary>
        /// Parses fixed-width ESR lines: code from position 12 (27 characters), amount from
        /// position 39 (10), date from position 71 (6); a line shorter than 77 characters throws
        /// `ArgumentOutOfRangeException`.
        /// </summary>
        public void createESRListeFromString(List<string> esrList) {
            ESRV11LeseListe.Clear();
            Int32 i = 1;
            foreach (string o in esrList) {
                esrV11Code eCode = new esrV11Code() {
                    esrCode = o.Substring(12, 27),
                    Betrag = o.Substring(39, 10),
                    Datum = o.Substring(71, 6)
                };
                // With `i` starting at 1, the last line is never added, e.g. three lines give two
                // codes.
                if (esrList.Count > i) ESRV11LeseListe.Add(eCode);
                i++;
            }

        }

        /// <summary>
        /// Flattens stored custom data sheets into one row per field. Filtering by company data
        /// takes precedence over filtering by sheet name; with neither flag set, an empty list is
        /// returned.
        /// </summary>
        public BindingList<CustomDataExtensionsWithWorkflowWithNames> allCustomDataCollections(filterCustomDataObject filter, Session ses) {
            BindingList<CustomDataExtensionsWithWorkflowWithNames> allfieldsList = new BindingList<CustomDataExtensionsWithWorkflowWithNames>();
            if (filter.FilterByCompanyData) {
                var TNID = filter.PersonTNID;

                var v = from c in new XPQuery<tblTeilnehmer>(ses)
                        where c.TNID == TNID
                        select c;

                var selectedTN = v.FirstOrDefault();

                // An unknown TNID returns the empty list rather than throwing.
                if (selectedTN == null) return allfieldsList;

                var all = from c in new XPQuery<tblTeilnehmer>(ses)
                          where c.GroupIndex == selectedTN.GroupIndex
                          select c;

                // Sheets of the selected person or of anyone in the same group.
                var v1 = from c in new XPQuery<tblTeilnehmerCommonStorages>(ses)
                         where (c.RefTotblTeilnehmer == selectedTN || all.Contains(c.RefTotblTeilnehmer))
                         select c;

                foreach (var i in v1) {
                    string superiorName = String.Empty;

                    CustomDataExtensionListWithWorkFlow endClass = i.getClassStorage(i.ClassStorage);
                    foreach (CustomDataExtensionsWithWorkflow y in endClass.data) {
                        var B = new CustomDataExtensionsWithWorkflowWithNames();
                        B.CustomerName = i.RefTotblTeilnehmer.DisplayName;
                        B.CustomerSuperiorDataName = superiorName;
                        B.DateCreated = i.DateCreated;
                        // The display name is the sheet description followed by its short creation
                        // date and storage id in parentheses, which keeps sheets with the same
                        // description apart.
                        B.NameOf = i.Description + " (" + i.DateCreated.ToShortDateString() + "-" + i.id.ToString() + ")";
                        B.value = y.value;
                        B.valueType = y.valueType;
                        B.Description = y.Description;
                        B.isMutliSelectable = y.isMutliSelectable;
                        B.isRequired = y.isRequired;
                        B.listItems = y.listItems;
                        B.SheetName = i.Description;
                        allfieldsList.Add(B);
                    }

                }

            }
            else if (filter.FilterBySheetName) {
                // Exact match on the sheet description across all people.
                var v1 = from c in new XPQuery<tblTeilnehmerCommonStorages>(ses)
                         where c.Description == filter.SheetName
                         select c;

                foreach (var i in v1) {
                    string superiorName = String.Empty;

                    CustomDataExtensionListWithWorkFlow endClass = i.getClassStorage(i.ClassStorage);
                    foreach (CustomDataExtensionsWithWorkflow y in endClass.data) {
                        CustomDataExtensionsWithWorkflowWithNames B = new CustomDataExtensionsWithWorkflowWithNames();
                        B.CustomerName = i.RefTotblTeilnehmer.DisplayName;
                        B.CustomerSuperiorDataName = superiorName;
                        B.DateCreated = i.DateCreated;
                        B.NameOf = i.Description + " (" + i.DateCreated.ToShortDateString() + "-" + i.id.ToString() + ")";
                        B.value = y.value;
                        B.valueType = y.valueType;
                        B.Description = y.Description;
                        B.isMutliSelectable = y.isMutliSelectable;
                        B.isRequired = y.isRequired;
                        B.listItems = y.listItems;
                        B.SheetName = i.Description;
                        allfieldsList.Add(B);
                    }
                }

            }

            return allfieldsList;
        }

      
        /// <summary>
        /// Lädt die Referenzobjekte für die Daten der Kurskoordination / "Lädt" lädt nur neue Objekte nicht im durch die Session intern verwalteten Cache sind !
        /// </summary>
        public void loadKurskoordinatoren(List<string> gebiet) {

            // One query object is reused for every area; each LINQ expression on it runs as its
            // own database query.
            DevExpress.Xpo.XPQuery<tblKursTimeline> v1 = new XPQuery<tblKursTimeline>(XpoDefault.Session);

            foreach (string gebiet1 in gebiet) {

                // The area match is a substring test on `GebietsZuordnung`, and cancelled and
                // archived entries are left out here.
                var vddd = from c in v1
                           where c.GebietsZuordnung.Contains(gebiet1) && c.Status != EnumKursStatus.eAbgesagt && c.Status != EnumKursStatus.eArchiviert
                           select c;

                if (this.xpKursKoordinatoren == null) this.xpKursKoordinatoren = new XPCollection<tblKursTimeline>();
                // With loading disabled, the collection holds only the entries added here and does
                // not fetch from the database itself.
                this.xpKursKoordinatoren.LoadingEnabled = false;
                this.xpKursKoordinatoren.AddRange(vddd.ToList());




                var v = from c in v1
                        where c.GebietsZuordnung.Contains(gebiet1)
                        select c;


                // Course GUIDs include cancelled and archived entries. `Distinct` applies within
                // one area's query only, so an entry in two matching areas is appended once per
                // area.
                kursKoordinatorenKurse.AddRange(v.Select(x => x.GuidKursID).Distinct().Select(x => x.GuidKursID).ToList());
            }
        }

        /// <summary>
        /// Reload liest neue timeline Einträge aus der Datenbank und aktualisiert diese. 
        /// Objekte im Central Local Cache (Referenzen an xpcollections) müssen so neu von der DB Session  geholt werden.
        /// </summary>
        public void reloadAllTimeLineData() {
            // Only entries starting later than 30 days before today are reloaded; an entry
            // starting exactly 30 days ago is skipped.
            var startTime = DateTime.Today.Date;
            foreach (tblKursTimeline a in this.xpKursTermineIntern) {

                if (a.StartTime.Date > startTime.AddDays(-30))
                    DevExpress.Xpo.XpoDefault.Session.Reload(a);
            }
        }

        /// <summary>
        /// Liste mit Auslastungsdaten für das Auslastungsmodul aktualisieren.
        /// </summary>
        /// <param name="mitBeendet">Falls beendete KUrse aus der Liste gefiltert werden sollen</param>
        public void loadAuslastungslist(bool mitBeendet, Int32 days, List<Guid> guidIDItems) {
            // Forwards to the overload that takes a session, using the default session.
            loadAuslastungslist(mitBeendet, DevExpress.Xpo.XpoDefault.Session, days, guidIDItems);
        }
    }
}
