/*
 * Holds the name, displayed name, extra-cost table and web remark of a course for one language.
 * Items sit in tblKurstimeLineMainEntryLanguages.data.
 */
using DevExpress.Xpo;

namespace K3Daten
{
    /// <summary>
    /// The texts of a course in one language.
    /// </summary>
    public class tblKurstimeLineMainEntryLanguageItems : XPCustomObject
    {
        public tblKurstimeLineMainEntryLanguageItems(Session session) : base(session) { }
        public tblKurstimeLineMainEntryLanguageItems() : base() { }

        public languageChoise.languages language { get; set; }
        public string Kursname { get; set; }
        public string DisplayedKursName { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string ExtraKostenTabelle { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string spezielleWebBemerkung { get; set; }
    }
}
