using System.IO;
using System.Xml;

namespace K3Daten
{
    /// <summary>
    /// An XML reader that reports every element and attribute without namespace, so that stored
    /// XML with or without a namespace deserialises into the same classes.
    /// </summary>
    public class NamespaceIgnorantXmlTextReader : XmlTextReader
    {
        public NamespaceIgnorantXmlTextReader(TextReader reader) : base(reader) { }

        public override string NamespaceURI => string.Empty;
    }
}
