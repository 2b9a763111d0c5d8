/*
 * Books and removes a person as course leader on the session dates of a course, and clears pending
 * leader confirmations. A booking creates one tblNMKurseTeilnehmer row per date, flagged
 * Teamleiter, saves it, registers a replication entry when replication is on, and adds it to the
 * central xpKursTermineLeiterIntern store; a removal undoes those steps for rows from today on.
 * The Angefragt variant creates the same rows with AppointmentToConfirm set. The
 * DeletePendingConfirmations methods later delete such pending rows of other leaders and clear the
 * flags of the chosen leader. A separate query returns the ids of people flagged CoTrainer on a
 * course within a time window.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using DevExpress.XtraEditors;
using DevExpress.XtraSplashScreen;
using K3.classes;

#endregion

namespace K3Daten {
    public static partial class procHelper {
        /// <summary>
        /// Returns each TNID once for people flagged CoTrainer on dates of the course with this
        /// guid whose StartTime lies between start and end, both ends included. The end is not
        /// adjusted, so an end before the resulting start gives an empty list.
        /// </summary>
        public static List<int> getCoAssistenceIDsOfOneCourse(Guid guid, DateTime start, DateTime end, Session ses) {
            // An unset start becomes the parsed date 01.01.1753, so the query gets a concrete
            // lower bound. Either day.month or month.day order reads this as the first of January.
            if (start == DateTime.MinValue) start = DateTime.Parse("01.01.1753");
            List<int> tib = new List<int>();
            XPQuery<tblNMKurseTeilnehmer> coassistents = new XPQuery<tblNMKurseTeilnehmer>(ses);
            // Every condition goes through the row's timeline entry, so only rows linked to a date
            // of this course and inside the window count.
            var terminerefs = coassistents.Where(c => c.RefIDtblKursTimeline.GuidKursID.GuidKursID == guid && c.RefIDtblKursTimeline.StartTime >= start && c.RefIDtblKursTimeline.StartTime <= end && c.CoTrainer == true);
            var resu = from c in terminerefs
                       select new {
                           TNID = c.RefIDtblTeilnehmer.TNID,
                       };
            // The anonymous type compares by value, so a person who co-trains on three dates
            // yields one TNID here.
            var lija = resu.Distinct();
            foreach (var dav in lija) {
                if (!tib.Contains(dav.TNID)) tib.Add(dav.TNID);
            }
            return tib;
        }

        /// <summary>
        /// Always returns true. It deletes pending leader rows of other people on every date of the
        /// main entry and clears the pending flags of the associated leader's own rows.
        /// </summary>
        public static bool DeletePendingConfirmationsForCourseLeaders(Session ses, tblKursTimelineMainEntry mainEntry, tblTeilnehmer AsocciatedCourseleader, IWin32Window window, SplashScreenManager splashScreenManager = null) {
            List<tblNMKurseTeilnehmer> deleteMe = new List<tblNMKurseTeilnehmer>();
            foreach (tblKursTimeline kt in mainEntry.KursTimeLine) {
                // Collects leader rows of other people that await confirmation but are not
                // confirmed for this date. Example: leaders B (AppointmentToConfirm true,
                // AppointmentToConfirmForThisDate false) and C (both true) on one date; only B is
                // collected, and C stays.
                List<tblNMKurseTeilnehmer> terminDeleteMe = kt.TeilnehmerDesKurses.Where(c => c.RefIDtblTeilnehmer.TNID != AsocciatedCourseleader.TNID && c.AppointmentToConfirm && !c.AppointmentToConfirmForThisDate && c.Teamleiter).ToList();
                deleteMe.AddRange(terminDeleteMe);

                // Only the first matching leader row per date is reset. A date where the
                // associated person is not a leader is left unchanged.
                tblNMKurseTeilnehmer currentCourseLeader = kt.TeilnehmerDesKurses.Where(x => x.RefIDtblTeilnehmer.TNID == AsocciatedCourseleader.TNID && x.Teamleiter).FirstOrDefault();
                if (currentCourseLeader != null) {
                    currentCourseLeader.AppointmentToConfirm = false;
                    currentCourseLeader.AppointmentToConfirmForThisDate = false;
                    // Each reset row is saved at once inside the loop, while the deletions are
                    // gathered and run after it.
                    currentCourseLeader.Save();
                }
            }
            // All collected rows from all dates are deleted in one call on the given session.
            // Nothing is deleted if no date had such rows.
            ses.Delete(deleteMe);
            return true;
        }

        /// <summary>
        /// Does the same as DeletePendingConfirmationsForCourseLeaders for one timeline entry only,
        /// and also always returns true.
        /// </summary>
        public static bool DeletePendingConfirmationsForCourseLeadersForOneDate(Session ses, tblKursTimeline Date, tblTeilnehmer AsocciatedCourseleader, IWin32Window window, SplashScreenManager splashScreenManager = null) {
            List<tblNMKurseTeilnehmer> deleteMe = new List<tblNMKurseTeilnehmer>();

            List<tblNMKurseTeilnehmer> terminDeleteMe = Date.TeilnehmerDesKurses.Where(c => c.RefIDtblTeilnehmer.TNID != AsocciatedCourseleader.TNID && c.AppointmentToConfirm && !c.AppointmentToConfirmForThisDate && c.Teamleiter).ToList();
            deleteMe.AddRange(terminDeleteMe);

            tblNMKurseTeilnehmer currentCourseLeader = Date.TeilnehmerDesKurses.Where(x => x.RefIDtblTeilnehmer.TNID == AsocciatedCourseleader.TNID && x.Teamleiter).FirstOrDefault();
            if (currentCourseLeader != null) {
                currentCourseLeader.AppointmentToConfirm = false;
                currentCourseLeader.AppointmentToConfirmForThisDate = false;
                currentCourseLeader.Save();
            }
            // The deletion runs after the associated leader's row has been reset and saved.
            ses.Delete(deleteMe);


            return true;
        }

        /// <summary>
        /// Books the leader on every session date of the course (setDates true) or removes the
        /// leader from today's and later dates (setDates false). Returns false for a null leader or
        /// entry, a cancelled course, a refused clash prompt, a date that could not be saved, or
        /// when the last selected leader would be removed.
        /// </summary>
        public static bool setCourseLeadersDates(tblKursTimelineMainEntry m, tblTeilnehmer courseLeader, bool setDates, System.ComponentModel.BindingList<courseLeader> dtKursleiter, bool nutzeKollisionspruefung, IWin32Window window, SplashScreenManager splashScreenManager = null) {
            if (courseLeader == null || m == null || m.Status == buchungsStatus.Storniert) return false;
            bool speicherFehler = false;
            // Removing a leader from a course not on the waiting list is refused when exactly one
            // row in dtKursleiter is selected. Two selected rows let the removal go ahead, and so
            // do zero.
            if (m.Status != buchungsStatus.Warteliste && !setDates) {
                int anzahlKursleiter = 0;
                foreach (var dr in dtKursleiter) {
                    if (dr.Selected) anzahlKursleiter++;
                }
                if (anzahlKursleiter == 1) {
                    XtraMessageBox.Show(window, TranslationStrings.TLS_KannKursleiternichtloeschen);
                    return false;
                }
            }
            XPQuery<tblNMKurseTeilnehmer> teilnehmer = new XPQuery<tblNMKurseTeilnehmer>(XpoDefault.Session);
            // The wait form is shown only when it is not already visible, because the same manager
            // may already be showing it.
            if (splashScreenManager != null &&  !splashScreenManager.IsSplashFormVisible)  {

                splashScreenManager.ShowWaitForm();
           }
            if (setDates) {
                bool nurKuenftige = false;
                // On a fully booked course the user is asked; answering No sets nurKuenftige, so
                // only dates from today onward are booked.
                if (m.Status == buchungsStatus.Ausgebucht) {
                    if (XtraMessageBox.Show(window, TranslationStrings.TLS_Kursleitereinbuchen, TranslationStrings.TLS_MessageBoxTitleQ, MessageBoxButtons.YesNo) == DialogResult.No) nurKuenftige = true;
                }
                // von and bis are filled in KursTimeLine order, so von[i] and bis[i] belong to
                // KursTimeLine[i] in the loops below.
                List<DateTime> von = new List<DateTime>();
                List<DateTime> bis = new List<DateTime>();
                foreach (tblKursTimeline tt in m.KursTimeLine) {
                    von.Add(tt.StartTime);
                    bis.Add(tt.EndTime);
                }
                // The returned ints are used as keys of tblKursTimeline entries that clash with
                // the leader's other dates.
                List<int> collindDates = new List<int>(HelperClassStreamHelper.checkTeilnehmerDate(courseLeader, von, bis));
                // The clash branch runs only when clashes exist and the caller asked for the
                // check; otherwise all dates are booked by the loop further down.
                if (collindDates.Count > 0 & nutzeKollisionspruefung) {
                    // Builds a list of the clashing dates, each short date followed by a comma
                    // with a trailing comma included, for the prompts.
                    string tst = string.Empty;
                    for (int i = 0; i < collindDates.Count;i++) {
                        tblKursTimeline kt = XpoDefault.Session.GetObjectByKey<tblKursTimeline>(collindDates[i]);
                        tst = string.Format("{0}{1},",tst,kt.StartTime.ToShortDateString());
                    }           

                    bool ueberschreiben = false;
                    // In overwrite mode a Yes answer skips the whole clash branch, so the general
                    // loop below books every date, clashing ones included.
                    if (publicProperties.Instance().PropertiesClass.nutzeUeberschreibModusBeiKursleiterTerminierungen) {
                        DialogResult dr = XtraMessageBox.Show(string.Format(TranslationStrings.TLS_PersonstehtnichtzurVerfuegung, tst), TranslationStrings.TLS_MessageBoxTitleQ, MessageBoxButtons.YesNo);
                        if (dr == DialogResult.Yes) ueberschreiben = true;
                    }
                    // Without overwrite the user confirms booking anyway; No closes the wait form
                    // and returns false before any row is created.
                    if (!ueberschreiben) {
                        if (XtraMessageBox.Show(string.Format(TranslationStrings.TLS_Dennochbuchen, tst), TranslationStrings.TLS_MessageBoxTitleQ, MessageBoxButtons.YesNo) == DialogResult.No) {
                            if (splashScreenManager != null && splashScreenManager.IsSplashFormVisible) splashScreenManager.CloseWaitForm();
                            return false;
                        }

                        // Books each date except those covered by a clash, then returns here
                        // without reaching the general loop.
                        for (int i = 0; i < m.KursTimeLine.Count; i++) {
                            bool boer = true;
                            tblKursTimeline kt = m.KursTimeLine[i];
                            // Each timeline entry is reloaded before a new row is linked to it.
                            kt.Reload();
                            for (int z = 0; z < collindDates.Count; z++) {
                                tblKursTimeline colliKurs = XpoDefault.Session.FindObject<tblKursTimeline>(new BinaryOperator("AutoIDKursDates", collindDates[z]));
                                // A date is skipped only when a clashing entry spans all of it.
                                // Example: date 10:00–12:00 with a clash at 09:00–13:00 is
                                // skipped, but a clash at 11:00–14:00 leaves the date booked.
                                if (colliKurs.StartTime <= von[i] & colliKurs.EndTime >= bis[i]) {
                                    boer = false;
                                }
                            }
                            if (boer) {
                                // The condition is true for every date when nurKuenftige is false,
                                // and only for dates from today onward when it is true.
                                if (!nurKuenftige | (nurKuenftige && kt.StartTime.Date >= DateTime.Today)) {
                                    tblNMKurseTeilnehmer T = new tblNMKurseTeilnehmer() {
                                        GuidIDKurs = kt.GuidKursID.GuidKursID,
                                        RefIDtblKursTimeline = kt,
                                        RefIDtblTeilnehmer = courseLeader,
                                        Teamleiter = true,
                                        Anwesend = false,
                                        Assistent = false,
                                        BookingDate = DateTime.Today,
                                        ClosedCase = false
                                    };
                                    // A failed save or replication entry for one date is
                                    // recorded, so the remaining dates are still booked but the
                                    // method returns false.
                                    try {
                                        // With replication on, the new row gets a fresh repGuid
                                        // and an add entry is registered before it is saved.
                                        if (globaleWerte.Instance().nutzeReplikation) {
                                            T.repGuid = HelperClassStreamHelper.getGuid();
                                            HelperClassStreamHelper.setReplikationsEintraege(replikationsStatus.propClass.NMTeilnehmer, replikationsStatus.repStatus.toAdd, T.repGuid);
                                        }
                                        T.Save();

                                        // The row is added to the central store only after Save
                                        // returned without an exception.
                                        Data.centralTempDataStore.Instance().xpKursTermineLeiterIntern.Add(T);
                                    }
                                    catch {
                                        speicherFehler = true;
                                    }
                                }
                            }
                        }

                        // The clash path closes the wait form itself because it returns before the
                        // shared close at the end.
                        if (splashScreenManager != null && splashScreenManager.IsSplashFormVisible) splashScreenManager.CloseWaitForm();
                        return !speicherFehler;
                    }
                }
                // Reached when there are no clashes, the check is off, or overwrite was chosen;
                // every date passing the nurKuenftige filter gets a leader row.
                for (int i = 0; i < m.KursTimeLine.Count; i++) {

                    tblKursTimeline kt = m.KursTimeLine[i];
                    if (!nurKuenftige | (nurKuenftige && kt.StartTime.Date >= DateTime.Today)) {

                        // Shows the wait form again if it is not visible, so the per-date
                        // description below has a form to appear on.
                        if (splashScreenManager != null && !splashScreenManager.IsSplashFormVisible)   splashScreenManager.ShowWaitForm();

                        splashScreenManager?.SetWaitFormDescription(string.Format(TranslationStrings.TLS_Terminwirderstellt, kt.StartTime));

                        tblNMKurseTeilnehmer T = new tblNMKurseTeilnehmer() {
                            GuidIDKurs = kt.GuidKursID.GuidKursID,
                            RefIDtblKursTimeline = kt,
                            RefIDtblTeilnehmer = courseLeader,
                            Teamleiter = true,
                            Anwesend = false,
                            Assistent = false,
                            BookingDate = DateTime.Today,
                            ClosedCase = false
                        };
                        try {
                            if (globaleWerte.Instance().nutzeReplikation) {
                                T.repGuid = HelperClassStreamHelper.getGuid();
                                HelperClassStreamHelper.setReplikationsEintraege(replikationsStatus.propClass.NMTeilnehmer, replikationsStatus.repStatus.toAdd, T.repGuid);
                            }
                            T.Save();

                            Data.centralTempDataStore.Instance().xpKursTermineLeiterIntern.Add(T);
                        }
                        catch {
                            speicherFehler = true;
                        }
                    }
                }


            }
            else {
                // Removal path: this leader's rows on dates from today onward are deleted.
                if (splashScreenManager != null && !splashScreenManager.IsSplashFormVisible) splashScreenManager.ShowWaitForm();
                splashScreenManager?.SetWaitFormDescription(TranslationStrings.TLS_Terminewerdengeloescht);
                DateTime dtt = DateTime.Today.Date;
                List<tblNMKurseTeilnehmer> add = new List<tblNMKurseTeilnehmer>();
                foreach (tblKursTimeline apt in m.KursTimeLine) {
                    // A row is taken when it is not entered in billing and either shows no
                    // attendance or has an absence reason. Example: a past date is kept; a future
                    // attended row without a reason is kept; a future attended row with a reason
                    // is removed.
                    IEnumerable<tblNMKurseTeilnehmer> coll = apt.TeilnehmerDesKurses.Where(c => c.RefIDtblTeilnehmer == courseLeader && !c.InAbrechnungEingetragen && (!c.Anwesend | !string.IsNullOrEmpty(c.AbwesenheitsGrund)) && c.RefIDtblKursTimeline.StartTime.Date >= dtt);
                    add.AddRange(coll.ToList<tblNMKurseTeilnehmer>());
                }
                // Each row leaves the central store and, with replication on, gets a delete entry
                // under its existing repGuid before the rows themselves are deleted.
                foreach (tblNMKurseTeilnehmer kkd in add) {
                    Data.centralTempDataStore.Instance().xpKursTermineLeiterIntern.Remove(kkd);
                    if (globaleWerte.Instance().nutzeReplikation) {
                        HelperClassStreamHelper.setReplikationsEintraege(replikationsStatus.propClass.NMTeilnehmer, replikationsStatus.repStatus.toDelete, kkd.repGuid);
                    }
                }
                // All collected rows are deleted in one call on the default session;
                // speicherFehler is not changed here, so a removal returns true.
                XpoDefault.Session.Delete(add);
            }
            if (splashScreenManager != null && splashScreenManager.IsSplashFormVisible) splashScreenManager.CloseWaitForm();
            return !speicherFehler;
        }

        /// <summary>
        /// Works like setCourseLeadersDates, including the prompts, clash handling, return values
        /// and removal path, but each booked row is created as a request awaiting confirmation.
        /// </summary>
        public static bool setCourseLeadersDatesAngefragt(tblKursTimelineMainEntry m, tblTeilnehmer courseLeader, bool setDates, System.ComponentModel.BindingList<courseLeader> dtKursleiter, bool nutzeKollisionspruefung, IWin32Window window, SplashScreenManager splashScreenManager = null) {
            if (courseLeader == null || m == null || m.Status == buchungsStatus.Storniert) return false;
            bool speicherFehler = false;
            // Same rule as above: removing the only selected leader of a course not on the waiting
            // list is refused.
            if (m.Status != buchungsStatus.Warteliste && !setDates) {
                int anzahlKursleiter = 0;
                foreach (var dr in dtKursleiter) {
                    if (dr.Selected) anzahlKursleiter++;
                }
                if (anzahlKursleiter == 1) {
                    XtraMessageBox.Show(window, TranslationStrings.TLS_KannKursleiternichtloeschen);
                    return false;
                }
            }
            XPQuery<tblNMKurseTeilnehmer> teilnehmer = new XPQuery<tblNMKurseTeilnehmer>(XpoDefault.Session);
            if (splashScreenManager != null &&  !splashScreenManager.IsSplashFormVisible)  {

                splashScreenManager.ShowWaitForm();
           }
            if (setDates) {
                bool nurKuenftige = false;
                if (m.Status == buchungsStatus.Ausgebucht) {
                    if (XtraMessageBox.Show(window, TranslationStrings.TLS_Kursleitereinbuchen, TranslationStrings.TLS_MessageBoxTitleQ, MessageBoxButtons.YesNo) == DialogResult.No) nurKuenftige = true;
                }
                List<DateTime> von = new List<DateTime>();
                List<DateTime> bis = new List<DateTime>();
                foreach (tblKursTimeline tt in m.KursTimeLine) {
                    von.Add(tt.StartTime);
                    bis.Add(tt.EndTime);
                }
                List<int> collindDates = new List<int>(HelperClassStreamHelper.checkTeilnehmerDate(courseLeader, von, bis));
                // Clash handling and the overwrite and book-anyway prompts match
                // setCourseLeadersDates.
                if (collindDates.Count > 0 & nutzeKollisionspruefung) {
                    string tst = string.Empty;
                    for (int i = 0; i < collindDates.Count;i++) {
                        tblKursTimeline kt = XpoDefault.Session.GetObjectByKey<tblKursTimeline>(collindDates[i]);
                        tst = string.Format("{0}{1},",tst,kt.StartTime.ToShortDateString());
                    }           

                    bool ueberschreiben = false;
                    if (publicProperties.Instance().PropertiesClass.nutzeUeberschreibModusBeiKursleiterTerminierungen) {
                        DialogResult dr = XtraMessageBox.Show(string.Format(TranslationStrings.TLS_PersonstehtnichtzurVerfuegung, tst), TranslationStrings.TLS_MessageBoxTitleQ, MessageBoxButtons.YesNo);
                        if (dr == DialogResult.Yes) ueberschreiben = true;
                    }
                    if (!ueberschreiben) {
                        if (XtraMessageBox.Show(string.Format(TranslationStrings.TLS_Dennochbuchen, tst), TranslationStrings.TLS_MessageBoxTitleQ, MessageBoxButtons.YesNo) == DialogResult.No) {
                            if (splashScreenManager != null && splashScreenManager.IsSplashFormVisible) splashScreenManager.CloseWaitForm();
                            return false;
                        }

                        for (int i = 0; i < m.KursTimeLine.Count; i++) {
                            bool boer = true;
                            tblKursTimeline kt = m.KursTimeLine[i];
                            kt.Reload();
                            for (int z = 0; z < collindDates.Count; z++) {
                                tblKursTimeline colliKurs = XpoDefault.Session.FindObject<tblKursTimeline>(new BinaryOperator("AutoIDKursDates", collindDates[z]));
                                if (colliKurs.StartTime <= von[i] & colliKurs.EndTime >= bis[i]) {
                                    boer = false;
                                }
                            }
                            if (boer) {
                                if (!nurKuenftige | (nurKuenftige && kt.StartTime.Date >= DateTime.Today)) {
                                    // AppointmentToConfirm is set to true on the new row; the
                                    // DeletePendingConfirmations methods treat such rows as
                                    // pending.
                                    tblNMKurseTeilnehmer T = new tblNMKurseTeilnehmer() {
                                        GuidIDKurs = kt.GuidKursID.GuidKursID,
                                        RefIDtblKursTimeline = kt,
                                        RefIDtblTeilnehmer = courseLeader,
                                        Teamleiter = true,
                                        Anwesend = false,
                                        Assistent = false,
                                        BookingDate = DateTime.Today,
                                        ClosedCase = false,
                                        AppointmentToConfirm = true                                    
                                    };
                                    // Errors per date are recorded, so the remaining dates are
                                    // still booked but a partly booked course returns false.
                                    try {
                                        if (globaleWerte.Instance().nutzeReplikation) {
                                            T.repGuid = HelperClassStreamHelper.getGuid();
                                            HelperClassStreamHelper.setReplikationsEintraege(replikationsStatus.propClass.NMTeilnehmer, replikationsStatus.repStatus.toAdd, T.repGuid);
                                        }
                                        T.Save();

                                        Data.centralTempDataStore.Instance().xpKursTermineLeiterIntern.Add(T);
                                    }
                                    catch {
                                        speicherFehler = true;
                                    }
                                }
                            }
                        }

                        if (splashScreenManager != null && splashScreenManager.IsSplashFormVisible) splashScreenManager.CloseWaitForm();
                        return !speicherFehler;
                    }
                }
                for (int i = 0; i < m.KursTimeLine.Count; i++) {

                    tblKursTimeline kt = m.KursTimeLine[i];
                    if (!nurKuenftige | (nurKuenftige && kt.StartTime.Date >= DateTime.Today)) {

                        if (splashScreenManager != null && !splashScreenManager.IsSplashFormVisible)   splashScreenManager.ShowWaitForm();

                        splashScreenManager?.SetWaitFormDescription(string.Format(TranslationStrings.TLS_Terminwirderstellt, kt.StartTime));

                        // Same pending flag as in the clash path, so every date booked here also
                        // awaits confirmation.
                        tblNMKurseTeilnehmer T = new tblNMKurseTeilnehmer() {
                            GuidIDKurs = kt.GuidKursID.GuidKursID,
                            RefIDtblKursTimeline = kt,
                            RefIDtblTeilnehmer = courseLeader,
                            Teamleiter = true,
                            Anwesend = false,
                            Assistent = false,
                            BookingDate = DateTime.Today,
                            ClosedCase = false,
                            AppointmentToConfirm = true
                        };
                        try {
                            if (globaleWerte.Instance().nutzeReplikation) {
                                T.repGuid = HelperClassStreamHelper.getGuid();
                                HelperClassStreamHelper.setReplikationsEintraege(replikationsStatus.propClass.NMTeilnehmer, replikationsStatus.repStatus.toAdd, T.repGuid);
                            }
                            T.Save();

                            Data.centralTempDataStore.Instance().xpKursTermineLeiterIntern.Add(T);
                        }
                        catch {
                            speicherFehler = true;
                        }
                    }
                }


            }
            else {
                if (splashScreenManager != null && !splashScreenManager.IsSplashFormVisible) splashScreenManager.ShowWaitForm();
                splashScreenManager?.SetWaitFormDescription(TranslationStrings.TLS_Terminewerdengeloescht);
                DateTime dtt = DateTime.Today.Date;
                List<tblNMKurseTeilnehmer> add = new List<tblNMKurseTeilnehmer>();
                foreach (tblKursTimeline apt in m.KursTimeLine) {
                    // The removal filter does not check the confirmation flags, so pending and
                    // confirmed rows of this leader from today onward are removed alike.
                    IEnumerable<tblNMKurseTeilnehmer> coll = apt.TeilnehmerDesKurses.Where(c => c.RefIDtblTeilnehmer == courseLeader && !c.InAbrechnungEingetragen && (!c.Anwesend | !string.IsNullOrEmpty(c.AbwesenheitsGrund)) && c.RefIDtblKursTimeline.StartTime.Date >= dtt);
                    add.AddRange(coll.ToList<tblNMKurseTeilnehmer>());
                }
                foreach (tblNMKurseTeilnehmer kkd in add) {
                    Data.centralTempDataStore.Instance().xpKursTermineLeiterIntern.Remove(kkd);
                    if (globaleWerte.Instance().nutzeReplikation) {
                        HelperClassStreamHelper.setReplikationsEintraege(replikationsStatus.propClass.NMTeilnehmer, replikationsStatus.repStatus.toDelete, kkd.repGuid);
                    }
                }
                // Deletes the collected rows in one call on the default session, after the store
                // and replication entries have been updated.
                XpoDefault.Session.Delete(add);
            }
            if (splashScreenManager != null && splashScreenManager.IsSplashFormVisible) splashScreenManager.CloseWaitForm();
            return !speicherFehler;
        }
    }
}
