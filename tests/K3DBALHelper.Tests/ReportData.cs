/*
 * Saves every row at once in the given session. A course comes with a location, a room, a pool and
 * one two-hour date per start time, and the builders also make people, bookings and contracts.
 * Dates reads a course's dates back ordered by start, and Book indexes into that order, so the
 * date indices in the tests count from the earliest start. Rows flattens the first result set of a
 * stored procedure call into arrays of column values.
 */
using System;
using System.Linq;
using DevExpress.Xpo;
using K3Daten;

namespace K3DBALHelper.Tests
{
    /// <summary>Rows for the report and participant tests: courses with dates, people, bookings, contracts.</summary>
    internal static class ReportData
    {
        /// <summary>
        /// The course spans from the earliest start to two hours after the latest. starts must not
        /// be empty, since Min and Max throw on an empty sequence.
        /// </summary>
        internal static tblKursTimelineMainEntry Course(Session s, string name, params DateTime[] starts)
        {
            var ort = new tblKursstandorte(s) { Standortname = name + "-Ort", Standort = "Zürich" };
            ort.Save();
            var raum = new tblKursortDetails(s) { Raum = name + "-Raum", refTotblKurstandorte = ort };
            raum.Save();
            // BenoetigteZertifikatsTage = 2 is the value the attendance report test expects back
            // per course.
            var pool = new tblKursPool(s) { KursBezeichung = name + "-Pool", Kursgruppe = "G", MonitorTeilnahmeAnzahl = 1, BenoetigteZertifikatsTage = 2, Aktiv = true };
            pool.Save();
            var kurs = new tblKursTimelineMainEntry(s)
            {
                Kursname = name, DisplayedKursName = name, Kursnummer = name, KursIDReftblKursPool = pool, KursRaumID = raum,
                StartTimePersistent = starts.Min(), EndTimePersistent = starts.Max().AddHours(2), Status = buchungsStatus.feststehend
            };
            kurs.Save();
            // Each date repeats the course's names, pool, room, location and status, and links to
            // its course through GuidKursID.
            foreach (DateTime start in starts)
                new tblKursTimeline(s)
                {
                    GuidKursID = kurs, KursIDReftblKursPool = pool, KursRaumID = raum, KursOrtID = ort, StartTime = start, EndTime = start.AddHours(2),
                    Kursname = name, DisplayedKursName = name, Kursnummer = name, Status = buchungsStatus.feststehend
                }.Save();
            return kurs;
        }

        internal static tblKursTimeline[] Dates(tblKursTimelineMainEntry kurs)
        {
            // Queries the database through the course's own session; the StartTime order gives the
            // indices that Book uses.
            return new XPQuery<tblKursTimeline>(kurs.Session).Where(d => d.GuidKursID == kurs).OrderBy(d => d.StartTime).ToArray();
        }

        internal static tblTeilnehmer Person(Session s, string nachname, string vorname = "Eva")
        {
            var p = new tblTeilnehmer(s) { Nachname = nachname, Vorname = vorname, Anrede = "Frau", Gender = "weiblich", Participant = true, repGuid = Guid.NewGuid().ToString() };
            p.Save();
            return p;
        }

        /// <summary>Books p on the given dates of the course; set sets the role flags (default: participant).</summary>
        internal static void Book(tblKursTimelineMainEntry kurs, tblTeilnehmer p, Action<tblNMKurseTeilnehmer> set = null, params int[] dates)
        {
            tblKursTimeline[] all = Dates(kurs);
            // With no indices given, the person is booked on every date; otherwise only on the
            // listed ones. An index at or beyond the date count throws.
            foreach (int i in dates.Length == 0 ? Enumerable.Range(0, all.Length).ToArray() : dates)
            {
                var nm = new tblNMKurseTeilnehmer(kurs.Session) { RefIDtblKursTimeline = all[i], RefIDtblTeilnehmer = p, GuidIDKurs = kurs.GuidKursID, BookingDate = DateTime.Now, repGuid = Guid.NewGuid().ToString() };
                // A given setter replaces the default, so a setter that does not set Teilnehmer,
                // such as the waiting-list one, leaves that flag at its initial value.
                if (set == null) nm.Teilnehmer = true; else set(nm);
                nm.Save();
            }
        }

        internal static tblTarifeTeilnehmer Contract(Session s, tblTeilnehmer p, string tarif, tblKursTimelineMainEntry kurs = null, string vermerk = "Kursbuchung")
        {
            var m = new tblMitgliedschaft(s) { Description = tarif, aktiv = true };
            m.Save();
            // Valid from ten days ago to thirty days ahead. vermerk is the value the attendance
            // tests vary to mark a booking as cancelled.
            var t = new tblTarifeTeilnehmer(s) { RefToTeilnehmer = p, RefIDToTarif = m, GuidIDFromCourse = kurs, Buchungsvermerk = vermerk, FromDate = DateTime.Today.AddDays(-10), ToDate = DateTime.Today.AddDays(30), repGuid = Guid.NewGuid().ToString() };
            t.Save();
            return t;
        }

        internal static object[][] Rows(DevExpress.Xpo.DB.SelectedData data)
        {
            // Only the first result set is read; any further sets are ignored.
            return data.ResultSet[0].Rows.Select(r => r.Values).ToArray();
        }
    }
}
