using System;

namespace CalsaVel.Vegas.UnifiedExplorer
{
    /// <summary>
    /// What a hub item does beside IExplorerItemImpl.
    /// </summary>
    public interface IHubItemImpl
    {
        HubSyncState SyncState { get; }
        Guid ContentId { get; }
        void CleanUp();
        /// <summary>Reads the item's container from the hub again, then calls onFinished.</summary>
        void UpdateContainer(Action onFinished);
        /// <summary>Deletes the online copy, or else the local one, then calls onFinished.</summary>
        void Delete(bool online, Action onFinished);
    }
}
