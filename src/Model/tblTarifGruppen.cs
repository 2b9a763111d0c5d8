/*
 * Maps a tariff group: descriptive and web meta texts, an icon stored as raw bytes, an order
 * number, a repGuid, and per-language texts kept in serialized form in languagesInformation.
 * getLanguages reads that column through the XmlText field and setINITLanguage writes it, so the
 * column changes only through setINITLanguage.
 */
using DevExpress.Xpo;

namespace K3Daten
{
    /// <summary>
    /// A tariff group.
    /// </summary>
    public class tblTarifGruppen : XPCustomObject
    {
        private readonly XmlText<basisGruppenLanguages> languages = new XmlText<basisGruppenLanguages>();

        public tblTarifGruppen(Session session) : base(session) { }
        public tblTarifGruppen() : base() { }

        public string Beschreibung { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string BeschreibungsTextFormatiert { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string additionalInformation { get; set; }
        public string Keywords { get; set; }
        public string MetaDescription { get; set; }
        public string videoHeadline { get; set; }
        public byte[] KursGruppenIcon { get; set; }
        /// <summary>
        /// Nothing in this class requires order values to be unique or free of gaps.
        /// </summary>
        public int order { get; set; }
        public string repGuid { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string languagesInformation { get; set; }

        /// <summary>
        /// The language texts kept in languagesInformation.
        /// </summary>
        public basisGruppenLanguages getLanguages => languages.Get(languagesInformation);

        public void setINITLanguage(basisGruppenLanguages value)
        {
            // Overwrites all language texts with the serialized value.
            languagesInformation = languages.Set(value);
        }
    }
}
