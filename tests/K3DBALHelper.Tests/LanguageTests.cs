/*
 * Database tests for the HelperClassStreamHelper routines that fill per-language text lists on
 * course templates, course categories and participants. Each test saves rows through the fixture's
 * Session, runs a routine either on a new unit of work or on the objects themselves, then reloads
 * through Fresh so assertions see stored state. The translation tests point the configured
 * translation base address at a local server for the call and restore it afterwards. Assertions
 * fix the language order each routine writes and which entry keeps the untranslated original.
 */
using System.Linq;
using DevExpress.Xpo;
using K3Daten;
using KursOrganizer;
using Xunit;
using L = K3Daten.languageChoise.languages;

namespace K3DBALHelper.Tests
{
    public class LanguageTests : DatabaseTest
    {
        public LanguageTests(TestEnvironment environment) : base(environment) { }

        /// <summary>
        /// Opens a new session on each call and finds the object whose property equals value,
        /// bypassing anything cached in the fixture's Session.
        /// </summary>
        private static T Fresh<T>(string property, object value) => globaleWerte.Instance().dbConnect.GetNewSession().FindObject<T>(new DevExpress.Data.Filtering.BinaryOperator(property, value));

        [Fact]
        public void Every_course_template_gets_its_texts_in_all_languages()
        {
            var pool = new tblKursPool(Session) { KursBezeichung = Unique("Yoga"), Bemerkung = "Matte mitbringen" };
            pool.Save();

            // The bulk routine works on its own unit of work, which is why the pool is saved
            // first.
            using (var uow = globaleWerte.Instance().dbConnect.GetNewUnitOfWork())
                HelperClassStreamHelper.setInitLanguageKursPool(uow);

            var data = Fresh<tblKursPool>("IDKursPool", pool.IDKursPool).getLanguages.LanguageData;
            Assert.Equal(new[] { L.English, L.Francais, L.Italiano, L.Default }, data.Select(d => d.language).ToArray());
            // Every language gets the template's name and note unchanged.
            Assert.All(data, d => Assert.Equal((pool.KursBezeichung, "Matte mitbringen"), (d.Kursbezeichung, d.Bemerkung)));
            // The routine leaves the loadOriginalValues flag off afterwards.
            Assert.False(languageChoise.loadOriginalValues);
        }

        [Fact]
        public void Missing_languages_are_added_and_the_default_entry_follows_the_template()
        {
            var pool = new tblKursPool(Session) { KursBezeichung = Unique("Pilates") };
            var start = new AdditionalPrices();
            start.LanguageData.Add(new kursPoolLanguageItems { language = L.English, Kursbezeichung = "Pilates EN" });
            start.LanguageData.Add(new kursPoolLanguageItems { language = L.Default, Kursbezeichung = "alt" });
            // The pool starts with an English text and a Default entry holding a different name.
            pool.setINITLanguage(start);
            pool.Save();

            using (var uow = globaleWerte.Instance().dbConnect.GetNewUnitOfWork())
                HelperClassStreamHelper.setInitLanguageKursPool(uow);

            var data = Fresh<tblKursPool>("IDKursPool", pool.IDKursPool).getLanguages.LanguageData.ToDictionary(d => d.language, d => d.Kursbezeichung);
            // Four entries means English was kept and not added twice.
            Assert.Equal(4, data.Count);
            // English keeps its own text, French and Italian are added from the template, and
            // Default is overwritten with the template name.
            Assert.Equal(new[] { "Pilates EN", pool.KursBezeichung, pool.KursBezeichung, pool.KursBezeichung }, new[] { data[L.English], data[L.Francais], data[L.Italiano], data[L.Default] });
        }

        [Fact]
        public void A_single_template_and_a_single_participant_are_filled_in_their_session()
        {
            var pool = new tblKursPool(Session) { KursBezeichung = Unique("Tanz"), Keywords = "Salsa" };
            pool.Save();
            var tn = new tblTeilnehmer(Session) { Nachname = Unique("N"), Qualifikationen = "Trainerin" };
            tn.Save();

            // The single-item routines act on the passed objects and need no unit of work.
            HelperClassStreamHelper.setInitLanguageSingleKursPoolItem(pool);
            HelperClassStreamHelper.setInitLanguageParticipants(tn);

            var data = Fresh<tblKursPool>("IDKursPool", pool.IDKursPool).getLanguages.LanguageData;
            // This routine writes the enGB, frFR, nlNL, deDE set, unlike the bulk routine above.
            Assert.Equal(new[] { L.enGB, L.frFR, L.nlNL, L.deDE }, data.Select(d => d.language).ToArray());
            Assert.All(data, d => Assert.Equal("Salsa", d.Keywords));
            var tl = Fresh<tblTeilnehmer>("TNID", tn.TNID).getLanguages.data;
            Assert.Equal(new[] { L.German, L.French, L.Italian, L.English }, tl.Select(d => d.language).ToArray());
            Assert.All(tl, d => Assert.Equal("Trainerin", d.Qualifikationen));
        }

        /// <summary>Runs an auto-translation against the stand-in translation service.</summary>
        private static void AutoTranslate(System.Action<UnitOfWork> translate)
        {
            // The base address is saved before the swap so finally can restore it even when
            // translation throws; the server is disposed only after that.
            var props = K3.classes.publicProperties.Instance().PropertiesClass;
            string address = props.GoogleTranslateBasisAdresse;
            using (var server = new Stubs.StandInServer())
            {
                props.GoogleTranslateBasisAdresse = server.BaseAddress;
                try
                {
                    using (var uow = globaleWerte.Instance().dbConnect.GetNewUnitOfWork())
                        translate(uow);
                }
                finally
                {
                    props.GoogleTranslateBasisAdresse = address;
                }
            }
        }

        [Fact]
        public void Course_categories_are_translated_through_the_translation_service()
        {
            var cat = new tblCourseCategory(Session) { Beschreibung = Unique("Fitness"), BeschreibungsTextFormatiert = @"{\rtf1\ansi Kraft und Ausdauer}", Keywords = "Sport" };
            cat.Save();
            var done = new tblCourseCategory(Session) { Beschreibung = Unique("Wellness") };
            var en = new basisGruppenLanguages();
            en.data.Add(new basisGruppenLanguageItem { language = L.en, Beschreibung = "Wellness EN" });
            done.setINITLanguage(en);
            // done already has an English entry, so only its missing languages should be filled.
            done.Save();
            AutoTranslate(HelperClassStreamHelper.setInitLanguageBasisGroupsKursCategoryAutoTranslate);

            var data = Fresh<tblCourseCategory>("Beschreibung", cat.Beschreibung).getLanguages.data;
            // Only the first four entries are checked, in the order en, fr, it, de.
            Assert.Equal(new[] { L.en, L.fr, L.it, L.de }, data.Take(4).Select(d => d.language).ToArray());
            foreach (var (d, code) in data.Take(3).Zip(new[] { "en", "fr", "it" }, (d, c) => (d, c)))
            {
                // Each translated RTF holds the language code in brackets before the original
                // text; (?s) lets the pattern cross line breaks.
                Assert.Matches(@"(?s)\[" + code + @"\].*Kraft und Ausdauer", d.BeschreibungsTextFormatiert);
                // Description and keywords are copied, not translated.
                Assert.Equal((cat.Beschreibung, "Sport"), (d.Beschreibung, d.Keywords));
            }
            // The German entry keeps the original RTF.
            Assert.Equal(cat.BeschreibungsTextFormatiert, data[3].BeschreibungsTextFormatiert);
            var topped = Fresh<tblCourseCategory>("Beschreibung", done.Beschreibung).getLanguages.data.ToDictionary(d => d.language, d => d.Beschreibung);
            // An existing English text is kept and the others take the untranslated description.
            Assert.Equal(new[] { "Wellness EN", done.Beschreibung, done.Beschreibung, done.Beschreibung }, new[] { topped[L.en], topped[L.fr], topped[L.it], topped[L.de] });
        }

        [Fact]
        public void Participant_notes_are_translated_into_their_own_languages()
        {
            var tn = new tblTeilnehmer(Session) { Nachname = Unique("Notiz"), NotizSonstiges = @"{\rtf1\ansi Gern am Abend}", NotizExtension = @"{\rtf1\ansi Rollstuhl}" };
            tn.Save();
            AutoTranslate(HelperClassStreamHelper.setInitLanguageParticipantsAutoTranslate);

            var data = Fresh<tblTeilnehmer>("TNID", tn.TNID).getLanguages.data;
            Assert.Equal(new[] { L.English, L.French, L.Italian, L.German }, data.Select(d => d.language).ToArray());
            foreach (var (d, code) in data.Take(3).Zip(new[] { "en", "fr", "it" }, (d, c) => (d, c)))
                Assert.Matches(@"(?s)\[" + code + @"\].*Gern am Abend.*\|.*\[" + code + @"\].*Rollstuhl", d.NotizSonstiges + "|" + d.NotizExtension);
            // The German entry keeps both notes as entered.
            Assert.Equal((tn.NotizSonstiges, tn.NotizExtension), (data[3].NotizSonstiges, data[3].NotizExtension));
        }
    }
}
