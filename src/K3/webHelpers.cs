/*
 * Publishes local course data into rows of the web database's course table (tblKursDetailsProc).
 * It creates missing rows, rewrites existing ones on request and removes rows whose local source
 * is gone, cancelled or soft-deleted. The list methods walk the scheduled entries they receive and
 * find each web row by course GUID, and also by language when multi-language support is on. They
 * then hand the entry and the row to copyEintragWebListe, which fills the columns and saves;
 * undated pool offers, memberships and products have their own copy methods keyed by other GUID
 * columns. In multi-language mode the global language in languageChoise is switched before each
 * pass, because the copy methods read it for captions and for the row's language column. The copy
 * methods share cached lists of groups, detailed groupings and categories, and most row changes
 * are committed one by one, so an interrupted run keeps what was already written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using KursOrganizer;
using K3Daten;
using DevExpress.Xpo;
using K3.classes;
using DevExpress.Data.Filtering;
using DevExpress.XtraEditors;
using System.Threading.Tasks;
using System.Data;
using System.Globalization;


namespace K3
{
    public class webHelpers
    {
        /// <summary>
        /// Settings object taken once when the type is initialised. The sync switches (undated
        /// offers, memberships, video and Moodle modes) and the price captions below are read
        /// through this field, while some lines fetch the settings again from publicProperties.
        /// </summary>
        private static CProperties PropertiesClass = publicProperties.Instance().PropertiesClass;
        /// <summary>
        /// Course groups from the local database, read into memory once at type initialisation
        /// through a session of their own. The copy methods match a group text against Beschreibung
        /// here to get sort order, formatted description and repGuid. Groups added after this type
        /// is first used are not in the list.
        /// </summary>
        private static List<tblKursGruppen> xpGruppen = new XPQuery<tblKursGruppen>(globaleWerte.Instance().dbConnect.GetNewSession()).ToList();
        /// <summary>
        /// Course categories, cached the same way and matched against the category text of a pool
        /// entry, product or membership.
        /// </summary>
        private static List<tblCourseCategory> xpCategory = new XPQuery<tblCourseCategory>(globaleWerte.Instance().dbConnect.GetNewSession()).ToList();
        /// <summary>
        /// Detailed course groupings, cached the same way. Only the scheduled-course and
        /// undated-offer copies look them up.
        /// </summary>
        private static List<tblCoursGroupingDetailed> xpDetailed = new XPQuery<tblCoursGroupingDetailed>(globaleWerte.Instance().dbConnect.GetNewSession()).ToList();



        /// <summary>
        /// Holt diejenigen Kurse aus der Abrechnungssoftware welche im Webinterface fehlen
        /// Es werden bei neu erstellten Kursen automatisch die dazugehörenden Felder aktualisiert
        /// </summary>
        public static void EintragKursListeWebEinfach(XPCollection<tblKursTimelineMainEntry> dt, Datenbank.DBAL.CDBAL dbConnectWeb, DevExpress.XtraSplashScreen.SplashScreenManager spla, IWin32Window window, bool mitUpdateAllerZeilen = false, bool updateTeilnehmer = false, bool checkDeletedCourses = true)
        {
            // Full sync from the local schedule to the web database. In single-language mode the
            // order is scheduled courses, undated offers, memberships, products, then the
            // confirm-and-delete check. Both modes end by removing web rows for cancelled and for
            // soft-deleted local entries. The wait form is opened here unless already visible and
            // is closed at the end.
            if (!spla.IsSplashFormVisible)
                spla.ShowWaitForm();

            // GUID strings of every entry passed in, including the internal course and the courses
            // skipped below. A web row whose GuidKursID is not in this list counts as deleted
            // locally in the check near the end, so passing only part of the schedule makes the
            // other rows look deleted.
            List<string> dict = dt.Select(c => c.GuidKursID.ToString()).ToList();

            // Number of names in the language enum. The multi-language loop casts each index from
            // zero up to this count back to the enum, so it relies on the enum values running 0,
            // 1, 2 and so on without gaps.
            int repEingaengeKursorteMAX = Enum.GetNames(typeof(languageChoise.languages)).Length; //alle Sprachen durchgehen

            var internalGuid = string.Empty;
            // GUID of the system-internal course entry from the settings; that entry is left out
            // of every course loop. When the setting is empty, intG stays Guid.Empty and only
            // entries with an empty GUID are left out; Guid.Parse throws on a value that is not a
            // GUID.
            internalGuid = publicProperties.Instance().PropertiesClass.GuidInternalCourses;
            Guid intG = Guid.Empty;
            if (!string.IsNullOrEmpty(internalGuid))
                intG = Guid.Parse(internalGuid);

            if (!languageChoise.useMultiLanguageSupport)             //die gesamte Schleife nur einmal durchlaufen, wenn die Mehrsprachigkeit nicht unterstützt werden soll
            {
                // Single-language path: one unit of work on the data layer handed in by the caller
                // holds all web changes. Each course, offer, membership and product is committed
                // right after its copy, so a failure later in the run does not undo earlier rows.
                using (var uow = new UnitOfWork(dbConnectWeb.dbSessionDL()))
                {
                    // The progress total counts every entry passed in, but only courses that reach
                    // the bookable branch advance the counter. With 10 entries of which 3 are
                    // skipped, the text runs from 1 of 10 up to 7 of 10.
                    int bisher = dt.Count;
                    int bisherIt = 1;
                    foreach (var dr in dt.Where(x => x.GuidKursID != intG))//das systeminterne kurs entry nicht auswerten
                    {
                        dr.updateCalculatedFields(); //felder aktualisieren (Buchungsstatus sollte verwendet werden Datum für Webinterface setzen, )

                        // The entry is re-read from its session's database, so the pool booking
                        // settings checked next come from the stored record and not from values
                        // held in memory.
                        dr.Session.Reload(dr); //irgendwie kam manchmal komishc wurde immer auf Prosofort gesetzt
                        //Kurse welche als gestrichen auskommen nicht berücksichtigen
                        if (dr.KursIDReftblKursPool.courseBookingOptionsGeneral != tblKursPool.webSchnittstelleBuchungsmechanismus.kursIstNichtBuchbar && dr.KursIDReftblKursPool.isSpontanNutzbar == false)
                        {
                            // Only courses whose pool allows some kind of booking and that are not
                            // undated pool offers get here; undated offers are written by their
                            // own loop further down.
                            spla.SetWaitFormDescription(string.Format(TranslationStrings.TLS_Webdatenwerdenuebertragen, bisherIt, bisher));
                            bisherIt++;
                            //hier prüfen ob es schon einen Kurs in der Web DB gibt wenn ja belassen
                            //wenn nein dann diese Zeile anlegen
                            tblKursDetailsProc tblkursdet = dbLookUp.getWebKursByGuid(dr.GuidKursID.ToString(), uow);

                            // Existing web rows are only rewritten when mitUpdateAllerZeilen is
                            // set. Otherwise they are left as they are, and a row is only created
                            // for a course that has none yet.
                            if (tblkursdet != null && mitUpdateAllerZeilen)
                            {
                                // The existing row is rewritten in place; participant, waiting
                                // list and make-up counts are refreshed only when updateTeilnehmer
                                // is set.
                                copyEintragWebListe(dr, tblkursdet, updateTeilnehmer, window);
                                // copyEintragWebListe ends with Save, which inside a unit of work
                                // only queues the change; this commit sends it to the web
                                // database.
                                uow.CommitChanges();
                            }
                            else if (tblkursdet == null)
                            {
                                // A new row is only made for a course held in a room that belongs
                                // to a location and booked for no particular customer.
                                if (dr.KursRaumID != null && dr.KursRaumID.tblKursstandorte != null && dr.AttachedCustomer == null)
                                {//kurse ohne Kursort sind nicht relevant für die Anbindung (Trainings bzw. firmeninterne schulungen)
                                    // The fresh row is created in the same unit of work, so the
                                    // commit below inserts it together with all values copied into
                                    // it.
                                    tblkursdet = new tblKursDetailsProc(uow);

                                    // For a new row the participant numbers are always filled,
                                    // whatever updateTeilnehmer says, so a newly published course
                                    // starts with current counts.
                                    copyEintragWebListe(dr, tblkursdet, true, window);
                                    uow.CommitChanges();
                                }
                            }
                        }
                    }

                    // Undated pool offers (isSpontanNutzbar and Aktiv) get one web row each, keyed
                    // by the pool record's repGuid in unscheduledCourseRepGuidFromKursPool. Both
                    // branches below run the same copy, so new and existing rows end up with the
                    // same values.
                    if (PropertiesClass.useUnscheduledCoursesInWebshop)
                    {
                        // The pool is read through the default local session, while the rows are
                        // found and written through the web unit of work.
                        var kurspool = new XPQuery<tblKursPool>(XpoDefault.Session);

                        var kursPoolKursebenNichtTermingebunden = kurspool.Where(c => c.isSpontanNutzbar == true && c.Aktiv == true);

                        foreach (var kursPoolKurse in kursPoolKursebenNichtTermingebunden)
                        {
                            // Rows are committed right after each copy, so a later lookup in the
                            // same or the next run finds them in the database instead of creating
                            // a second row.
                            var tblkursdet = uow.FindObject<tblKursDetailsProc>(new BinaryOperator("unscheduledCourseRepGuidFromKursPool", kursPoolKurse.repGuid));

                            if (tblkursdet == null)
                            {
                                tblkursdet = new tblKursDetailsProc(uow);
                                copyEintragWebListeForUnscheduledCourses(kursPoolKurse, tblkursdet);
                            }
                            else
                                copyEintragWebListeForUnscheduledCourses(kursPoolKurse, tblkursdet);


                            uow.CommitChanges();
                        }

                    }

                    //Alle Mitgliedschaften als WebeintragungProd darstellen
                    if (PropertiesClass.UseAbonnementsInWeb)
                    {
                        // Memberships are split into two complementary sets, visible and active
                        // versus the rest, so every membership gets a row. The copy method marks
                        // rows of the second set as not published and gives them the not-bookable
                        // mechanism, so they are written, not removed.
                        var mitgliedschaften = new XPQuery<tblMitgliedschaft>(XpoDefault.Session);

                        //nur einmal updaten wenn aktiv
                        var mitgliedschaftenGood = mitgliedschaften.Where(c => c.aktiv && c.isVisibleOnWebSelection);

                        foreach (var mitgliedschaft in mitgliedschaftenGood)
                        {
                            // Memberships are matched by their repGuid in
                            // RepGuidFromMitgliedschaften, the column the membership copy fills.
                            var tblkursdet = uow.FindObject<tblKursDetailsProc>(new BinaryOperator("RepGuidFromMitgliedschaften", mitgliedschaft.repGuid));

                            if (tblkursdet == null)
                            {
                                tblkursdet = new tblKursDetailsProc(uow);
                                copyEintragWebListeForMitgliedschaftenAsWebResources(mitgliedschaft, tblkursdet);
                            }
                            else
                            {
                                copyEintragWebListeForMitgliedschaftenAsWebResources(mitgliedschaft, tblkursdet);
                            }

                            uow.CommitChanges();
                        }

                        //nicht buchbare Mitgliedschaften dürfen auch nicht im Webshop erscheinen
                        var mitgliedschaftenZuLoeschen = mitgliedschaften.Where(c => c.aktiv == false || c.isVisibleOnWebSelection == false);

                        foreach (var mitgliedschaft in mitgliedschaftenZuLoeschen)
                        {
                            // Same lookup and copy as for the visible set; a hidden or inactive
                            // membership without a row still gets one, marked as not bookable.
                            var tblkursdet = uow.FindObject<tblKursDetailsProc>(new BinaryOperator("RepGuidFromMitgliedschaften", mitgliedschaft.repGuid));

                            if (tblkursdet == null)
                            {
                                tblkursdet = new tblKursDetailsProc(uow);
                                copyEintragWebListeForMitgliedschaftenAsWebResources(mitgliedschaft, tblkursdet);
                            }
                            else
                            {
                                copyEintragWebListeForMitgliedschaftenAsWebResources(mitgliedschaft, tblkursdet);
                            }

                            uow.CommitChanges();
                        }
                    }


                    //Alle Produkte als WebeintragungProd darstellen
                    if (PropertiesClass.HasVideoContentMode)
                    {
                        // Products shown as single products each get a row keyed by their ID in
                        // GuidIDFromProducts.
                        var products = new XPQuery<tblProducts>(XpoDefault.Session);

                        //nur einmal updaten wenn aktiv
                        var productsSingle = products.Where(c => c.ShowAsSingleProductForWarehouse);

                        foreach (var product in productsSingle)
                        {
                            // The product ID is matched in its string form, as written by the
                            // product copy.
                            var tblkursdet = uow.FindObject<tblKursDetailsProc>(new BinaryOperator("GuidIDFromProducts", product.ID));

                            if (tblkursdet == null)
                            {
                                tblkursdet = new tblKursDetailsProc(uow);
                                copyEintragWebListeForProductsAsWebResources(product, tblkursdet);
                            }
                            else
                            {
                                copyEintragWebListeForProductsAsWebResources(product, tblkursdet);
                            }

                            uow.CommitChanges();
                        }
                    }

                    // Moodle products are a subset of the single products above, so with both
                    // modes on they are copied twice in one run. The second pass finds the row
                    // made by the first through the same GuidIDFromProducts key and just rewrites
                    // it.
                    if (PropertiesClass.HasMoodleContentMode)
                    {//nicht nur für Video sondern auch für Moodle - alternativ vielleicht MoodleAssociatedProduct abfragen
                        var moodleprods = new XPQuery<tblProducts>(XpoDefault.Session);

                        //nur einmal updaten wenn aktiv
                        var moodleprodsSingle = moodleprods.Where(c => c.ShowAsSingleProductForWarehouse && c.MoodleAssociatedProduct);

                        foreach (var product in moodleprodsSingle)
                        {
                            var tblkursdet = uow.FindObject<tblKursDetailsProc>(new BinaryOperator("GuidIDFromProducts", product.ID));

                            if (tblkursdet == null)
                            {
                                tblkursdet = new tblKursDetailsProc(uow);
                                copyEintragWebListeForProductsAsWebResources(product, tblkursdet);
                            }
                            else
                            {
                                copyEintragWebListeForProductsAsWebResources(product, tblkursdet);
                            }

                            uow.CommitChanges();
                        }

                    }

                    //Kurse welche in der Web DB auftauchen sind nicht vorhanden, dann diese löschen
                    var dictDeletedCourses = new XPQuery<tblKursDetailsProc>(uow);

                    // Undated offers, products and memberships are excluded. Their GuidKursID is
                    // Guid.Empty and never appears in the local list.
                    var dictDeletedCoursesGood = dictDeletedCourses.Where(c => !dict.Contains(c.GuidKursID) && c.isUnscheduledCourse == false && c.GuidKursID != Guid.Empty.ToString());

                    //ist im Loading Prozess ein Hindernis - zum nächsten Feld weiterschalten beim Tastendruck problematisch
                    spla.CloseWaitForm();

                    // The delete check runs only with checkDeletedCourses set and at least one
                    // candidate. Count and each loop below run the query again against the web
                    // database, so the list asked about is taken at the moment each loop starts.
                    if (dictDeletedCoursesGood.Count() > 0 & checkDeletedCourses)
                    {
                        string deletedCoursesString = string.Empty;

                        foreach (var deletedCourse in dictDeletedCoursesGood)
                            deletedCoursesString += "\r\n" + deletedCourse.Kursnummer + " " + deletedCourse.DisplayedKursName;

                        // Collects only the rows the user confirms; rows answered with No stay in
                        // the web database and are offered again on the next run.
                        List<tblKursDetailsProc> deleteCoursesFromList = new List<tblKursDetailsProc>();

                        // First a plain notice with the number of rows found, then one Yes/No
                        // question per row naming course number and title.
                        XtraMessageBox.Show(string.Format(TranslationStrings.TLS_GeloeschteKursegefunden, dictDeletedCoursesGood.Count()));

                        foreach (var course in dictDeletedCoursesGood)
                        {
                            if (XtraMessageBox.Show(window, string.Format(TranslationStrings.TLS_Kursloeschen, course.Kursnummer, course.DisplayedKursName), TranslationStrings.TLS_MessageBoxTitleQ, MessageBoxButtons.YesNo) == DialogResult.Yes)
                            {
                                deleteCoursesFromList.Add((course));
                            }
                        }

                        // All confirmed rows are deleted and committed in one step; with none
                        // confirmed nothing is removed.
                        uow.Delete(deleteCoursesFromList);
                        uow.CommitChanges();
                    }
                }
            }
            else //für mehrsprachige Systeme
            {
                // The progress total assumes four passes per entry: with 25 entries the text
                // counts toward 100. The counter runs on across all language passes and only
                // advances for bookable courses.
                int repEingaengeKursortePrcs = dt.Count * 4; // wegen 4 Bedingten
                int bisherIt = 1;

                // Multi-language path: all passes share one unit of work from the global web
                // connection.
                using (var uow = globaleWerte.Instance().WebConnect.GetNewUnitOfWork())
                {
                    for (int repEingaengeKursorte = 0; repEingaengeKursorte < repEingaengeKursorteMAX; repEingaengeKursorte++)
                    {
                        // Sets the global language before any copy. copyEintragWebListe reads it
                        // for captions and price labels and writes it into the row's language
                        // column, so one row per course and language is produced.
                        languageChoise.ChoosenLanguageDefault = (languageChoise.languages)repEingaengeKursorte;
                        languageChoise.setAllLanguageItems((languageChoise.languages)repEingaengeKursorte);//da in den copyfunktionen werden nur die Werte aktuell gehalten die mit english vorkammen mit hatten

                        foreach (var dr in dt.Where(x => x.GuidKursID != intG))//alle nicht system internen Kurse die Kursnummer GUID12901 kurse müssen nicht im OnlineBelegungsSystem auftauchen
                        {
                            dr.updateCalculatedFields(); //felder aktualisieren (Buchungsstatus sollte verwendet werden Datum für Webinterface setzen, )
                            dr.Session.Reload(dr);//irgendwie kam manchmal komishc wurde immer auf Prosofort gesetzt

                            //Kurse welche als gestrichen auskommen nicht berücksichtigen
                            if (dr.KursIDReftblKursPool.courseBookingOptionsGeneral != tblKursPool.webSchnittstelleBuchungsmechanismus.kursIstNichtBuchbar && dr.KursIDReftblKursPool.isSpontanNutzbar == false)
                            {
                                //da wir auf English und deutsch arbeiten deshalb die Bedingung
                                try
                                {
                                    // Counter over all passes: with 10 bookable courses, the third
                                    // course of the second pass shows 13.
                                    spla.SetWaitFormDescription(string.Format(TranslationStrings.TLS_Webdatenwerdenuebertragen, bisherIt, repEingaengeKursortePrcs));
                                    bisherIt++;
                                    //hier prüfen ob es schon einen Kurs in der Web DB gibt wenn ja belassen
                                    //wenn nein dann diese Zeile anlegen
                                    tblKursDetailsProc tblkursdet = dbLookUp.getWebKursByGuidAndLanguage(dr.GuidKursID.ToString(), uow, languageChoise.ChoosenLanguageDefault);

                                    // The lookup is per GUID and language, so a row of another
                                    // language for the same course does not count as existing here
                                    // and a row for this language is created.
                                    if (tblkursdet != null && mitUpdateAllerZeilen)
                                    {
                                        copyEintragWebListe(dr, tblkursdet, updateTeilnehmer, window);
                                        uow.CommitChanges();
                                    }
                                    else if (tblkursdet == null)
                                    {
                                        // Here only the location is checked before a new row is
                                        // made.
                                        if (dr.KursRaumID.tblKursstandorte != null)
                                        {//kurse ohne Kursort sind nicht relevant für die Anbindung

                                            tblkursdet = new tblKursDetailsProc(uow);
                                            copyEintragWebListe(dr, tblkursdet, true, window);
                                            uow.CommitChanges();
                                        }
                                    }
                                }
                                catch (Exception opp)
                                {
                                    // A failing course only produces a message with its GUID and
                                    // the current language; the loop then goes on with the next
                                    // course.
                                    XtraMessageBox.Show(dr.GuidKursID.ToString() + " " + languageChoise.ChoosenLanguageDefault.ToString());
                                }
                            }
                        }

                        // Undated offers are looked up without language, so each pass rewrites the
                        // same row, and the caption lookups of the last pass remain in it.
                        if (PropertiesClass.useUnscheduledCoursesInWebshop)
                        {
                            var kurspool = new XPQuery<tblKursPool>(XpoDefault.Session);

                            var kursPoolKursebenNichtTermingebunden = kurspool.Where(c => c.isSpontanNutzbar == true && c.Aktiv == true);

                            foreach (var kursPoolKurse in kursPoolKursebenNichtTermingebunden)
                            {
                                // Same key and copy as in the single-language path.
                                var tblkursdet = uow.FindObject<tblKursDetailsProc>(new BinaryOperator("unscheduledCourseRepGuidFromKursPool", kursPoolKurse.repGuid));

                                if (tblkursdet == null)
                                {
                                    tblkursdet = new tblKursDetailsProc(uow);
                                    copyEintragWebListeForUnscheduledCourses(kursPoolKurse, tblkursdet);
                                }
                                else
                                    copyEintragWebListeForUnscheduledCourses(kursPoolKurse, tblkursdet);

                                uow.CommitChanges();
                            }

                        }


                        //Kurse welche in der Web DB auftauchen sind nicht vorhanden, dann diese löschen
                        var dictDeletedCourse = new XPQuery<tblKursDetailsProc>(uow);

                        // Candidates are rows whose GUID is missing from the local list and which
                        // are not undated offers. Since this check sits inside the language loop
                        // it runs once per pass, and a row the user keeps is offered again in the
                        // next pass.
                        var dictDeletedCoursesGood = dictDeletedCourse.Where(c => !dict.Contains(c.GuidKursID) && c.isUnscheduledCourse == false);

                        if (dictDeletedCoursesGood.Count() > 0 & checkDeletedCourses)
                        {
                            string deletedCoursesString = string.Empty;

                            foreach (var deletedCourse in dictDeletedCoursesGood)
                                deletedCoursesString += "\r\n" + deletedCourse.Kursnummer + " " + deletedCourse.DisplayedKursName;

                            List<tblKursDetailsProc> deleteCoursesFromList = new List<tblKursDetailsProc>();

                            XtraMessageBox.Show(window, string.Format(TranslationStrings.TLS_GeloeschteKursegefunden, dictDeletedCoursesGood.Count()));

                            foreach (var course in dictDeletedCoursesGood)
                            {
                                if (XtraMessageBox.Show(window, string.Format(TranslationStrings.TLS_Kursloeschen, course.Kursnummer, course.DisplayedKursName), TranslationStrings.TLS_MessageBoxTitleQ, MessageBoxButtons.YesNo) == DialogResult.Yes)
                                {
                                    deleteCoursesFromList.Add((course));
                                }
                            }

                            // Rows confirmed in this pass are deleted and committed before the
                            // next language starts.
                            uow.Delete(deleteCoursesFromList);
                            uow.CommitChanges();
                        }
                    }
                }
            }

            #region entries removed from dbLocal but not from WebDB

            // Local entries with status abgesagt. Every web row carrying their GUID is removed
            // below, whatever language it belongs to.
            var dirtyCourses = new XPQuery<tblKursTimelineMainEntry>(XpoDefault.Session);

            var dirtyCoursesLocal = dirtyCourses.Where(c => c.Status == buchungsStatus.abgesagt);

            // A separate unit of work from the global web connection, released when the block
            // ends.
            using (var uow = globaleWerte.Instance().WebConnect.GetNewUnitOfWork())
            {
                var testDict = new XPQuery<tblKursDetailsProc>(uow);

                // For a cancelled entry without a web row the inner loop simply does nothing.
                foreach (var gestrichen in dirtyCoursesLocal)
                {
                    // In multi-language data there is one row per language for the same GUID, and
                    // each of them is deleted.
                    foreach (var listItem in testDict.Where(c => c.GuidKursID == gestrichen.GuidKursID.ToString()).ToList())
                    {
                        // ToList above fetches all matches before any is deleted; each row is then
                        // deleted and committed on its own.
                        listItem.Delete();
                        uow.CommitChanges();
                    }
                }
            }

            //set back to original language
            languageChoise.setAllLanguageItems(languageChoise.languages.deDE);

            // Loads the local course entries that are soft-deleted, that is, have a GCRecord set.
            // The arguments mean no sorting, no row limit (0), include deleted objects and force a
            // fresh read, which is why these marked records come back at all.
            var notDeletedCourses = XpoDefault.Session.GetObjects
                (
                XpoDefault.Session.GetClassInfo<tblKursTimelineMainEntry>(),
                    new OperandProperty("GCRecord").IsNotNull(),
                    null,
                    0,
                    true,
                    true
                );

            // GUID strings of the soft-deleted entries; every web row with one of them is removed
            // below.
            var tabellenCheckDicitionary = new List<string>();

            // Each result is a course entry, cast back from the untyped collection GetObjects
            // returns.
            foreach (tblKursTimelineMainEntry res in notDeletedCourses)
            {
                tabellenCheckDicitionary.Add(res.GuidKursID.ToString());
            }

            // Only when at least one such GUID exists is the wait form shown again and the web
            // database queried.
            if (tabellenCheckDicitionary.Count> 0)
            { 

            if (!spla.IsSplashFormVisible)
                spla.ShowWaitForm();

                // The description switches to the check for deleted courses while the form stays
                // open.
                spla.SetWaitFormDescription(TranslationStrings.TLS_UeberpruefengeloeschteKurse);

            var uow = globaleWerte.Instance().WebConnect.GetNewUnitOfWork();

            var xpCourseCheck = new XPQuery<tblKursDetailsProc>(uow);

                // One query per GUID; all rows for it, of every language, are deleted together.
                foreach (var item in tabellenCheckDicitionary)
                {
                    var resIqueryable = xpCourseCheck.Where(c => c.GuidKursID == item);

                    // Count is checked first, so nothing is deleted or committed for GUIDs that
                    // have no web row.
                    if (resIqueryable.Count() > 0)
                    {
                        uow.Delete(resIqueryable.ToList());
                        uow.CommitChanges();
                    }
                }
            }

            // Closes the wait form if any step left it open; in the single-language path it was
            // closed before the delete prompt and is reopened for the soft-deleted check when
            // needed.
            if (spla.IsSplashFormVisible)
                spla.CloseWaitForm();
            #endregion
        }

        /// <summary>
        /// da nohc einige systeme aus nutzen wollen werden bestimmte daten bei der Onlineübertragung ausgelassen wie zb die Standorte
        /// </summary>
        public static void EintragKursListeOnlineProductsOnly(XPCollection<tblKursTimelineMainEntry> dt, Datenbank.DBAL.CDBAL dbConnectWeb, DevExpress.XtraSplashScreen.SplashScreenManager spla, IWin32Window window, bool mitUpdateAllerZeilen = false, bool updateTeilnehmer = false, bool checkDeletedCourses = true)
        {
            // Writes only memberships and products; no scheduled course, undated offer or delete
            // check is handled in this method.
            if (!spla.IsSplashFormVisible)
                spla.ShowWaitForm();

            // Counted as in the full sync.
            int repEingaengeKursorteMAX = Enum.GetNames(typeof(languageChoise.languages)).Length; //alle Sprachen durchgehen

            var internalGuid = string.Empty;
            internalGuid = publicProperties.Instance().PropertiesClass.GuidInternalCourses;
            Guid intG = Guid.Empty;
            if (!string.IsNullOrEmpty(internalGuid))
                intG = Guid.Parse(internalGuid);

            if (!languageChoise.useMultiLanguageSupport)             //die gesamte Schleife nur einmal durchlaufen, wenn die Mehrsprachigkeit nicht unterstützt werden soll
            {
                // This path takes its unit of work from the global web connection.
                using (var uow = globaleWerte.Instance().WebConnect.GetNewUnitOfWork())
                {


                    //Alle Mitgliedschaften als WebeintragungProd darstellen
                    if (PropertiesClass.UseAbonnementsInWeb)
                    {
                        var mitgliedschaften = new XPQuery<tblMitgliedschaft>(XpoDefault.Session);

                        // Every membership is taken, active or not and visible or not; the copy
                        // method then sets publication and bookability from
                        // isVisibleOnWebSelection and aktiv.
                        var mitgliedschaftenGood = mitgliedschaften.Select(c => c);

                        foreach (var mitgliedschaft in mitgliedschaftenGood)
                        {
                            // Same membership key as in the full sync, so both methods keep one
                            // row per membership.
                            var tblkursdet = uow.FindObject<tblKursDetailsProc>(new BinaryOperator("RepGuidFromMitgliedschaften", mitgliedschaft.repGuid));

                            if (tblkursdet == null)
                            {
                                tblkursdet = new tblKursDetailsProc(uow);
                                copyEintragWebListeForMitgliedschaftenAsWebResources(mitgliedschaft, tblkursdet);
                            }
                            else
                            {
                                copyEintragWebListeForMitgliedschaftenAsWebResources(mitgliedschaft, tblkursdet);
                            }

                            // Each membership row is committed on its own.
                            uow.CommitChanges();
                        }
                    }

                    //Alle Produkte als WebeintragungProd darstellen
                    if (PropertiesClass.HasVideoContentMode)
                    {
                        var products = new XPQuery<tblProducts>(XpoDefault.Session);

                        //nur einmal updaten wenn aktiv
                        var productsSingle = products.Where(c => c.ShowAsSingleProductForWarehouse);

                        foreach (var product in productsSingle)
                        {
                            // Same product key and copy as in the full sync, so both methods keep
                            // the same row per product.
                            var tblkursdet = uow.FindObject<tblKursDetailsProc>(new BinaryOperator("GuidIDFromProducts", product.ID));

                            if (tblkursdet == null)
                            {
                                tblkursdet = new tblKursDetailsProc(uow);
                                copyEintragWebListeForProductsAsWebResources(product, tblkursdet);
                            }
                            else
                            {
                                copyEintragWebListeForProductsAsWebResources(product, tblkursdet);
                            }

                            uow.CommitChanges();
                        }
                    }
                }
            }
            else //für mehrsprachige Systeme
            {
                using (var uow = globaleWerte.Instance().WebConnect.GetNewUnitOfWork())
                {

                }
            }

            // Closes the wait form opened at the start.
            if (spla.IsSplashFormVisible)
                spla.CloseWaitForm();
        }

        /// <summary>
        /// da nohc einige systeme aus nutzen wollen werden bestimmte daten bei der Onlineübertragung ausgelassen wie zb die Standorte
        /// </summary>
        public static void EintragKursListeWebEinfachCoursesOnly(XPCollection<tblKursTimelineMainEntry> dt, IDataLayer dbConnectWeb, DevExpress.XtraSplashScreen.SplashScreenManager spla, IWin32Window window, bool mitUpdateAllerZeilen = false, bool updateTeilnehmer = false, bool checkDeletedCourses = true)
        {
            // Course-only sync. It shows no wait form and writes no undated offers, memberships or
            // products. Apart from removing web rows of customer courses in single-language mode,
            // it deletes nothing.
            List<string> dict = dt.Select(c => c.GuidKursID.ToString()).ToList();

            int repEingaengeKursorteMAX = Enum.GetNames(typeof(languageChoise.languages)).Length; //alle Sprachen durchgehen

            var internalGuid = string.Empty;
            internalGuid = publicProperties.Instance().PropertiesClass.GuidInternalCourses;
            Guid intG = Guid.Empty;
            if (!string.IsNullOrEmpty(internalGuid))
                intG = Guid.Parse(internalGuid);

            // The single-language pass runs once; the other branch repeats the course loop for
            // every language.
            if (!languageChoise.useMultiLanguageSupport)             //die gesamte Schleife nur einmal durchlaufen, wenn die Mehrsprachigkeit nicht unterstützt werden soll
            {
                // Web changes go through one unit of work from the global web connection.
                using (var uow = globaleWerte.Instance().WebConnect.GetNewUnitOfWork())
                {
                    int bisher = dt.Count;
                    int bisherIt = 1;
                    // The internal course is skipped as in the full sync.
                    foreach (var dr in dt.Where(x => x.GuidKursID != intG))//das systeminterne kurs entry nicht auswerten
                    {
                        dr.updateCalculatedFields(); //felder aktualisieren (Buchungsstatus sollte verwendet werden Datum für Webinterface setzen, )

                        dr.Session.Reload(dr); //irgendwie kam manchmal komishc wurde immer auf Prosofort gesetzt
                        //Kurse welche als gestrichen auskommen nicht berücksichtigen
                        if (dr.KursIDReftblKursPool.courseBookingOptionsGeneral != tblKursPool.webSchnittstelleBuchungsmechanismus.kursIstNichtBuchbar && dr.KursIDReftblKursPool.isSpontanNutzbar == false && dr.AttachedCustomer == null)
                        {

                            bisherIt++;
                            //hier prüfen ob es schon einen Kurs in der Web DB gibt wenn ja belassen
                            //wenn nein dann diese Zeile anlegen
                            tblKursDetailsProc tblkursdet = dbLookUp.getWebKursByGuid(dr.GuidKursID.ToString(), uow);

                            // Existing rows are only rewritten with mitUpdateAllerZeilen;
                            // otherwise a course already on the web is left as it is.
                            if (tblkursdet != null && mitUpdateAllerZeilen)
                            {
                                copyEintragWebListe(dr, tblkursdet, updateTeilnehmer, window);
                                uow.CommitChanges();
                            }
                            else if (tblkursdet == null)
                            {
                                // New rows need a room that belongs to a location; the customer
                                // check was already made in the condition above.
                                if (dr.KursRaumID != null && dr.KursRaumID.tblKursstandorte != null)//hier alle Kurse löschen welche hier hinzugefügt wurden aber wärend des Copyvorgangs ein kunde gebucht hat
                                {//kurse ohne Kursort sind nicht relevant für die Anbindung
                                    tblkursdet = new tblKursDetailsProc(uow);

                                    copyEintragWebListe(dr, tblkursdet, true, window);
                                    uow.CommitChanges();
                                }
                            }
                        }

                        //alle Kurse für Kunden raus löschen da im Webshop irrelevant
                        if (dr.AttachedCustomer != null)
                        {
                            // A course with a customer is taken off the web: its row, if any, is
                            // found by GUID and deleted at once. This runs for every such entry,
                            // also when its pool is marked as not bookable.
                            tblKursDetailsProc tblkursdet = dbLookUp.getWebKursByGuid(dr.GuidKursID.ToString(), uow);

                            if (tblkursdet != null)
                            {
                                tblkursdet.Delete();
                                uow.CommitChanges();
                            }
                        }
                    }

                }
            }
            else //für mehrsprachige Systeme
            {
                int repEingaengeKursortePrcs = dt.Count * 4; // wegen 4 Sprachen
                int bisherIt = 1;

                // All language passes share one unit of work, and each pass switches the global
                // language first, as in the full sync.
                using (var uow = globaleWerte.Instance().WebConnect.GetNewUnitOfWork())
                {
                    for (int repEingaengeKursorte = 0; repEingaengeKursorte < repEingaengeKursorteMAX; repEingaengeKursorte++)
                    {
                        languageChoise.ChoosenLanguageDefault = (languageChoise.languages)repEingaengeKursorte;
                        languageChoise.setAllLanguageItems((languageChoise.languages)repEingaengeKursorte);//da in den copyfunktionen werden nur die Werte aktuell gehalten die mit english vorkammen mit hatten

                        // Same selection of entries in every pass; only the language differs.
                        foreach (var dr in dt.Where(x => x.GuidKursID != intG))//alle nicht system internen Kurse die Kursnummer GUID12901 kurse müssen nicht im OnlineBelegungsSystem auftauchen
                        {
                            dr.updateCalculatedFields(); //felder aktualisieren (Buchungsstatus sollte verwendet werden Datum für Webinterface setzen, )
                            dr.Session.Reload(dr);//irgendwie kam manchmal komishc wurde immer auf Prosofort gesetzt

                            //Kurse welche als gestrichen auskommen nicht berücksichtigen
                            if (dr.KursIDReftblKursPool.courseBookingOptionsGeneral != tblKursPool.webSchnittstelleBuchungsmechanismus.kursIstNichtBuchbar && dr.KursIDReftblKursPool.isSpontanNutzbar == false)
                            {
                                bisherIt++;
                                //hier prüfen ob es schon einen Kurs in der Web DB gibt wenn ja belassen
                                //wenn nein dann diese Zeile anlegen
                                tblKursDetailsProc tblkursdet = dbLookUp.getWebKursByGuidAndLanguage(dr.GuidKursID.ToString(), uow, languageChoise.ChoosenLanguageDefault);

                                // The lookup is per GUID and language; an existing row is
                                // rewritten only with mitUpdateAllerZeilen.
                                if (tblkursdet != null && mitUpdateAllerZeilen)
                                {
                                    copyEintragWebListe(dr, tblkursdet, updateTeilnehmer, window);
                                    uow.CommitChanges();
                                }
                                else if (tblkursdet == null)
                                {
                                    // Courses without a room or location are skipped, and
                                    // copyEintragWebListe drops customer courses.
                                    if (dr.KursRaumID != null && dr.KursRaumID.tblKursstandorte != null)
                                    {//kurse ohne Kursort sind nicht relevant für die Anbindung

                                        // The new row is for the current language only; rows for
                                        // other languages are made in their own passes.
                                        tblkursdet = new tblKursDetailsProc(uow);
                                        copyEintragWebListe(dr, tblkursdet, true, window);
                                        uow.CommitChanges();
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Background variant of copyEintragWebListe for a single entry. It does nothing while
        /// startup changes are skipped, when the web shop is off or when the entry still has the
        /// default status. Otherwise it passes null as the row, so the copy looks the row up by
        /// GUID in its own web session and only updates a row that already exists; the tblkursdet
        /// argument is not passed on.
        /// </summary>
        public async static Task copyEintragWebListeAsync(tblKursTimelineMainEntry dr, tblKursDetailsProc tblkursdet, bool updateTeilnehmerZahlen, IWin32Window window)
        {
            if (HelperClassStreamHelper.SkipChangesOnStartup == false && globaleWerte.Instance().NutzeWebShop && dr.Status != default(buchungsStatus))
                await Task.Run(() => copyEintragWebListe(dr, null, updateTeilnehmerZahlen, window));

        }

        /// <summary>
        /// Kopiert die angegebene Tabellenzeile (extra geschwindigkeitsvorteil) in die Webdatenbank wenn diese dort noch nicht vorhanden ist (checkt anhand der GUID)
        /// </summary>
        public static void copyEintragWebListe(tblKursTimelineMainEntry drOriginal, tblKursDetailsProc tblkursdet, bool updateTeilnehmerZahlen, IWin32Window window)//speziell für den Web-Upload -> alle hier drinnenstehenden Tables-Felder hinzufügen und im Webinterface je nach Bedarf einbinden!
        {
            // Eine Datenbankinstanz abfragen um ggf. Fehlerhafte DBal-Variablen zu aktualisieren

            //intercheck for null to Thread safe new implementations
            if (tblkursdet == null)
            {
                // When no row is passed in, the row is looked up by GUID in a fresh web session,
                // where the Save below writes at once. No row is created here, so courses not yet
                // published are left alone.
                var uow = globaleWerte.Instance().WebConnect.GetNewSession();
                tblkursdet = dbLookUp.getWebKursByGuid(drOriginal.GuidKursID.ToString(), uow);
            }

            // Nothing to update: the course has no web row, neither passed in nor found.
            if (tblkursdet == null)
                return;

            // Courses tied to a customer are never copied; the row keeps whatever it held before.
            if (drOriginal.AttachedCustomer != null)
                return;

            // The entry is fetched again by its GUID in a new local session, so all values below
            // come from the database and not from the caller's object. drOriginal is used only for
            // the GUID and the customer check.
            var dr = globaleWerte.Instance().dbConnect.GetNewSession().GetObjectByKey<tblKursTimelineMainEntry>(drOriginal.GuidKursID);
            // A separate unit of work on the same data layer runs the side queries for tariffs,
            // pool settings, course leaders and course series.
            var local = new UnitOfWork(dr.Session.DataLayer);

            //explicit loading
            var hotfixKursPool = dr.Session.GetObjectByKey<tblKursPool>(dr.KursIDReftblKursPool.IDKursPool, true);
            // These lookups load pool and room details into dr's session before the long run of
            // property reads; the true argument on the pool lookup forces that record to be
            // re-read.
            var hotfixKursort = dr.Session.GetObjectByKey<tblKursortDetails>(dr.KursRaumID.IDtblStandortDetails);

            //Eintragsparameter
            tblkursdet.AnmeldungErfoderlich = dr.KursIDReftblKursPool.AnmeldungErfoderlich;
            tblkursdet.AutoIDKursDates = dr.AutoIDKursDates;

            if (dr.BruttoPreis != 0)
            {
                tblkursdet.BruttoPreis = Convert.ToDecimal(dr.BruttoPreis);
            }
            else
            {
                tblkursdet.BruttoPreis = Convert.ToDecimal(0);
            }


            //gibt auch noch den Speicherbereich im dr.Kursdatum Speicherbereich, dort ist kein zusammengesetzter Kursdatumstring verfügbar - schade

            tblkursdet.Datum = dr.StartTimePersistent.ToShortDateString() + " - " + dr.EndTimePersistent.ToShortDateString();

            //hier einfügen ob das Spezifikum genutzt werden soll
            if (K3.classes.publicProperties.Instance().PropertiesClass.nutzeUeberschreibmodusFuerKurstitelImWeb == CProperties.kurstitelAnzeigenQuelle.ausKursStandard)
                tblkursdet.DisplayedKursName = dr.KursIDReftblKursPool.KursBezeichung.replaceUnSupportedSignsForWeb();
            else
                tblkursdet.DisplayedKursName = dr.DisplayedKursName.replaceUnSupportedSignsForWeb();


            //Trainer auswählen
            tblkursdet.DisplayedName = dr.courseLeaderName;

            tblkursdet.EndTime = dr.EndTimePersistent;
            // getKursStunden starts as the entry's unit count and is replaced by the tariff's
            // event count further down when a tariff applies.
            tblkursdet.getKursStunden = dr.anzEinheiten;
            tblkursdet.getRealLastDate = dr.EndTimePersistent;
            // The row's GuidKursID is the local entry's GUID as a string; the sync loops and all
            // delete checks match rows by this value.
            tblkursdet.GuidKursID = dr.GuidKursID.ToString();
            tblkursdet.IDKursPool = dr.KursIDReftblKursPool.IDKursPool;
            tblkursdet.istSonderPreis = dr.hatPsychologischenPreis;
            // AnzeigePreis may be overwritten below, by a tariff price or by the price correction
            // question.
            tblkursdet.AnzeigePreis = dr.displayPrice;
            // Title and group texts pass through replaceUnSupportedSignsForWeb before they reach
            // the web row.
            tblkursdet.KursBezeichung = dr.KursIDReftblKursPool.KursBezeichung.replaceUnSupportedSignsForWeb();
            tblkursdet.KursFarbe = dr.KursIDReftblKursPool.KursFarbe;
            tblkursdet.Kursgruppe = dr.KursIDReftblKursPool.Kursgruppe.replaceUnSupportedSignsForWeb();
            tblkursdet.CourseGroupingDetail = dr.KursIDReftblKursPool.CourseGroupingDetail.replaceUnSupportedSignsForWeb();
            tblkursdet.courseCategory = dr.KursIDReftblKursPool.CourseCategory.replaceUnSupportedSignsForWeb();
            tblkursdet.Kursnummer = dr.Kursnummer;
            // KursOrtID, the location GUID and the location name come from the location record of
            // the course room.
            tblkursdet.KursOrtID = dr.KursRaumID.refTotblKurstandorte.KursStandortID;
            tblkursdet.locationsRepGuid = dr.KursRaumID.refTotblKurstandorte.repGuid;
            tblkursdet.RoomsRepGuid = dr.KursRaumID.repGuid;
            tblkursdet.Ort = dr.KursRaumID.refTotblKurstandorte.Standortname;

            tblkursdet.MetaDescription = dr.KursIDReftblKursPool.MetaDescription;
            tblkursdet.Keywords = dr.KursIDReftblKursPool.Keywords;

            tblkursdet.KursForm = dr.KursForm;
            tblkursdet.Raum = dr.KursRaumID.Raum;
            tblkursdet.RaumFarbe = dr.KursRaumID.RaumFarbe;
            tblkursdet.Sonderpreis = dr.PsychologischerPreis;
            tblkursdet.Standort = dr.KursRaumID.refTotblKurstandorte.Standort;
            tblkursdet.Standortname = dr.KursRaumID.refTotblKurstandorte.Standortname;
            tblkursdet.StartTime = dr.StartTimePersistent;
            // The status is stored twice, as its integer value and as the enum member name.
            tblkursdet.Status = (int)dr.Status;
            tblkursdet.StatusName = dr.Status.ToString();

            tblkursdet.StundenEinzelbeschreibungen = dr.KursIDReftblKursPool.StundenEinzelbeschreibungen;

            // Limits come from the persisted participant values of the entry, the unlimited flag
            // from the pool.
            tblkursdet.TeilnehmerLimit = dr.MaxParticipantPersistent;
            tblkursdet.TeilnehmerMin = dr.MinParticipantPersistent;
            tblkursdet.TeilnehmerUnlimited = dr.KursIDReftblKursPool.TeilnehmerUnlimited;
            tblkursdet.IsScholarCourse = dr.KursIDReftblKursPool.IsScholarCourse;

            tblkursdet.GuidCourseRoom = dr.KursRaumID.repGuid;
            tblkursdet.GuidKursPool = dr.KursIDReftblKursPool.repGuid;

            tblkursdet.HiddenField1 = dr.KursIDReftblKursPool.HiddenField1;

            // TNID is 0 when no special web course leader is set; otherwise TNID and repGuid come
            // from that person record.
            if (dr.WebSpezielleKursleiterID == null)
                tblkursdet.TNID = Convert.ToInt32(0);
            else
            {
                tblkursdet.TNID = dr.WebSpezielleKursleiterID.TNID;
                //ist zum Sortieren wichtig
                tblkursdet.DisplayedName = dr.courseLeaderName;
                tblkursdet.GuidCourseleader = dr.WebSpezielleKursleiterID.repGuid;
            }

            //ToDisplay in the table is None Relevant
            tblkursdet.ToDisplay = dr.Kursnummer + " - " + dr.DisplayedKursName;

            ///Expertenmodus 17.09.12
            tblkursdet.Trainer = dr.courseLeaderName;

            // Whether the extra-cost table is used at booking is taken from the entry.
            tblkursdet.useExtrakostenTabelleBeiBuchung = dr.useExtrakostenTabelleBeiBuchung;

            tblkursdet.ShortURLName = dr.KursIDReftblKursPool.ShortURLName;
            tblkursdet.IsScholarCourse = dr.KursIDReftblKursPool.IsScholarCourse;
            try
            {
                // A failure while reading the organiser address is ignored, and the previous value
                // stays in the row.
                if (dr.VeranstalterAdresse != null)
                    tblkursdet.VeranstalterAdresse = dr.VeranstalterAdresse.TNID;
            }
            catch
            {

            }

            // Counts are refreshed only when asked. A course whose end time is at or before
            // midnight starting today gets the count over the whole course; any later course gets
            // the count from today on, so a course ending this afternoon uses the second count.
            if (updateTeilnehmerZahlen)
            {
                if (dr.EndTime <= DateTime.Today)
                    tblkursdet.TeilnehmerAnzahl = dr.maxParticipantsInCourse;
                else
                    tblkursdet.TeilnehmerAnzahl = dr.maxParticipantsInCourseFromTodayOn;

                // Waiting list and make-up participant numbers are refreshed together with the
                // participant count.
                tblkursdet.Warteliste = dr.maxWaitingListCandidatesInCourse;

                tblkursdet.NachholerAnzahl = dr.maxNachholerInCourse;
            }

            tblkursdet.Zielgruppen = dr.Zielgruppen;

            // External booking link and its switch come from the pool.
            tblkursdet.UseExternalLinkForBooking = dr.KursIDReftblKursPool.UseExternalLinkForBooking;
            tblkursdet.ExternalLinkForBooking = dr.KursIDReftblKursPool.ExternalLinkForBooking;

            // NutzeTarife starts false and is set only when a linked tariff qualifies below.
            tblkursdet.NutzeTarife = false;

            var tarifname = new XPQuery<tblNMKurseTarife>(local);

            // Tariff links of the course's pool, read through the local unit of work. The loop
            // takes the first one whose tariff is neither defined by the course nor a discount
            // card.
            var itrator1 = tarifname.Where(c => c.RefToKursPool.IDKursPool == tblkursdet.IDKursPool);

            foreach (var tarif in itrator1)
            {
                if (!tarif.RefIDToTarif.AsDefinedByCourse && !tarif.RefIDToTarif.RabattkarteGet)
                {
                    tblkursdet.NutzeTarife = true;

                    // The values shown come from the first matching tariff, which also set the
                    // flag above.
                    var geseldeterTarif = tarif;
                    if (!geseldeterTarif.RefIDToTarif.AsDefinedByCourse && !geseldeterTarif.RefIDToTarif.RabattkarteGet)
                    {
                        // In both cases the unit count becomes the tariff's number of single
                        // events. With a reworked web price the entry's own gross price is shown,
                        // otherwise the tariff's gross price. Example: a tariff with 10 events and
                        // 80.00 gross, no rework, gives 10 units at 80.00.
                        if (dr.hatUeberarbeitetenAnzeigePreisImWeb)
                        {
                            tblkursdet.getKursStunden = geseldeterTarif.RefIDToTarif.CountSingleEvents;
                            tblkursdet.AnzeigePreis = dr.BruttoPreis;
                        }
                        else
                        {
                            tblkursdet.getKursStunden = geseldeterTarif.RefIDToTarif.CountSingleEvents;
                            tblkursdet.AnzeigePreis = geseldeterTarif.RefIDToTarif.getBruttoPreis;
                        }
                    }

                    // Only the first qualifying tariff is used; any further ones are ignored.
                    break;
                }
            }

            // Veröffentlichung auf Web?
            tblkursdet.isWebPublished = dr.IsWebPublished;
            // Web remark and not-bookable flag are taken from the entry.
            tblkursdet.WebBemerkung = dr.spezielleWebBemerkung;
            tblkursdet.isNotBookable = dr.isNotBookable;


            //jetzt noch die allgemeinerlaubten online buchungsschemas übertragen
            try
            {
                // Booking options and multi-booking mode come from a fresh pool lookup in the
                // local unit of work. Any exception in this block is swallowed and leaves the
                // previous values, the sort order included.
                var kp = dbLookUp.getKursPoolByID(tblkursdet.IDKursPool, local);
                if (kp != null)
                {
                    tblkursdet.courseBookingOptionsGeneral = kp.courseBookingOptionsGeneral;
                    tblkursdet.webMultiBookingMechanism = kp.webMultiBookingMechanism;
                }

                tblkursdet.KursPoolSortOrder = kp.sortierung;
            }
            catch
            {

            }

            //wenn so wollen wir bei Buchungstake moven PriceInformation luchsitu wäre eine "Einheit überflüssig siehe Getprice
            if (tblkursdet.NutzeTarife || ( K3.classes.publicProperties.Instance().PropertiesClass.verlängerungsfähigeKurseAlsDauerangebotDarstellen && dr.KursIDReftblKursPool.isVerlaengerbar))
            {
                // Permanent-offer layout, used with a tariff, or for an extendable course when the
                // setting asks for it. The unit label is "Dauerangebot" passed through
                // setMultiLingualValue, and the price is a sum per unit.
                tblkursdet.CourseUnitTranslation = ("Dauerangebot").setMultiLingualValue();

                var rrrd = new XPQuery<tblKursTimeline>(local);
                // Takes the first timeline record of this course by GUID; when none is found,
                // PricePerUnitForDisplay keeps its previous value.
                var tetet = rrrd.Where(c => c.GuidKursID.GuidKursID.ToString() == tblkursdet.GuidKursID.ToString()).FirstOrDefault();

                if (tetet != null)
                {
                    CBasePriceCourseUnit dock;
                    dock = tetet.getPriceInformation(tetet.PriceInformation);

                    decimal preisSum = 0;

                    // Sums the gross base price of all price entries: entries of 12.50 and 7.50
                    // give 20.00. It is shown as the formatted sum, a line break and the per-unit
                    // caption; with no entries the sum is 0.
                    if (dock.Data.Count > 0)
                    {

                        foreach (var item in dock.Data)
                        {
                            preisSum = preisSum + item.basePriceBrutto;
                        }

                    }

                    tblkursdet.PricePerUnitForDisplay = getCurVal(preisSum) + System.Environment.NewLine + ("je Einheit").setMultiLingualValue();
                }

                tblkursdet.StartTimeForDifferentCourseTypes = tblkursdet.WochentagKurz;//das wir hier mit der tblkursdet db vorgenommen dann kann diese abgsfragt werden
            }
            else
            {
                // Fixed-period layout: unit count, caption and period. With 8 units this gives "8
                // x im Zeitraum: " followed by the Datum text, and the price caption marks the
                // amount as the total price.
                tblkursdet.CourseUnitTranslation = tblkursdet.getKursStunden + " " + ("x im Zeitraum".setMultiLingualValue()) + ": " + tblkursdet.Datum;
                tblkursdet.PricePerUnitForDisplay = getCurVal(tblkursdet.AnzeigePreis) + System.Environment.NewLine + ("Gesamtpreis").setMultiLingualValue();

                // In both layouts this column takes the row's WochentagKurz value.
                tblkursdet.StartTimeForDifferentCourseTypes = tblkursdet.WochentagKurz;//das wir hier mit der tblkursdet db vorgenommen dann kann diese abgsfragt werden
            }

            // Empty or null pool texts are written as empty strings, so these six columns (credit
            // points, prerequisites and four text blocks) never receive null from here.
            if (!string.IsNullOrEmpty(dr.KursIDReftblKursPool.creditPoints))
            {
                tblkursdet.CreditPoints = dr.KursIDReftblKursPool.creditPoints;
            }
            else
                tblkursdet.CreditPoints = string.Empty;

            if (!string.IsNullOrEmpty(dr.KursIDReftblKursPool.Zulassungsvoraussetzung))
            {
                tblkursdet.customersPreRequisits = dr.KursIDReftblKursPool.Zulassungsvoraussetzung;
            }
            else
                tblkursdet.customersPreRequisits = string.Empty;

            if (!string.IsNullOrEmpty(dr.KursIDReftblKursPool.TextBaustein1))
            {
                tblkursdet.TextBaustein1 = dr.KursIDReftblKursPool.TextBaustein1;
            }
            else
                tblkursdet.TextBaustein1 = string.Empty;

            if (!string.IsNullOrEmpty(dr.KursIDReftblKursPool.TextBaustein2))
            {
                tblkursdet.TextBaustein2 = dr.KursIDReftblKursPool.TextBaustein2;
            }
            else
            {
                tblkursdet.TextBaustein2 = string.Empty;
            }

            if (!string.IsNullOrEmpty(dr.KursIDReftblKursPool.TextBaustein3))
            {
                tblkursdet.TextBaustein3 = dr.KursIDReftblKursPool.TextBaustein3;
            }
            else
                tblkursdet.TextBaustein3 = string.Empty;

            if (!string.IsNullOrEmpty(dr.KursIDReftblKursPool.TextBaustein4))
            {
                tblkursdet.TextBaustein4 = dr.KursIDReftblKursPool.TextBaustein4;
            }
            else
                tblkursdet.TextBaustein4 = string.Empty;

            // partOfWeb collects the extended price text; its parts are joined with ", ".
            string partOfWeb = string.Empty;

            // Prices based on single units. The setting chooses between showing the price of one
            // unit or of the whole course, the latter being the unit price times the pool's number
            // of units before the gross calculation: 20 net per unit and 8 units pass 160 in
            // whole-course mode and 20 in single-unit mode.
            if (dr.KursIDReftblKursPool.PreisBasiertAufEinzelstunden)
            {
                #region combined preisberechnung bei Einzelstunden dargestellt

                decimal preisNormal = 0;
                decimal preisReduziert = 0;
                if (PropertiesClass.WebPreisAnzeigeBeiEinzelStundenPreis == CProperties.webPreisAnzeigeBeiEinzelStundenKalkulation.einzelstunde)
                {
                    preisNormal = KursOrganizer.classes.BruttoNetto.getCalculatedBruttoValue(dr.KursIDReftblKursPool.BasispreisEinheit, dr.KursIDReftblKursPool.UmsatzsteuerWert.vatTranslator(dr.VeranstalterAdresse), K3.classes.publicProperties.Instance().PropertiesClass);
                    preisReduziert = KursOrganizer.classes.BruttoNetto.getCalculatedBruttoValue(dr.KursIDReftblKursPool.ReduzierterBetragEinzelstunden, dr.KursIDReftblKursPool.UmsatzsteuerWert.vatTranslator(dr.VeranstalterAdresse), K3.classes.publicProperties.Instance().PropertiesClass);
                }
                else
                {
                    preisNormal = KursOrganizer.classes.BruttoNetto.getCalculatedBruttoValue(dr.KursIDReftblKursPool.BasispreisEinheit * Convert.ToDecimal(dr.KursIDReftblKursPool.AnzahlEinheiten), dr.KursIDReftblKursPool.UmsatzsteuerWert.vatTranslator(dr.VeranstalterAdresse), K3.classes.publicProperties.Instance().PropertiesClass);
                    preisReduziert = KursOrganizer.classes.BruttoNetto.getCalculatedBruttoValue(dr.KursIDReftblKursPool.ReduzierterBetragEinzelstunden * Convert.ToDecimal(dr.KursIDReftblKursPool.AnzahlEinheiten), dr.KursIDReftblKursPool.UmsatzsteuerWert.vatTranslator(dr.VeranstalterAdresse), K3.classes.publicProperties.Instance().PropertiesClass);
                }

                // The caption is the configured label for the current language, or the default
                // text when that is empty; in this branch label and amount are separated by a
                // space, as in "Normalpreis" followed by the formatted amount.
                if (string.IsNullOrEmpty(PropertiesClass.WebBeschriftungNormalPreis(languageChoise.ChoosenLanguageDefault.ToString())))
                    partOfWeb = partOfWeb + "Normalpreis".setMultiLingualValue() + " " + getCurVal(preisNormal); else partOfWeb = partOfWeb + PropertiesClass.WebBeschriftungNormalPreis(languageChoise.ChoosenLanguageDefault.ToString()) + " " + getCurVal(preisNormal);

                // The reduced price is listed only when the pool's net reduced amount is above
                // zero.
                if (dr.KursIDReftblKursPool.ReduzierterBetragNetto > 0)
                {
                    if (string.IsNullOrEmpty(PropertiesClass.WebBeschriftungReduzierterPreis(languageChoise.ChoosenLanguageDefault.ToString())))
                        partOfWeb = partOfWeb + ", " + "Reduzierter Preis".setMultiLingualValue() + " " + getCurVal(preisReduziert); else partOfWeb = partOfWeb + ", " + PropertiesClass.WebBeschriftungReduzierterPreis(languageChoise.ChoosenLanguageDefault.ToString()) + " " + getCurVal(preisReduziert);
                }

                //hier können die weiteren Preise eingeblendet werden
                var addpricing = dr.KursIDReftblKursPool.getAdditionalPrices(dr.KursIDReftblKursPool.additionalPriceInformation);

                // Each additional price is appended as description, colon and gross amount; in
                // whole-course mode the amount is multiplied by the number of units, so 5.00 per
                // unit over 8 units shows 40.00.
                if (addpricing.ClientConfiguration.Count > 0)
                {
                    foreach (var iten in addpricing.ClientConfiguration)
                    {
                        if (PropertiesClass.WebPreisAnzeigeBeiEinzelStundenPreis == CProperties.webPreisAnzeigeBeiEinzelStundenKalkulation.einzelstunde)
                        {
                            partOfWeb = partOfWeb + ", " + iten.Description + ": " + getCurVal(iten.BruttoValueExtension(dr.VeranstalterAdresse));
                        }
                        else
                            partOfWeb = partOfWeb + ", " + iten.Description + ": " + getCurVal(iten.BruttoValueExtension(dr.VeranstalterAdresse) * Convert.ToDecimal(dr.KursIDReftblKursPool.AnzahlEinheiten));
                    }
                }
                #endregion
            }
            else
            {
                // Fixed course price: the pool's gross price for the organiser address. The
                // default caption is followed by ": ", a configured label only by a space.
                if (string.IsNullOrEmpty(PropertiesClass.WebBeschriftungNormalPreis(languageChoise.ChoosenLanguageDefault.ToString())))
                    partOfWeb = partOfWeb + "Normalpreis".setMultiLingualValue() + ": " + getCurVal(dr.KursIDReftblKursPool.getBruttoPreis(dr.VeranstalterAdresse)); else partOfWeb = partOfWeb + PropertiesClass.WebBeschriftungNormalPreis(languageChoise.ChoosenLanguageDefault.ToString()) + " " + getCurVal(dr.KursIDReftblKursPool.getBruttoPreis(dr.VeranstalterAdresse));

                if (dr.KursIDReftblKursPool.ReduzierterBetragNetto > 0)
                {
                    if (string.IsNullOrEmpty(PropertiesClass.WebBeschriftungReduzierterPreis(languageChoise.ChoosenLanguageDefault.ToString())))
                        partOfWeb = partOfWeb + ", " + "Reduzierter Preis".setMultiLingualValue() + " " + getCurVal(KursOrganizer.classes.BruttoNetto.getCalculatedBruttoValue(dr.KursIDReftblKursPool.ReduzierterBetragNetto, dr.KursIDReftblKursPool.UmsatzsteuerWert.vatTranslator(dr.VeranstalterAdresse), K3.classes.publicProperties.Instance().PropertiesClass));
                    else partOfWeb = partOfWeb + ", " + PropertiesClass.WebBeschriftungReduzierterPreis(languageChoise.ChoosenLanguageDefault.ToString()) + " " + getCurVal(KursOrganizer.classes.BruttoNetto.getCalculatedBruttoValue(dr.KursIDReftblKursPool.ReduzierterBetragNetto, dr.KursIDReftblKursPool.UmsatzsteuerWert.vatTranslator(dr.VeranstalterAdresse), K3.classes.publicProperties.Instance().PropertiesClass));

                }

                //hier können die weiteren Preise eingeblendet werden
                var addpricing = dr.KursIDReftblKursPool.getAdditionalPrices(dr.KursIDReftblKursPool.additionalPriceInformation);

                // Additional prices in this branch have description and amount separated by a
                // space only.
                if (addpricing.ClientConfiguration.Count > 0)
                {
                    foreach (var iten in addpricing.ClientConfiguration)
                    {
                        partOfWeb = partOfWeb + ", " + iten.Description + " " + getCurVal(iten.BruttoValueExtension(dr.VeranstalterAdresse));
                    }
                }

                // Price check, only when a window is given and the setting is on: if the entry's
                // price rounded to cents differs from the pool's current gross price, the user is
                // asked whether to take the pool price. Rounding matters: 99.995 rounds to 100.00
                // and raises no question against a pool price of 100.00.
                if (window != null && Math.Round(dr.BruttoPreis, 2) != Math.Round(dr.KursIDReftblKursPool.getBruttoPreis(dr.VeranstalterAdresse), 2) && K3.classes.publicProperties.Instance().PropertiesClass.PreisKorrekturBeiWebveröffentlichungEinbinden)
                {
                    if (XtraMessageBox.Show(window, string.Format(TranslationStrings.TLS_Preisanpassen, getCurVal(dr.BruttoPreis), getCurVal(dr.KursIDReftblKursPool.getBruttoPreis(dr.VeranstalterAdresse)), dr.DisplayedKursNameLong), TranslationStrings.TLS_MessageBoxTitleQ, MessageBoxButtons.YesNo) == DialogResult.Yes)
                    {
                        // With Yes the local entry and both web price columns get the pool price,
                        // and both records are saved right away.
                        dr.BruttoPreis = dr.KursIDReftblKursPool.getBruttoPreis(dr.VeranstalterAdresse);
                        tblkursdet.AnzeigePreis = dr.BruttoPreis;
                        tblkursdet.BruttoPreis = dr.BruttoPreis;
                        tblkursdet.Save();
                        dr.Save();
                    }
                }
            }

            tblkursdet.extendedPriceInformation = partOfWeb;
            //Kursleiter suchen?

            //Wird gesetzt abhängig vom Setzen der Option - Weiterbildung in Schulen
            bool showAllCourseleaders = K3.classes.publicProperties.Instance().PropertiesClass.zeigeNurKursleiterDesErstenKursTerminsImWeb;

            var ada = K3Daten.CourseleaderHelpers.getCourseleaderNamesOfOneCourse(dr.GuidKursID, showAllCourseleaders, local);

            string span = string.Empty;

            // Names are joined with a trailing ", ": leaders A and B give "A, B, ".
            foreach (var item in ada)
                span = span + item + ", ";

            var ada2 = K3Daten.CourseleaderHelpers.getCourseleaderNamesOfOneCourse(dr.GuidKursID, false, local);

            string span2 = string.Empty;

            // The all-days names end each name with ";": A and B give "A;B;".
            foreach (var item in ada2)
                span2 = span2 + item + ";";
            tblkursdet.allCourseLeadersOfAllDays = span2;

            var ids = K3Daten.CourseleaderHelpers.getCourseleaderIDsOfOneCourse(dr.GuidKursID, showAllCourseleaders, local);

            string teilnehmerId = string.Empty;
            string teilnehmerGuid = string.Empty;

            // Only leaders marked active on the web become links and GUID entries. Each link
            // points to the trainer page with TNID and repGuid in the query string; links are
            // joined with ", " and GUIDs with ";".
            foreach (var item in ids)
            {
                var aqw = local.GetObjectByKey<tblTeilnehmer>(item);

                if (aqw.imWebAktiv)
                {
                    teilnehmerId = teilnehmerId + "<a href=\"/trainer.aspx?" + "lcli=1&TNID=" + aqw.TNID.ToString() + "&TNrepGuid=" + aqw.repGuid + "\">" + aqw.DisplayName + "</a>, ";
                    teilnehmerGuid = teilnehmerGuid + aqw.repGuid + ";";
                }
            }

            var ids2 = K3Daten.CourseleaderHelpers.getCourseleaderIDsOfOneCourse(dr.GuidKursID, false, local);

            string teilnehmerId2 = string.Empty;
            string teilnehmerGuid2 = string.Empty;

            // Same link building over the leaders of all days; its GUID list fills
            // allCourseleadersGuidsAllDays.
            foreach (var item in ids2)
            {
                var aqw = local.GetObjectByKey<tblTeilnehmer>(item);

                if (aqw.imWebAktiv)
                {
                    teilnehmerId2 = teilnehmerId2 + "<a href=\"/trainer.aspx?" + "lcli=1&TNID=" + aqw.TNID.ToString() + "&TNrepGuid=" + aqw.repGuid + "\">" + aqw.DisplayName + "</a>, ";
                    teilnehmerGuid2 = teilnehmerGuid2 + aqw.repGuid + ";";
                }
            }

            tblkursdet.allCourseLeadersOfAllDaysAsLink = span2;
            tblkursdet.allCourseleadersGuidsAllDays = teilnehmerGuid2;

            tblkursdet.allCourseLeadersNamesAsLink = teilnehmerId;
            tblkursdet.unscheduledCourseRepGuidFromKursPool = Guid.Empty.ToString(); //das oben wird ca 30 mal aufgerufen deshalb hier nur einmalig diesen Schritt durchführen;
            tblkursdet.allCourseLeadersAsGuid = teilnehmerGuid;
            // allCourseleadersNames gets the ", " joined name list built from the setting flag.
            tblkursdet.allCourseleadersNames = span;

            string an;
            an = string.Empty;
            // Address text: postal code, " - ", city, ", ", street and house number, " - ", then
            // the entry's own Location text.
            an = dr.KursRaumID.refTotblKurstandorte.PLZ + " - " + dr.KursRaumID.refTotblKurstandorte.Standort + ", " + dr.KursRaumID.refTotblKurstandorte.Strasse + " " + dr.KursRaumID.refTotblKurstandorte.STHausnummer + " - " + dr.Location;

            tblkursdet.adressLocation = an;
            // City, postal code and street with house number are also stored in separate columns.
            tblkursdet.adressLocationCity = dr.KursRaumID.refTotblKurstandorte.Standort;
            tblkursdet.adressLocationPostalCode = dr.KursRaumID.refTotblKurstandorte.PLZ;
            tblkursdet.adressLocationStreet = dr.KursRaumID.refTotblKurstandorte.Strasse + " " + dr.KursRaumID.refTotblKurstandorte.STHausnummer;

            string an1;
            an1 = string.Empty;
            // The reverse form leads with the location and room names, then " in: " and the postal
            // address.
            an1 = dr.KursRaumID.refTotblKurstandorte.Standortname + ", " + dr.KursRaumID.Raum + " in: " + dr.KursRaumID.refTotblKurstandorte.PLZ + " - " + dr.KursRaumID.refTotblKurstandorte.Standort + ", " + dr.KursRaumID.refTotblKurstandorte.Strasse + " " + dr.KursRaumID.refTotblKurstandorte.STHausnummer;

            tblkursdet.adressLocationReverse = an1;

            tblkursdet.isPromotedCourse = dr.isPromotedCourse;


            // Last booking date: a pool value of 0 means the global days setting is used, any
            // other value is the pool's own number of days before the first real date. A first
            // date on day D with a pool value of 3 gives D minus 3 days.
            if (dr.KursIDReftblKursPool.lastBookingDateCalculationHelper == 0)
            {
                tblkursdet.lastCalculatedBookingDate = dr.getRealFirstDate.AddDays(-1 * K3.classes.publicProperties.Instance().PropertiesClass.AnmeldeschlussBerechnungInTagen);
            }
            else
                tblkursdet.lastCalculatedBookingDate = dr.getRealFirstDate.AddDays(-1 * dr.KursIDReftblKursPool.lastBookingDateCalculationHelper);

            // All distinct weekdays of the course series, as text built by WeekDayHelpers.
            tblkursdet.allUniqueWeekdays = WeekDayHelpers.wochentageEinerTerminserie(WeekDayHelpers.getWochentageKursserie(dr));

            // The language column is set only in multi-language mode; otherwise it keeps its
            // stored or default value.
            if (languageChoise.useMultiLanguageSupport)
            {
                tblkursdet.language = languageChoise.ChoosenLanguageDefault;
            }

            tblkursdet.customOrderKurspool = dr.KursIDReftblKursPool.sortierung;

            // The first cached group whose Beschreibung equals the pool's group text supplies sort
            // order and formatted description. With duplicate descriptions the first in list order
            // wins; with no match these columns keep their previous values.
            var gruppen = xpGruppen.Where(c => c.Beschreibung == dr.KursIDReftblKursPool.Kursgruppe); //alle Kursgruppenbeschreibungen eingeschränkt

            var gri = gruppen.FirstOrDefault();

            if (gri != null)
            {
                tblkursdet.customOrderKursgruppen = gri.order;
                tblkursdet.DescriptionTblKursgruppenRTF = gri.BeschreibungsTextFormatiert;

                // A group without repGuid gets a new one, saved through the session it was loaded
                // with, and a replication entry for that GUID is recorded before the row refers to
                // it.
                if (string.IsNullOrEmpty(gri.repGuid))
                {
                    gri.repGuid = HelperClassStreamHelper.getGuid();
                    gri.Save();

                    HelperClassStreamHelper.setReplikationsEintraege(replikationsStatus.propClass.tblKursGruppenSync, replikationsStatus.repStatus.datensatzVorhandenKeineAenderung, gri.repGuid);
                }

                tblkursdet.repGuidKursgruppe = gri.repGuid;
            }

            // Same lookup for the detailed grouping, matched by the pool's CourseGroupingDetail
            // text.
            var detailed = xpDetailed.Where(c => c.Beschreibung == dr.KursIDReftblKursPool.CourseGroupingDetail); //alle  beschreibungen eingeschränkt

            var detai = detailed.FirstOrDefault();

            if (detai != null)
            {
                tblkursdet.customOrderCourseDetailedGrouping = detai.order;
                tblkursdet.DescriptionTblCourseDetailedGroupingRTF = detai.BeschreibungsTextFormatiert;

                if (string.IsNullOrEmpty(detai.repGuid))
                {
                    detai.repGuid = HelperClassStreamHelper.getGuid();
                    detai.Save();

                    HelperClassStreamHelper.setReplikationsEintraege(replikationsStatus.propClass.tblCourseDetailedGroupingSync, replikationsStatus.repStatus.datensatzVorhandenKeineAenderung, detai.repGuid);
                }
                tblkursdet.repGuidCourseDetailedGrouping = detai.repGuid;
            }

            // Same lookup for the category, matched by the pool's CourseCategory text.
            var kategori = xpCategory.Where(c => c.Beschreibung == dr.KursIDReftblKursPool.CourseCategory); //alle  beschreibungen eingeschränkt

            var kateg = kategori.FirstOrDefault();

            if (kateg != null)
            {
                tblkursdet.customOrderCourseCategories = kateg.order;
                tblkursdet.DescriptionTblCourseCategoryRTF = kateg.BeschreibungsTextFormatiert;

                if (string.IsNullOrEmpty(kateg.repGuid))
                {
                    kateg.repGuid = HelperClassStreamHelper.getGuid();
                    kateg.Save();

                    HelperClassStreamHelper.setReplikationsEintraege(replikationsStatus.propClass.tblCourseCategorySync, replikationsStatus.repStatus.datensatzVorhandenKeineAenderung, kateg.repGuid);
                }
                tblkursdet.repGuidCourseCategory = kateg.repGuid;
            }

            tblkursdet.DescriptiontblKursPoolRTF = dr.KursIDReftblKursPool.Bemerkung;
            tblkursdet.ReportTextBaustein = dr.KursIDReftblKursPool.ReportTextBaustein;

            string allesDatum;
            allesDatum = string.Empty;

            string allesDatumClickable;
            allesDatumClickable = string.Empty;


            // Timeline HTML: for extendable courses only dates starting today or later are listed,
            // otherwise every date with a pool and a room. Both lists are in start order, and
            // cancelled or deleted dates are left out.
            if (dr.KursIDReftblKursPool.isVerlaengerbar)
            {
                foreach (var cdat in dr.KursTimeLine.Where(x => x.StartTime.Date >= DateTime.Today).OrderBy(x => x.StartTime))
                {
                    //for spezial designcodeshow
                    if (string.IsNullOrEmpty(cdat.getStundenbeschreibungLerninhaltPlainText))
                    {
                        //Durchstreichen Stundendings
                        if (cdat.Status != buchungsStatus.abgesagt && cdat.Status != buchungsStatus.istGeloescht)
                        {
                            // One table row per date: weekday name through {1:dddd}, short date,
                            // start and end time, and location name, all in the current culture.
                            allesDatum = string.Format("{0}<tr><td>{1:dddd}</td><td>&nbsp;{2}&nbsp;&nbsp;&nbsp;</td><td>{3}</td><td>&nbsp;-&nbsp; {4}</td><td>&nbsp;&nbsp;  {5}</td></tr>", allesDatum, cdat.StartTime, cdat.StartTime.ToShortDateString(), cdat.StartTime.ToShortTimeString(), cdat.EndTime.ToShortTimeString(), cdat.KursRaumID.tblKursstandorte.Standortname);
                            // Same row as above, but the location name links to the location page.
                            // The ampersands are written as &amp; inside the href.
                            allesDatumClickable = string.Format("{0}<tr><td>{1:dddd}</td><td>&nbsp;{2}&nbsp;&nbsp;&nbsp;</td><td>{3}</td><td>&nbsp;-&nbsp; {4}</td><td>&nbsp;&nbsp;<a href='/Kursorte.aspx?lli=1&amp;Standort={5}&amp;LocRepGuid={6}&amp;ortname={7}'>{8}</a></td></tr>", allesDatumClickable, cdat.StartTime, cdat.StartTime.ToShortDateString(), cdat.StartTime.ToShortTimeString(), cdat.EndTime.ToShortTimeString(), cdat.KursRaumID.tblKursstandorte.KursStandortID, cdat.KursRaumID.tblKursstandorte.repGuid, cdat.KursRaumID.tblKursstandorte.Standortname, cdat.KursRaumID.tblKursstandorte.Standortname);
                        }
                    }
                    else
                    {
                        //Durchstreichen Stundendings
                        if (cdat.Status != buchungsStatus.abgesagt && cdat.Status != buchungsStatus.istGeloescht)
                        {
                            // A date with a lesson description gets a second row with that text
                            // below the date row.
                            allesDatum = string.Format("{0}<tr><td>{1:dddd}</td><td>&nbsp;{2}&nbsp;&nbsp;&nbsp;</td><td>{3}</td><td>&nbsp;-&nbsp; {4}</td><td>&nbsp;&nbsp;  {5}</td></tr><tr><td colspan = '4'>{6}</td></tr>", allesDatum, cdat.StartTime, cdat.StartTime.ToShortDateString(), cdat.StartTime.ToShortTimeString(), cdat.EndTime.ToShortTimeString(), cdat.KursRaumID.tblKursstandorte.Standortname, cdat.getStundenbeschreibungLerninhaltPlainText);
                            allesDatumClickable = string.Format("{0}<tr><td>{1:dddd}</td><td>&nbsp;{2}&nbsp;&nbsp;&nbsp;</td><td>{3}</td><td>&nbsp;-&nbsp; {4}</td><td>&nbsp;&nbsp;<a href='/Kursorte.aspx?lli=1&amp;Standort={5}&amp;LocRepGuid={6}&amp;ortname={7}'>{8}</a></td></tr><tr><td colspan = '4'>{9}</td></tr>", allesDatumClickable, cdat.StartTime, cdat.StartTime.ToShortDateString(), cdat.StartTime.ToShortTimeString(), cdat.EndTime.ToShortTimeString(), cdat.KursRaumID.tblKursstandorte.KursStandortID, cdat.KursRaumID.tblKursstandorte.repGuid, cdat.KursRaumID.tblKursstandorte.Standortname, cdat.KursRaumID.tblKursstandorte.Standortname, cdat.getStundenbeschreibungLerninhaltPlainText);
                        }
                    }
                }
            }
            else
            {
                foreach (var cdat in dr.KursTimeLine.Where(x => x.KursIDReftblKursPool != null && x.KursRaumID != null).OrderBy(x => x.StartTime))
                {
                    //for spezial designcodeshow
                    if (string.IsNullOrEmpty(cdat.getStundenbeschreibungLerninhaltPlainText))
                    {
                        //Durchstreichen Stundendings
                        if (cdat.Status != buchungsStatus.abgesagt && cdat.Status != buchungsStatus.istGeloescht)
                        {
                            // Same row layouts as in the extendable branch.
                            allesDatum = string.Format("{0}<tr><td>{1:dddd}</td><td>&nbsp;{2}&nbsp;&nbsp;&nbsp;</td><td>{3}</td><td>&nbsp;-&nbsp; {4}</td><td>&nbsp;&nbsp;  {5}</td></tr>", allesDatum, cdat.StartTime, cdat.StartTime.ToShortDateString(), cdat.StartTime.ToShortTimeString(), cdat.EndTime.ToShortTimeString(), cdat.KursRaumID.tblKursstandorte.Standortname);
                            allesDatumClickable = string.Format("{0}<tr><td>{1:dddd}</td><td>&nbsp;{2}&nbsp;&nbsp;&nbsp;</td><td>{3}</td><td>&nbsp;-&nbsp; {4}</td><td>&nbsp;&nbsp;<a href='/Kursorte.aspx?lli=1&amp;Standort={5}&amp;LocRepGuid={6}&amp;ortname={7}'>{8}</a></td></tr>", allesDatumClickable, cdat.StartTime, cdat.StartTime.ToShortDateString(), cdat.StartTime.ToShortTimeString(), cdat.EndTime.ToShortTimeString(), cdat.KursRaumID.tblKursstandorte.KursStandortID, cdat.KursRaumID.tblKursstandorte.repGuid, cdat.KursRaumID.tblKursstandorte.Standortname, cdat.KursRaumID.tblKursstandorte.Standortname);
                        }
                    }
                    else
                    {
                        //Durchstreichen Stundendings
                        if (cdat.Status != buchungsStatus.abgesagt && cdat.Status != buchungsStatus.istGeloescht)
                        {
                            allesDatum = string.Format("{0}<tr><td>{1:dddd}</td><td>&nbsp;{2}&nbsp;&nbsp;&nbsp;</td><td>{3}</td><td>&nbsp;-&nbsp; {4}</td><td>&nbsp;&nbsp;  {5}</td></tr><tr><td colspan = '4'>{6}</td></tr>", allesDatum, cdat.StartTime, cdat.StartTime.ToShortDateString(), cdat.StartTime.ToShortTimeString(), cdat.EndTime.ToShortTimeString(), cdat.KursRaumID.tblKursstandorte.Standortname, cdat.getStundenbeschreibungLerninhaltPlainText);
                            allesDatumClickable = string.Format("{0}<tr><td>{1:dddd}</td><td>&nbsp;{2}&nbsp;&nbsp;&nbsp;</td><td>{3}</td><td>&nbsp;-&nbsp; {4}</td><td>&nbsp;&nbsp;<a href='/Kursorte.aspx?lli=1&amp;Standort={5}&amp;LocRepGuid={6}&amp;ortname={7}'>{8}</a></td></tr><tr><td colspan = '4'>{9}</td></tr>", allesDatumClickable, cdat.StartTime, cdat.StartTime.ToShortDateString(), cdat.StartTime.ToShortTimeString(), cdat.EndTime.ToShortTimeString(), cdat.KursRaumID.tblKursstandorte.KursStandortID, cdat.KursRaumID.tblKursstandorte.repGuid, cdat.KursRaumID.tblKursstandorte.Standortname, cdat.KursRaumID.tblKursstandorte.Standortname, cdat.getStundenbeschreibungLerninhaltPlainText);
                        }
                    }

                }
            }

            tblkursdet.underTitel = dr.KursIDReftblKursPool.underTitel;

            // TimeLineDate holds the plain table rows and TimeLineDateWithLocationLink the linked
            // ones; an empty date list leaves both empty.
            tblkursdet.TimeLineDate = allesDatum;
            tblkursdet.TimeLineDateWithLocationLink = allesDatumClickable;

            // The four multi-select lists are copied from the pool as they are.
            tblkursdet.multiSelectableItemsPrimary = dr.KursIDReftblKursPool.multiSelectableItemsPrimary;
            tblkursdet.multiSelectableItemsSecondary = dr.KursIDReftblKursPool.multiSelectableItemsSecondary;
            tblkursdet.multiSelectableItemsTertiary = dr.KursIDReftblKursPool.multiSelectableItemsTertiary;
            tblkursdet.multiSelectableItemsQuaternary = dr.KursIDReftblKursPool.multiSelectableItemsQuaternary;

            tblkursdet.useEducationsHelpVoucher = dr.KursIDReftblKursPool.useEducationsHelpVoucher;

            tblkursdet.CoursePredecessorsFromCourseBasics = dr.KursIDReftblKursPool.CoursePredecessors;
            tblkursdet.preVisitedCoursesFromCourseBasics = dr.KursIDReftblKursPool.preVisitedCourses;

            //hier ermitteln ob der kurs in einer Kursserie auftaucht
            var courseseriestest = new XPQuery<tblCourseBookingGroups>(local);

            // Booking groups whose GUID collection text contains this course's GUID as a
            // substring; the collections of all such groups are appended without a separator.
            var courseseries = courseseriestest.Where(c => c.groupGuidCollection.Contains(dr.GuidKursID.ToString()));

            string ast = string.Empty;

            foreach (var item in courseseries)
            {
                ast += item.groupGuidCollection;
            }

            // Empty when the course belongs to no booking group.
            tblkursdet.groupedCourseItems = ast;

            //Alternatives Preisinfodisplay
            tblkursdet.useAlternativePriceInformation = dr.KursIDReftblKursPool.useAlternativePriceInformation;
            tblkursdet.alternativePriceInformation = dr.KursIDReftblKursPool.alternativePriceInformation;


            //Referenzen auswerten
            tblkursdet.UseParticpantQulificationOverride = dr.KursIDReftblKursPool.UseParticpantQualificationOverride;
            tblkursdet.ParticipantQualificationOverrideText = dr.KursIDReftblKursPool.ParticipantQualificationOverrideText;

            // Set only when the pool has a same-product group; otherwise the column keeps what it
            // held.
            if (dr.KursIDReftblKursPool.SameProductGroup != null)
                tblkursdet.SameKursPoolProductAsRepGuid = dr.KursIDReftblKursPool.SameProductGroup.repGuid;

            tblkursdet.WebinarLink = dr.WebinarLink;
            tblkursdet.IsWebinar = dr.IsWebinar;
            tblkursdet.PreviewVideoLink = dr.PreviewVideoLink;

            // VAT rate after vatTranslator, which also receives the organiser address.
            tblkursdet.VAT = dr.KursIDReftblKursPool.UmsatzsteuerWert.vatTranslator(dr.VeranstalterAdresse);

            // HTML from the pool remark, prepared by the HTML helper for literal use and then
            // parsed.
            tblkursdet.parsedHTML = HTMLHelper.htmlParser(HTMLHelper.getHTMLForLiteralUse(dr.KursIDReftblKursPool.Bemerkung));
            //Shadowitemgroup

            if (dr.KursIDReftblKursPool.isShadowItem)
            {
                // Shadow pool entries carry their parent's pool ID and all others their own, so a
                // shadow and its parent share one group value.
                tblkursdet.shadowitemGroup = dr.KursIDReftblKursPool.ShadowParent.IDKursPool;
            }
            else
                tblkursdet.shadowitemGroup = dr.KursIDReftblKursPool.IDKursPool;

            //ParsedDatetime
            try
            {
                // Next training: the earliest date from midnight today on that is not cancelled;
                // with none, one day below DateTime.MaxValue. An exception leaves the previous
                // value.
                var dfd = dr.KursTimeLine.Where(c => c.StartTime >= DateTime.Today && c.Status != buchungsStatus.abgesagt).OrderBy(c => c.StartTime).FirstOrDefault();
                if (dfd != null)
                {
                    tblkursdet.ParsedNextTrainingDate = dfd.StartTime;
                }
                else
                    tblkursdet.ParsedNextTrainingDate = DateTime.MaxValue.AddDays(-1);
            }
            catch
            {

            }

            // Save queues the row in the caller's unit of work, which then commits it; in the
            // lookup path the row belongs to the web session opened above.
            tblkursdet.Save(); //speichert in die web Datenbank
        }

        /// <summary>
        /// function copied as asynchron from EintragKursListeWebEinfach
        /// if we need it emchanical we schoud copy this more embedded
        /// </summary>
        /// <param name="dr"></param>
        /// <param name="tblkursdet"></param>
        /// <param name="updateTeilnehmerZahlen"></param>
        public static void copyEintragWebListeForUnscheduledCourses(tblKursPool dr, tblKursDetailsProc tblkursdet, bool updateTeilnehmerZahlen = false)//speziell für den Web-Upload -> alle hier drinnenstehenden Tables-Felder hinzufügen und im Webinterface je nach Bedarf einbinden!
        {

            //Eintragsparameter
            tblkursdet.AnmeldungErfoderlich = dr.AnmeldungErfoderlich;
            // An undated offer built from a pool record has no date entry, so date-based IDs are 0
            // and the times below are placeholders.
            tblkursdet.AutoIDKursDates = 0;

            if (dr.getBruttoPreis() != 0)
            {
                tblkursdet.BruttoPreis = Convert.ToDecimal(dr.getBruttoPreis());
            }
            else
            {
                tblkursdet.BruttoPreis = Convert.ToDecimal(0);
            }

            // The date text comes from the setting, or a fixed German text when that setting is
            // empty.
            if (string.IsNullOrEmpty(PropertiesClass.textFuerTerminDarstellungBeiUnscheduledCoursesInWebshop))
                tblkursdet.Datum = ("Vereinbaren Sie einen Termin.");
            else tblkursdet.Datum = PropertiesClass.textFuerTerminDarstellungBeiUnscheduledCoursesInWebshop;

            tblkursdet.DisplayedKursName = dr.KursBezeichung;

            //Trainer auswählen
            tblkursdet.DisplayedName = string.Empty;

            // EndTime and last date are one day below DateTime.MaxValue and StartTime is 30 days
            // above DateTime.MinValue, as placeholders for an offer without dates.
            tblkursdet.EndTime = DateTime.MaxValue.AddDays(-1);
            tblkursdet.getKursStunden = dr.AnzahlEinheiten;
            tblkursdet.getRealLastDate = DateTime.MaxValue.AddDays(-1);
            // GuidKursID is the empty GUID string; together with isUnscheduledCourse below this
            // keeps the row out of the delete checks.
            tblkursdet.GuidKursID = Guid.Empty.ToString();
            tblkursdet.IDKursPool = dr.IDKursPool;
            tblkursdet.istSonderPreis = dr.erlaubePsychologischePreise;
            tblkursdet.AnzeigePreis = dr.getBruttoPreis();
            tblkursdet.KursBezeichung = dr.KursBezeichung.replaceUnSupportedSignsForWeb();
            tblkursdet.KursFarbe = dr.KursFarbe;
            tblkursdet.Kursgruppe = dr.Kursgruppe.replaceUnSupportedSignsForWeb();
            tblkursdet.CourseGroupingDetail = dr.CourseGroupingDetail.replaceUnSupportedSignsForWeb();
            tblkursdet.courseCategory = dr.CourseCategory.replaceUnSupportedSignsForWeb();
            tblkursdet.Kursnummer = dr.KursShort;
            tblkursdet.KursOrtID = 0;
            tblkursdet.Ort = string.Empty;

            tblkursdet.KursForm = default(KursFormen);
            tblkursdet.Raum = string.Empty;
            tblkursdet.RaumFarbe = 0;
            tblkursdet.Sonderpreis = 0;
            tblkursdet.Standort = string.Empty;
            tblkursdet.Standortname = string.Empty;
            tblkursdet.StartTime = DateTime.MinValue.AddDays(30);
            // Status is fixed to bookable by arrangement, with matching name text.
            tblkursdet.Status = (int)buchungsStatus.probeBuchungMoeglichNachAbsprache;
            tblkursdet.StatusName = "buchbar nach Absprache";

            tblkursdet.StundenEinzelbeschreibungen = dr.StundenEinzelbeschreibungen;

            tblkursdet.TeilnehmerLimit = dr.getMaxTeilnehmer;
            tblkursdet.TeilnehmerMin = dr.TeilnehmerMin;
            tblkursdet.TeilnehmerUnlimited = dr.TeilnehmerUnlimited;

            tblkursdet.GuidCourseRoom = Guid.Empty.ToString();
            tblkursdet.GuidKursPool = dr.repGuid;

            tblkursdet.HiddenField1 = dr.HiddenField1;

            tblkursdet.TNID = Convert.ToInt32(0);

            //ToDisplay in the table is None Relevant
            tblkursdet.ToDisplay = dr.KursBezeichung;

            ///Expertenmodus 17.09.12
            tblkursdet.Trainer = string.Empty;

            tblkursdet.useExtrakostenTabelleBeiBuchung = false;//immer auff false setzten

            tblkursdet.UseExternalLinkForBooking = dr.UseExternalLinkForBooking;
            tblkursdet.ExternalLinkForBooking = dr.ExternalLinkForBooking;
            try
            {
                // Organiser TNID, or 0 without an organiser; any exception is ignored.
                tblkursdet.VeranstalterAdresse = dr.VeranstalterAdresse == null ? 0 : dr.VeranstalterAdresse.TNID;

            }
            catch
            {

            }

            tblkursdet.Zielgruppen = dr.Zielgruppen;

            tblkursdet.NutzeTarife = false;

            // The tariff query runs in the pool record's own session.
            var tarifname = new XPQuery<tblNMKurseTarife>(dr.Session);

            var itrator1 = tarifname.Where(c => c.RefToKursPool.IDKursPool == tblkursdet.IDKursPool);

            foreach (var tarif in itrator1)
            {
                if (!tarif.RefIDToTarif.AsDefinedByCourse && !tarif.RefIDToTarif.RabattkarteGet)
                {
                    tblkursdet.NutzeTarife = true;

                    var geseldeterTarif = itrator1.FirstOrDefault();
                    if (!geseldeterTarif.RefIDToTarif.AsDefinedByCourse && !geseldeterTarif.RefIDToTarif.RabattkarteGet)
                    {
                        tblkursdet.getKursStunden = geseldeterTarif.RefIDToTarif.CountSingleEvents;
                        tblkursdet.AnzeigePreis = geseldeterTarif.RefIDToTarif.getBruttoPreis;
                    }

                    break;
                }
            }

            // Veröffentlichung auf Web?
            tblkursdet.isWebPublished = dr.Aktiv;
            tblkursdet.WebBemerkung = string.Empty;
            tblkursdet.isNotBookable = false;

            //jetzt noch die allgemeinerlaubten online buchungsschemas übertragen
            try
            {
                // Looks the pool up again without a session argument; exceptions in this block are
                // ignored and leave the previous values.
                var kp = dbLookUp.getKursPoolByID(tblkursdet.IDKursPool);
                if (kp != null)
                {
                    tblkursdet.courseBookingOptionsGeneral = kp.courseBookingOptionsGeneral;
                    tblkursdet.webMultiBookingMechanism = kp.webMultiBookingMechanism;
                }

                tblkursdet.KursPoolSortOrder = kp.sortierung;
            }
            catch
            {

            }

            //wenn so wollen wir bei Buchungstake moven PriceInformation luchsitu wäre eine "Einheit überflüssig siehe Getprice
            if (tblkursdet.NutzeTarife)
            {
                // Captions here are plain German texts, not passed through setMultiLingualValue.
                tblkursdet.CourseUnitTranslation = ("Dauerangebot");

                var rrrd = new XPQuery<tblKursTimeline>(dr.Session);
                var tetet = rrrd.Where(c => c.GuidKursID.GuidKursID.ToString() == tblkursdet.GuidKursID.ToString()).FirstOrDefault();

                if (tetet != null)
                {
                    CBasePriceCourseUnit dock;
                    dock = tetet.getPriceInformation(tetet.PriceInformation);

                    decimal preisSum = 0;

                    if (dock.Data.Count > 0)
                    {

                        foreach (var item in dock.Data)
                        {
                            preisSum = preisSum + item.basePriceBrutto;
                        }

                    }

                    tblkursdet.PricePerUnitForDisplay = getCurVal(preisSum) + System.Environment.NewLine + ("je Einheit");
                }

                tblkursdet.StartTimeForDifferentCourseTypes = tblkursdet.WochentagKurz;//das wir hier mit der tblkursdet db vorgenommen dann kann diese abgsfragt werden
            }
            else
            {
                // A single unit shows just the date text; otherwise "N x im Zeitraum: " plus the
                // date text, so 5 units give "5 x im Zeitraum: " followed by it.
                if (tblkursdet.getKursStunden == 1)
                    tblkursdet.CourseUnitTranslation = tblkursdet.Datum;
                else
                    tblkursdet.CourseUnitTranslation = tblkursdet.getKursStunden + " " + ("x im Zeitraum") + ": " + tblkursdet.Datum;

                tblkursdet.PricePerUnitForDisplay = getCurVal(tblkursdet.AnzeigePreis) + System.Environment.NewLine + ("Gesamtpreis");

                tblkursdet.StartTimeForDifferentCourseTypes = tblkursdet.WochentagKurz;//das wir hier mit der tblkursdet db vorgenommen dann kann diese abgsfragt werden
            }

            if (!string.IsNullOrEmpty(dr.creditPoints))
            {
                tblkursdet.CreditPoints = dr.creditPoints;
            }
            else
                tblkursdet.CreditPoints = string.Empty;

            if (!string.IsNullOrEmpty(dr.Zulassungsvoraussetzung))
            {
                tblkursdet.customersPreRequisits = dr.Zulassungsvoraussetzung;
            }
            else
                tblkursdet.customersPreRequisits = string.Empty;

            if (!string.IsNullOrEmpty(dr.TextBaustein1))
            {
                tblkursdet.TextBaustein1 = dr.TextBaustein1;
            }
            else
                tblkursdet.TextBaustein1 = string.Empty;

            if (!string.IsNullOrEmpty(dr.TextBaustein2))
            {
                tblkursdet.TextBaustein2 = dr.TextBaustein2;
            }
            else
            {
                tblkursdet.TextBaustein2 = string.Empty;
            }

            if (!string.IsNullOrEmpty(dr.TextBaustein3))
            {
                tblkursdet.TextBaustein3 = dr.TextBaustein3;
            }
            else
                tblkursdet.TextBaustein3 = string.Empty;

            if (!string.IsNullOrEmpty(dr.TextBaustein4))
            {
                tblkursdet.TextBaustein4 = dr.TextBaustein4;
            }
            else
                tblkursdet.TextBaustein4 = string.Empty;

            string partOfWeb;
            partOfWeb = string.Empty;

            // Same single-unit price logic as for scheduled courses, but every caption here is
            // followed by ": ".
            if (dr.PreisBasiertAufEinzelstunden)
            {
                #region Dieser Bereich behandelt die Unterschiedlichen Preisberechnungsmodelle
                decimal preisNormal = 0;
                decimal preisReduziert = 0;
                if (PropertiesClass.WebPreisAnzeigeBeiEinzelStundenPreis == CProperties.webPreisAnzeigeBeiEinzelStundenKalkulation.einzelstunde)
                {
                    preisNormal = KursOrganizer.classes.BruttoNetto.getCalculatedBruttoValue(dr.BasispreisEinheit, dr.UmsatzsteuerWert.vatTranslator(dr.VeranstalterAdresse), K3.classes.publicProperties.Instance().PropertiesClass);
                    preisReduziert = KursOrganizer.classes.BruttoNetto.getCalculatedBruttoValue(dr.ReduzierterBetragEinzelstunden, dr.UmsatzsteuerWert.vatTranslator(dr.VeranstalterAdresse), K3.classes.publicProperties.Instance().PropertiesClass);
                }
                else
                {
                    preisNormal = KursOrganizer.classes.BruttoNetto.getCalculatedBruttoValue(dr.BasispreisEinheit * dr.AnzahlEinheiten, dr.UmsatzsteuerWert.vatTranslator(dr.VeranstalterAdresse), K3.classes.publicProperties.Instance().PropertiesClass);
                    preisReduziert = KursOrganizer.classes.BruttoNetto.getCalculatedBruttoValue(dr.ReduzierterBetragEinzelstunden * dr.AnzahlEinheiten, dr.UmsatzsteuerWert.vatTranslator(dr.VeranstalterAdresse), K3.classes.publicProperties.Instance().PropertiesClass);
                }

                if (string.IsNullOrEmpty(PropertiesClass.WebBeschriftungNormalPreis(languageChoise.ChoosenLanguageDefault.ToString())))
                    partOfWeb = partOfWeb + "Normalpreis" + ": " + getCurVal(preisNormal); else partOfWeb = partOfWeb + PropertiesClass.WebBeschriftungNormalPreis(languageChoise.ChoosenLanguageDefault.ToString()) + ": " + getCurVal(preisNormal);

                if (dr.ReduzierterBetragNetto > 0)
                {
                    if (string.IsNullOrEmpty(PropertiesClass.WebBeschriftungReduzierterPreis(languageChoise.ChoosenLanguageDefault.ToString())))
                        partOfWeb = partOfWeb + ", " + "Reduzierter Preis" + ": " + getCurVal(preisReduziert); else partOfWeb = partOfWeb + ", " + PropertiesClass.WebBeschriftungReduzierterPreis(languageChoise.ChoosenLanguageDefault.ToString()) + ": " + getCurVal(preisReduziert);
                }


                //hier können die weiteren Preise eingeblendet werden
                var addpricing = dr.getAdditionalPrices(dr.additionalPriceInformation);

                if (addpricing.ClientConfiguration.Count > 0)
                {
                    foreach (var iten in addpricing.ClientConfiguration)
                    {
                        if (PropertiesClass.WebPreisAnzeigeBeiEinzelStundenPreis == CProperties.webPreisAnzeigeBeiEinzelStundenKalkulation.einzelstunde)
                        {
                            partOfWeb = partOfWeb + ", " + iten.Description + ": " + getCurVal(iten.BruttoValueExtension(dr.VeranstalterAdresse));
                        }
                        else
                            partOfWeb = partOfWeb + ", " + iten.Description + ": " + getCurVal(iten.BruttoValueExtension(dr.VeranstalterAdresse) * dr.AnzahlEinheiten);
                    }
                }

                #endregion
            }
            else
            {
                if (string.IsNullOrEmpty(PropertiesClass.WebBeschriftungNormalPreis(languageChoise.ChoosenLanguageDefault.ToString())))
                    partOfWeb = partOfWeb + "Normalpreis" + ": " + getCurVal(dr.getBruttoPreis()); else partOfWeb = partOfWeb + PropertiesClass.WebBeschriftungNormalPreis(languageChoise.ChoosenLanguageDefault.ToString()) + ": " + getCurVal(dr.getBruttoPreis());

                if (dr.ReduzierterBetragNetto > 0)
                {
                    if (string.IsNullOrEmpty(PropertiesClass.WebBeschriftungReduzierterPreis(languageChoise.ChoosenLanguageDefault.ToString())))
                        partOfWeb = partOfWeb + ", " + "Reduzierter Preis" + ": " + getCurVal(KursOrganizer.classes.BruttoNetto.getCalculatedBruttoValue(dr.ReduzierterBetragNetto, dr.UmsatzsteuerWert.vatTranslator(dr.VeranstalterAdresse), K3.classes.publicProperties.Instance().PropertiesClass));
                    else partOfWeb = partOfWeb + ", " + PropertiesClass.WebBeschriftungReduzierterPreis(languageChoise.ChoosenLanguageDefault.ToString()) + ": " + getCurVal(KursOrganizer.classes.BruttoNetto.getCalculatedBruttoValue(dr.ReduzierterBetragNetto, dr.UmsatzsteuerWert.vatTranslator(dr.VeranstalterAdresse), K3.classes.publicProperties.Instance().PropertiesClass));

                }

                //hier können die weiteren Preise eingeblendet werden
                var addpricing = dr.getAdditionalPrices(dr.additionalPriceInformation);

                // Additional prices are appended as description, colon and gross amount.
                if (addpricing.ClientConfiguration.Count > 0)
                {
                    foreach (var iten in addpricing.ClientConfiguration)
                    {
                        partOfWeb = partOfWeb + ", " + iten.Description + ": " + getCurVal(iten.BruttoValueExtension(dr.VeranstalterAdresse));
                    }
                }
            }

            tblkursdet.extendedPriceInformation = partOfWeb;

            //Kursleiter suchen?
            var ada = string.Empty;
            var ada2 = string.Empty;

            var teilnehmerId = string.Empty;

            var teilnehmerGuid = string.Empty;

            tblkursdet.allCourseLeadersNamesAsLink = teilnehmerId;

            tblkursdet.allCourseLeadersAsGuid = teilnehmerGuid;
            tblkursdet.allCourseleadersNames = ada;

            string an;
            an = string.Empty;

            tblkursdet.adressLocation = an;
            // The pool's repGuid is the key the sync loops use to find this row again, and
            // isUnscheduledCourse set to true removes the row from the delete checks.
            tblkursdet.unscheduledCourseRepGuidFromKursPool = dr.repGuid;

            tblkursdet.unscheduledCourseIDFromKursPool = dr.IDKursPool;
            tblkursdet.isUnscheduledCourse = true;

            // Sort order comes from the pool record.
            tblkursdet.customOrderKurspool = dr.sortierung;


            // Group, detailed grouping and category are looked up as in copyEintragWebListe,
            // matched by the pool's texts.
            var gruppen = xpGruppen.Where(c => c.Beschreibung == dr.Kursgruppe); //alle Kursgruppenbeschreibungen eingeschränkt

            var gri = gruppen.FirstOrDefault();

            if (gri != null)
            {
                tblkursdet.customOrderKursgruppen = gri.order;
                tblkursdet.DescriptionTblKursgruppenRTF = gri.BeschreibungsTextFormatiert;

                if (string.IsNullOrEmpty(gri.repGuid))
                {
                    gri.repGuid = HelperClassStreamHelper.getGuid();
                    gri.Save();

                    HelperClassStreamHelper.setReplikationsEintraege(replikationsStatus.propClass.tblKursGruppenSync, replikationsStatus.repStatus.datensatzVorhandenKeineAenderung, gri.repGuid);
                }

                tblkursdet.repGuidKursgruppe = gri.repGuid;
            }

            var detailed = xpDetailed.Where(c => c.Beschreibung == dr.CourseGroupingDetail); //alle  beschreibungen eingeschränkt

            var detai = detailed.FirstOrDefault();

            if (detai != null)
            {
                tblkursdet.customOrderCourseDetailedGrouping = detai.order;
                tblkursdet.DescriptionTblCourseDetailedGroupingRTF = detai.BeschreibungsTextFormatiert;

                if (string.IsNullOrEmpty(detai.repGuid))
                {
                    detai.repGuid = HelperClassStreamHelper.getGuid();
                    detai.Save();

                    HelperClassStreamHelper.setReplikationsEintraege(replikationsStatus.propClass.tblCourseDetailedGroupingSync, replikationsStatus.repStatus.datensatzVorhandenKeineAenderung, detai.repGuid);
                }
                tblkursdet.repGuidCourseDetailedGrouping = detai.repGuid;
            }

            var kategori = xpCategory.Where(c => c.Beschreibung == dr.CourseCategory); //alle  beschreibungen eingeschränkt

            var kateg = kategori.FirstOrDefault();

            if (kateg != null)
            {
                tblkursdet.customOrderCourseCategories = kateg.order;
                tblkursdet.DescriptionTblCourseCategoryRTF = kateg.BeschreibungsTextFormatiert;

                if (string.IsNullOrEmpty(kateg.repGuid))
                {
                    kateg.repGuid = HelperClassStreamHelper.getGuid();
                    kateg.Save();

                    HelperClassStreamHelper.setReplikationsEintraege(replikationsStatus.propClass.tblCourseCategorySync, replikationsStatus.repStatus.datensatzVorhandenKeineAenderung, kateg.repGuid);
                }
                tblkursdet.repGuidCourseCategory = kateg.repGuid;
            }

            tblkursdet.DescriptiontblKursPoolRTF = dr.Bemerkung;

            tblkursdet.underTitel = dr.underTitel;
            tblkursdet.multiSelectableItemsPrimary = dr.multiSelectableItemsPrimary;
            tblkursdet.multiSelectableItemsSecondary = dr.multiSelectableItemsSecondary;
            tblkursdet.multiSelectableItemsTertiary = dr.multiSelectableItemsTertiary;
            tblkursdet.multiSelectableItemsQuaternary = dr.multiSelectableItemsQuaternary;

            tblkursdet.useEducationsHelpVoucher = dr.useEducationsHelpVoucher;

            //Alternatives Preisinfodisplay
            tblkursdet.useAlternativePriceInformation = dr.useAlternativePriceInformation;
            tblkursdet.alternativePriceInformation = dr.alternativePriceInformation;
            //Referenzen auswerten
            tblkursdet.UseParticpantQulificationOverride = dr.UseParticpantQualificationOverride;
            tblkursdet.ParticipantQualificationOverrideText = dr.ParticipantQualificationOverrideText;
            tblkursdet.VAT = dr.UmsatzsteuerWert;

            // Saved in the caller's unit of work; the sync loop commits it.
            tblkursdet.Save(); //speichert in die web Datenbank
        }

        /// <summary>
        /// function copied as asynchron from EintragKursListeWebEinfach
        /// if we need it emchanical we schoud copy this more embedded
        /// </summary>
        /// <param name="dr"></param>
        /// <param name="tblkursdet"></param>
        /// <param name="updateTeilnehmerZahlen"></param>
        public static void copyEintragWebListeForProductsAsWebResources(tblProducts dr, tblKursDetailsProc tblkursdet, bool updateTeilnehmerZahlen = false)//speziell für den Web-Upload -> alle hier drinnenstehenden Tables-Felder hinzufügen und im Webinterface je nach Bedarf einbinden!
        {

            //Eintragsparameter
            tblkursdet.AnmeldungErfoderlich = true;
            // A product becomes a row without date entry or pool: pool ID and date IDs are 0, and
            // registration is always required.
            tblkursdet.AutoIDKursDates = 0;

            if (dr.BruttoPreis != 0)
            {
                tblkursdet.BruttoPreis = Convert.ToDecimal(dr.BruttoPreis);
            }
            else
            {
                tblkursdet.BruttoPreis = Convert.ToDecimal(0);
            }

            // Date text from the same setting as undated offers, or the fixed online-resource text
            // when it is empty.
            if (string.IsNullOrEmpty(PropertiesClass.textFuerTerminDarstellungBeiUnscheduledCoursesInWebshop))
                tblkursdet.Datum = ("Online Resource");
            else tblkursdet.Datum = PropertiesClass.textFuerTerminDarstellungBeiUnscheduledCoursesInWebshop;

            tblkursdet.DisplayedKursName = dr.ProductName;

            //Trainer auswählen
            tblkursdet.DisplayedName = string.Empty;

            // EndTime is the product's expiry date, or one day below DateTime.MaxValue without
            // one; it is set again with the same rule further down.
            tblkursdet.EndTime = dr.ExpiredDate == null ? DateTime.MaxValue.AddDays(-1) : Convert.ToDateTime(dr.ExpiredDate);
            tblkursdet.getKursStunden = 1;
            // Both the last date and the start time take the date from which the product is
            // available.
            tblkursdet.getRealLastDate = dr.ProductIsAvailableFrom;
            tblkursdet.GuidKursID = Guid.Empty.ToString();
            tblkursdet.IDKursPool = 0;
            tblkursdet.istSonderPreis = false;
            // The shown price equals the gross price unless a tariff below replaces it.
            tblkursdet.AnzeigePreis = tblkursdet.BruttoPreis;
            tblkursdet.KursBezeichung = dr.ProductName.replaceUnSupportedSignsForWeb();
            tblkursdet.Kursgruppe = dr.Categories.replaceUnSupportedSignsForWeb();
            // A null category stays null because of the null-conditional call.
            tblkursdet.courseCategory = dr.CourseCategory?.replaceUnSupportedSignsForWeb();
            tblkursdet.Kursnummer = dr.InternalShortCode;
            tblkursdet.KursOrtID = 0;
            tblkursdet.Ort = string.Empty;

            tblkursdet.Raum = string.Empty;
            tblkursdet.RaumFarbe = 0;
            tblkursdet.Sonderpreis = 0;
            tblkursdet.Standort = string.Empty;
            tblkursdet.Standortname = string.Empty;
            tblkursdet.StartTime = dr.ProductIsAvailableFrom;
            tblkursdet.Status = (int)buchungsStatus.probeBuchungMoeglichNachAbsprache;
            tblkursdet.StatusName = "buchbar nach Absprache";

            // Capacity is marked unlimited, with 10000 as the stored limit.
            tblkursdet.TeilnehmerLimit = 10000;
            tblkursdet.TeilnehmerMin = 0;
            tblkursdet.TeilnehmerUnlimited = true;

            tblkursdet.GuidCourseRoom = Guid.Empty.ToString();
            tblkursdet.GuidKursPool = Guid.Empty.ToString();
            // GuidIDFromProducts holds the product ID; the product sync loops find the row by this
            // value.
            tblkursdet.GuidIDFromProducts = dr.ID.ToString();

            tblkursdet.TNID = Convert.ToInt32(0);

            //ToDisplay in the table is None Relevant
            tblkursdet.ToDisplay = dr.ProductName;

            tblkursdet.Zielgruppen = dr.Zielgruppen;
            tblkursdet.ShortURLName = dr.ShortURLName;

            tblkursdet.NutzeTarife = false;
            tblkursdet.IsProductResource = true;

            // The tariff search uses pool ID 0 and runs in the product's session.
            var tarifname = new XPQuery<tblNMKurseTarife>(dr.Session);

            var itrator1 = tarifname.Where(c => c.RefToKursPool.IDKursPool == tblkursdet.IDKursPool);

            foreach (var tarif in itrator1)
            {
                if (!tarif.RefIDToTarif.AsDefinedByCourse && !tarif.RefIDToTarif.RabattkarteGet)
                {
                    tblkursdet.NutzeTarife = true;

                    var geseldeterTarif = itrator1.FirstOrDefault();
                    if (!geseldeterTarif.RefIDToTarif.AsDefinedByCourse && !geseldeterTarif.RefIDToTarif.RabattkarteGet)
                    {
                        tblkursdet.getKursStunden = geseldeterTarif.RefIDToTarif.CountSingleEvents;
                        tblkursdet.AnzeigePreis = geseldeterTarif.RefIDToTarif.getBruttoPreis;
                    }

                    break;
                }
            }

            tblkursdet.PreviewVideoLink = dr.LinkToPreviewRessource;

            // Veröffentlichung auf Web?
            tblkursdet.isWebPublished = dr.Available;
            tblkursdet.WebBemerkung = string.Empty;
            tblkursdet.isNotBookable = false;

            //Hotfix to hide products if only available as internal Ressource
            if (dr.IsWebVisible)
                tblkursdet.courseBookingOptionsGeneral = tblKursPool.webSchnittstelleBuchungsmechanismus.warenkorb;
            else tblkursdet.courseBookingOptionsGeneral = tblKursPool.webSchnittstelleBuchungsmechanismus.kursIstNichtBuchbar;

            // The multi-booking option is fixed to several option values.
            tblkursdet.webMultiBookingMechanism = tblKursPool.webSchnittstelleMultiBookingOption.hatMehrereOptionsWerte;

            //wenn so wollen wir bei Buchungstake moven PriceInformation luchsitu wäre eine "Einheit überflüssig siehe Getprice
            if (tblkursdet.NutzeTarife)
            {
                tblkursdet.CourseUnitTranslation = ("Dauerangebot");

                var rrrd = new XPQuery<tblKursTimeline>(dr.Session);
                var tetet = rrrd.Where(c => c.GuidKursID.GuidKursID.ToString() == tblkursdet.GuidKursID.ToString()).FirstOrDefault();

                if (tetet != null)
                {
                    CBasePriceCourseUnit dock;
                    dock = tetet.getPriceInformation(tetet.PriceInformation);

                    decimal preisSum = 0;

                    if (dock.Data.Count > 0)
                    {

                        foreach (var item in dock.Data)
                        {
                            preisSum = preisSum + item.basePriceBrutto;
                        }

                    }

                    tblkursdet.PricePerUnitForDisplay = getCurVal(preisSum) + System.Environment.NewLine + ("je Einheit");
                }

                tblkursdet.StartTimeForDifferentCourseTypes = tblkursdet.WochentagKurz;//das wir hier mit der tblkursdet db vorgenommen dann kann diese abgsfragt werden
            }
            else
            {
                // getKursStunden is 1 unless a tariff changed it, so the unit label is normally
                // just the date text.
                if (tblkursdet.getKursStunden == 1)
                    tblkursdet.CourseUnitTranslation = tblkursdet.Datum;
                else
                    tblkursdet.CourseUnitTranslation = tblkursdet.getKursStunden + " " + ("x im Zeitraum") + ": " + tblkursdet.Datum;

                tblkursdet.PricePerUnitForDisplay = getCurVal(tblkursdet.AnzeigePreis) + System.Environment.NewLine + ("Gesamtpreis");

                tblkursdet.StartTimeForDifferentCourseTypes = tblkursdet.WochentagKurz;//das wir hier mit der tblkursdet db vorgenommen dann kann diese abgsfragt werden
            }

            if (!string.IsNullOrEmpty(dr.TextBaustein1))
            {
                tblkursdet.TextBaustein1 = dr.TextBaustein1;
            }
            else
                tblkursdet.TextBaustein1 = string.Empty;

            if (!string.IsNullOrEmpty(dr.TextBaustein2))
            {
                tblkursdet.TextBaustein2 = dr.TextBaustein2;
            }
            else
            {
                tblkursdet.TextBaustein2 = string.Empty;
            }

            if (!string.IsNullOrEmpty(dr.TextBaustein3))
            {
                tblkursdet.TextBaustein3 = dr.TextBaustein3;
            }
            else
            {
                tblkursdet.TextBaustein3 = string.Empty;
            }

            if (!string.IsNullOrEmpty(dr.TextBaustein4))
            {
                tblkursdet.TextBaustein4 = dr.TextBaustein4;
            }
            else
            {
                tblkursdet.TextBaustein4 = string.Empty;
            }

            string partOfWeb;
            partOfWeb = string.Empty;

            // Products get no extended price text.
            tblkursdet.extendedPriceInformation = partOfWeb;

            //Kursleiter suchen?
            var names = K3Daten.CourseleaderHelpers.getCourseleaderNamesOfOneWebResource(K3Daten.HelperClassStreamHelper.convertToList(dr.CourseleadersRepGuids), dr.Session);

            // Leader names come from the product's list of leader repGuids, joined with ", ".
            string names1 = string.Empty;

            foreach (var item in names)
                names1 = names1 + item + ", ";

            var ids = K3Daten.CourseleaderHelpers.getCourseleaderIDsOfOneWebResource(K3Daten.HelperClassStreamHelper.convertToList(dr.CourseleadersRepGuids), dr.Session);

            string teilnehmerId = string.Empty;
            string teilnehmerGuid = string.Empty;

            // Only leaders active on the web become links and GUID entries, as for scheduled
            // courses.
            foreach (var item in ids)
            {
                var aqw = dr.Session.GetObjectByKey<tblTeilnehmer>(item);

                if (aqw.imWebAktiv)
                {
                    teilnehmerId = teilnehmerId + "<a href=\"trainer.aspx?" + "lcli=1&TNID=" + aqw.TNID.ToString() + "&TNrepGuid=" + aqw.repGuid + "\">" + aqw.DisplayName + "</a>, ";
                    teilnehmerGuid = teilnehmerGuid + aqw.repGuid + ";";
                }
            }

            tblkursdet.allCourseLeadersNamesAsLink = teilnehmerId;
            tblkursdet.allCourseLeadersAsGuid = teilnehmerGuid;
            tblkursdet.allCourseleadersNames = names1;

            string an;
            an = string.Empty;

            tblkursdet.adressLocation = an;
            // Both product key columns carry the product ID. isUnscheduledCourse is false and
            // GuidKursID is empty, which keeps the row out of the undated loop and out of the
            // single-language delete check.
            tblkursdet.unscheduledCourseRepGuidFromKursPool = dr.ID.ToString();
            tblkursdet.GuidIDFromProducts = dr.ID.ToString();

            tblkursdet.unscheduledCourseIDFromKursPool = 0;
            tblkursdet.isUnscheduledCourse = false;

            //hidden items no tarifs
            tblkursdet.IsTarifProduct = false;
            tblkursdet.IsProductResource = true;

            tblkursdet.customOrderKurspool = 0;


            // Group and category are matched by the product's Kursgruppe and CourseCategory texts;
            // products get no detailed grouping.
            var gruppen = xpGruppen.Where(c => c.Beschreibung == dr.Kursgruppe); //alle Kursgruppenbeschreibungen eingeschränkt

            var gri = gruppen.FirstOrDefault();

            if (gri != null)
            {
                tblkursdet.customOrderKursgruppen = gri.order;
                tblkursdet.DescriptionTblKursgruppenRTF = gri.BeschreibungsTextFormatiert;

                if (string.IsNullOrEmpty(gri.repGuid))
                {
                    gri.repGuid = HelperClassStreamHelper.getGuid();
                    gri.Save();

                    HelperClassStreamHelper.setReplikationsEintraege(replikationsStatus.propClass.tblKursGruppenSync, replikationsStatus.repStatus.datensatzVorhandenKeineAenderung, gri.repGuid);
                }

                tblkursdet.repGuidKursgruppe = gri.repGuid;
            }

            var kategori = xpCategory.Where(c => c.Beschreibung == dr.CourseCategory); //alle  beschreibungen eingeschränkt

            var kateg = kategori.FirstOrDefault();

            if (kateg != null)
            {
                tblkursdet.customOrderCourseCategories = kateg.order;
                tblkursdet.DescriptionTblCourseCategoryRTF = kateg.BeschreibungsTextFormatiert;

                if (string.IsNullOrEmpty(kateg.repGuid))
                {
                    kateg.repGuid = HelperClassStreamHelper.getGuid();
                    kateg.Save();

                    HelperClassStreamHelper.setReplikationsEintraege(replikationsStatus.propClass.tblCourseCategorySync, replikationsStatus.repStatus.datensatzVorhandenKeineAenderung, kateg.repGuid);
                }
                tblkursdet.repGuidCourseCategory = kateg.repGuid;
            }

            tblkursdet.DescriptiontblKursPoolRTF = dr.ProductDescription;

            tblkursdet.underTitel = string.Empty;
            tblkursdet.multiSelectableItemsPrimary = dr.multiSelectableItemsPrimary;
            tblkursdet.multiSelectableItemsSecondary = dr.multiSelectableItemsSecondary;
            tblkursdet.multiSelectableItemsTertiary = dr.multiSelectableItemsTertiary;
            tblkursdet.multiSelectableItemsQuaternary = dr.multiSelectableItemsQuaternary;

            //remapped in backend!
            tblkursdet.ChannelID = dr.ChannelID;
            // Channel ID and channel set are copied from the product.
            tblkursdet.ChannelSet = dr.ChannelSet;

            tblkursdet.useEducationsHelpVoucher = false;

            //Alternatives Preisinfodisplay
            tblkursdet.useAlternativePriceInformation = false;
            tblkursdet.alternativePriceInformation = "";

            //Referenzen auswerten
            tblkursdet.UseParticpantQulificationOverride = false;
            tblkursdet.ParticipantQualificationOverrideText = "";

            //Access Controls
            tblkursdet.Zielgruppen = dr.Zielgruppen;
            // Publication is finally taken from IsWebVisible, replacing the value from Available
            // set earlier.
            tblkursdet.isWebPublished = dr.IsWebVisible;
            tblkursdet.EndTime = dr.ExpiredDate == null ? DateTime.MaxValue.AddDays(-1) : Convert.ToDateTime(dr.ExpiredDate);


            // vatTranslator is called without an organiser address here.
            tblkursdet.VAT = dr.VAT.vatTranslator();

            tblkursdet.AdditionalPricesPerProduct = dr.AdditionalPricesPerProduct;

            tblkursdet.Save(); //speichert in die web Datenbank
        }

        /// <summary>
        /// function copied as asynchron from EintragKursListeWebEinfach
        /// if we need it emchanical we schoud copy this more embedded
        /// </summary>
        /// <param name="dr"></param>
        /// <param name="tblkursdet"></param>
        /// <param name="updateTeilnehmerZahlen"></param>
        public static void copyEintragWebListeForMitgliedschaftenAsWebResources(tblMitgliedschaft dr, tblKursDetailsProc tblkursdet, bool updateTeilnehmerZahlen = false)//speziell für den Web-Upload -> alle hier drinnenstehenden Tables-Felder hinzufügen und im Webinterface je nach Bedarf einbinden!
        {

            //Eintragsparameter
            tblkursdet.AnmeldungErfoderlich = true;
            // A membership becomes a tariff product row without date entry, pool or room, with
            // registration required and unlimited capacity.
            tblkursdet.AutoIDKursDates = 0;

            if (dr.getBruttoPreis != 0)
            {
                tblkursdet.BruttoPreis = Convert.ToDecimal(dr.getBruttoPreis);
            }
            else
            {
                tblkursdet.BruttoPreis = Convert.ToDecimal(0);
            }

            if (string.IsNullOrEmpty(PropertiesClass.textFuerTerminDarstellungBeiUnscheduledCoursesInWebshop))
                tblkursdet.Datum = ("Online Resource");
            else tblkursdet.Datum = PropertiesClass.textFuerTerminDarstellungBeiUnscheduledCoursesInWebshop;

            // The membership description serves as title, course name and display text.
            tblkursdet.DisplayedKursName = dr.Description;

            //Trainer auswählen
            tblkursdet.DisplayedName = string.Empty;

            // Memberships are open-ended, one day below DateTime.MaxValue as for undated offers.
            tblkursdet.EndTime = DateTime.MaxValue.AddDays(-1);
            tblkursdet.getKursStunden = 1;
            tblkursdet.getRealLastDate = DateTime.MaxValue.AddDays(-1);
            tblkursdet.GuidKursID = Guid.Empty.ToString();
            tblkursdet.IDKursPool = 0;
            tblkursdet.istSonderPreis = false;
            // The shown price is the gross price, and it is set again from getBruttoPreis below.
            tblkursdet.AnzeigePreis = tblkursdet.BruttoPreis;
            tblkursdet.KursBezeichung = dr.Description.replaceUnSupportedSignsForWeb();
            tblkursdet.Kursgruppe = dr.TarifGruppe.replaceUnSupportedSignsForWeb();
            tblkursdet.courseCategory = dr.TarifCategory.replaceUnSupportedSignsForWeb();
            tblkursdet.Kursnummer = dr.InternalShortCode;
            tblkursdet.KursOrtID = 0;
            tblkursdet.Ort = string.Empty;

            tblkursdet.Raum = string.Empty;
            tblkursdet.RaumFarbe = 0;
            tblkursdet.Sonderpreis = 0;
            tblkursdet.Standort = string.Empty;
            tblkursdet.Standortname = string.Empty;
            // The start time is one year after today and is recomputed on every sync.
            tblkursdet.StartTime = DateTime.Today.AddYears(1);
            tblkursdet.Status = (int)buchungsStatus.probeBuchungMoeglichNachAbsprache;
            tblkursdet.StatusName = "buchbar nach Absprache";

            tblkursdet.TeilnehmerLimit = 10000;
            tblkursdet.TeilnehmerMin = 0;
            tblkursdet.TeilnehmerUnlimited = true;
            tblkursdet.isNotBookable = false;
            tblkursdet.ShortURLName = dr.ShortURLName;

            tblkursdet.GuidCourseRoom = Guid.Empty.ToString();
            tblkursdet.GuidKursPool = Guid.Empty.ToString();
            tblkursdet.GuidIDFromProducts = Guid.Empty.ToString();

            tblkursdet.TNID = Convert.ToInt32(0);

            //ToDisplay in the table is None Relevant
            tblkursdet.ToDisplay = dr.Description;

            tblkursdet.Zielgruppen = dr.Zielgruppen;

            tblkursdet.NutzeTarife = true; //hier in diesem Bereich müssen wir nicht auf TArife prüfen - sonst wird dieses überschrieben - immer true auch wenn Weiterbildung in Schulen ect inst

            tblkursdet.IsProductResource = false;
            tblkursdet.IsTarifProduct = true;

            // The unit count is the payment duration converted to an integer.
            tblkursdet.getKursStunden = Convert.ToInt32(dr.PaymentDuration);
            tblkursdet.AnzeigePreis = dr.getBruttoPreis;

            tblkursdet.PreviewVideoLink = string.Empty;

            // Veröffentlichung auf Web?
            tblkursdet.isWebPublished = dr.isVisibleOnWebSelection;
            tblkursdet.WebBemerkung = string.Empty;
            tblkursdet.TeilnehmerUnlimited = true;
            // isNotBookable follows aktiv alone, while the booking mechanism below is not bookable
            // when the membership is either inactive or hidden.
            tblkursdet.isNotBookable = !dr.aktiv;
            if (!dr.aktiv || !dr.isVisibleOnWebSelection)
                tblkursdet.courseBookingOptionsGeneral = tblKursPool.webSchnittstelleBuchungsmechanismus.kursIstNichtBuchbar;
            else tblkursdet.courseBookingOptionsGeneral = tblKursPool.webSchnittstelleBuchungsmechanismus.warenkorb;


            //wenn so wollen wir bei Buchungstake moven PriceInformation luchsitu wäre eine "Einheit überflüssig siehe Getprice
            tblkursdet.CourseUnitTranslation = tblkursdet.Datum;
            // Total-price layout: formatted price, line break, "Gesamtpreis".
            tblkursdet.PricePerUnitForDisplay = getCurVal(tblkursdet.AnzeigePreis) + System.Environment.NewLine + ("Gesamtpreis");
            tblkursdet.StartTimeForDifferentCourseTypes = tblkursdet.WochentagKurz;//das wir hier mit der tblkursdet db vorgenommen dann kann diese abgsfragt werden

            if (!string.IsNullOrEmpty(dr.TextBaustein1))
            {
                tblkursdet.TextBaustein1 = dr.TextBaustein1;
            }
            else
                tblkursdet.TextBaustein1 = string.Empty;

            if (!string.IsNullOrEmpty(dr.TextBaustein2))
            {
                tblkursdet.TextBaustein2 = dr.TextBaustein2;
            }
            else
            {
                tblkursdet.TextBaustein2 = string.Empty;
            }

            if (!string.IsNullOrEmpty(dr.TextBaustein3))
            {
                tblkursdet.TextBaustein3 = dr.TextBaustein3;
            }
            else
            {
                tblkursdet.TextBaustein3 = string.Empty;
            }

            if (!string.IsNullOrEmpty(dr.TextBaustein4))
            {
                tblkursdet.TextBaustein4 = dr.TextBaustein4;
            }
            else
            {
                tblkursdet.TextBaustein4 = string.Empty;
            }

            string partOfWeb;
            partOfWeb = string.Empty;

            tblkursdet.extendedPriceInformation = partOfWeb;

            //Kursleiter suchen?
            string ada;
            ada = string.Empty;
            string ada2;
            ada2 = string.Empty;

            string teilnehmerId;
            teilnehmerId = string.Empty;

            string teilnehmerGuid;
            teilnehmerGuid = string.Empty;

            tblkursdet.allCourseLeadersNamesAsLink = teilnehmerId;

            tblkursdet.allCourseLeadersAsGuid = teilnehmerGuid;
            tblkursdet.allCourseleadersNames = ada;

            string an;
            an = string.Empty;

            tblkursdet.adressLocation = an;
            // The undated-offer and product keys are emptied, and the membership's repGuid becomes
            // the key the membership loops search by.
            tblkursdet.unscheduledCourseRepGuidFromKursPool = string.Empty;
            tblkursdet.GuidIDFromProducts = string.Empty;
            tblkursdet.RepGuidFromMitgliedschaften = dr.repGuid;

            tblkursdet.unscheduledCourseIDFromKursPool = 0;
            tblkursdet.isUnscheduledCourse = false;

            //visible course on Web
            tblkursdet.IsTarifProduct = true;
            tblkursdet.IsProductResource = false;

            tblkursdet.customOrderKurspool = 0;


            // Group and category come from the tariff group and tariff category texts.
            var gruppen = xpGruppen.Where(c => c.Beschreibung == dr.TarifGruppe); //alle Kursgruppenbeschreibungen eingeschränkt

            var gri = gruppen.FirstOrDefault();

            if (gri != null)
            {
                tblkursdet.customOrderKursgruppen = gri.order;
                tblkursdet.DescriptionTblKursgruppenRTF = gri.BeschreibungsTextFormatiert;

                if (string.IsNullOrEmpty(gri.repGuid))
                {
                    gri.repGuid = HelperClassStreamHelper.getGuid();
                    gri.Save();

                    HelperClassStreamHelper.setReplikationsEintraege(replikationsStatus.propClass.tblKursGruppenSync, replikationsStatus.repStatus.datensatzVorhandenKeineAenderung, gri.repGuid);
                }

                tblkursdet.repGuidKursgruppe = gri.repGuid;
            }

            var kategori = xpCategory.Where(c => c.Beschreibung == dr.TarifCategory); //alle  beschreibungen eingeschränkt

            var kateg = kategori.FirstOrDefault();

            if (kateg != null)
            {
                tblkursdet.customOrderCourseCategories = kateg.order;
                tblkursdet.DescriptionTblCourseCategoryRTF = kateg.BeschreibungsTextFormatiert;

                if (string.IsNullOrEmpty(kateg.repGuid))
                {
                    kateg.repGuid = HelperClassStreamHelper.getGuid();
                    kateg.Save();

                    HelperClassStreamHelper.setReplikationsEintraege(replikationsStatus.propClass.tblCourseCategorySync, replikationsStatus.repStatus.datensatzVorhandenKeineAenderung, kateg.repGuid);
                }
                tblkursdet.repGuidCourseCategory = kateg.repGuid;
            }

            tblkursdet.DescriptiontblKursPoolRTF = dr.Bemerkung;

            tblkursdet.underTitel = string.Empty;
            tblkursdet.multiSelectableItemsPrimary = dr.multiSelectableItemsPrimary;
            tblkursdet.multiSelectableItemsSecondary = dr.multiSelectableItemsSecondary;
            tblkursdet.multiSelectableItemsTertiary = dr.multiSelectableItemsTertiary;
            tblkursdet.multiSelectableItemsQuaternary = dr.multiSelectableItemsQuaternary;

            //remapped in backend!
            tblkursdet.ChannelID = dr.ChannelSet;
            // Both channel columns take ChannelSet.
            tblkursdet.ChannelSet = dr.ChannelSet;

            tblkursdet.useEducationsHelpVoucher = false;

            //Alternatives Preisinfodisplay
            tblkursdet.useAlternativePriceInformation = false;
            tblkursdet.alternativePriceInformation = "";
            //Referenzen auswerten
            tblkursdet.UseParticpantQulificationOverride = false;
            tblkursdet.ParticipantQualificationOverrideText = "";

            tblkursdet.Zielgruppen = dr.Zielgruppen;
            tblkursdet.isWebPublished = dr.isVisibleOnWebSelection;
            tblkursdet.EndTime = DateTime.MaxValue.AddDays(-1);

            // VAT uses the membership's own rate and organiser address.
            tblkursdet.VAT = dr.UmsatzsteuerWert.vatTranslator(dr.VeranstalterAdresse);
            tblkursdet.Kursnummer = dr.InternalShortCode;

            tblkursdet.AdditionalPricesPerProduct = dr.AdditionalPricesPerProduct;

            // Saved in the caller's unit of work; the sync loop commits it.
            tblkursdet.Save(); //speichert in die web Datenbank
        }
        /// <summary>
        /// testet und formatiert die übergebene Zahl in die entsprechende Anzeigewährung jeh nach verwendetem PC - z.b in der Schweiz funktioniert "€" nicht auf der deutschen Version schon
        /// </summary>
        /// <returns></returns>
        private static String getCurVal(Decimal Preis)
        {
            // The currency comes from the region of the current thread culture, looked up by its
            // LCID.
            RegionInfo regionInfo = new RegionInfo(System.Threading.Thread.CurrentThread.CurrentCulture.LCID);

            // A symbol equal to "chf" in any case goes first: with a culture using a decimal
            // point, 12.5 gives "CHF 12.50".
            if (regionInfo.CurrencySymbol.ToLower() == "chf")
            {
                var einfach = regionInfo.CurrencySymbol + " " + String.Format("{0:F2}", Preis);//mittels CURR CHF aus dem Bund vergeben
                return einfach;
            }
            else
            {
                // Every other symbol goes last; F2 gives two decimals with the culture's
                // separator, so with a comma culture and the euro symbol 12.5 gives "12,50 €".
                var komplex1 = String.Format("{0:F2}", Preis) + " " + regionInfo.CurrencySymbol;//€
                return komplex1;
            }
        }


    }
}
