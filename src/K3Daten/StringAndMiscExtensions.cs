using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using Newtonsoft.Json;

namespace K3Daten
{
    /// <summary>
    /// Extensions on texts and amounts. Translations come from the stored language texts: the
    /// centralStorageEngine document "Translations" holds, as JSON, for each original text its
    /// texts by language code, e.g. {"Normalpreis": {"en": "Regular price", "fr": "Prix normal"}}.
    /// A text without a stored translation stays as it is.
    /// </summary>
    public static class StringAndMiscExtensions
    {
        public enum TranslatDestination
        {
            destEN,
            destFR,
            destIT,
            Dutch,
            en,
            En,
            english,
            English,
            fr,
            Français,
            french,
            French,
            it,
            Italian,
            Italiano,
            italien
        }

        private const string TranslationsDocName = "Translations";
        private static string loadedTranslations;
        private static Dictionary<string, Dictionary<string, string>> translations = new Dictionary<string, Dictionary<string, string>>();

        /// <summary>
        /// The stored text of the destination language for the original text.
        /// </summary>
        public static string TranslateOriginalTexts(this string text, TranslatDestination destination)
        {
            return translate(text, destination.ToString());
        }

        /// <summary>
        /// The stored text of the current language (languageChoise.ChoosenLanguageDefault).
        /// </summary>
        public static string TranslateSingleText(this string text)
        {
            return translate(text, languageChoise.ChoosenLanguageDefault.ToString());
        }

        /// <summary>
        /// A German label in the current language, as the web rows of that language show it.
        /// </summary>
        public static string setMultiLingualValue(this string text)
        {
            return text.TranslateSingleText();
        }

        /// <summary>
        /// Cuts a trailing "/" so that a link part can be appended, e.g. "https://a.ch/" gives
        /// "https://a.ch".
        /// </summary>
        public static string TrimLastCharacter(this string text)
        {
            return text != null && text.EndsWith("/") ? text.Substring(0, text.Length - 1) : text;
        }

        /// <summary>
        /// Cuts the last character, whatever it is.
        /// </summary>
        public static string TrimLastCharacterOnly(this string text)
        {
            return string.IsNullOrEmpty(text) ? text : text.Substring(0, text.Length - 1);
        }

        /// <summary>
        /// Drops control characters and characters outside the basic multilingual plane (such as
        /// emoji), which the web database's text columns do not store.
        /// </summary>
        public static string replaceUnSupportedSignsForWeb(this string text)
        {
            return text == null ? null : new string(text.Where(c => !char.IsSurrogate(c) && (!char.IsControl(c) || c == '\r' || c == '\n' || c == '\t')).ToArray());
        }

        /// <summary>
        /// The VAT rate that applies to an amount of the organiser: under the flat-rate taxation
        /// (sig) every positive rate becomes the flat rate, otherwise the rate stays.
        /// </summary>
        public static decimal vatTranslator(this decimal vat, tblTeilnehmer veranstalterAdresse = null)
        {
            return HelperClassStreamHelper.getAlternativeVATValue(vat.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// The stored picture scaled to the given size, e.g. as a 32x32 list icon.
        /// </summary>
        public static Image resizeImage(this byte[] imageBytes, Size size)
        {
            using (MemoryStream stream = new MemoryStream(imageBytes))
            using (Image image = Image.FromStream(stream))
            {
                return new Bitmap(image, size);
            }
        }

        /// <summary>
        /// The element with the largest key, the first of equal ones (LINQ's MaxBy of later .NET
        /// versions).
        /// </summary>
        public static T MaxBy<T, TKey>(this IEnumerable<T> source, Func<T, TKey> keySelector)
        {
            return source.OrderByDescending(keySelector).FirstOrDefault();
        }

        private static string translate(string text, string language)
        {
            if (string.IsNullOrEmpty(text)) return text;
            string code = language.Replace("dest", string.Empty).ToLowerInvariant();
            code = code == "dutch" ? "nl" : code == "spanish" ? "es" : code == "german" ? "de" : code.Substring(0, Math.Min(2, code.Length));
            return storedTranslations().TryGetValue(text, out var texts) && texts.TryGetValue(code, out string translated) && !string.IsNullOrEmpty(translated) ? translated : text;
        }

        private static Dictionary<string, Dictionary<string, string>> storedTranslations()
        {
            string json = XpoDefault.Session.FindObject<centralStorageEngine>(new BinaryOperator("DocName", TranslationsDocName))?.RtfText;
            if (json != loadedTranslations)
            {
                translations = string.IsNullOrEmpty(json) ? new Dictionary<string, Dictionary<string, string>>() : JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(json);
                loadedTranslations = json;
            }
            return translations;
        }
    }
}
