// Stand-in for DevExpress XtraRichEdit, which no registry serves here: a document of plain-text paragraphs, read from and written as RTF or HTML.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace DevExpress.XtraRichEdit
{
    public class RichEditDocumentServer
    {
        private static readonly string[] skippedGroups = { "fonttbl", "colortbl", "stylesheet", "info", "pict", "header", "footer", "listtable", "listoverridetable", "rsidtbl", "generator", "themedata", "colorschememapping", "latentstyles", "datastore", "xmlnstbl", "fldinst", "object" };
        private static readonly Regex controlWord = new Regex(@"\G([a-zA-Z]+)(-?\d+)? ?");
        private static readonly Encoding ansi = Encoding.GetEncoding(1252);

        /// <summary>
        /// Only the text of each paragraph is kept in this stub, so fonts, character and paragraph
        /// formatting, tables and pictures are dropped when RtfText or HtmlText is set, while the
        /// DevExpress RichEditDocumentServer keeps them in its document model.
        /// </summary>
        private List<string> paragraphs = new List<string>();

        /// <summary>The document as RTF; a value that is no RTF is read as plain text, one paragraph a line.</summary>
        public string RtfText
        {
            get
            {
                var rtf = new StringBuilder(@"{\rtf1\ansi\ansicpg1252\deff0{\fonttbl{\f0 Arial;}}\f0\fs20 ");
                rtf.Append(string.Join("\\par\r\n", paragraphs.Select(EscapeRtf)));
                return rtf.Append('}').ToString();
            }
            set
            {
                string text = value ?? string.Empty;
                paragraphs = text.TrimStart().StartsWith(@"{\rtf") ? ParseRtf(text) : Regex.Split(text, "\r?\n").ToList();
            }
        }

        /// <summary>The document as HTML, one p element a paragraph; set, its block elements become paragraphs and br a line break.</summary>
        public string HtmlText
        {
            get => "<html><body>" + string.Concat(paragraphs.Select(p => "<p>" + WebUtility.HtmlEncode(p).Replace("\n", "<br/>") + "</p>")) + "</body></html>";
            set
            {
                string s = Regex.Replace(value ?? string.Empty, @"<(head|style|script)\b.*?</\1\s*>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
                s = Regex.Replace(s, @"\s+", " ");
                s = Regex.Replace(s, @"<br\b[^>]*>", "\n", RegexOptions.IgnoreCase);
                s = Regex.Replace(s, @"</?(p|div|li|h[1-6]|tr|table|ul|ol|body|html)\b[^>]*>", "\r", RegexOptions.IgnoreCase);
                s = WebUtility.HtmlDecode(Regex.Replace(s, "<[^>]*>", ""));
                paragraphs = s.Split('\r').Select(p => Regex.Replace(p, @" *\n *", "\n").Trim(' ')).Where(p => p.Length > 0).ToList();
            }
        }

        private static string EscapeRtf(string text)
        {
            var sb = new StringBuilder();
            foreach (char c in text)
            {
                if (c == '\\' || c == '{' || c == '}')
                    sb.Append('\\').Append(c);
                else if (c == '\n')
                    sb.Append(@"\line ");
                else if (c == '\t')
                    sb.Append(@"\tab ");
                else if (c > 127)
                    sb.Append(@"\u").Append((short)c).Append('?');
                else if (c != '\r')
                    sb.Append(c);
            }
            return sb.ToString();
        }

        private static List<string> ParseRtf(string rtf)
        {
            var result = new List<string>();
            var text = new StringBuilder();
            var skip = new Stack<bool>();
            bool skipping = false;
            int ucSkip = 1, pendingSkip = 0;
            for (int i = 0; i < rtf.Length; i++)
            {
                char c = rtf[i];
                if (c == '{')
                {
                    skip.Push(skipping);
                    continue;
                }
                if (c == '}')
                {
                    skipping = skip.Count > 0 && skip.Pop();
                    continue;
                }
                if (c == '\r' || c == '\n')
                    continue;
                string emit;
                if (c != '\\')
                    emit = c.ToString();
                else if (++i >= rtf.Length)
                    break;
                else if (char.IsLetter(rtf[i]))
                {
                    var m = controlWord.Match(rtf, i);
                    i += m.Length - 1;
                    string word = m.Groups[1].Value;
                    int arg = m.Groups[2].Success ? int.Parse(m.Groups[2].Value) : 0;
                    if (skippedGroups.Contains(word))
                        skipping = true;
                    if (word == "uc")
                        ucSkip = arg;
                    if (skipping)
                        continue;
                    switch (word)
                    {
                        case "par":
                            result.Add(text.ToString());
                            text.Clear();
                            pendingSkip = 0;
                            continue;
                        case "u":
                            text.Append((char)(arg < 0 ? arg + 65536 : arg));
                            pendingSkip = ucSkip;
                            continue;
                        case "line": emit = "\n"; break;
                        case "tab": emit = "\t"; break;
                        case "emdash": emit = "\u2014"; break;
                        case "endash": emit = "\u2013"; break;
                        case "bullet": emit = "\u2022"; break;
                        case "lquote": emit = "\u2018"; break;
                        case "rquote": emit = "\u2019"; break;
                        case "ldblquote": emit = "\u201C"; break;
                        case "rdblquote": emit = "\u201D"; break;
                        default: continue;
                    }
                }
                else if (rtf[i] == '\'' && i + 2 < rtf.Length)
                {
                    emit = ansi.GetString(new[] { Convert.ToByte(rtf.Substring(i + 1, 2), 16) });
                    i += 2;
                }
                else if (rtf[i] == '*')
                {
                    skipping = true;
                    continue;
                }
                else
                    emit = rtf[i] == '~' ? "\u00A0" : rtf[i] == '_' ? "-" : rtf[i] == '-' ? "" : rtf[i].ToString();
                if (skipping)
                    continue;
                if (pendingSkip > 0)
                {
                    pendingSkip--;
                    continue;
                }
                text.Append(emit);
            }
            if (text.Length > 0 || result.Count == 0)
                result.Add(text.ToString());
            return result;
        }
    }
}
