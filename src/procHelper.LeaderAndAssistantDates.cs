/*
 * Books a person onto course dates as tblNMKurseTeilnehmer entries, or removes their open future
 * entries, in three scopes: a list of timeline dates, one single date, or every date of a main
 * course entry for an assistant. Each method follows the same path. It guards against missing
 * input or a cancelled course, opens the wait form and asks checkTeilnehmerDate for clashing
 * timeline keys. The user then chooses by message box to book everything, book only dates no clash
 * covers, or stop, and each new entry is saved, registered for replication when enabled and added
 * to the shared centralTempDataStore list. Removal collects matching entries, takes them out of
 * that list, records replication deletions and deletes them through XpoDefault.Session.
 */
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using DevExpress.XtraEditors;
using DevExpress.XtraSplashScreen;
using K3.classes;
using K3Daten.Data;
using TranslationInterOP;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Forms;

namespace K3Daten
{
    public static partial class procHelper
    {
        /// <summary>
        /// Books a leader onto the given timeline dates of one course, or removes their future
        /// unbilled entries when setDates is false. Returns false when nothing was done, the user
        /// declined booking around clashes, or a date failed to save.
        /// </summary>
        public static bool setCourseLeadersDatesAngefragtForTimeline(List<tblKursTimeline> DatesList, tblTeilnehmer courseLeader, bool setDates, bool nutzeKollisionspruefung, IWin32Window window, SplashScreenManager splashScreenManager = null)
        {
            // An empty list gives no course to work on, so the call ends before any prompt or wait
            // form.
            if (DatesList.Count == 0)
            {
                return false;
            }

            // The course is read from the first date alone; the cancellation check and the whole
            // removal branch work on this one course.
            var m = DatesList.FirstOrDefault().GuidKursID;

            // A missing leader, a first date without a course, or a cancelled course ends the call
            // before anything is shown or saved.
            if (courseLeader == null || m == null || m.Status == buchungsStatus.Gecancelt)
            {
                return false;
            }

            var hersenteintraege = new XPQuery<tblNMKurseTeilnehmer>(m.Session);
            // Set by every catch below and turned into the return value, so one failed date makes
            // the call return false while the dates saved before and after it stay saved.
            bool speicherFehler = false;

            // Opened up front so it stays visible during the clash lookup and the prompts that
            // follow.
            if (splashScreenManager != null && !splashScreenManager.IsSplashFormVisible)
            {
                splashScreenManager.ShowWaitForm();
            }

            if (setDates)
            {
                // When true, dates before today are skipped while booking. It only becomes true
                // for a confirmed course whose user answers No to the question below.
                var ignoreExired = false;

                // fragen ob account eintragungen nur von da an angelegt werden sollen.
                if (m.Status == buchungsStatus.Bestätigt)
                {
                    // Asked only for a course in status Bestätigt. Answering Yes books every
                    // passed date, answering No books only dates from today on.
                    if (XtraMessageBox.Show(window, TranslationStrings.TLS_Kursleitereinbuchen, TranslationStrings.TLS_MessageBoxTitleQ, MessageBoxButtons.YesNo) == DialogResult.No)
                        ignoreExired = true;
                }
                // Both lists are filled in DatesList order, so index dateCounter in the filter
                // loop below points at the start and end of the current date.
                var selectStartTimes = new List<DateTime>();
                var selectEndTimes = new List<DateTime>();
                foreach (var timeline in DatesList)
                {
                    selectStartTimes.Add(timeline.StartTime);
                    selectEndTimes.Add(timeline.EndTime);
                }

                // Returns the AutoIDKursDates keys of timeline entries where this person already
                // has an appointment clashing with the chosen dates. These keys are loaded as
                // tblKursTimeline below.
                var teilnehmerExistList = new List<int>(HelperClassStreamHelper.checkTeilnehmerDate(courseLeader, selectStartTimes, selectEndTimes));

                // Clash handling runs only when clashes exist and the caller asked for collision
                // checking. Otherwise control falls through to goforintern and every date is
                // booked.
                if (teilnehmerExistList.Count > 0 && nutzeKollisionspruefung)
                {
                    // Collects the short start date of each clashing timeline followed by a comma
                    // for the prompt texts, so two clashes give two dates and a trailing comma.
                    var getTeilnehmerDate = string.Empty;
                    for (var i = 0; i < teilnehmerExistList.Count; i++)
                    {
                        var tmpTimeline = XpoDefault.Session.GetObjectByKey<tblKursTimeline>(teilnehmerExistList[i]);
                        getTeilnehmerDate = $"{getTeilnehmerDate}{tmpTimeline.StartTime.ToShortDateString()},";
                    }

                    // With the overwrite setting on, a Yes to the availability prompt jumps to
                    // goforintern and books every date, clashes included. Because &&
                    // short-circuits, the prompt only appears when the setting is on.
                    if (publicProperties.Instance().PropertiesClass.nutzeUeberschreibModusBeiKursleiterTerminierungen && XtraMessageBox.Show(string.Format(TranslationStrings.TLS_PersonstehtnichtzurVerfuegung, getTeilnehmerDate), TranslationStrings.TLS_MessageBoxTitleQ, MessageBoxButtons.YesNo) == DialogResult.Yes)
                        goto goforintern;

                    // No stops the whole booking: the wait form is closed and no entry is created.
                    // Yes goes on to book only the dates that no clash fully covers.
                    if (XtraMessageBox.Show(string.Format(TranslationStrings.TLS_Dennochbuchen, getTeilnehmerDate), TranslationStrings.TLS_MessageBoxTitleQ, MessageBoxButtons.YesNo) == DialogResult.No)
                    {
                        if (splashScreenManager.IsSplashFormVisible)
                            splashScreenManager.CloseWaitForm();
                        return false;
                    }

                    //die liste mit den belegten ids von der liste der eingegebenen termine abziehen
                    var dateCounter = -1;
                    foreach (var tmpTimeline in DatesList)
                    {
                        // Advanced at the top of each pass, so the first date uses index 0 and the
                        // lists stay aligned with DatesList.
                        dateCounter++;
                        var setCourse = true;
                        // Reloads the timeline's stored state before the new entry references it.
                        tmpTimeline.Reload();

                        for (var i = 0; i < teilnehmerExistList.Count; i++)
                        {
                            var tmpCollision = XpoDefault.Session.FindObject<tblKursTimeline>(new BinaryOperator("AutoIDKursDates", teilnehmerExistList[i]));

                            // A date is skipped only when one clashing timeline starts at or
                            // before it and ends at or after it. Example: a clash from 9:00 to
                            // 12:00 blocks a date from 10:00 to 11:00, while a date from 11:00 to
                            // 13:00 is still booked.
                            if (tmpCollision.StartTime <= selectStartTimes[dateCounter] & tmpCollision.EndTime >= selectEndTimes[dateCounter])
                            {
                                setCourse = false;
                            }
                        }

                        if (setCourse)
                        {
                            // Holds when past dates are not being ignored, or when the date is
                            // today or later. Example: on a confirmed course the user answered No,
                            // with one date yesterday and one tomorrow, so only tomorrow gets an
                            // entry.
                            if (!ignoreExired | (ignoreExired && tmpTimeline.StartTime.Date >= DateTime.Today))
                            {
                                // Leader entry: Teamleiter set, not an assistant, not attended.
                                // AppointmentToConfirmForThisDate is true only when exactly one
                                // date was passed. With three dates all three get false, which
                                // keeps them out of the removal in
                                // setCourseLeadersDatesAngefragtForOneAppoinment.
                                var persteintrag = new tblNMKurseTeilnehmer
                                {
                                    GuidIDKurs = tmpTimeline.GuidKursID.GuidKursID,
                                    RefIDtblKursTimeline = tmpTimeline,
                                    RefIDtblTeilnehmer = courseLeader,
                                    Teamleiter = true,
                                    Anwesend = false,
                                    Assistent = false,
                                    BookingDate = DateTime.Today,
                                    ClosedCase = false,
                                    AppointmentToConfirm = true, // muss mit terminieren bestätigt werden, bei 1:1 termin sonst nicht
                                    AppointmentToConfirmForThisDate = DatesList.Count > 1 ? false : true
                                };
                                // A failing save or replication call is recorded. That date is
                                // left without an entry, the loop goes on, and the method
                                // returns false.
                                try
                                {
                                    // The GUID is assigned before Save so it is stored with the
                                    // entry and matches the created replication record.
                                    if (globaleWerte.Instance().nutzeReplikation)
                                    {
                                        persteintrag.repGuid = HelperClassStreamHelper.getGuid();
                                        HelperClassStreamHelper.setReplikationsEintraege(replikationsStatus.propClass.Bildungsteilnehmer, replikationsStatus.repStatus.created, persteintrag.repGuid);
                                    }

                                    persteintrag.Save();
                                    // Reached only when Save did not throw, so the shared list
                                    // receives only entries that were saved.
                                    centralTempDataStore.Instance().xpKursTermineLeiterIntern.Add(persteintrag);
                                }
                                catch
                                {
                                    speicherFehler = true;
                                }
                            }
                        }
                    }

                    if (splashScreenManager.IsSplashFormVisible)
                        splashScreenManager.CloseWaitForm();

                    // Returns here so the unfiltered booking loop after goforintern does not book
                    // the same dates a second time.
                    return !speicherFehler;
                }

                // Reached when there was no clash, checking was off, or the user chose overwrite
                // mode. Every date that passes the past-date rule is booked with no clash filter.
                goforintern:
                foreach (var tmpTimeline in DatesList)
                {
                    if (!ignoreExired | (ignoreExired && tmpTimeline.StartTime.Date >= DateTime.Today))
                    {
                        // The wait form is reopened if it was closed, and its text shows the start
                        // time of the date being created.
                        if (!splashScreenManager.IsSplashFormVisible)
                            splashScreenManager.ShowWaitForm();

                        splashScreenManager.SetWaitFormDescription(string.Format(TranslationStrings.TLS_Terminwirderstellt, tmpTimeline.StartTime));
                        // Same leader entry as in the filtered loop, with the same single-date
                        // rule for AppointmentToConfirmForThisDate.
                        var persteintrag = new tblNMKurseTeilnehmer
                        {
                            GuidIDKurs = tmpTimeline.GuidKursID.GuidKursID,
                            RefIDtblKursTimeline = tmpTimeline,
                            RefIDtblTeilnehmer = courseLeader,
                            Teamleiter = true,
                            Anwesend = false,
                            Assistent = false,
                            BookingDate = DateTime.Today,
                            ClosedCase = false,
                            AppointmentToConfirm = true, // muss mit terminieren bestätigt werden, bei 1:1 termin sonst nicht
                            AppointmentToConfirmForThisDate = DatesList.Count > 1 ? false : true
                        };
                        // A throwing replication call or Save marks the call as failed and skips
                        // this date's shared-list entry, and the loop goes on with the next date.
                        try
                        {
                            if (globaleWerte.Instance().nutzeReplikation)
                            {
                                persteintrag.repGuid = HelperClassStreamHelper.getGuid();
                                HelperClassStreamHelper.setReplikationsEintraege(replikationsStatus.propClass.Bildungsteilnehmer, replikationsStatus.repStatus.created, persteintrag.repGuid);
                            }

                            persteintrag.Save();
                            centralTempDataStore.Instance().xpKursTermineLeiterIntern.Add(persteintrag);
                        }
                        catch
                        {
                            speicherFehler = true;
                        }
                    }
                }
            }
            else
            {
                // Removal branch: it scans every timeline of course m, not only the dates passed
                // in DatesList.
                if (!splashScreenManager.IsSplashFormVisible)
                    splashScreenManager.ShowWaitForm();

                splashScreenManager.SetWaitFormDescription(TranslationStrings.TLS_Terminewerdengeloescht);

                var today = DateTime.Today.Date;

                var löschenEintraege = new System.Collections.Generic.List<tblNMKurseTeilnehmer>();
                foreach (var m1 in m.KursTimeLine)
                {
                    // Selects this person's entries that are not yet entered for billing, are
                    // unattended or carry an absence reason, and fall today or later. Attended
                    // entries without a reason, billed entries and past entries are kept.
                    var addEintraege = m1.TeilnehmerDesKurses.Where(c => c.RefIDtblTeilnehmer == courseLeader && c.InAbrechnungEingetragen == false && (c.Anwesend == false || !string.IsNullOrEmpty(c.AbwesenheitsGrund)) && c.RefIDtblKursTimeline.StartTime.Date >= today);
                    löschenEintraege.AddRange(addEintraege.ToList());
                }

                foreach (var eintrag in löschenEintraege)
                {
                    // Each entry leaves the shared list and, with replication on, gets a deleted
                    // record under its own repGuid before the batch delete.
                    centralTempDataStore.Instance().xpKursTermineLeiterIntern.Remove(eintrag);

                    if (globaleWerte.Instance().nutzeReplikation)
                    {
                        HelperClassStreamHelper.setReplikationsEintraege(replikationsStatus.propClass.Bildungsteilnehmer,
                                                                         replikationsStatus.repStatus.deleted,
                                                                         eintrag.repGuid);
                    }
                }
                // One Delete call for the whole collected list, made after the shared list and
                // replication records have been updated.
                XpoDefault.Session.Delete(löschenEintraege);
            }

            // Common exit of both branches. The result is false only when a save threw.
            if (splashScreenManager.IsSplashFormVisible)
                splashScreenManager.CloseWaitForm();

            return !speicherFehler;
        }

        /// <summary>
        /// Books the leader onto the single date m, or removes their single-date entries from it,
        /// using the same clash prompts as the list version. Returns false on an early exit, when
        /// the user declines, or when the save threw.
        /// </summary>
        public static bool setCourseLeadersDatesAngefragtForOneAppoinment(tblKursTimeline m, tblTeilnehmer courseLeader, bool setDates, BindingList<courseLeader> dtKursleiter, bool nutzeKollisionspruefung, IWin32Window window, SplashScreenManager splashScreenManager = null)
        {
            // The status checked here is the date's own, so a cancelled date refuses both booking
            // and removal.
            if (courseLeader == null || m == null || m.Status == buchungsStatus.Gecancelt)
            {
                return false;
            }

            var hersenteintraege = new XPQuery<tblNMKurseTeilnehmer>(XpoDefault.Session);
            bool speicherFehler = false;

            // Removing a leader from a course past status Eingegeben is refused when exactly one
            // row in dtKursleiter is selected, while two selected rows let the removal go on. The
            // check runs before the wait form opens, so this early return needs no close.
            if (m.Status != buchungsStatus.Eingegeben && !setDates)
            {
                int counterMarked = dtKursleiter.Where(x => x.Selected).Count();

                if (counterMarked == 1)
                {
                    XtraMessageBox.Show(window, TranslationStrings.TLS_KannKursleiternichtloeschen);
                    return false;
                }
            }

            if (splashScreenManager != null && !splashScreenManager.IsSplashFormVisible)
            {
                splashScreenManager.ShowWaitForm();
            }

            if (setDates)
            {
                // Stays false in this method because no past-date question is asked, so the date
                // condition below holds on every call.
                var ignoreExired = false;
                var selectStartTimes = new System.Collections.Generic.List<DateTime>();
                var selectEndTimes = new System.Collections.Generic.List<DateTime>();

                // One-element lists, so index 0 in the clash test is the only date.
                selectStartTimes.Add(m.StartTime);
                selectEndTimes.Add(m.EndTime);
                var teilnehmerExistList = new List<int>(HelperClassStreamHelper.checkTeilnehmerDate(courseLeader, selectStartTimes, selectEndTimes));

                // Collision handling has the same shape as the list version, but for one date.
                if (teilnehmerExistList.Count > 0 && nutzeKollisionspruefung)
                {
                    var getTeilnehmerDate = string.Empty;
                    for (var i = 0; i < teilnehmerExistList.Count; i++)
                    {
                        var existingTimeline = XpoDefault.Session.GetObjectByKey<tblKursTimeline>(teilnehmerExistList[i]);
                        getTeilnehmerDate = $"{getTeilnehmerDate}{existingTimeline.StartTime.ToShortDateString()},";
                    }

                    // Overwrite mode with a Yes jumps to goforintern and books the date despite
                    // the clash.
                    if (publicProperties.Instance().PropertiesClass.nutzeUeberschreibModusBeiKursleiterTerminierungen && XtraMessageBox.Show(string.Format(TranslationStrings.TLS_PersonstehtnichtzurVerfuegung, getTeilnehmerDate), TranslationStrings.TLS_MessageBoxTitleQ, MessageBoxButtons.YesNo) == DialogResult.Yes)
                        goto goforintern;

                    // No closes the wait form and returns false without booking.
                    if (XtraMessageBox.Show(string.Format(TranslationStrings.TLS_Dennochbuchen, getTeilnehmerDate), TranslationStrings.TLS_MessageBoxTitleQ, MessageBoxButtons.YesNo) == DialogResult.No)
                    {
                        if (splashScreenManager.IsSplashFormVisible)
                            splashScreenManager.CloseWaitForm();

                        return false;
                    }

                    //die liste mit den belegten ids von der liste der eingegebenen termine abziehen
                    var setCourse = true;
                    var tmpTimeline = m;
                    var tmpCollision = tmpTimeline.Session.GetObjectByKey<tblKursTimeline>(tmpTimeline.AutoIDKursDates, true);

                    for (var i = 0; i < teilnehmerExistList.Count; i++)
                    {
                        tmpCollision = XpoDefault.Session.FindObject<tblKursTimeline>(new BinaryOperator("AutoIDKursDates", teilnehmerExistList[i]));

                        // Same full-containment rule as the list version: only a clash that spans
                        // the whole date blocks it.
                        if (tmpCollision.StartTime <= selectStartTimes[0] & tmpCollision.EndTime >= selectEndTimes[0])
                        {
                            setCourse = false;
                        }
                    }

                    if (setCourse)
                    {
                        if (!ignoreExired | (ignoreExired && tmpTimeline.StartTime.Date >= DateTime.Today))
                        {
                            // AppointmentToConfirmForThisDate is always true here, which marks the
                            // entry as a single-date booking that the removal branch below can
                            // find.
                            var persteintrag = new tblNMKurseTeilnehmer
                            {
                                GuidIDKurs = tmpTimeline.GuidKursID.GuidKursID,
                                RefIDtblKursTimeline = tmpTimeline,
                                RefIDtblTeilnehmer = courseLeader,
                                Teamleiter = true,
                                Anwesend = false,
                                Assistent = false,
                                BookingDate = DateTime.Today,
                                ClosedCase = false,
                                AppointmentToConfirm = true, // muss mit terminieren bestätigt werden, bei 1:1 termin sonst nicht
                                AppointmentToConfirmForThisDate = true
                            };
                            try
                            {
                                if (globaleWerte.Instance().nutzeReplikation)
                                {
                                    persteintrag.repGuid = HelperClassStreamHelper.getGuid();
                                    HelperClassStreamHelper.setReplikationsEintraege(replikationsStatus.propClass.Bildungsteilnehmer, replikationsStatus.repStatus.created, persteintrag.repGuid);
                                }

                                persteintrag.Save();
                                centralTempDataStore.Instance().xpKursTermineLeiterIntern.Add(persteintrag);
                            }
                            catch
                            {
                                speicherFehler = true;
                            }
                        }
                    }

                    if (splashScreenManager.IsSplashFormVisible)
                        splashScreenManager.CloseWaitForm();

                    // Returns so the date is not booked again after goforintern.
                    return !speicherFehler;
                }

                // Books the date with no clash filter. It is reached when there was no clash,
                // checking was off, or overwrite was chosen.
                goforintern:

                var xTimeline = m;

                if (!ignoreExired | (ignoreExired && xTimeline.StartTime.Date >= DateTime.Today))
                {
                    if (!splashScreenManager.IsSplashFormVisible)
                        splashScreenManager.ShowWaitForm();

                    splashScreenManager.SetWaitFormDescription(string.Format(TranslationStrings.TLS_Terminwirderstellt, xTimeline.StartTime));
                    // Same single-date leader entry as above. Its save failure is caught and
                    // reported through the return value.
                    var persteintrag = new tblNMKurseTeilnehmer
                    {
                        GuidIDKurs = xTimeline.GuidKursID.GuidKursID,
                        RefIDtblKursTimeline = xTimeline,
                        RefIDtblTeilnehmer = courseLeader,
                        Teamleiter = true,
                        Anwesend = false,
                        Assistent = false,
                        BookingDate = DateTime.Today,
                        ClosedCase = false,
                        AppointmentToConfirm = true, // muss mit terminieren bestätigt werden, bei 1:1 termin sonst nicht
                        AppointmentToConfirmForThisDate = true
                    };
                    try
                    {
                        if (globaleWerte.Instance().nutzeReplikation)
                        {
                            persteintrag.repGuid = HelperClassStreamHelper.getGuid();
                            HelperClassStreamHelper.setReplikationsEintraege(replikationsStatus.propClass.Bildungsteilnehmer, replikationsStatus.repStatus.created, persteintrag.repGuid);
                        }

                        persteintrag.Save();
                        centralTempDataStore.Instance().xpKursTermineLeiterIntern.Add(persteintrag);
                    }
                    catch
                    {
                        speicherFehler = true;
                    }
                }
            }
            else
            {
                // Removal branch limited to the one date m.
                if (!splashScreenManager.IsSplashFormVisible)
                    splashScreenManager.ShowWaitForm();

                splashScreenManager.SetWaitFormDescription(TranslationStrings.TLS_Terminewerdengeloescht);

                var today = DateTime.Today.Date;

                var löschenEintraege = new System.Collections.Generic.List<tblNMKurseTeilnehmer>();
                // Only entries on this date booked as single-date appointments qualify, under the
                // same billing, attendance and today-or-later rules as the list version. Entries
                // booked through a multi-date list carry false and are kept.
                var addEintraege = m.TeilnehmerDesKurses.Where(c => c.AppointmentToConfirmForThisDate == true && c.RefIDtblTeilnehmer == courseLeader && c.InAbrechnungEingetragen == false && (c.Anwesend == false || !string.IsNullOrEmpty(c.AbwesenheitsGrund)) && c.RefIDtblKursTimeline.StartTime.Date >= today);
                löschenEintraege.AddRange(addEintraege.ToList());

                // Shared-list removal and replication deletion come before the session delete, as
                // in the list version.
                foreach (var eintrag in löschenEintraege)
                {
                    centralTempDataStore.Instance().xpKursTermineLeiterIntern.Remove(eintrag);

                    if (globaleWerte.Instance().nutzeReplikation)
                    {
                        HelperClassStreamHelper.setReplikationsEintraege(replikationsStatus.propClass.Bildungsteilnehmer,
                                                                         replikationsStatus.repStatus.deleted,
                                                                         eintrag.repGuid);
                    }
                }

                XpoDefault.Session.Delete(löschenEintraege);
            }

            // Common exit; false only when the save threw.
            if (splashScreenManager.IsSplashFormVisible)
                splashScreenManager.CloseWaitForm();

            return !speicherFehler;
        }

        /// <summary>
        /// Books courseLeader as an assistant onto every timeline of the main entry m, or removes
        /// their open future entries from all of them. The prompts and clash flow match
        /// setCourseLeadersDatesAngefragtForTimeline.
        /// </summary>
        public static bool setAssistentenDates(tblKursTimelineMainEntry m, tblTeilnehmer courseLeader, bool setDates, BindingList<courseLeader> dtKursleiter, bool nutzeKollisionspruefung, IWin32Window window, SplashScreenManager splashScreenManager = null)
        {
            if (courseLeader == null || m == null || m.Status == buchungsStatus.Gecancelt)
            {
                return false;
            }

            var hersenteintraege = new XPQuery<tblNMKurseTeilnehmer>(XpoDefault.Session);
            bool speicherFehler = false;

            if (m.Status != buchungsStatus.Eingegeben && !setDates)
            {
                int counterMarked = 0;
                foreach (courseLeader kursleiterInConfig in dtKursleiter)
                {
                    if (kursleiterInConfig.Selected) counterMarked++;
                }
            }

            if (splashScreenManager != null && !splashScreenManager.IsSplashFormVisible)
            {
                splashScreenManager.ShowWaitForm();
            }

            if (setDates)
            {
                // Only set to true when a confirmed course's user declines booking past dates
                // below.
                var ignoreExired = false;

                // fragen ob account eintragungen nur von da an angelegt werden sollen.                
                if (m.Status == buchungsStatus.Bestätigt)
                {
                    if (XtraMessageBox.Show(window, TranslationStrings.TLS_Kursleitereinbuchen, TranslationStrings.TLS_MessageBoxTitleQ, MessageBoxButtons.YesNo) == DialogResult.No)
                        ignoreExired = true;
                }

                var selectStartTimes = new System.Collections.Generic.List<DateTime>();
                var selectEndTimes = new System.Collections.Generic.List<DateTime>();
                // Filled from m.KursTimeLine in order, so index k in the filter loop matches the
                // same timeline.
                foreach (var tmpTimeline in m.KursTimeLine)
                {
                    selectStartTimes.Add(tmpTimeline.StartTime);
                    selectEndTimes.Add(tmpTimeline.EndTime);
                }

                // Keys of timelines where the person already has an appointment clashing with any
                // date of m.
                var teilnehmerExistList = new List<int>(HelperClassStreamHelper.checkTeilnehmerDate(courseLeader, selectStartTimes, selectEndTimes));

                if (teilnehmerExistList.Count > 0 && nutzeKollisionspruefung)
                {
                    var getTeilnehmerDate = string.Empty;
                    for (var i = 0; i < teilnehmerExistList.Count; i++)
                    {
                        var tmpTimeline = XpoDefault.Session.GetObjectByKey<tblKursTimeline>(teilnehmerExistList[i]);
                        getTeilnehmerDate = $"{getTeilnehmerDate}{tmpTimeline.StartTime.ToShortDateString()},";
                    }

                    // Overwrite mode with a Yes books every date of m through goforintern, clashes
                    // included.
                    if (publicProperties.Instance().PropertiesClass.nutzeUeberschreibModusBeiKursleiterTerminierungen && XtraMessageBox.Show(string.Format(TranslationStrings.TLS_PersonstehtnichtzurVerfuegung, getTeilnehmerDate), TranslationStrings.TLS_MessageBoxTitleQ, MessageBoxButtons.YesNo) == DialogResult.Yes)
                        goto goforintern;

                    if (XtraMessageBox.Show(string.Format(TranslationStrings.TLS_Dennochbuchen, getTeilnehmerDate), TranslationStrings.TLS_MessageBoxTitleQ, MessageBoxButtons.YesNo) == DialogResult.No)
                    {
                        if (splashScreenManager.IsSplashFormVisible)
                            splashScreenManager.CloseWaitForm();
                        return false;
                    }

                    //die liste mit den belegten ids von der liste der eingegebenen termine abziehen
                    for (var k = 0; k < m.KursTimeLine.Count; k++)
                    {
                        var setCourse = true;
                        // Indexing by k keeps tmpTimeline paired with selectStartTimes[k] and
                        // selectEndTimes[k].
                        var tmpTimeline = m.KursTimeLine[k];
                        tmpTimeline.Reload();

                        for (var i = 0; i < teilnehmerExistList.Count; i++)
                        {
                            var tmpCollision = XpoDefault.Session.FindObject<tblKursTimeline>(new BinaryOperator("AutoIDKursDates", teilnehmerExistList[i]));

                            // A date is skipped only when a clash fully contains it; partial
                            // overlaps are still booked.
                            if (tmpCollision.StartTime <= selectStartTimes[k] & tmpCollision.EndTime >= selectEndTimes[k])
                            {
                                setCourse = false;
                            }
                        }

                        if (setCourse)
                        {
                            if (!ignoreExired | (ignoreExired && tmpTimeline.StartTime.Date >= DateTime.Today))
                            {
                                // Assistant entry: Assistent true and Teamleiter false. The
                                // confirmation flags are left unset, so this entry carries no
                                // single-date marking.
                                var persteintrag = new tblNMKurseTeilnehmer
                                {
                                    GuidIDKurs = tmpTimeline.GuidKursID.GuidKursID,
                                    RefIDtblKursTimeline = tmpTimeline,
                                    RefIDtblTeilnehmer = courseLeader,
                                    Teamleiter = false,
                                    Anwesend = false,
                                    Assistent = true,
                                    BookingDate = DateTime.Today,
                                    ClosedCase = false
                                };
                                try
                                {
                                    if (globaleWerte.Instance().nutzeReplikation)
                                    {
                                        persteintrag.repGuid = HelperClassStreamHelper.getGuid();
                                        HelperClassStreamHelper.setReplikationsEintraege(replikationsStatus.propClass.Bildungsteilnehmer, replikationsStatus.repStatus.created, persteintrag.repGuid);
                                    }

                                    persteintrag.Save();
                                    centralTempDataStore.Instance().xpKursTermineLeiterIntern.Add(persteintrag);
                                }
                                catch
                                {
                                    speicherFehler = true;
                                }
                            }
                        }
                    }
                    // Closes the wait form only when one exists and is visible, then reports
                    // whether every save succeeded.
                    if (splashScreenManager != null && splashScreenManager.IsSplashFormVisible)
                        splashScreenManager.CloseWaitForm();
                    return !speicherFehler;
                }

                // Books every timeline of m that passes the past-date rule, with no clash filter.
                goforintern:

                for (var i = 0; i < m.KursTimeLine.Count; i++)
                {
                    var xTimeline = m.KursTimeLine[i];

                    if (!ignoreExired | (ignoreExired && xTimeline.StartTime.Date >= DateTime.Today))
                    {
                        splashScreenManager.SetWaitFormDescription(string.Format(TranslationStrings.TLS_Terminwirderstellt, xTimeline.StartTime));
                        var persteintrag = new tblNMKurseTeilnehmer
                        {
                            GuidIDKurs = xTimeline.GuidKursID.GuidKursID,
                            RefIDtblKursTimeline = xTimeline,
                            RefIDtblTeilnehmer = courseLeader,
                            Teamleiter = false,
                            Anwesend = false,
                            Assistent = true,
                            BookingDate = DateTime.Today,
                            ClosedCase = false
                        };
                        // A failure marks the result false, and the remaining timelines are still
                        // processed.
                        try
                        {
                            if (globaleWerte.Instance().nutzeReplikation)
                            {
                                persteintrag.repGuid = HelperClassStreamHelper.getGuid();
                                HelperClassStreamHelper.setReplikationsEintraege(replikationsStatus.propClass.Bildungsteilnehmer, replikationsStatus.repStatus.created, persteintrag.repGuid);
                            }

                            persteintrag.Save();

                            centralTempDataStore.Instance().xpKursTermineLeiterIntern.Add(persteintrag);
                        }
                        catch
                        {
                            speicherFehler = true;
                        }
                    }
                }
            }
            else
            {
                // Removal over all timelines of m. The filter checks neither Teamleiter nor
                // Assistent, so any of this person's open future entries on the course qualify,
                // whatever role they were booked in.
                splashScreenManager.SetWaitFormDescription(TranslationStrings.TLS_Terminewerdengeloescht);

                var today = DateTime.Today.Date;

                var löschenEintraege = new System.Collections.Generic.List<tblNMKurseTeilnehmer>();
                foreach (var m1 in m.KursTimeLine)
                {
                    // Same billing, attendance and today-or-later rules as the leader removal of
                    // the list version.
                    var addEintraege = m1.TeilnehmerDesKurses.Where(c => c.RefIDtblTeilnehmer == courseLeader && c.InAbrechnungEingetragen == false && (c.Anwesend == false || !string.IsNullOrEmpty(c.AbwesenheitsGrund)) && c.RefIDtblKursTimeline.StartTime.Date >= today);
                    löschenEintraege.AddRange(addEintraege.ToList());
                }

                foreach (var eintrag in löschenEintraege)
                {
                    centralTempDataStore.Instance().xpKursTermineLeiterIntern.Remove(eintrag);

                    if (globaleWerte.Instance().nutzeReplikation)
                    {
                        HelperClassStreamHelper.setReplikationsEintraege(replikationsStatus.propClass.Bildungsteilnehmer,
                                                                         replikationsStatus.repStatus.deleted,
                                                                         eintrag.repGuid);
                    }
                }
                // Deletes the collected entries in one call after the shared list and replication
                // have been updated.
                XpoDefault.Session.Delete(löschenEintraege);
            }

            // Common exit; false only when a save threw.
            if (splashScreenManager.IsSplashFormVisible)
                splashScreenManager.CloseWaitForm();

            return !speicherFehler;
        }
    }
}
