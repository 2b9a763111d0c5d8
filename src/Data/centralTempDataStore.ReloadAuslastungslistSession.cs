/*
 * Rebuilds AuslastungsList, a bindable list of occupancy rows with one row per course date, for
 * the course identified by guidDesKurses. An XPO query in the given session counts the qualifying
 * participant links for each timeline date. Existing rows are then updated in place, cancelled
 * dates are dropped and missing rows are appended. Dates of mainEntry that have no counted
 * participants get zero-count rows. List-changed events are suspended for the whole rebuild, and
 * one binding reset is raised at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Xpo;
using K3Daten;

namespace K3Daten.Data
{
    public partial class centralTempDataStore:IDisposable
    {
        public void reloadAuslastungslist(Guid guidDesKurses, tblKursTimelineMainEntry mainEntry, Session ses)
        {
            // These are the booking states that count. Option-side bookings are only counted when
            // mainEntry itself is in that state.
            List<buchungsStatus> status = new List<buchungsStatus>();
            status.Add(buchungsStatus.gebucht);
            status.Add(buchungsStatus.angemeldet);
            status.Add(buchungsStatus.beratung);
            if (mainEntry != null)
            {
                if (mainEntry.Status == buchungsStatus.optionseite)
                {
                    status.Add(buchungsStatus.optionseite);
                }
            }
            // Participants and makeup attendees are counted, assistants are not. Grouping by the
            // timeline key makes each group one course date. The Max aggregates only read that
            // date's single values, because every member of a group points to the same timeline.
            // cc12 is the head count: three qualifying links on one date give cc12 = 3.
            var db = from c in new XPQuery<tblNMKurseTeilnehmer>(ses)
                     where status.Contains(c.RefIDtblKursTimeline.Status)
                     && (c.Teilnehmer == true || c.Nachholer == true) && c.Assistent == false
                     && c.RefIDtblKursTimeline.GuidKursID.GuidKursID == guidDesKurses
                     orderby c.RefIDtblKursTimeline.StartTime
                     group c by c.RefIDtblKursTimeline.AutoIDKursDates into g
                     select new { v = g.Key, 
                         cc12 = g.Count(), 
                         v2 = g.Max(x => x.RefIDtblKursTimeline.StartTime),
                         v3 = g.Max(x => x.RefIDtblKursTimeline.GuidKursID.GuidKursID), 
                         Stadt = g.Max(x => x.RefIDtblKursTimeline.KursOrtID.Standort), 
                         Standort = g.Max(x => x.RefIDtblKursTimeline.KursOrtID.Standortname), 
                         Kursname = g.Max(x => x.RefIDtblKursTimeline.DisplayedKursName), 
                         Kursnummer = g.Max(x=>x.RefIDtblKursTimeline.Kursnummer), 
                         Datum = g.Max(x=>x.RefIDtblKursTimeline.StartTime), 
                         tblTimeline = g.Max(x=>x.RefIDtblKursTimeline.AutoIDKursDates),
                         MindestTeilnehmer = g.Max(x=>x.RefIDtblKursTimeline.KursIDReftblKursPool.TeilnehmerMin)
                     };

            // The query is materialised here for the key lookup and is enumerated again below
            // through db.GetEnumerator, so it runs twice against the session.
            var tempList = db.ToList();
            var Dictdb = tempList.GroupBy(x => x.v);
            // Only the first row per key is kept, so ToDictionary cannot throw on a duplicate key.
            // productDict later tells which dates had counted participants.
            var productDict = Dictdb.Select(x => x.First()).ToDictionary(x => x.v);
            // Suppresses a ListChanged notification for each add, remove and field update until
            // the rebuild finishes.
            AuslastungsList.RaiseListChangedEvents = false;

            using (var en = db.GetEnumerator())
            {
                while (en.MoveNext())
                {
                    var pro = en.Current;
                    // An existing row is matched by its timeline key, so rows keep their identity
                    // across reloads.
                    auslastungsWrapper item = AuslastungsList.Where(c=>c.AutoIDKursdates == pro.v).FirstOrDefault() as auslastungsWrapper;
                    if (item != null)
                    {
                        tblKursTimeline tktl = ses.GetObjectByKey<tblKursTimeline>(pro.tblTimeline);
                        // The timeline is fetched by key so its current status is checked. A row
                        // for a cancelled date is removed instead of updated.
                        if (tktl.Status == buchungsStatus.storniert)
                        {
                            AuslastungsList.Remove(item);
                            continue;
                        }
                        
                            item.AutoIDKursdates = Convert.ToInt32(pro.v);
                            item.Datum = Convert.ToDateTime(pro.v2);
                            item.guid = pro.v3;
                            item.Teilnehmer = Convert.ToInt32(pro.cc12);
                            item.DatumOhneZeit = Convert.ToDateTime(pro.Datum).Date;
                            item.KursnameLang = pro.Kursname;
                            item.Stadt = pro.Stadt;
                            item.Standort = pro.Standort;
                            // Warteliste is reset to zero on every reload.
                            item.Warteliste = 0;
                            item.MindestTeilnehmer = pro.MindestTeilnehmer;
                        
                    }
                    else
                    {
                        tblKursTimeline tktl = ses.GetObjectByKey<tblKursTimeline>(pro.tblTimeline);
                        // A cancelled date never gets a new row.
                        if (tktl.Status == buchungsStatus.storniert)
                        {
                            continue;
                        }
                        item = new auslastungsWrapper();
                        
                            item.AutoIDKursdates = Convert.ToInt32(pro.v);
                            item.Datum = Convert.ToDateTime(pro.v2);
                            item.guid = pro.v3;
                            item.Teilnehmer = Convert.ToInt32(pro.cc12);
                            item.DatumOhneZeit = Convert.ToDateTime(pro.Datum).Date;
                            item.KursnameLang = pro.Kursname;
                            item.Stadt = pro.Stadt;
                            item.Standort = pro.Standort;
                            item.Warteliste = 0;
                            item.MindestTeilnehmer = pro.MindestTeilnehmer;
                            AuslastungsList.Add(item);
                        
                    }

                }
            }
            // Takes a deduplicated snapshot of the keys now in the list. It is built before the
            // loop below, so rows that loop adds are not in it.
            var Dictdbab = AuslastungsList.ToList().GroupBy(x => x.AutoIDKursdates);
            var productDictab = Dictdbab.Select(x => x.First()).ToDictionary(x => x.AutoIDKursdates);
            // Without a main entry, no extra dates are considered.
            var clone = mainEntry != null ? mainEntry.KursTimeLine.Where(c => status.Contains(c.Status)) : Enumerable.Empty<tblKursTimeline>();
            foreach (tblKursTimeline ktl in clone)
            {
                // A date found in neither lookup is scheduled but has no counted participants, so
                // it gets a zero row. This only happens when a room is assigned, because Stadt and
                // Standort are read from the room's location.
                if (productDict.ContainsKey(ktl.AutoIDKursDates) == false && productDictab.ContainsKey(ktl.AutoIDKursDates) == false)
                {

                    if (ktl.KursRaumID != null)
                    {
                        auslastungsWrapper item = new auslastungsWrapper();
                        item.AutoIDKursdates = ktl.AutoIDKursDates;
                        item.Datum = ktl.StartTime;
                        item.guid = ktl.GuidKursID.GuidKursID;
                        item.Teilnehmer = 0;
                        item.DatumOhneZeit = ktl.StartTime.Date;
                        item.KursnameLang = ktl.DisplayedKursName;
                        item.Stadt = ktl.KursRaumID.refTotblKurstandorte.Standort;
                        item.Standort = ktl.KursRaumID.refTotblKurstandorte.Standortname;
                        item.Warteliste = 0;
                        // MindestTeilnehmer keeps its default when no course pool is linked.
                        if (ktl.KursIDReftblKursPool != null)
                        {
                            item.MindestTeilnehmer = ktl.KursIDReftblKursPool.TeilnehmerMin;
                        }
                        AuslastungsList.Add(item);
                    }
                }
                else
                {
                    auslastungsWrapper item = AuslastungsList.Where(c => c.AutoIDKursdates == ktl.AutoIDKursDates).FirstOrDefault() as auslastungsWrapper;
                    if (item != null)
                    {
                        // A date that is already listed but missing from this query result has
                        // lost all its counted participants, so its old count is cleared. For
                        // example, a date showing 2 whose two bookings dropped out of the counted
                        // states goes to 0.
                        if (productDict.ContainsKey(item.AutoIDKursdates) == false)
                        {
                            item.Teilnehmer = 0;
                        }
                    }

                }
            }
            if (mainEntry != null)
            {
                if (mainEntry.Status == buchungsStatus.optionseite)
                {
                    // In option state, the pool's maximum participant count is copied onto every
                    // row whose guid matches mainEntry.GuidKursID.
                    IEnumerable<auslastungsWrapper> curitem = AuslastungsList.Where(c => c.guid == mainEntry.GuidKursID);
                    foreach (auslastungsWrapper ite in curitem)
                    {
                        ite.MaxTeilnehmer = mainEntry.KursIDReftblKursPool.getMaxTeilnehmer;
                    }
                }
            }
            // Events are re-enabled before the reset so that the single ResetBindings notification
            // reaches bound controls.
            AuslastungsList.RaiseListChangedEvents = true;
            AuslastungsList.ResetBindings();

        }
    }
}
