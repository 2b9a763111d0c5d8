/*
 * Fills the shared AuslastungsListTeilnehmerPlusNachholer with one utilisation row per course
 * date, counting the participants and make-up attendees booked on that date. The course ids are
 * queried through XPO in batches of 1000, and each result group becomes an auslastungsWrapper.
 * After the last batch, dates from xpKursTermineIntern that still have no row are added with zero
 * participants. List-change notifications are switched off while the list is rebuilt, then
 * restored with one reset at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace K3Daten.Data
{
    public partial class centralTempDataStore : IDisposable
    {
        public void loadAuslastungsParticipantsPlusTeilnehmerlist(bool mitBeendet, DevExpress.Xpo.Session ses, int days, List<Guid> guidIDItems)
        {
            // Only dates in these booking states count; beendet is included only when mitBeendet
            // is true.
            List<K3Daten.buchungsStatus> status = new List<K3Daten.buchungsStatus>();
            status.Add(K3Daten.buchungsStatus.bestätigt);
            status.Add(K3Daten.buchungsStatus.gebucht);
            status.Add(K3Daten.buchungsStatus.angezeigt);
            if (mitBeendet == true)
                status.Add(K3Daten.buchungsStatus.beendet);


            // Lower bound on start time: with days = 7, the query keeps dates starting at or after
            // midnight seven days before today.
            var dtToday = DateTime.Today.AddDays(-1 * days);

            Console.WriteLine(" AuslastungsListTeilnehmerPlusNachholer Start: " + DateTime.Now.ToString("hh:mm:ss.fff"));

            var xpCNMK = new DevExpress.Xpo.XPQuery<tblNMKurseTeilnehmer>(ses);
            AuslastungsListTeilnehmerPlusNachholer.Clear();
            // Stops a change event from firing on every Add; the reset at the end sends one
            // refresh to bound consumers instead.
            AuslastungsListTeilnehmerPlusNachholer.RaiseListChangedEvents = false;
            decimal ccc = 1000;
            // The batch count is the id count divided by 1000, rounded up: 2500 ids give 2.5, so
            // three batches of 1000, 1000 and 500. With no ids the loop never runs, so the list
            // stays empty and no zero rows are added either.
            decimal dguidIDItems = Convert.ToDecimal(guidIDItems.Count) / ccc;
            int iguidIDITEms = Convert.ToInt32(Math.Ceiling(dguidIDItems));
            for (int i = 0; i < iguidIDITEms; i++)
            {
                // Keeps each Contains list in a database query to at most 1000 ids.
                IEnumerable<Guid> guidItems = guidIDItems.Skip(Convert.ToInt32(ccc) * i).Take(Convert.ToInt32(ccc));
                // Counts non-assistant rows flagged as participant or make-up, keeping only rows
                // whose own course id equals that of their course date. Grouping by the date id
                // gives one result per date, and Max reduces each descriptive field of the group
                // to a single value.
                var p = (from c in xpCNMK
                         where status.Contains(c.RefIDtblKursTimeline.Status)
                               && (c.Teilnehmer == true || c.Nachholer == true)
                               && c.Assistent == false
                               && c.RefIDtblKursTimeline.StartTime >= dtToday
                               && guidItems.Contains(c.RefIDtblKursTimeline.GuidKursID.GuidKursID)
                               && c.RefIDtblKursTimeline.GuidKursID.GuidKursID == c.GuidIDKurs
                         orderby c.RefIDtblKursTimeline.StartTime
                         group c by c.RefIDtblKursTimeline.AutoIDKursDates into g
                         select new
                         {
                             c1 = g.Key,
                             cc12 = g.Count(),
                             c2 = g.Max(x => x.RefIDtblKursTimeline.StartTime),
                             c3 = g.Max(x => x.RefIDtblKursTimeline.GuidKursID.GuidKursID),
                             Stadt = g.Max(x => x.RefIDtblKursTimeline.KursOrtID.Standort),
                             Standort = g.Max(x => x.RefIDtblKursTimeline.KursOrtID.Standortname),
                             Kursname = g.Max(x => x.RefIDtblKursTimeline.DisplayedKursName),
                             Kursnummer = g.Max(x => x.RefIDtblKursTimeline.Kursnummer),
                             Datum = g.Max(x => x.RefIDtblKursTimeline.StartTime),
                             MindestTeilnehmer = g.Max(x => x.RefIDtblKursTimeline.KursIDReftblKursPool.TeilnehmerMin)


                         });
                // Runs the query for this batch.
                var pArray = p.ToArray();
                foreach (var pro in pArray)
                {
                    // The waiting list is zero for every row, and DatumOhneZeit drops the time of
                    // day from the same start time that fills Datum.
                    auslastungsWrapper aus = new auslastungsWrapper()
                    {
                        AutoIDKursdates = Convert.ToInt32(pro.c1),
                        Datum = Convert.ToDateTime(pro.c2),
                        guid = pro.c3,
                        Teilnehmer = Convert.ToInt32(pro.cc12),
                        DatumOhneZeit = Convert.ToDateTime(pro.Datum).Date,
                        KursnameLang = pro.Kursname,
                        Stadt = pro.Stadt,
                        Standort = pro.Standort,
                        Warteliste = 0,
                        MindestTeilnehmer = pro.MindestTeilnehmer

                    };
                    AuslastungsListTeilnehmerPlusNachholer.Add(aus);
                }

                // Zero rows are added only in the last batch and only for dates that no batch
                // has already added to the list.
                foreach (var prox in xpKursTermineIntern)
                {
                    if (i == iguidIDITEms - 1 && AuslastungsListTeilnehmerPlusNachholer.Where(x => x.AutoIDKursdates == prox.AutoIDKursDates).Count() == 0)
                    {
                        // Dates without a course pool entry or without a room are skipped, because
                        // the pool supplies the minimum count and the room's site supplies Stadt
                        // and Standort.
                        if (prox.KursIDReftblKursPool != null)
                        {
                            if (prox.KursRaumID != null)
                            {
                                auslastungsWrapper aus = new auslastungsWrapper()
                                {
                                    AutoIDKursdates = prox.AutoIDKursDates,
                                    Datum = prox.StartTime,
                                    guid = prox.GuidKursID.GuidKursID,
                                    Teilnehmer = 0,
                                    DatumOhneZeit = prox.StartTime.Date,
                                    KursnameLang = prox.DisplayedKursName,
                                    Stadt = prox.KursRaumID.refTotblKurstandorte.Standort,                                   
                                    Standort = prox.KursRaumID.refTotblKurstandorte.Standortname,
                                    Warteliste = 0,
                                    MindestTeilnehmer = prox.KursIDReftblKursPool.TeilnehmerMin
                                };
                                AuslastungsListTeilnehmerPlusNachholer.Add(aus);
                            }
                        }
                    }
                }

            }
            // Turns notifications back on and tells bound consumers that the whole list changed.
            AuslastungsListTeilnehmerPlusNachholer.RaiseListChangedEvents = true;
            AuslastungsListTeilnehmerPlusNachholer.ResetBindings();
            Console.WriteLine(" Auslastungslist Ende: " + DateTime.Now.ToString("hh:mm:ss.fff"));
        }

        public void loadAuslastungslistAbHeute(bool mitBeendet, int days, List<Guid> guidIDItems)
        {

            // Forwards to the overload that takes a session, passing XpoDefault.Session.
            loadAuslastungslistAbHeute(mitBeendet, DevExpress.Xpo.XpoDefault.Session, days, guidIDItems);

        }


    }
}
