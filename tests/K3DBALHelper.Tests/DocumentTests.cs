/*
 * Exercises document handling against the database: copying generated documents to a participant's
 * superior or group head, listing a participant's or group's documents, and fetching documents by
 * customer or by id. The helpers create participants and invoice documents in the fixture's
 * Session and save them at once. DocsOf reads back through a separate new session instead of the
 * test's Session. Tests that copy documents call FieldList first, which fills the shared field
 * list once.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using DevExpress.Xpo;
using K3Daten;
using K3Daten.Data;
using Xunit;

namespace K3DBALHelper.Tests
{
    /// <summary>
    /// Session and Unique, used throughout, are inherited from the DatabaseTest base chain; the
    /// constructor only passes the environment on.
    /// </summary>
    public class DocumentTests : DatabaseTest
    {
        public DocumentTests(TestEnvironment environment) : base(environment) { }

        /// <summary>
        /// Loads the shared field list only while it is empty. Locking on the list itself means
        /// concurrent callers of this helper cannot both see it empty and load it twice.
        /// </summary>
        internal static void FieldList()
        {
            lock (centralTempDataStore.fieldsList)
                if (centralTempDataStore.fieldsList.Count == 0)
                    centralTempDataStore.loadFieldList();
        }

        /// <summary>
        /// Creates and saves a participant with a fresh GUID string as repGuid; parent fills
        /// ParentInOrganisation and group fills GroupIndexRepGuid, and both stay null when omitted.
        /// </summary>
        internal static tblTeilnehmer Person(Session s, string name, tblTeilnehmer parent = null, string group = null)
        {
            var t = new tblTeilnehmer(s) { Nachname = name, repGuid = Guid.NewGuid().ToString(), ParentInOrganisation = parent, GroupIndexRepGuid = group };
            t.Save();
            return t;
        }

        /// <summary>
        /// Creates and saves an invoice (Rechnung) document whose RtfText is a minimal RTF group
        /// wrapping the name, so a copy can be compared by text. owner may be null, and date
        /// defaults to default(DateTime) when not given.
        /// </summary>
        internal static centralGeneratedDocuments Doc(Session s, tblTeilnehmer owner, string name, DateTime date = default)
        {
            var d = new centralGeneratedDocuments(s) { RefTotblTeilnehmerGD = owner, DocName = name, RtfText = "{\\rtf1 " + name + "}", DocumentType = centralGeneratedDocuments.documentType.Rechnung, docDate = date, repGuid = Guid.NewGuid().ToString() };
            d.Save();
            return d;
        }

        /// <summary>
        /// Serializes a RightsManagement with both HasModificationRights and AddPersons set to the
        /// flag, and stores that XML as the participant's RightsManagementStorage before saving.
        /// </summary>
        private static void Rights(tblTeilnehmer t, bool rights)
        {
            var w = new StringWriter();
            new XmlSerializer(typeof(RightsManagement)).Serialize(w, new RightsManagement { HasModificationRights = rights, AddPersons = rights });
            t.RightsManagementStorage = w.ToString();
            t.Save();
        }

        /// <summary>
        /// Returns every document whose owner has the participant's TNID. ToArray runs the query
        /// while the new session is still open; a lazy query returned from inside the using block
        /// would run only after the session was disposed.
        /// </summary>
        private static centralGeneratedDocuments[] DocsOf(tblTeilnehmer t)
        {
            using (var s = globaleWerte.Instance().dbConnect.GetNewSession())
                return new XPQuery<centralGeneratedDocuments>(s).Where(d => d.RefTotblTeilnehmerGD.TNID == t.TNID).ToArray();
        }

        [Fact]
        public void A_document_is_copied_to_the_superior_with_a_new_repGuid()
        {
            FieldList();
            var boss = Person(Session, Unique("Chef"));
            var staff = Person(Session, Unique("Staff"), boss);
            var doc = Doc(Session, staff, Unique("Rechnung"));

            // The test expects exactly one copy on the ParentInOrganisation boss. Name, text and
            // type are kept, but the copy gets its own repGuid and centralStorageID.
            procHelper.SaveDokToSuperior(doc);

            var copy = Assert.Single(DocsOf(boss));
            Assert.Equal(doc.DocName, copy.DocName);
            Assert.Equal(doc.RtfText, copy.RtfText);
            Assert.Equal(centralGeneratedDocuments.documentType.Rechnung, copy.DocumentType);
            Assert.NotEqual(doc.repGuid, copy.repGuid);
            Assert.NotEqual(doc.centralStorageID, copy.centralStorageID);
        }

        [Fact]
        public void The_group_head_gets_the_copy_once_and_the_head_itself_none()
        {
            FieldList();
            var head = Person(Session, Unique("Kopf"));
            // Setting the head's GroupIndexRepGuid to its own repGuid puts it in the group that
            // the member joins with the same key.
            head.GroupIndexRepGuid = head.repGuid;
            head.Save();
            var member = Person(Session, Unique("Mitglied"), null, head.repGuid);
            var doc = Doc(Session, member, Unique("Brief"));

            // The member's document goes through three copy routines, with the async one awaited,
            // yet the final assertion allows only one copy on the head.
            HelperClassStreamHelper.SaveDocToSuperior(doc).Wait();
            HelperClassStreamHelper.SaveDokToSuperior(doc);
            var own = Doc(Session, head, Unique("Eigen"));
            // The head's own document must not be copied to the head a second time, so it appears
            // only once in the head's list.
            procHelper.SaveDokToSuperior(own);
            // An ownerless document only has to pass through without throwing; it adds nothing to
            // the head's list.
            procHelper.SaveDokToSuperior(Doc(Session, null, Unique("Ohne")));

            Assert.Equal(new[] { doc.DocName, own.DocName }.OrderBy(n => n), DocsOf(head).Select(d => d.DocName).OrderBy(n => n));
        }

        [Fact]
        public void ensureDocumentSaved_copies_only_listed_document_types()
        {
            FieldList();
            var boss = Person(Session, Unique("Chef"));
            var staff = Person(Session, Unique("Staff"), boss);
            // Gutschrift is the type that ensureDocumentSaved is expected to copy. The document is
            // not saved here: the check on centralStorageID after the call shows that the method
            // saved it.
            var listed = new centralGeneratedDocuments(Session) { RefTotblTeilnehmerGD = staff, DocName = Unique("Gutschrift"), DocumentType = centralGeneratedDocuments.documentType.Gutschrift, repGuid = Guid.NewGuid().ToString() };

            HelperClassStreamHelper.ensureDocumentSaved(listed);

            Assert.True(listed.centralStorageID > 0);
            // The copy may only arrive after the call returns, so this loop polls up to 100 times
            // at 50 ms, about five seconds, before the final assertion.
            for (int i = 0; i < 100 && DocsOf(boss).Length == 0; i++)
                System.Threading.Thread.Sleep(50);
            Assert.Equal(listed.DocName, Assert.Single(DocsOf(boss)).DocName);
        }

        [Fact]
        public void A_participant_with_rights_sees_the_documents_of_the_whole_group()
        {
            string group = Guid.NewGuid().ToString();
            var a = Person(Session, Unique("A"), null, group);
            var b = Person(Session, Unique("B"), null, group);
            var other = Person(Session, Unique("C"));
            var da = Doc(Session, a, Unique("DocA"));
            var db = Doc(Session, b, Unique("DocB"));
            Doc(Session, other, Unique("DocC"));

            // Without stored rights, a sees only its own document. After Rights(a, true) it sees
            // every document of participants that share its GroupIndexRepGuid, but still not c's.
            // b, with no rights, is queried with an explicit null segment id and sees only its
            // own.
            Assert.Equal(new[] { da.DocName }, HelperClassStreamHelper.getAllDocsFromReferenceParticipant(a).Select(d => d.DocName));
            Rights(a, true);
            Assert.Equal(new[] { da.DocName, db.DocName }.OrderBy(n => n), HelperClassStreamHelper.getAllDocsFromReferenceParticipant(a).Select(d => d.DocName).OrderBy(n => n));
            Assert.Equal(new[] { db.DocName }, HelperClassStreamHelper.getAllDocsFromReferenceParticipant(b, null).Select(d => d.DocName));
        }

        [Fact]
        public void A_segment_id_chooses_the_group_whose_documents_are_listed()
        {
            string group = Guid.NewGuid().ToString();
            var a = Person(Session, Unique("A"));
            var b = Person(Session, Unique("B"), null, group);
            Rights(a, true);
            var db = Doc(Session, b, Unique("DocB"));
            Doc(Session, a, Unique("DocA"));

            // a has rights but belongs to no group. Passing b's group key as the segment id lists
            // that group's documents and leaves out a's own.
            Assert.Equal(new[] { db.DocName }, HelperClassStreamHelper.getAllDocsFromReferenceParticipant(a, group).Select(d => d.DocName));
        }

        [Fact]
        public void Documents_by_customer_are_ordered_by_date_then_name()
        {
            var a = Person(Session, Unique("A"));
            var b = Person(Session, Unique("B"));
            var d1 = Doc(Session, a, "Z" + Unique(""), new DateTime(2024, 1, 1));
            var d2 = Doc(Session, b, "B" + Unique(""), new DateTime(2024, 2, 1));
            var d3 = Doc(Session, a, "A" + Unique(""), new DateTime(2024, 2, 1));

            // The expected order is by docDate, then by DocName. d1 has the earliest date; d3 and
            // d2 share a later date, and their leading A and B put d3 before d2.
            Assert.Equal(new[] { d1.DocName, d3.DocName, d2.DocName }, DataHelper.AllDocumentsByCustomerIDs(new System.Collections.Generic.List<int> { a.TNID, b.TNID }).Select(d => d.DocName));
            // GetDocHistory must return only a's documents; both sides are sorted by id because
            // the order is not part of the check.
            Assert.Equal(new[] { d1.centralStorageID, d3.centralStorageID }.OrderBy(i => i), procHelper.GetDocHistory(a.TNID, Session).Select(d => d.centralStorageID).OrderBy(i => i));
            Assert.Equal(d2.DocName, procHelper.GetDocument(d2.centralStorageID, Session).DocName);
        }
    }
}
