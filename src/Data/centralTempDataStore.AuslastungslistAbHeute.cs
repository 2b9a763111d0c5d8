/*
 * Builds the utilization list of course dates from a cutoff day onward. It queries participant
 * bookings through XPO in batches of up to 1000 course GUIDs, groups the counted bookings per
 * course date and wraps each group as an auslastungsWrapper in AuslastungsListAbHeute. After the
 * last batch, dates in xpKursTermineIntern with no counted booking are added with zero
 * participants. List change events are suspended while filling, and one reset is raised at the
 * end.
 */
using DevExpress.Xpo;
using System;
using System.Collections.Generic;
using System.Linq;

namespace K3Daten.Data
{
    public partial class centralTempDataStore : IDisposable
    {
        public void loadAuslastungslistAbHeute(bool mitBeendet, Session ses, int days, List<Guid> guidIDItems)
        {
            // The three base statuses always count; Beendet is added only when mitBeendet is true.
            List<buchungsStatus> status = new List<buchungsStatus>();
            status.Add(buchungsStatus.gebucht);
            status.Add(buchungsStatus.bestätigt);
            status.Add(buchungsStatus.angezeigt);
            if (mitBeendet) status.Add(buchungsStatus.Beendet);

            // The cutoff is today at midnight minus days, so days=7 includes dates that started up
            // to seven days ago.
            DateTime dtToday = DateTime.Today.AddDays(-1 * days);

            Console.WriteLine(" Auslastungslist ab heute Start: " + DateTime.Now.ToString("hh:mm:ss.fff"));

            XPQuery<tblNMKurseTeilnehmer> q = new XPQuery<tblNMKurseTeilnehmer>(ses);

            // The batch count rounds up: 2500 GUIDs give 2.5, so dc=3 batches of 1000, 1000 and
            // 500. An empty list gives dc=0, so neither the query nor the zero-participant pass
            // runs.
            decimal da = (decimal)1000.0;
            decimal db = guidIDItems.Count / da;
            int dc = Convert.ToInt32(Math.Ceiling(db));

            // Clearing first makes each call replace the list, and suppressing events avoids one
            // notification per added item.
            AuslastungsListAbHeute.Clear();
            AuslastungsListAbHeute.RaiseListChangedEvents = false;
            for (int i = 0; i < dc; ++i)
            {
                // Skip and Take cut the i-th slice from the in-memory list, which keeps each
                // Contains list in the database query at 1000 entries at most.
                IEnumerable<Guid> guidItems = guidIDItems.Skip(Convert.ToInt32(da) * i).Take(Convert.ToInt32(da));
                // A row counts when it has a timeline in a counted status, is flagged Teilnehmer
                // or Nachholer, is not Assistent, starts on or after the cutoff, and belongs to a
                // batch course that matches its own GuidIDKurs. Count per date id gives the
                // participant number, and Max reads per-date fields shared by every row of the
                // group.
                var data = q.Where(x => x.RefIDtblKursTimeline != null &&
                    status.Contains(x.RefIDtblKursTimeline.Status) &&
                    (x.Teilnehmer || x.Nachholer == true) && x.Assistent == false && x.RefIDtblKursTimeline.StartTime >= dtToday &&
               guidItems.Contains(x.RefIDtblKursTimeline.GuidKursID.GuidKursID) && x.RefIDtblKursTimeline.GuidKursID.GuidKursID == x.GuidIDKurs)
               .OrderBy(x => x.RefIDtblKursTimeline.StartTime)
               .GroupBy(x => x.RefIDtblKursTimeline.AutoIDKursDates)
               .Select(g => new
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
               }).ToArray();



                foreach (var a in data)
                {
                    // Warteliste is always set to 0 here.
                    auslastungsWrapper aw = new auslastungsWrapper()
                    {
                        AutoIDKursdates = Convert.ToInt32(a.v),
                        Datum = Convert.ToDateTime(a.v2),
                        guid = a.v3,
                        Teilnehmer = Convert.ToInt32(a.cc12),
                        DatumOhneZeit = Convert.ToDateTime(a.Datum).Date,
                        KursnameLang = a.Kursname,
                        Stadt = a.Stadt,
                        Standort = a.Standort,
                        Warteliste = 0,
                        MindestTeilnehmer = a.MindestTeilnehmer
                    };
                    AuslastungsListAbHeute.Add(aw);
                }
                foreach (var pro in xpKursTermineIntern)
                {
                    // Dates in xpKursTermineIntern that have no counted bookings in any batch are
                    // listed with zero participants, once, after the last batch.
                    if (i == dc - 1 && AuslastungsListAbHeute.Where(x => x.AutoIDKursdates == pro.AutoIDKursDates).Count() == 0)
                    {
                        // Dates lacking a course pool or room are skipped, because the minimum and
                        // the location are read through them.
                        if (pro.KursIDReftblKursPool != null)
                        {
                            if (pro.KursRaumID != null)
                            {
                                auslastungsWrapper aw = new auslastungsWrapper()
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
                                AuslastungsListAbHeute.Add(aw);
                            }
                        }
                    }
                }
            }
            // Re-enabling events and calling ResetBindings lets bound controls refresh once for
            // the whole load.
            AuslastungsListAbHeute.RaiseListChangedEvents = true;
            AuslastungsListAbHeute.ResetBindings();
            Console.WriteLine(" Auslastungslist ab heute Ende: " + DateTime.Now.ToString("hh:mm:ss.fff"));
        }


        public void loadAuslastungslistWarteliste(bool mitBeendet, int days)
        {
            // Only forwards to the overload that takes a session, passing XpoDefault.Session.
            loadAuslastungslistWarteliste(mitBeendet, DevExpress.Xpo.XpoDefault.Session, days);
        }
    }
}
