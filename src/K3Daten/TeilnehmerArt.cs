namespace K3Daten
{
    /// <summary>
    /// The kind of person an export or mailing column refers to; 0 stands for none.
    /// </summary>
    public enum TeilnehmerArt
    {
        Teilnehmer = 1,
        Rechnungsempfaenger = 2,
        Kontaktperson = 3
    }

    public static class TeilnehmerArtExtensions
    {
        /// <summary>
        /// The name of the kind cut to maxlen characters, e.g. "T" for Teilnehmer with maxlen 1.
        /// </summary>
        public static string GetAbbreviation(this TeilnehmerArt art, int maxlen)
        {
            string name = art.ToString();
            return name.Length > maxlen ? name.Substring(0, maxlen) : name;
        }
    }
}
