using System;

namespace CalsaVel.Vegas.UnifiedExplorer.HubClient
{
    /// <summary>
    /// A hub change report: which item changed, and its state now.
    /// </summary>
    public class UpdateViewInfo
    {
        public Guid Id { get; set; }
        public HubSyncState SyncState { get; set; }
    }
}
