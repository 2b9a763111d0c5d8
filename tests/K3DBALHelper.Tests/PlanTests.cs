/*
 * Database tests for course-leader planning: finding qualified free leaders for a course's dates,
 * detecting room and person clashes, booking and removing leaders, assistants and co-trainers,
 * requesting and confirming leaders, and moving a date to another room through a dialog. The Plan
 * builders save the rows these tests need: a pool, a room with its location, a main course entry
 * with one timeline row per start, people, bookings and leaders whose availability is stored as
 * XML. Several tests reload centralTempDataStore caches before the call under test so the new rows
 * are seen. Dialogs are answered by Dialogs or RoomPicker, and changed settings are restored in
 * finally.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;
using DevExpress.Xpo;
using DevExpress.XtraSplashScreen;
using K3Daten;
using K3Daten.AvailabilityHandling;
using K3Daten.Data;
using Xunit;

namespace K3DBALHelper.Tests
{
    /// <summary>Builders of the planning and store tests: pools, rooms, courses with dates, people, bookings.</summary>
    internal static class Plan
    {
        /// <summary>Monday in the given week from now at the given hour.</summary>
        internal static DateTime Monday(int weeks = 1, int hour = 10) => DateTime.Today.AddDays(((int)DayOfWeek.Monday - (int)DateTime.Today.DayOfWeek + 7) % 7 + 7 * weeks).AddHours(hour);

        /// <summary>
        /// Appends the first eight hex digits of a new GUID, so names, groups and repGuid values of
        /// one run do not collide with rows left by other tests.
        /// </summary>
        internal static string Name(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 8);

        internal static tblKursPool Pool(Session s, int max = 10, int min = 0)
        {
            // The unique Kursgruppe keeps course-group searches to pools a test links on purpose,
            // as the group test does by copying it.
            var p = new tblKursPool(s) { Kursgruppe = Name("G"), KursBezeichung = "Yoga", TeilnehmerLimit = max, TeilnehmerMin = min, repGuid = Name("rp") };
            p.Save();
            return p;
        }

        internal static tblKursortDetails Room(Session s)
        {
            // Each room gets its own location row, which Course copies into KursOrtID and the room
            // dialog test compares.
            var ort = new tblKursstandorte(s) { Standort = "Bern", Standortname = Name("Haus") };
            ort.Save();
            var r = new tblKursortDetails(s) { Raum = Name("Raum"), refTotblKurstandorte = ort, repGuid = Name("rr") };
            r.Save();
            return r;
        }

        /// <summary>A course of the pool in the room with one date of the given minutes for each start.</summary>
        internal static tblKursTimelineMainEntry Course(Session s, tblKursPool pool, tblKursortDetails room, buchungsStatus status, int minutes, params DateTime[] starts)
        {
            var m = new tblKursTimelineMainEntry(s) { GuidKursID = Guid.NewGuid(), KursIDReftblKursPool = pool, KursRaumID = room, Status = status, Kursnummer = Name("K"), DisplayedKursName = "Yoga", repGuid = Name("rm") };
            // With no starts the main entry keeps default times; otherwise it spans earliest start
            // to latest start plus minutes, so two Monday starts a week apart at 90 minutes end 90
            // minutes after the second.
            if (starts.Length > 0)
            {
                m.StartTimePersistent = starts.Min();
                m.EndTimePersistent = starts.Max().AddMinutes(minutes);
            }
            m.Save();
            // One timeline row per start, linked to the main entry object and to the room's
            // location; ?. lets room be null.
            foreach (DateTime d in starts)
                new tblKursTimeline(s) { GuidKursID = m, KursIDReftblKursPool = pool, KursRaumID = room, KursOrtID = room?.refTotblKurstandorte, Status = status, StartTime = d, EndTime = d.AddMinutes(minutes), Kursnummer = m.Kursnummer, DisplayedKursName = "Yoga", repGuid = Name("rt") }.Save();
            return m;
        }

        /// <summary>
        /// Shortcut with a new pool and room and 90-minute dates.
        /// </summary>
        internal static tblKursTimelineMainEntry Course(Session s, buchungsStatus status, params DateTime[] starts) => Course(s, Pool(s), Room(s), status, 90, starts);

        internal static tblTeilnehmer Person(Session s, string name, bool leader = false)
        {
            var t = new tblTeilnehmer(s) { Nachname = name, Vorname = "Eva", CourseLeader = leader, repGuid = Name("rp") };
            t.Save();
            return t;
        }

        internal static tblNMKurseTeilnehmer Book(Session s, tblTeilnehmer t, tblKursTimeline d, Action<tblNMKurseTeilnehmer> set = null)
        {
            // Defaults to a plain participant booked today; GuidIDKurs copies the main entry's
            // GUID, which tests filter on.
            var nm = new tblNMKurseTeilnehmer(s) { RefIDtblTeilnehmer = t, RefIDtblKursTimeline = d, GuidIDKurs = d.GuidKursID.GuidKursID, Teilnehmer = true, BookingDate = DateTime.Today, repGuid = Name("rn") };
            // The override runs before Save, so changed flags go into the same save.
            set?.Invoke(nm);
            nm.Save();
            return nm;
        }

        /// <summary>
        /// Turns the booking into a leader booking by clearing Teilnehmer and setting Teamleiter.
        /// </summary>
        internal static tblNMKurseTeilnehmer Lead(Session s, tblTeilnehmer t, tblKursTimeline d) => Book(s, t, d, x => { x.Teilnehmer = false; x.Teamleiter = true; });

        /// <summary>A course leader qualified for the pool who is free on Mondays from..to (hours).</summary>
        internal static tblTeilnehmer Leader(Session s, tblKursPool pool, double from = 8, double to = 12, DayOfWeek day = DayOfWeek.Monday)
        {
            var t = Person(s, Name("Leiter"), true);
            // One active period from today for a year with a single weekday slot; from and to are
            // hours, so 10 and 10.75 give 10:00 to 10:45.
            var plan = new AvailabilityPlan();
            plan.AvailabilityPeriods.Add(new AvailabilityPeriod
            {
                IsActive = true,
                StartDatePeriod = DateTime.Today,
                EndDatePeriod = DateTime.Today.AddYears(1),
                WeekdayTimeSlots = { new WeekdayAvailTimeSlot { DayOfWeek = day, StartTime = DateTime.Today.AddHours(from), EndTime = DateTime.Today.AddHours(to) } }
            });
            t.AvailabilityPlanStorage = Xml(plan);
            t.Save();
            // This link row to the pool is what qualifies the leader for it.
            new tblNMKursPoolTeilnehmer(s) { TeilnehmerData = t, KursPoolData = pool }.Save();
            return t;
        }

        internal static string Xml<T>(T value)
        {
            var w = new StringWriter();
            new XmlSerializer(typeof(T)).Serialize(w, value);
            return w.ToString();
        }

        internal static List<tblNMKurseTeilnehmer> Rows(tblTeilnehmer t)
        {
            // Reads through a new session so the list shows what was saved, not objects held by
            // the fixture's Session.
            var s = globaleWerte.Instance().dbConnect.GetNewSession();
            return new XPQuery<tblNMKurseTeilnehmer>(s).Where(c => c.RefIDtblTeilnehmer.TNID == t.TNID).ToList();
        }
    }

    public class PlanTests : DatabaseTest
    {
        public PlanTests(TestEnvironment e) : base(e) { }

        [Fact]
        public void Free_qualified_leaders_are_bookable_and_busy_or_unavailable_ones_are_not()
        {
            var pool = Plan.Pool(Session);
            var room = Plan.Room(Session);
            // Plan.Monday() lies 7 to 13 days ahead at 10:00: on a Wednesday it gives (1 - 3 + 7)
            // % 7 + 7 = 12 days, on a Monday 7, so never today.
            var course = Plan.Course(Session, pool, room, buchungsStatus.geplant, 90, Plan.Monday());
            var free = Plan.Leader(Session, pool);
            // busy leads another course from 11:00 to 12:00 on that Monday, overlapping the 10:00
            // to 11:30 date; never is only free on Tuesdays.
            var busy = Plan.Leader(Session, pool);
            var never = Plan.Leader(Session, pool, day: DayOfWeek.Tuesday);
            var other = Plan.Course(Session, pool, room, buchungsStatus.geplant, 60, Plan.Monday().AddHours(1));
            Plan.Lead(Session, busy, other.KursTimeLine[0]);
            // Reloads cached participants so the matching sees the new leaders.
            centralTempDataStore.Instance().xpTeilnehmerLoad();

            var results = new CourseleaderMatchingForGivenTimeline(course.KursTimeLine.ToList()).findResults;

            // Results are narrowed to this test's leaders because the database holds leaders of
            // other tests.
            var mine = results.Where(r => new[] { free.TNID, busy.TNID, never.TNID }.Contains(r.CourseLeaders.TNID)).ToList();
            Assert.Equal(new[] { free.TNID }, mine.Select(r => r.CourseLeaders.TNID));
            Assert.True(mine[0].IsBookable);
            // The result points at the course's own date row.
            Assert.Equal(course.KursTimeLine[0].AutoIDKursDates, mine[0].TimelineData.AutoIDKursDates);
        }

        [Fact]
        public void A_room_clashes_with_overlapping_dates_but_not_with_touching_ones()
        {
            var room = Plan.Room(Session);
            var course = Plan.Course(Session, Plan.Pool(Session), room, buchungsStatus.geplant, 120, Plan.Monday());
            int id = course.KursTimeLine[0].AutoIDKursDates;
            // The course runs 10:00 to 12:00 on its Monday.
            DateTime ten = Plan.Monday();

            // 11:00 to 13:00 overlaps and returns the date's ID.
            Assert.Equal(new[] { id }, HelperClassStreamHelper.checkLocationsDate(room, new List<DateTime> { ten.AddHours(1) }, new List<DateTime> { ten.AddHours(3) }));
            // 12:00 to 14:00 and 09:00 to 10:00 only touch its ends, so neither clashes.
            Assert.Empty(HelperClassStreamHelper.checkLocationsDate(room, new List<DateTime> { ten.AddHours(2) }, new List<DateTime> { ten.AddHours(4) }));
            Assert.Empty(HelperClassStreamHelper.checkLocationsDate(room, new List<DateTime> { ten.AddHours(-1) }, new List<DateTime> { ten }));
            // Passing the date itself as last argument leaves it out, so 10:00 to 11:00 finds
            // nothing.
            Assert.Empty(HelperClassStreamHelper.checkLocationsDate(room, new List<DateTime> { ten }, new List<DateTime> { ten.AddHours(1) }, course.KursTimeLine[0]));
        }

        [Fact]
        public void A_course_leader_is_booked_onto_every_date_of_a_course_and_removed_again()
        {
            var pool = Plan.Pool(Session);
            var course = Plan.Course(Session, pool, Plan.Room(Session), buchungsStatus.geplant, 90, Plan.Monday(), Plan.Monday(2));
            var leader = Plan.Person(Session, "Leiterin", true);
            // Refreshes the cached leader dates before booking.
            centralTempDataStore.Instance().xpKursTermineLeiterLoad();

            // Adding books the leader on both dates as a confirmed leader.
            Assert.True(procHelper.setCourseLeadersDates(course, leader, true, new BindingList<courseLeader>(), true, null, new SplashScreenManager()));
            var rows = Plan.Rows(leader);
            Assert.Equal(2, rows.Count);
            Assert.All(rows, r => Assert.True(r.Teamleiter && !r.AppointmentToConfirm && r.GuidIDKurs == course.GuidKursID));

            // Removal goes ahead with two selected entries; the removal test further down shows
            // one is refused.
            var selected = new BindingList<courseLeader> { new courseLeader { Selected = true }, new courseLeader { Selected = true } };
            Assert.True(procHelper.setCourseLeadersDates(course, leader, false, selected, true, null, new SplashScreenManager()));
            Assert.Empty(Plan.Rows(leader));
        }

        [Fact]
        public void The_room_picked_in_the_dialog_becomes_room_and_location_of_the_date()
        {
            var course = Plan.Course(Session, buchungsStatus.geplant, Plan.Monday());
            var target = Plan.Room(Session);
            var date = course.KursTimeLine[0];

            // RoomPicker answers the modal dialog changeTerminKursOrt opens and is disposed only
            // after the call returns.
            using (new RoomPicker(target.DisplayName))
                HelperClassStreamHelper.changeTerminKursOrt(date);

            // Reloaded in a new session so the stored room and location are checked.
            var stored = globaleWerte.Instance().dbConnect.GetNewSession().GetObjectByKey<tblKursTimeline>(date.AutoIDKursDates);
            Assert.Equal(target.IDtblStandortDetails, stored.KursRaumID.IDtblStandortDetails);
            Assert.Equal(target.refTotblKurstandorte.KursStandortID, stored.KursOrtID.KursStandortID);
        }

        [Fact]
        public void An_assigned_leader_is_listed_as_assigned_and_one_whose_booking_ends_at_the_start_stays_bookable()
        {
            var pool = Plan.Pool(Session);
            var room = Plan.Room(Session);
            var course = Plan.Course(Session, pool, room, buchungsStatus.geplant, 90, Plan.Monday());
            var assigned = Plan.Leader(Session, pool, day: DayOfWeek.Tuesday);
            // assigned is only free on Tuesdays but already booked on the date as a leader
            // awaiting confirmation.
            Plan.Book(Session, assigned, course.KursTimeLine[0], b => { b.Teilnehmer = false; b.Teamleiter = true; b.AppointmentToConfirm = true; });
            var before = Plan.Leader(Session, pool);
            // before leads a course from 8:30 to 10:00, ending right when this one starts.
            Plan.Lead(Session, before, Plan.Course(Session, pool, room, buchungsStatus.geplant, 90, Plan.Monday(1, 10).AddMinutes(-90)).KursTimeLine[0]);
            // shortSlot is free 10:00 to 10:45, too short for the 90-minute date.
            var shortSlot = Plan.Leader(Session, pool, 10, 10.75);
            centralTempDataStore.Instance().xpTeilnehmerLoad();

            var results = new CourseleaderMatchingForGivenTimeline(course.KursTimeLine.ToList()).findResults;

            var a = Assert.Single(results, r => r.CourseLeaders.TNID == assigned.TNID);
            // An assignment is listed although availability does not cover the date, marked open
            // and not bookable.
            Assert.True(a.AlreadyAssigned && a.AlreadyAssignedButOpen && !a.IsBookable);
            Assert.True(Assert.Single(results, r => r.CourseLeaders.TNID == before.TNID).IsBookable);
            // A slot shorter than the date drops the leader from the results altogether.
            Assert.DoesNotContain(results, r => r.CourseLeaders.TNID == shortSlot.TNID);
        }

        [Fact]
        public void The_course_group_search_finds_leaders_of_related_courses_and_no_check_keeps_unavailable_ones()
        {
            var pool = Plan.Pool(Session);
            var sibling = Plan.Pool(Session);
            // Sharing the group name makes sibling a related pool.
            sibling.Kursgruppe = pool.Kursgruppe;
            sibling.Save();
            var course = Plan.Course(Session, pool, Plan.Room(Session), buchungsStatus.geplant, 90, Plan.Monday());
            var related = Plan.Leader(Session, sibling);
            var unavailable = Plan.Leader(Session, pool, day: DayOfWeek.Friday);
            centralTempDataStore.Instance().xpTeilnehmerLoad();
            var dates = course.KursTimeLine.ToList();
            Func<CourseleaderMatchingForGivenTimeline, int[]> mine = m => m.findResults.Select(r => r.CourseLeaders.TNID).Where(id => id == related.TNID || id == unavailable.TNID).ToArray();

            // By default neither is found: related is not qualified for this pool and unavailable
            // is only free on Fridays.
            Assert.Empty(mine(new CourseleaderMatchingForGivenTimeline(dates)));
            // The course-group search adds leaders of pools with the same Kursgruppe.
            Assert.Equal(new[] { related.TNID }, mine(new CourseleaderMatchingForGivenTimeline(dates, CourseleaderMatchingForGivenTimeline.FindUsage.CourseGroup)));
            // Without the availability check the qualified Friday leader is kept, while related is
            // still left out.
            Assert.Equal(new[] { unavailable.TNID }, mine(new CourseleaderMatchingForGivenTimeline(dates, CheckAvailibility: false)));
            // Undefiend yields no results at all.
            Assert.Empty(new CourseleaderMatchingForGivenTimeline(dates, CourseleaderMatchingForGivenTimeline.FindUsage.Undefiend).findResults);
        }

        [Fact]
        public void A_period_request_yields_the_requested_weekday_slot_on_every_week_of_the_period()
        {
            // Asks for Tuesdays 8:00 to 12:00 within a 30-day period with a one-hour span
            // argument.
            var request = new PeriodAvailabilityRequest(new tblKursPool(Session), DayOfWeek.Tuesday, new DateTime(2010, 1, 1, 8, 0, 0), new DateTime(2010, 1, 1, 12, 0, 0),
                new DateTime(2010, 1, 1), new DateTime(2010, 1, 30), TimeSpan.FromHours(1), false);

            // Four Tuesdays fall in the period, on days 5, 12, 19 and 26.
            Assert.Equal(new[] { 5, 12, 19, 26 }, request.SlotsForAllWeekDaysInPeriod.Select(x => x.Start.Day));
            // Each slot keeps the full four hours; the one-hour argument does not split it.
            Assert.All(request.SlotsForAllWeekDaysInPeriod, x => Assert.Equal(TimeSpan.FromHours(4), x.Duration));
            // A slot start after its end throws.
            Assert.Throws<ArgumentException>(() => new PeriodAvailabilityRequest(new tblKursPool(Session), DayOfWeek.Tuesday, DateTime.Today.AddHours(12), DateTime.Today.AddHours(8), DateTime.Today, DateTime.Today, TimeSpan.Zero, false));
        }

        [Fact]
        public void A_person_counts_as_booked_where_an_existing_date_covers_the_requested_one()
        {
            var person = Plan.Person(Session, "Belegt", true);
            // person leads 9:00 to 17:00 on the first Monday and a cancelled course of the same
            // hours a week later.
            var day = Plan.Course(Session, Plan.Pool(Session), Plan.Room(Session), buchungsStatus.geplant, 8 * 60, Plan.Monday(1, 9));
            Plan.Lead(Session, person, day.KursTimeLine[0]);
            var cancelled = Plan.Course(Session, Plan.Pool(Session), Plan.Room(Session), buchungsStatus.storniert, 8 * 60, Plan.Monday(2, 9));
            Plan.Lead(Session, person, cancelled.KursTimeLine[0]);
            DateTime ten = Plan.Monday();

            // 10:00 to 12:00 lies inside the booked day and returns its ID.
            Assert.Equal(new[] { day.KursTimeLine[0].AutoIDKursDates }, HelperClassStreamHelper.checkTeilnehmerDate(person, new List<DateTime> { ten }, new List<DateTime> { ten.AddHours(2) }));
            // The same hours a week later meet only the cancelled course, which does not count.
            Assert.Empty(HelperClassStreamHelper.checkTeilnehmerDate(person, new List<DateTime> { ten.AddDays(7) }, new List<DateTime> { ten.AddDays(7).AddHours(2) }));
        }

        [Fact]
        public void Leaders_busy_on_an_overlapping_date_of_the_same_day_are_reported_with_course_or_holiday()
        {
            var pool = Plan.Pool(Session);
            var room = Plan.Room(Session);
            var course = Plan.Course(Session, pool, room, buchungsStatus.geplant, 90, Plan.Monday());
            var busy = Plan.Person(Session, "Busy", true);
            var holiday = Plan.Person(Session, "Holiday", true);
            var after = Plan.Person(Session, "After", true);
            var own = Plan.Person(Session, "Own", true);
            // overlapping runs 11:00 to 12:00 against the 10:00 to 11:30 date.
            var overlapping = Plan.Course(Session, pool, room, buchungsStatus.geplant, 60, Plan.Monday(1, 11));
            Plan.Lead(Session, busy, overlapping.KursTimeLine[0]);
            Plan.Book(Session, holiday, overlapping.KursTimeLine[0], b => { b.Teilnehmer = false; b.Teamleiter = true; b.AbwesenheitsGrund = "Urlaub Italien"; });
            // after starts at 11:30, exactly when the date ends, and own leads the date itself.
            Plan.Lead(Session, after, Plan.Course(Session, pool, room, buchungsStatus.geplant, 60, Plan.Monday().AddMinutes(90)).KursTimeLine[0]);
            Plan.Lead(Session, own, course.KursTimeLine[0]);

            var found = HelperClassStreamHelper.getAllBookedCourseleadersForSpecificTimeLine(course.KursTimeLine[0])
                .Where(o => new[] { busy.TNID, holiday.TNID, after.TNID, own.TNID }.Contains(o.TNIDofCourseLeader)).OrderBy(o => o.TNIDofCourseLeader).ToList();

            // Only overlapping bookings are reported; the touching one and the date's own leader
            // are not.
            Assert.Equal(new[] { busy.TNID, holiday.TNID }, found.Select(o => o.TNIDofCourseLeader));
            // A course clash is named by course number and displayed name; an absence reason is
            // reported as Urlaub, not its stored text.
            Assert.Equal(new[] { overlapping.Kursnummer + " - Yoga", "Urlaub" }, found.Select(o => o.OccupiedReason));
        }

        [Theory]
        [InlineData(false, DialogResult.No, false, 0)]
        [InlineData(false, DialogResult.Yes, true, 1)]
        [InlineData(true, DialogResult.Yes, true, 2)]
        public void A_clash_asks_and_books_the_free_dates_only_unless_overwriting(bool overwrite, DialogResult answer, bool result, int rows)
        {
            var props = K3.classes.publicProperties.Instance().PropertiesClass;
            // The overwrite setting lives on the shared properties object, so it is saved and
            // restored in finally.
            bool old = props.nutzeUeberschreibModusBeiKursleiterTerminierungen;
            try
            {
                props.nutzeUeberschreibModusBeiKursleiterTerminierungen = overwrite;
                var leader = Plan.Person(Session, "Leiterin", true);
                var pool = Plan.Pool(Session);
                // The leader already leads 9:00 to 17:00 on the first Monday, clashing with the
                // new course's first date but not its second.
                Plan.Lead(Session, leader, Plan.Course(Session, pool, Plan.Room(Session), buchungsStatus.geplant, 8 * 60, Plan.Monday(1, 9)).KursTimeLine[0]);
                var course = Plan.Course(Session, pool, Plan.Room(Session), buchungsStatus.geplant, 90, Plan.Monday(), Plan.Monday(2));

                using (var dialogs = new Dialogs(answer))
                {
                    // Each case asks once: No refuses the whole booking, Yes without overwrite
                    // books only the free second date, Yes with overwrite books both.
                    Assert.Equal(result, procHelper.setCourseLeadersDates(course, leader, true, new BindingList<courseLeader>(), true, null, new SplashScreenManager()));
                    Assert.Equal(1, dialogs.Answered);
                }
                Assert.Equal(rows, Plan.Rows(leader).Count(r => r.GuidIDKurs == course.GuidKursID));
                if (rows == 1)
                    Assert.Equal(Plan.Monday(2), Plan.Rows(leader).Single(r => r.GuidIDKurs == course.GuidKursID).RefIDtblKursTimeline.StartTime);
            }
            finally
            {
                props.nutzeUeberschreibModusBeiKursleiterTerminierungen = old;
            }
        }

        [Fact]
        public void Removing_a_leader_keeps_the_last_one_and_billed_past_or_attended_dates()
        {
            var leader = Plan.Person(Session, "Leiterin", true);
            // The course is fixed and has a date a week ago plus four Mondays; sorting by start
            // puts the past date first.
            var course = Plan.Course(Session, buchungsStatus.feststehend, DateTime.Today.AddDays(-7).AddHours(10), Plan.Monday(), Plan.Monday(2), Plan.Monday(3), Plan.Monday(4));
            var dates = course.KursTimeLine.OrderBy(d => d.StartTime).ToList();
            Plan.Lead(Session, leader, dates[0]);
            // Rows: past date plain, first Monday billed, second attended, third attended with an
            // absence reason, fourth plain.
            Plan.Book(Session, leader, dates[1], b => { b.Teilnehmer = false; b.Teamleiter = true; b.InAbrechnungEingetragen = true; });
            Plan.Book(Session, leader, dates[2], b => { b.Teilnehmer = false; b.Teamleiter = true; b.Anwesend = true; });
            Plan.Book(Session, leader, dates[3], b => { b.Teilnehmer = false; b.Teamleiter = true; b.Anwesend = true; b.AbwesenheitsGrund = "krank"; });
            Plan.Lead(Session, leader, dates[4]);

            using (var dialogs = new Dialogs(DialogResult.OK))
            {
                // With one selected entry removal is refused after one message and all five rows
                // stay.
                Assert.False(procHelper.setCourseLeadersDates(course, leader, false, new BindingList<courseLeader> { new courseLeader { Selected = true } }, true, null));
                Assert.Equal(1, dialogs.Answered);
            }
            Assert.Equal(5, Plan.Rows(leader).Count);

            var two = new BindingList<courseLeader> { new courseLeader { Selected = true }, new courseLeader { Selected = true } };
            // With two it goes ahead and keeps the past, billed and attended dates; the attended
            // one with an absence reason and the plain future one are removed.
            Assert.True(procHelper.setCourseLeadersDates(course, leader, false, two, true, null));
            Assert.Equal(new[] { dates[0].StartTime, dates[1].StartTime, dates[2].StartTime }, Plan.Rows(leader).Select(r => r.RefIDtblKursTimeline.StartTime).OrderBy(d => d));
        }

        [Fact]
        public void Requested_leaders_wait_for_confirmation_and_confirming_one_drops_the_other_requests()
        {
            var course = Plan.Course(Session, buchungsStatus.geplant, Plan.Monday(), Plan.Monday(2));
            var dates = course.KursTimeLine.OrderBy(d => d.StartTime).ToList();
            var first = Plan.Person(Session, "Erste", true);
            var second = Plan.Person(Session, "Zweite", true);
            var single = Plan.Person(Session, "Einzeln", true);
            centralTempDataStore.Instance().xpKursTermineLeiterLoad();

            // first is requested for the whole course, second for a list of its dates, single for
            // the second date only.
            Assert.True(procHelper.setCourseLeadersDatesAngefragt(course, first, true, new BindingList<courseLeader>(), true, null));
            Assert.True(procHelper.setCourseLeadersDatesAngefragtForTimeline(dates, second, true, true, null, new SplashScreenManager()));
            Assert.True(procHelper.setCourseLeadersDatesAngefragtForOneAppoinment(dates[1], single, true, new BindingList<courseLeader>(), true, null, new SplashScreenManager()));
            // Course-wide requests set AppointmentToConfirm, the one-date request
            // AppointmentToConfirmForThisDate.
            Assert.All(Plan.Rows(first).Concat(Plan.Rows(second)), r => Assert.True(r.Teamleiter && r.AppointmentToConfirm && !r.AppointmentToConfirmForThisDate));
            Assert.True(Assert.Single(Plan.Rows(single)).AppointmentToConfirmForThisDate);

            // Confirming first turns its requests into bookings, deletes second's requests and
            // leaves single's one-date request.
            procHelper.DeletePendingConfirmationsForCourseLeaders(Session, course, first, null);

            Assert.All(Plan.Rows(first), r => Assert.False(r.AppointmentToConfirm));
            Assert.Equal(2, Plan.Rows(first).Count);
            Assert.Empty(Plan.Rows(second));
            Assert.Single(Plan.Rows(single));
        }

        [Fact]
        public void Requesting_a_leader_for_some_dates_ignores_clashes_on_the_other_dates_of_the_course()
        {
            var leader = Plan.Person(Session, "Leiterin", true);
            var pool = Plan.Pool(Session);
            // The leader is busy on the first Monday only.
            Plan.Lead(Session, leader, Plan.Course(Session, pool, Plan.Room(Session), buchungsStatus.geplant, 8 * 60, Plan.Monday(1, 9)).KursTimeLine[0]);
            var course = Plan.Course(Session, pool, Plan.Room(Session), buchungsStatus.geplant, 90, Plan.Monday(), Plan.Monday(2));
            var second = course.KursTimeLine.Single(d => d.StartTime == Plan.Monday(2));

            using (var dialogs = new Dialogs(DialogResult.Yes))
            {
                // Only the free second date is requested, so no clash question is shown.
                Assert.True(procHelper.setCourseLeadersDatesAngefragtForTimeline(new List<tblKursTimeline> { second }, leader, true, true, null, new SplashScreenManager()));
                Assert.Equal(0, dialogs.Answered);
            }
            Assert.Single(Plan.Rows(leader), r => r.RefIDtblKursTimeline.AutoIDKursDates == second.AutoIDKursDates);
        }

        [Fact]
        public void Assistants_and_co_trainers_are_booked_with_their_role()
        {
            var course = Plan.Course(Session, buchungsStatus.geplant, Plan.Monday(), Plan.Monday(2));
            var assistant = Plan.Person(Session, "Assistent");
            var coTrainer = Plan.Person(Session, "CoTrainer");

            // Both people get one row per date with only their own role flag set.
            Assert.True(procHelper.setAssistentenDates(course, assistant, true, new BindingList<courseLeader>(), true, null, new SplashScreenManager()));
            Assert.True(procHelper.setCoAssistentenDates(course, coTrainer, true, new BindingList<courseLeader>(), true, null));

            Assert.Equal(2, Plan.Rows(assistant).Count(r => r.Assistent && !r.Teamleiter && !r.CoTrainer));
            Assert.Equal(2, Plan.Rows(coTrainer).Count(r => r.CoTrainer && !r.Teamleiter && !r.Assistent));
            // Only the co-trainer is returned for the course between DateTime.MinValue and the
            // third Monday, not the assistant.
            Assert.Equal(new[] { coTrainer.TNID }, procHelper.getCoAssistenceIDsOfOneCourse(course.GuidKursID, DateTime.MinValue, Plan.Monday(3), Session));
        }

        [Fact]
        public void A_co_trainer_with_a_clash_is_booked_on_the_free_dates_and_the_wait_form_closes()
        {
            var props = K3.classes.publicProperties.Instance().PropertiesClass;
            bool old = props.nutzeUeberschreibModusBeiKursleiterTerminierungen;
            try
            {
                props.nutzeUeberschreibModusBeiKursleiterTerminierungen = false;
                var coTrainer = Plan.Person(Session, "CoTrainer");
                var pool = Plan.Pool(Session);
                Plan.Lead(Session, coTrainer, Plan.Course(Session, pool, Plan.Room(Session), buchungsStatus.geplant, 8 * 60, Plan.Monday(1, 9)).KursTimeLine[0]);
                var course = Plan.Course(Session, pool, Plan.Room(Session), buchungsStatus.geplant, 90, Plan.Monday(), Plan.Monday(2));
                // The same wait form manager is passed in and checked after the call.
                var splash = new SplashScreenManager();

                using (new Dialogs(DialogResult.Yes))
                    Assert.True(procHelper.setCoAssistentenDates(course, coTrainer, true, new BindingList<courseLeader>(), true, null, splash));

                // The wait form is closed after the clash dialog, and only the free second date is
                // booked.
                Assert.False(splash.IsSplashFormVisible);
                Assert.Equal(Plan.Monday(2), Plan.Rows(coTrainer).Single(r => r.GuidIDKurs == course.GuidKursID).RefIDtblKursTimeline.StartTime);
            }
            finally
            {
                props.nutzeUeberschreibModusBeiKursleiterTerminierungen = old;
            }
        }

        [Fact]
        public void Cancelling_the_room_dialog_leaves_the_date_unchanged()
        {
            var room = Plan.Room(Session);
            var date = Plan.Course(Session, Plan.Pool(Session), room, buchungsStatus.geplant, 90, Plan.Monday()).KursTimeLine[0];
            // A second room gives the dialog an entry other than the current one.
            Plan.Room(Session);

            using (var dialogs = new Dialogs(DialogResult.Cancel))
            {
                HelperClassStreamHelper.changeTerminKursOrt(date);
                // One dialog was shown, and Cancel left the stored room unchanged.
                Assert.Equal(1, dialogs.Answered);
            }

            Assert.Equal(room.IDtblStandortDetails, globaleWerte.Instance().dbConnect.GetNewSession().GetObjectByKey<tblKursTimeline>(date.AutoIDKursDates).KursRaumID.IDtblStandortDetails);
        }

        /// <summary>Picks the given entry in the open drop-down dialog and clicks its OK button, as a person would.</summary>
        private sealed class RoomPicker : IDisposable
        {
            /// <summary>
            /// A Windows Forms timer ticks on the UI message loop, which a modal dialog keeps
            /// running, so the handler sees the open dialog.
            /// </summary>
            private readonly Timer timer = new Timer { Interval = 50 };

            public RoomPicker(string entry)
            {
                timer.Tick += (sender, e) =>
                {
                    // Takes the last visible modal form; until one is open a tick does nothing.
                    Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
                    if (dialog == null)
                        return;
                    // Selects the entry in the first combo box, then clicks the OK button, which
                    // closes the dialog with OK.
                    dialog.Controls.OfType<ComboBox>().First().SelectedItem = entry;
                    dialog.Controls.OfType<Button>().First(b => b.DialogResult == DialogResult.OK).PerformClick();
                };
                timer.Start();
            }

            public void Dispose()
            {
                // Stopping the timer keeps it from acting on dialogs of later tests.
                timer.Stop();
                timer.Dispose();
            }
        }
    }
}
