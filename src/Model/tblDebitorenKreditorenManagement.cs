/*
 * Stores one contact's debtor number, fee percentages, hourly rates, fee switches and a VAT value
 * through DevExpress XPO, linked to the contact by RefTotblTeilnehmerDeKr. The class only holds
 * stored values and computes no fee itself.
 */
using DevExpress.Xpo;

namespace K3Daten
{
    /// <summary>
    /// The debtor number and the fee rules of a contact, mostly of a course leader.
    /// </summary>
    public class tblDebitorenKreditorenManagement : XPCustomObject
    {
        public tblDebitorenKreditorenManagement(Session session) : base(session) { }
        public tblDebitorenKreditorenManagement() : base() { }

        public tblTeilnehmer RefTotblTeilnehmerDeKr { get; set; }
        public string Debitorennummer1 { get; set; }
        public decimal HonorarKalkulation { get; set; }
        public decimal KursleiterHonorarInProzent { get; set; }
        public decimal KursleiterverwaltungInProzent { get; set; }
        public decimal AssistentenHonorarJeStunde { get; set; }
        public decimal TeamleaderHonorarJeStunde { get; set; }
        /// <summary>
        /// These switches and UseOverrideRuleCourseLeaderPament are independent booleans, and
        /// nothing here stops several being set together.
        /// </summary>
        public bool nutzeKeineHonorarAbrechnung { get; set; }
        public bool nutzeReduziertenHonorarbetragAusKursPool { get; set; }
        public bool UseOverrideRuleCourseLeaderPament { get; set; }
        public bool Vorsteuerabzug { get; set; }
        public decimal VATCourseleader { get; set; }
        public string repGuid { get; set; }
    }
}
