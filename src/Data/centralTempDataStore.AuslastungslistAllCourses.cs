/*
 * Builds the utilization list of course dates, each with its number of booked participants, for
 * data binding. It first queries participant rows through XPO, groups them per course date and
 * turns each group into an auslastungsWrapper. It then adds course dates from xpKursTermineIntern
 * that have no such group, with a count of zero. List change events stay off while AuslastungsList
 * is cleared and refilled, and a single reset follows. The last method forwards to an overload
 * that takes the default XPO session.
 */
using System;
using System.Collections.Generic;
using System.Linq;



namespace K3Daten.Data
{
    public partial class centralTempDataStore : IDisposable
    {
        #region Auslastungslist

        /// <summary>
        /// mitBeendet adds ended dates to the status filter. days moves the start-date cutoff back
        /// from today: with days 7, dates starting on or after seven days ago are kept.
        /// </summary>
        public void loadAuslastungslist(bool mitBeendet, DevExpress.Xpo.Session ses, int days)
        {
            List<K3Daten.buchungsStatus> status = new List<buchungsStatus>();
            status.Add(buchungsStatus.feststehend);
            status.Add(buchungsStatus.Aktiv);
            status.Add(buchungsStatus.Vorplanung);
            if (mitBeendet)
                status.Add(buchungsStatus.Beendet);
            var dtToday = DateTime.Today.AddDays(days * -1);
            Console.WriteLine(" Auslastungslist Start: " + DateTime.Now.ToString("hh:mm:ss.fff"));//Performance
            // Only plain participants count, so rows flagged as assistant, waitlist, co-trainer or
            // undecided are left out. The row's course guid must also equal the guid of its date's
            // course. Grouping is by AutoIDKursDates, and Max pulls the date's fields out of each
            // group so that one row per date remains.
            var query = from c in new DevExpress.Xpo.XPQuery<K3Daten.tblNMKurseTeilnehmer>(ses)
                        where
                            status.Contains(c.RefIDtblKursTimeline.Status)

                            && (c.Teilnehmer == true
                            && c.Assistent == false
                            && c.WarteListe == false
                            && c.CoTrainer == false
                            && c.Unentschlossen == false)
                             && c.RefIDtblKursTimeline.StartTime >= dtToday
                             && c.RefIDtblKursTimeline.GuidKursID.GuidKursID == c.GuidIDKurs
                        orderby c.RefIDtblKursTimeline.StartTime
                        group c by c.RefIDtblKursTimeline.AutoIDKursDates into g
                        select new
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
                            MindestTeilnehmer = g.Max(x => x.RefIDtblKursTimeline.KursIDReftblKursPool.TeilnehmerMin)
                        };

            // Events are off while clearing and refilling, so bound controls are not notified on
            // every Add.
            this.AuslastungsList.RaiseListChangedEvents = false;
            this.AuslastungsList.Clear();

            // The grouped result is materialised once, because both the loop below and the gap
            // check in the second pass read it.
            var test = query.ToList();


            foreach (var t in test)
            {
                // Warteliste is set to 0 because waitlist rows were already filtered out of the
                // count.
                auslastungsWrapper auL = new auslastungsWrapper
                {
                    AutoIDKursdates = Convert.ToInt32(t.v),
                    Datum = Convert.ToDateTime(t.v2),

                    guid = t.v3,
                    Teilnehmer = Convert.ToInt32(t.cc12),
                    DatumOhneZeit = Convert.ToDateTime(t.Datum).Date,
                    KursnameLang = t.Kursname,
                    Stadt = t.Stadt,
                    Standort = t.Standort,
                    Warteliste = 0,
                    MindestTeilnehmer = t.MindestTeilnehmer
                };
                this.AuslastungsList.Add(auL);
            }

            //Damit auch Kurse ohne Buchungen in der Liste auftauchen.
            var query2 = from y in xpKursTermineIntern
                         where y.Status == K3Daten.buchungsStatus.feststehend | y.Status == K3Daten.buchungsStatus.Aktiv | y.Status == K3Daten.buchungsStatus.Vorplanung
                         select y;
            // The second pass over the in-memory dates fills gaps. Its filter uses the three open
            // statuses only, applying neither the mitBeendet flag nor the days cutoff.
            foreach (var _p in query2)
            {
                var pro = _p as tblKursTimeline;

                
                // This scans the grouped result for this date's key. A count of zero means no
                // plain participant is booked, for example a date holding only waitlist entries.
                int processingQuery = test.Where(x => x.v == pro.AutoIDKursDates).Count();
                if (processingQuery == 0)
                {
                    // Dates without a pool entry or a room are skipped. The wrapper reads the
                    // minimum participant count from the pool, and city and site from the room's
                    // location rather than from KursOrtID.
                    if (pro.KursIDReftblKursPool != null)
                    {
                        //Temp lösung wegen Pool
                        if (pro.KursRaumID != null)
                        {
                            auslastungsWrapper auL = new auslastungsWrapper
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
                            this.AuslastungsList.Add(auL);
                        }
                    }                    
                }
            }

            // Events are re-enabled, and ResetBindings sends one notice so bound controls reload
            // the whole list.
            this.AuslastungsList.RaiseListChangedEvents = true;
            this.AuslastungsList.ResetBindings();
            // The "hh" format prints a 12-hour clock.
            Console.WriteLine(" Auslastungslist Ende: " + DateTime.Now.ToString("hh:mm:ss.fff"));
            
        }
        #endregion

        /// <summary>
        /// The same load, using XpoDefault.Session as the session.
        /// </summary>
        public void loadAuslastungsParticipantsPlusTeilnehmerlist(bool mitBeendet, int days)
        {
            loadAuslastungsParticipantsPlusTeilnehmerlist(mitBeendet, DevExpress.Xpo.XpoDefault.Session, days);
        }
    }
}
