/*
 * Tests the in-memory store centralTempDataStore, the static per-course counters of
 * KursMaintimelineTempDataStorage, splitting courses into segment sub-courses, free-space checks
 * and fee settlement through procHelper. Data is created with the Plan helpers on the test
 * session. Results that must be persisted are read back through a new session from Fresh. NewStore
 * replaces the singleton store, so each test loads only what it needs, and tests that change
 * global settings or store flags restore them in finally. The fee tests share FeeCase, and every
 * expected amount is derived from its rates and its 90-minute date.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Xpo;
using DevExpress.XtraSplashScreen;
using K3Daten;
using K3Daten.Data;
using Xunit;

namespace K3DBALHelper.Tests
{
    public class StoreTests : DatabaseTest
    {
        public StoreTests(TestEnvironment e) : base(e) { }

        /// <summary>
        /// A new session reads what was saved, not the objects already held by the test session.
        /// </summary>
        private static Session Fresh() => globaleWerte.Instance().dbConnect.GetNewSession();

        /// <summary>The store as after a program start on this test's default session.</summary>
        private static centralTempDataStore NewStore()
        {
            // Disposing first makes Instance return a new store, as the start-up test checks with
            // NotSame. The old store's lists are emptied.
            centralTempDataStore.Instance().Dispose();
            return centralTempDataStore.Instance();
        }

        /// <summary>
        /// Books count new persons on the date and applies set to each booking before it is saved.
        /// </summary>
        private void Participants(tblKursTimeline date, int count, Action<tblNMKurseTeilnehmer> set = null)
        {
            for (int i = 0; i < count; i++)
                Plan.Book(Session, Plan.Person(Session, Plan.Name("TN")), date, set);
        }

        /// <summary>A course in segments "Teil A" (two dates) and "Teil B" (one date) with a participant booked and contracted.</summary>
        private tblKursTimelineMainEntry SegmentedCourse(out tblTeilnehmer tn)
        {
            // The static field list is loaded only while it is empty, so repeated calls reuse it.
            if (centralTempDataStore.fieldsList.Count == 0)
                centralTempDataStore.loadFieldList();
            var pool = Plan.Pool(Session);
            // The pool names the two segments, and each date is marked with one of them so the
            // split can group the dates.
            pool.InnerSeperator = "Teil A;Teil B";
            pool.HasInnerSeparator = true;
            pool.Save();
            // Three weekly Monday dates of 90 minutes, marked A, A and B in start order.
            var course = Plan.Course(Session, pool, Plan.Room(Session), buchungsStatus.feststehend, 90, Plan.Monday(), Plan.Monday(2), Plan.Monday(3));
            course.Kursname = "Yoga";
            course.Save();
            var dates = course.KursTimeLine.OrderBy(d => d.StartTime).ToList();
            string[] markers = { "Teil A", "Teil A", "Teil B" };
            for (int i = 0; i < 3; i++)
            {
                dates[i].InnerGroupingMarker = markers[i];
                dates[i].Save();
            }
            // One participant is booked on every date and given a contract for the whole course.
            tn = Plan.Person(Session, "Teilnehmer");
            foreach (var d in dates)
                Plan.Book(Session, tn, d);
            Contract(tn, course);
            return course;
        }

        /// <summary>
        /// Creates a new tariff on every call. The contract covers the course from start to end and
        /// gets its own repGuid.
        /// </summary>
        private tblTarifeTeilnehmer Contract(tblTeilnehmer tn, tblKursTimelineMainEntry course)
        {
            var tarif = new tblMitgliedschaft(Session) { Description = "Kurs" };
            tarif.Save();
            var c = new tblTarifeTeilnehmer(Session) { RefToTeilnehmer = tn, RefIDToTarif = tarif, GuidIDFromCourse = course, FromDate = course.StartTime, ToDate = course.EndTime, repGuid = Plan.Name("rc") };
            c.Save();
            return c;
        }

        [Fact]
        public void A_course_is_split_into_one_sub_course_per_segment_with_dates_bookings_and_contracts()
        {
            var course = SegmentedCourse(out tblTeilnehmer tn);
            var dates = course.KursTimeLine.OrderBy(d => d.StartTime).ToList();

            Assert.Equal(TimeLineExtensions.SplitResult.Success, course.SplitUpCoursesByDefienedSegments());

            var s = Fresh();
            // Sub-courses point back through SplitGuidID but have their own GUID. Sorting by
            // Kursnummer puts "Teil A" before "Teil B".
            var subs = new XPQuery<tblKursTimelineMainEntry>(s).Where(c => c.SplitGuidID == course.GuidKursID && c.GuidKursID != course.GuidKursID).ToList().OrderBy(c => c.Kursnummer).ToList();
            Assert.Equal(new[] { course.Kursnummer + " - Teil A", course.Kursnummer + " - Teil B" }, subs.Select(c => c.Kursnummer));
            Assert.All(subs, c => Assert.True(c.SplitMarkerForSegmentedCourses == SplitStatusCourse.Subcourse && c.isNotBookable && !c.IsWebPublished));
            // Teil A gets the two A dates and Teil B the one B date.
            Assert.Equal(new[] { 2, 1 }, subs.Select(c => c.KursTimeLine.Count));
            // Every sub-course date holds exactly one booking of the original participant.
            Assert.All(subs, c => Assert.All(c.KursTimeLine, d => Assert.Single(d.TeilnehmerDesKurses, b => b.RefIDtblTeilnehmer.TNID == tn.TNID)));
            var contracts = new XPQuery<tblTarifeTeilnehmer>(s).Where(c => c.RefToTeilnehmer.TNID == tn.TNID).ToList();
            // The original contract plus one copy per sub-course gives 3. The Teil B copy starts
            // at the third date.
            Assert.Equal(3, contracts.Count);
            Assert.Equal(dates[2].StartTime, contracts.Single(c => c.GuidIDFromCourse.GuidKursID == subs[1].GuidKursID).FromDate);
            // The original course is then flagged SplitCourse.
            Assert.Equal(SplitStatusCourse.SplitCourse, s.GetObjectByKey<tblKursTimelineMainEntry>(course.GuidKursID).SplitMarkerForSegmentedCourses);
        }

        [Fact]
        public void An_unconfigured_or_already_split_course_is_left_as_it_is()
        {
            // Three cases: a course without segments, a segmented course with one date unmarked,
            // and one already flagged SplitCourse that points to itself.
            var plain = Plan.Course(Session, buchungsStatus.feststehend, Plan.Monday());
            var unmarked = SegmentedCourse(out _);
            var date = unmarked.KursTimeLine.First();
            date.InnerGroupingMarker = null;
            date.Save();
            var done = SegmentedCourse(out _);
            done.SplitMarkerForSegmentedCourses = SplitStatusCourse.SplitCourse;
            done.SplitGuidID = done.GuidKursID;
            done.Save();

            Assert.Equal(TimeLineExtensions.SplitResult.CourseNotConfigured, plain.SplitUpCoursesByDefienedSegments());
            Assert.Equal(TimeLineExtensions.SplitResult.CourseNotConfigured, unmarked.SplitUpCoursesByDefienedSegments());
            Assert.Equal(TimeLineExtensions.SplitResult.CourseAlreadyProcessed, done.SplitUpCoursesByDefienedSegments());
            // The unmarked course gets NotConfigured stored, and no sub-courses are created for
            // the course already done.
            Assert.Equal(SplitStatusCourse.NotConfigured, Fresh().GetObjectByKey<tblKursTimelineMainEntry>(unmarked.GuidKursID).SplitMarkerForSegmentedCourses);
            Assert.Empty(new XPQuery<tblKursTimelineMainEntry>(Fresh()).Where(c => c.SplitGuidID == done.GuidKursID && c.GuidKursID != done.GuidKursID));
        }

        [Fact]
        public void A_booking_and_its_cancellation_on_a_split_course_reach_its_sub_courses()
        {
            var course = SegmentedCourse(out _);
            course.SplitUpCoursesByDefienedSegments();
            var newcomer = Plan.Person(Session, "Neu");
            var contract = Contract(newcomer, course);

            // The new contract reaches every sub-course date: three bookings on three distinct
            // dates and two contract copies.
            contract.SynchronizeBookingToSplitCourse();

            // Bookings of the newcomer whose course is a sub-course.
            Func<List<tblNMKurseTeilnehmer>> onSubs = () => Plan.Rows(newcomer).Where(b => b.RefIDtblKursTimeline.GuidKursID.SplitMarkerForSegmentedCourses == SplitStatusCourse.Subcourse).ToList();
            Assert.Equal(3, onSubs().Count);
            Assert.Equal(3, onSubs().Select(b => b.RefIDtblKursTimeline.AutoIDKursDates).Distinct().Count());
            var copies = new XPQuery<tblTarifeTeilnehmer>(Fresh()).Where(c => c.RefToTeilnehmer.TNID == newcomer.TNID && c.AutoIDNMTeilnehmerTarife != contract.AutoIDNMTeilnehmerTarife).ToList();
            // The copies start at the first date of Teil A and at the only date of Teil B.
            Assert.Equal(new[] { Plan.Monday(), Plan.Monday(3) }, copies.Select(c => c.FromDate).OrderBy(d => d));

            // The cancellation removes the sub-course bookings and marks the copies expired with a
            // cancellation note.
            contract.SynchronizeStornoToSplitCourse();

            Assert.Empty(onSubs());
            Assert.All(new XPQuery<tblTarifeTeilnehmer>(Fresh()).Where(c => c.RefToTeilnehmer.TNID == newcomer.TNID && c.AutoIDNMTeilnehmerTarife != contract.AutoIDNMTeilnehmerTarife).ToList(),
                c => Assert.True(c.Expired && c.Buchungsvermerk.EndsWith(" - Storno (Splittkurs)")));
        }

        [Fact]
        public void The_booked_out_courses_of_pools_split_when_filled_are_listed_for_splitting()
        {
            var pool = Plan.Pool(Session);
            // A pool set to split when filled, and a course in status Ausgebucht, are expected to
            // land in splitList.
            pool.OnCourseFilled = 1;
            pool.Save();
            var course = Plan.Course(Session, pool, Plan.Room(Session), buchungsStatus.Ausgebucht, 90, Plan.Monday());
            var store = NewStore();

            store.getKurseZumSplitten();

            Assert.Contains(store.splitList, c => c.GuidKursID == course.GuidKursID);
        }

        [Fact]
        public void A_date_added_after_the_last_one_moves_the_stored_course_end()
        {
            var course = Plan.Course(Session, buchungsStatus.feststehend, Plan.Monday(), Plan.Monday(2));
            // The end is the last date plus the 90-minute duration.
            Assert.Equal(Plan.Monday(2).AddMinutes(90), course.EndTime);
            // A third date, two hours long, is added after the last one; only the update below
            // reads it.
            new tblKursTimeline(Session) { GuidKursID = course, KursIDReftblKursPool = course.KursIDReftblKursPool, StartTime = Plan.Monday(3), EndTime = Plan.Monday(3).AddHours(2) }.Save();

            course.UpdateTimelineCompleteWithStartEndEndCheckUp();

            var stored = Fresh().GetObjectByKey<tblKursTimelineMainEntry>(course.GuidKursID);
            // The stored end moves to Monday(3) plus 2 hours while the start stays. Units and last
            // date now count the new date.
            Assert.Equal(Plan.Monday(3).AddHours(2), stored.EndTimePersistent);
            Assert.Equal(Plan.Monday(), stored.StartTimePersistent);
            Assert.Equal(3, HelperClassStreamHelper.getRealAnzahlKursEinheiten(stored, stored.Session));
            Assert.Equal(Plan.Monday(3), HelperClassStreamHelper.getRealLastDateTimeline(stored, stored.Session));
        }

        [Fact]
        public void The_cached_counts_of_a_course_are_refreshed_only_by_the_update()
        {
            var course = Plan.Course(Session, buchungsStatus.feststehend, Plan.Monday());
            Participants(course.KursTimeLine[0], 1);
            // Takes a snapshot of the counts with one participant. Two more bookings follow, one
            // of them on the waiting list.
            KursMaintimelineTempDataStorage.AddTimelineDataToDictionarys(course);
            Participants(course.KursTimeLine[0], 1);
            Participants(course.KursTimeLine[0], 1, b => b.WarteListe = true);

            // updateCalculatedFields followed by a new snapshot still reports 1 participant.
            course.updateCalculatedFields();
            KursMaintimelineTempDataStorage.AddTimelineDataToDictionarys(course);
            Assert.Equal(1, KursMaintimelineTempDataStorage.ParticipantsInCourse[course.GuidKursID]);

            // Only UpdateTimelineComplete refreshes the counters: 2 participants and 1 waiting
            // entry, counted separately.
            course.UpdateTimelineComplete();
            Assert.Equal(2, KursMaintimelineTempDataStorage.ParticipantsInCourse[course.GuidKursID]);
            Assert.Equal(1, KursMaintimelineTempDataStorage.WaitingslistInCourse[course.GuidKursID]);
        }

        [Fact]
        public void Only_dates_below_the_limit_have_free_space_and_the_next_free_one_is_found()
        {
            // Limit 2 per date. Date 0 has 2 participants and is full. Date 1 has 1 participant
            // plus 1 waiting entry, which does not count, so it is free. Date 2 has 1 participant
            // plus 1 make-up, which counts, so it is full.
            var course = Plan.Course(Session, Plan.Pool(Session, max: 2), Plan.Room(Session), buchungsStatus.feststehend, 90, Plan.Monday(), Plan.Monday(2), Plan.Monday(3));
            var dates = course.KursTimeLine.OrderBy(d => d.StartTime).ToList();
            Participants(dates[0], 2);
            Participants(dates[1], 1);
            Participants(dates[1], 1, b => b.WarteListe = true);
            Participants(dates[2], 1);
            Participants(dates[2], 1, b => { b.Teilnehmer = false; b.Nachholer = true; });

            Assert.Equal(new[] { dates[1] }, course.GetDatesWithFreeSpace());
            Assert.Equal(dates[1].StartTime, course.GetNextFreeDate());
            Assert.True(course.CourseHasAnyOpenSpaceInFuture());
            // The full third date breaks any run of free dates from today.
            Assert.False(course.CourseHasConsecutiveOpenSpaceFromGivenStart(DateTime.Today));
        }

        [Fact]
        public void A_course_limit_of_its_own_overrides_the_template_and_past_dates_are_not_offered()
        {
            // Limit 2, with one date yesterday and one future date; 2 are booked on the future
            // date.
            var course = Plan.Course(Session, Plan.Pool(Session, max: 2), Plan.Room(Session), buchungsStatus.feststehend, 90, DateTime.Today.AddDays(-1).AddHours(10), Plan.Monday());
            var future = course.KursTimeLine.Single(d => d.StartTime > DateTime.Today);
            Participants(future, 2);
            // The course's own limit of 3 replaces the template's 2, so the future date has room
            // again.
            course.OverrideModeParticipants = true;
            course.MaxParticipantPersistent = 3;

            Assert.Equal(Plan.Monday(), course.GetNextFreeDate());
            Assert.Equal(new[] { future }, course.GetDatesWithFreeSpaceInFuture());
            // The unrestricted list also includes yesterday's date with no bookings.
            Assert.Equal(2, course.GetDatesWithFreeSpace().Count);

            // Back on the template limit, the future date is full. Only the past date has space,
            // so only CourseHasAnyOpenSpace stays true.
            course.OverrideModeParticipants = false;
            Assert.Null(course.GetNextFreeDate());
            Assert.False(course.CourseHasAnyOpenSpaceInFuture());
            Assert.True(course.CourseHasAnyOpenSpace());
        }

        [Fact]
        public void The_start_up_loads_active_courses_recent_dates_and_contacts_into_a_new_store()
        {
            int lookBack = globaleWerte.Instance().rueckblickendeTageTermine;
            try
            {
                // A 5-day look-back window; the original value is restored in finally.
                globaleWerte.Instance().rueckblickendeTageTermine = 5;
                var pool = Plan.Pool(Session);
                var room = Plan.Room(Session);
                // The active course has a date 10 days back, outside the window, and one on
                // Monday. The planned course is expected to be skipped.
                var active = Plan.Course(Session, pool, room, buchungsStatus.feststehend, 90, DateTime.Today.AddDays(-10).AddHours(9), Plan.Monday());
                var planned = Plan.Course(Session, pool, room, buchungsStatus.geplant, 90, Plan.Monday());
                var leader = Plan.Person(Session, "Leiterin", true);
                Plan.Lead(Session, leader, active.KursTimeLine.First(d => d.StartTime > DateTime.Today));
                var old = centralTempDataStore.Instance();
                // An entry in the old store's list shows that replacing the store empties it.
                old.AuslastungsList.Add(new auslastungsWrapper());

                var store = NewStore();
                // Loads dates, courses, participants, then leader names; the name lookup comes
                // last.
                store.xpKursTermineLoad();
                store.loadInitialCourses(null, true, false);
                store.xpTeilnehmerLoad();
                store.addCoursleaderNamesToDictionary();

                Assert.NotSame(old, store);
                Assert.Empty(old.AuslastungsList);
                Assert.Contains(store.courses, c => c.GuidKursID == active.GuidKursID);
                Assert.DoesNotContain(store.courses, c => c.GuidKursID == planned.GuidKursID);
                // Only the Monday date is loaded, because the date 10 days back lies beyond the
                // 5-day window.
                Assert.Equal(new[] { Plan.Monday() }, store.xpKursTermineIntern.Where(d => d.GuidKursID.GuidKursID == active.GuidKursID).Select(d => d.StartTime));
                Assert.Contains(store.xpTeilnehmerIntern, t => t.TNID == leader.TNID);
                // Leader names are stored per course GUID as surname, comma, first name.
                Assert.Equal("Leiterin, Eva", store.CourseleaderNamesByCourseGuid[active.GuidKursID]);
            }
            finally
            {
                globaleWerte.Instance().rueckblickendeTageTermine = lookBack;
            }
        }

        [Fact]
        public void A_second_load_appends_the_new_dates_and_the_dates_of_one_course_are_listed()
        {
            var store = NewStore();
            store.xpKursTermineLoad();
            var course = Plan.Course(Session, buchungsStatus.feststehend, Plan.Monday(), Plan.Monday(2));

            // The second load picks up dates created after the first.
            store.xpKursTermineLoad();

            Assert.Equal(2, store.xpKursTermineIntern.Count(d => d.GuidKursID.GuidKursID == course.GuidKursID));
            // anzTermineKalender is expected to equal the highest date id loaded.
            Assert.Equal(store.xpKursTermineIntern.Max(d => d.AutoIDKursDates), store.anzTermineKalender);
            Assert.Equal(new[] { Plan.Monday(), Plan.Monday(2) }, store.getTermineDesKurses(course.GuidKursID).Select(d => d.StartTime).OrderBy(d => d));
        }

        [Fact]
        public void Staff_planning_loads_the_leader_and_assistant_dates_of_the_look_back_window()
        {
            int lookBack = globaleWerte.Instance().rueckblickendeTageTermine;
            try
            {
                globaleWerte.Instance().rueckblickendeTageTermine = 5;
                // Dates 20 and 2 days ago, with a 5-day window.
                var course = Plan.Course(Session, buchungsStatus.feststehend, DateTime.Today.AddDays(-20).AddHours(10), DateTime.Today.AddDays(-2).AddHours(10));
                var dates = course.KursTimeLine.OrderBy(d => d.StartTime).ToList();
                var leader = Plan.Lead(Session, Plan.Person(Session, "Leiterin", true), dates[0]);
                var recent = Plan.Lead(Session, leader.RefIDtblTeilnehmer, dates[1]);
                var assistant = Plan.Book(Session, Plan.Person(Session, "Assistent"), dates[1], b => { b.Teilnehmer = false; b.Assistent = true; });
                var participant = Plan.Book(Session, Plan.Person(Session, "TN"), dates[1]);
                var store = NewStore();

                store.xpKursTermineLeiterLoadPersonalPlanung();

                var ids = new[] { leader, recent, assistant, participant }.Select(b => b.AutoIDNMKursTeilnehmer).ToList();
                // Only staff bookings on the recent date remain: the leader's second date and the
                // assistant. The old date is outside the window, and the plain participant is not
                // staff.
                Assert.Equal(new[] { recent.AutoIDNMKursTeilnehmer, assistant.AutoIDNMKursTeilnehmer }, store.xpKursTermineLeiterIntern.Select(b => b.AutoIDNMKursTeilnehmer).Where(ids.Contains).OrderBy(i => i));
            }
            finally
            {
                globaleWerte.Instance().rueckblickendeTageTermine = lookBack;
            }
        }

        [Fact]
        public void A_trainer_view_shows_the_trainers_courses_and_only_the_contacts_of_their_participants_groups()
        {
            // A random group index keeps these group members apart from other data. The stranger
            // gets an index one below it.
            int group = new Random().Next(100000, int.MaxValue);
            var trainer = Plan.Person(Session, "Trainer", true);
            var course = Plan.Course(Session, buchungsStatus.feststehend, Plan.Monday());
            Plan.Lead(Session, trainer, course.KursTimeLine[0]);
            var member = Plan.Person(Session, "Mitglied");
            member.GroupIndex = group;
            member.Save();
            Plan.Book(Session, member, course.KursTimeLine[0]);
            var relative = Plan.Person(Session, "Angehoerige");
            relative.GroupIndex = group;
            relative.Save();
            var stranger = Plan.Person(Session, "Fremd");
            stranger.GroupIndex = group - 1;
            stranger.Save();
            try
            {
                var store = NewStore();
                store.xpTeilnehmerLoad();

                // The trainer view keeps the trainer's course GUIDs. Visible participants may
                // include the trainer and persons sharing a participant's group index, but not
                // other groups.
                store.handleTrainerSichten(new List<int> { trainer.TNID }, true, true);

                Assert.Equal(new[] { course.GuidKursID }, store.TrainerGuidKurse);
                var visible = store.xpTeilnehmerIntern.Select(t => t.TNID).ToList();
                Assert.Subset(new HashSet<int>(visible), new HashSet<int> { trainer.TNID, member.TNID, relative.TNID });
                Assert.DoesNotContain(stranger.TNID, visible);
            }
            finally
            {
                // Replaces the filtered store so later tests start unrestricted.
                NewStore();
            }
        }

        [Fact]
        public void Coordinators_get_the_dates_of_their_region_and_debtor_numbers_are_mapped_to_contacts()
        {
            string region = Plan.Name("Region");
            var pool = Plan.Pool(Session);
            var course = Plan.Course(Session, pool, Plan.Room(Session), buchungsStatus.feststehend, 90, Plan.Monday(), Plan.Monday(2));
            var dates = course.KursTimeLine.OrderBy(d => d.StartTime).ToList();
            // Both dates belong to the test region. The first is feststehend and the second
            // abgesagt, which is expected to be left out.
            dates.ForEach(d => { d.GebietsZuordnung = "Nord;" + region; d.Status = d.StartTime == Plan.Monday() ? buchungsStatus.feststehend : buchungsStatus.abgesagt; d.Save(); });
            var debtor = Plan.Person(Session, "Debitor");
            new tblDebitorenKreditorenManagement(Session) { RefTotblTeilnehmerDeKr = debtor, Debitorennummer1 = "D-4711" }.Save();
            try
            {
                var store = NewStore();

                store.loadKurskoordinatoren(new List<string> { region });
                store.loadDebitoren(Session);

                Assert.Equal(new[] { dates[0].AutoIDKursDates }, store.xpKursKoordinatoren.Select(d => d.AutoIDKursDates));
                Assert.Equal(new[] { course.GuidKursID }, store.kursKoordinatorenKurse);
                // The debtor dictionary is keyed by person and holds the first debtor number.
                Assert.Equal("D-4711", store.DebitorenDictionary.Single(d => d.Key.TNID == debtor.TNID).Value);
            }
            finally
            {
                NewStore();
            }
        }

        [Fact]
        public void Utilisation_counts_booked_participants_per_date_and_keeps_the_peak_per_course()
        {
            var course = Plan.Course(Session, Plan.Pool(Session, max: 10, min: 4), Plan.Room(Session), buchungsStatus.Angelegt, 90, Plan.Monday(), Plan.Monday(2));
            var dates = course.KursTimeLine.OrderBy(d => d.StartTime).ToList();
            foreach (var d in dates)
            {
                // Dates set to gebucht; the course itself stays Angelegt.
                d.Status = buchungsStatus.gebucht;
                d.Save();
            }
            Participants(dates[0], 3);
            Participants(dates[0], 1, b => b.WarteListe = true);
            // 3 participants, 1 waiting entry and 1 assistant on the first date: only 3 are
            // counted, and that is also the course peak.
            Participants(dates[0], 1, b => b.Assistent = true);
            var store = NewStore();
            store.xpKursTermineLoad();

            store.Belegungsdaten(false);

            var rows = store.AuslastungsList.Where(a => a.guid == course.GuidKursID).OrderBy(a => a.Datum).ToList();
            Assert.Equal(new[] { 3, 0 }, rows.Select(a => a.Teilnehmer));
            // The template minimum of 4 is copied to every row.
            Assert.All(rows, a => Assert.Equal(4, a.MindestTeilnehmer));
            Assert.Equal(3, KursMaintimelineTempDataStorage.ParticipantsInCourse[course.GuidKursID]);
        }

        [Fact]
        public void The_waiting_list_and_the_make_up_list_count_their_own_entries_per_date()
        {
            var course = Plan.Course(Session, Plan.Pool(Session, min: 2), Plan.Room(Session), buchungsStatus.Angelegt, 90, Plan.Monday(), Plan.Monday(2));
            var dates = course.KursTimeLine.OrderBy(d => d.StartTime).ToList();
            dates[0].Status = buchungsStatus.gebucht;
            dates[1].Status = buchungsStatus.gebucht;
            dates.ForEach(d => d.Save());
            // Waiting list: 2 on the first date. Make-up: 1 on the second date. Each list counts
            // only its own kind.
            Participants(dates[0], 2, b => b.WarteListe = true);
            Participants(dates[0], 1);
            Participants(dates[1], 1, b => { b.Teilnehmer = false; b.Nachholer = true; });
            var store = NewStore();
            store.xpKursTermineLoad();

            store.loadAuslastungslistWarteliste(true, 0);
            store.loadAuslastungslistNachholer(true, 0);

            Assert.Equal(new[] { 2, 0 }, store.AuslastungsListWarteliste.Where(a => a.guid == course.GuidKursID).OrderBy(a => a.Datum).Select(a => a.Warteliste));
            Assert.Equal(new[] { 0, 1 }, store.AuslastungsListNachholer.Where(a => a.guid == course.GuidKursID).OrderBy(a => a.Datum).Select(a => a.Nachholer));
        }

        [Theory]
        [InlineData(buchungsStatus.feststehend, 12)]
        [InlineData(buchungsStatus.KursÜberfüllt, 10)]
        public void Reloading_one_course_updates_its_rows_with_the_course_limit_or_the_template_limit_when_overfull(buchungsStatus status, int max)
        {
            // The course's own limit is 12. When the course is overfull, the row is expected to
            // take the template limit (10 with this data) instead.
            var course = Plan.Course(Session, Plan.Pool(Session, min: 3), Plan.Room(Session), status, 90, Plan.Monday(), Plan.Monday(2));
            course.MaxParticipantPersistent = 12;
            course.Save();
            var dates = course.KursTimeLine.OrderBy(d => d.StartTime).ToList();
            dates.ForEach(d => { d.Status = buchungsStatus.Aktiver_Kurs; d.Save(); });
            Participants(dates[0], 1);
            // Participant plus assistant: the first reload counts 1; after one more participant
            // the second reload is expected to count 2.
            Participants(dates[0], 1, b => b.Assistent = true);
            var store = NewStore();
            store.reloadAuslastungslist(course.GuidKursID);
            Participants(dates[0], 1);

            store.reloadAuslastungslist(course.GuidKursID);

            var rows = store.AuslastungsList.Where(a => a.guid == course.GuidKursID).OrderBy(a => a.Datum).ToList();
            Assert.Equal(new[] { 2, 0 }, rows.Select(a => a.Teilnehmer));
            Assert.Equal(max, rows[0].MaxTeilnehmer);
            Assert.Equal(3, rows[1].MindestTeilnehmer);
            Assert.Equal(new[] { 2, 0 }, store.AuslastungsListTeilnehmerPlusNachholer.Where(a => a.guid == course.GuidKursID).OrderBy(a => a.Datum).Select(a => a.Teilnehmer));
            // rows still holds the objects from before this overload reload, and its first count
            // is expected to remain 2.
            store.reloadAuslastungslist(course.GuidKursID, course, Session);
            Assert.Equal(2, rows[0].Teilnehmer);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void Reloading_the_waiting_or_make_up_list_of_a_course_clears_a_date_whose_entries_left(bool waitingList)
        {
            var course = Plan.Course(Session, buchungsStatus.gebucht, Plan.Monday(), Plan.Monday(2));
            var date = course.KursTimeLine.OrderBy(d => d.StartTime).First();
            var withoutPool = course.KursTimeLine.OrderBy(d => d.StartTime).Last();
            // The second date loses its pool, so the reload must also handle a date without one.
            withoutPool.KursIDReftblKursPool = null;
            withoutPool.Save();
            var entry = Plan.Book(Session, Plan.Person(Session, "TN"), date, b => { b.WarteListe = waitingList; b.Nachholer = !waitingList; b.Teilnehmer = false; });
            var store = NewStore();
            store.xpKursTermineLoad();
            Action<tblKursTimelineMainEntry> reloadWith = m => { if (waitingList) store.reloadAuslastungslistWarteliste(course.GuidKursID, m, Session); else store.reloadAuslastungslistNachholer(course.GuidKursID, m, Session); };
            Action reload = () => reloadWith(course);
            Func<int> count = () => waitingList ? store.AuslastungsListWarteliste.Single(a => a.AutoIDKursdates == date.AutoIDKursDates).Warteliste : store.AuslastungsListNachholer.Single(a => a.AutoIDKursdates == date.AutoIDKursDates).Nachholer;

            reload();
            Assert.Equal(1, count());
            entry.Delete();
            reload();
            // After the entry is deleted, reloading with the course and with null leaves the
            // date's row in the list with count 0.
            reloadWith(null);

            Assert.Equal(0, count());
        }

        [Fact]
        public void Loading_all_tariffs_after_the_not_expired_ones_lists_the_expired_too()
        {
            var tn = Plan.Person(Session, "TN");
            var course = Plan.Course(Session, buchungsStatus.gebucht, Plan.Monday());
            Contract(tn, course);
            var expired = Contract(tn, course);
            expired.Expired = true;
            expired.Save();
            var store = NewStore();

            // The first load leaves expired contracts out; loading all afterwards adds them to the
            // same list.
            store.loadDataTarife(Session);
            Assert.DoesNotContain(store.dataTarife, t => t.AutoIDNMTeilnehmerTarife == expired.AutoIDNMTeilnehmerTarife);
            store.loadDataTarifeAll(Session);

            Assert.Contains(store.dataTarife, t => t.AutoIDNMTeilnehmerTarife == expired.AutoIDNMTeilnehmerTarife);
        }

        [Fact]
        public void The_peak_of_participants_plus_make_ups_of_a_planned_course_is_kept()
        {
            var course = Plan.Course(Session, buchungsStatus.geplant, Plan.Monday());
            var date = course.KursTimeLine[0];
            // The course is planned and its date confirmed. 2 participants plus 1 make-up give
            // peaks of 2 and 3.
            date.Status = buchungsStatus.bestätigt;
            date.Save();
            Participants(date, 2);
            Participants(date, 1, b => { b.Teilnehmer = false; b.Nachholer = true; });
            var store = NewStore();
            store.xpKursTermineLoad();

            store.Belegungsdaten(true);

            Assert.Equal(2, KursMaintimelineTempDataStorage.ParticipantsInCourse[course.GuidKursID]);
            Assert.Equal(3, KursMaintimelineTempDataStorage.ParticipantsPlusNachholerlistInCourse[course.GuidKursID]);
        }

        /// <summary>Three booked dates: a week ago 3 participants, then 2, then a make-up attendee and one on the waiting list.</summary>
        private tblKursTimelineMainEntry BookedCourse()
        {
            // Dates a week ago, on Monday and two weeks after Monday: 3 participants, then 2, then
            // one make-up and one waiting entry.
            var course = Plan.Course(Session, buchungsStatus.gebucht, DateTime.Today.AddDays(-7).AddHours(10), Plan.Monday(), Plan.Monday(2));
            var dates = course.KursTimeLine.OrderBy(d => d.StartTime).ToList();
            Participants(dates[0], 3);
            Participants(dates[1], 2);
            Participants(dates[2], 1, b => { b.Teilnehmer = false; b.Nachholer = true; });
            Participants(dates[2], 1, b => { b.Teilnehmer = false; b.WarteListe = true; });
            return course;
        }

        [Fact]
        public void The_figures_of_a_course_count_its_booked_dates_and_a_running_course_is_listed()
        {
            var booked = BookedCourse();
            var running = Plan.Course(Session, buchungsStatus.feststehend, Plan.Monday(), Plan.Monday(2));
            foreach (var d in running.KursTimeLine)
                Participants(d, 2);
            var store = NewStore();
            store.xpKursTermineLoad();

            store.Belegungsdaten(true, true);

            var lists = new[] { KursMaintimelineTempDataStorage.ParticipantsInCourse, KursMaintimelineTempDataStorage.ParticipantsInCourseFromToday, KursMaintimelineTempDataStorage.WaitingslistInCourse, KursMaintimelineTempDataStorage.NachholerlistInCourse, KursMaintimelineTempDataStorage.ParticipantsPlusNachholerlistInCourse };
            // Peak 3 overall. From today the peak is 2, since the past date drops out. Waiting 1,
            // make-up 1, and participants plus make-ups max(3, 2, 0 + 1) = 3.
            Assert.Equal(new[] { 3, 2, 1, 1, 3 }, lists.Select(l => l[booked.GuidKursID]));
            Assert.True(KursMaintimelineTempDataStorage.ParticipantsInCourse.ContainsKey(running.GuidKursID));
        }

        [Fact]
        public void The_single_loaders_count_the_booked_dates_each_into_its_own_list()
        {
            var course = BookedCourse();
            Func<IEnumerable<auslastungsWrapper>, IEnumerable<int>> counts = l => l.Where(a => a.guid == course.GuidKursID).OrderBy(a => a.Datum).Select(a => a.Teilnehmer).ToList();
            var store = NewStore();
            store.xpKursTermineLoad();

            // Plain counts per date are 3, 2, 0. With make-ups added they are 3, 2, 1.
            store.loadAuslastungslist(true, 1000);
            store.loadAuslastungsParticipantsPlusTeilnehmerlist(true, 1000);
            Assert.Equal(new[] { 3, 2, 0 }, counts(store.AuslastungsList));
            Assert.Equal(new[] { 3, 2, 1 }, counts(store.AuslastungsListTeilnehmerPlusNachholer));

            store = NewStore();
            // Reloading the one course into a new store gives the same rows as the full loaders.
            store.reloadAuslastungslist(course.GuidKursID);
            Assert.Equal(new[] { 3, 2, 0 }, counts(store.AuslastungsList));
            Assert.Equal(new[] { 3, 2, 1 }, counts(store.AuslastungsListTeilnehmerPlusNachholer));
        }

        [Fact]
        public void The_background_load_takes_the_peak_counts_from_the_courses()
        {
            var course = Plan.Course(Session, buchungsStatus.feststehend, Plan.Monday(), Plan.Monday(2));
            var dates = course.KursTimeLine.OrderBy(d => d.StartTime).ToList();
            Participants(dates[0], 1);
            Participants(dates[1], 2);
            Participants(dates[1], 1, b => { b.Teilnehmer = false; b.Nachholer = true; });

            // Peak participants max(1, 2) = 2, make-ups 1, and participants plus make-ups 2 + 1 =
            // 3 on the second date.
            centralTempDataStore.LoadKursMaintimelineParticipantsData().Wait();

            Assert.Equal(2, KursMaintimelineTempDataStorage.ParticipantsInCourse[course.GuidKursID]);
            Assert.Equal(1, KursMaintimelineTempDataStorage.NachholerlistInCourse[course.GuidKursID]);
            Assert.Equal(3, KursMaintimelineTempDataStorage.ParticipantsPlusNachholerlistInCourse[course.GuidKursID]);
        }

        [Fact]
        public void The_hourly_fee_of_a_course_leader_takes_the_higher_of_personal_and_course_rate_plus_the_location_surcharge()
        {
            var leaderRow = FeeCase(dk => dk.TeamleaderHonorarJeStunde = 50);

            procHelper.MapTeamleiterAbrechnung(Session, leaderRow.RefIDtblKursTimeline.Kursnummer);

            var row = Assert.Single(centralTempDataStore.Instance().AbrechnungsList);
            Assert.Equal(leaderRow.RefIDtblTeilnehmer.TNID, row.TNIDTeilnehmer);
            // The personal 50 beats the pool's 40, plus the leader surcharge of 5 gives 55. 90
            // minutes is 1.5 hours.
            Assert.Equal(55m, row.genutzerBetrag);
            Assert.Equal(abrechnungsWrapper.AbrechungsBetrag.eigenerTL, row.Abrechungssatz);
            Assert.Equal(1.5m, row.DauerInStunden);
        }

        /// <summary>A course (price 100, pool rates 40 / reduced 30 / assistant 25, surcharge 5 / 2 in its room) with one 90-minute date and a leader (or assistant) with a creditor record.</summary>
        private tblNMKurseTeilnehmer FeeCase(Action<tblDebitorenKreditorenManagement> creditor, bool assistant = false, int min = 0)
        {
            // The surcharge entry is keyed by the room's location details id: 5 for a leader, 2
            // for an assistant.
            var room = Plan.Room(Session);
            var pool = Plan.Pool(Session, min: min);
            pool.TeamleaderHonorarJeStunde = 40;
            pool.TeamleiterHonorarJeStundeReduziert = 30;
            pool.AssistentenHonorarJeStunde = 25;
            var surcharge = new abweichendeAbrechnungJeLocation();
            surcharge.ClientConfiguration.Add(new AbrechnungsbetragJeLocation { locID = room.IDtblStandortDetails, BetragKL = 5, BetragAssistent = 2 });
            pool.AbweichendeHonorareJeLocation = Plan.Xml(surcharge);
            pool.Save();
            var course = Plan.Course(Session, pool, room, buchungsStatus.feststehend, 90, Plan.Monday());
            course.BruttoPreis = 100;
            course.Save();
            var prices = new CBasePriceCourseUnit();
            // One base price of 100 on the single date, stored as XML.
            prices.Data.Add(new basePriceCourseUnit { BasePriceDescription = "Basispreis", basePriceNetto = 100 });
            course.KursTimeLine[0].PriceInformation = Plan.Xml(prices);
            course.KursTimeLine[0].Save();
            var leader = Plan.Person(Session, "Leiterin", true);
            var dk = new tblDebitorenKreditorenManagement(Session) { RefTotblTeilnehmerDeKr = leader };
            creditor(dk);
            dk.Save();
            // The leader or assistant is booked as staff, not as a participant, on the one date.
            return Plan.Book(Session, leader, course.KursTimeLine[0], b => { b.Teilnehmer = false; b.Teamleiter = !assistant; b.Assistent = assistant; });
        }

        /// <summary>A participant of the date with a confirmed course contract and, if amount is above 0, a cash entry over it.</summary>
        private tblNMKurseTeilnehmer Paying(tblKursTimeline date, decimal amount, bool processed = false)
        {
            // Each call adds a participant with a confirmed contract. An amount of 0 adds no cash
            // entry at all.
            var tn = Plan.Person(Session, "TN");
            var booking = Plan.Book(Session, tn, date);
            var contract = Contract(tn, date.GuidKursID);
            contract.hasConfirmedContract = true;
            contract.Save();
            if (amount > 0)
                new tblCashTermine(Session) { ReferenzTeilnehmerTarif = contract, CashBetrag = amount, isProcessedCashTermine = processed }.Save();
            return booking;
        }

        [Theory]
        [InlineData(30, false, false, false, 45, abrechnungsWrapper.AbrechungsBetrag.streamTL)]
        [InlineData(30, true, false, false, 35, abrechnungsWrapper.AbrechungsBetrag.streamTL)]
        [InlineData(30, false, true, false, 35, abrechnungsWrapper.AbrechungsBetrag.eigenerTL)]
        [InlineData(20, false, false, true, 27, abrechnungsWrapper.AbrechungsBetrag.streamASS)]
        public void The_hourly_fee_follows_reduced_and_no_fee_flags_role_and_location_surcharge(decimal personal, bool reduced, bool noFee, bool assistant, decimal fee, abrechnungsWrapper.AbrechungsBetrag rate)
        {
            // Worked cases. 30 vs pool 40: 40 + 5 = 45. Reduced: 30 + 5 = 35. No-fee flag:
            // personal 30 + 5 = 35 as eigenerTL. Assistant 20 vs pool 25: 25 + 2 = 27.
            var row = FeeCase(dk => { dk.TeamleaderHonorarJeStunde = personal; dk.AssistentenHonorarJeStunde = personal; dk.nutzeReduziertenHonorarbetragAusKursPool = reduced; dk.nutzeKeineHonorarAbrechnung = noFee; }, assistant);

            procHelper.MapTeamleiterAbrechnung(Session, row.RefIDtblKursTimeline.Kursnummer);

            var a = Assert.Single(centralTempDataStore.Instance().AbrechnungsList);
            Assert.Equal(fee, a.genutzerBetrag);
            Assert.Equal(rate, a.Abrechungssatz);
        }

        [Theory]
        [InlineData(false, 75)]
        [InlineData(true, 60)]
        public void With_hours_conversion_the_fee_is_hours_times_the_personal_rate_unless_the_course_rate_overrides(bool courseRate, decimal fee)
        {
            var row = FeeCase(dk => dk.TeamleaderHonorarJeStunde = 50);
            // The course rate override is set on the pool, and the dates are reloaded into a new
            // store.
            row.RefIDtblKursTimeline.KursIDReftblKursPool.OverwriteLoanFromPersonalData = courseRate;
            row.RefIDtblKursTimeline.KursIDReftblKursPool.Save();
            NewStore().xpKursTermineLoad();

            procHelper.MapTeamleiterAbrechnung(Session, Plan.Monday().Date, Plan.Monday().AddDays(1), row.RefIDtblTeilnehmer.TNID, new SplashScreenManager(), true);

            var a = Assert.Single(centralTempDataStore.Instance().AbrechnungsList);
            Assert.Equal(fee, a.genutzerBetrag);
            // Without the override, 50 × 1.5 = 75. With it, the pool's 40 × 1.5 = 60.
            Assert.Equal(1.5m, a.DauerInStunden);
        }

        [Theory]
        [InlineData(false, 40)]
        [InlineData(true, 30)]
        public void The_reduced_course_rate_applies_only_to_leaders_flagged_for_it(bool reduced, decimal fee)
        {
            var row = FeeCase(dk => dk.nutzeReduziertenHonorarbetragAusKursPool = reduced);
            // Pools and creditors are passed in as dictionaries keyed by pool id and by TNID.
            var pools = new Dictionary<int, tblKursPool> { { row.RefIDtblKursTimeline.KursIDReftblKursPool.IDKursPool, row.RefIDtblKursTimeline.KursIDReftblKursPool } };
            var creditors = new XPQuery<tblDebitorenKreditorenManagement>(Session).Where(d => d.RefTotblTeilnehmerDeKr.TNID == row.RefIDtblTeilnehmer.TNID).ToDictionary(d => d.RefTotblTeilnehmerDeKr.TNID);

            var a = centralTempDataStore.Instance().copyAbrechnungsWrapper(new abrechnungsWrapper(), row, pools, creditors, false, false);

            // Pool rate 40, or reduced 30, plus the surcharge of 5.
            Assert.Equal(fee + 5, a.genutzerBetrag);
            Assert.Equal(abrechnungsWrapper.AbrechungsBetrag.TeamleiterHonorarJeStundePool, a.Abrechungssatz);
        }

        [Fact]
        public void A_fee_per_participant_is_scaled_by_what_they_paid_and_dropped_below_the_minimum()
        {
            var store = centralTempDataStore.Instance();
            try
            {
                // Store-wide flags set on the current instance and reset in finally.
                store.nutzeTrainerHonorarJeTeilnehmer = true;
                store.kursleiterAbrechnungMitQuote = true;
                var full = FeeCase(dk => dk.TeamleaderHonorarJeStunde = 50, min: 3);
                var date = full.RefIDtblKursTimeline;
                foreach (decimal paid in new[] { 100m, 50m, 0m })
                    Paying(date, paid);
                // Cash entries are loaded after they are created so the settlement can see them.
                CashLoaders.Instance().loadAdditionalCashTermine();
                var small = FeeCase(dk => dk.TeamleaderHonorarJeStunde = 50, min: 3);
                Participants(small.RefIDtblKursTimeline, 1);

                procHelper.MapTeamleiterAbrechnung(Session, date.Kursnummer);
                // 55 per hour (50 + 5) times 1.5 hours = 82.5.
                Assert.Equal(55m * 1.5m, Assert.Single(store.AbrechnungsList).genutzerBetrag);
                // The second course has one participant against a minimum of 3, so it pays 0 with
                // that reason text.
                procHelper.MapTeamleiterAbrechnung(Session, small.RefIDtblKursTimeline.Kursnummer);
                var a = Assert.Single(store.AbrechnungsList);
                Assert.Equal(0m, a.genutzerBetrag);
                Assert.Equal("zu wenig Teilnehmer", a.KrankheitsText);
            }
            finally
            {
                store.nutzeTrainerHonorarJeTeilnehmer = false;
                store.kursleiterAbrechnungMitQuote = false;
            }
        }

        [Fact]
        public void The_regular_settlement_pays_a_share_per_paid_participant_and_reports_the_unpaid_ones()
        {
            var leaderRow = FeeCase(dk => dk.KursleiterHonorarInProzent = 0.3m);
            // A course two months back with two participants adds data outside the settled range.
            Participants(Plan.Course(Session, buchungsStatus.feststehend, DateTime.Today.AddMonths(-2)).KursTimeLine[0], 2);
            var paid = Paying(leaderRow.RefIDtblKursTimeline, 100, true);
            Paying(leaderRow.RefIDtblKursTimeline, 100);
            CashLoaders.Instance().loadAdditionalCashTermine();
            NewStore().xpKursTermineLoad();

            // The Dialogs scope supplies OK as the dialog result. The settlement is expected to
            // raise exactly one dialog.
            using (var dialogs = new Dialogs(System.Windows.Forms.DialogResult.OK))
            {
                procHelper.MapTeamleiterAbrechnung(Session, leaderRow.RefIDtblTeilnehmer, Plan.Monday().AddDays(1), Plan.Monday().Date, new SplashScreenManager());
                Assert.Equal(1, dialogs.Answered);
            }

            // Only the processed payment counts as billed. The leader gets 30% of 100 = 30 and one
            // participant is reported as unpaid.
            Assert.Equal(1, Fresh().GetObjectByKey<tblNMKurseTeilnehmer>(leaderRow.AutoIDNMKursTeilnehmer).billedParticipants);
            Assert.Contains(procHelper.regulaereAbrechnung.Data, r => r.AutoIDNMTeilnehmerKurse == paid.AutoIDNMKursTeilnehmer);
            var a = Assert.Single(centralTempDataStore.Instance().AbrechnungsList);
            Assert.Equal(30m, a.genutzerBetrag);
            Assert.Equal(1m, a.AnzahlNichtBezahlterTeilnehmer);
        }

        [Fact]
        public void A_regional_manager_settles_leaders_by_share_of_the_billed_base_price_and_assistants_by_the_hour()
        {
            var leaderRow = FeeCase(dk => { dk.KursleiterHonorarInProzent = 0.3m; dk.KursleiterverwaltungInProzent = 0.1m; dk.Vorsteuerabzug = true; dk.VATCourseleader = 7.7m; });
            // 4 billed participants × base price 100 = 400. The leader gets 30% = 120, management
            // 10% = 40, with VAT 7.7 carried over.
            leaderRow.billedParticipants = 4;
            leaderRow.Save();
            var assistantRow = FeeCase(dk => dk.AssistentenHonorarJeStunde = 20, assistant: true);
            var subs = new List<tblTeilnehmer> { leaderRow.RefIDtblTeilnehmer, assistantRow.RefIDtblTeilnehmer };

            procHelper.MapGebietsleiterAbrechnung(Session, Plan.Person(Session, "Gebietsleiter"), Plan.Monday().AddDays(1), Plan.Monday().Date, subs);

            var rows = centralTempDataStore.Instance().AbrechnungsListGebietsleiter;
            var l = Assert.Single(rows, r => r.isTeamleiter);
            Assert.Equal(120m, l.genutzerBetrag);
            Assert.Equal(40m, l.Provisionsbetrag);
            Assert.Equal(7.7m, l.Umsatzsteuer);
            // The assistant gets personal 20 plus the assistant surcharge 2 = 22.
            Assert.Equal(22m, Assert.Single(rows, r => r.isAssistent).genutzerBetrag);
        }

        [Fact]
        public void Participant_dates_of_a_leader_not_yet_billed_before_the_date_are_listed_for_checking()
        {
            var leaderRow = FeeCase(dk => dk.KursleiterHonorarInProzent = 0.4m);
            var date = leaderRow.RefIDtblKursTimeline;
            var billed = Plan.Book(Session, Plan.Person(Session, "Abgerechnet"), date);
            var open = Plan.Book(Session, Plan.Person(Session, "Offen"), date);
            // A later date of the same leader lies after the cutoff at Monday(2).
            var later = Plan.Course(Session, date.KursIDReftblKursPool, date.KursRaumID, buchungsStatus.feststehend, 90, Plan.Monday(3)).KursTimeLine[0];
            Plan.Lead(Session, leaderRow.RefIDtblTeilnehmer, later);
            Plan.Book(Session, Plan.Person(Session, "Spaeter"), later);
            var done = new CAbrechnungsdatenJeTermin();
            // The billed participant's booking is recorded in the leader's settlement XML, so only
            // the open booking remains.
            done.Data.Add(new sonderTermineAbrechnung { AutoIDNMTeilnehmerKurse = billed.AutoIDNMKursTeilnehmer });
            leaderRow.termineTrainerAbrechnung = Plan.Xml(done);
            leaderRow.Save();

            var items = procHelper.getNonProcessedItemsCoursleaders(leaderRow.RefIDtblTeilnehmer.TNID, Plan.Monday(2));

            var item = Assert.Single(items);
            Assert.Same(open, item.Datensatz);
            // The item carries the leader's 40% share.
            Assert.Equal(0.4m, item.AnteilTrainerProzent);
            Assert.False(item.isAbrechnungsdate);
        }
    }
}
