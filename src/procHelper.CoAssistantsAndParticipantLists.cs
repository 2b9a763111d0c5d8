/*
 * Books a course leader as co-trainer on every date of a course timeline entry, or removes those
 * bookings, and builds participant-list rows for one appointment. setCoAssistentenDates collects
 * each date's start and end and asks the person-date check for clashes. Depending on the collision
 * setting and the user's answers, it then books all dates, only the dates without a clash, or
 * none. Each new row is saved, added to the shared central temp store and passed to the
 * course-group check, with a replication entry written first when replication is on. The
 * dtMapDistinctTeilnehmer overloads widen the range to the full DateTime range and delegate to the
 * four-argument mapper, while dtMapDistinctTeilnehmerForSingleAppointment joins one timeline's
 * participant rows with their course tariffs.
 */
using DevExpress.UnitConversion;
using DevExpress.XtraEditors;
using DevExpress.XtraSplashScreen;
using K3.classes;
using K3Daten.Data;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace K3Daten
{
    public static partial class procHelper
    {
      

        /// <summary>
        /// Returns false without changing anything when the leader or entry is null or the entry is
        /// cancelled, and also when the user refuses to book over a clash; otherwise it returns
        /// false only if saving at least one new row threw. setDates true books, false removes. The
        /// wait form is shown if not already visible and is closed on every return path after that
        /// point.
        /// </summary>
        public static bool setCoAssistentenDates(tblKursTimelineMainEntry m, tblTeilnehmer courseLeader, bool setDates, BindingList<courseLeader> dtKursleiter, bool nutzeKollisionspruefung, System.Windows.Forms.IWin32Window window, SplashScreenManager splashScreenManager = null)
        {
            //kann bei deaktiviertem courseleader auch null sein...
            if (courseLeader == null || m == null || m.Status == buchungsStatus.Storniert)
                return false;
            // Set by any failed save; the loops keep going, so one bad date does not stop the
            // others from being booked.
            bool speicherFehler = false;

            if (m.Status != buchungsStatus.NichtTerminiert && setDates != true)
            {
                int cnt = 0;
                foreach (courseLeader l in dtKursleiter)
                {
                    if (l.Selected)
                        cnt++;
                }
            }

            var tNMKurseTeilnehmer = new DevExpress.Xpo.XPQuery<tblNMKurseTeilnehmer>(DevExpress.Xpo.XpoDefault.Session);


            if (splashScreenManager != null && splashScreenManager.IsSplashFormVisible != true)
                splashScreenManager.ShowWaitForm();


            if (setDates)
            {
                // When true, only dates from today on are booked; it is set only when the user
                // answers No for an entry in Darstellung status.
                bool withOutDate = false;
                if (m.Status == buchungsStatus.Darstellung)
                {
                    if (XtraMessageBox.Show(window, TranslationStrings.TLS_Kursleitereinbuchen, TranslationStrings.TLS_MessageBoxTitleQ, System.Windows.Forms.MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.No)
                        withOutDate = true;
                }

                // Parallel to KursTimeLine by index: sdt[i] and edt[i] belong to
                // m.KursTimeLine[i], which the clash loop below relies on.
                List<DateTime> sdt = new List<DateTime>();
                List<DateTime> edt = new List<DateTime>();

                foreach (tblKursTimeline tl in m.KursTimeLine)
                {
                    sdt.Add(tl.StartTime);
                    edt.Add(tl.EndTime);
                }


                //memberbelegung durch course leader 
                var found = new List<int>(
                  HelperClassStreamHelper.checkTeilnehmerDate(courseLeader, sdt, edt));



                // found holds keys of clashing tblKursTimeline rows. With the collision setting
                // off, clashes are ignored and every date goes through the plain loop below.
                if (found.Count > 0 && nutzeKollisionspruefung)
                {
                    // Appends each clashing date's short date string followed by a comma, so the
                    // prompt text ends with a comma.
                    string dates = string.Empty;
                    for (int q = 0; q < found.Count; q++)
                    {
                        tblKursTimeline t = DevExpress.Xpo.XpoDefault.Session.GetObjectByKey<tblKursTimeline>(found[q]);
                        dates = dates + t.StartTime.ToShortDateString() + ",";
                    }

                    // With the overwrite setting on, Yes books every date, including clashing
                    // ones, through the plain loop. A No there, or the setting being off, leads to
                    // the second prompt, where No aborts with false before anything is saved.
                    bool ueberschreiben = false;
                    if (K3.classes.publicProperties.Instance().PropertiesClass.nutzeUeberschreibModusBeiKursleiterTerminierungen && XtraMessageBox.Show(string.Format(TranslationStrings.TLS_PersonstehtnichtzurVerfuegung,dates), TranslationStrings.TLS_MessageBoxTitleQ, System.Windows.Forms.MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.Yes) { ueberschreiben = true; }
                    else if (XtraMessageBox.Show(string.Format(TranslationStrings.TLS_Dennochbuchen, dates), TranslationStrings.TLS_MessageBoxTitleQ, System.Windows.Forms.MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.No)
                    {
                        if (splashScreenManager != null && splashScreenManager.IsSplashFormVisible)
                            splashScreenManager.CloseWaitForm();
                        return false;
                    }

                    // Reached when the user either declined overwrite mode or it is switched off,
                    // and still chose to book. Clashing dates are then left out, and the method
                    // returns without running the plain booking loop below.
                    if (!ueberschreiben)
                    {
                        //jetzt müssen wieder die anderen ikurstermine durch gegangen werden 
                        //und ob der jeweils eine einen überschneiden hat....


                        for (int i = 0; i < m.KursTimeLine.Count; i++)
                        {
                            bool add = true;
                            var k = m.KursTimeLine[i];



                            //datenbank aktualisieren
                            k.Reload();

                            // Each found key is looked up again in the session for every date
                            // being checked.
                            for (int j = 0; j < found.Count; j++)
                            {
                                var check = DevExpress.Xpo.XpoDefault.Session.FindObject<tblKursTimeline>((new DevExpress.Data.Filtering.BinaryOperator("AutoIDKursDates", found[j]))); 

                                // A date is dropped only if a clashing timeline fully covers it,
                                // starting no later and ending no earlier; a partial overlap is
                                // still booked. Example: a clash from 09:00 to 12:00 drops
                                // 10:00–11:00 but keeps 11:00–13:00.
                                if (check.StartTime <= sdt[i] && check.EndTime >= edt[i])
                                {
                                    add = false;
                                }
                            }

                            if (add)
                            {
                                // Skips past dates only when withOutDate is set; otherwise every
                                // date passes.
                                if (!withOutDate || (withOutDate && k.StartTime.Date >= DateTime.Today))
                                {
                                    // New co-trainer row: not team leader, not assistant, not
                                    // present, booked today, with TeilnehmernummerIndex 0, which
                                    // the plain loop below leaves unset.
                                    var ntm = new tblNMKurseTeilnehmer()
                                    {
                                        GuidIDKurs = k.GuidKursID.GuidKursID,
                                        RefIDtblKursTimeline = k,
                                        RefIDtblTeilnehmer = courseLeader,
                                        Teamleiter = false,
                                        Anwesend = false,
                                        Assistent = false,
                                        CoTrainer = true,
                                        BookingDate = DateTime.Today,
                                        ClosedCase = false,
                                        TeilnehmernummerIndex = 0 

                                    };
                                    try
                                    {
                                        // When replication is on, the replication entry is written
                                        // before Save. A failure in Save or later is recorded, so
                                        // the remaining dates are still booked but the method
                                        // returns false.
                                        if (globaleWerte.Instance().nutzeReplikation == true)
                                        {
                                            ntm.repGuid = HelperClassStreamHelper.getGuid();
                                            HelperClassStreamHelper.setReplikationsEintraege(replikationsStatus.propClass.tblNMKurseTeilnehmer, replikationsStatus.repStatus.neu, ntm.repGuid);
                                        }

                                        // The row is added to the shared store and passed to the
                                        // group check only after Save succeeds.
                                        ntm.Save();
                                        centralTempDataStore.Instance().xpKursTermineLeiterIntern.Add(ntm);

                                        PreListDatenrickführung.verifiySelectedParticpiantInCoursGroup(ntm);


                                    }
                                    catch
                                    {
                                        speicherFehler = true;
                                    }
                                }
                            }
                        }



                        if (splashScreenManager != null && splashScreenManager.IsSplashFormVisible)
                            splashScreenManager.CloseWaitForm();
                        return !speicherFehler;
                    }
                }


                // Reached with setDates when there was no clash, the collision setting is off, or
                // the user chose overwrite. It books every date, limited only by withOutDate.
                for (int i = 0; i < m.KursTimeLine.Count; i++)
                {
                    var k = m.KursTimeLine[i];

                    if (!withOutDate || (withOutDate && k.StartTime.Date >= DateTime.Today))
                    {
                        // Shows the date being created in the wait form, if one was passed.
                        splashScreenManager?.SetWaitFormDescription(string.Format(TranslationStrings.TLS_Terminwirderstellt, k.StartTime));


                        var ntm = new tblNMKurseTeilnehmer()
                        {
                            GuidIDKurs = k.GuidKursID.GuidKursID,
                            RefIDtblKursTimeline = k,
                            RefIDtblTeilnehmer = courseLeader,
                            Teamleiter = false,
                            Anwesend = false,
                            Assistent = false,
                            CoTrainer = true,
                            BookingDate = DateTime.Today,
                            ClosedCase = false								
							
                        };
                        try
                        {
                            if (globaleWerte.Instance().nutzeReplikation == true)
                            {
                                ntm.repGuid = HelperClassStreamHelper.getGuid();
                                HelperClassStreamHelper.setReplikationsEintraege(replikationsStatus.propClass.tblNMKurseTeilnehmer, replikationsStatus.repStatus.neu, ntm.repGuid);
                            }

                            // Same order as in the clash loop: replication entry, Save, shared
                            // store, group check. Any exception only marks speicherFehler.
                            ntm.Save();
                            centralTempDataStore.Instance().xpKursTermineLeiterIntern.Add(ntm);

                            PreListDatenrickführung.verifiySelectedParticpiantInCoursGroup(ntm);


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
                // Removal path: takes this person's rows on dates from today on that are not yet
                // entered in billing and are either not marked present or carry an absence reason.
                splashScreenManager?.SetWaitFormDescription(TranslationStrings.TLS_Terminewerdengeloescht);
                var dt = DateTime.Today.Date;

                List<tblNMKurseTeilnehmer> MenToDelete = new List<tblNMKurseTeilnehmer>();

                foreach (var ktl in m.KursTimeLine)
                {
                    // Role flags are not part of the filter, so any row of this person that meets
                    // these conditions is collected, not just co-trainer rows.
                    var addArray = ktl.TeilnehmerDesKurses.Where(c =>
                    c.RefIDtblTeilnehmer == courseLeader && c.InAbrechnungEingetragen == false &&
                    (c.Anwesend == false || !string.IsNullOrEmpty(c.AbwesenheitsGrund)) && c.RefIDtblKursTimeline.StartTime.Date >= dt);


                    MenToDelete.AddRange(addArray.ToList());
                }


                // Each row is taken out of the shared store and, with replication on, logged as
                // deleted under its repGuid before the batch delete.
                foreach (var l in MenToDelete)
                {
                    centralTempDataStore.Instance().xpKursTermineLeiterIntern.Remove(l);

                    if (globaleWerte.Instance().nutzeReplikation == true)
                    {
                        HelperClassStreamHelper.setReplikationsEintraege(replikationsStatus.propClass.tblNMKurseTeilnehmer, replikationsStatus.repStatus.geloescht, l.repGuid);
                    }

                }

                // Deletes all collected rows at once in the default session. This path never sets
                // speicherFehler, so it returns true.
                DevExpress.Xpo.XpoDefault.Session.Delete(MenToDelete);
            }

            if (splashScreenManager != null && splashScreenManager.IsSplashFormVisible)
                splashScreenManager.CloseWaitForm();


            return !speicherFehler;
        }
        /// <summary>
        /// Covers the full date range, from MinValue to MaxValue, in the default session through
        /// the three-argument overload.
        /// </summary>
        public static List<DataRepresentationParticipantslist> dtMapDistinctTeilnehmer(Guid guid)
        {

            return dtMapDistinctTeilnehmerDatumBookingMaske(guid, DateTime.MinValue, DateTime.MaxValue);
        }

        /// <summary>
        /// Same full range as the overload above, but queried in the given session.
        /// </summary>
        public static List<DataRepresentationParticipantslist> dtMapDistinctTeilnehmer(Guid guid, DevExpress.Xpo.Session ses)
        {

            return dtMapDistinctTeilnehmerDatumBookingMaske(guid, DateTime.MinValue, DateTime.MaxValue, ses);
        }



        /// <summary>
        /// Uses XpoDefault.Session for the four-argument mapper.
        /// </summary>
        public static List<DataRepresentationParticipantslist> dtMapDistinctTeilnehmerDatumBookingMaske(Guid guid, DateTime start, DateTime end) {
            return dtMapDistinctTeilnehmerDatumBookingMaske(guid, start, end, DevExpress.Xpo.XpoDefault.Session);
        }


        /// <summary>
        /// Builds one DataRepresentationParticipantslist per participant row of the given timeline,
        /// matched to that person's tariff for the course guid. Queries run in the timeline's own
        /// session. Rows whose mapping throws are skipped without notice, so the list can be
        /// shorter than TeilnehmerDesKurses.
        /// </summary>
        public static List<DataRepresentationParticipantslist> dtMapDistinctTeilnehmerForSingleAppointment(Guid guid, tblKursTimeline timeline)
        {

            DevExpress.Xpo.XPQuery<K3Daten.tblNMKurseTeilnehmer>
            xpNMKurseTeilnehmer = new DevExpress.Xpo.XPQuery<K3Daten.tblNMKurseTeilnehmer>(timeline.Session);

            DevExpress.Xpo.XPQuery<K3Daten.tblTarifeTeilnehmer>
        xpTarifeTeilnehmer = new DevExpress.Xpo.XPQuery<K3Daten.tblTarifeTeilnehmer>(timeline.Session);



            List<K3Daten.tblTarifeTeilnehmer> queryTarif;

            // A timeline with a real start time considers only non-expired tariffs; one whose
            // start is MinValue or the fixed date parsed here gets all tariffs. DateTime.Parse
            // uses the current culture, so the literal is read in that culture's date order.
            if (timeline.StartTime != DateTime.MinValue && timeline.StartTime != DateTime.Parse("01.01.1753"))
            {
                queryTarif = xpTarifeTeilnehmer.Where(c => c.GuidIDFromCourse.GuidKursID == guid && c.Expired == false).ToList();
            }
            else
                queryTarif = xpTarifeTeilnehmer.Where(c => c.GuidIDFromCourse.GuidKursID == guid).ToList();


            // The distinct projection only feeds the participant references in ids. The loop below
            // still walks every row, so a person with several rows gets several list entries.
            var test = timeline.TeilnehmerDesKurses.Select(c => new { c.RefIDtblTeilnehmer, c.Teilnehmer, c.Teamleiter, c.Unentschlossen, c.WarteListe, c.Assistent, c.Nachholer, c.NachtraeglicheRechnungslegung }).Distinct();

            var ids = test.Select(c => c.RefIDtblTeilnehmer).ToList();

            // For each participant TNID, takes the highest AutoIDNMKursTeilnehmer among this
            // timeline's rows whose course matches guid. gu is the TNID itself, since all rows in
            // a group share it. Example: rows 17 and 23 for one person give itm 23.
            var maxII = timeline.TeilnehmerDesKurses.Where(c => ids.Contains(c.RefIDtblTeilnehmer) && c.RefIDtblKursTimeline.GuidKursID.GuidKursID == guid).
                GroupBy(c => c.RefIDtblTeilnehmer.TNID).
                Select(c => new { itm = c.Max(x => x.AutoIDNMKursTeilnehmer), gu = c.Max(x => x.RefIDtblTeilnehmer.TNID) }).ToList();

            List<DataRepresentationParticipantslist> list = new List<DataRepresentationParticipantslist>();
            foreach (K3Daten.tblNMKurseTeilnehmer tn in
        timeline.TeilnehmerDesKurses)
            {

                // Any exception while mapping one row drops that row, and the loop continues with
                // the next.
                try
                {
                    // Writes a timestamp per row to the console; hh is the 12-hour clock.
                    Console.WriteLine("listload entries: " +DateTime.Now.ToString("hh:mm:ss.fff"));
                    // Takes the first tariff of the same person, ignoring tariffs of other people
                    // on the course. If there is none, the else branch fills defaults.
                    var q = queryTarif.FirstOrDefault(x => x.RefToTeilnehmer.TNID == tn.RefIDtblTeilnehmer.TNID);
                    var p = new DataRepresentationParticipantslist();
                    p.GuidKursID = guid.ToString();
                    p.Anrede = tn.RefIDtblTeilnehmer.Anrede;
                    p.Nachname = tn.RefIDtblTeilnehmer.Nachname;
                    p.Vorname = tn.RefIDtblTeilnehmer.Vorname;
                    p.Teamleiter = tn.Teamleiter;

                    // A team leader with no surname shows the display name instead.
                    if (p.Teamleiter && string.IsNullOrEmpty(p.Nachname)) p.Nachname = tn.RefIDtblTeilnehmer.DisplayName;


                    p.SortNR = 0;
                    p.WarteListe = tn.WarteListe;
                    p.Teilnehmer = tn.Teilnehmer;
                    p.Assistent = tn.Assistent;
                    p.Unentschlossen = tn.Unentschlossen;
                    p.TNID = tn.RefIDtblTeilnehmer.TNID;
                    p.birthday = p.Birthday = tn.RefIDtblTeilnehmer.Birthday;
                    p.globaleWarteliste = false;
                    p.Nachholer = tn.Nachholer;

                    if (q != null)
                    {
                        p.VoucherCode = q.PreDocumentedVoucherCodes;
                        p.bestanden = q.passFailTest;
                        p.CustomerLanguage = q.CustomerLanguage;
                        p.Description = q.RefIDToTarif.Description;
                        p.Buchungsvermerk = q.Buchungsvermerk;

                        // The confirmation letter counts as sent if either the document or the
                        // registration was generated.
                        if (q.documentGenerated || q.anmeldungGenerated)
                            p.BestaetigungBrief = true;
                        else
                            p.BestaetigungBrief = false;


                        // Team leaders keep the default tariff link.
                        if (tn.Teamleiter == false)
                            p.AutoIDNMTeilnehmerTarife = q.AutoIDNMTeilnehmerTarife;

                        p.Kursgruppenbildung = q.KursGruppenBildung;

                        if (q.EWVInformation != null)
                        {
                            p.ticketErzeugt = true;
                        }
                        else
                            p.ticketErzeugt = false;



                        if (q.Applicant != null)
                        {
                            p.ApplicantName = q.Applicant.DisplayName;
                        }

                        p.Contract = q;

                        p.Certificate = q.CertificateGenerated;


                        // With a billing link present, its tariff's description replaces the one
                        // set above.
                        if (q.VerrechnungsID != null)
                        {
                            p.Description = q.VerrechnungsID.RefIDToTarif.Description;
                        }

                        p.LastPaidInvoice = q.LastPaidInvoice;
                        p.LastUnpaidInvoice = q.LastUnpaidInvoice;
                    }
                    else
                    {
                        // Without a tariff, the language comes from the person record and the
                        // tariff fields are reset.
                        p.Description = string.Empty;
                        p.Buchungsvermerk = string.Empty;
                        p.BestaetigungBrief = false;
                        p.AutoIDNMTeilnehmerTarife = 0;
                        p.Kursgruppenbildung = 0;
                        p.ticketErzeugt = false;
                        p.CustomerLanguage = tn.RefIDtblTeilnehmer.CustomerLanguage;
                    }

                    // Reading Reference is guarded separately, so a failure here gives 0 instead
                    // of dropping the whole row.
                    try
                    {
                        if (tn.RefIDtblTeilnehmer != null && tn.RefIDtblTeilnehmer.Reference > 0)
                            p.Reference = tn.RefIDtblTeilnehmer.Reference;
                        else
                            p.Reference = 0;

                    }
                    catch
                    {
                        p.Reference = 0;
                    }


                    if (tn.RefIDtblTeilnehmer != null && tn.RefIDtblTeilnehmer.GroupIndex > 0)
                        p.GroupIndex = tn.RefIDtblTeilnehmer.GroupIndex;
                    else
                    {
                        p.GroupIndex = 0;

                    }

                    // If no group matches this person, Max runs on an empty sequence. For a
                    // non-nullable ID that throws, and the outer catch drops the row.
                    var maxIdeintrag = maxII.Where(c => c.gu == tn.RefIDtblTeilnehmer.TNID).Select(g => g.itm).Max();

                    p.IDNMTable = maxIdeintrag;

                    p.NachtraeglicheRechnungslegung = tn.NachtraeglicheRechnungslegung;

                    p.Charkateristika = tn.RefIDtblTeilnehmer.MultiplikatorBeschreibung;
                    p.VorgestellterTitel = tn.RefIDtblTeilnehmer.Titels;
                    p.NachgestellterTitel = tn.RefIDtblTeilnehmer.TitelsBehindTheName;


                    list.Add(p);
                }
                catch
                {

                }
            }

            return list;

        }
    }
}
