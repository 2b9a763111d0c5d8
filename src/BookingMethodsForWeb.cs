/*
 * Books one participant into a course from a web booking and records the result in the database.
 * The instance addPersonToCourse passes the course's dates to the static overload, which checks
 * the participant and the course and sets up the shared booking form. That form is confirmed
 * without a dialog, and terminierungsProcess then writes one attendance row for each booked date.
 * Afterwards changeKursStatus recalculates each date's status and full flag. State moves between
 * the steps through static fields of BookingMethods, the globaleWerte and publicProperties
 * singletons, and the single frmBookingSpecificationsNewPriceModel instance, so those steps must
 * run in this order.
 */
namespace K3Daten
{
    using Itenso.TimePeriod;
    using K3.classes;
    using K3CommonControlsLibrary;
    using K3Daten.Data;
    using K3DBAL.FreeBusyLookup;
    using KursOrganizer;
    using System;
    using DevExpress.Xpo;
    using DevExpress.Xpo.DB;
    using System.Data;

    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Forms;
    using DevExpress.Data.Filtering;
    using DevExpress.Utils;
    using DevExpress.XtraSplashScreen;
    using DevExpress.XtraEditors;

    /// <summary>
    /// Holds the per-booking working state (selected dates, participant list, waiting-list ids) for
    /// the instance entry point, plus static helpers that work only on their arguments and on
    /// shared singletons.
    /// </summary>
    public class BookingMethodsForWeb
    {
        /// <summary>
        /// Entry point for a web booking. A null participant or course returns without any effect.
        /// It calls the static overload with NoDialogs true and FromWarteListe false. On success it
        /// clears later-invoicing flags, reloads the participant list and tariff history,
        /// recalculates course status, and, when the participant list grew, raises the web course's
        /// participant count.
        /// </summary>
        public void addPersonToCourse(tblTeilnehmer teil, tblKursTimelineMainEntry main, Session session, string window)
        {

            // BookingMethods reads this static session, so it has to be set before the booking
            // form or any other BookingMethods code runs.
            BookingMethods.usedSession = session;
            DateTime winterbooking = DateTime.Today;
            bool checker = true;

            if (teil == null)
            {
                return;
            }
            else if (main == null)
            {
                return;
            }

            predecessorCheckState stateCheck = checkPredecessorCourses(main, teil, session);
            switch (stateCheck)
            {
                case BookingMethodsForWeb.predecessorCheckState.FoundPredecessor:
                    {
                        break;
                    }
                case BookingMethodsForWeb.predecessorCheckState.NothingDefiened:
                case BookingMethodsForWeb.predecessorCheckState.foundNothing:
                case BookingMethodsForWeb.predecessorCheckState.visitedButNoExamFound:
                    {
                        break;
                    }
            }


            string extra = main.ExtraKostenTabelle;
            // Copied from the global settings here and read again at the web shop update after the
            // booking.
            UseWebShop = this.globalWerte.NutzeWebShop;


            // The selection always ends up as the course's own timeline collection, so every date
            // of the course is passed to the booking.
            if (this.xpSelectedTimeLine == null)
                this.xpSelectedTimeLine = new XPCollection<tblKursTimeline>(session);
            this.xpSelectedTimeLine = main.KursTimeLine;

            // Participant list taken before the booking. Its count is the baseline compared after
            // the booking to decide whether the web count is raised.
            this.dtDistinctTeilnehmer = loadDistinctTeilnehmer(main.GuidKursID, main.StartTime, main.EndTime, session);
            string ppd = string.Empty;
            // The checker flag is passed as NoDialogs, which is always true here. The booking form
            // is confirmed without user input.
            if (addPersonToCourse(this.xpSelectedTimeLine, teil, main, this.PropertiesClass, checker, false, this.IDFromWarteListe, this.IDGuidFromWarteListe, this.dtDistinctTeilnehmer, null, window, false, session, out ppd,false) == abschlussDerBuchung.nichtErfolgt)
            {
                // A refused booking only resets the web payment flag. No rows are changed.
                this.globalWerte.setPaymentStatusFromWebBooking = false;
            }
            else
            {

                // When the booking form leaves a tariff in this static field, every row of this
                // participant in this course that is still marked for later invoicing is switched
                // back to normal invoicing.
                if (BookingMethods.tarifToSetFromBookingFormForAvoidCreatingContract != null)
                {
                    XPQuery<tblNMKurseTeilnehmer> boookings = new XPQuery<tblNMKurseTeilnehmer>(session);
                    // Matches rows through their date's main entry and the participant's TNID.
                    // Rows without a date are excluded first, so the navigation does not reach a
                    // null reference.
                    var importantbooking = from c in boookings
                                           where c.RefIDtblKursTimeline != null && c.RefIDtblKursTimeline.GuidKursID == main && c.RefIDtblTeilnehmer.TNID == teil.TNID && c.NachtraeglicheRechnungslegung == true
                                           select c;
                    foreach (var saveBooking in importantbooking)
                    {
                        saveBooking.NachtraeglicheRechnungslegung = false;
                        saveBooking.Save();
                        // Each changed row is registered as a replication change in the same
                        // session it was saved in.
                        if (globaleWerte.Instance().nutzeReplikation)
                        {
                            HelperClassStreamHelper.setReplikationsEintraege(replikationsStatus.propClass.tblNMKurseTeilnehmer,
                                                         replikationsStatus.repStatus.changed,
                                                         saveBooking.repGuid, session);
                        }
                    }

                }
                // The flag is reset on both branches, so it never outlives a single web booking.
                this.globalWerte.setPaymentStatusFromWebBooking = false;

                var guid = main.GuidKursID;
                // The second count is loaded after the booking. For example, 7 rows before and 8
                // after satisfies 7 < 8, so the web shop count is raised. If the participant was
                // already listed, both counts are 8 and nothing changes.
                int bookCount = dtDistinctTeilnehmer.Count;
                int bookCountPre = loadDistinctTeilnehmer(main.GuidKursID, main.StartTime, main.EndTime, session).Count;


                // The only difference between the two calls is the flag passed for the last-price
                // display setting. The history is stored in dtTarifeTeilnehmer.
                if (this.PropertiesClass.TarifBuchungBuchungsmaskeAnzeigeLetzterPreis == CProperties.boolVal.Wahr)
                    dtTarifeTeilnehmer = K3Daten.procHelper.dtMapTarifHistory(teil.TNID, true, session, window);
                else
                    dtTarifeTeilnehmer = K3Daten.procHelper.dtMapTarifHistory(teil.TNID,false, session, window);
                // changeKursStatus takes a List, so the XPO collection is copied into one.
                List<tblKursTimeline> xpSelectedTimeLineList = new List<tblKursTimeline>(xpSelectedTimeLine);
                // Runs after the attendance rows exist, so the occupancy data it reloads already
                // includes the new participant.
                changeKursStatus(main, xpSelectedTimeLineList, session);

                if (UseWebShop && bookCount < bookCountPre)
                {
                    try
                    {
                        // echteKursbuchung is set by the static overload. It is true here because
                        // NoDialogs forces anzahldoublesNichtErlaubt to true.
                        if (globalWerte.echteKursbuchung)
                        {

                            if (!languageChoise.useMultiLanguageSupport)
                            {
                                // Without multi-language support a single web course record is
                                // reloaded before the increment, so the count builds on the stored
                                // value and not on a cached one.
                                tblKursDetailsProc amk = dbLookUp.getWebKursByGuid(guid.ToString(), session);
                                session.Reload(amk);
                                amk.TeilnehmerAnzahl = amk.TeilnehmerAnzahl + 1;
                                amk.Save();
                            }
                            else
                            {
                                // With multi-language support, dbLookUp updates the web course
                                // entries for each language.
                                dbLookUp.updateMultiLingualWebKursGuids(guid.ToString(), session, true);
                            }

                        }
                    }
                    catch
                    {

                    }


                }

            }
        }

        /// <summary>
        /// Classifies the participant's history against the predecessor courses listed on the
        /// course's pool entry. NothingDefiened means no predecessors are listed. foundNothing
        /// means the participant has no course-linked contract in a predecessor course.
        /// FoundPredecessor means at least one such contract has passFailTest set.
        /// visitedButNoExamFound means such contracts exist but none passed.
        /// </summary>
        public static predecessorCheckState checkPredecessorCourses(tblKursTimelineMainEntry mainToCheck, tblTeilnehmer teilToCheck, Session session)
        {
            IQueryable<tblKursPool> coursesList;
            // The stored predecessor text is split into a list whose entries are compared with the
            // repGuid of pool courses.
            List<string> predecessorList = HelperClassStreamHelper.convertToList(mainToCheck.KursIDReftblKursPool.CoursePredecessors);
            // Either an empty parsed list or an empty source string counts as "nothing defined".
            if (predecessorList.Count == 0 || string.IsNullOrEmpty(mainToCheck.KursIDReftblKursPool.CoursePredecessors))
                return predecessorCheckState.NothingDefiened;

            XPQuery<tblKursPool> kursPool = new XPQuery<tblKursPool>(session);
            // The query is deferred, so it is evaluated only when validPriors is enumerated.
            coursesList = from c in kursPool where predecessorList.Contains(c.repGuid) select c;

            // Contracts without a course cannot point to a pool entry, so they are filtered out
            // before the predecessor match.
            List<tblTarifeTeilnehmer> tnTarife = teilToCheck.TarifeTeilnehmer.Where(x => x.GuidIDFromCourse != null).ToList();

            if (tnTarife.Count == 0)
                return predecessorCheckState.foundNothing;
            // validPriors is lazy and is evaluated again by Count and again by the foreach loop.
            var validPriors = tnTarife.Where(c => coursesList.Contains(c.GuidIDFromCourse.KursIDReftblKursPool));

            if (validPriors.Count() == 0)
                return predecessorCheckState.foundNothing;

            predecessorCheckState result = predecessorCheckState.visitedButNoExamFound;

            // Returns at the first passed contract. For example, with three matching contracts
            // where only the second passed, the result is FoundPredecessor after two iterations.
            foreach (var validPrior in validPriors)
            {
                if (validPrior.passFailTest)
                    return predecessorCheckState.FoundPredecessor;
            }
            return result;
        }

        /// <summary>
        /// Builds the booking form's participant list for one course. It loads the distinct
        /// participants in the date range, sets SortNR according to the sorting setting, and fills
        /// in each participant's first course day. Depending on settings it then appends cancelled
        /// contracts and global waiting-list entries.
        /// </summary>
        private List<DataRepresentationParticipantslist> loadDistinctTeilnehmer(Guid guid, DateTime start, DateTime end, Session session)
        {
            // Moves the end forward by 23:59 so a bare date covers its whole last day. An end at
            // midnight becomes 23:59 of the same day, while an end of 18:00 becomes 17:59 of the
            // next day.
            end = end.AddHours(23.0).AddMinutes(59.0);
            // The start is cut to its date, so dates earlier on the first day are included.
            List<DataRepresentationParticipantslist> dtDistinctTeilnehmerDatum = procHelper.dtMapDistinctTeilnehmerDatumBookingMaske(guid, start.Date, end, session);

            // The three sorting checks are separate ifs on one setting, so at most one applies.
            // With any other setting, SortNR keeps the value delivered by procHelper.
            if (PropertiesClass.TeilnehmerListenSortierung == CProperties.Teilnehmerlistensortierung.nachName)
            {
                foreach (DataRepresentationParticipantslist dr in dtDistinctTeilnehmerDatum)
                {
                    dr.SortNR = dr.Kursgruppenbildung;
                }
            }
            if (this.PropertiesClass.TeilnehmerListenSortierung == CProperties.Teilnehmerlistensortierung.nachZeitpunktderAnmeldung)
            {
                foreach (DataRepresentationParticipantslist dr in dtDistinctTeilnehmerDatum)
                {
                    // Local waiting-list rows sort by their link-table id, and booked rows sort by
                    // their contract id.
                    if (dr.WarteListe)
                        dr.SortNR = dr.IDNMTable;
                    else
                        dr.SortNR = dr.AutoIDNMTeilnehmerTarife;
                }
            }
            if (this.PropertiesClass.TeilnehmerListenSortierung == CProperties.Teilnehmerlistensortierung.nachZeitpunktderAnmeldungMitWarteliste)
            {
                foreach (DataRepresentationParticipantslist dr in dtDistinctTeilnehmerDatum)
                {
                    dr.SortNR = dr.AutoIDNMTeilnehmerTarife;
                }
            }
            // ErsterKursTag is filled only for rows loaded from the database. The cancelled and
            // waiting-list rows appended below come after this loop and keep their default.
            XPQuery<tblNMKurseTeilnehmer> nm = new XPQuery<tblNMKurseTeilnehmer>(session);
            foreach (DataRepresentationParticipantslist dr in dtDistinctTeilnehmerDatum)
            {
                int reltnnid = dr.TNID;
                // Takes the earliest start time among this participant's dated rows for this
                // course.
                var vrb = (from c in nm where c.RefIDtblKursTimeline != null && c.RefIDtblTeilnehmer.TNID == reltnnid && c.GuidIDKurs == guid select c).Min(x => x.RefIDtblKursTimeline.StartTime);

                dr.ErsterKursTag = vrb;
            }

            // Cancelled (expired) contracts of the course are appended with storno set and
            // Teilnehmer false, so they are not counted as participants by validateFreiePlaetze.
            if (PropertiesClass.TeilnehmerlistenBuchungsmaskeMitStornosAnzeigen == CProperties.TeilnehmerlistenMitStornosAnzeigen.anzeigen)
            {
                XPQuery<tblTarifeTeilnehmer> tarifteib = new XPQuery<tblTarifeTeilnehmer>(session);
                var globplatzhalterteilnehmer = from c in tarifteib where c.GuidIDFromCourse.GuidKursID == guid && c.Expired == true select c;

                foreach (tblTarifeTeilnehmer tarifTN in globplatzhalterteilnehmer)
                {
                    DataRepresentationParticipantslist drr = new DataRepresentationParticipantslist
                    {
                        GuidKursID = tarifTN.GuidIDFromCourse.GuidKursID.ToString(),
                        Anrede = tarifTN.RefToTeilnehmer.Anrede,
                        Nachname = tarifTN.RefToTeilnehmer.Nachname,
                        Vorname = tarifTN.RefToTeilnehmer.Vorname,
                        Teamleiter = false,
                        SortNR = 999999,
                        WarteListe = false,
                        Teilnehmer = false,
                        Assistent = false,
                        Unentschlossen = false,
                        TNID = tarifTN.RefToTeilnehmer.TNID,
                        Buchungsvermerk = tarifTN.Buchungsvermerk,
                        BestaetigungBrief = tarifTN.anmeldungGenerated,
                        AutoIDNMTeilnehmerTarife = tarifTN.AutoIDNMTeilnehmerTarife,
                        storno = true,
                        globaleWarteliste = false,
                        Contract = tarifTN
                    };
                    dtDistinctTeilnehmerDatum.Add(drr);
                }
            }

            // The three waiting-list modes differ only in their filter: entries for exactly this
            // course, entries for the course's pool type, or entries for the pool type at the
            // course's location. Open entries (Erledigt false) are the only ones used, and a
            // Guid.Empty course adds none.
            if ((PropertiesClass.TeilnehmerlistenMitGlobalenWartelistenEintraegenAnzeigen == CProperties.wartelistenOptionAnzeigeGlobaleWarteliste.ohnefachspezifischerWarteliste) && (guid != Guid.Empty))
            {
                XPQuery<tblGlobalWaitingList> yxc = new XPQuery<tblGlobalWaitingList>(session);
                var qqer = from c in yxc where c.Erledigt == false && c.GuidSpeziellerKurs == guid select c;

                foreach (var trr in qqer)
                {
                    // Participants are taken from the shared cache. Entries whose participant is
                    // not found there are skipped.
                    tblTeilnehmer reqq = data.xpTeilnehmerIntern.Lookup(trr.idTeilnehmer);
                    if (reqq != null)
                    {
                        DataRepresentationParticipantslist drr = new DataRepresentationParticipantslist
                        {
                            GuidKursID = trr.GuidSpeziellerKurs.ToString(),
                            Anrede = reqq.Anrede,
                            Nachname = reqq.Nachname,
                            Vorname = reqq.Vorname,
                            Teamleiter = false,
                            SortNR = 100000 + trr.ID,
                            WarteListe = true,
                            Teilnehmer = false,
                            Assistent = false,
                            Unentschlossen = false,
                            TNID = reqq.TNID,
                            Buchungsvermerk = trr.Headline + " - " + trr.Notiz,
                            BestaetigungBrief = false,
                            AutoIDNMTeilnehmerTarife = 0,
                            globaleWarteliste = true
                        };
                        dtDistinctTeilnehmerDatum.Add(drr);
                    }
                }
            }
            if (PropertiesClass.TeilnehmerlistenMitGlobalenWartelistenEintraegenAnzeigen == CProperties.wartelistenOptionAnzeigeGlobaleWarteliste.nureLocationWarteliste && (guid != Guid.Empty))
            {
                // The main entry is looked up again from the guid. If it cannot be found, nothing
                // is added for the type-based mode.
                tblKursTimelineMainEntry saves = dbLookUp.getMaintimelineByGuid(guid, session);
                if (saves != null)
                {

                    XPQuery<tblGlobalWaitingList> yxc = new XPQuery<tblGlobalWaitingList>(session);
                    // idKursart is matched against the pool id of the course, so entries for any
                    // date of the same course type qualify.
                    var qqer = from c in yxc where c.Erledigt == false && c.idKursart == saves.KursIDReftblKursPool.IDKursPool select c;

                    foreach (var trr in qqer)
                    {
                        tblTeilnehmer reqq = data.xpTeilnehmerIntern.Lookup(trr.idTeilnehmer);
                        if (reqq != null)
                        {
                            DataRepresentationParticipantslist drr = new DataRepresentationParticipantslist
                            {
                                GuidKursID = trr.GuidSpeziellerKurs.ToString(),
                                Anrede = reqq.Anrede,
                                Nachname = reqq.Nachname,
                                Vorname = reqq.Vorname,
                                Teamleiter = false,
                                SortNR = 100000 + trr.ID,
                                WarteListe = true,
                                Teilnehmer = false,
                                Assistent = false,
                                Unentschlossen = false,
                                TNID = reqq.TNID,
                                Buchungsvermerk = trr.Headline + " - " + trr.Notiz,
                                BestaetigungBrief = false,
                                AutoIDNMTeilnehmerTarife = 0,
                                globaleWarteliste = true
                            };
                            dtDistinctTeilnehmerDatum.Add(drr);
                        }
                    }
                }
            }
            if (PropertiesClass.TeilnehmerlistenMitGlobalenWartelistenEintraegenAnzeigen == CProperties.wartelistenOptionAnzeigeGlobaleWarteliste.nurStandortspezifischeWarteliste && (guid != Guid.Empty))
            {
                tblKursTimelineMainEntry saves = dbLookUp.getMaintimelineByGuid(guid, session);
                if (saves != null)
                {

                    XPQuery<tblGlobalWaitingList> yxc = new XPQuery<tblGlobalWaitingList>(session);
                    // Adds the location filter, reached through the room's site, on top of the
                    // course type.
                    var qqer = from c in yxc where c.Erledigt == false && c.idKursart == saves.KursIDReftblKursPool.IDKursPool && c.idLocation == saves.KursRaumID.tblKursstandorte.KursStandortID select c;

                    foreach (var trr in qqer)
                    {
                        tblTeilnehmer reqq = data.xpTeilnehmerIntern.Lookup(trr.idTeilnehmer);
                        if (reqq != null)
                        {
                            DataRepresentationParticipantslist drr = new DataRepresentationParticipantslist
                            {
                                GuidKursID = trr.GuidSpeziellerKurs.ToString(),
                                Anrede = reqq.Anrede,
                                Nachname = reqq.Nachname,
                                Vorname = reqq.Vorname,
                                Teamleiter = false,
                                SortNR = 100000 + trr.ID,
                                WarteListe = true,
                                Teilnehmer = false,
                                Assistent = false,
                                Unentschlossen = false,
                                TNID = reqq.TNID,
                                Buchungsvermerk = trr.Headline + " - " + trr.Notiz,
                                BestaetigungBrief = false,
                                AutoIDNMTeilnehmerTarife = 0,
                                globaleWarteliste = true
                            };
                            dtDistinctTeilnehmerDatum.Add(drr);
                        }
                    }
                }

            }


            return dtDistinctTeilnehmerDatum;
        }

        /// <summary>
        /// Checks a booking and prepares it, returning nichtErfolgt with a translated ErrMsg at the
        /// first failed check. The checks in order are: participant, block keyword, course,
        /// cancelled status, date selection, course identity, company entry, ended course, and
        /// duplicates. With NoDialogs it loads the shared booking form and confirms it in code.
        /// Then it creates attendance rows through terminierungsProcess unless contract creation is
        /// switched off.
        /// </summary>
        public static BookingMethodsForWeb.abschlussDerBuchung addPersonToCourse(
            XPCollection<tblKursTimeline> xpSelectedTimeLine, tblTeilnehmer teil, 
            tblKursTimelineMainEntry main, CProperties PropertiesClass, bool NoDialogs,
            bool FromWarteListe, int IDFromWarteListe, Guid IDGuidFromWarteListe, 
            List<DataRepresentationParticipantslist> dtDistinctTeilnehmer, 
            DevExpress.XtraSplashScreen.SplashScreenManager splash, string window, 
            bool NutzeKursPoolDefinitionFuerBuchung, Session session, out string ErrMsg, bool TeilBuchungAusgewaehlt = false )
        {
            bool istverlaengerungAktion = false;
            DateTime winterbooking = DateTime.Today;
            // Reset so that a contract from an earlier booking cannot be mistaken for one made by
            // this call.
            BookingMethods.lastContract = null;
            ErrMsg = "";

            if (teil == null)
            {
                return abschlussDerBuchung.nichtErfolgt;
            }
            else
            {
                // A participant whose MultiplikatorBeschreibung list contains the configured block
                // keyword is refused. An empty keyword disables this check.
                var tns = HelperClassStreamHelper.convertToList(teil.MultiplikatorBeschreibung);
                if (tns.Count > 0 && !string.IsNullOrEmpty(PropertiesClass.SchluesselwortFuerKundensperrung))
                    if (tns.Contains(PropertiesClass.SchluesselwortFuerKundensperrung))
                        {
                            ErrMsg = TranslationStrings.TLS_KundehatSperrvermerkt;
                            return abschlussDerBuchung.nichtErfolgt;
                        }

                if (main == null)
                {
                    ErrMsg = TranslationStrings.TLS_Kurswaehlen;
                    return abschlussDerBuchung.nichtErfolgt;
                }
                else
                    if (main.Status == buchungsStatus.ausgefallen || main.Status == buchungsStatus.abgesagt)
                    {
                        ErrMsg = TranslationStrings.TLS_PersonhinzubuchenFehler;
                        return abschlussDerBuchung.nichtErfolgt;
                    }

                Guid maingud = main.GuidKursID;

                Guid timeguid = Guid.Empty;

                if (xpSelectedTimeLine == null)
                {
                    ErrMsg = TranslationStrings.TLS_Kurswaehlen;
                    return abschlussDerBuchung.nichtErfolgt;
                }


                // The first selected date has to belong to the course being booked. A selection
                // from another course gives a non-matching guid and is refused below.
                if (xpSelectedTimeLine.Count > 0)
                {
                    var xpsel = xpSelectedTimeLine[0];
                    timeguid = xpsel.GuidKursID.GuidKursID;
                }

                if (xpSelectedTimeLine.Count == 0)
                {
                    ErrMsg = TranslationStrings.TLS_TermineuebergebenFehler;
                    return abschlussDerBuchung.nichtErfolgt;
                }
                if (maingud != timeguid)
                {
                    ErrMsg = TranslationStrings.TLS_ZweiKurseimArbeitsspeicher;
                    return abschlussDerBuchung.nichtErfolgt;
                }

                bool anzahldoublesNichtErlaubt;
                bool NebenKurs;
                bool abCheckWaitingList;

                // Starts from FromWarteListe, but NoDialogs forces this to true further down, so
                // web bookings always book as participants.
                if (FromWarteListe) anzahldoublesNichtErlaubt = true;
                else anzahldoublesNichtErlaubt = false;
                NebenKurs = false;
                abCheckWaitingList = false;
                // Company entries are refused only when both the salutation is "Firma" and the
                // company flag is set.
                if (teil.Anrede == "Firma" && teil.isFirmenEintrag)
                {
                    ErrMsg = TranslationStrings.TLS_Firmenkoennenichtgebuchtwerden;
                    return abschlussDerBuchung.nichtErfolgt;
                }
                else
                    if (main.getRealLastDate < DateTime.Today && Benutzerrechte.Instance().UserPropertiesFile.NachtraeglichesBuchenVonKursen == UserProperties.RechteInvers.deaktiviert)
                    {
                        ErrMsg = TranslationStrings.TLS_Kursistbeendet;
                        return abschlussDerBuchung.nichtErfolgt;
                    }

                if ((teil == null) | (main == null))
                {
                    ErrMsg = TranslationStrings.TLS_Auswahltreffen;
                    return abschlussDerBuchung.nichtErfolgt;
                }

                // The duplicate check runs only for courses without partial booking. Coming from
                // the waiting list, or with contract creation switched off, it is bypassed.
                if (!main.KursIDReftblKursPool.PartialBooking)
                {
                    if (PropertiesClass.KursBuchungsOptionSpaeteinstiegTermineBelegen == CProperties.kursbuchungTerminBuchungBeiSpaetEinstieg.erstenTerminBuchen)
                    {

                        SelectedData saveres = procHelper.getBookingInfos(session, teil.TNID, main.GuidKursID);
                        int saveBooking = 0;
                        // Counts every existing booking row of this participant in the course. One
                        // row is enough to refuse the booking.
                        foreach (SelectStatementResultRow res in saveres.ResultSet[0].Rows)
                            saveBooking += 1;
                        if (saveBooking > 0 && !(FromWarteListe || BookingMethods.keineVertragsverwaltungErstellen))
                        {
                            ErrMsg = TranslationStrings.TLS_DoppelteEintraegeunzulaessig;
                            return abschlussDerBuchung.nichtErfolgt;
                        }

                    }
                    else {

                        SelectedData saveres = procHelper.getBookingInfosByDate(session, teil.TNID, main.GuidKursID);
                        int saveBooking = 0;
                        foreach (SelectStatementResultRow res in saveres.ResultSet[0].Rows)
                        {
                            // Only rows whose date (the second column, parsed from its string form
                            // with the current culture) is today or later count as duplicates. The
                            // method returns at the first such row.
                            if (Convert.ToDateTime(((object[])res.Values)[1].ToString()) >= DateTime.Today)
                                saveBooking += 1;

                            if (saveBooking > 0 && !(FromWarteListe || BookingMethods.keineVertragsverwaltungErstellen))
                            {
                                ErrMsg = TranslationStrings.TLS_DoppelteEintraegeunzulaessig;
                                return abschlussDerBuchung.nichtErfolgt;
                            }
                        }

                    }


                }
                // Besides its result, this call resets BookingMethods.bookOnLaterDates and may
                // recalculate the course's derived fields.
                bool gmaxparticipants = validateFreiePlaetze(main, dtDistinctTeilnehmer, session);

                // NoDialogs and waiting-list bookings book a plain participant and turn off later
                // invoicing in the shared BookingMethods state.
                if (NoDialogs || FromWarteListe)
                {
                    anzahldoublesNichtErlaubt = true;
                    NebenKurs = false;
                    abCheckWaitingList = false;
                    BookingMethods.BuchungMitSpätererRechnungslegung = false;
                }

                // Global flag that the instance caller reads to decide whether to raise the web
                // shop count.
                if (anzahldoublesNichtErlaubt) globaleWerte.Instance().echteKursbuchung = true;
                else globaleWerte.Instance().echteKursbuchung = false;

                // A participant whose first name equals the single listed literal skips the
                // booking form entirely, and sell stays empty.
                List<string> excludeBigComputingTime = new List<string>();
                excludeBigComputingTime.Add("*****");
                // Empty collection with loading switched off, so it never pulls every date from
                // the database. It is passed as the partial-booking selection and is later filled
                // by terminierungsProcess.
                XPCollection<tblKursTimeline> sell = new XPCollection<tblKursTimeline>(session);
                sell.LoadingEnabled = false;
                if (anzahldoublesNichtErlaubt &&  !excludeBigComputingTime.Contains(teil.Vorname))
                {
                    DateTime ersterKursTag = DateTime.MaxValue;
                    if (main.KursIDReftblKursPool.lastBookingDateCalculationHelper == 0)
                    {
                        ersterKursTag = main.getRealFirstDate.AddDays(-1 * K3.classes.publicProperties.Instance().PropertiesClass.AnmeldeschlussBerechnungInTagen);
                    }
                    else
                    {
                        ersterKursTag = main.getRealFirstDate.AddDays(-1 * main.KursIDReftblKursPool.lastBookingDateCalculationHelper);
                    }
                    //erster Kurstag ermitteln
                    if (main.Status == buchungsStatus.terminierungPflicht && !istverlaengerungAktion)
                    {
                        if (PropertiesClass.KursBuchungsOptionSpaeteinstiegTermineBelegen == CProperties.kursbuchungTerminBuchungBeiSpaetEinstieg.ausgewaehlteTermineWirdStattfindenBuchen)
                        {
                            foreach (tblKursTimeline dr in xpSelectedTimeLine)
                            {
                                if (dr.StartTime > DateTime.Today)
                                {
                                    winterbooking = dr.StartTime.Date;
                                    break;
                                }
                            }
                        }

                    }



                    // For running or waitlisted courses, the start is the earliest selected date,
                    // even one in the past. The selection is known to be non-empty at this point,
                    // so Min has a value.
                    if ((main.Status == buchungsStatus.wirdDurchgeführt) | (main.Status == buchungsStatus.Warteliste))
                    {
                        DateTime nachGanzNachVorn = xpSelectedTimeLine.Min(x => x.StartTime).Date;
                        winterbooking = nachGanzNachVorn;

                    }

                    sell.LoadingEnabled = false;
                    // Partial booking records its mode and the number of dates originally selected
                    // in BookingMethods, where the booking form reads them.
                    if (main.KursIDReftblKursPool.PartialBooking && TeilBuchungAusgewaehlt)
                    {
                            SelectedData resres = procHelper.getBookingInfos(session, teil.TNID, main.GuidKursID);
                            int tempbooking = 0;
                            foreach (SelectStatementResultRow res in resres.ResultSet[0].Rows)
                                tempbooking += 1;
                            BookingMethods.Teilbuchungsmodus = BookingMethods.kursTeilBuchungsModus.Teilbuchung;
                            BookingMethods.OrignialAnzahlKurseinheiten = xpSelectedTimeLine.Count;
                    }


                    // Under NoDialogs, later invoicing has just been forced off, so the cash query
                    // flag is set.
                    if (!BookingMethods.BuchungMitSpätererRechnungslegung)
                        BookingMethods.mitBarGeldAbfrage = true;

                    // Shared with the booking form and used by terminierungsProcess as the first
                    // date to book.
                    BookingMethods.ersterKursTag = winterbooking;

                    // The static BookingID and OnlinePaymentReceived values must be set by the
                    // caller before this point, because they are copied into the form here.
                    frmBookingSpecificationsNewPriceModel.Instance().BookingID = BookingID;
                    frmBookingSpecificationsNewPriceModel.Instance().OnlinePaymentReceived = OnlinePaymentReceived;

                    // A full booking hands the selected dates to the form. A partial booking hands
                    // over the empty sell collection.
                    if (!main.KursIDReftblKursPool.PartialBooking || !TeilBuchungAusgewaehlt)
                    {
                        BookingMethods.Teilbuchungsmodus = BookingMethods.kursTeilBuchungsModus.keineTeilbuchung;
                        frmBookingSpecificationsNewPriceModel.Instance().loadForm(teil, main, xpSelectedTimeLine, session);
                    }

                    else
                    {
                        frmBookingSpecificationsNewPriceModel.Instance().loadForm(teil, main, sell, session);
                    }


                    // Confirms the form in code, the same as pressing its button, so no dialog is
                    // shown for web bookings.
                    if (NoDialogs)
                    {
                        frmBookingSpecificationsNewPriceModel.Instance().simpleButton1_Click(session);
                    }

                }
                // With contract creation switched off, no attendance rows are written and success
                // is reported. Otherwise rows are created as participant rows (boolTeil from
                // anzahldoublesNichtErlaubt), not as makeup, interested or waiting-list rows.
                if (!BookingMethods.keineVertragsverwaltungErstellen)
                    return terminierungsProcess(TeilBuchungAusgewaehlt, xpSelectedTimeLine, NoDialogs, FromWarteListe, IDFromWarteListe, IDGuidFromWarteListe, sell, teil, main, main.GuidKursID, anzahldoublesNichtErlaubt, false, NebenKurs, abCheckWaitingList, winterbooking, session, window);
                else
                    return  abschlussDerBuchung.erfolgt;


            }
        }
        

        /// <summary>
        /// Works out the course's participant limits from the pool entry, location overrides,
        /// occupancy and pending web registrations. It returns false only in team mode, when the
        /// number of distinct teams is above getMaxTeilnehmer, and true in every other case.
        /// </summary>
        private static bool validateFreiePlaetze(tblKursTimelineMainEntry main, List<DataRepresentationParticipantslist> dtDistinctTeilnehmer, Session session)
        {
            int maxtn = 0;
            BookingMethods.bookOnLaterDates = false;
            int MinTN = main.KursIDReftblKursPool.TeilnehmerMin;
            // An unlimited course is treated as having a limit of 1000.
            if (!main.KursIDReftblKursPool.TeilnehmerUnlimited)
                maxtn = main.KursIDReftblKursPool.TeilnehmerLimit;
            else
                maxtn = 1000;

            try
            {
                // Location overrides apply only when positive: a minimum above 0 or a maximum
                // above 1. An override maximum of 1 is therefore ignored. A failure while reading
                // the override configuration leaves the pool values in place.
                abweichendeTeilnehmerAnzahlJeLocation abweichend = globaleWerteZentral.Instance().AbweichendeMaxTNLocations(main.KursIDReftblKursPool.AbweichendeMaxTeilnehmer);
                TeilnehmerAnzahlJeLocation abweichendeTB = abweichend.ClientConfiguration.Where(c => c.locID == main.KursRaumID.IDtblStandortDetails).FirstOrDefault();
                if (abweichendeTB != null)
                {
                    if (abweichendeTB.MinAnzahlTeilnehmer > 0)
                        MinTN = abweichendeTB.MinAnzahlTeilnehmer;
                    if (abweichendeTB.anzahlTeilnehmer > 1)
                        maxtn = abweichendeTB.anzahlTeilnehmer;
                }
            }
            catch
            {

            }



            int auslastung = dtDistinctTeilnehmer.Where(x => x.Teilnehmer).Count();       
            // For courses needing scheduling, the occupancy count is replaced by the calculated
            // maximum from today on, after the derived fields have been refreshed.
            if (main.Status == buchungsStatus.terminierungPflicht)
            {
                main.updateCalculatedFields();
                auslastung = main.maxParticipantsInCourseFromTodayOn;
            }
            int actionCartListParticipants = 0;
            // Web shop registrations that have been neither loaded nor processed are added to the
            // occupancy count.
            if (globaleWerte.Instance().NutzeWebShop)
            {
                XPQuery<tblAnmeldeformular> xpqq = new XPQuery<tblAnmeldeformular>(session);
                var xpg = from c in xpqq where c.GuidKurs == main.GuidKursID.ToString() && c.anmeldungGeladen == false && c.anmeldungVerarbeitet == false select c;
                actionCartListParticipants = xpg.Count();
                auslastung += actionCartListParticipants;

            }

            // In team mode, Buchungsvermerk is used as the team key. Past courses count their
            // expired contracts, and current courses count their active ones.
            if (main.KursIDReftblKursPool.hasTeammodus)
            {
                int minTeamteilnehmer = main.KursIDReftblKursPool.teamMinParticipants;
                int maxTeamTeilnehmer = main.KursIDReftblKursPool.teamMaxParticipants;
                // This query uses the course's own session, not the session parameter.
                XPQuery<tblTarifeTeilnehmer> tarifteib = new XPQuery<tblTarifeTeilnehmer>(main.Session);
                List<tblTarifeTeilnehmer> tarifeteilnehmer = null;
                
                if (main.EndTime < DateTime.Today)
                {
                    tarifeteilnehmer = tarifteib.Where(c => c.Expired == true && c.GuidIDFromCourse == main).OrderBy(c => c.Buchungsvermerk).ThenBy(c => c.AutoIDNMTeilnehmerTarife).ToList();
                }
                else
                    tarifeteilnehmer = tarifteib.Where(c => c.Expired == false && c.GuidIDFromCourse == main).OrderBy(c => c.Buchungsvermerk).ThenBy(c => c.AutoIDNMTeilnehmerTarife).ToList();

                // Counts distinct booking notes. For example, contracts noted A, A and B give 2
                // teams, and with getMaxTeilnehmer at 1 the method returns false.
                IEnumerable<string> teamss = tarifeteilnehmer.OrderBy(c => c.AutoIDNMTeilnehmerTarife).Select(c => c.Buchungsvermerk).Distinct();
                int teamcount = teamss.Count();
                if (teamcount > main.KursIDReftblKursPool.getMaxTeilnehmer)
                    return false;
            }
            else
            {
                if (main.OverrideModeParticipants)
                {
                    MinTN = main.MinParticipantPersistent;
                    maxtn = main.MaxParticipantPersistent;
                }
            }
            return true;

         
        }


        /// <summary>
        /// Writes one attendance row per booked date for the participant and saves the
        /// participant's flags. It then passes the new rows to the EWV interface and removes
        /// processed local waiting-list rows. When BookingMethods._noDates is set it writes
        /// nothing. Every path returns erfolgt.
        /// </summary>
        public static BookingMethodsForWeb.abschlussDerBuchung terminierungsProcess(bool TeilBuchungAusgewaehlt,
            XPCollection<tblKursTimeline> xpSelectedTimeLine,
            bool NoDialogs, bool FromWarteListe, int IDFromWarteListe,
            Guid IDGuidFromWarteListe, XPCollection<tblKursTimeline> sell,
            tblTeilnehmer teil, tblKursTimelineMainEntry main, Guid guid,
            bool boolTeil, bool nachholer, bool boolInteressent,
            bool boolWarteliste, DateTime ersterKursTag, Session session, string window)
        {
          
                if (!BookingMethods._noDates)
                {
                    List<tblNMKurseTeilnehmer> neueTeilnehmer = new List<tblNMKurseTeilnehmer>();

                    // Ids of the selected dates. They are queried again in this session, so the
                    // new rows reference objects from the same session.
                    List<int> selDates = new List<int>();

                    foreach (tblKursTimeline dr in xpSelectedTimeLine)
                    {
                        selDates.Add(dr.AutoIDKursDates);
                    }

                    List<int> selDatesPartialBooking = new List<int>();

                    // Without partial booking, sell receives all of the course's dates. With
                    // partial booking it keeps whatever the booking form placed in it.
                    if (!TeilBuchungAusgewaehlt)
                        sell.AddRange(main.KursTimeLine);
                    foreach (tblKursTimeline dr in sell)
                    {
                        selDatesPartialBooking.Add(dr.AutoIDKursDates);
                    }

                    XPQuery<tblKursTimeline> timerq = new XPQuery<tblKursTimeline>(session);
                    var qr = from c in timerq where selDates.Contains(c.AutoIDKursDates) select c;
                    var qr2 = from c in timerq where selDatesPartialBooking.Contains(c.AutoIDKursDates) select c;

                    
                    // The participant, membership and clearing contract are loaded into this
                    // session before they are assigned to rows created in it.
                    tblTeilnehmer teilUOW = dbLookUp.getTeilnehmerByID(teil.TNID, session);
                    tblMitgliedschaft mitgliedschaft = null;
                    if (BookingMethods.BuchungsIDMitgliedschaft != null)
                        mitgliedschaft = dbLookUp.getMitgliedschaftByID(BookingMethods.BuchungsIDMitgliedschaft.AutoIDMitgliedschaft, session);
                    tblTarifeTeilnehmer verrechnungstarifIDUOW = null;
                    if (BookingMethods.VerrechnungsID != null)
                        verrechnungstarifIDUOW = dbLookUp.getTarifByID(BookingMethods.VerrechnungsID.AutoIDNMTeilnehmerTarife, session);

                    // Partial booking iterates the dates in sell, and full booking iterates the
                    // selected dates.
                    if (main.KursIDReftblKursPool.PartialBooking && TeilBuchungAusgewaehlt)
                    {
                        foreach (tblKursTimeline sel in qr2)
                        {
                            // In first-date mode every date is booked. In the other mode, a date
                            // is booked only when its day is on or after ersterKursTag. With
                            // ersterKursTag on the third date's day, the first two dates get no
                            // row.
                            if (K3.classes.publicProperties.Instance().PropertiesClass.KursBuchungsOptionSpaeteinstiegTermineBelegen == CProperties.kursbuchungTerminBuchungBeiSpaetEinstieg.erstenTerminBuchen)
                            {
                                tblNMKurseTeilnehmer ErstellteDatenbankZeile = new tblNMKurseTeilnehmer(session);
                                ErstellteDatenbankZeile.Anwesend = false;
                                ErstellteDatenbankZeile.Assistent = false;
                                ErstellteDatenbankZeile.GuidIDKurs = guid;
                                ErstellteDatenbankZeile.RefIDtblKursTimeline = sel;
                                ErstellteDatenbankZeile.VerrechnungsID = verrechnungstarifIDUOW;
                                // The membership is linked only to participant rows, and other row
                                // kinds get none.
                                if (boolTeil) ErstellteDatenbankZeile.VerrechnungstarifTeilnahme = mitgliedschaft;
                                else ErstellteDatenbankZeile.VerrechnungstarifTeilnahme = null;
                                ErstellteDatenbankZeile.RefIDtblTeilnehmer = teilUOW;
                                ErstellteDatenbankZeile.Teamleiter = false;
                                ErstellteDatenbankZeile.Teilnehmer = boolTeil;
                                ErstellteDatenbankZeile.Unentschlossen = boolInteressent;
                                ErstellteDatenbankZeile.WarteListe = boolWarteliste;
                                ErstellteDatenbankZeile.BookingDate = DateTime.Today;
                                ErstellteDatenbankZeile.ClosedCase = false;
                                ErstellteDatenbankZeile.PriceInformation = sel.PriceInformation;
                                ErstellteDatenbankZeile.Nachholer = nachholer;

                                // Each new row receives its replication guid before it is
                                // registered as an addition.
                                if (globaleWerte.Instance().nutzeReplikation)
                                {
                                    ErstellteDatenbankZeile.repGuid = HelperClassStreamHelper.getGuid();
                                    HelperClassStreamHelper.setReplikationsEintraege(replikationsStatus.propClass.tblNMKurseTeilnehmer,
                                                                      replikationsStatus.repStatus.add,
                                                                      ErstellteDatenbankZeile.repGuid);
                                }


                                // The later-invoicing flag is taken from the shared BookingMethods
                                // state at the moment each row is created.
                                if (BookingMethods.BuchungMitSpätererRechnungslegung) ErstellteDatenbankZeile.NachtraeglicheRechnungslegung = true;
                                else ErstellteDatenbankZeile.NachtraeglicheRechnungslegung = false;

                                ErstellteDatenbankZeile.Save();
                                neueTeilnehmer.Add(ErstellteDatenbankZeile);
                            }

                            else {


                                if (ersterKursTag <= sel.StartTime.Date)
                                {

                                    tblNMKurseTeilnehmer ErstellteDatenbankZeile = new tblNMKurseTeilnehmer(session);
                                    ErstellteDatenbankZeile.Anwesend = false;
                                    ErstellteDatenbankZeile.Assistent = false;
                                    ErstellteDatenbankZeile.GuidIDKurs = guid;
                                    ErstellteDatenbankZeile.RefIDtblKursTimeline = sel;
                                    ErstellteDatenbankZeile.VerrechnungsID = verrechnungstarifIDUOW;
                                    if (boolTeil) ErstellteDatenbankZeile.VerrechnungstarifTeilnahme = mitgliedschaft;
                                    else ErstellteDatenbankZeile.VerrechnungstarifTeilnahme = null;
                                    ErstellteDatenbankZeile.RefIDtblTeilnehmer = teilUOW;
                                    ErstellteDatenbankZeile.Teamleiter = false;
                                    ErstellteDatenbankZeile.Teilnehmer = boolTeil;
                                    ErstellteDatenbankZeile.Unentschlossen = boolInteressent;
                                    ErstellteDatenbankZeile.WarteListe = boolWarteliste;
                                    ErstellteDatenbankZeile.BookingDate = DateTime.Today;
                                    ErstellteDatenbankZeile.ClosedCase = false;
                                    ErstellteDatenbankZeile.PriceInformation = sel.PriceInformation;
                                    ErstellteDatenbankZeile.Nachholer = nachholer;

                                    if (globaleWerte.Instance().nutzeReplikation)
                                    {
                                        ErstellteDatenbankZeile.repGuid = HelperClassStreamHelper.getGuid();
                                        HelperClassStreamHelper.setReplikationsEintraege(replikationsStatus.propClass.tblNMKurseTeilnehmer,
                                                                          replikationsStatus.repStatus.add,
                                                                          ErstellteDatenbankZeile.repGuid);
                                    }


                                    if (BookingMethods.BuchungMitSpätererRechnungslegung) ErstellteDatenbankZeile.NachtraeglicheRechnungslegung = true;
                                    else ErstellteDatenbankZeile.NachtraeglicheRechnungslegung = false;

                                    ErstellteDatenbankZeile.Save();
                                    neueTeilnehmer.Add(ErstellteDatenbankZeile);
                                }
                            }
                        }

                    }
                    else
                    {
                        // For the listed first-name literal, the clearing contract and membership
                        // are cleared both locally and in BookingMethods, so the rows carry
                        // neither.
                        List<string> excludeBigComputingTime = new List<string>();
                        excludeBigComputingTime.Add("****");
                        if (excludeBigComputingTime.Contains(teil.Vorname))
                        {
                            BookingMethods.VerrechnungsID = null;
                            BookingMethods.BuchungsIDMitgliedschaft = null;
                            verrechnungstarifIDUOW = null;
                            mitgliedschaft = null;
                        }

                        foreach (tblKursTimeline sel in qr)
                        {
                            if (K3.classes.publicProperties.Instance().PropertiesClass.KursBuchungsOptionSpaeteinstiegTermineBelegen == CProperties.kursbuchungTerminBuchungBeiSpaetEinstieg.erstenTerminBuchen)
                            {
                                tblNMKurseTeilnehmer ErstellteDatenbankZeile = new tblNMKurseTeilnehmer(session);
                                ErstellteDatenbankZeile.Anwesend = false;
                                ErstellteDatenbankZeile.Assistent = false;
                                ErstellteDatenbankZeile.GuidIDKurs = guid;
                                ErstellteDatenbankZeile.RefIDtblKursTimeline = sel;
                                ErstellteDatenbankZeile.VerrechnungsID = verrechnungstarifIDUOW;
                                if (boolTeil) ErstellteDatenbankZeile.VerrechnungstarifTeilnahme = mitgliedschaft;
                                else ErstellteDatenbankZeile.VerrechnungstarifTeilnahme = null;
                                ErstellteDatenbankZeile.RefIDtblTeilnehmer = teilUOW;
                                ErstellteDatenbankZeile.Teamleiter = false;
                                ErstellteDatenbankZeile.Teilnehmer = boolTeil;
                                ErstellteDatenbankZeile.Unentschlossen = boolInteressent;
                                ErstellteDatenbankZeile.WarteListe = boolWarteliste;
                                ErstellteDatenbankZeile.BookingDate = DateTime.Today;
                                ErstellteDatenbankZeile.ClosedCase = false;
                                ErstellteDatenbankZeile.PriceInformation = sel.PriceInformation;
                                if (globaleWerte.Instance().nutzeReplikation)
                                {
                                    ErstellteDatenbankZeile.repGuid = HelperClassStreamHelper.getGuid();
                                    HelperClassStreamHelper.setReplikationsEintraege(replikationsStatus.propClass.tblNMKurseTeilnehmer,
                                                                      replikationsStatus.repStatus.add,
                                                                      ErstellteDatenbankZeile.repGuid);
                                }


                                if (BookingMethods.BuchungMitSpätererRechnungslegung) ErstellteDatenbankZeile.NachtraeglicheRechnungslegung = true;
                                else ErstellteDatenbankZeile.NachtraeglicheRechnungslegung = false;

                                ErstellteDatenbankZeile.Save();
                                neueTeilnehmer.Add(ErstellteDatenbankZeile);
                            }

                            else {


                                if (ersterKursTag.Date <= sel.StartTime.Date)
                                {
                                    tblNMKurseTeilnehmer ErstellteDatenbankZeile = new tblNMKurseTeilnehmer(session);
                                    ErstellteDatenbankZeile.Anwesend = false;
                                    ErstellteDatenbankZeile.Assistent = false;
                                    ErstellteDatenbankZeile.GuidIDKurs = guid;
                                    ErstellteDatenbankZeile.RefIDtblKursTimeline = sel;
                                    ErstellteDatenbankZeile.VerrechnungsID = verrechnungstarifIDUOW;
                                    if (boolTeil) ErstellteDatenbankZeile.VerrechnungstarifTeilnahme = mitgliedschaft;
                                    else ErstellteDatenbankZeile.VerrechnungstarifTeilnahme = null;
                                    ErstellteDatenbankZeile.RefIDtblTeilnehmer = teilUOW;
                                    ErstellteDatenbankZeile.Teamleiter = false;
                                    ErstellteDatenbankZeile.Teilnehmer = boolTeil;
                                    ErstellteDatenbankZeile.Unentschlossen = boolInteressent;
                                    ErstellteDatenbankZeile.WarteListe = boolWarteliste;
                                    ErstellteDatenbankZeile.BookingDate = DateTime.Today;
                                    ErstellteDatenbankZeile.ClosedCase = false;
                                    ErstellteDatenbankZeile.PriceInformation = sel.PriceInformation;
                                    CBasePriceCourseUnit pci = sel.getPriceInformation(sel.PriceInformation);

                                    if (globaleWerte.Instance().nutzeReplikation)
                                    {
                                        ErstellteDatenbankZeile.repGuid = HelperClassStreamHelper.getGuid();
                                        HelperClassStreamHelper.setReplikationsEintraege(replikationsStatus.propClass.tblNMKurseTeilnehmer,
                                                                          replikationsStatus.repStatus.add,
                                                                          ErstellteDatenbankZeile.repGuid);
                                    }

                                    if (BookingMethods.BuchungMitSpätererRechnungslegung) ErstellteDatenbankZeile.NachtraeglicheRechnungslegung = true;
                                    else ErstellteDatenbankZeile.NachtraeglicheRechnungslegung = false;

                                    ErstellteDatenbankZeile.Save();
                                    neueTeilnehmer.Add(ErstellteDatenbankZeile);
                                }
                            }
                        }

                        // The Participant flag is only ever raised here, never cleared, while
                        // Interested is overwritten. This is the caller's object, so it is saved
                        // in its own session, not in the one holding teilUOW.
                        if (!teil.Participant)
                        {
                            teil.Participant = boolTeil;
                        }
                        
                        teil.Interested = boolInteressent;
                    
                        if (globaleWerte.Instance().nutzeReplikation)
                        {
                            HelperClassStreamHelper.setReplikationsEintraege(replikationsStatus.propClass.tblTeilnehmer,
                                                              replikationsStatus.repStatus.changed,
                                                              teil.repGuid);
                        }
                        teil.Save();
                    }


                    // The EWV interface receives the new rows only in end-customer mode and only
                    // for rows that are not waiting-list or interested rows. The contract is
                    // looked up through the default XPO session.
                    if (K3.classes.publicProperties.Instance().PropertiesClass.NutzeEWVSchnittstelle == CProperties.nutzeEWVSchnittstelle.ewvErstellenNachEndkunden && !boolWarteliste && !boolInteressent)
                    {
                        XPQuery<tblTarifeTeilnehmer> tarifeRefTN = new XPQuery<tblTarifeTeilnehmer>(DevExpress.Xpo.XpoDefault.Session);
                        var tntarif = tarifeRefTN.Where(c => c.RefToTeilnehmer == teil && c.GuidIDFromCourse.GuidKursID == guid).FirstOrDefault();
                        if (tntarif != null)
                        {
                            csEWV.addBuchung(tntarif, true, neueTeilnehmer, null);
                        }
                    }


                    // Coming from the waiting list, this participant's unprocessed local
                    // waiting-list rows in this course are marked processed, saved, and then
                    // deleted.
                    if (FromWarteListe)
                        {
                        XPQuery<tblNMKurseTeilnehmer> saves = new XPQuery<tblNMKurseTeilnehmer>(session);
                        var resultSaves = from c in saves where c.RefIDtblKursTimeline != null && c.RefIDtblKursTimeline.GuidKursID.GuidKursID == guid && c.WarteListe == true select c;
                        bool foundDelete = false;
                        foreach(tblNMKurseTeilnehmer save in resultSaves)                           
                            {
                                // Reloaded first so that the processed flag and the waiting-list
                                // flag are current before they are checked.
                                save.Session.Reload(save);
                                if ((save.RefIDtblTeilnehmer.TNID == teilUOW.TNID &&  save.WarteListe) && !save.WarteListeProcessed)
                                {
                                    save.WarteListeProcessed = true;
                                    save.WarteListe = false;
                                    if (globaleWerte.Instance().nutzeReplikation)
                                    {
                                        HelperClassStreamHelper.setReplikationsEintraege(replikationsStatus.propClass.tblNMKurseTeilnehmer,
                                               replikationsStatus.repStatus.changed,
                                               save.repGuid, session);
                                    }
                                          save.Save();
                                          session.Delete(save);
                                          foundDelete = true;
                                }
                        
                        }
                        if (foundDelete)
                        {
                            IDFromWarteListe = -1;
                            IDGuidFromWarteListe = Guid.Empty;
                            FromWarteListe = false;
                        }
                    }



                    XPQuery<tblGlobalWaitingList> xpres = new XPQuery<tblGlobalWaitingList>(session);
                    var gqw = from c in xpres where c.idTeilnehmer == teilUOW.TNID select c;

                }
                return abschlussDerBuchung.erfolgt;
        }

     

        /// <summary>
        /// Recalculates each selected date's status and full flag from the occupancy data, then
        /// sets the course's full flag and status from its dates. It returns false only for a null
        /// course. It returns early without changes for courses needing scheduling, and for running
        /// courses when status changes are switched off.
        /// </summary>
        public static bool changeKursStatus(tblKursTimelineMainEntry main, List<tblKursTimeline> xpSelectedTimeLine, Session session)
        {
            if (main == null)
                return false;
            else if (main.Status == buchungsStatus.terminierungPflicht)
                return true;
            else
                if (K3.classes.publicProperties.Instance().PropertiesClass.KursBuchungStatusAenderungBeiWirdStattfinden == CProperties.kursbuchungStatusAenderung.deaktiviert && main.Status == buchungsStatus.wirdDurchgeführt)
                return true;
            Guid foundGuid = main.GuidKursID;

            int bookCount = 0;

            // Both objects are reloaded so the limits and statuses used below come from the
            // database and not from cached values.
            session.Reload(main.KursIDReftblKursPool);
            session.Reload(main);
            // The limit rules match validateFreiePlaetze: unlimited means 1000, and location
            // overrides apply only above 0 for the minimum and above 1 for the maximum.
            int MinTN = main.KursIDReftblKursPool.TeilnehmerMin;
            if (!main.KursIDReftblKursPool.TeilnehmerUnlimited)
                bookCount = main.KursIDReftblKursPool.TeilnehmerLimit;
            else
                bookCount = 1000;

            try
            {
                abweichendeTeilnehmerAnzahlJeLocation abweichend = globaleWerteZentral.Instance().AbweichendeMaxTNLocations(main.KursIDReftblKursPool.AbweichendeMaxTeilnehmer);
                TeilnehmerAnzahlJeLocation abweichendeTB = abweichend.ClientConfiguration.Where(c => c.locID == main.KursRaumID.IDtblStandortDetails).FirstOrDefault();
                if (abweichendeTB != null)
                {
                    if (abweichendeTB.MinAnzahlTeilnehmer > 0)
                        MinTN = abweichendeTB.MinAnzahlTeilnehmer;
                    if (abweichendeTB.anzahlTeilnehmer > 1)
                        bookCount = abweichendeTB.anzahlTeilnehmer;
                }
            }
            catch
            {

            }


            bool hatState = false;


            // Starts at abgesagt and rises to the highest date status. If every date is skipped as
            // ausgefallen, the course ends up abgesagt.
            buchungsStatus mainStatus = buchungsStatus.abgesagt;

            int terenziapflicht = 0;
            // Refreshes the shared occupancy list, which the loop reads for each date's
            // participant count.
            centralTempDataStore.Instance().reloadAuslastungslist(main.GuidKursID, main,session);
            foreach (tblKursTimeline tim in xpSelectedTimeLine)
            {
                session.Reload(tim);
                // Failed dates keep their state and affect neither the course status nor its full
                // flag.
                if (tim.Status == buchungsStatus.ausgefallen)
                    continue;
                buchungsStatus saveState = tim.Status;
                bool saveFull = tim.isFull;
                                       
                XPQuery<tblNMKurseTeilnehmer> nm = new XPQuery<tblNMKurseTeilnehmer>(session);
                int teilcount = 0;
                // A date missing from the occupancy list counts as 0 participants.
                var accres = centralTempDataStore.Instance().AuslastungsList.Where(c2 => c2.AutoIDKursdates == tim.AutoIDKursDates).FirstOrDefault();
                if (accres != null)
                    teilcount = accres.Teilnehmer;

                // The date's status is checked here, before it is changed below, so an existing
                // scheduling requirement on any date wins for the course.
                if (tim.Status == buchungsStatus.terminierungPflicht)
                    terenziapflicht = (int)buchungsStatus.terminierungPflicht;

                // With minimum 3 and limit 10: 5 participants give wirdDurchgeführt, 2 give
                // Warteliste, and 10 give wirdDurchgeführt with isFull set. The running status is
                // set only when the current status is below ausgefallen in enum order.
                if (bookCount >= teilcount && MinTN <= teilcount)
                {
                    if (tim.Status < buchungsStatus.ausgefallen)
                        tim.Status = buchungsStatus.wirdDurchgeführt;
                }
                if (MinTN > teilcount)
                    tim.Status = buchungsStatus.Warteliste;

                if (bookCount <= teilcount)
                    tim.isFull = true;
                else
                    tim.isFull = false;


                // The comparison uses the enum's numeric order, so the course takes the highest
                // status among its processed dates.
                if (tim.Status > mainStatus)
                    mainStatus = tim.Status;
                
                // One full date is enough to mark the whole course full.
                if (tim.isFull)
                    hatState = true;

               

                if (globaleWerte.Instance().nutzeReplikation)
                {
                    // The replication change is registered for every processed date, even when the
                    // date is not saved below.
                    HelperClassStreamHelper.setReplikationsEintraege(replikationsStatus.propClass.tblKursTimeline,
                                                      replikationsStatus.repStatus.changed,
                                                      tim.repGuid, session);
                }

           
               // A date is saved only when its status or its full flag changed.
               if(!(saveState == tim.Status) || saveFull != tim.isFull)
                tim.Save();

               
            }

            main.isFull = hatState;
            
            // A scheduling requirement on any processed date overrides the highest-status rule for
            // the course.
            if (terenziapflicht == (int)buchungsStatus.terminierungPflicht)
                main.Status = (buchungsStatus)terenziapflicht;
            else
                main.Status = mainStatus;

            if (globaleWerte.Instance().nutzeReplikation)
            {
                HelperClassStreamHelper.setReplikationsEintraege(replikationsStatus.propClass.tblKursTimelineMainEntry,
                                                      replikationsStatus.repStatus.changed,
                                                      main.repGuid, session);
            }
            main.Save();


            return true;
        }

        /// <summary>
        /// Result of checkPredecessorCourses. The descriptions are shown through
        /// LocalizedEnumDescription.
        /// </summary>
        public enum predecessorCheckState
        {
            [LocalizedEnumDescription("Found Predecessor")]
            FoundPredecessor,
            [LocalizedEnumDescription("found Nothing")]
            foundNothing,
            [LocalizedEnumDescription("Nothing Defiened")]
            NothingDefiened,
            [LocalizedEnumDescription("visited But NoExam Found")]
            visitedButNoExamFound
        }

        /// <summary>
        /// Result of a booking attempt. erfolgt means the booking went through, and nichtErfolgt
        /// comes with ErrMsg set by the static overload.
        /// </summary>
        public enum abschlussDerBuchung
        {
            [LocalizedEnumDescription("erfolgt")]
            erfolgt,
            [LocalizedEnumDescription("nicht Erfolgt")]
            nichtErfolgt
        }

        public static bool useweb;
        public bool UseWebShop { get; set; }

        /// <summary>
        /// Static, so it affects every booking. It is copied into the booking form before the form
        /// loads.
        /// </summary>
        public static bool OnlinePaymentReceived { get; set; }
        /// <summary>
        /// Static booking id handed to the shared booking form along with the payment flag.
        /// </summary>
        public static int BookingID { get; set; }
        public static CProperties MainProps;
        private bool skipMultiTest = false;
        /// <summary>
        /// Settings captured when the instance is created. The static methods receive theirs as a
        /// parameter or read publicProperties directly.
        /// </summary>
        private CProperties PropertiesClass = publicProperties.Instance().PropertiesClass;
        private globaleWerte globalWerte = globaleWerte.Instance();
        /// <summary>
        /// -1 is the default for "not from the waiting list". The instance entry point passes it
        /// unchanged to the static overload.
        /// </summary>
        private int fIDFromWarteListe = -1;
        private int IDFromWarteListe
        {
            get { return this.fIDFromWarteListe; }
            set { this.fIDFromWarteListe = value; }
        }

        /// <summary>
        /// Participant list of the course as loaded before the booking. It is also the list checked
        /// for free places.
        /// </summary>
        private List<DataRepresentationParticipantslist> dtDistinctTeilnehmer = new List<DataRepresentationParticipantslist>();
        private XPCollection<tblKursTimeline> xpSelectedTimeLine;
        /// <summary>
        /// Guid.Empty is the default for "not from the waiting list", paired with the integer id
        /// above.
        /// </summary>
        private Guid fIDGuidFromWarteListe = Guid.Empty;
        private Guid IDGuidFromWarteListe
        {
            get { return this.fIDGuidFromWarteListe; }
            set { this.fIDGuidFromWarteListe = value; }
        }
        /// <summary>
        /// Shared data store whose participant cache resolves the global waiting-list entries.
        /// </summary>
        private centralTempDataStore data = centralTempDataStore.Instance();
        /// <summary>
        /// Tariff history loaded after a successful booking, with or without the last-price option.
        /// </summary>
        private List<BookingHistory> dtTarifeTeilnehmer = null;

    }
}
