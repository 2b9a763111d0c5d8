/*
 * Builds the utilization list of course dates. For the given course ids it counts active
 * participants per scheduled date and adds one wrapper per date to AuslastungsList. It then adds
 * zero-count wrappers for dates in xpKursTermineIntern that produced no group. Ids are queried
 * through XPO LINQ in batches of 1000, and list-change events stay off while the list is refilled,
 * followed by a single reset.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;

using DevExpress.Xpo;

using DevExpress.Data.Linq;

#endregion

namespace K3Daten.Data {
    public partial class centralTempDataStore : IDisposable {

        /// <summary>
        /// Clears and refills AuslastungsList from the participant rows in ses that belong to
        /// course ids in guidIDItems.
        /// </summary>
        public void loadAuslastungslist(bool mitBeendet, Session ses, int days, List<Guid> guidIDItems) {
            List<buchungsStatus> status = new List<buchungsStatus>();
            status.Add(buchungsStatus.gebucht);
            status.Add(buchungsStatus.bestätigt);
            status.Add(buchungsStatus.angezeigt);
            // gebucht, bestätigt and angezeigt dates always count; beendet dates count only when
            // mitBeendet is true.
            if (mitBeendet)
                status.Add(buchungsStatus.beendet);

            // The cutoff is today at midnight minus days, so days = 7 on a Wednesday gives the
            // previous Wednesday 00:00. Only dates starting at or after it are counted, and a
            // negative value moves the cutoff into the future.
            DateTime dtToday = DateTime.Today.AddDays(-1 * days);

            Console.WriteLine(" Auslastungslist Start: " + DateTime.Now.ToString("hh:mm:ss.fff"));

            var q = new DevExpress.Xpo.XPQuery<tblNMKurseTeilnehmer>(ses);

            AuslastungsList.Clear();

            // The adds below raise no per-item change notifications; they are switched back on
            // after the loop and a single reset is sent to bound controls.
            AuslastungsList.RaiseListChangedEvents = false;
            
            decimal ccc = 1000;
            // The batch count is the id count divided by 1000, rounded up. For example, 2500 ids
            // give 2.5, so 3 batches of 1000, 1000 and 500. An empty list gives 0, so neither the
            // query nor the zero-participant pass runs and the list stays empty.
            decimal devi = guidIDItems.Count / ccc;
            int anzahlDesGeteiltenGuidListen = Convert.ToInt32(Math.Ceiling(devi));

            for (int q1 = 0; q1 < anzahlDesGeteiltenGuidListen; q1++)
            {
                // Skip and Take are lazy; they are evaluated when ToArray below runs the query,
                // while q1 still holds the current batch index.
                IEnumerable<Guid> guidItems = guidIDItems.Skip(Convert.ToInt32(ccc) * q1).Take(Convert.ToInt32(ccc));
                // Only rows flagged as plain participants count, not assistant, wait list,
                // co-trainer or undecided ones, and the row's course must match the timeline's
                // course. Grouping by the date id makes Count the participant number per date. The
                // Max calls only fetch the date's own fields, which are equal in every row of a
                // group. ToArray executes the query here.
                var qr = q.Where(c => status.Contains(c.RefIDtblKursTimeline.Status) && c.Teilnehmer == true && c.Assistent == false && c.WarteListe == false && c.CoTrainer == false && c.Unentschlossen == false &&
                                   c.RefIDtblKursTimeline.StartTime >= dtToday &&
                                   guidItems.Contains(c.RefIDtblKursTimeline.GuidKursID.GuidKursID) &&
                                   c.RefIDtblKursTimeline.GuidKursID.GuidKursID == c.GuidIDKurs).OrderBy(c => c.RefIDtblKursTimeline.StartTime).GroupBy(c => c.RefIDtblKursTimeline.AutoIDKursDates).
                                                    Select(c => new
                                                    {
                                                        AutoIDKursDates = c.Key,
                                                        Teilnehmer = c.Count(),
                                                        Datum = c.Max(x=>x.RefIDtblKursTimeline.StartTime),
                                                        guid = c.Max(x => x.RefIDtblKursTimeline.GuidKursID.GuidKursID),
                                                        Stadt = c.Max(x => x.RefIDtblKursTimeline.KursOrtID.Standort),
                                                        Standort = c.Max(x => x.RefIDtblKursTimeline.KursOrtID.Standortname),

                                                        Kursname = c.Max(x => x.RefIDtblKursTimeline.DisplayedKursName),
                                                        Kursnummer = c.Max(x => x.RefIDtblKursTimeline.Kursnummer),
                                                        Datum2 = c.Max(x => x.RefIDtblKursTimeline.StartTime),
                                                        MindestTeilnehmer = c.Max(x => x.RefIDtblKursTimeline.KursIDReftblKursPool.TeilnehmerMin)
                                                    }).ToArray();

                foreach (var item in qr)
                {
                    // Warteliste is always 0, and DatumOhneZeit keeps only the calendar date of
                    // the start time.
                    auslastungsWrapper aw = new auslastungsWrapper()
                    {
                        AutoIDKursdates = Convert.ToInt32(item.AutoIDKursDates),
                        Datum = Convert.ToDateTime(item.Datum),
                        guid = item.guid,
                        Teilnehmer = Convert.ToInt32(item.Teilnehmer),
                        DatumOhneZeit = Convert.ToDateTime(item.Datum2).Date,

                        KursnameLang = item.Kursname,
                        Stadt = item.Stadt,
                        Standort = item.Standort,
                        Warteliste = 0,
                        MindestTeilnehmer = item.MindestTeilnehmer,
                    };
                    AuslastungsList.Add(aw);
                }

                // Any date in xpKursTermineIntern that has no group in the results of all batches
                // is added with zero participants. The list is checked once, after the last batch.
                foreach (var pro in xpKursTermineIntern)
                {
                    // Any scans the whole list for each date, so a date already added by any batch
                    // is not added twice.
                    if (q1 == anzahlDesGeteiltenGuidListen - 1 && !AuslastungsList.Any(x => x.AutoIDKursdates == pro.AutoIDKursDates))
                    {
                        // Dates without a course pool entry or a room are left out, because
                        // MindestTeilnehmer and the location are read through those references.
                        if (pro.KursIDReftblKursPool != null)
                        {
                            if (pro.KursRaumID != null)
                            {
                                auslastungsWrapper aw = new auslastungsWrapper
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
                                    MindestTeilnehmer = pro.KursIDReftblKursPool.TeilnehmerMin,
                                };

                                AuslastungsList.Add(aw);
                            }
                        }
                    }
                }
            }
            AuslastungsList.RaiseListChangedEvents = true;
            AuslastungsList.ResetBindings();

            Console.WriteLine(" Auslastungslist Ende: " + DateTime.Now.ToString("hh:mm:ss.fff"));
        }

        /// <summary>
        /// Forwards its arguments to the overload that takes a session, passing XpoDefault.Session.
        /// </summary>
        public void loadAuslastungsParticipantsPlusTeilnehmerlist(bool mitBeendet, int days, List<Guid> guidIDItems) {
            loadAuslastungsParticipantsPlusTeilnehmerlist(mitBeendet, DevExpress.Xpo.XpoDefault.Session, days, guidIDItems);
        }
    }
}
