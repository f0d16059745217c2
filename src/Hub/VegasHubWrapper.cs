using CalsaVel.MediaSoftware.FileExplorer;
using CalsaVel.Vegas.UnifiedExplorer.ExplorerItemImpls;
using CalsaVel.Vegas.UnifiedExplorer.HubClient;
using System.Windows.Threading;

namespace CalsaVel.Vegas.UnifiedExplorer
{
    /// <summary>
    /// Joins the media hub to the explorer's tree items.
    /// </summary>
    public class VegasHubWrapper
    {
        private readonly FileIconsLoader m_iconLoader = new FileIconsLoader(Dispatcher.CurrentDispatcher);

        /// <summary>
        /// The hub root item. Each change the hub reports reaches the root item's UpdateViewAction,
        /// with the changed item's id and its state now, until the root is cleaned up.
        /// </summary>
        public ExplorerItem CreateRootItem()
        {
            var root = new VegasHubRoot(m_iconLoader);
            var item = new ExplorerItem(root, null);
            root.Subscribe((sender, id) => item.UpdateViewAction(sender, new UpdateViewInfo { Id = id, SyncState = root.SyncStateOf(id) }));
            return item;
        }
    }
}
