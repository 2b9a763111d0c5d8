namespace K3Daten
{
    public static class XPOExtensions
    {
        /// <summary>
        /// Set by the replication run while it writes replicated data, so that those writes queue
        /// no new replication or project-state entries.
        /// </summary>
        public static bool IsInReplicationEnviroment { get; set; }
    }
}
