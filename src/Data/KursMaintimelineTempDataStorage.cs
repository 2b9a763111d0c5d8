/*
 * Caches five integer values per course, keyed by the course Guid, in five static dictionaries
 * shared across the whole process. The two Add overloads store a course's values only where its
 * key is absent, so the first values stored for a course stay until
 * UpdateTimelineDataToDictionarys overwrites them or ClearDictionarys empties everything. Each
 * dictionary is checked separately, so a key present in one dictionary and missing from another is
 * filled in only where it is missing.
 */
using System;
using System.Collections.Generic;

namespace K3Daten.Data {
    public class KursMaintimelineTempDataStorage {

        /// <summary>
        /// Each dictionary maps a course Guid to one value, and the methods below write all five
        /// under the same key.
        /// </summary>
        public static Dictionary<Guid, int> ParticipantsInCourse = new Dictionary<Guid, int>();
        public static Dictionary<Guid, int> ParticipantsInCourseFromToday = new Dictionary<Guid, int>();
        public static Dictionary<Guid, int> WaitingslistInCourse = new Dictionary<Guid, int>();
        public static Dictionary<Guid, int> NachholerlistInCourse = new Dictionary<Guid, int>();
        public static Dictionary<Guid, int> ParticipantsPlusNachholerlistInCourse = new Dictionary<Guid, int>();

        /// <summary>
        /// p1 to p5 go, in order, to the five dictionaries as declared above. If the Guid is
        /// already cached, the stored values are kept and the new arguments are ignored, even when
        /// they differ.
        /// </summary>
        public static void AddTimelineDataToDictionarys(Guid main, int p1, int p2, int p3, int p4, int p5) {
            if (!ParticipantsInCourse.ContainsKey(main))
                ParticipantsInCourse.Add(main, p1);
            if (!ParticipantsInCourseFromToday.ContainsKey(main))
                ParticipantsInCourseFromToday.Add(main, p2);
            if (!WaitingslistInCourse.ContainsKey(main))
                WaitingslistInCourse.Add(main, p3);
            if (!NachholerlistInCourse.ContainsKey(main))
                NachholerlistInCourse.Add(main, p4);
            if (!ParticipantsPlusNachholerlistInCourse.ContainsKey(main))
                ParticipantsPlusNachholerlistInCourse.Add(main, p5);
        }

        /// <summary>
        /// Follows the same insert-if-missing rule as the Guid overload, taking the key from
        /// GuidKursID and the five values from the entry's max fields.
        /// </summary>
        public static void AddTimelineDataToDictionarys(tblKursTimelineMainEntry main) {
            if (!ParticipantsInCourse.ContainsKey(main.GuidKursID))
                ParticipantsInCourse.Add(main.GuidKursID, main.maxParticipantsInCourse);
            if (!ParticipantsInCourseFromToday.ContainsKey(main.GuidKursID))
                ParticipantsInCourseFromToday.Add(main.GuidKursID, main.maxParticipantsInCourseFromTodayOn);
            if (!WaitingslistInCourse.ContainsKey(main.GuidKursID))
                WaitingslistInCourse.Add(main.GuidKursID, main.maxWaitingListCandidatesInCourse);
            if (!NachholerlistInCourse.ContainsKey(main.GuidKursID))
                NachholerlistInCourse.Add(main.GuidKursID, main.maxNachholerInCourse);
            if (!ParticipantsPlusNachholerlistInCourse.ContainsKey(main.GuidKursID))
                ParticipantsPlusNachholerlistInCourse.Add(main.GuidKursID, main.maxParticipantsPlusNachholerInCourse);
        }

        /// <summary>
        /// Inserts a missing key or overwrites an existing one in each dictionary, so changed entry
        /// values replace earlier cached ones; the Add overloads would keep the stale values.
        /// </summary>
        public static void UpdateTimelineDataToDictionarys(tblKursTimelineMainEntry main) {
            if (!ParticipantsInCourse.ContainsKey(main.GuidKursID))
                ParticipantsInCourse.Add(main.GuidKursID, main.maxParticipantsInCourse);
            else
                ParticipantsInCourse[main.GuidKursID] = main.maxParticipantsInCourse;

            if (!ParticipantsInCourseFromToday.ContainsKey(main.GuidKursID))
                ParticipantsInCourseFromToday.Add(main.GuidKursID, main.maxParticipantsInCourseFromTodayOn);
            else
                ParticipantsInCourseFromToday[main.GuidKursID] = main.maxParticipantsInCourseFromTodayOn;

            if (!WaitingslistInCourse.ContainsKey(main.GuidKursID))
                WaitingslistInCourse.Add(main.GuidKursID, main.maxWaitingListCandidatesInCourse);
            else
                WaitingslistInCourse[main.GuidKursID] = main.maxWaitingListCandidatesInCourse;

            if (!NachholerlistInCourse.ContainsKey(main.GuidKursID))
                NachholerlistInCourse.Add(main.GuidKursID, main.maxNachholerInCourse);
            else
                NachholerlistInCourse[main.GuidKursID] = main.maxNachholerInCourse;

            if (!ParticipantsPlusNachholerlistInCourse.ContainsKey(main.GuidKursID))
                ParticipantsPlusNachholerlistInCourse.Add(main.GuidKursID, main.maxParticipantsPlusNachholerInCourse);
            else
                ParticipantsPlusNachholerlistInCourse[main.GuidKursID] = main.maxParticipantsPlusNachholerInCourse;
        }

        /// <summary>
        /// After this runs, the Add overloads store fresh values again for any course.
        /// </summary>
        public static void ClearDictionarys() {
            ParticipantsInCourse.Clear();
            ParticipantsInCourseFromToday.Clear();
            WaitingslistInCourse.Clear();
            NachholerlistInCourse.Clear();
            ParticipantsPlusNachholerlistInCourse.Clear();
        }
    }
}
