using System.Data.SqlClient;
using System.IO;
using System.Xml;

namespace K3Daten;
/// <summary>
/// Writer that never emits the XML declaration, because WriteStartDocument is overridden to do
/// nothing; output is indented.
/// </summary>
public class XTWFND : XmlTextWriter
{
    public XTWFND(TextWriter w) : base(w)
    {
        Formatting = Formatting.Indented;
    }
    public override void WriteStartDocument()
    {
        //nix machen
        //Hopefully this won't be insterted in xml document
    }
}
