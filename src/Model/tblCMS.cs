/*
 * Persistent CMS page holding heading, keywords, meta description, plain text and
 * FormatierterText, plus one formatted-text column for each of DE, EN, FR and IT. A further
 * language block sits in languagesInformation as a single string. getLanguages reads that string
 * into a CMSLanguages object through the languages helper on each access, and setINITLanguage
 * writes an object back.
 */
using DevExpress.Xpo;

namespace K3Daten
{
    /// <summary>
    /// A CMS page of the web site, with its formatted text per language.
    /// </summary>
    public class tblCMS : XPCustomObject
    {
        /// <summary>
        /// Shared by getLanguages and setINITLanguage so that reading and writing use the same
        /// conversion.
        /// </summary>
        private readonly XmlText<CMSLanguages> languages = new XmlText<CMSLanguages>();

        public tblCMS(Session session) : base(session) { }
        public tblCMS() : base() { }

        public string Ueberschrift { get; set; }
        public string Keywords { get; set; }
        public string MetaDescription { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string Text { get; set; }
        public string specialFilterParameter { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string FormatierterText { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string FormatierterTextDE { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string FormatierterTextEN { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string FormatierterTextFR { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string FormatierterTextIT { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string languagesInformation { get; set; }

        /// <summary>
        /// The language texts kept in languagesInformation.
        /// </summary>
        public CMSLanguages getLanguages => languages.Get(languagesInformation);

        /// <summary>
        /// Replaces languagesInformation as a whole. Edits to an object obtained from getLanguages
        /// reach the column only after the object is passed back here.
        /// </summary>
        public void setINITLanguage(CMSLanguages value)
        {
            languagesInformation = languages.Set(value);
        }
    }
}
