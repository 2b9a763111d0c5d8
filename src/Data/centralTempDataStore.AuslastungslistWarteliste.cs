/*
 * Rebuilds the AuslastungsListWarteliste binding list with the number of waitlisted participants
 * for each course date. An XPO LINQ query selects waitlisted rows of tblNMKurseTeilnehmer whose
 * timeline entry has an accepted status and starts on or after a cutoff, groups them by
 * AutoIDKursDates and counts each group. Then each entry of xpKursTermineIntern that has no such
 * group, and has both a pool and a room reference, is added with a waitlist count of 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Xpo;

namespace K3Daten.Data
{
  public partial class centralTempDataStore : IDisposable
  {

    public void loadAuslastungslistWarteliste (bool mitBeendet,Session ses ,int days)
    {
      // The statuses gebucht, bestätigt and angezeigt are always accepted; kursBeendigt is
      // accepted only when mitBeendet is true.
      var status = new List<buchungsStatus>();
      status.Add(buchungsStatus.gebucht);
      status.Add(buchungsStatus.bestätigt);
      status.Add(buchungsStatus.angezeigt);
      if(mitBeendet)status.Add(buchungsStatus.kursBeendigt);

      DateTime dtToday;
      // The cutoff is midnight, days days before today. For example, days = 7 goes back one week,
      // and days = 0 means today.
      dtToday = DateTime.Today.AddDays(-1 * days);
      Console.WriteLine(" Auslastungslist Start: " + DateTime.Now.ToString("hh:mm:ss.fff"));
      XPQuery<tblNMKurseTeilnehmer> query = new XPQuery<tblNMKurseTeilnehmer>(ses);
      var queryOne = from tblNMKurseTeilnehmer in query
                     where status.Contains(tblNMKurseTeilnehmer.RefIDtblKursTimeline.Status) && tblNMKurseTeilnehmer.WarteListe == true && tblNMKurseTeilnehmer.RefIDtblKursTimeline.StartTime>=dtToday 
                        && tblNMKurseTeilnehmer.RefIDtblKursTimeline.GuidKursID.GuidKursID==tblNMKurseTeilnehmer.GuidIDKurs
                     orderby tblNMKurseTeilnehmer.RefIDtblKursTimeline.StartTime
                     group tblNMKurseTeilnehmer by tblNMKurseTeilnehmer.RefIDtblKursTimeline.AutoIDKursDates into tg
                     select new
                     {
                     // All rows in a group share one AutoIDKursDates, so each Max takes a single
                     // value from every group.
                     tg.Key, 
                      cc12 = tg.Count(),
                      maxid = tg.Max(x => x.RefIDtblKursTimeline.StartTime),
                      v2=tg.Max(x => x.RefIDtblKursTimeline.GuidKursID.GuidKursID),
                      v3= tg.Max(x => x.RefIDtblKursTimeline.KursOrtID.Standort),
                      v4 = tg.Max(x => x.RefIDtblKursTimeline.KursOrtID.Standortname),
                      v5 = tg.Max(x => x.RefIDtblKursTimeline.DisplayedKursName),
                      v6 = tg.Max(x => x.RefIDtblKursTimeline.Kursnummer),
                      Datum = tg.Max(x => x.RefIDtblKursTimeline.StartTime),
                      MindestTeilnehmer = tg.Max(x => x.RefIDtblKursTimeline.KursIDReftblKursPool.TeilnehmerMin)
                    };
      // Change events are turned off so that bound controls do not refresh after each Add.
      // ResetBindings below then sends one full refresh.
      AuslastungsListWarteliste.RaiseListChangedEvents = false;
      AuslastungsListWarteliste.Clear();

      // The query runs once here, and b is reused by the lookup in the second loop.
      var b = queryOne.ToList();

      foreach (var d in b)
      {
        auslastungsWrapper a1 = new auslastungsWrapper {AutoIDKursdates = Convert.ToInt32(d.Key), Datum = Convert.ToDateTime(d.maxid), guid = d.v2, Warteliste = Convert.ToInt32(d.cc12), DatumOhneZeit = Convert.ToDateTime(d.Datum).Date, KursnameLang = d.v5, Stadt = d.v3, Standort = d.v4, MindestTeilnehmer = d.MindestTeilnehmer };
        AuslastungsListWarteliste.Add(a1);
      }

      foreach (tblKursTimeline pro in xpKursTermineIntern)
      {
        // Only dates with no waitlist group are added here. This scans b once for each date.
        if (b.Where(x => x.Key == pro.AutoIDKursDates).Count() == 0)
        {
          if (pro.KursIDReftblKursPool != null)
          {
            // Both references are read in the initializer below, so entries without a pool or a
            // room are skipped.
            if (pro.KursRaumID!=null)
            {
              auslastungsWrapper a1 = new auslastungsWrapper { AutoIDKursdates = pro.AutoIDKursDates, Datum = pro.StartTime, guid = pro.GuidKursID.GuidKursID, Teilnehmer = 0, DatumOhneZeit = pro.StartTime.Date, KursnameLang = pro.DisplayedKursName, Stadt = pro.KursRaumID.refTotblKurstandorte.Standort, Standort = pro.KursRaumID.refTotblKurstandorte.Standortname, Warteliste = 0, MindestTeilnehmer = pro.KursIDReftblKursPool.TeilnehmerMin };
              AuslastungsListWarteliste.Add(a1);
            }
          }
        }
      }


      AuslastungsListWarteliste.RaiseListChangedEvents = true;
      AuslastungsListWarteliste.ResetBindings();
      Console.WriteLine(" Auslastungslist Ende: " + DateTime.Now.ToString("hh:mm:ss.fff"));
    }



  }
}
