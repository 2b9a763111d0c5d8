using DevExpress.Xpo;

namespace K3Daten
{
    /// <summary>
    /// A channel set of online offers.
    /// </summary>
    public class ChannelSets : XPCustomObject
    {
        public ChannelSets(Session session) : base(session) { }
        public ChannelSets() : base() { }

        public string repGuid { get; set; }
    }
}
