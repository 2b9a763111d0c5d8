/*
 * Tests the organisation, relation, credit-point and project lookups in HelperClassStreamHelper,
 * procHelper and DataHelper against persons created in the database. Bosses and subordinates are
 * resolved only within a group. Superiors, payers, login users and segments are found through
 * relation data stored on or linked to a person. Credit points from attended dates are written
 * into a person's course-unit counters. Several tests change global singletons (publicProperties,
 * DataHelper.SelectedProject) and restore them in finally blocks, because those values are shared
 * by every later test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using K3.classes;
using K3Daten;
using K3Daten.Data;
using Xunit;
using static K3DBALHelper.Tests.ReportData;

namespace K3DBALHelper.Tests
{
    public class ParticipantRelationTests : DatabaseTest
    {
        public ParticipantRelationTests(TestEnvironment e) : base(e) { }

        /// <summary>
        /// Serializes a value with XmlSerializer into a string, so person and pool fields that hold
        /// XML text can be filled the same way the application stores them.
        /// </summary>
        private static string Xml<T>(T value)
        {
            var w = new StringWriter();
            new XmlSerializer(typeof(T)).Serialize(w, value);
            return w.ToString();
        }

        [Fact]
        public void Bosses_and_subordinates_follow_the_organisation_within_the_group()
        {
            string gruppe = Unique("G");
            // Creates a person in a group (the test's group unless g is given) and places it under
            // chef in the organisation tree.
            tblTeilnehmer Glied(string name, tblTeilnehmer chef, string g = null)
            {
                var p = Person(Session, Unique(name));
                p.GroupIndexRepGuid = g ?? gruppe;
                p.ParentInOrganisation = chef;
                p.Save();
                return p;
            }
            var ceo = Glied("Ceo", null);
            var cto = Glied("Cto", ceo);
            var dev1 = Glied("Dev", cto);
            var dev2 = Glied("Dev", cto);
            // Reports to ceo but sits in a different group, so the organisation lookups must not
            // connect it to ceo.
            var fremd = Glied("Fremd", ceo, Unique("X"));
            // A top-level company entry in the same group. The subordinate assertion expects it
            // not to appear among ceo's subordinates.
            var firma = Glied("Firma", null);
            firma.isFirmenEintrag = true;
            firma.Save();
            // The organisation queries below are expected to see the persons just saved, so the
            // in-memory participant store is reloaded first.
            centralTempDataStore.Instance().xpTeilnehmerLoad();
            var h = new HelperClassStreamHelper();

            // Bosses come nearest first: the direct boss cto, then ceo.
            Assert.Equal(new[] { cto.TNID, ceo.TNID }, h.GetAllBosses(dev1).Select(x => x.TNID));
            // Subordinates include indirect ones (dev1 and dev2 under cto) and leave out fremd,
            // whose group differs from ceo's.
            Assert.Equal(new[] { cto.TNID, dev1.TNID, dev2.TNID }, h.GetAllSubordinates(ceo).Select(x => x.TNID));
            Assert.Empty(h.GetAllBosses(fremd));
            // A person with no group or boss yields null rather than an empty result, unlike
            // fremd.
            Assert.Null(h.GetAllBosses(Person(Session, Unique("Los"))));
        }

        [Fact]
        public void Superior_segments_payer_and_login_user_are_found()
        {
            var chef = Person(Session, Unique("Chef"));
            var p = Person(Session, Unique("Mit"));
            // Two extended relations: "Kollege" pointing back at p itself and "Vorgesetzter"
            // pointing at chef.
            p.extendedRelationshipMapping = Xml(new extendedRelationsList { Data = { new extendedRelations { RelationDescription = "Kollege", TNID_Relation = p.TNID }, new extendedRelations { RelationDescription = "Vorgesetzter", TNID_Relation = chef.TNID } } });
            p.GroupIndexRepGuid = Unique("G");
            p.SNUsername = Unique("user");
            p.Save();
            var zahler = Person(Session, Unique("Zahler"));
            zahler.GroupIndexRepGuid = p.GroupIndexRepGuid;
            zahler.Payer = true;
            zahler.Save();

            // The third argument lists relation names separated by semicolons. "Chefin" matches
            // nothing and "Vorgesetzter" matches chef.
            Assert.Equal(chef.TNID, HelperClassStreamHelper.getSuperiorData(p, Session, "Chefin;Vorgesetzter").TNID);
            var props = publicProperties.Instance().PropertiesClass;
            string vorher = props.VorgesetztenDefinitionBeziehungseigenschaften;
            // With a null third argument the global relation definition is used instead. It is
            // saved here and restored in finally, because the property object is shared by all
            // tests.
            try
            {
                props.VorgesetztenDefinitionBeziehungseigenschaften = "";
                Assert.Null(HelperClassStreamHelper.getSuperiorData(p, Session, null));
                props.VorgesetztenDefinitionBeziehungseigenschaften = "Kollege";
                // "Kollege" now selects the relation that points at p itself, so p is returned as
                // its own superior.
                Assert.Equal(p.TNID, HelperClassStreamHelper.getSuperiorData(p, Session, null).TNID);
            }
            finally
            {
                props.VorgesetztenDefinitionBeziehungseigenschaften = vorher;
            }

            // The expected result is zahler, the person flagged as payer in p's group, not chef
            // from the relation list.
            Assert.Equal(zahler.TNID, procHelper.getSuperiorOrCompany(p, Session).TNID);
            Assert.Equal(p.TNID, HelperClassStreamHelper.GetUserByLogin(p.SNUsername, Session).TNID);
            Assert.Null(HelperClassStreamHelper.GetUserByLogin(Unique("niemand"), Session));

            var segment = Person(Session, Unique("Seg"));
            segment.ZusatzID = Unique("S");
            segment.Save();
            // One relation row with chef as boss, p as subordinate and the segment referenced by
            // its ZusatzID.
            new tblTeilnehmerRelations(Session) { RefBossGuid = chef.repGuid, RefSubordinateGuid = p.repGuid, RefSegmentID = segment.ZusatzID }.Save();
            Assert.Equal(new[] { segment.TNID }, HelperClassStreamHelper.GetUserSegments(Session, p.repGuid).Select(x => x.TNID));
            // The segment is found from the boss side as well. This overload receives the relation
            // rows as a preloaded collection.
            Assert.Equal(new[] { segment.TNID }, HelperClassStreamHelper.GetUserSegments(Session, chef.repGuid, new DevExpress.Xpo.XPCollection<tblTeilnehmerRelations>(Session)).Select(x => x.TNID));
        }

        [Fact]
        public void Credit_points_of_attended_dates_are_summed_into_the_participant()
        {
            var kurs = Course(Session, Unique("CP-"), DateTime.Today, DateTime.Today.AddDays(1));
            var pool = kurs.KursIDReftblKursPool;
            // The course pool defines credit points per lesson: 1.5 for the first and 2 for the
            // second.
            pool.CreditPointInformationPerLesson = Xml(new CreditPointDetailsList { CreditPointsList = { new CreditPointDetails { CreditPoints = 1.5m }, new CreditPointDetails { CreditPoints = 2m } } });
            pool.Save();
            var p = Person(Session, Unique("Cp"));
            // The last argument selects the course date: date 0 is attended as participant at 80
            // percent, date 1 as team leader.
            Book(kurs, p, n => { n.Teilnehmer = true; n.AttendanceInPercent = 80; }, 0);
            Book(kurs, p, n => n.Teamleiter = true, 1);
            var manuell = new CourseUnitCounter();
            // A manually entered counter item that must survive the summarizing.
            manuell.data.Add(new CourseUnitCounterItems { courseUnits = 5, AdditionalNote = "manuell" });
            p.setCourseUnitCounters(manuell);
            p.Save();
            var props = publicProperties.Instance().PropertiesClass;
            bool vorher = props.KurseinheitenZählerDarfNichtNegativWerden;
            try
            {
                props.KurseinheitenZählerDarfNichtNegativWerden = true;
                HelperClassStreamHelper.SummarizeCreditPointsToTeilnehmerData(p);
                // Run twice so the test proves a second run does not add the date entries again.
                HelperClassStreamHelper.SummarizeCreditPointsToTeilnehmerData(p);
                var items = p.getCourseUnitCounters().data;
                // The manual 5 units stay first, then one item per date with that lesson's credit
                // points.
                Assert.Equal(new[] { 5m, 1.5m, 2m }, items.Select(i => i.courseUnits));
                // The attendance of 80 percent is stored as the fraction 0.8, and both user fields
                // hold the test user.
                Assert.Equal((0.8m, TestEnvironment.UserName, TestEnvironment.UserName), (items[1].percentageOfAttendance, items[1].createdBy, items[1].LastModifiedBy));
                // The team-leader date is labelled "Vortragender" and linked to the course by its
                // guid.
                Assert.Equal(("Vortragender", kurs.GuidKursID.ToString()), (items[2].AdditionalDescription, items[2].GuidIDFromCourse));

                // With the setting off, the same call leaves only the manual item in the counters.
                props.KurseinheitenZählerDarfNichtNegativWerden = false;
                HelperClassStreamHelper.SummarizeCreditPointsToTeilnehmerData(p);
                Assert.Equal("manuell", p.getCourseUnitCounters().data.Single().AdditionalNote);
            }
            finally
            {
                props.KurseinheitenZählerDarfNichtNegativWerden = vorher;
            }
        }

        [Fact]
        public void The_members_of_a_project_are_the_groups_of_its_attached_persons()
        {
            var projekt = new Projects(Session);
            projekt.Save();
            var leiter = Person(Session, Unique("Pl"));
            // The leader heads its own group and is the person attached to the project.
            leiter.GroupIndex = leiter.TNID;
            leiter.ProjectReference = projekt;
            leiter.Save();
            var kollege = Person(Session, Unique("Kol"));
            // Joins the leader's group without being attached to the project itself.
            kollege.GroupIndex = leiter.TNID;
            kollege.Save();
            var andere = Person(Session, Unique("And"));
            andere.GroupIndex = andere.TNID;
            andere.Save();
            var vorher = DataHelper.SelectedProject;
            try
            {
                DataHelper.SelectedProject = projekt;
                int[] erwartet = { leiter.TNID, kollege.TNID };
                // Project members are the whole groups of the attached persons. The results are
                // sorted because their order is not part of the assertion.
                Assert.Equal(erwartet, DataHelper.GetAllPersonsForProject.OrderBy(x => x));
                Assert.Equal(erwartet, DataHelper.GetAllPersonsForProjectMitSession(globaleWerte.Instance().dbConnect.GetNewSession()).OrderBy(x => x));
                // Starting from kollege alone, the whole group of leiter is returned.
                Assert.Equal(erwartet, DataHelper.GetAllGroupIndexedPersonsIdList(new List<int> { kollege.TNID }, Session).Select(x => x.TNID).OrderBy(x => x));
                // The id -5 matches no person and is dropped instead of causing an error.
                Assert.Equal(new[] { andere.TNID }, DataHelper.GetAllPersonsFromIdList(new List<int> { andere.TNID, -5 }, Session).Select(x => x.TNID));
                DataHelper.SelectedProject = null;
                Assert.Empty(DataHelper.GetAllPersonsForProject);
            }
            finally
            {
                DataHelper.SelectedProject = vorher;
            }
        }
    }
}
