namespace CalsaVel.Vegas.UnifiedExplorer
{
    /// <summary>
    /// How a hub item's local copy stands to its online one.
    /// </summary>
    public enum HubSyncState { Unknown, Synced, Local, Online, IsSyncing, Conflicted }
}
