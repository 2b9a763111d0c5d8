/*
 * Keeps the in-memory waitlist overview AuslastungsListWarteliste in step with the database for
 * one course. The reload counts waitlisted participants per course date through the given XPO
 * Session, then updates, removes or adds wrapper entries from those counts. It then walks the main
 * entry's own dates so each active date without waitlisted participants still appears, with a
 * waitlist count of zero. The list is changed in place, so entries from earlier calls that no step
 * touches stay as they were. A second method passes the make-up list load on to the default XPO
 * session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using K3CommonControlsLibrary;
using DevExpress.Xpo;
using K3Daten;
 

namespace K3Daten.Data
{
    public partial class centralTempDataStore : IDisposable
    {

        /// <summary>
        /// mainEntry may be null; then aborted dates are not counted, the pass over the main
        /// entry's dates has nothing to walk and the final maximum-participant step is skipped.
        /// </summary>
        public void reloadAuslastungslistWarteliste(Guid guidDesKurses, tblKursTimelineMainEntry mainEntry, Session ses)
        {
            // Dates in these states count as active; aborted dates are only added when the main
            // entry itself is aborted, so an aborted course keeps its waitlist visible.
            List<buchungsStatus> status = new List<buchungsStatus>();
            status.Add(buchungsStatus.gebucht);
            status.Add(buchungsStatus.gestartet);
            status.Add(buchungsStatus.Planung);
            if (mainEntry != null && mainEntry.Status == buchungsStatus.KursAbgebrochen) status.Add(buchungsStatus.KursAbgebrochen);

            // Only waitlisted participant rows of the given course are read, one group per course
            // date, with groups ordered by start time.
            XPQuery<tblNMKurseTeilnehmer> abfrage = new XPQuery<tblNMKurseTeilnehmer>(ses);
            var mt = from c in abfrage
                     where status.Contains(c.RefIDtblKursTimeline.Status)
                         && c.WarteListe == true
                           && c.RefIDtblKursTimeline.GuidKursID.GuidKursID == guidDesKurses
                     orderby c.RefIDtblKursTimeline.StartTime
                     group c by c.RefIDtblKursTimeline.AutoIDKursDates;

            var cdb = from g in mt
                      select
                      new
                      {
                          // All rows in a group share one course date, so each Max just picks that
                          // date's value; for example three waitlisted participants on date 57
                          // give v = 57 and cc12 = 3.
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
                      };

            // Grouping the fetched rows again by date lets First keep one row per key, so
            // ToDictionary cannot fail on a duplicate date.
            var data = from x in cdb.ToList() group x by x.v;
            // data2 holds the dates that have waitlisted participants in this run; the later
            // passes use it to tell them from dates with an empty waitlist.
            var data2 = (from x in data select x.First()).ToDictionary(x => x.v);
            foreach (var pro in cdb)
            {
                 
                // An existing wrapper is matched by course date id; only the first match is
                // refreshed.
                auslastungsWrapper ein1 = AuslastungsListWarteliste.Where(c => c.AutoIDKursdates == pro.v).FirstOrDefault();
                if (ein1 != null)
                {
                    // The date's current status is read through the session; an ended date is
                    // dropped from the overview instead of being refreshed.
                    tblKursTimeline t = ses.GetObjectByKey<tblKursTimeline>(pro.tblTimeline);
                    if (t.Status == buchungsStatus.KursBeendet)
                    {
                        AuslastungsListWarteliste.Remove(ein1);
                    }
                    else
                    {
                        // Teilnehmer is set to zero, so the entry carries only the waitlist count,
                        // taken from cc12.
                        ein1.AutoIDKursdates = Convert.ToInt32(pro.v);
                        ein1.Datum = Convert.ToDateTime(pro.v2);
                        ein1.guid = pro.v3;
                        ein1.Teilnehmer = 0;
                        ein1.DatumOhneZeit = Convert.ToDateTime(pro.Datum).Date;
                        ein1.KursnameLang = pro.Kursname;
                        ein1.Stadt = pro.Stadt;
                        ein1.Standort = pro.Standort;
                        ein1.Warteliste = Convert.ToInt32(pro.cc12);
                        ein1.MindestTeilnehmer = pro.MindestTeilnehmer;
                    }
                }
                else
                {
                    // nur übernehmen, wenn es noch nicht beendet hat
                    tblKursTimeline t = ses.GetObjectByKey<tblKursTimeline>(pro.tblTimeline);
                    // A date missing from the overview is added only while it has not ended.
                    if (t.Status != buchungsStatus.KursBeendet)
                    {
                        ein1 = new auslastungsWrapper();
                        ein1.AutoIDKursdates = Convert.ToInt32(pro.v);
                        ein1.Datum = Convert.ToDateTime(pro.v2);
                        ein1.guid = pro.v3;
                        ein1.Teilnehmer = 0;
                        ein1.DatumOhneZeit = Convert.ToDateTime(pro.Datum).Date;
                        ein1.KursnameLang = pro.Kursname;
                        ein1.Stadt = pro.Stadt;
                        ein1.Standort = pro.Standort;
                        ein1.Warteliste = Convert.ToInt32(pro.cc12);
                        ein1.MindestTeilnehmer = pro.MindestTeilnehmer;

                        AuslastungsListWarteliste.Add(ein1);
                    }
                }
            }

            // Same deduplication for the waitlist overview, keyed by course date, so several
            // entries for one date still yield one dictionary key.
            var g2 = from x in AuslastungsListWarteliste.ToList() group x by x.AutoIDKursdates;
            var dic2 = (from x in g2 select x.First()).ToDictionary(x => x.AutoIDKursdates);

            // With no main entry this is an empty sequence, so the loop below does nothing.
            var datadb = from c in (mainEntry != null ? mainEntry.KursTimeLine : Enumerable.Empty<tblKursTimeline>())
                         where (status.Contains(c.Status))
                         select c;

            foreach (var pro in datadb)
            {

                // A date is added with an empty waitlist only if it has no waitlisted participants
                // and is not already in the waitlist overview; otherwise it would be listed twice.
                if (!data2.ContainsKey(pro.AutoIDKursDates) && !dic2.ContainsKey(pro.AutoIDKursDates))
                {
                    // noch gar nicht enthalten
                    if (pro.KursRaumID != null)
                    {
                        // MindestTeilnehmer falls back to 0 when the date has no course pool
                        // entry.
                        auslastungsWrapper ein1 = new auslastungsWrapper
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
                            MindestTeilnehmer = pro.KursIDReftblKursPool?.TeilnehmerMin ?? 0
                        };

                        AuslastungsListWarteliste.Add(ein1);
                    }
                }
                else
                {
                    // schon enthalten (nur mit der Warteliste)
                    auslastungsWrapper ein1 = AuslastungsListWarteliste.Where(c => c.AutoIDKursdates == pro.AutoIDKursDates).FirstOrDefault();
                    // No entry is found when the date had waitlisted participants but was removed
                    // above because it had ended.
                    if (ein1 != null)
                    {
                        // Entries for dates that have no waitlisted participants in this run get
                        // their waitlist count reset to zero.
                        if (!data2.ContainsKey(ein1.AutoIDKursdates))
                        {
                            ein1.Warteliste = 0;
                        }
                    }
                }
            }

            // For an aborted course, the maximum participant count from its course pool is written
            // onto every entry of the regular overview AuslastungsList whose guid equals the main
            // entry's GuidKursID.
            if (mainEntry != null && mainEntry.Status == buchungsStatus.KursAbgebrochen)
            {
                IEnumerable<auslastungsWrapper> x = AuslastungsList.Where(c => c.guid == mainEntry.GuidKursID);

                foreach (auslastungsWrapper a in x)
                    a.MaxTeilnehmer = mainEntry.KursIDReftblKursPool.getMaxTeilnehmer;
            }

        }

        /// <summary>
        /// Loads the make-up list with XpoDefault.Session, passing mitBeendet and days through
        /// unchanged.
        /// </summary>
        public void loadAuslastungslistNachholer(Boolean mitBeendet, int days)
        {
            loadAuslastungslistNachholer(mitBeendet, XpoDefault.Session, days);
        }

    }


}
