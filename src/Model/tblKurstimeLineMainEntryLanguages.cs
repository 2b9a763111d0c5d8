/*
 * Groups a course's per-language items so that tblKursTimelineMainEntry can read and write all of
 * them as one languagesInformation string through XmlText.
 */
using System.Collections.Generic;
using DevExpress.Xpo;

namespace K3Daten
{
    /// <summary>
    /// The language texts of a course (tblKursTimelineMainEntry.languagesInformation).
    /// </summary>
    public class tblKurstimeLineMainEntryLanguages : XPCustomObject
    {
        public tblKurstimeLineMainEntryLanguages(Session session) : base(session) { }
        public tblKurstimeLineMainEntryLanguages() : base() { }

        /// <summary>
        /// The list has only a getter and starts empty, so callers add or remove items rather than
        /// replacing it.
        /// </summary>
        public List<tblKurstimeLineMainEntryLanguageItems> data { get; } = new List<tblKurstimeLineMainEntryLanguageItems>();
    }
}
