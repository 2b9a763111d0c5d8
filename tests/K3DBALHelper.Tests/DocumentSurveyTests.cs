using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using K3Daten;
using K3Daten.Data;
using Xunit;
using T = K3Daten.CustomDataExtensions.datatypes;

namespace K3DBALHelper.Tests
{
    public class DocumentSurveyTests : DatabaseTest
    {
        public DocumentSurveyTests(TestEnvironment environment) : base(environment) { }

        /// <summary>
        /// Builds a number-type question with the given text and days before course start.
        /// </summary>
        private static CustomDataExtensions Q(string text, int days = 0) => new CustomDataExtensions { Description = text, valueType = T.number, ToDoListDaysBeforeCourseStart = days };

        private static string Xml<X>(X value)
        {
            var w = new StringWriter();
            new XmlSerializer(typeof(X)).Serialize(w, value);
            return w.ToString();
        }

        /// <summary>A course of two dates in two rooms, led by A (both dates) and B (second date).</summary>
        private tblKursTimelineMainEntry Course(params CustomDataExtensions[] survey)
        {
            // The survey questions are stored on the template through setINITLanguage. Dates have
            // no start times; each date gets its leaders as Teamleiter rows and one ordinary
            // participant.
            var pool = new tblKursPool(Session) { KursBezeichung = Unique("Kurs") };
            var prices = new AdditionalPrices();
            prices.CustomDataSurvey.AddRange(survey);
            pool.setINITLanguage(prices);
            pool.Save();
            var ort = new tblKursstandorte(Session) { Standortname = "Zentrum" };
            var main = new tblKursTimelineMainEntry(Session) { Kursname = pool.KursBezeichung, KursIDReftblKursPool = pool };
            main.Save();
            var a = DocumentTests.Person(Session, "A" + Unique(""));
            var b = DocumentTests.Person(Session, "B" + Unique(""));
            foreach (var (raum, leaders) in new[] { ("Saal 1", new[] { a }), ("Saal 2", new[] { a, b }) })
            {
                var date = new tblKursTimeline(Session) { GuidKursID = main, KursIDReftblKursPool = pool, KursRaumID = new tblKursortDetails(Session) { Raum = raum, refTotblKurstandorte = ort } };
                date.Save();
                foreach (var l in leaders)
                    new tblNMKurseTeilnehmer(Session) { RefIDtblKursTimeline = date, RefIDtblTeilnehmer = l, Teamleiter = true }.Save();
                new tblNMKurseTeilnehmer(Session) { RefIDtblKursTimeline = date, RefIDtblTeilnehmer = DocumentTests.Person(Session, "TN"), Teilnehmer = true }.Save();
            }
            return main;
        }

        [Fact]
        public void A_contract_gets_its_course_survey_with_one_question_per_leader_and_room()
        {
            // {CourseLeader} and {Location} are placeholders that expand to one question per
            // leader and one per room.
            var main = Course(Q("Wie war {CourseLeader}?"), Q("Raum {Location}"), Q("Gesamt"));
            var tn = DocumentTests.Person(Session, Unique("Kunde"));
            // The participant's repGuid is cleared so the test can show that building the survey
            // assigns one.
            tn.repGuid = null;
            tn.Save();
            var contract = new tblTarifeTeilnehmer(Session) { RefToTeilnehmer = tn, GuidIDFromCourse = main };
            contract.Save();
            string a = main.KursTimeLine.First().TeilnehmerDesKurses.First(x => x.Teamleiter).RefIDtblTeilnehmer.DisplayName;
            string b = main.KursTimeLine.Last().TeilnehmerDesKurses.Last(x => x.Teamleiter).RefIDtblTeilnehmer.DisplayName;

            var survey = HelperClassStreamHelper.GetSurveyDataFromKurspool(contract);

            // A leads both dates but appears once; rooms are shown as "room (location)", and the
            // question without a placeholder stays as written.
            var expected = new[] { "Wie war " + a + "?", "Wie war " + b + "?", "Raum Saal 1 (Zentrum)", "Raum Saal 2 (Zentrum)", "Gesamt" };
            Assert.Equal(expected, survey.CustomerSurveyData.Select(q => q.Description).ToArray());
            Assert.False(string.IsNullOrEmpty(contract.repGuid));
            Assert.False(string.IsNullOrEmpty(tn.repGuid));
            // A new session reads the saved survey object from the database, not from this
            // session's cache.
            using (var s = globaleWerte.Instance().dbConnect.GetNewSession())
            {
                var stored = s.FindObject<tblSurveyData>(new BinaryOperator("ContractGuid", contract.repGuid));
                Assert.Equal((contract.AutoIDNMTeilnehmerTarife, tn.TNID, tn.repGuid, main.GuidKursID), (stored.ContractID, stored.ParticipantID, stored.ParticipantGuid, stored.CourseGuid.GuidKursID));
                Assert.Equal(expected, stored.getSurveyData().CustomerSurveyData.Select(q => q.Description).ToArray());
            }
            // Building from the course entry itself gives the same expanded questions.
            Assert.Equal(expected, HelperClassStreamHelper.GetSurveyDataFromKurspool(main).CustomerSurveyData.Select(q => q.Description).ToArray());
        }

        [Fact]
        public void A_survey_object_is_built_once_and_then_read_as_stored()
        {
            var main = Course(Q("Raum {Location}"));
            var survey = new tblSurveyData(Session) { CourseGuid = main, ContractGuid = Unique("c") };
            survey.Save();

            // The first read builds two room questions from the template and stores them in the
            // survey object.
            Assert.Equal(2, HelperClassStreamHelper.GetSurveyDataFromSurveyObject(survey).CustomerSurveyData.Count);
            var prices = new AdditionalPrices();
            prices.CustomDataSurvey.Add(Q("Neu"));
            main.KursIDReftblKursPool.setINITLanguage(prices);

            // After the template's questions change, the survey object still returns its stored
            // room questions.
            Assert.Equal(new[] { "Raum Saal 1 (Zentrum)", "Raum Saal 2 (Zentrum)" }, HelperClassStreamHelper.GetSurveyDataFromSurveyObject(survey).CustomerSurveyData.Select(q => q.Description).ToArray());
            var empty = Course();
            var none = new tblTarifeTeilnehmer(Session) { GuidIDFromCourse = empty };
            Assert.Empty(HelperClassStreamHelper.GetSurveyDataFromKurspool(none).CustomerSurveyData);
            // A course without questions yields an empty survey and stores no survey object.
            Assert.Null(Session.FindObject<tblSurveyData>(new BinaryOperator("CourseGuid", empty.GuidKursID)));
        }

        [Fact]
        public void The_statistics_list_one_row_per_answered_question_of_a_stored_form()
        {
            string bogen = Unique("Bogen");
            var data = new CustomDataExtensionListWithWorkFlow();
            data.data.Add(new CustomDataExtensionsWithWorkflow { Description = "Alter", valueType = T.number, value = "42" });
            data.data.Add(new CustomDataExtensionsWithWorkflow { Description = "Notiz", valueType = T.userInput, value = "frei" });
            // The file-type question's value "Ja" is expected to read as the boolean true.
            data.data.Add(new CustomDataExtensionsWithWorkflow { Description = "Ausweis", valueType = T.file, value = "Ja" });
            data.data.Add(new CustomDataExtensionsWithWorkflow { Description = "Farbe", valueType = T.comboStatic, value = "rot", listItems = "rot;blau" });
            // A non-numeric value for a number question gives 0.
            data.data.Add(new CustomDataExtensionsWithWorkflow { Description = "Wert", valueType = T.number, value = "viel" });
            new tblTeilnehmerCommonStorages(Session) { Description = bogen, RefTotblTeilnehmer = DocumentTests.Person(Session, "Muster"), ClassStorage = Xml(data) }.Save();

            centralTempDataStore.Instance().createParticipantsRelatedSurveyData();

            var rows = centralTempDataStore.Instance().dataToDisplayFromParticipantsSurveys.Where(r => r.Bogenname == bogen).ToList();
            // The free-text userInput question is left out of the statistics; the other four give
            // one row each.
            Assert.Equal(new[] { "Alter", "Ausweis", "Farbe", "Wert" }, rows.Select(r => r.Description).ToArray());
            Assert.Equal((42m, true, "rot", 0m), (rows[0].numberValues, rows[1].boolValues, rows[2].stringValues, rows[3].numberValues));
            Assert.All(rows, r => Assert.Equal("Muster", r.CustomerName));
            // All rows of one stored form share a single internalID.
            Assert.Single(rows.Select(r => r.internalID).Distinct());
        }

        [Fact]
        public void The_to_do_list_of_a_course_is_made_from_its_template_and_topped_up()
        {
            var main = Course();
            var todo = new ClassStorage();
            // The to-do items are stored on the template as serialised XML; "Raum buchen" is due 5
            // days before course start.
            todo.ToDoList.Add(Q("Raum buchen", 5));
            todo.ToDoList.Add(Q("Rechnung", 0));
            main.KursIDReftblKursPool.ToDoListInformation = Xml(todo);

            HelperClassStreamHelper.ToDoListGenerating(main);
            // The second call adds nothing, so two items remain.
            HelperClassStreamHelper.ToDoListGenerating(main);
            var items = new XPQuery<ToDoListsForCourses>(Session).Where(t => t.CourseReference.GuidKursID == main.GuidKursID).ToList();
            // The item with 5 days is still to be done, while the one with 0 days is already
            // marked done.
            Assert.Equal(new[] { ("Raum buchen", ToDoListsForCourses.stateDateToShow.toBeDone), ("Rechnung", ToDoListsForCourses.stateDateToShow.doneAlready) }, items.OrderBy(t => t.Description).Select(t => (t.Description, t.UsedOutPut)).ToArray());
            Assert.All(items, t => Assert.False(string.IsNullOrEmpty(t.repGuid)));

            todo.ToDoList.Add(Q("Material"));
            main.KursIDReftblKursPool.ToDoListInformation = Xml(todo);
            HelperClassStreamHelper.ToDoListGenerating(main);
            // The default call adds only the new "Material" item, while the call with false adds
            // all three again, giving two of each.
            HelperClassStreamHelper.ToDoListGenerating(main, false);

            var all = new XPQuery<ToDoListsForCourses>(Session).Where(t => t.CourseReference.GuidKursID == main.GuidKursID).Select(t => t.Description).ToList();
            Assert.Equal(new[] { "Material", "Material", "Raum buchen", "Raum buchen", "Rechnung", "Rechnung" }, all.OrderBy(d => d).ToArray());
        }
    }
}
