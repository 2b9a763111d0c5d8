/*
 * Builds the occupancy list of course dates: one query counts participant and make-up rows
 * (assistants excluded) per course date with an accepted booking status from a cutoff day onward,
 * then every entry of xpKursTermineIntern without such rows is added with a count of zero. The
 * list's change events are paused while it is refilled and restored afterwards with a single
 * reset. The reload method looks up the main timeline for a course guid and passes it, or null, to
 * two reload overloads in turn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Xpo;

namespace K3Daten.Data
{
    public partial class centralTempDataStore : IDisposable
    {

        #region Auslastung

        /// <summary>
        /// mitBeendet also counts dates whose status is Beendet; days moves the cutoff back from
        /// today, and ses is the session the query runs in.
        /// </summary>
        public void loadAuslastungsParticipantsPlusTeilnehmerlist(bool mitBeendet, Session ses, int days)
        {

            List<buchungsStatus> status = new List<buchungsStatus>();
            status.Add(buchungsStatus.ErsatzTermin);
            status.Add(buchungsStatus.Gebucht);
            status.Add(buchungsStatus.NichtBestaetigteBuchung);
            if (mitBeendet) status.Add(buchungsStatus.Beendet);

            // Cutoff is midnight of today minus days, so days = 3 on the 10th keeps dates starting
            // from the 7th at 00:00, and days = 0 keeps today onward.
            DateTime dtToday = DateTime.Today.AddDays(-1 * days);

            Console.WriteLine(" Auslastungslist Start: " + DateTime.Now.ToString("hh:mm:ss.fff"));
            // The GuidKursID comparison keeps only rows whose own course guid matches the course
            // of their timeline entry. Grouping is by course date, so each Max just reads that one
            // entry's values.
            var listTeilnehmerAll = new XPQuery<tblNMKurseTeilnehmer>(ses)
                .Where(c => (status.Contains(c.RefIDtblKursTimeline.Status))
                && (c.Teilnehmer == true || c.Nachholer == true)
                && c.Assistent == false
                && c.RefIDtblKursTimeline.StartTime >= dtToday && c.RefIDtblKursTimeline.GuidKursID.GuidKursID == c.GuidIDKurs)
                .OrderBy(c => c.RefIDtblKursTimeline.StartTime)
                .GroupBy(c => c.RefIDtblKursTimeline.AutoIDKursDates)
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
                });

            // Events stay off while the list is cleared and refilled, so bound controls are not
            // refreshed once per item.
            this.AuslastungsListTeilnehmerPlusNachholer.RaiseListChangedEvents = false;
            AuslastungsListTeilnehmerPlusNachholer.Clear();

            // Materialised once, because the second loop searches these results for every timeline
            // entry.
            var tmpList = listTeilnehmerAll.ToList();

            foreach (var item in tmpList)
            {
                auslastungsWrapper a = new auslastungsWrapper()
                {
                    AutoIDKursdates = Convert.ToInt32(item.v),
                    Datum = Convert.ToDateTime(item.v2),
                    guid = item.v3,
                    Teilnehmer = Convert.ToInt32(item.cc12),
                    DatumOhneZeit = Convert.ToDateTime(item.Datum).Date,
                    KursnameLang = item.Kursname,
                    Stadt = item.Stadt,
                    Standort = item.Standort,
                    Warteliste = 0,
                    MindestTeilnehmer = item.MindestTeilnehmer,

                };
                AuslastungsListTeilnehmerPlusNachholer.Add(a);
            }

            // Dates with no counted rows still appear, with Teilnehmer 0. Entries without a course
            // pool or room are skipped, because minimum size and location are read through them.
            foreach (tblKursTimeline pro in xpKursTermineIntern)
            {
                if (tmpList.Where(x => x.v == pro.AutoIDKursDates).Count() == 0)
                {
                    if (pro.KursIDReftblKursPool != null) { 
                        if (pro.KursRaumID != null) { 
                            auslastungsWrapper a = new auslastungsWrapper()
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
                            AuslastungsListTeilnehmerPlusNachholer.Add(a);
                        }
                    }
                }
            }


            // Turning events back on and resetting the bindings refreshes bound controls once for
            // the whole new content.
            this.AuslastungsListTeilnehmerPlusNachholer.RaiseListChangedEvents = true;
            this.AuslastungsListTeilnehmerPlusNachholer.ResetBindings();
            Console.WriteLine(" Auslastungslist Ende: " + DateTime.Now.ToString("hh:mm:ss.fff"));

        }

        public void reloadAuslastungslist(Guid guidDesKurses)
        {
            // The result, or null if none is found, goes to both the general overload and the
            // participants plus make-up overload.
            tblKursTimelineMainEntry tmpTimeline = dbLookUp.getMaintimelineByGuid(guidDesKurses);
            if (tmpTimeline != null) reloadAuslastungslist(guidDesKurses, tmpTimeline); else reloadAuslastungslist(guidDesKurses, null);


            if (tmpTimeline != null) reloadAuslastungslistParticipantsPlusNachholer(guidDesKurses, tmpTimeline); else reloadAuslastungslistParticipantsPlusNachholer(guidDesKurses, null);
        }

        #endregion
    }
}
