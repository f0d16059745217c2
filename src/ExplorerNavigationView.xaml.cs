/*
 * A WPF navigation pane fills a tree with a file-system root item and, when the host's two hub
 * preferences are on, a hub root item, then keeps that tree in step with the disk and with the
 * rest of the explorer. A change of selection is passed to the history, the toolbar and the
 * content view through the shared ExplorerUserControl.Windows registry. One FileSystemWatcher per
 * ready drive reports changes on worker threads, and UpdateExplorerItem moves each change to the
 * UI thread to refresh the matching folder item. Device arrival and removal add or remove drive
 * items under the "Computer" node. CreateTreeView must run before any of this takes effect, and
 * Quit (or Dispose) stops the watchers, saves settings and releases the tree.
 */
using Microsoft.Web.WebView2.Wpf;
using CalsaVel.MediaSoftware.FileExplorer;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace CalsaVel.Vegas.UnifiedExplorer
{
    /// <summary>
    /// ExplorerNavigationView.xaml の相互作用ロジック
    /// </summary>
    public partial class ExplorerNavigationView : UserControl, IDisposable
    {
        /// <summary>
        /// Holds one watcher per drive root that was ready when RegisterFileSystemWatchers ran;
        /// UnregisterFileSystemWatchers disposes and empties it.
        /// </summary>
        private List<FileSystemWatcher> FileSystemWatchers { get; set; } = new List<FileSystemWatcher>();
        /// <summary>
        /// Folder strings filled by InitializeExcludeList; IsExcludePath skips any path that
        /// contains one of them as a substring.
        /// </summary>
        private List<string> ExcludeList { get; set; } = new List<string>();
        /// <summary>
        /// Created with the view, but its events are wired only by CreateTreeView and unwired by
        /// Quit.
        /// </summary>
        private ExplorerDeviceMonitor m_explorerDeviceMonitor = new ExplorerDeviceMonitor();
        /// <summary>
        /// Bound to this control's Dispatcher in the constructor; Quit disposes it and sets it to
        /// null.
        /// </summary>
        private FileSystemWrapper m_fileSystemWrapper;
        /// <summary>
        /// Stays null unless InitializeVEGASHub finds both hub preferences true, and CreateTreeView
        /// adds a hub root only when it is set.
        /// </summary>
        private VegasHubWrapper m_hubWrapper;

        /// <summary>
        /// Navigation history object
        /// </summary>
        public NavigationHistory History { get; private set; }

        /// <summary>
        /// The constructor.
        /// </summary>
        public ExplorerNavigationView()
        {
            // Runs before InitializeComponent, so whether a hub wrapper exists is settled before
            // the XAML and the tree are loaded.
            InitializeVEGASHub();
            InitializeComponent();

            m_fileSystemWrapper = new FileSystemWrapper(this.Dispatcher);

            // Registers this instance as the shared Navigation object; FindAndUpdateExplorerItem
            // and NavigateToAsync callers reach the view back through it.
            ExplorerUserControl.Windows.Navigation = this;
            // History is built over the tree's live Items collection, and
            // LocalNaviListView_SelectedItemChanged adds each newly selected item to it.
            History = new NavigationHistory(LocalNaviListView.Items);
        }

        private void InitializeVEGASHub()
        {
            // With no host object, no preferences can be read, so the hub root is never shown.
            if(ExplorerUserControl.Windows.Vegas == null)
            {
                return;
            }
            // Both flags must be true; a missing host gives false through the ?. and ?? chain.
            bool hubSupportLibrary = ExplorerUserControl.Windows.Vegas?.GetPreference(TPreferenceBOOLType.MediaHubSupportLibrary) ?? false;
            bool hubEnable = ExplorerUserControl.Windows.Vegas?.GetPreference(TPreferenceBOOLType.MediaHubEnable) ?? false;
            if (hubSupportLibrary && hubEnable)
            {
                m_hubWrapper = new VegasHubWrapper();
            }
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            Quit();
        }

        /// <summary>
        /// Create tree view by drive scan
        /// </summary>
        public void CreateTreeView()
        {
            // Removing old watchers and device handlers first keeps a second call from running
            // duplicate handlers for one event.
            UnregisterFileSystemWatchers();
            UnregisterDeviceChangedEvent();
            LocalNaviListView.Items.IsLiveSorting = true;

            // The file-system root is added first, then the hub root only when a hub wrapper
            // exists.
            LocalNaviListView.Items.Add(m_fileSystemWrapper.CreateRootItem());
            if(m_hubWrapper != null)
            {
                LocalNaviListView.Items.Add(m_hubWrapper.CreateRootItem());
            }

            // Watchers and device events start only after the roots exist, because their handlers
            // search LocalNaviListView.Items for folders and the "Computer" node.
            RegisterFileSystemWatchers();
            RegisterDeviceChangedEvent();
        }

        /// <summary>
        /// Collapses and deselects the item before refreshing it; a favorites item also reloads the
        /// favorites and returns without touching the enumeration dispatcher.
        /// </summary>
        private void UpdateTreeView(ExplorerItem selectedItem)
        {
            selectedItem.IsExpanded = false;
            selectedItem.IsSelected = false;
            if (IsFavorite(selectedItem))
            {
                UpdateFavorites();
                selectedItem.Refresh();
                return;
            }

            // Quit clears EnumerationWork.UIDispatcher, so it is set again here, lazily, whenever
            // it is null.
            if (EnumerationWork.UIDispatcher == null)
            {
                EnumerationWork.UIDispatcher = this.Dispatcher;
            }

            selectedItem.Refresh();
        }

        private bool IsFavorite(ExplorerItem selectedItem)
        {
            return selectedItem.IsFavorite;
        }

        /// <summary>
        /// Refresh tree view
        /// </summary>
        /// <param name="selectedItem"></param>
        public void RefreshTreeView(ExplorerItem selectedItem = null)
        {
            // With no argument the current selection is used; if there is none, or it is not an
            // ExplorerItem, nothing happens.
            selectedItem = selectedItem ?? LocalNaviListView.SelectedItem as ExplorerItem;
            if (selectedItem != null)
            {
                // UpdateTreeView leaves the item collapsed and unselected, and BuildTreeAsync then
                // selects and expands it again once its contents are ready.
                UpdateTreeView(selectedItem);
                BuildTreeAsync(selectedItem);
            }
        }

        /// <summary>
        /// Refresh favorites
        /// </summary>
        public void RefreshFavorites()
        {
            // Matches the tree item whose Location equals the favorites node's full path; the
            // comparison is an ordinal string equality.
            Func<ExplorerItem, bool> predicate = element => element.Location == m_fileSystemWrapper.FavoritesNode.FullPath;

            ExplorerItem item = ExplorerNavigation.FindExplorerItem(LocalNaviListView.Items, predicate);
            if (item != null)
            {
                ExplorerNavigation.ExpandAndSelectItem(item);
                RefreshTreeView(item);
            }
        }

        private void BringExplorerItemIntoView(ExplorerItem explorerItem)
        {
            TreeViewItem tvi = FindTreeViewItem(LocalNaviListView, explorerItem);
            tvi?.BringIntoView();
        }

        /// <summary>
        /// A change of selection fans out to the history, the toolbar's recent list and location
        /// box, and the content view, in that order.
        /// </summary>
        private void LocalNaviListView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            ExplorerItem explorerItem = LocalNaviListView.SelectedItem as ExplorerItem;
            if (explorerItem != null)
            {
                BringExplorerItemIntoView(explorerItem);
                // Programmatic selections, such as those made by BuildTreeAsync and
                // NavigateToAsync, are recorded here as well as clicks.
                History.Add(explorerItem);
                ExplorerUserControl.Windows.Toolbar.RefreshRecentFolder(explorerItem);
                ExplorerUserControl.Windows.Toolbar.LocationTextBox.Text = explorerItem.Location;
                ExplorerUserControl.Windows.ExplorerContentView.CurrentItem = explorerItem;
            }
        }

        /// <summary>
        /// Checks the direct container first, then recurses into each child's container; a child
        /// whose container is not generated (collapsed or virtualized) gives a null ItemsControl,
        /// so that branch returns null and only realized items can be found.
        /// </summary>
        private TreeViewItem FindTreeViewItem(ItemsControl ic, object o)
        {
            if (ic == null || o == null) return null;

            if (ic.ItemContainerGenerator.ContainerFromItem(o) is TreeViewItem tvi) return tvi;

            foreach (var i in ic.Items)
            {
                TreeViewItem tvi2 = ic.ItemContainerGenerator.ContainerFromItem(i) as TreeViewItem;
                tvi = FindTreeViewItem(tvi2, o);
                if (tvi != null)
                {
                    return tvi;
                }
            }

            return null;
        }

        /// <summary>
        /// Select in list view by ExplorerItem
        /// </summary>
        /// <param name="explorerItem"></param>
        public void SelectExplorerItem(ExplorerItem explorerItem)
        {
            // Selection happens only when the item's container is realized; otherwise the call has
            // no effect.
            TreeViewItem treeViewItem = FindTreeViewItem(LocalNaviListView, explorerItem);
            if(treeViewItem != null)
            {
                treeViewItem.IsSelected = true;
            }
        }

        /// <summary>
        /// Search by FileSystemNode in tree view.
        /// </summary>
        /// <param name="node">FileSystemNode</param>
        /// <returns>ExplorerItem</returns>
        public ExplorerItem FindExplorerItem(FileSystemNode node)
        {
            return ExplorerNavigation.FindExplorerItem(LocalNaviListView.Items, node);
        }

        /// <summary>
        /// Search by relative path in Tree view
        /// </summary>
        /// <param name="item">relative node</param>
        /// <returns>ExplorerItem</returns>
        public ExplorerItem FindExplorerItem(ExplorerItem item)
        {
            // Looks the item up by its path relationship rather than by reference, which
            // BuildTreeAsync uses for hub items.
            return ExplorerNavigation.FindRelatedExplorerItemByPath(LocalNaviListView.Items, item);
        }

        private bool IsShiftOrCtrlDown()
        {
            return (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift)) ||
                    (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl));
        }

        /// <summary>
        /// The inline rename editor counts as open when the selected item's NameEditorVisibility is
        /// Visible.
        /// </summary>
        private bool IsNameEditorOpen()
        {
            ExplorerItem e = LocalNaviListView.SelectedItem as ExplorerItem;
            if (e == null) return false;
            return (e.NameEditorVisibility == Visibility.Visible);
        }

        /// <summary>
        /// While the rename editor is open, keys are left to the TextBox so type-ahead does not
        /// steal letters.
        /// </summary>
        private void LocalNaviListView_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (IsNameEditorOpen())
            {
                return;
            }

            if (ExplorerNavigation.IsAlphabetOrDigit(e) && !IsShiftOrCtrlDown())
            {
                // For letters and digits the Win32 virtual-key code equals the uppercase ASCII
                // code, e.g. Key.A gives 0x41, so the search character is 'A'.
                char key = (char)KeyInterop.VirtualKeyFromKey(e.Key);
                GotoNextVisibleItem(key.ToString());
                e.Handled = true;
            }
        }

        /// <summary>
        /// Searches only the currently visible items; the one shown caller keeps autoExpand false,
        /// so the match is selected but not expanded.
        /// </summary>
        private void GotoNextVisibleItem(string searchChar, bool autoExpand = false)
        {
            List<ExplorerItem> lstVisibleItem = GetVisibleTreeViewItems();
            ExplorerItem item = ExplorerNavigation.GetNextSearchItem(lstVisibleItem, searchChar);
            if (item != null)
            {
                item.IsSelected = true;
                if (autoExpand)
                {
                    item.IsExpanded = true;
                }
            }
        }

        private List<ExplorerItem> GetVisibleTreeViewItems()
        {
            return ExplorerNavigation.GetVisibleItems(LocalNaviListView.Items);
        }

        /// <summary>
        /// Static, so the class handler is registered once per process even when several views are
        /// loaded.
        /// </summary>
        private static bool S_IsNameEditorHandlerRegistered;

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // A class handler runs for every TextBox in the process, not just the name editors.
            // The handler acts only when the DataContext is an ExplorerItem. A class handler can't
            // be removed, so it is registered once, on the first load.
            if (S_IsNameEditorHandlerRegistered)
                return;
            S_IsNameEditorHandlerRegistered = true;
            EventManager.RegisterClassHandler(typeof(TextBox), TextBox.GotFocusEvent, new RoutedEventHandler(NameEditor_GotFocus));
        }

        /// <summary>
        /// Commits an edit by hiding the editor, copying its text into Title and showing the item's
        /// Location in the toolbar. Enter, Escape and both focus-loss events all call it, so it may
        /// run more than once for one edit, each time with the same result.
        /// </summary>
        private void NameEditor_Refresh(object sender)
        {
            TextBox editor = sender as TextBox;
            if(editor == null)
            {
                return;
            }
            ExplorerItem explorerItem = editor.DataContext as ExplorerItem;
            if(explorerItem != null)
            {
                explorerItem.NameEditorVisibility = Visibility.Collapsed;
                explorerItem.Title = editor.Text;
                ExplorerUserControl.Windows.Toolbar.LocationTextBox.Text = explorerItem.Location;
            }
        }

        private void NameEditor_LostFocus(object sender, RoutedEventArgs e)
        {
            NameEditor_Refresh(sender);
        }

        private void NameEditor_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            NameEditor_Refresh(sender);
        }

        private void NameEditor_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Enter:
                    NameEditor_Refresh(sender);
                    e.Handled = true;
                    break;
                case Key.Escape:
                    // The title is put back first, so the edit is cancelled.
                    if (sender is TextBox editor && editor.DataContext is ExplorerItem explorerItem)
                        editor.Text = explorerItem.Title;
                    // After the text was restored, this writes the unchanged title back and closes
                    // the editor.
                    NameEditor_Refresh(sender);
                    e.Handled = true;
                    break;
            }
        }

        /// <summary>
        /// Fills the editor with the current title and selects it all, so typing replaces the old
        /// name; TextBoxes whose DataContext is not an ExplorerItem are left alone.
        /// </summary>
        private void NameEditor_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox txtEditor = sender as TextBox;
            if (txtEditor != null)
            {
                ExplorerItem explorerItem = txtEditor.DataContext as ExplorerItem;
                if (explorerItem != null)
                {
                    txtEditor.Text = explorerItem.Title;
                    txtEditor.SelectAll();
                }
            }
        }

        /// <summary>
        /// MoreButton_Click is an alternative to contextMenu handling because a contextMenu sometimes will not show properly.
        /// </summary>
        public void MoreButton_Click(object sender, RoutedEventArgs e)
        {
            ExplorerUserControl.Windows.Explorer.MenuItems.MoreButton_Click(sender, e);
        }

        /// <summary>
        /// Right-click selects the item first, so the selection handlers run before the menu is set
        /// up. The sender is expected to be a Grid whose DataContext is an ExplorerItem, and only a
        /// Menu that implements IExplorerItemMenu is set up.
        /// </summary>
        private void Base_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            ExplorerItem item = (sender as Grid).DataContext as ExplorerItem;
            item.IsSelected = true;
            if (item.Menu is IExplorerItemMenu menu)
            {
                menu.SetupMenu(item);
            }
        }

        private void UpdateFavorites()
        {
            m_fileSystemWrapper.UpdateFavorites();
        }

        /// <summary>
        /// Save settings and cleanup
        /// </summary>
        public void Quit()
        {
            // Watchers and device events stop first, so no refresh can start while the tree is
            // being torn down.
            UnregisterFileSystemWatchers();
            UnregisterDeviceChangedEvent();
            ExplorerSettings.Save();
            // Only top-level items are cleaned up here, and a list copy is iterated rather than
            // the live Items collection.
            var items = LocalNaviListView.Items.OfType<ExplorerItem>().ToList();
            foreach (var i in items)
            {
                i.CleanUp();
            }
            LocalNaviListView.Items.Clear();
            Favorites.Instance.Save();

            // The enumeration worker stops before the wrapper that uses it is disposed; the null
            // dispatcher is restored later by UpdateTreeView.
            EnumerationWork.Quit();
            EnumerationWork.UIDispatcher = null;
            m_fileSystemWrapper?.Dispose();
            // After this, NavigateToAsync does nothing because it reaches the wrapper through ?.
            m_fileSystemWrapper = null;
        }

        private bool IsFileSystemItem(ExplorerItem selectedItem)
        {
            // Type strings decide how BuildTreeAsync handles an item: "File", "Folder" and
            // "Explorer" go to the file-system wrapper.
            return selectedItem != null && (selectedItem.Type == "File" || selectedItem.Type == "Folder" || selectedItem.Type == "Explorer");
        }

        private bool IsVegasHubItem(ExplorerItem selectedItem)
        {
            return selectedItem != null && (selectedItem.Type == "VegasHub" || selectedItem.Type == "Collection");
        }

        /// <summary>
        /// Build tree asynchronous
        /// </summary>
        /// <param name="selectedItem">Select item</param>
        public void BuildTreeAsync(ExplorerItem selectedItem)
        {
            // File-system items are enumerated asynchronously and re-selected in the callback; hub
            // items are re-selected at once; any other type is ignored.
            if (IsFileSystemItem(selectedItem))
            {
                m_fileSystemWrapper.BuildTreeAsync(selectedItem, (EnumerationWork.PathEnumeratedEventArgs args) =>
                {
                    // A FileNotFound result still selects the node when a ResultPath was reported,
                    // so a missing target can fall back to the part that was found.
                    if (args.Result == EnumerationWork.PathEnumeratedResult.ResultOK || (args.Result == EnumerationWork.PathEnumeratedResult.FileNotFound && args.ResultPath != null))
                    {
                        ExplorerItem item = FindExplorerItem(args.Node);
                        if (item != null)
                        {
                            item.IsSelected = true;
                            item.IsExpanded = true;
                        }
                    }
                });
            }
            else if(IsVegasHubItem(selectedItem))
            {
                ExplorerItem item = FindExplorerItem(selectedItem);
                if (item != null)
                {
                    item.IsSelected = true;
                    item.IsExpanded = true;
                }
            }
        }

        /// <summary>
        /// Returns false when the selected item already has this Location (ordinal,
        /// case-sensitive), e.g. selected "D:\Media" and path "D:\Media" stops a repeat navigation.
        /// </summary>
        private bool IsNavigationAllowed(string path)
        {
            ExplorerItem item = LocalNaviListView.SelectedItem as ExplorerItem;
            return item == null || item.Location != path;
        }

        /// <summary>
        /// Navigate to the item of the specified path asynchronous
        /// </summary>
        /// <param name="path">Path</param>
        public void NavigateToAsync(string path)
        {
            // This runs before the empty check, so a null path with an item selected is still
            // rejected by the next test.
            if (!IsNavigationAllowed(path))
            {
                return;
            }

            if (string.IsNullOrEmpty(path))
            {
                return;
            }

            // The callback first looks for the exact node; failing that, it walks up to the
            // nearest ancestor present in the tree, clears that ancestor's children, expands and
            // selects it, and searches for the target once more.
            m_fileSystemWrapper?.NavigateToAsync(path, (EnumerationWork.PathEnumeratedEventArgs args) =>
            {
                // Search item that match full path
                ExplorerItem item = FindExplorerItem(args.Node);
                if (item != null)
                {
                    ExplorerNavigation.ExpandAndSelectItem(item);
                    return;
                }

                // Search by parent path.
                for (FileSystemNode fsn = args.Node.Parent; fsn != null; fsn = fsn.Parent)
                {
                    item = FindExplorerItem(fsn);
                    if (item != null)
                    {
                        break;
                    }
                }

                // If parent item found, reset the sub tree progressively.
                if (item != null)
                {
                    item.Items.Clear();
                    ExplorerNavigation.ExpandAndSelectItem(item);
                    item = FindExplorerItem(args.Node);
                    if (item != null)
                    {
                        // If the second search also fails, the ancestor stays as the last item
                        // passed to ExpandAndSelectItem.
                        ExplorerNavigation.ExpandAndSelectItem(item);
                    }
                }
            });
        }

        /// <summary>
        /// Any failure to read attributes, such as a missing path or denied access, counts as not a
        /// directory.
        /// </summary>
        private bool IsDirectory(string path)
        {
            try
            {
                FileAttributes attr = File.GetAttributes(path);
                return (attr & FileAttributes.Directory) == FileAttributes.Directory;
            }
            catch { }

            return false;
        }

        /// <summary>
        /// An existing directory maps two levels up: "D:\A\B\Sub" gives "D:\A". Anything else maps
        /// to its containing folder: "D:\A\B\x.txt" gives "D:\A\B". For a directory root such as
        /// "D:\", GetDirectoryName yields null, GetParent throws and the path itself is returned.
        /// </summary>
        private string GetParentPath(string path)
        {
            try
            {
                return IsDirectory(path) ? Directory.GetParent(Path.GetDirectoryName(path)).FullName : Path.GetDirectoryName(path);
            }
            catch { }

            return path;
        }

        /// <summary>
        /// Returns the containing folder, e.g. "D:\A\new.mp4" gives "D:\A"; for a root such as
        /// "D:\", GetDirectoryName is null and the path itself is returned.
        /// </summary>
        private string GetPath(string path)
        {
            try
            {
                string dir = Path.GetDirectoryName(path);
                return string.IsNullOrEmpty(dir) ? path : dir;
            }
            catch { }

            return path;
        }

        /// <summary>
        /// Watcher events arrive on worker threads; UpdateExplorerItem moves the tree work to the
        /// UI thread.
        /// </summary>
        private void OnCreated(object sender, FileSystemEventArgs e)
        {
            if (IsExcludePath(e.FullPath)) return;

            AdvancedDebugOutput.DebugLog(AdvancedDebugOutput.DebugType.FileSystemWatcher, "Created: " + e.FullPath);
            UpdateExplorerItem(GetPath(e.FullPath));
        }

        private void OnDeleted(object sender, FileSystemEventArgs e)
        {
            if (IsExcludePath(e.FullPath)) return;

            AdvancedDebugOutput.DebugLog(AdvancedDebugOutput.DebugType.FileSystemWatcher, "Deleted: " + e.FullPath);
            // The deleted path no longer exists, so IsDirectory is false and the containing folder
            // is the one refreshed.
            UpdateExplorerItem(GetParentPath(e.FullPath));
        }

        private void OnRenamed(object sender, RenamedEventArgs e)
        {
            if (IsExcludePath(e.FullPath)) return;

            AdvancedDebugOutput.DebugLog(AdvancedDebugOutput.DebugType.FileSystemWatcher, "Renamed:");
            // Reading OldFullPath is guarded so a failure there only changes the log line and does
            // not stop the refresh below.
            try
            {
                AdvancedDebugOutput.DebugLog(AdvancedDebugOutput.DebugType.FileSystemWatcher, "    Old: " + e.OldFullPath);
            }
            catch (Exception)
            {
                AdvancedDebugOutput.DebugLog(AdvancedDebugOutput.DebugType.FileSystemWatcher, "    Old: Exceeds the maximum path length");
            }
            AdvancedDebugOutput.DebugLog(AdvancedDebugOutput.DebugType.FileSystemWatcher, "    New: " + e.FullPath);
            // Only the folder holding the new name is refreshed.
            UpdateExplorerItem(GetPath(e.FullPath));
        }

        /// <summary>
        /// Errors are only logged; the watcher is not recreated.
        /// </summary>
        private void OnError(object sender, ErrorEventArgs e)
        {
            AdvancedDebugOutput.DebugLog(AdvancedDebugOutput.DebugType.FileSystemWatcher, e.ToString());
        }

        /// <summary>
        /// Each watcher covers a whole drive, because it starts at the drive root and includes
        /// subdirectories; it is live as soon as EnableRaisingEvents is set.
        /// </summary>
        private FileSystemWatcher RegisterFileSystemWatcher(string driveName)
        {
            FileSystemWatcher watcher = new FileSystemWatcher(driveName);
            watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.Attributes | NotifyFilters.Size | NotifyFilters.LastWrite | NotifyFilters.LastAccess | NotifyFilters.CreationTime | NotifyFilters.Security;
            watcher.Created += new FileSystemEventHandler(OnCreated);
            watcher.Deleted += new FileSystemEventHandler(OnDeleted);
            watcher.Renamed += new RenamedEventHandler(OnRenamed);
            watcher.Error += new ErrorEventHandler(OnError);
            watcher.Filter = "*.*";
            watcher.IncludeSubdirectories = true;
            watcher.EnableRaisingEvents = true;
            return watcher;
        }

        private void UnregisterFileSystemWatchers()
        {
            foreach (FileSystemWatcher watcher in FileSystemWatchers)
            {
                // Events are switched off before Dispose so no new callbacks start from this
                // watcher.
                watcher.EnableRaisingEvents = false;
                watcher.Dispose();
            }
            FileSystemWatchers.Clear();
        }

        private void RegisterFileSystemWatchers()
        {
            try
            {
                // Only an explicit false skips watching; with no host the comparison is null ==
                // false, which is false, so watchers are still created.
                if (ExplorerUserControl.Windows.Vegas?.GetPreference(TPreferenceBOOLType.FileExplorerUpdateIfFilesystemChanges) == false)
                {
                    return;
                }

                // The exclude list is filled before any watcher starts, so the first events are
                // already filtered.
                InitializeExcludeList();
                foreach (DriveInfo drive in DriveInfo.GetDrives().Where(drive => drive.IsReady))
                {
                    // A drive that is not ready, such as an empty card reader, gets no watcher. Any
                    // other failure ends the loop; watchers added before it stay in the list.
                    FileSystemWatchers.Add(RegisterFileSystemWatcher(drive.Name));
                }
            }
            catch (Exception ex)
            {
                AdvancedDebugOutput.DebugLog(AdvancedDebugOutput.DebugType.FileSystemWatcher, ex.ToString());
            }
        }

        /// <summary>
        /// Returns true whenever a matching item exists, even if it is not a folder and nothing is
        /// refreshed. A selected folder, or a forced call, gets the full RefreshTreeView, which
        /// reselects it afterwards. An unselected folder is refreshed in place and the remembered
        /// selection path is then sent to NavigateToAsync, which returns early if that item is
        /// still selected.
        /// </summary>
        private bool FindAndUpdateExplorerItem(Func<ExplorerItem, bool> predicate, bool force = false)
        {
            ExplorerItem item = ExplorerNavigation.FindExplorerItem(LocalNaviListView.Items, predicate);
            if (item != null)
            {
                if (item.IsFolder)
                {
                    if (item.IsSelected || force)
                    {
                        ExplorerUserControl.Windows.Navigation.RefreshTreeView(item);
                    }
                    else
                    {
                        string selectedPath = null;
                        ExplorerItem selected = LocalNaviListView.SelectedItem as ExplorerItem;
                        if (selected != null)
                        {
                            selectedPath = selected.Location;
                        }
                        item.Refresh();
                        if (!string.IsNullOrEmpty(selectedPath))
                        {
                            ExplorerUserControl.Windows.Navigation?.NavigateToAsync(selectedPath);
                        }
                    }
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Update the folder item of specified path in tree view.
        /// </summary>
        /// <param name="path">Path</param>
        public void UpdateExplorerItem(string path)
        {
            try
            {
                // Invoke is synchronous, so the watcher thread waits until the UI work ends, and
                // an exception thrown inside is caught and logged below.
                this.Dispatcher.Invoke(() =>
                {
                    if (string.IsNullOrEmpty(path))
                    {
                        return;
                    }
                    AdvancedDebugOutput.DebugLog(AdvancedDebugOutput.DebugType.FileSystemWatcher, "UpdateExplorerItem " + path);
                    Func<ExplorerItem, bool> p1 = (ExplorerItem element) => element.Location == path;
                    // When no tree item has this exact Location, the library that contains the
                    // path is looked up and its root item is refreshed instead.
                    if (!FindAndUpdateExplorerItem(p1))
                    {
                        Library library = LibraryDiscovery.FindLibrary(path);
                        if (library != null)
                        {
                            Func<ExplorerItem, bool> p2 = (ExplorerItem element) => element.Location == library.Path;
                            FindAndUpdateExplorerItem(p2);
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                AdvancedDebugOutput.DebugLog(AdvancedDebugOutput.DebugType.FileSystemWatcher, ex.ToString());
            }
        }

        private void RegisterDeviceChangedEvent()
        {
            // CreateTreeView always unregisters before registering, so each handler is attached
            // once.
            m_explorerDeviceMonitor.DeviceArrivalEvent += new EventHandler<DriveInfo>(DeviceArrivalAction);
            m_explorerDeviceMonitor.DeviceRemovedEvent += new EventHandler<DriveInfo>(DeviceRemovedAction);
        }

        private void UnregisterDeviceChangedEvent()
        {
            // New delegate instances still remove the earlier ones, because delegates compare
            // equal by target and method; removing one that was never added does nothing.
            m_explorerDeviceMonitor.DeviceArrivalEvent -= new EventHandler<DriveInfo>(DeviceArrivalAction);
            m_explorerDeviceMonitor.DeviceRemovedEvent -= new EventHandler<DriveInfo>(DeviceRemovedAction);
        }

        /// <summary>
        /// DeviceArrivalAction
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="driveInfo"></param>
        public void DeviceArrivalAction(object sender, DriveInfo driveInfo)
        {
            // Drives are added under the item whose PathPartName is "Computer"; if that item is
            // not in the tree, the arrival is ignored.
            Func<ExplorerItem, bool> predicate = element => element.PathPartName == "Computer";
            ExplorerItem parent = ExplorerNavigation.FindExplorerItem(LocalNaviListView.Items, predicate);
            if (parent != null)
            {
                m_fileSystemWrapper.AddDriveItem(driveInfo, parent);
            }
        }

        /// <summary>
        /// DeviceRemovedAction
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="driveInfo"></param>
        public void DeviceRemovedAction(object sender, DriveInfo driveInfo)
        {
            // Removal uses the same "Computer" lookup and is ignored when that item is absent.
            Func<ExplorerItem, bool> predicate = element => element.PathPartName == "Computer";
            ExplorerItem parent = ExplorerNavigation.FindExplorerItem(LocalNaviListView.Items, predicate);
            if (parent != null)
            {
                m_fileSystemWrapper.RemoveDriveItem(driveInfo, parent);
            }
        }

        /// <summary>
        /// Set by InitializeExcludeList; null when there is no host, and IsHubDownloadPath then
        /// returns false.
        /// </summary>
        private string HubDownloadPath { get; set; }

        private bool IsHubDownloadPath(string path)
        {
            // A path with an extension is reduced to its folder, e.g. "D:\Dl\sub\clip.mp4" gives
            // "D:\Dl\sub"; a path without one stays the folder it names. The folder must be
            // HubDownloadPath or lie below it, and the comparison is case-sensitive.
            string name = Path.HasExtension(path) ? Path.GetDirectoryName(path).TrimEnd(Path.DirectorySeparatorChar) : path.TrimEnd(Path.DirectorySeparatorChar);
            return HubDownloadPath != null && (HubDownloadPath == name || name.StartsWith(HubDownloadPath + Path.DirectorySeparatorChar, StringComparison.Ordinal));
        }

        /// <summary>
        /// Each entry is stored without a trailing separator, which is also how the hub download
        /// path is stored.
        /// </summary>
        private void InitializeExcludeList()
        {
            ExcludeList.Add(ExplorerSettings.SettingsPath.TrimEnd(Path.DirectorySeparatorChar));
            ExcludeList.Add(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData).TrimEnd(Path.DirectorySeparatorChar));
            ExcludeList.Add(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData).TrimEnd(Path.DirectorySeparatorChar));
            ExcludeList.Add(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData).TrimEnd(Path.DirectorySeparatorChar));
            ExcludeList.Add(Path.GetTempPath().TrimEnd(Path.DirectorySeparatorChar));
            // The ?. chain short-circuits the TrimEnd as well, so no host leaves the value null
            // instead of throwing.
            HubDownloadPath = ExplorerUserControl.Windows.Vegas?.GetPreference(TPreferenceStringType.MediaHubDownloadPathName).TrimEnd(Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// Three checks in order: a substring hit in the exclude list, the hub download folder,
        /// then a file extension not listed in the content view's FileExtensions. A path with no
        /// extension, such as a folder, passes the last check. Any exception counts as not
        /// excluded, so the event is still handled.
        /// </summary>
        private bool IsExcludePath(string path)
        {
            try
            {
                // The match is a case-sensitive substring test, so an entry "D:\Cache" also
                // matches "D:\Cache2\a.mp4".
                if (ExcludeList.Find(item => path.Contains(item)) != null)
                {
                    return true;
                }

                if (IsHubDownloadPath(path))
                {
                    return true;
                }

                // The extension is lowercased before the lookup, e.g. "D:\Clips\A.MP4" is checked
                // as ".mp4".
                string extension = System.IO.Path.GetExtension(path).ToLower();
                if (!string.IsNullOrEmpty(extension))
                {
                    return !ExplorerUserControl.Windows.ExplorerContentView.FileExtensions.Contains(extension);
                }
            }
            catch { }

            return false;
        }
    }
}
