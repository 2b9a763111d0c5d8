using DevExpress.Xpo;

namespace K3Daten
{
    /// <summary>
    /// A named text store (DocName), e.g. the IMAP folder list or the markers of done updates.
    /// </summary>
    public class centralStorageEngine : XPCustomObject
    {
        public centralStorageEngine(Session session) : base(session) { }
        public centralStorageEngine() : base() { }

        public string DocName { get; set; }
        public int VersionsID { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string RtfText { get; set; }
        public string repGuid { get; set; }
    }
}
