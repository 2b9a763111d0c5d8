/*
 * Persistent backup copy of a generated document, using the same documentType enum as
 * centralGeneratedDocuments so types compare directly. Its contact reference carries no
 * Association attribute, so backups are not part of the tblTeilnehmer-TeilnehmerGeneratedDocuments
 * association, and it has no link to offers.
 */
using System;
using DevExpress.Xpo;

namespace K3Daten
{
    /// <summary>
    /// A backup copy of a generated document, with the same fields as centralGeneratedDocuments.
    /// </summary>
    public class centralGeneratedDocumentsBackupStore : XPCustomObject
    {
        public centralGeneratedDocumentsBackupStore(Session session) : base(session) { }
        public centralGeneratedDocumentsBackupStore() : base() { }

        [Key(true)]
        public int centralStorageID { get; set; }
        public tblTeilnehmer RefTotblTeilnehmerGDBackup { get; set; }
        public string DocName { get; set; }
        public centralGeneratedDocuments.documentType DocumentType { get; set; }
        public DateTime docDate { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string RtfText { get; set; }
        public string repGuid { get; set; }
    }
}
