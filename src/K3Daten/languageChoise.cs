namespace K3Daten
{
    /// <summary>
    /// The language in which language-dependent texts are read and written.
    /// </summary>
    public static class languageChoise
    {
        /// <summary>
        /// The languages; the web upload walks them by number, so they keep consecutive values
        /// from zero.
        /// </summary>
        public enum languages
        {
            de,
            en,
            fr,
            it,
            all,
            DE,
            Default,
            deDE,
            deutsch,
            Dutch,
            En,
            EN,
            enGB,
            english,
            English,
            Francais,
            french,
            French,
            FR,
            frFR,
            German,
            initial,
            IT,
            italian,
            Italian,
            Italiano,
            italien,
            NL,
            nlNL,
            Origin,
            Original,
            Spanish,
            UNKNOWN
        }

        /// <summary>
        /// The current language of every language item.
        /// </summary>
        public static languages ChoosenLanguageDefault = languages.de;

        /// <summary>
        /// True while the stored original texts are read instead of their translations.
        /// </summary>
        public static bool loadOriginalValues;

        /// <summary>
        /// True when the texts are kept in several languages.
        /// </summary>
        public static bool useMultiLanguageSupport;

        /// <summary>
        /// Switches every language item to the given language, with its translations.
        /// </summary>
        public static void setAllLanguageItems(languages language)
        {
            ChoosenLanguageDefault = language;
            loadOriginalValues = false;
        }
    }
}
