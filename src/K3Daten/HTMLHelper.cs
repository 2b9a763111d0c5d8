using System.Collections.Generic;
using System.Text.RegularExpressions;
using DevExpress.XtraRichEdit;

namespace K3Daten
{
    /// <summary>
    /// HTML helpers: image nodes swapped for short placeholders while a text is translated, and
    /// RTF texts turned into HTML for the web pages.
    /// </summary>
    public static class HTMLHelper
    {
        private static readonly Regex ImageNode = new Regex(@"<img\b[^>]*>", RegexOptions.IgnoreCase);
        private static readonly Regex FooNode = new Regex(@"<foo\s+id\s*=\s*""?(foo\d+)""?\s*/?>(\s*</foo>)?", RegexOptions.IgnoreCase);
        private static readonly Regex Body = new Regex(@"<body[^>]*>(.*)</body>", RegexOptions.IgnoreCase | RegexOptions.Singleline);

        /// <summary>
        /// Replaces every image node by a placeholder &lt;foo id="fooN"&gt;&lt;/foo&gt;; images maps
        /// each placeholder id to its image node.
        /// </summary>
        public static string ReplaceAllImageNodes(string html, out Dictionary<string, string> images)
        {
            Dictionary<string, string> found = new Dictionary<string, string>();
            string result = ImageNode.Replace(html, m =>
            {
                string id = "foo" + found.Count;
                found.Add(id, m.Value);
                return "<foo id=\"" + id + "\"></foo>";
            });
            images = found;
            return result;
        }

        /// <summary>
        /// Puts the image nodes of ReplaceAllImageNodes back in place of their placeholders.
        /// </summary>
        public static string ReplaceFooWithImageNodes(string html, Dictionary<string, string> images)
        {
            return FooNode.Replace(html, m => images.TryGetValue(m.Groups[1].Value, out string image) ? image : m.Value);
        }

        /// <summary>
        /// The HTML document of an RTF text.
        /// </summary>
        public static string getHTMLForLiteralUse(string rtf)
        {
            RichEditDocumentServer server = new RichEditDocumentServer();
            server.RtfText = rtf;
            return server.HtmlText;
        }

        /// <summary>
        /// The content of the body of an HTML document, for embedding in a page; a fragment without
        /// body stays as it is.
        /// </summary>
        public static string htmlParser(string html)
        {
            Match body = html == null ? Match.Empty : Body.Match(html);
            return body.Success ? body.Groups[1].Value.Trim() : html;
        }
    }
}
