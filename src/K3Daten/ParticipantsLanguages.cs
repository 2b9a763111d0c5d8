using System.Collections.Generic;

namespace K3Daten
{
    /// <summary>
    /// The notes and qualifications of a contact in one language.
    /// </summary>
    public class ParticipantsLanguageItems
    {
        public languageChoise.languages language { get; set; }
        public string NotizSonstiges { get; set; }
        public string NotizExtension { get; set; }
        public string Qualifikationen { get; set; }
        public string QualifikationenZusatz { get; set; }
    }

    /// <summary>
    /// The language texts of a contact (tblTeilnehmer.languagesInformation).
    /// </summary>
    public class ParticipantsLanguages
    {
        public List<ParticipantsLanguageItems> data { get; set; } = new List<ParticipantsLanguageItems>();
    }
}
