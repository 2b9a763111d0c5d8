/*
 * Keeps an in-memory list of per-date attendance for one course in step with the database, and
 * holds a few drag-and-drop and GUID selections on the shared store. The reload method first
 * counts, for each course date, the booking rows that are participants or make-up attendees. It
 * then merges those counts into AuslastungsListTeilnehmerPlusNachholer. Finally it walks
 * mainEntry's own timeline to add dates that have no bookings, or to zero their counts. The list
 * lives on between calls, so each call updates it rather than replacing it, and entries found in
 * neither source are left as they are.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace K3Daten.Data
{
    public partial class centralTempDataStore : IDisposable
    {
        /// <summary>
        /// Rebuilds AuslastungsListTeilnehmerPlusNachholer for one course: one entry per course date, counting
        /// participants and make-up attendees. Existing entries are updated in place, cancelled
        /// dates are removed, and dates without bookings are added with zero participants.
        /// mainEntry may be null; then only dates that have bookings are handled.
        /// </summary>
        public void reloadAuslastungslistParticipantsPlusNachholer(Guid guidDesKurses, tblKursTimelineMainEntry mainEntry)
        {
            // These are the date statuses that count. Abgeschlossen is added only when mainEntry
            // itself is completed, so dates of other courses that are completed are left out of
            // both the query and the timeline walk.
            List<buchungsStatus> status = new List<buchungsStatus>();
            status.Add(buchungsStatus.gebucht);
            status.Add(buchungsStatus.bestätigt);
            status.Add(buchungsStatus.angezeigt);
            if (mainEntry != null && mainEntry.Status == buchungsStatus.Abgeschlossen) status.Add(buchungsStatus.Abgeschlossen); 
            // One fresh unit of work serves both the query and the GetObjectByKey status lookups
            // below.
            DevExpress.Xpo.UnitOfWork uow = globaleWerte.Instance().dbConnect.GetNewUnitOfWork(); 

            DevExpress.Xpo.XPQuery<tblNMKurseTeilnehmer> q = new DevExpress.Xpo.XPQuery<tblNMKurseTeilnehmer>(uow);
            // Counts booking rows, not people. For example, a date with three participants, one
            // make-up attendee and one assistant yields 4: assistants are filtered out, and a row
            // flagged both Teilnehmer and Nachholer counts once. Grouping by AutoIDKursDates gives
            // one group per course date.
            var q2 = q
                .Where(c => status.Contains(c.RefIDtblKursTimeline.Status) && (c.Teilnehmer == true || c.Nachholer == true) && c.Assistent == false && c.RefIDtblKursTimeline.GuidKursID.GuidKursID == guidDesKurses)
                .OrderBy(c => c.RefIDtblKursTimeline.StartTime)
                .GroupBy(c => c.RefIDtblKursTimeline.AutoIDKursDates);
            
                // Every row in a group points at the same timeline record, so each Max simply
                // returns that date's single value, while cc12 holds the row count.
                var proj = q2.Select(g => new
                {
                    v = g.Key,
                    cc12 = g.Count(),
                    v2 = g.Max(x => x.RefIDtblKursTimeline.StartTime),
                    v3 = g.Max(x => x.RefIDtblKursTimeline.GuidKursID.GuidKursID),
                    Stadt = g.Max(x => x.RefIDtblKursTimeline.KursOrtID.Standort),
                    Standort = g.Max(x => x.RefIDtblKursTimeline.KursOrtID.Standortname),
                    Kursname = g.Max(x => x.RefIDtblKursTimeline.DisplayedKursName),
                    Kursnummer = g.Max(x => x.RefIDtblKursTimeline.Kursnummer),
                    Datum = g.Max(x => x.RefIDtblKursTimeline.StartTime),
                    tblTimeline = g.Max(x => x.RefIDtblKursTimeline.AutoIDKursDates),
                    MindestTeilnehmer = g.Max(x => x.RefIDtblKursTimeline.KursIDReftblKursPool.TeilnehmerMin)
                });

                var proList = proj.ToList();
                // proDict records which dates currently have counted bookings. The timeline walk
                // below uses it to decide whether a listed date's count must drop to zero.
                var proDict = proList.GroupBy(x => x.v).Select(x => x.First()).ToDictionary(x => x.v);

                foreach (var pro in proj)
                {
                    // Looks up an existing entry by date id. If the list holds duplicates, only
                    // the first is touched.
                    auslastungsWrapper liste = AuslastungsListTeilnehmerPlusNachholer.Where(c => c.AutoIDKursdates == pro.v).FirstOrDefault();
                    
                    if (liste != null)
                    {
                        tblKursTimeline kursTimelineObj2 = uow.GetObjectByKey<tblKursTimeline>(pro.tblTimeline);
                        // The date's status is read again by key. A date that is Ausgefallen is
                        // removed from the list instead of being updated.
                        if (kursTimelineObj2.Status == buchungsStatus.Ausgefallen)
                        {
                            AuslastungsListTeilnehmerPlusNachholer.Remove(liste);                            
                        }
                        else
                        {
                            liste.AutoIDKursdates = Convert.ToInt32(pro.v);
                            liste.Datum = Convert.ToDateTime(pro.v2);
                            liste.guid = pro.v3;
                            liste.Teilnehmer = Convert.ToInt32(pro.cc12);
                            liste.DatumOhneZeit = Convert.ToDateTime(pro.Datum).Date;
                            liste.KursnameLang = pro.Kursname;
                            liste.Stadt = pro.Stadt;
                            liste.Standort = pro.Standort;
                            // The waiting list is reset to zero on every reload. MindestTeilnehmer
                            // and MaxTeilnehmer change here only when mainEntry is given;
                            // otherwise they keep their earlier values.
                            liste.Warteliste = 0;
                            if (mainEntry != null)
                            {
                                liste.MindestTeilnehmer = mainEntry.KursIDReftblKursPool.TeilnehmerMin;
                                liste.MaxTeilnehmer = mainEntry.MaxParticipantPersistent;
                            }
                        }
                    }
                    else
                    {
                        tblKursTimeline kursTimelineObj2 = uow.GetObjectByKey<tblKursTimeline>(pro.tblTimeline);
                        if (kursTimelineObj2.Status != buchungsStatus.Ausgefallen)
                        {
                            liste = new auslastungsWrapper();
                            liste.AutoIDKursdates = Convert.ToInt32(pro.v);
                            liste.Datum = Convert.ToDateTime(pro.v2);
                            liste.guid = pro.v3;
                            liste.Teilnehmer = Convert.ToInt32(pro.cc12);
                            liste.DatumOhneZeit = Convert.ToDateTime(pro.Datum).Date;
                            liste.KursnameLang = pro.Kursname;
                            liste.Stadt = pro.Stadt;
                            liste.Standort = pro.Standort;
                            liste.Warteliste = 0;
                            // A new entry first takes the minimum from the booked date's course
                            // pool. When mainEntry is present, it overrides that minimum and also
                            // supplies the maximum.
                            liste.MindestTeilnehmer = pro.MindestTeilnehmer;
                            if (mainEntry != null)
                            {
                                liste.MindestTeilnehmer = mainEntry.KursIDReftblKursPool.TeilnehmerMin;
                                liste.MaxTeilnehmer = mainEntry.MaxParticipantPersistent;
                            }
                            AuslastungsListTeilnehmerPlusNachholer.Add(liste);
                        }
                    }
                }    

            // Takes a snapshot of the list after the merge, keyed by date id with the first entry
            // per id. This stops dates that are already listed, or were just added, from being
            // added twice below.
            var q3 = AuslastungsListTeilnehmerPlusNachholer.ToList().GroupBy(x => x.AutoIDKursdates);
            var dd = q3.Select(x => x.First()).ToDictionary(x => x.AutoIDKursdates);             
        
            
            // Without mainEntry this sequence is empty, so the loop does nothing.
            var q4 = mainEntry != null ? mainEntry.KursTimeLine.Where(c => status.Contains(c.Status)) : Enumerable.Empty<tblKursTimeline>();
            foreach (var pro in q4)
            {
                if (proDict.ContainsKey(pro.AutoIDKursDates) == false &&
                    dd.ContainsKey(pro.AutoIDKursDates) == false)
                {
                    // Stadt and Standort are read through the room's location here, not through
                    // KursOrtID as in the query, so a date without a room is not added.
                    if (pro.KursRaumID != null)
                    {
                        // These zero-count entries get no MaxTeilnehmer unless the
                        // completed-course step below sets one.
                        var auslastungslisteNeu = new auslastungsWrapper()
                        {
                            AutoIDKursdates = pro.AutoIDKursDates,
                            Datum = pro.StartTime,
                            guid = pro.GuidKursID.GuidKursID,
                            Teilnehmer = 0,
                            DatumOhneZeit = pro.StartTime.Date,
                            KursnameLang = pro.DisplayedKursName,
                            Stadt = pro.KursRaumID.refTotblKurstandorte.Standort,
                            Standort = pro.KursRaumID.refTotblKurstandorte.Standortname,
                            Warteliste = 0,
                            MindestTeilnehmer = pro.KursIDReftblKursPool.TeilnehmerMin
                        };
                        AuslastungsListTeilnehmerPlusNachholer.Add(auslastungslisteNeu);
                    }
                }
                else
                {
                    var tmpNotLoadedButActive = AuslastungsListTeilnehmerPlusNachholer.Where(c => c.AutoIDKursdates == pro.AutoIDKursDates).FirstOrDefault();
                    if (tmpNotLoadedButActive != null)
                    {                        
                        // A date that is listed but absent from proDict no longer has any counted
                        // bookings. Its count from an earlier reload is therefore set to 0; for
                        // example, an entry showing 5 becomes 0.
                        if (proDict.ContainsKey(tmpNotLoadedButActive.AutoIDKursdates) == false)
                        {
                            tmpNotLoadedButActive.Teilnehmer = 0;
                        }
                    }                    
                }
            }            

            // For a completed course, MaxTeilnehmer on the matching entries is overwritten with
            // the pool's getMaxTeilnehmer. This replaces any MaxParticipantPersistent value set
            // earlier in the method.
            if (mainEntry != null && mainEntry.Status == buchungsStatus.Abgeschlossen)
            {
                var q5 = AuslastungsListTeilnehmerPlusNachholer.Where(c => c.guid == mainEntry.GuidKursID);
                foreach (var kv in q5) kv.MaxTeilnehmer = mainEntry.KursIDReftblKursPool.getMaxTeilnehmer;
            }
        }
       
        /// <summary>
        /// Plain accessor over selectedEmailDragDropSource with no checks; a null value is stored
        /// as given.
        /// </summary>
        public projectSelectedDragDropForm SelectedEmailDragDropSource
        {
            get
            {
                return selectedEmailDragDropSource;
            }

            set
            {
                selectedEmailDragDropSource = value;
            }
        }
        /// <summary>
        /// Plain accessor over selectedEMailDragDrop, likewise unchecked.
        /// </summary>
        public tblEMails SelectedEMailDragDrop
        {
            get
            {
                return selectedEMailDragDrop;
            }

            set
            {
                selectedEMailDragDrop = value;
            }
        }

        /// <summary>
        /// These auto-properties have no validation and hold Guid.Empty until they are assigned.
        /// </summary>
        public Guid guidForToDolist { get; set; }
        public Guid guidVonBookingForm { get; set; }
    }
}
