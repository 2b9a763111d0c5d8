namespace K3Daten
{
    /// <summary>
    /// The root of the VAT table as stored in XML.
    /// </summary>
    public class DocumentElementUST
    {
    }
}
