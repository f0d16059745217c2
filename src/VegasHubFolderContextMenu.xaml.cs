/*
 * Context menu for hub folders and the hub root, built on the same pattern as the file menu.
 * SetupMenu binds the ExplorerItem, and RefreshMenu relabels entries and enables them from the
 * item's flags, its Impl type and HubDefaultId, and its sync state. CanExecute reruns that refresh
 * before ExecuteCommand dispatches on the tag. Most commands act on the clicked folder and pass
 * callbacks that resync or refresh its tree node afterwards. Removal deletes a folder's files
 * first and deletes the folder itself only when none of those files existed on disk.
 */
using System.Linq;
using CalsaVel.Vegas.BelrinorHubIntegration;
using CalsaVel.Vegas.UnifiedExplorer.ExplorerItemImpls;

namespace CalsaVel.Vegas.UnifiedExplorer
{
    public partial class VegasHubFolderContextMenu : IExplorerItemMenu
    {
        /// <summary>
        /// MenuItems is assigned before InitializeComponent so the XAML-wired handlers always have
        /// a target to forward to.
        /// </summary>
        public VegasHubFolderContextMenu()
        {
            MenuItems = new ExplorerMenuItems();
            InitializeComponent();
        }

        public ExplorerMenuItems MenuItems { get; private set; }

        /// <summary>
        /// Must be called first; with no ExplorerItem as DataContext, the other methods return
        /// early or return false.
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

            // Each entry is found by the tag that ExecuteCommand switches on and is relabeled on
            // every refresh.
            System.Windows.Controls.MenuItem createItem = ExplorerMenuItems.FindMenuItem(explorerItem, "Create");
            createItem.Header = Vegas.LRZ("HubExplorer.CreateNewFileDrop");
            System.Windows.Controls.MenuItem manageItem = ExplorerMenuItems.FindMenuItem(explorerItem, "ManageMediaShare");
            manageItem.Header = Vegas.LRZ("HubExplorer.ManageFileDrop");
            System.Windows.Controls.MenuItem removeItem = ExplorerMenuItems.FindMenuItem(explorerItem, "Remove");
            removeItem.Header = Vegas.LRZ("UnifiedExplorer.Menu.Remove");
            System.Windows.Controls.MenuItem removeLocalItem = ExplorerMenuItems.FindMenuItem(explorerItem, "RemoveLocal");
            removeLocalItem.Header = Vegas.LRZ("UnifiedExplorer.Menu.RemoveLocal");
            System.Windows.Controls.MenuItem removeOnlineItem = ExplorerMenuItems.FindMenuItem(explorerItem, "RemoveOnline");
            removeOnlineItem.Header = Vegas.LRZ("UnifiedExplorer.Menu.RemoveOnline");
            System.Windows.Controls.MenuItem uploadItem = ExplorerMenuItems.FindMenuItem(explorerItem, "Upload");
            uploadItem.Header = Vegas.LRZ("HubExplorer.UploadFile");
            System.Windows.Controls.MenuItem synchronizeItem = ExplorerMenuItems.FindMenuItem(explorerItem, "SyncMedia");
            synchronizeItem.Header = Vegas.LRZ("HubExplorer.Sync");
            System.Windows.Controls.MenuItem refreshItem = ExplorerMenuItems.FindMenuItem(explorerItem, "Refresh");
            refreshItem.Header = Vegas.LRZ("UnifiedExplorer.Menu.Refresh");
            System.Windows.Controls.MenuItem renameItem = ExplorerMenuItems.FindMenuItem(explorerItem, "Rename");
            renameItem.Header = Vegas.LRZ("UnifiedExplorer.Menu.Rename");
            System.Windows.Controls.MenuItem archiveSwitchItem = ExplorerMenuItems.FindMenuItem(explorerItem, "AutoArchive");
            archiveSwitchItem.Header = Vegas.LRZ("UnifiedExplorer.Menu.AutoArchive");
            System.Windows.Controls.MenuItem archiveItem = ExplorerMenuItems.FindMenuItem(explorerItem, "Archive");
            archiveItem.Header = Vegas.LRZ("UnifiedExplorer.Menu.Archive");
            System.Windows.Controls.MenuItem explorerMenuItem = ExplorerMenuItems.FindMenuItem(explorerItem, "Explorer");
            explorerMenuItem.Header = Vegas.LRZ("UnifiedExplorer.Menu.Explorer");
            System.Windows.Controls.MenuItem resolveDownMenuItem = ExplorerMenuItems.FindMenuItem(explorerItem, "ResolveDown");
            resolveDownMenuItem.Header = Vegas.LRZ("UnifiedExplorer.Menu.ResolveDown");
            System.Windows.Controls.MenuItem resolveUpMenuItem = ExplorerMenuItems.FindMenuItem(explorerItem, "ResolveUp");
            resolveUpMenuItem.Header = Vegas.LRZ("UnifiedExplorer.Menu.ResolveUp");



            // For an Impl that is not a VegasHubFolder, the ?. yields null, which never equals a
            // HubContainerId value, so the entries gated on HubDefaultId are disabled. Example: a
            // folder with id MediaShareSubFolder enables Upload and ManageMediaShare, while one
            // with id VEGASProjects enables AutoArchive instead.
            createItem.IsEnabled = explorerItem.CanCreate;
            uploadItem.IsEnabled = (explorerItem.Impl as VegasHubFolder)?.HubDefaultId == HubContainerId.MediaShareSubFolder;
            manageItem.IsEnabled = (explorerItem.Impl as VegasHubFolder)?.HubDefaultId == HubContainerId.MediaShareSubFolder;
            // IsDeletable gates all three remove entries together.
            removeItem.IsEnabled = explorerItem.IsDeletable;
            removeLocalItem.IsEnabled = explorerItem.IsDeletable;
            removeOnlineItem.IsEnabled = explorerItem.IsDeletable;
            synchronizeItem.IsEnabled = true;
            refreshItem.IsEnabled = true;
            // DownloadLocation is set through its XAML name rather than a FindMenuItem lookup, and
            // is enabled only on the hub root.
            DownloadLocation.IsEnabled = explorerItem.Impl is VegasHubRoot;
            renameItem.IsEnabled = explorerItem.IsRenamable;
            archiveSwitchItem.IsEnabled = (explorerItem.Impl as VegasHubFolder)?.HubDefaultId == HubContainerId.VEGASProjects;
            archiveItem.IsEnabled = (explorerItem.Impl as VegasHubFolder)?.HubDefaultId == HubContainerId.VEGASProjectsSubFolder;
            // The Explorer entry is available for the VEGASContent folder and for the root.
            explorerMenuItem.IsEnabled = (explorerItem.Impl as VegasHubFolder)?.HubDefaultId == HubContainerId.VEGASContent || explorerItem.Impl is VegasHubRoot;
            // Both resolve directions are offered only while the folder is Conflicted.
            resolveDownMenuItem.IsEnabled = explorerItem.SyncState == HubSyncState.Conflicted;
            resolveUpMenuItem.IsEnabled = explorerItem.SyncState == HubSyncState.Conflicted;

            ExplorerMenuItems.HideAllUnusedEntries(explorerItem);
        }

        /// <summary>
        /// False for no DataContext or an unknown tag; otherwise the entry's IsEnabled after a
        /// fresh RefreshMenu.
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
        /// Commands that CanExecute rejects are dropped without feedback, after the menu state has
        /// been refreshed.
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
                // Rename only makes the name editors visible in both views; no name is changed
                // here.
                case "Rename":
                    explorerItem.NameEditorVisibility = System.Windows.Visibility.Visible;
                    explorerItem.NameEditorVisibilityLV = System.Windows.Visibility.Visible;
                    break;
                case "Upload":
                    // The folder is selected before uploading. The callback awaits a
                    // SynchronizeToHub service run and then refreshes this folder's node.
                    System.Action uploadCallBack = async () =>
                    {
                        await HubIntegration.ServicesConnector.TriggerServiceExecution(BelrinorHubIntegration.Enum.ServiceType.SynchronizeToHub);
                        ExplorerUserControl.Windows.Navigation.RefreshTreeView(explorerItem);
                    };
                    explorerItem.IsSelected = true;
                    explorerItem.Upload(uploadCallBack);
                    break;
                case "Create":
                    // The callback captures the localized default name. It expands and refreshes
                    // the folder, looks for a child with exactly that title, selects it and opens
                    // its name editor, and for a MediaShareSubFolder also turns on
                    // ShowQuickUpload.
                    string name = Vegas.LRZ("New Folder");
                    System.Action createCallBack = () =>
                    {
                        explorerItem.IsExpanded = true;
                        explorerItem.Refresh();
                        // If the refresh left the folder with no items, the search is skipped.
                        if (explorerItem.Items.Count > 0)
                        {
                            ExplorerItem newFolder = ExplorerNavigation.FindExplorerItem(explorerItem, element => element.Title == name, true);
                            if (newFolder != null)
                            {
                                newFolder.IsSelected = true;
                                if (newFolder.Impl is MediaShareSubFolder mediaShareFolder)
                                    mediaShareFolder.ShowQuickUpload = true;
                                newFolder.NameEditorVisibility = System.Windows.Visibility.Visible;
                            }
                        }
                    };
                    ExplorerActions.Create(explorerItem, name, createCallBack);
                    break;
                case "ManageMediaShare":
                    // The folder is selected first, and its node is refreshed once the properties
                    // callback runs.
                    System.Action manageCallBack = () => { ExplorerUserControl.Windows.Navigation.RefreshTreeView(explorerItem); };
                    explorerItem.IsSelected = true;
                    explorerItem.Properties(manageCallBack);
                    break;
                case "SyncMedia":
                    if (VegasHubService.IsLoggedIn())
                    {
                        // Every file directly in FileItems that is not Synced is marked IsSyncing,
                        // then the folder is synchronized as a whole with an empty callback.
                        foreach (ExplorerItem fileItem in explorerItem.FileItems)
                        {
                            if (fileItem.SyncState != HubSyncState.Synced)
                                fileItem.SyncState = HubSyncState.IsSyncing;
                        }

                        System.Action synchronizeCallBack = () => { };
                        explorerItem.Synchronize(synchronizeCallBack);
                    }
                    else        
                    {
                        // When logged out, the user is offered a login instead of a sync, and the
                        // sync is not retried.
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
                case "Refresh":
                    ExplorerUserControl.Windows.Navigation.RefreshTreeView(explorerItem);
                    break;
                case "DownloadLocation":
                    // The dialog starts at the PrTransitionFilePath preference. On OK with a
                    // non-blank path, that preference is overwritten and, for the root, the hub
                    // download folder is set to the same path. Cancel or a blank path changes
                    // nothing. The using block disposes the dialog.
                    using (System.Windows.Forms.FolderBrowserDialog openFileDlg = new System.Windows.Forms.FolderBrowserDialog())
                    {
                        Vegas vegas = DomainManager.VegasDomainManager?.GetVegas();
                        openFileDlg.SelectedPath = vegas?.GetPreference(TPreferenceStringType.PrTransitionFilePath);
                        System.Windows.Forms.DialogResult result = openFileDlg.ShowDialog();

                        if (result == System.Windows.Forms.DialogResult.OK && !string.IsNullOrWhiteSpace(openFileDlg.SelectedPath))
                        {
                            vegas?.SetPreference(TPreferenceStringType.PrTransitionFilePath, openFileDlg.SelectedPath);
                            if (explorerItem.Impl is VegasHubRoot root)
                                root.SetHubDownloadFolder(openFileDlg.SelectedPath);
                        }
                    }
                    break;
                case "AutoArchive":
                    // Copies the item's current IsAutoArchiveEnabled into the shared
                    // ExplorerSettings instance rather than toggling it here.
                    ExplorerSettings.Instance.IsAutoArchiveEnabled = explorerItem.IsAutoArchiveEnabled;
                    break;
                case "Archive":
                    // The pattern checks make Archive, ResolveUp and ResolveDown no-ops when the
                    // Impl has a different type.
                    if (explorerItem.Impl is VEGASProjectsSubFolder subFolder)
                        subFolder.ArchiveProject();
                    break;
                case "Explorer":
                    ExplorerActions.OpenInExplorer(explorerItem);
                    break;
                case "ResolveUp":
                    if (explorerItem.Impl is VegasHubFolder folderUp)
                        folderUp.ResolveUp();
                    break;
                case "ResolveDown":
                    if (explorerItem.Impl is VegasHubFolder folderDown)
                        folderDown.ResolveDown();
                    break;
                default:
                    // Tags that pass CanExecute but have no case here, such as a plain Remove,
                    // show a dialog with the title and the tag.
                    VegasUtilities.InformationDialog.ShowDialogOk(explorerItem.Title, string.Format("{0} : {1}", explorerItem.Title, tagOrCommand));
                    break;
            }
        }

        /// <summary>
        /// Targets are the content-view selection if it contains the clicked item; otherwise only
        /// the clicked item, treated as tree-view use.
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
            // True only for an online removal started from the tree view. The callback reads
            // updateParent when it runs, not when it is created, so the assignment inside the loop
            // changes where it refreshes.
            bool updateParent = usedFromTreeView & online;

            // Collapses and deselects the clicked folder, awaits a SynchronizeToHub run, then
            // refreshes the parent if updateParent is true at that moment, otherwise the folder
            // itself.
            System.Action removeChildCallBack = async () =>
            {
                explorerItem.IsExpanded = false;
                explorerItem.IsSelected = false;
                await HubIntegration.ServicesConnector.TriggerServiceExecution(BelrinorHubIntegration.Enum.ServiceType.SynchronizeToHub);
                ExplorerUserControl.Windows.Navigation.RefreshTreeView(updateParent ? explorerItem.Parent : explorerItem);
            };

            string messageText = online ? Vegas.LRZ("UnifiedExplorer.MessageConfirmRemoveOnline") : Vegas.LRZ("UnifiedExplorer.MessageConfirmRemoveLocal");
            if (selectedItems.Count == 1)
                messageText += string.Format("\r\n{0}", selectedItems.First().IsFile ? selectedItems.First().Title : selectedItems.First().Location);

            if (!VegasUtilities.InformationDialog.ShowDialogYesNo(ExplorerUserControl.Windows.Vegas.LongAppName, messageText))
                return;

            foreach (var item in selectedItems)
            {
                // IHubImpls.Delete does a hub delete at first, so if a folder or file is deleted we call it for files first
                if (item.Impl is IHubItemImpl impl)
                {
                    // foundDownloaded turns true once any child file's Location exists on disk.
                    // Each check happens before that child's Delete and stops once one file is
                    // found. Every child IHubItemImpl is deleted with a no-op callback regardless.
                    bool foundDownloaded = false;
                    foreach (var subItem in item.FileItems)
                    {
                        if (subItem.Impl is IHubItemImpl subImpl)
                        {
                            if (!foundDownloaded)
                                foundDownloaded = System.IO.File.Exists((subImpl as IExplorerItemImpl).Location);
                            subImpl.Delete(online, () => {});
                        }
                    }
                    // If no child file existed locally, the folder itself is deleted and the
                    // callback follows that delete. Otherwise the folder is kept, updateParent is
                    // cleared, and the callback runs at once and refreshes the folder. Example: an
                    // online tree-view removal of a folder holding one downloaded file deletes
                    // that file, keeps the folder and refreshes the folder's node.
                    if (!foundDownloaded)
                        impl.Delete(online, removeChildCallBack);
                    else
                    {
                        updateParent = false;
                        removeChildCallBack();
                    }
                }
            }
        }

        #region Eventhandlers

        /// <summary>
        /// Click events and routed-command executions both go to MenuItems.Click.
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
