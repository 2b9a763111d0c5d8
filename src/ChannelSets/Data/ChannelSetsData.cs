namespace ChannelSets.Data
{
    /// <summary>
    /// The channel-set product under the namespace that files import with `using static`.
    /// </summary>
    public class ChannelSetsData : K3Daten.ChannelSetsData
    {
    }
}
