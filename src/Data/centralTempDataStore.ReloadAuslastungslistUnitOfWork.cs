/*
 * Rebuilds the in-memory occupancy list (AuslastungsList) for one course. It counts participants
 * per course date from the database, then updates or adds one wrapper per date, and finally fills
 * in the main entry's dates that have no participants. Data flows from an XPO query grouped by
 * timeline ID, through a dictionary of the query keys, into the shared AuslastungsList, which the
 * method both reads and changes. The second pass depends on the first having already merged the
 * query results, because it checks both the query dictionary and the list's own IDs. When a main
 * entry is passed, its minimum and maximum counts override the per-row values.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using K3Daten.Data;
using DevExpress.Xpo;

namespace K3Daten.Data
{
    public partial class centralTempDataStore : IDisposable
    {
        #region ARGE Main

        /// <summary>
        /// AuslastungsList is updated in place rather than cleared, so wrappers for dates not
        /// returned by the query stay unless the cancellation check removes them. mainEntry may be
        /// null; then only participant-based rows are merged and the zero-participant pass does
        /// nothing.
        /// </summary>
        public void reloadAuslastungslist(Guid guidDesKurses, tblKursTimelineMainEntry mainEntry)

        {
            // Only these booking states count toward occupancy; the same list filters both the
            // participant query and the main entry's timeline in the second pass.
            List<buchungsStatus> status = new List<buchungsStatus>();
            status.Add(buchungsStatus.Buchung_Warteliste_ohne_Genehmigung);
            status.Add(buchungsStatus.Buchung_Warteliste);
            status.Add(buchungsStatus.Aktiver_Kurs);

            //überfüllt reinnehmen, wenn Archivierungsabfrage
            if (mainEntry != null && mainEntry.Status == buchungsStatus.KursÜberfüllt)
            {
                // Overfilled dates are included only when the main entry itself is overfilled, so
                // an ordinary reload leaves them out.
                status.Add(buchungsStatus.KursÜberfüllt);
            }

            var _dbConnect = globaleWerte.Instance().dbConnect;

            // The same unit of work serves the query and the by-key timeline loads inside the
            // loop.
            UnitOfWork uw = _dbConnect.GetNewUnitOfWork();
            XPQuery<tblNMKurseTeilnehmer> TempQuery1 = new XPQuery<tblNMKurseTeilnehmer>(uw);

            // Counts real participants (Teilnehmer true, Assistent false) per timeline ID. Every
            // row in a group points to the same timeline, so each Max simply returns that
            // timeline's value.
            var oOutput = from c in TempQuery1
                          where status.Contains(c.RefIDtblKursTimeline.Status) &&
                                c.Teilnehmer == true && c.Assistent == false &&
                                c.RefIDtblKursTimeline.GuidKursID.GuidKursID == guidDesKurses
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
                              tblTimeline = g.Max(x => x.RefIDtblKursTimeline.AutoIDKursDates),
                              MindestTeilnehmer = g.Max(x => x.RefIDtblKursTimeline.KursIDReftblKursPool.TeilnehmerMin)
                          };

            // Keys are the timeline IDs with at least one counted participant; GroupBy/First keeps
            // ToDictionary from throwing on a repeated key. Later, this tells dates with
            // participants apart from empty ones.
            var list = oOutput.ToList().GroupBy(x => x.v).Select(x => x.First()).ToDictionary(x => x.v);

            // Enumerating oOutput again runs the query a second time instead of reusing the
            // materialized results.
            foreach (var pro in oOutput)
            {
                //check ob ID vorhanden ist
                auslastungsWrapper search = AuslastungsList.Where(c => c.AutoIDKursdates == pro.tblTimeline).FirstOrDefault();
                // An existing wrapper is refreshed, or removed if its timeline is now cancelled.
                if (search != null)
                {
                    //steht im stoniert (=entfernam)
                    tblKursTimeline timeline = uw.GetObjectByKey<tblKursTimeline>(pro.tblTimeline);
                    if (timeline.Status == buchungsStatus.Stoniert)
                    {
                        AuslastungsList.Remove(search);
                    }
                    else
                    {
                        search.AutoIDKursdates = Convert.ToInt32(pro.v);
                        search.Datum = Convert.ToDateTime(pro.v2);
                        search.guid = pro.v3;
                        search.Teilnehmer = Convert.ToInt32(pro.cc12);
                        search.DatumOhneZeit = Convert.ToDateTime(pro.Datum).Date;
                        search.KursnameLang = pro.Kursname;
                        search.Stadt = pro.Stadt;
                        search.Standort = pro.Standort;
                        // The waiting-list count is reset to zero on every refresh.
                        search.Warteliste = 0;

                        // Without a main entry, the wrapper keeps whatever minimum and maximum it
                        // already had.
                        if (mainEntry != null)
                        {
                            search.MindestTeilnehmer = mainEntry.KursIDReftblKursPool.TeilnehmerMin;
                            search.MaxTeilnehmer = mainEntry.MaxParticipantPersistent;
                        }
                    }
                }
                else
                {
                    //noch nicht vorhanden
                    //steht im stoniert (=nicht hinzufügen)
                    tblKursTimeline timeline = uw.GetObjectByKey<tblKursTimeline>(pro.tblTimeline);
                    if (timeline.Status != buchungsStatus.Stoniert)
                    {
                        search = new auslastungsWrapper();
                        search.AutoIDKursdates = Convert.ToInt32(pro.v);
                        search.Datum = Convert.ToDateTime(pro.v2);
                        search.guid = pro.v3;
                        search.Teilnehmer = Convert.ToInt32(pro.cc12);
                        search.DatumOhneZeit = Convert.ToDateTime(pro.Datum).Date;
                        search.KursnameLang = pro.Kursname;
                        search.Stadt = pro.Stadt;
                        search.Standort = pro.Standort;
                        search.Warteliste = 0;
                        // The pool minimum from the query is the default, and a main entry
                        // overrides it.
                        search.MindestTeilnehmer = pro.MindestTeilnehmer;
                        if (mainEntry != null)
                        {
                            search.MindestTeilnehmer = mainEntry.KursIDReftblKursPool.TeilnehmerMin;
                            search.MaxTeilnehmer = mainEntry.MaxParticipantPersistent;
                        }
                        this.AuslastungsList.Add(search);
                    }
                }

            }

            //Kurse mit 0 Teilnehmern noch hinzufügen

            var DistinctKursTimelineIDs = AuslastungsList.ToList().GroupBy(x => x.AutoIDKursdates);
            // These are the IDs already in the list after the merge, deduplicated the same way so
            // ToDictionary cannot throw.
            var dic = DistinctKursTimelineIDs.Select(x => x.First()).ToDictionary(x => x.AutoIDKursdates);

            // With no main entry there is no timeline to scan, so no zero-participant dates are
            // added.
            IEnumerable<tblKursTimeline> filteredtblTimeline = mainEntry == null
                ? Enumerable.Empty<tblKursTimeline>()
                : mainEntry.KursTimeLine.Where(c => status.Contains(c.Status));
            foreach (var pro in filteredtblTimeline)
            {
                // Example: the query finds dates 10 and 11, and the main entry has 10, 11 and 12.
                // Only 12 reaches the add branch, and only if it has a room.
                if (!list.ContainsKey(pro.AutoIDKursDates) && !dic.ContainsKey(pro.AutoIDKursDates))
                {
                    //nur hinzufügen wenn auch ein Standort eingetragen ist --> heißt es existiert noch, sonst haben wir ein Phantom im Kurs, welches nicht mehr existiert
                    //momentan tritt das im Import auf wenn der Sortiedurchlauf nicht durchgelaufen ist beim Löschen.
                    //richtiger wäre eigentlich einfach die Zeile aus tblKursTimeline zu löschen, aber im Cleanup Verfahren würde bei Löschung ich auch nicht mehr wissen ob der Standort nun vorhanden ist oder nicht.
                    if (pro.KursRaumID != null)
                    {
                        // Location comes from the room's site here, while query rows take it from
                        // KursOrtID.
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
                        AuslastungsList.Add(aw);
                    }
                }
                else
                {
                    // The date is already listed or had participants. If it is listed but missing
                    // from the query results, its count is stale and is set to zero.
                    auslastungsWrapper search = AuslastungsList.Where(c => c.AutoIDKursdates == pro.AutoIDKursDates).FirstOrDefault();
                    if (search != null)
                    {
                        if (!list.ContainsKey(search.AutoIDKursdates))
                        {
                            search.Teilnehmer = 0;
                        }
                    }
                }

            }

            if (mainEntry != null)
            {
                // For an overfilled main entry, every wrapper matching its course gets the pool's
                // getMaxTeilnehmer as maximum, replacing MaxParticipantPersistent set earlier.
                if (mainEntry.Status == buchungsStatus.KursÜberfüllt)
                {
                    //überfüllt wählen wird auch  abgezogen
                    IEnumerable<auslastungsWrapper> searchll = from c in AuslastungsList
                                                               where c.guid == mainEntry.GuidKursID
                                                               select c;
                    foreach (var kv in searchll)
                        kv.MaxTeilnehmer = mainEntry.KursIDReftblKursPool.getMaxTeilnehmer;
                }
            }
        }

        #endregion


    }
}
