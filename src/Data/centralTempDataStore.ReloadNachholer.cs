/*
 * Keeps a per-date make-up occupancy list for one course in sync with the database. A grouped XPO
 * query counts make-up attendees per course date, and the matching entries in
 * AuslastungsListNachholer are then updated, created or, for cancelled dates, removed. Next, the
 * main entry's own active dates that have a room and are not listed yet are added with no make-up
 * count. For waitlisted main entries, the maximum attendee count is also refreshed in
 * AuslastungsList. The parameterless-session overload of loadAuslastungslist passes the default
 * XPO session.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DevExpress.Xpo;
using K3Daten;

namespace K3Daten.Data
{
    public partial class centralTempDataStore: IDisposable {

        #region - Methoden der Auslastungsliste Nachholer -


        /// <summary>
        /// Rebuilds the make-up list for one course: counts make-up attendees per date, drops
        /// cancelled dates and adds active dates that have a room but no entry yet. A null
        /// mainEntry adds no dates.
        /// </summary>
        public void reloadAuslastungslistNachholer(Guid guidDesKurses,tblKursTimelineMainEntry mainEntry,Session ses) {
            List<buchungsStatus> status = new List<buchungsStatus>();
            status.Add(buchungsStatus.Gebucht);
            status.Add(buchungsStatus.Vormerker);
            status.Add(buchungsStatus.Normal);
            // Waitlisted dates count as active only when the main entry itself is waitlisted, so
            // both the attendee query and the date loop below pick them up.
            if (mainEntry != null && mainEntry.Status == buchungsStatus.Warteliste) status.Add(buchungsStatus.Warteliste);



            // Each group holds rows of one course date, so each Max just yields that date's single
            // value. For example, three make-up bookings on date 17 give v = 17 and cc12 = 3.
            var verg = from c in new XPQuery<tblNMKurseTeilnehmer>(ses)
                       where (status.Contains(c.RefIDtblKursTimeline.Status) && c.Nachholer == true && c.RefIDtblKursTimeline.GuidKursID.GuidKursID == guidDesKurses)
                       orderby c.RefIDtblKursTimeline.StartTime
                       group c by c.RefIDtblKursTimeline.AutoIDKursDates into g
                       select new
                       {
                           v = g.Key,
                           cc12 = g.Count(),
                           v2 = g.Max(x => x.RefIDtblKursTimeline.StartTime),
                           v3 = g.Max(x => x.RefIDtblKursTimeline.GuidKursID.GuidKursID),
                           Stadt = g.Max(x => x.RefIDtblKursTimeline.KursOrtID.Standort),
                           Standort= g.Max(x => x.RefIDtblKursTimeline.KursOrtID.Standortname),
                           Kursname = g.Max(x => x.RefIDtblKursTimeline.DisplayedKursName),
                           Kursnummer = g.Max(x => x.RefIDtblKursTimeline.Kursnummer),
                           Datum = g.Max(x => x.RefIDtblKursTimeline.StartTime),
                           tblTimeline = g.Max(x => x.RefIDtblKursTimeline.AutoIDKursDates),
                           MindestTeilnehmer = g.Max(x => x.RefIDtblKursTimeline.KursIDReftblKursPool.TeilnehmerMin)
                       };

            // Grouping again and taking the first row keeps keys unique, because ToDictionary
            // throws on a duplicate key.
            var cdb = from pro in verg.ToList()
                      group pro by pro.v into g
                      select g.First();

            var cdb2 = cdb.ToDictionary(x => x.v);

            //Add or update the Auslastungsliste
            foreach (var pro in verg) {
                // Linear search that takes the first entry with a matching date id.
                auslastungsWrapper au = AuslastungsListNachholer.Where(c => c.AutoIDKursdates == pro.v).FirstOrDefault();
                if (au != null) {
                    //Check if this course had not been canceled
                    tblKursTimeline tbl = ses.GetObjectByKey<tblKursTimeline>(pro.tblTimeline);
                    // A date whose session object is cancelled loses its entry instead of being
                    // updated.
                    if (tbl.Status == buchungsStatus.Abgesagt) AuslastungsListNachholer.Remove(au);
                    else {
                        //Update the item
                        au.AutoIDKursdates = Convert.ToInt32(pro.v);
                        au.Datum = Convert.ToDateTime(pro.v2);
                        au.guid = pro.v3;
                        // This method only sets the make-up count, so the regular attendee count
                        // is left at zero.
                        au.Teilnehmer = 0;
                        au.DatumOhneZeit = Convert.ToDateTime(pro.Datum).Date;
                        au.KursnameLang = pro.Kursname;
                        au.Stadt = pro.Stadt;
                        au.Standort = pro.Standort;
                        // The make-up count is the group's row count, for example 3 for date 17.
                        au.Nachholer = Convert.ToInt32(pro.cc12);
                        au.MindestTeilnehmer = pro.MindestTeilnehmer;
                    }
                }
                else {
                    //Create a new one
                    tblKursTimeline tbl = ses.GetObjectByKey<tblKursTimeline>(pro.tblTimeline);
                    if (tbl.Status != buchungsStatus.Abgesagt) {
                        au = new auslastungsWrapper();
                        au.AutoIDKursdates = Convert.ToInt32(pro.v);
                        au.Datum = Convert.ToDateTime(pro.v2);
                        au.guid = pro.v3;
                        au.Teilnehmer = 0;
                        au.DatumOhneZeit = Convert.ToDateTime(pro.Datum).Date;
                        au.KursnameLang = pro.Kursname;
                        au.Stadt = pro.Stadt;
                        au.Standort = pro.Standort;
                        au.Nachholer = Convert.ToInt32(pro.cc12);
                        au.MindestTeilnehmer = pro.MindestTeilnehmer;
                        AuslastungsListNachholer.Add(au);
                    }
                }

            }

            // Dates already in the make-up list are collected here so the loop below does not add
            // them again.
            var cbr = from c in AuslastungsListNachholer.ToList()
                      group c by c.AutoIDKursdates into g
                      select g.First();

            // Grouping before ToDictionary keeps this from throwing if the list holds the same
            // date twice.
            var cbr2 = cbr.ToDictionary(x => x.AutoIDKursdates);

            // With a null main entry this sequence is empty, so the loop below adds nothing.
            var cab = mainEntry != null ? mainEntry.KursTimeLine.Where(c => status.Contains(c.Status)) : Enumerable.Empty<tblKursTimeline>();



            //Hier prüfen ,wenn neuer Kurs  in Nachholerliste gelistet werden soll
            foreach (tblKursTimeline pro in cab) {

                // Adds only dates with neither make-up attendees nor an entry in the make-up list.
                if (!cdb2.ContainsKey(pro.AutoIDKursDates) && !cbr2.ContainsKey(pro.AutoIDKursDates)) {

                    // Dates without a room are skipped, because city and site are read through the
                    // room.
                    if (pro.KursRaumID != null) {
                            // Nachholer is not set here, so a date added this way has no make-up
                            // attendees counted, for example date 18 with nobody in the make-up
                            // query.
                            auslastungsWrapper ausl = new auslastungsWrapper() {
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

                            AuslastungsListNachholer.Add(ausl);
                    }

                }
                else {
                    // This branch is reached when the date has make-up attendees, an existing
                    // entry, or both.
                    auslastungsWrapper ausl = AuslastungsListNachholer.Where(c => c.AutoIDKursdates == pro.AutoIDKursDates).FirstOrDefault();


                    if (ausl != null) {
                        // A listed date with no make-up attendees keeps a make-up count of
                        // zero.
                        if (!cdb2.ContainsKey(ausl.AutoIDKursdates)) {
                            ausl.Nachholer = 0;
                        }
                    }
                }
            }

            // This updates the main occupancy list, not the make-up list, using the pool's maximum
            // attendee count for entries whose guid matches the main entry.
            if (mainEntry != null && mainEntry.Status == buchungsStatus.Warteliste) {
                var cv = AuslastungsList.Where(c => c.guid == mainEntry.GuidKursID);
                foreach (var v in cv) v.MaxTeilnehmer = mainEntry.KursIDReftblKursPool.getMaxTeilnehmer;
            }
        }


        #endregion
         

        #region - Methoden der Auslastungsliste -

        /// <summary>
        /// Same as the overload that takes a session, run on XpoDefault.Session.
        /// </summary>
        public void loadAuslastungslist(bool mitBeendet,int days) {
            this.loadAuslastungslist(mitBeendet,XpoDefault.Session,days);
        }
        #endregion


    }
}
