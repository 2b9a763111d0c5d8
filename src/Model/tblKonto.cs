/*
 * Stores one bank account of a contact through DevExpress XPO, with both bank code and account
 * number fields and IBAN and BIC fields.
 */
using DevExpress.Xpo;

namespace K3Daten
{
    /// <summary>
    /// A bank account of a contact.
    /// </summary>
    public class tblKonto : XPCustomObject
    {
        public tblKonto(Session session) : base(session) { }
        public tblKonto() : base() { }

        /// <summary>
        /// Named association, and the contact side must declare a collection with the same
        /// association name for XPO to pair them.
        /// </summary>
        [Association("tblTeilnehmer-TeilnehmerBank")]
        public tblTeilnehmer RefTotblTeilnehmerKTO { get; set; }
        public string KontoInhaber { get; set; }
        public string Bank { get; set; }
        public string Ort { get; set; }
        public string Blz { get; set; }
        public string Konto { get; set; }
        public string IBANCode { get; set; }
        public string BICCode { get; set; }
        public string repGuid { get; set; }
    }
}
