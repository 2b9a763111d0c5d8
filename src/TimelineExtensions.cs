/*
 * Extension methods for courses built from dated timeline entries. They answer seat-availability
 * questions, refresh a course's calculated data, and split a course into subcourses. Most
 * availability checks reduce to HasOpenSpace on each entry, and some only look at entries starting
 * today or later. SplitUpCoursesByDefienedSegments marks a parent course, copies each inner group
 * into a subcourse, and copies its participant rows and active tariffs. The two Synchronize
 * methods then look up those subcourses through SplitGuidID, copying a later booking onto them or
 * cancelling one.
 */
using DevExpress.Xpo;
using K3Daten.Data;
using System;
using System.Collections.Generic;
using System.Linq;


namespace K3Daten
{
    public static class TimeLineExtensions
    {

        /// <summary>
        /// Parses with the current culture and reformats as dd.MM.yyyy. Input that fails to parse,
        /// including null, comes back unchanged. Input that parses to exactly DateTime.MinValue
        /// also comes back unchanged, because MinValue is the failure sentinel.
        /// </summary>
        public static string DateTimeFormatToDateOnly(this string value)
        {
            string toReturn = value;
            DateTime inputDateTimeToCheckAndConvert = DateTime.MinValue;
            DateTime.TryParse(value, out inputDateTimeToCheckAndConvert);

            if(inputDateTimeToCheckAndConvert > DateTime.MinValue)
                toReturn = inputDateTimeToCheckAndConvert.ToString("dd.MM.yyyy");

            return toReturn;
        }
        /// <summary>
        /// The comparison is strict, so a course with a maximum of 10 and 10 participants is full
        /// (false), while 9 participants gives true.
        /// </summary>
        public static bool HasOpenSpace(this tblKursTimeline value)
        {
            return value.maxParticipantsForThisCourse > value.countTotalParticipants;
        }
        /// <summary>
        /// Returns true as soon as one timeline entry, past or future, has space; an empty timeline
        /// gives false.
        /// </summary>
        public static bool CourseHasAnyOpenSpace(this tblKursTimelineMainEntry value)
        {
            bool toReturn = false;
            foreach (var obj in value.KursTimeLine)
            {
                if (HasOpenSpace(obj))
                {
                    toReturn = true;
                    break;
                }
            }
            return toReturn;
        }
        /// <summary>
        /// Walks entries starting today or later in start order and fails on the first full one, so
        /// the result is true only if every remaining date has space. It is also true when there
        /// are no such dates.
        /// </summary>
        public static bool CourseHasConsecutiveOpenSpaceFromGivenStart(this tblKursTimelineMainEntry value,DateTime dateTime)
        {
            bool toReturn = true;
            // DateTime.Today is midnight, so entries that started earlier today still count as
            // future.
            foreach (var obj in value.KursTimeLine.OrderBy(x=>x.StartTime).Where(x => x.StartTime >= DateTime.Today))
            {
                if (!HasOpenSpace(obj))
                {
                    toReturn = false;
                    break;
                }
            }
            return toReturn;
        }
        /// <summary>
        /// Same as CourseHasAnyOpenSpace but limited to entries starting today or later.
        /// </summary>
        public static bool CourseHasAnyOpenSpaceInFuture(this tblKursTimelineMainEntry value)
        {
            bool toReturn = false;
            foreach (var obj in value.KursTimeLine.Where(x=>x.StartTime>=DateTime.Today))
            {
                if (HasOpenSpace(obj))
                {
                    toReturn = true;
                    break;
                }
            }
            return toReturn;
        }
        /// <summary>
        /// Keeps the collection's order; the result is an empty list, never null, when nothing has
        /// space.
        /// </summary>
        public static List<tblKursTimeline> GetDatesWithFreeSpace(this tblKursTimelineMainEntry value)
        {
            List<tblKursTimeline> toReturn = new List<tblKursTimeline>();
            foreach (var obj in value.KursTimeLine)
            {
                if (HasOpenSpace(obj))
                {
                    toReturn.Add(obj);
                }
            }
            return toReturn;
        }
        public static List<tblKursTimeline> GetDatesWithFreeSpaceInFuture(this tblKursTimelineMainEntry value)
        {
            List<tblKursTimeline> toReturn = new List<tblKursTimeline>();
            foreach (var obj in value.KursTimeLine.Where(x=>x.StartTime>=DateTime.Today))
            {
                if (HasOpenSpace(obj))
                {
                    toReturn.Add(obj);
                }
            }
            return toReturn;
        }
        /// <summary>
        /// Orders ascending after filtering, so the first match is the earliest date with space.
        /// Null means no date from today on has space.
        /// </summary>
        public static DateTime? GetNextFreeDate(this tblKursTimelineMainEntry value)
        {
            foreach (var obj in value.KursTimeLine.Where(x => x.StartTime >= DateTime.Today).OrderBy(x=>x.StartTime))
            {
                if (HasOpenSpace(obj))
                {
                    return obj.StartTime;
                }
            }
            return null;
        }
        /// <summary>
        /// Recalculates first and then reloads from XpoDefault.Session, not from value.Session,
        /// before the object goes into KursMaintimelineTempDataStorage.
        /// </summary>
        public static tblKursTimelineMainEntry UpdateTimelineComplete(this tblKursTimelineMainEntry value)
        {
            value.updateCalculatedFields();
            DevExpress.Xpo.XpoDefault.Session.Reload(value);
            KursMaintimelineTempDataStorage.UpdateTimelineDataToDictionarys(value);
            return value;
        }
        /// <summary>
        /// Start and end are captured before the recalculation so they can be compared with the
        /// refreshed values afterwards.
        /// </summary>
        public static tblKursTimelineMainEntry UpdateTimelineCompleteWithStartEndEndCheckUp(this tblKursTimelineMainEntry value)
        {
            DateTime oldStarttime = value.StartTime;
            DateTime oldEndtime = value.EndTime;
            value.updateCalculatedFields();
            DevExpress.Xpo.XpoDefault.Session.Reload(value);
            KursMaintimelineTempDataStorage.UpdateTimelineDataToDictionarys(value);
            bool saveObj = false;
            // The persistent copies are written and saved only when a value actually moved, so an
            // unchanged course is not saved again.
            if(oldStarttime!=value.StartTime)
            {
                value.StartTimePersistent = value.StartTime;
                saveObj=true;
            }
            if (oldEndtime != value.EndTime)
            {
                value.EndTimePersistent = value.EndTime;
                saveObj = true;
            }
            if (saveObj) value.Save();
            return value;
        }
        /// <summary>
        /// The checks run in order: already split, then pool not configured, then any entry lacking
        /// a grouping marker. Each check returns before anything is written.
        /// </summary>
        public static SplitResult SplitUpCoursesByDefienedSegments(this tblKursTimelineMainEntry courseToSplit)
        {
            // The parent's SplitGuidID is set to its own GuidKursID, so a second call on the same
            // course stops here.
            if (courseToSplit.SplitMarkerForSegmentedCourses == SplitStatusCourse.SplitCourse && courseToSplit.SplitGuidID!=Guid.Empty)
                return SplitResult.CourseAlreadyProcessed;
            if (string.IsNullOrEmpty(courseToSplit.KursIDReftblKursPool.InnerSeperator) || !courseToSplit.KursIDReftblKursPool.HasInnerSeparator)
                return SplitResult.CourseNotConfigured;

            foreach(var element in courseToSplit.KursTimeLine)
            {
                if(string.IsNullOrEmpty(element.InnerGroupingMarker))
                    return SplitResult.CourseNotConfigured;
            }

            // The parent is marked and saved before any subcourse exists, so if a later step
            // throws, a rerun returns CourseAlreadyProcessed.
            courseToSplit.SplitMarkerForSegmentedCourses = SplitStatusCourse.SplitCourse;
            courseToSplit.SplitGuidID = courseToSplit.GuidKursID;
            courseToSplit.Save();
            // Each separator from the pool's InnerSeperator string produces at most one subcourse.
            var separators = HelperClassStreamHelper.convertToList(courseToSplit.KursIDReftblKursPool.InnerSeperator);
            List<int> newCourses = new List<int>();
            List<string> groupingIdentifiersUsed = new List<string>();
            foreach (tblKursTimeline ktl in courseToSplit.KursTimeLine)
            {
                groupingIdentifiersUsed.Add(ktl.InnerGroupingMarker);
            }

            foreach (var separator in separators)
            {
                // A separator that no timeline entry uses produces no subcourse. For separators A,
                // B, C where entries carry only A and C, two subcourses are made.
                if(groupingIdentifiersUsed.Contains(separator))
                {
                    // The copy gets the separator appended to its name, number and displayed name.
                    // It is then hidden from the web and made unbookable.
                    var newKurs = dbMaps.tblKursTimelineMainWriteNew(courseToSplit, courseToSplit.Session, courseToSplit.Session, true);
                    newKurs.Kursname = newKurs.Kursname + " - " + separator;
                    newKurs.Kursnummer = newKurs.Kursnummer + " - " + separator;
                    newKurs.DisplayedKursName = newKurs.DisplayedKursName + " - " + separator;
                    newKurs.SplitMarkerForSegmentedCourses=SplitStatusCourse.Subcourse;
                    newKurs.IsWebPublished = false;
                    newKurs.isNotBookable = true;
                    newKurs.Save();

                    // Loops over a list copy of the parent's timeline rather than the live
                    // collection while new rows are being saved.
                    List<tblKursTimeline> timeline = new List<tblKursTimeline>(courseToSplit.KursTimeLine);
                    foreach(tblKursTimeline kursElementInGroup in timeline.Where(x => x.InnerGroupingMarker == separator))
                    {
                        var newKursTimeline = dbMaps.tblKursTimelineWriteNew(kursElementInGroup, kursElementInGroup.Session, kursElementInGroup.Session, true);
                        newKursTimeline.Kursnummer = newKurs.Kursnummer;
                        newKursTimeline.GuidKursID = newKurs;
                        newKursTimeline.Kursname = newKurs.Kursname;
                        newKursTimeline.DisplayedKursName = newKurs.DisplayedKursName;
                        // The original and its copy end up with the same RepGuidFromSplittTimeLine
                        // (the original's repGuid), while the copy gets a fresh repGuid of its
                        // own.
                        newKursTimeline.RepGuidFromSplittTimeLine = kursElementInGroup.repGuid;
                        newKursTimeline.repGuid = HelperClassStreamHelper.getGuid();
                        newKursTimeline.Save();
                        kursElementInGroup.RepGuidFromSplittTimeLine = kursElementInGroup.repGuid;
                        kursElementInGroup.Save();

                        // Reloaded so the copy includes rows already in the store. Only rows
                        // flagged as team lead or participant are copied onto the new date.
                        kursElementInGroup.TeilnehmerDesKurses.Reload();
                        List<tblNMKurseTeilnehmer> participant = new List<tblNMKurseTeilnehmer>(kursElementInGroup.TeilnehmerDesKurses.Where(x => x.Teamleiter || x.Teilnehmer));
                        foreach (tblNMKurseTeilnehmer kursteilnehmer in participant)
                        {
                            if(!newCourses.Contains(kursteilnehmer.RefIDtblTeilnehmer.TNID))
                                newCourses.Add(kursteilnehmer.RefIDtblTeilnehmer.TNID);
                            tblNMKurseTeilnehmer NMzuKurs = dbMaps.tblNMTeilnehmerTermineWriteNew(kursteilnehmer, kursteilnehmer.Session, kursteilnehmer.Session, true);
                            NMzuKurs.RefIDtblKursTimeline = newKursTimeline;
                            NMzuKurs.repGuid = HelperClassStreamHelper.getGuid();
                            NMzuKurs.Save();
                        }
                    }

                    // Stored only after all dates were attached, so the persistent start and end
                    // reflect the subcourse's own date range.
                    newKurs.EndTimePersistent= newKurs.EndTime;
                    newKurs.StartTimePersistent = newKurs.StartTime;
                    newKurs.Save();

                    // Each non-expired tariff of the parent is copied to the subcourse, with its
                    // validity narrowed to the subcourse's start and end.
                    var tarife = new XPQuery<tblTarifeTeilnehmer>(courseToSplit.Session);
                    var elementToUpdate= tarife.Where(c => c.GuidIDFromCourse == courseToSplit && c.Expired == false);
                    foreach(var tarif in elementToUpdate)
                    {
                        var tariftemp = dbMaps.tblTarifeTeilnehmerWriteNewCopy(tarif, tarif.Session, tarif.Session, true);
                        tariftemp.GuidIDFromCourse = newKurs;
                        tariftemp.FromDate = newKurs.StartTime;
                        tariftemp.ToDate = newKurs.EndTime;
                        tariftemp.repGuid = HelperClassStreamHelper.getGuid();
                        tariftemp.Save();
                    }
                }
            }

            // Success is returned even when no separator matched and no subcourse was created.
            return SplitResult.Success;
        }
        /// <summary>
        /// Does nothing unless the tariff's course is a split parent. The tariff itself is returned
        /// unchanged in every case.
        /// </summary>
        public static tblTarifeTeilnehmer SynchronizeBookingToSplitCourse(this tblTarifeTeilnehmer value)
        {
            if (value.GuidIDFromCourse == null) return value;
            if(value.GuidIDFromCourse.SplitMarkerForSegmentedCourses!=SplitStatusCourse.SplitCourse) return value;

            //find child-courses of this timetap
            var kurs = new XPQuery<tblKursTimelineMainEntry>(value.Session);
            // SplitGuidID equal to the parent's GuidKursID and a marker that is neither
            // NotConfigured nor SplitCourse select the subcourses, excluding the parent itself.
            var matchingCourses = kurs.Where(c => c.SplitGuidID == value.GuidIDFromCourse.GuidKursID && c.SplitMarkerForSegmentedCourses!=SplitStatusCourse.NotConfigured && c.SplitMarkerForSegmentedCourses != SplitStatusCourse.SplitCourse);
            foreach(var matchingElement in matchingCourses)
            {
                //book to all timeslots of the subcourse
                List<tblKursTimeline> timeTable = new List<tblKursTimeline>(matchingElement.KursTimeLine);
                foreach (var timeTableEntry in timeTable)
                {
                    // Reloaded so the template lookup below sees rows saved by other code.
                    timeTableEntry.TeilnehmerDesKurses.Reload();
                    // The first existing participant row is used as the copy template. If the date
                    // has none, a row for this participant is created instead.
                    var element = timeTableEntry.TeilnehmerDesKurses.Where(x => x.Teilnehmer).FirstOrDefault();
                    if (element==null)
                    {
                        element = new tblNMKurseTeilnehmer(value.Session);
                        element.Teilnehmer = true;
                        element.RefIDtblKursTimeline = timeTableEntry;
                        element.RefIDtblTeilnehmer = value.RefToTeilnehmer;
                        element.BookingDate = DateTime.Today;
                        element.GuidIDKurs = timeTableEntry.GuidKursID.GuidKursID;
                        element.Save();
                        continue;
                    }

                    // The copy is reassigned to the booking's participant with attendance cleared.
                    // This runs once per date that already had participant rows.
                    var NMzuKurs = dbMaps.tblNMTeilnehmerTermineWriteNew(element, element.Session, element.Session, true);
                    NMzuKurs.RefIDtblTeilnehmer = value.RefToTeilnehmer;
                    NMzuKurs.Anwesend = false;
                    NMzuKurs.repGuid = HelperClassStreamHelper.getGuid();
                    NMzuKurs.Save();
                }

                //add the childtarif to the course
                var tarife = new XPQuery<tblTarifeTeilnehmer>(matchingElement.Session);
                // Only this participant's non-expired tariffs on the parent are copied, each
                // narrowed to the subcourse's date range.
                var elementToUpdate = tarife.Where(c => c.GuidIDFromCourse == value.GuidIDFromCourse && c.Expired == false && c.RefToTeilnehmer.TNID == value.RefToTeilnehmer.TNID);
                foreach (var tarif in elementToUpdate)
                {
                    var tariftemp = dbMaps.tblTarifeTeilnehmerWriteNewCopy(tarif, tarif.Session, tarif.Session, true);
                    tariftemp.GuidIDFromCourse = matchingElement;
                    tariftemp.FromDate = matchingElement.StartTime;
                    tariftemp.ToDate = matchingElement.EndTime;
                    tariftemp.repGuid = HelperClassStreamHelper.getGuid();
                    tariftemp.RefToTeilnehmer = value.RefToTeilnehmer;
                    tariftemp.Save();
                }
            }

            return value;
        }
        /// <summary>
        /// Mirrors the booking sync for a cancellation, matching rows by the participant's TNID on
        /// every date of every subcourse.
        /// </summary>
        public static tblTarifeTeilnehmer SynchronizeStornoToSplitCourse(this tblTarifeTeilnehmer value)
        {
            if (value.GuidIDFromCourse == null) return value;
            if (value.GuidIDFromCourse.SplitMarkerForSegmentedCourses != SplitStatusCourse.SplitCourse) return value;

            //find child-courses of this timetap
            var kurs = new XPQuery<tblKursTimelineMainEntry>(value.Session);
            var matchingCourses = kurs.Where(c => c.SplitGuidID == value.GuidIDFromCourse.GuidKursID && c.SplitMarkerForSegmentedCourses != SplitStatusCourse.NotConfigured && c.SplitMarkerForSegmentedCourses != SplitStatusCourse.SplitCourse);
            // Rows are gathered across all subcourses and deleted in one call after the loop, once
            // the tariffs have been expired.
            List<tblNMKurseTeilnehmer> bookingsToDelete = new List<tblNMKurseTeilnehmer>();
            foreach (var matchingElement in matchingCourses)
            {
                //collect the bookings of this participant in all timeslots of the subcourse
                List<tblKursTimeline> timeTable = new List<tblKursTimeline>(matchingElement.KursTimeLine);
                foreach (var timeTableEntry in timeTable)
                {
                    timeTableEntry.TeilnehmerDesKurses.Reload();
                    // Only rows flagged Teilnehmer are removed; rows marked only as team lead
                    // stay.
                    var participantsFromThisCourse= timeTableEntry.TeilnehmerDesKurses.Where(x => x.Teilnehmer && x.RefIDtblTeilnehmer.TNID == value.RefToTeilnehmer.TNID);
                    bookingsToDelete.AddRange(participantsFromThisCourse.ToList());
                }

                //expire the childtarif of the subcourse
                var tarife = new XPQuery<tblTarifeTeilnehmer>(matchingElement.Session);
                // Tariffs are matched by the subcourse's GuidKursID, so only the copies made for
                // this subcourse are affected, not the parent's own tariff.
                var elementToUpdate = tarife.Where(c => c.GuidIDFromCourse.GuidKursID == matchingElement.GuidKursID && c.Expired == false && c.RefToTeilnehmer.TNID == value.RefToTeilnehmer.TNID);
                foreach (var tarif in elementToUpdate)
                {
                    tarif.Expired = true;
                    // The tariff is marked expired and given a cancellation note instead of being
                    // deleted.
                    tarif.Buchungsvermerk += " - Storno (Splittkurs)";
                    tarif.Save();
                }
            }

            value.Session.Delete(bookingsToDelete);

            return value;
        }
        /// <summary>
        /// SplitUpCoursesByDefienedSegments reports its outcome with these values, and only Success
        /// means the parent was marked.
        /// </summary>
        public enum SplitResult
        {
            Success = 0,
            CourseAlreadyProcessed=1,
            CourseNotConfigured=2
        }
    }
}
