/*
 * Persistent XPO record holding the overview, content and prerequisite texts of one course date,
 * linked to it through TimelineReference. The per-language texts live in the single
 * languagesInformation column. getLanguages turns that string into an AgendaLanguages object
 * through the languages helper, and SetINITLanguage turns an object back into the string.
 */
using DevExpress.Xpo;

namespace K3Daten
{
    /// <summary>
    /// The agenda of a course date.
    /// </summary>
    public class AgendaEditorKursTimeline : XPCustomObject
    {
        private readonly XmlText<AgendaLanguages> languages = new XmlText<AgendaLanguages>();

        public AgendaEditorKursTimeline(Session session) : base(session) { }
        public AgendaEditorKursTimeline() : base() { }

        [Key(true)]
        public int ID { get; set; }
        public tblKursTimeline TimelineReference { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string Overview { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string Content { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string Prerequisits { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string languagesInformation { get; set; }

        /// <summary>
        /// The language texts kept in languagesInformation.
        /// </summary>
        public AgendaLanguages getLanguages => languages.Get(languagesInformation);

        /// <summary>
        /// Replaces the whole languagesInformation string with the text the helper makes from
        /// value.
        /// </summary>
        public void SetINITLanguage(AgendaLanguages value)
        {
            languagesInformation = languages.Set(value);
        }
    }
}
