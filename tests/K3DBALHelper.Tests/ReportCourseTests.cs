/*
 * Books five people with different role flags on a course with one date a week back and one a week
 * ahead. It then checks which of them the procHelper place counts include.
 */
using System;
using System.Linq;
using K3Daten;
using Xunit;
using static K3DBALHelper.Tests.ReportData;

namespace K3DBALHelper.Tests
{
    public class ReportCourseTests : DatabaseTest
    {
        public ReportCourseTests(TestEnvironment e) : base(e) { }

        [Fact]
        public void Places_of_a_course_count_each_person_once_per_role()
        {
            var kurs = Course(Session, Unique("K40-"), DateTime.Today.AddDays(-7), DateTime.Today.AddDays(7));
            Book(kurs, Person(Session, "Alt"), null, 0);
            Book(kurs, Person(Session, "Neu"));
            Book(kurs, Person(Session, "Wart"), n => n.WarteListe = true);
            Book(kurs, Person(Session, "Int"), n => n.Unentschlossen = true, 1);
            Book(kurs, Person(Session, "Leit"), n => n.Teamleiter = true);

            // Two places: Alt on the past date and Neu on both dates count once each, while
            // waiting list, undecided and team leader bookings do not.
            Assert.Equal(2, procHelper.belegteKursPlaetze(kurs.GuidKursID, Session));
            // Only Neu has a date from today on, because Alt's single date lies a week back.
            Assert.Equal(1, procHelper.belegteKursPlaetzeAbHeute(kurs.GuidKursID, Session));
            Assert.Equal(1, procHelper.belegteKursPlaetzeWarteListe(kurs.GuidKursID, Session));
            Assert.Equal(1, procHelper.belegteKursPlaetzeInteressenten(kurs.GuidKursID, Session));
            Assert.Equal(4, procHelper.belegteKursPlaetzeMitInteressenten(kurs.GuidKursID, Session));
            // An unknown course id gives 0 rather than an error.
            Assert.Equal(0, procHelper.belegteKursPlaetze(Guid.NewGuid()));
        }
    }
}
