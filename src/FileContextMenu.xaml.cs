/*
 * Drives the right-click menu for a single file entry in the explorer. SetupMenu stores the
 * ExplorerItem as DataContext, and RefreshMenu gives every known menu item a header from Vegas.LRZ
 * and an IsEnabled value taken from the item's flags. ExecuteCommand reads the item back, asks
 * CanExecute (which reruns RefreshMenu and returns the matching item's IsEnabled), then sends the
 * tag to an ExplorerActions call or a tree refresh. Both XAML event handlers pass the click to the
 * ExplorerMenuItems instance created in the constructor.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using CalsaVel.MediaSoftware.FileExplorer;
using CalsaVel.Vegas.VegasUtilities;

namespace CalsaVel.Vegas.UnifiedExplorer
{
	/// <summary>
	/// Interaktionslogik für FileContextMenu.xaml
	/// </summary>
    public partial class FileContextMenu : ContextMenu, IExplorerItemMenu
    {
        /// <summary>
        /// Assigned only in the constructor, before the markup loads, and the setter is private, so
        /// both event handlers always forward to the same instance.
        /// </summary>
        public ExplorerMenuItems MenuItems { get; private set; }

		public FileContextMenu()
		{
            // Add the interaction code
            MenuItems = new ExplorerMenuItems();

			// Load the markup from xaml
			InitializeComponent();
		}

        /// <summary>
        /// Call this before CanExecute or ExecuteCommand, which return early when DataContext is
        /// not an ExplorerItem. DataContext is assigned first because RefreshMenu reads it back
        /// instead of taking the parameter; a null context leaves every menu item untouched.
        /// </summary>
        public void SetupMenu(ExplorerItem context)
        {
            this.DataContext = context;    // Set DataContext for the inner controls to work properly
            RefreshMenu();
        }

        /// <summary>
        /// Rebuilds headers and enabled flags from the current DataContext on each call, so flags
        /// such as IsDeletable are read fresh before every CanExecute. Each FindMenuItem result is
        /// used without a null check, so every tag looked up here must resolve for this menu. Only
        /// OpenProject, Rename, Cut and Remove depend on the item; Paste is set to disabled and the
        /// rest to enabled.
        /// </summary>
        private void RefreshMenu()
        {
            var explorerItem = this.DataContext as ExplorerItem;
            if (explorerItem == null)
            {
                return;
            }

            var itemAddTimeline = ExplorerMenuItems.FindMenuItem(explorerItem, "AddToTimeline");
            itemAddTimeline.Header = Vegas.LRZ("UnifiedExplorer.Menu.AddToTimeline");

            var itemAddProject = ExplorerMenuItems.FindMenuItem(explorerItem, "AddToProject");
            itemAddProject.Header = Vegas.LRZ("UnifiedExplorer.Menu.AddToProject");

            var itemOpenProject = ExplorerMenuItems.FindMenuItem(explorerItem, "OpenProject");
            itemOpenProject.Header = Vegas.LRZ("UnifiedExplorer.Menu.OpenProject");

            var itemPlay = ExplorerMenuItems.FindMenuItem(explorerItem, "Play");
            itemPlay.Header = Vegas.LRZ("UnifiedExplorer.Menu.Play");

            var itemTrim = ExplorerMenuItems.FindMenuItem(explorerItem, "Trim");
            itemTrim.Header = Vegas.LRZ("UnifiedExplorer.Menu.Trim");

            var itemRefresh = ExplorerMenuItems.FindMenuItem(explorerItem, "Refresh");
            itemRefresh.Header = Vegas.LRZ("UnifiedExplorer.Menu.Refresh");

            var itemRename = ExplorerMenuItems.FindMenuItem(explorerItem, "Rename");
            itemRename.Header = Vegas.LRZ("UnifiedExplorer.Menu.Rename");

            var itemCut = ExplorerMenuItems.FindMenuItem(explorerItem, "Cut");
            itemCut.Header = Vegas.LRZ("UnifiedExplorer.Menu.Cut");

            var itemCopy = ExplorerMenuItems.FindMenuItem(explorerItem, "Copy");
            itemCopy.Header = Vegas.LRZ("UnifiedExplorer.Menu.Copy");

            var itemPaste = ExplorerMenuItems.FindMenuItem(explorerItem, "Paste");
            itemPaste.Header = Vegas.LRZ("UnifiedExplorer.Menu.Paste");

            var itemRemove = ExplorerMenuItems.FindMenuItem(explorerItem, "Remove");
            itemRemove.Header = Vegas.LRZ("UnifiedExplorer.Menu.Remove");

            var itemExplorer = ExplorerMenuItems.FindMenuItem(explorerItem, "Explorer");
            itemExplorer.Header = Vegas.LRZ("UnifiedExplorer.Menu.Explorer");

            var itemProperties = ExplorerMenuItems.FindMenuItem(explorerItem, "Properties");
            itemProperties.Header = Vegas.LRZ("UnifiedExplorer.Menu.Properties");

            itemAddTimeline.IsEnabled = true;
            itemAddProject.IsEnabled = true;
            itemOpenProject.IsEnabled = ExplorerMenuItems.IsProjectFile(explorerItem);
            itemTrim.IsEnabled = true;
            itemRefresh.IsEnabled = true;
            itemRename.IsEnabled = explorerItem.IsRenamable;
            itemCut.IsEnabled = explorerItem.IsDeletable;
            itemCopy.IsEnabled = true;
            itemPaste.IsEnabled = false;
            itemRemove.IsEnabled = explorerItem.IsDeletable;
            itemPlay.IsEnabled = true;
            itemExplorer.IsEnabled = true;
            itemProperties.IsEnabled = true;

            ExplorerMenuItems.HideAllUnusedEntries(explorerItem);
        }

        /// <summary>
        /// Returns false when there is no ExplorerItem context or no menu item for the tag;
        /// otherwise it returns the item's IsEnabled after a fresh RefreshMenu. RefreshMenu assigns
        /// nothing for "Replay", so that result depends only on FindMenuItem and the item's own
        /// IsEnabled.
        /// </summary>
        public bool CanExecute(string tag)
        {
            var explorerItem = this.DataContext as ExplorerItem;
            if (explorerItem == null)
            {
                return false;
            }

            RefreshMenu();

            var menuItem = ExplorerMenuItems.FindMenuItem(explorerItem, tag);
            if (menuItem == null)
            {
                return false;
            }

            return menuItem.IsEnabled;
        }

		public void ExecuteCommand(string tagOrCommand)
		{
            var explorerItem = this.DataContext as ExplorerItem;
            if (explorerItem == null)
            {
                return;
            }

            // A disabled or unknown tag returns silently, so the default branch below runs only
            // for a tag that has an enabled menu item but no case here.
            if (!CanExecute(tagOrCommand))
            {
                return;
            }

            switch (tagOrCommand)
			{
				case "AddToTimeline":
                    {
                        // Run through the selected elements (for multi-selection with Ctrl key)
                        if (ExplorerUserControl.Windows.ExplorerContentView.SelectedItems.Count == 0)
                        {
                            // With nothing selected in the content view, only the right-clicked
                            // item is wrapped in a one-element list, so AddToTimeline always
                            // receives a collection. With two items selected, both are passed and
                            // the clicked item is not added separately.
                            var items = new System.Collections.Generic.List<ExplorerItem>();
                            items.Add(explorerItem);
                            ExplorerActions.AddToTimeline(items);
                        }
                        else
                        {
                            ExplorerActions.AddToTimeline(ExplorerUserControl.Windows.ExplorerContentView.SelectedItems);
                        }

                        break;
                    }
				case "AddToProject":
					{
                        if (ExplorerUserControl.Windows.ExplorerContentView.SelectedItems.Count == 0)
                        {
                            // Same one-item fallback as AddToTimeline when the content view has no
                            // selection.
                            var items = new System.Collections.Generic.List<ExplorerItem>();
                            items.Add(explorerItem);
                            ExplorerActions.AddToProject(items);
                        }
                        else
                        {
                            ExplorerActions.AddToProject(ExplorerUserControl.Windows.ExplorerContentView.SelectedItems);
                        }

                        break;
                    }
                case "OpenProject":
                    {
                        // It can only be executed for one file, so we simply take the current selected file
                        ExplorerActions.OpenProject(explorerItem);

                        break;
                    }
                // Only the TreeListView editor is shown here; the folder menu also sets
                // NameEditorVisibility.
                case "Rename":
                    {
                        // Make the editable control visible
                        explorerItem.NameEditorVisibilityLV = System.Windows.Visibility.Visible;   // Display the TreeListView folder TextBox

                        break;
                    }
                case "Remove":
                    {
                        // Delete files, then clear folders from memory
                        var action = new Action(() =>
                            {
                                ExplorerUserControl.Windows.Navigation.RefreshTreeView(null);
                            });

                        // Acts on the content view's selection rather than on the clicked item
                        // alone; the callback refreshes the tree view with a null argument when
                        // ExplorerActions invokes it.
                        ExplorerActions.DeleteFilesOrFolder(ExplorerUserControl.Windows.ExplorerContentView.SelectedItems, action, false);

                        break;
                    }
                case "Cut":
                    {
                        // Cut and Copy pass the content view's selection unchanged. The folder
                        // menu instead falls back to the clicked item when that item is not in the
                        // selection.
                        ExplorerActions.CutFilesOrFolder(ExplorerUserControl.Windows.ExplorerContentView.SelectedItems);

                        break;
                    }
                case "Copy":
                    {
                        ExplorerActions.CopyFilesOrFolder(ExplorerUserControl.Windows.ExplorerContentView.SelectedItems);

                        break;
                    }
                case "Paste":
                    {
                        // Paste into a folder
                        ExplorerItem source = null;
                        // The lambda captures the variable source, not its current null value, so
                        // when it runs it sees whatever PasteFilesOrFolder wrote to the out
                        // parameter. It then refreshes both that source and this item.
                        var action = new Action(() =>
                        {
                            ExplorerUserControl.Windows.Navigation.RefreshTreeView(source);
                            ExplorerUserControl.Windows.Navigation.RefreshTreeView(explorerItem);
                        });

                        ExplorerActions.PasteFilesOrFolder(explorerItem, out source, action);

                        break;
                    }
                case "Explorer":
                    {
                        // Open system based file browser
                        ExplorerActions.OpenInExplorer(explorerItem);

                        break;
                    }
                case "Trim":
                    {
                        // Open Trimmer with this file
                        ExplorerActions.OpenInTrimmer(explorerItem);

                        break;
                    }
                case "Replay":
                    {
                        // Open Replayer with this file
                        ExplorerActions.OpenInPlayer(explorerItem);

                        break;
                    }
                case "Properties":
                    {
                        // Open system based file properties dialog
                        ExplorerActions.OpenProperties(explorerItem);

                        break;
                    }
                case "Play":
                    {
                        ExplorerActions.PreviewStart(explorerItem);

                        break;
                    }
                case "Refresh":
                    {
                        ExplorerUserControl.Windows.Navigation.RefreshTreeView(null);

                        break;
                    }
				default:
					{
                        // Shows the item title and the tag in an OK dialog titled with the item,
                        // for example "clip.mp4 : Foo".
                        VegasUtilities.InformationDialog.ShowDialogOk(explorerItem.Title, $"{explorerItem.Title} : {tagOrCommand}");
						break;
					}
			}
		}

        // Event-Handler
        void ExplorerMenuItems_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Click events and routed command executions both go through this same MenuItems.Click
            // call.
            MenuItems.Click(sender, e);
        }

        // Event-Handler
        void MenuItem_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Command executions take the same path as plain clicks.
            MenuItems.Click(sender, e);
        }
    }
}
