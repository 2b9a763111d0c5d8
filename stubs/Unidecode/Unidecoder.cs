// Stand-in for BinaryAnalysis.UnidecodeSharp, which no registry serves here: transliterates text to ASCII (accents dropped, ß, æ, ø and the like spelled out).
using System.Collections.Generic;
using System.Text;

namespace BinaryAnalysis.UnidecodeSharp
{
    /// <summary>
    /// Decomposes text to compatibility form, keeps ASCII characters and spells out the table's
    /// characters; any other character is dropped in this stub, unlike UnidecodeSharp, which also
    /// transliterates scripts such as Cyrillic.
    /// </summary>
    public static class Unidecoder
    {
        private static readonly Dictionary<char, string> table = new Dictionary<char, string>
        {
            ['ß'] = "ss", ['ẞ'] = "SS", ['æ'] = "ae", ['Æ'] = "AE", ['œ'] = "oe", ['Œ'] = "OE", ['ø'] = "o", ['Ø'] = "O",
            ['đ'] = "d", ['Đ'] = "D", ['ð'] = "d", ['Ð'] = "D", ['þ'] = "th", ['Þ'] = "Th", ['ł'] = "l", ['Ł'] = "L",
            ['ħ'] = "h", ['Ħ'] = "H", ['ı'] = "i", ['ŋ'] = "ng", ['Ŋ'] = "NG", ['ŧ'] = "t", ['Ŧ'] = "T", ['ĸ'] = "q",
            ['‘'] = "'", ['’'] = "'", ['‚'] = ",", ['‛'] = "'", ['“'] = "\"", ['”'] = "\"", ['„'] = ",,", ['«'] = "<<", ['»'] = ">>",
            ['‹'] = "<", ['›'] = ">", ['–'] = "-", ['—'] = "--", ['‐'] = "-", ['‑'] = "-", ['−'] = "-", ['•'] = "*", ['·'] = "*",
            ['⁄'] = "/", ['€'] = "EUR", ['£'] = "PS", ['¥'] = "Y=", ['¢'] = "C/", ['©'] = "(c)", ['®'] = "(r)", ['°'] = "deg",
            ['§'] = "SS", ['¶'] = "P", ['×'] = "x", ['÷'] = "/", ['±'] = "+-", ['¡'] = "!", ['¿'] = "?", ['μ'] = "u",
            ['¦'] = "|", ['¬'] = "!"
        };

        public static string Unidecode(string text)
        {
            if (string.IsNullOrEmpty(text))
                return string.Empty;
            var ascii = new StringBuilder(text.Length);
            foreach (char c in text.Normalize(NormalizationForm.FormKD))
            {
                if (c < 128)
                    ascii.Append(c);
                else if (table.TryGetValue(c, out string spelled))
                    ascii.Append(spelled);
            }
            return ascii.ToString();
        }
    }
}
