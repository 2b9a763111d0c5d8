/*
 * Funnels the lookups through four private helpers: byKey fetches by primary key, byIntKey parses
 * a string key first, byValue finds an object whose named property equals a value, and byRepID
 * guards byValue against empty GUID text. The public methods bind a persistent class to one of
 * these, apart from a few queries written with XPQuery. In the helpers a null session falls back
 * to XpoDefault.Session. The XPQuery methods use the session exactly as given, except
 * getTarifByIDAndTNID, which always uses the default. updateMultiLingualWebKursGuids is the only
 * method that writes.
 */
using System;
using System.Linq;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;

namespace K3Daten
{
    /// <summary>
    /// Lookups of single records: by key, by replication GUID (repGuid) or by a business number,
    /// on the session given or, without one, on XpoDefault.Session. Null when nothing matches.
    /// </summary>
    public static class dbLookUp
    {
        private static T byKey<T>(object key, Session session)
        {
            // The ?? fallback is what lets callers pass a null session. The key object's type has
            // to match the class's key, which is why getMaintimelineByGuid hands over a Guid while
            // the other callers pass an int.
            return (session ?? XpoDefault.Session).GetObjectByKey<T>(key);
        }

        private static T byIntKey<T>(string id, Session session)
        {
            // Text that does not parse as an int, e.g. "12a", "" or null, gives default without
            // touching the database, and default is null for the persistent classes used here.
            // "-5" parses and is looked up as key -5.
            return int.TryParse(id, out int key) ? byKey<T>(key, session) : default;
        }

        private static T byValue<T>(string property, object value, Session session)
        {
            // The property is named by a string, so renaming it in the persistent class breaks
            // this lookup only at run time. When several rows match, FindObject returns one of
            // them without a stated order.
            return (session ?? XpoDefault.Session).FindObject<T>(new BinaryOperator(property, value));
        }

        private static T byRepID<T>(string repGuid, Session session)
        {
            // Null or empty text returns null before any query is run. Whitespace-only text is not
            // caught and is searched for as it is.
            return string.IsNullOrEmpty(repGuid) ? default : byValue<T>("repGuid", repGuid, session);
        }

        /// <summary>
        /// Every method in this block binds one persistent class to byRepID and so shares its
        /// rules: empty repGuid gives null, and a null session means XpoDefault.Session.
        /// </summary>
        public static tblAdresse getAdresseByRepID(string repGuid, Session session) => byRepID<tblAdresse>(repGuid, session);
        public static tblCourseBookingGroups getBookingGroupByRepID(string repGuid, Session session) => byRepID<tblCourseBookingGroups>(repGuid, session);
        public static tblCashTermine getCashTerminByRepID(string repGuid, Session session) => byRepID<tblCashTermine>(repGuid, session);
        public static centralGeneratedDocumentsBackupStore getCentralGeneratedBackupDocsByRepID(string repGuid, Session session) => byRepID<centralGeneratedDocumentsBackupStore>(repGuid, session);
        public static centralGeneratedDocuments getCentralGeneratedDocsByRepID(string repGuid, Session session) => byRepID<centralGeneratedDocuments>(repGuid, session);
        public static tblContactDetails getContactDetailByRepID(string repGuid, Session session) => byRepID<tblContactDetails>(repGuid, session);
        public static tblKonto getKontoByRepID(string repGuid, Session session) => byRepID<tblKonto>(repGuid, session);
        public static tblDebitorenKreditorenManagement getKreditorenDebitorenByRepID(string repGuid, Session session) => byRepID<tblDebitorenKreditorenManagement>(repGuid, session);
        public static tblCourseCategory getKursCategoryByRepID(string repGuid, Session session) => byRepID<tblCourseCategory>(repGuid, session);
        public static tblKursGruppen getKurseGruppenByRepID(string repGuid, Session session) => byRepID<tblKursGruppen>(repGuid, session);
        public static tblNMKurseTeilnehmer getKurseTeilnehmerByRepID(string repGuid, Session session) => byRepID<tblNMKurseTeilnehmer>(repGuid, session);
        public static tblCoursGroupingDetailed getKursGroupDetailsByRepID(string repGuid, Session session) => byRepID<tblCoursGroupingDetailed>(repGuid, session);
        public static tblKursPool getKursPoolByRepID(string repGuid, Session session) => byRepID<tblKursPool>(repGuid, session);
        public static tblMitgliedschaft getMitgliedschaftByRepID(string repGuid, Session session) => byRepID<tblMitgliedschaft>(repGuid, session);
        public static tblNMKurseTarife getNMKurseTarifeByRepID(string repGuid, Session session) => byRepID<tblNMKurseTarife>(repGuid, session);
        public static tblRechnungsbetrag getRechnungByRepID(string repGuid, Session session) => byRepID<tblRechnungsbetrag>(repGuid, session);
        public static tblTarifCategories getTarifCategoryByRepID(string repGuid, Session session) => byRepID<tblTarifCategories>(repGuid, session);
        public static tblTarifeTeilnehmer getTarifeTeilnehmerByRepID(string repGuid, Session session) => byRepID<tblTarifeTeilnehmer>(repGuid, session);
        public static tblTarifGruppen getTarifGruppenByRepID(string repGuid, Session session) => byRepID<tblTarifGruppen>(repGuid, session);
        public static tblKursortDetails gettblKursOrtDetailsByRepID(string repGuid, Session session) => byRepID<tblKursortDetails>(repGuid, session);
        public static tblKursstandorte gettblKursStandorteByRepID(string repGuid, Session session) => byRepID<tblKursstandorte>(repGuid, session);
        public static tblTeilnehmer getTeilnehmerByRepID(string repGuid, Session session) => byRepID<tblTeilnehmer>(repGuid, session);
        public static tblTeilnehmerRelations getTeilnehmerRelationsByRepID(string repGuid, Session session) => byRepID<tblTeilnehmerRelations>(repGuid, session);
        public static tblKursTimeline getTimeLineByRepID(string repGuid, Session session) => byRepID<tblKursTimeline>(repGuid, session);
        public static tblKursTimelineMainEntry getTimeLineMainEntryByRepID(string repGuid, Session session) => byRepID<tblKursTimelineMainEntry>(repGuid, session);

        /// <summary>
        /// The int overloads go straight to byKey, while the string overloads parse through
        /// byIntKey first. getKursPoolByID, getTarifByID(string), getTeilnehmerByID and both
        /// getMaintimelineByGuid overloads default session to null, so they can be called without
        /// one.
        /// </summary>
        public static tblAnmeldeformular getAnmeldeformularByAutoid(int id, Session session) => byKey<tblAnmeldeformular>(id, session);
        public static tblCashTermine getCashTerminByID(string id, Session session) => byIntKey<tblCashTermine>(id, session);
        public static tblKursPool getKursPoolByID(int id, Session session = null) => byKey<tblKursPool>(id, session);
        public static tblMitgliedschaft getMitgliedschaftByID(int id, Session session) => byKey<tblMitgliedschaft>(id, session);
        public static tblMitgliedschaft getMitgliedschaftByID(string id, Session session) => byIntKey<tblMitgliedschaft>(id, session);
        public static tblTarifeTeilnehmer getTarifByID(int id, Session session) => byKey<tblTarifeTeilnehmer>(id, session);
        public static tblTarifeTeilnehmer getTarifByID(string id, Session session = null) => byIntKey<tblTarifeTeilnehmer>(id, session);
        public static tblTeilnehmer getTeilnehmerByID(int id, Session session = null) => byKey<tblTeilnehmer>(id, session);
        /// <summary>
        /// This method has no session parameter and passes null, so it always reads from
        /// XpoDefault.Session.
        /// </summary>
        public static tblKursTimeline getTimelineByID(string id) => byIntKey<tblKursTimeline>(id, null);
        public static tblKursTimelineMainEntry getMaintimelineByGuid(Guid guid, Session session = null) => byKey<tblKursTimelineMainEntry>(guid, session);

        public static tblKursTimelineMainEntry getMaintimelineByGuid(string guid, Session session = null)
        {
            // Text that is not a GUID, e.g. "abc", gives null without a query. Guid.TryParse
            // accepts the usual formats, with or without hyphens and braces.
            return Guid.TryParse(guid, out Guid key) ? getMaintimelineByGuid(key, session) : null;
        }

        /// <summary>
        /// The instalment that already carries this invoice number (GroupForSummaryInt).
        /// </summary>
        public static tblCashTermine getCashNummer(string nummer, Session session)
        {
            // The number is parsed before matching, so "0042" finds the instalment with 42, while
            // "42.0" or empty text returns null without a query.
            return int.TryParse(nummer, out int value) ? byValue<tblCashTermine>("GroupForSummaryInt", value, session) : null;
        }

        /// <summary>
        /// The instalment that already carries this credit-note number (GroupForGutschrift).
        /// </summary>
        public static tblCashTermine getCashGutschriftsNummer(string nummer, Session session)
        {
            // Follows the same parse-then-match rule as getCashNummer, but matches against
            // GroupForGutschrift.
            return int.TryParse(nummer, out int value) ? byValue<tblCashTermine>("GroupForGutschrift", value, session) : null;
        }

        /// <summary>
        /// The participant's contract for the course with the given GUID, the latest one when there
        /// are several.
        /// </summary>
        public static tblTarifeTeilnehmer getTarifByIDAndTNID(Guid kursGuid, string tnid)
        {
            // A tnid that is not numeric returns null before the query runs.
            if (!int.TryParse(tnid, out int tn)) return null;
            // Sorting by AutoIDNMTeilnehmerTarife in descending order and taking the first match
            // picks the contract with the highest auto id, e.g. 17 over 9. This query always runs
            // on XpoDefault.Session.
            return new XPQuery<tblTarifeTeilnehmer>(XpoDefault.Session)
                .Where(t => t.GuidIDFromCourse.GuidKursID == kursGuid && t.RefToTeilnehmer.TNID == tn)
                .OrderByDescending(t => t.AutoIDNMTeilnehmerTarife)
                .FirstOrDefault();
        }

        /// <summary>
        /// The voucher tariff whose voucher code is the given one.
        /// </summary>
        public static tblMitgliedschaft getVoucherMitgliedschaft(string voucherCode, Session session)
        {
            // A null or empty code returns null, so a blank voucher field never reaches the query.
            return string.IsNullOrEmpty(voucherCode) ? null : byValue<tblMitgliedschaft>("VoucherCode", voucherCode, session);
        }

        /// <summary>
        /// The web-database row of the course (GuidKursID), for single-language web data.
        /// </summary>
        public static tblKursDetailsProc getWebKursByGuid(string guid, Session session)
        {
            // This lookup has no language condition. If the course has several language rows,
            // byValue returns one of them without a set order.
            return byValue<tblKursDetailsProc>("GuidKursID", guid, session);
        }

        /// <summary>
        /// The web-database row of the course in the given language.
        /// </summary>
        public static tblKursDetailsProc getWebKursByGuidAndLanguage(string guid, Session session, languageChoise.languages language)
        {
            // This query uses the given session directly, without the helpers' XpoDefault
            // fallback, and matches both GuidKursID and language.
            return new XPQuery<tblKursDetailsProc>(session).FirstOrDefault(k => k.GuidKursID == guid && k.language == language);
        }

        /// <summary>
        /// Counts a booking (or, with increase false, a cancellation) in the participant number of
        /// every language row of the course in the web database.
        /// </summary>
        public static void updateMultiLingualWebKursGuids(string guid, Session session, bool increase)
        {
            // ToList loads the matching rows first, so the loop walks a fixed list while each row
            // is reloaded and saved.
            foreach (tblKursDetailsProc kurs in new XPQuery<tblKursDetailsProc>(session).Where(k => k.GuidKursID == guid).ToList())
            {
                // Reload fetches the row's stored values before the counter changes, so the step
                // applies to the database count rather than to one held in the session. For
                // example, a stored 7 becomes 8 even if the session still held 6.
                session.Reload(kurs);
                // With increase false the count drops by one and is not held at zero, so a row at
                // 0 goes to -1.
                kurs.TeilnehmerAnzahl += increase ? 1 : -1;
                kurs.Save();
            }
        }
    }
}
