/*
 * Rebuilds the AuslastungsListNachholer list. An XPO query counts, per course date, the
 * participant rows flagged Nachholer whose date has an included status and starts on or after a
 * cutoff. Every entry of xpKursTermineIntern missing from that result is then added with a count
 * of zero. List-change notifications stay off while the list is cleared and refilled.
 */
using DevExpress.Xpo;
using K3Daten;
using System;
using System.Collections.Generic;
using System.Linq;

namespace K3Daten.Data
{
    public partial class centralTempDataStore : IDisposable
    {
        public void loadAuslastungslistNachholer(bool mitBeendet, Session ses, int days)
        {
            List<buchungsStatus> status = new List<buchungsStatus>();
            status.Add(buchungsStatus.reserviert);
            status.Add(buchungsStatus.gebucht);
            status.Add(buchungsStatus.teilgebucht);
            // The beendet status is included only when mitBeendet is true.
            if (mitBeendet) status.Add(buchungsStatus.beendet);

            // The cutoff is midnight `days` days ago, e.g. days = 7 gives seven days before today
            // at 00:00, and days = 0 gives today at 00:00.
            DateTime dtToday = DateTime.Today.AddDays(-1 * days);

            System.Console.WriteLine(" AuslastungslistNachholer Start: " + DateTime.Now.ToString("hh:mm:ss.fff"));
            var xp5 = new XPQuery<tblNMKurseTeilnehmer>(ses);

            // The final condition keeps only rows whose GuidIDKurs equals the course id of their
            // own timeline entry.
            var q1 = from g in xp5.Where(c => status.Contains(c.RefIDtblKursTimeline.Status) && c.Nachholer == true && c.RefIDtblKursTimeline.StartTime >= dtToday 
            && c.RefIDtblKursTimeline.GuidKursID.GuidKursID == c.GuidIDKurs)
                       
                           .OrderBy(c => c.RefIDtblKursTimeline.StartTime)
                       group g by g.RefIDtblKursTimeline.AutoIDKursDates into final
                       select new
                       {
                           // Within a group every row points to the same timeline entry, so each
                           // Max just picks that entry's value, while CC12 counts the matching
                           // rows.
                           AutoIDKursDates = final.Key,
                           Datum = final.Max(x => x.RefIDtblKursTimeline.StartTime),
                           guid = final.Max(x => x.RefIDtblKursTimeline.GuidKursID.GuidKursID),
                           Stadt = final.Max(x => x.RefIDtblKursTimeline.KursOrtID.Standort),
                           Standort = final.Max(x => x.RefIDtblKursTimeline.KursOrtID.Standortname),
                           Kursname = final.Max(x => x.RefIDtblKursTimeline.DisplayedKursName),
                           Kursnummer = final.Max(x => x.RefIDtblKursTimeline.Kursnummer),
                           DatumOhneZeit = final.Max(x => x.RefIDtblKursTimeline.StartTime),
                           CC12 = final.Count(),
                           MindestTeilnehmer = final.Max(x => x.RefIDtblKursTimeline.KursIDReftblKursPool.TeilnehmerMin)
                       };

            // Without this, every Clear and Add would notify bound controls.
            AuslastungsListNachholer.RaiseListChangedEvents = false;
            AuslastungsListNachholer.Clear();

            // Materialized once, so the membership check below runs in memory against this list.
            var lstcbt = q1.ToList();
            foreach (var d in lstcbt)
            {
                auslastungsWrapper a = new auslastungsWrapper { AutoIDKursdates = Convert.ToInt32(d.AutoIDKursDates), Datum = Convert.ToDateTime(d.Datum), guid = d.guid, Nachholer = Convert.ToInt32(d.CC12),  DatumOhneZeit = Convert.ToDateTime(d.DatumOhneZeit).Date, 
                    KursnameLang = d.Kursname, Stadt = d.Stadt, Standort = d.Standort, MindestTeilnehmer = d.MindestTeilnehmer };
                AuslastungsListNachholer.Add(a);
            }


            foreach(tblKursTimeline pro in xpKursTermineIntern)
            {
                // Course dates already added from the query are skipped, which keeps one entry per
                // date.
                if (lstcbt.Where(x => x.AutoIDKursDates == pro.AutoIDKursDates).Count() == 0)
                {
                    if (pro.KursIDReftblKursPool != null)
                    {
                        // Dates without a pool or room are not added, since the minimum and
                        // location come from them.
                        if (pro.KursRaumID != null)
                        {
                            auslastungsWrapper a = new auslastungsWrapper { AutoIDKursdates = pro.AutoIDKursDates, Datum = pro.StartTime, guid = pro.GuidKursID.GuidKursID, Teilnehmer = 0,  DatumOhneZeit = pro.StartTime.Date, KursnameLang = pro.DisplayedKursName,
                                Stadt = pro.KursRaumID.refTotblKurstandorte.Standort, Standort = pro.KursRaumID.refTotblKurstandorte.Standortname, Nachholer = 0, MindestTeilnehmer = pro.KursIDReftblKursPool.TeilnehmerMin };
                            AuslastungsListNachholer.Add(a);
                        }
                    }


                }
            }

            AuslastungsListNachholer.RaiseListChangedEvents = true;
            // One reset refreshes bound controls after the whole rebuild.
            AuslastungsListNachholer.ResetBindings();
            System.Console.WriteLine(" AuslastungslistNAchholer Ende: " + DateTime.Now.ToString("hh:mm:ss.fff"));

        }


    }
}
