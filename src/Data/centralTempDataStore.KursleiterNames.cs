using DevExpress.XtraScheduler.VCalendar;
using System;
using System.Collections.Generic;
using System.Linq;

namespace K3Daten.Data
{
    /// <summary>
    /// Datencache für bestimmte Listen. Da diese Liste häufig gebraucht werden, und sich gleichzeitig selten ändern, macht es keinen Sinn, Diese immer wieder direkt von der DB neu holen. 
    /// </summary>
    public partial class centralTempDataStore : IDisposable
    {
        /// <summary>
        /// Calculate CoursleaderNamesDictionary
        /// </summary>
        public void addCoursleaderNamesToDictionary()
        {
            /* SQL:
                SELECT RefIDtblKursTimeline->RefIDtblKurse.GuidKursID as 'GuidKursID', RefIDtblTeilnehmer.GuidTnID, RefIDtblTeilnehmer.Vorname, RefIDtblTeilnehmer.Nachname from tblNMKurseTeilnehmer
                where Teamleiter = 1
            */
            DevExpress.Xpo.XPQuery<tblNMKurseTeilnehmer> TeilnehmerList = new DevExpress.Xpo.XPQuery<tblNMKurseTeilnehmer>(globaleWerte.Instance().dbConnect.GetNewSession());
            // Grouping by course and participant yields each leader once per course, even if that
            // person leads several timeline entries of the same course. Only the group key is
            // selected, so the groups carry no other data.
            var tempQuery = from c in TeilnehmerList
                            where c.Teamleiter == true
                            group c by new { c.RefIDtblKursTimeline.GuidKursID, c.RefIDtblTeilnehmer } into g
                            select new
                            {
                                // Only the key is kept: GuidKursID is the course object and
                                // RefIDtblTeilnehmer is the participant whose DisplayName is
                                // stored.
                                kguid = g.Key
                            };
            try
            {
                // The query is only sent to the database when it is enumerated here, so connection
                // or mapping errors surface inside the try and are swallowed by the empty catch.
                // The dictionary can then be left partly filled with no sign of failure.
                foreach (var b in tempQuery)
                {
                    //aktuell neues Dictionary nur je Kurs -> aber vorhandene Kursleiter hinzufügen, bzw. anhängen
                    if (!(b.kguid.GuidKursID == null))
                    {
                        // Names are appended rather than replaced, so a course with several
                        // leaders ends up as one string with one name per line, e.g. "A" then "B"
                        // gives "A\r\nB". The method never clears the dictionary, so running it
                        // twice appends each name a second time.
                        if (CourseleaderNamesByCourseGuid.ContainsKey(b.kguid.GuidKursID.GuidKursID))
                        {
                            CourseleaderNamesByCourseGuid[b.kguid.GuidKursID.GuidKursID] = CourseleaderNamesByCourseGuid[b.kguid.GuidKursID.GuidKursID] + "\r\n" + b.kguid.RefIDtblTeilnehmer.DisplayName;
                        }
                        else
                        {
                            CourseleaderNamesByCourseGuid.Add(b.kguid.GuidKursID.GuidKursID, b.kguid.RefIDtblTeilnehmer.DisplayName);
                        }
                    }
                }
            }
            catch //Fehler bei Dictionary Add kann ignoriert werden
            {
            }
        }

        /// <summary>
        /// Calculate CoursleaderNamesDictionary for a specific course
        /// </summary>
        public void UpdateCoursleaderNamesToDictionaryForSpecificCourse(Guid KursID)
        {
            /* SQL:
                SELECT RefIDtblKursTimeline->RefIDtblKurse.GuidKursID as 'GuidKursID', RefIDtblTeilnehmer.GuidTnID, RefIDtblTeilnehmer.Vorname, RefIDtblTeilnehmer.Nachname from tblNMKurseTeilnehmer
                where Teamleiter = 1  and RefIDtblKursTimeline->RefIDtblKurse.GuidKursID = Kurseguid
            */
            DevExpress.Xpo.XPQuery<tblNMKurseTeilnehmer> TeilnehmerList = new DevExpress.Xpo.XPQuery<tblNMKurseTeilnehmer>(globaleWerte.Instance().dbConnect.GetNewSession());
            // Same grouping as the full rebuild, but filtered to the one course, so only that
            // course's key in the dictionary is touched.
            var tempQuery = from c in TeilnehmerList
                            where c.Teamleiter == true && c.RefIDtblKursTimeline.GuidKursID.GuidKursID == KursID
                            group c by new { c.RefIDtblKursTimeline.GuidKursID, c.RefIDtblTeilnehmer } into g
                            select new
                            {
                                kguid = g.Key
                            };
            // A failure inside this block can happen after the removal, which leaves the course
            // without an entry until the next refresh.
            try
            {
                // Remove the Course update the dictionary
                if (CourseleaderNamesByCourseGuid.ContainsKey(KursID))
                {
                    // The entry is removed before the query runs so the append below starts from
                    // an empty value. Without this, every refresh would add the course's leaders
                    // again behind the ones already stored.
                    CourseleaderNamesByCourseGuid.Remove(KursID);
                }

                foreach (var b in tempQuery)
                {
                    //aktuell neues Dictionary nur je Kurs -> aber vorhandene Kursleiter hinzufügen, bzw. anhängen
                    if (!(b.kguid.GuidKursID == null))
                    {
                        // After the removal above, a key that is found here was added earlier in
                        // this same loop, so a second leader of the course is appended on a new
                        // line.
                        if (CourseleaderNamesByCourseGuid.ContainsKey(b.kguid.GuidKursID.GuidKursID))
                        {
                            CourseleaderNamesByCourseGuid[b.kguid.GuidKursID.GuidKursID] = CourseleaderNamesByCourseGuid[b.kguid.GuidKursID.GuidKursID] + "\r\n" + b.kguid.RefIDtblTeilnehmer.DisplayName;
                        }
                        else
                        {
                            CourseleaderNamesByCourseGuid.Add(b.kguid.GuidKursID.GuidKursID, b.kguid.RefIDtblTeilnehmer.DisplayName);
                        }
                    }
                }
            }
            catch//Fehler bei Dictionary Add kann ignoriert werden
            {
            }
        }


        /// <summary>
        /// Calculate CoCoursleaderNamesDictionary
        /// </summary>
        public void addCoCoursleaderNamesToDictionary()
        {
            /* SQL:
                SELECT RefIDtblKursTimeline->RefIDtblKurse.GuidKursID as 'GuidKursID', RefIDtblTeilnehmer.GuidTnID, RefIDtblTeilnehmer.Vorname, RefIDtblTeilnehmer.Nachname from tblNMKurseTeilnehmer
                where CoTrainer = 1
            */
            DevExpress.Xpo.XPQuery<tblNMKurseTeilnehmer> TeilnehmerList = new DevExpress.Xpo.XPQuery<tblNMKurseTeilnehmer>(globaleWerte.Instance().dbConnect.GetNewSession());
            // Same pattern as the course leader rebuild, but it selects co-trainers and fills a
            // separate dictionary, so both kinds of names are kept apart.
            var tempQuery = from c in TeilnehmerList
                            where c.CoTrainer == true
                            group c by new { c.RefIDtblKursTimeline.GuidKursID, c.RefIDtblTeilnehmer } into g
                            select new
                            {
                                kguid = g.Key
                            };
            try
            {
                foreach (var b in tempQuery)
                {
                    //aktuell neues Dictionary nur je Kurs -> aber vorhandene Kursleiter hinzufügen, bzw. anhängen
                    if (!(b.kguid.GuidKursID == null))
                    {
                        // Co-trainers of one course are joined with "\r\n", just like course
                        // leaders. Repeated calls append duplicates, because nothing is cleared
                        // first.
                        if (CoCourseleaderNamesByCourseGuid.ContainsKey(b.kguid.GuidKursID.GuidKursID))
                        {
                            CoCourseleaderNamesByCourseGuid[b.kguid.GuidKursID.GuidKursID] = CoCourseleaderNamesByCourseGuid[b.kguid.GuidKursID.GuidKursID] + "\r\n" + b.kguid.RefIDtblTeilnehmer.DisplayName;
                        }
                        else
                        {
                            CoCourseleaderNamesByCourseGuid.Add(b.kguid.GuidKursID.GuidKursID, b.kguid.RefIDtblTeilnehmer.DisplayName);
                        }
                    }
                }
            }
            catch//Fehler bei Dictionary Add kann ignoriert werden
            {
            }
        }

        /// <summary>
        /// Calculate CoCoursleaderNamesDictionary for a specific course
        /// </summary>
        public void UpdateCoCoursleaderNamesToDictionaryForSpecificCourse(Guid KursID)
        {
            /* SQL:
                SELECT RefIDtblKursTimeline->RefIDtblKurse.GuidKursID as 'GuidKursID', RefIDtblTeilnehmer.GuidTnID, RefIDtblTeilnehmer.Vorname, RefIDtblTeilnehmer.Nachname from tblNMKurseTeilnehmer
                where CoTrainer = 1 and RefIDtblKursTimeline->RefIDtblKurse.GuidKursID = Kurseguid
            */
            DevExpress.Xpo.XPQuery<tblNMKurseTeilnehmer> TeilnehmerList = new DevExpress.Xpo.XPQuery<tblNMKurseTeilnehmer>(globaleWerte.Instance().dbConnect.GetNewSession());
            var tempQuery = from c in TeilnehmerList
                            where c.CoTrainer == true && c.RefIDtblKursTimeline.GuidKursID.GuidKursID == KursID
                            group c by new { c.RefIDtblKursTimeline.GuidKursID, c.RefIDtblTeilnehmer } into g
                            select new
                            {
                                kguid = g.Key
                            };
            try
            {
                // Remove the Course update the dictionary
                if (CoCourseleaderNamesByCourseGuid.ContainsKey(KursID))
                {
                    // The entry is cleared first so the co-trainer names for this course are
                    // rebuilt from scratch instead of being appended to the old value.
                    CoCourseleaderNamesByCourseGuid.Remove(KursID);
                }

                foreach (var b in tempQuery)
                {
                    //aktuell neues Dictionary nur je Kurs -> aber vorhandene Kursleiter hinzufügen, bzw. anhängen
                    if (!(b.kguid.GuidKursID == null))
                    {
                        if (CoCourseleaderNamesByCourseGuid.ContainsKey(b.kguid.GuidKursID.GuidKursID))
                        {
                            CoCourseleaderNamesByCourseGuid[b.kguid.GuidKursID.GuidKursID] = CoCourseleaderNamesByCourseGuid[b.kguid.GuidKursID.GuidKursID] + "\r\n" + b.kguid.RefIDtblTeilnehmer.DisplayName;
                        }
                        else
                        {
                            CoCourseleaderNamesByCourseGuid.Add(b.kguid.GuidKursID.GuidKursID, b.kguid.RefIDtblTeilnehmer.DisplayName);
                        }
                    }
                }
            }
            catch//Fehler bei Dictionary Add kann ignoriert werden
            {
            }
        }

        /// <summary>
        /// Wird aufgerufen, wenn ein Termin mit einer Applikation geteilt wird und erlaubt das exportieren von spezielleren Daten, auch wenn nicht definiert
        /// </summary>
        private void OnExportAppointment(object sender, VCalendarAppointmentExportingEventArgs e)
        {
            VCalendarAppointmentExportingEventArgs args = e;
            DevExpress.XtraScheduler.Appointment apt = args.Appointment;
            VEvent vEvent = args.VEvent;

            // The appointment must carry an "AutoIDKursDates" custom field; if it is missing,
            // ToString on null throws, and no catch here stops the export from failing.
            K3Daten.tblKursTimeline OurTimeLine = K3Daten.dbLookUp.getTimelineByID(apt.CustomFields["AutoIDKursDates"].ToString());
            // The course leader names become a non-standard "KursleiterIn" property on the
            // exported calendar event. The same name string is also used as the TYPE and VALUE
            // parameters below.
            VEventExtension ourSpecialField = new VEventExtension("KursleiterIn", OurTimeLine.getCourseleadersWithFullName);

            ourSpecialField.Parameters.Add(new VCalendarParameter("TYPE", OurTimeLine.getCourseleadersWithFullName));
            ourSpecialField.Parameters.Add(new VCalendarParameter("VALUE", OurTimeLine.getCourseleadersWithFullName));

            // The extension is only attached to the event after its parameters are filled in, so
            // the exported event gets the finished property.
            vEvent.Extensions.Add(ourSpecialField);
        }
    }
}
