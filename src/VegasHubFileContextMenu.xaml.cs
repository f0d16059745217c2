/*
 * Context menu for a single hub file in the explorer. SetupMenu binds an ExplorerItem as
 * DataContext, and RefreshMenu relabels the entries through Vegas.LRZ and enables them from the
 * item's hub sync state. ExecuteCommand first calls CanExecute, which refreshes the menu again and
 * reports the matching entry's IsEnabled, so each command is checked against the state at
 * execution time. Commands act either on the clicked item or on the content view's selection,
 * falling back to the clicked item when nothing is selected. Removal asks for confirmation, then
 * deletes through IHubItemImpl with a callback that resynchronizes and refreshes the tree.
 */
using System;
using System.Linq;
using CalsaVel.Vegas.BelrinorHubIntegration;
using CalsaVel.Vegas.UnifiedExplorer.ExplorerItemImpls;

namespace CalsaVel.Vegas.UnifiedExplorer
{
    public partial class VegasHubFileContextMenu : IExplorerItemMenu
    {
        /// <summary>
        /// MenuItems is assigned before InitializeComponent, so the XAML-wired handlers at the end
        /// of the class always have a target to forward to.
        /// </summary>
        public VegasHubFileContextMenu()
        {
            MenuItems = new ExplorerMenuItems();
            InitializeComponent();
        }

        /// <summary>
        /// Shared dispatcher that both event handlers forward clicks to; it is only set in the
        /// constructor.
        /// </summary>
        public ExplorerMenuItems MenuItems { get; private set; }

        /// <summary>
        /// Must be called first: without an ExplorerItem as DataContext, RefreshMenu and
        /// ExecuteCommand return early and CanExecute returns false.
        /// </summary>
        public void SetupMenu(ExplorerItem context)
        {
            DataContext = context;
            RefreshMenu();
        }

        public void RefreshMenu()
        {
            var explorerItem = DataContext as ExplorerItem;

            if (explorerItem == null)
                return;

            // Entries are looked up by the same tag strings that ExecuteCommand switches on, and
            // headers are reassigned on every refresh.
            System.Windows.Controls.MenuItem addToTimelineItem = ExplorerMenuItems.FindMenuItem(explorerItem, "AddToTimeline");
            addToTimelineItem.Header = Vegas.LRZ("UnifiedExplorer.Menu.AddToTimeline");
            System.Windows.Controls.MenuItem addToProjectItem = ExplorerMenuItems.FindMenuItem(explorerItem, "AddToProject");
            addToProjectItem.Header = Vegas.LRZ("UnifiedExplorer.Menu.AddToProject");
            System.Windows.Controls.MenuItem openProjectItem = ExplorerMenuItems.FindMenuItem(explorerItem, "OpenProject");
            openProjectItem.Header = Vegas.LRZ("UnifiedExplorer.Menu.OpenProject");
            System.Windows.Controls.MenuItem playItem = ExplorerMenuItems.FindMenuItem(explorerItem, "Play");
            playItem.Header = Vegas.LRZ("UnifiedExplorer.Menu.Play");
            System.Windows.Controls.MenuItem trimItem = ExplorerMenuItems.FindMenuItem(explorerItem, "Trim");
            trimItem.Header = Vegas.LRZ("UnifiedExplorer.Menu.Trim");
            System.Windows.Controls.MenuItem removeItem = ExplorerMenuItems.FindMenuItem(explorerItem, "Remove");
            removeItem.Header = Vegas.LRZ("UnifiedExplorer.Menu.Remove");
            System.Windows.Controls.MenuItem removeLocalItem = ExplorerMenuItems.FindMenuItem(explorerItem, "RemoveLocal");
            removeLocalItem.Header = Vegas.LRZ("UnifiedExplorer.Menu.RemoveLocal");
            System.Windows.Controls.MenuItem removeOnlineItem = ExplorerMenuItems.FindMenuItem(explorerItem, "RemoveOnline");
            removeOnlineItem.Header = Vegas.LRZ("UnifiedExplorer.Menu.RemoveOnline");
            System.Windows.Controls.MenuItem synchronizeItem = ExplorerMenuItems.FindMenuItem(explorerItem, "SyncMedia");
            synchronizeItem.Header = Vegas.LRZ("HubExplorer.Sync");

            // Enablement changes only for IHubItemImpl items; otherwise each entry keeps its
            // previous IsEnabled. Actions that use the file need Synced or Local. Example: a
            // Synced file enables all of them. A Local file enables all but RemoveOnline. Any
            // other state enables only RemoveOnline and SyncMedia.
            if (explorerItem.Impl is IHubItemImpl impl)
            {
                removeLocalItem.IsEnabled = impl.SyncState == HubSyncState.Synced || impl.SyncState == HubSyncState.Local;
                removeOnlineItem.IsEnabled = impl.SyncState != HubSyncState.Local;
                // OpenProject also requires ExplorerMenuItems.IsProjectFile to accept the item.
                openProjectItem.IsEnabled = (impl.SyncState == HubSyncState.Synced || impl.SyncState == HubSyncState.Local) && ExplorerMenuItems.IsProjectFile(explorerItem);
                addToTimelineItem.IsEnabled = impl.SyncState == HubSyncState.Synced || impl.SyncState == HubSyncState.Local;
                addToProjectItem.IsEnabled = impl.SyncState == HubSyncState.Synced || impl.SyncState == HubSyncState.Local;
                playItem.IsEnabled = impl.SyncState == HubSyncState.Synced || impl.SyncState == HubSyncState.Local;
                trimItem.IsEnabled = impl.SyncState == HubSyncState.Synced || impl.SyncState == HubSyncState.Local;
                synchronizeItem.IsEnabled = true;
            }

            // Called last, after every enabled state has been set.
            ExplorerMenuItems.HideAllUnusedEntries(explorerItem);
        }

        /// <summary>
        /// Returns false for a missing DataContext or an unknown tag; otherwise it returns the
        /// entry's IsEnabled as just recomputed by RefreshMenu.
        /// </summary>
        public bool CanExecute(string tag)
        {
            var explorerItem = DataContext as ExplorerItem;

            if (explorerItem == null)
                return false;

            // vegas needs the possibility to refresh the menu, so we do it here
            RefreshMenu();

            var menuItem = ExplorerMenuItems.FindMenuItem(explorerItem, tag);

            if (menuItem == null)
                return false;

            return menuItem.IsEnabled;
        }

        /// <summary>
        /// Commands that CanExecute rejects are dropped without feedback; that check also refreshes
        /// the menu before dispatching.
        /// </summary>
        public void ExecuteCommand(string tagOrCommand)
        {
            var explorerItem = DataContext as ExplorerItem;

            if (explorerItem == null)
                return;

            if (!CanExecute(tagOrCommand))
                return;

            switch (tagOrCommand)
            {
                case "AddToTimeline":
                    // With an empty content-view selection, the clicked item is wrapped in a
                    // one-element list so ExplorerActions always gets a collection. Otherwise the
                    // whole selection is used, whether or not it contains the clicked item.
                    if (ExplorerUserControl.Windows.ExplorerContentView.SelectedItems.Count == 0)
                    {
                        var item = new System.Collections.Generic.List<ExplorerItem>
                        {
                            explorerItem
                        };
                        ExplorerActions.AddToTimeline(item);
                    }
                    else
                    {
                        ExplorerActions.AddToTimeline(ExplorerUserControl.Windows.ExplorerContentView.SelectedItems);
                    }
                    break;
                case "AddToProject":
                    if (ExplorerUserControl.Windows.ExplorerContentView.SelectedItems.Count == 0)
                    {
                        var item = new System.Collections.Generic.List<ExplorerItem>
                        {
                            explorerItem
                        };
                        ExplorerActions.AddToProject(item);
                    }
                    else
                    {
                        ExplorerActions.AddToProject(ExplorerUserControl.Windows.ExplorerContentView.SelectedItems);
                    }
                    break;
                // OpenProject, Trim and Play act only on the clicked item and ignore any
                // multi-selection.
                case "OpenProject":
                    ExplorerActions.OpenProject(explorerItem);
                    break;
                case "Trim":
                    ExplorerActions.OpenInTrimmer(explorerItem);
                    break;
                case "Play":
                    ExplorerActions.PreviewStart(explorerItem);
                    break;
                case "SyncMedia":
                    // When the user is logged out, nothing syncs; the user is asked whether to log
                    // in, and the sync is not retried afterwards.
                    if (VegasHubService.IsLoggedIn())
                    {
                        System.Action synchronizeCallBack = () => { };
                        // The content-view selection is synced; an empty selection means only the
                        // clicked item. The loop runs over a copy of the selection.
                        var toSync = new System.Collections.Generic.List<ExplorerItem>(ExplorerUserControl.Windows.ExplorerContentView.SelectedItems);
                        if (toSync.Count == 0)
                            toSync.Add(explorerItem);
                        foreach (var item in toSync)
                        {
                            // Items already Synced are skipped. The rest are marked IsSyncing
                            // before Synchronize starts, and the empty callback means nothing runs
                            // when they finish.
                            if (item.SyncState != HubSyncState.Synced)
                            {
                                item.SyncState = HubSyncState.IsSyncing;
                                item.Synchronize(synchronizeCallBack);
                            }
                        }
                    }
                    else
                    {
                        string messageText = Vegas.LRZ("BELRINOR.Hub.Client.Service.Message");
                        string caption = Vegas.LRZ("BELRINOR.Hub.Client.Service");

                        if (VegasUtilities.InformationDialog.ShowDialogYesNo(caption, messageText))
                            HubIntegration.Authentication.Login();
                    }
                    break;
                case "RemoveOnline":
                    Remove(explorerItem, true);
                    break;
                case "RemoveLocal":
                    Remove(explorerItem, false);
                    break;
                default:
                    // Tags that pass CanExecute but have no case here, such as a plain Remove,
                    // show a dialog with the item title and the tag.
                    VegasUtilities.InformationDialog.ShowDialogOk(explorerItem.Title, string.Format("{0} : {1}", explorerItem.Title, tagOrCommand));
                    break;
            }
        }

        /// <summary>
        /// Chooses the targets. If the clicked item is in the content-view selection, the whole
        /// selection is removed. If it is not, the menu counts as used from the tree view and only
        /// the clicked item is removed. Example: with A and B selected, right-clicking C in the
        /// tree removes only C.
        /// </summary>
        private void Remove(ExplorerItem explorerItem, bool online)
        {
            var selectedItems = new System.Collections.Generic.List<ExplorerItem>(ExplorerUserControl.Windows.ExplorerContentView.SelectedItems);
            bool usedFromTreeView = !selectedItems.Contains(explorerItem);
            if (usedFromTreeView)
            {
                selectedItems.Clear();
                selectedItems.Add(explorerItem);
            }

            // The same callback is passed to every Delete call, so with several items it can run
            // several times. Each run collapses and deselects the clicked item, awaits a
            // SynchronizeToHub service run, then refreshes the tree at the clicked item's parent
            // for tree-view use, or with null otherwise.
            System.Action removeChildCallBack = async () =>
            {
                explorerItem.IsExpanded = false;
                explorerItem.IsSelected = false;
                await HubIntegration.ServicesConnector.TriggerServiceExecution(BelrinorHubIntegration.Enum.ServiceType.SynchronizeToHub);
                ExplorerUserControl.Windows.Navigation.RefreshTreeView(usedFromTreeView ? explorerItem.Parent : null);
            };

            string messageText = online ? Vegas.LRZ("UnifiedExplorer.MessageConfirmRemoveOnline") : Vegas.LRZ("UnifiedExplorer.MessageConfirmRemoveLocal");
            // With exactly one target, the confirmation names it: the title for a file, the
            // location otherwise.
            if (selectedItems.Count == 1)
                messageText += string.Format("\r\n{0}", selectedItems.First().IsFile ? selectedItems.First().Title : selectedItems.First().Location);

            // Declining returns before any deletion.
            if (!VegasUtilities.InformationDialog.ShowDialogYesNo(ExplorerUserControl.Windows.Vegas.LongAppName, messageText))
                return;

            foreach (var item in selectedItems)
            {
                // Items whose Impl is not an IHubItemImpl are skipped without notice.
                if (item.Impl is IHubItemImpl impl)
                    impl.Delete(online, removeChildCallBack);
            }
        }

        #region Eventhandlers

        /// <summary>
        /// Click events and routed-command executions both go to the shared MenuItems handler.
        /// </summary>
        private void ExplorerMenuItems_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            MenuItems.Click(sender, e);
        }

        private void MenuItem_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            MenuItems.Click(sender, e);
        }

        #endregion
    }
}
