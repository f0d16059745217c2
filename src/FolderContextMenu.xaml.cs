/*
 * Drives the right-click menu for a folder entry, which can be opened from the folder tree or from
 * the content list. SetupMenu stores the ExplorerItem as DataContext. RefreshMenu labels each menu
 * item and enables it from the folder's flags, from the Favorites store and from
 * ExplorerActions.CanPaste. ExecuteCommand rechecks the tag through CanExecute, which reruns
 * RefreshMenu, then runs the matching ExplorerActions, Favorites or navigation call. Cut, Copy and
 * Remove act on the list selection or on the clicked folder alone, depending on whether that
 * folder is in the selection.
 */
using System;
using System.IO;
using System.Windows.Controls;
using System.Windows.Input;
using CalsaVel.MediaSoftware.FileExplorer;
using CalsaVel.Vegas.VegasUtilities;

namespace CalsaVel.Vegas.UnifiedExplorer
{
	/// <summary>
	/// Interaktionslogik für FolderContextMenu.xaml
	/// </summary>
	public partial class FolderContextMenu : ContextMenu, IExplorerItemMenu
	{
        /// <summary>
        /// Assigned only in the constructor, so both event handlers forward to the same instance.
        /// </summary>
        public ExplorerMenuItems MenuItems { get; private set; }

        public FolderContextMenu()
		{
			// Add the interaction code
			MenuItems = new ExplorerMenuItems();

			// Load the markup from xaml
			InitializeComponent();
		}

        /// <summary>
        /// Same contract as the file menu: DataContext must be set before RefreshMenu, which reads
        /// it back. A context that is not an ExplorerItem leaves the items unchanged.
        /// </summary>
        public void SetupMenu(ExplorerItem context)
        {
            this.DataContext = context;    // Set DataContext for the inner controls to work properly
            RefreshMenu();
        }

        /// <summary>
        /// Reads favorites, CanCreate, IsRenamable, IsDeletable and CanPaste on every call, so each
        /// CanExecute sees current values. Each looked-up tag is used without a null check and must
        /// resolve for this menu. "Properties" is not looked up here.
        /// </summary>
        private void RefreshMenu()
        {
            var explorerItem = this.DataContext as ExplorerItem;
            if (explorerItem == null)
            {
                return;
            }

            var itemCreate = ExplorerMenuItems.FindMenuItem(explorerItem, "Create");
            itemCreate.Header = Vegas.LRZ("UnifiedExplorer.Menu.Create");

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

            var itemAddFavorite = ExplorerMenuItems.FindMenuItem(explorerItem, "AddToFavorites");
            itemAddFavorite.Header = Vegas.LRZ("UnifiedExplorer.Menu.AddToFavorites");

            var itemDeleteFavorite = ExplorerMenuItems.FindMenuItem(explorerItem, "RemoveFromFavorites");
            itemDeleteFavorite.Header = Vegas.LRZ("UnifiedExplorer.Menu.RemoveFromFavorites");

            // Exactly one of the two favorites entries is enabled. A favorite location enables
            // only removal, and any other location enables only adding.
            itemDeleteFavorite.IsEnabled = Favorites.Instance.IsFavorite(explorerItem.Location);
            itemAddFavorite.IsEnabled = !Favorites.Instance.IsFavorite(explorerItem.Location);
            itemRefresh.IsEnabled = true;
            itemCreate.IsEnabled = explorerItem.CanCreate;
            itemRename.IsEnabled = explorerItem.IsRenamable;
            itemCut.IsEnabled = explorerItem.IsDeletable;
            itemCopy.IsEnabled = true;
            itemPaste.IsEnabled = ExplorerActions.CanPaste;
            itemRemove.IsEnabled = explorerItem.IsDeletable;
            itemExplorer.IsEnabled = true;

            ExplorerMenuItems.HideAllUnusedEntries(explorerItem);
        }

        /// <summary>
        /// Returns false without an ExplorerItem context or without a menu item for the tag;
        /// otherwise it returns that item's IsEnabled after a refresh. "Properties" gets no state
        /// from RefreshMenu, so its result depends on FindMenuItem and the item's own IsEnabled.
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

            // A disabled or unknown tag returns silently. The default branch below runs only for
            // an enabled tag that has no case.
            if (!CanExecute(tagOrCommand))
            {
                return;
            }

            switch (tagOrCommand)
			{
                case "Rename":
                    {
                        // Make the editable control visible
                        explorerItem.NameEditorVisibility = System.Windows.Visibility.Visible;   // Display the folder TextBox
                        explorerItem.NameEditorVisibilityLV = System.Windows.Visibility.Visible;   // Display the TreeListView folder TextBox

                        break;
                    }
                case "Cut":
                    {
                        // Gather selected items in the list
                        var selection = new System.Collections.Generic.List<ExplorerItem>(ExplorerUserControl.Windows.ExplorerContentView.SelectedItems);

                        // When called from FolderTreeView, then the selected list is not aware of this item
                        // In that case we clear the selection and cut only the menu-item
                        bool usedFromTreeView = !selection.Contains(explorerItem);
                        // The selection is copied into a new list, so clearing it here does not
                        // change the view's SelectedItems. For example, with A and B selected in
                        // the list, right-clicking A cuts both A and B, while right-clicking
                        // folder C in the tree cuts only C.
                        if (usedFromTreeView)
                        {
                            selection.Clear();
                            selection.Add(explorerItem);
                        }

                        // Cut inner folder
                        ExplorerActions.CutFilesOrFolder(selection);

                        break;
                    }
                case "Copy":
                    {
                        // Gather selected items in the list
                        var selection = new System.Collections.Generic.List<ExplorerItem>(ExplorerUserControl.Windows.ExplorerContentView.SelectedItems);

                        // When called from FolderTreeView, then the selected list is not aware of this item
                        // In that case we clear the selection and copy only the menu-item
                        bool usedFromTreeView = !selection.Contains(explorerItem);
                        // Same rule as Cut: copy only the clicked folder when it is not in the
                        // list selection.
                        if (usedFromTreeView)
                        {
                            selection.Clear();
                            selection.Add(explorerItem);
                        }

                        // Copy inner folder
                        ExplorerActions.CopyFilesOrFolder(selection);

                        break;
                    }
                case "Paste":
                    {
                        // Paste into a folder
                        ExplorerItem source = null;
                        // The lambda captures source as a variable, so it refreshes whatever item
                        // PasteFilesOrFolder returned through the out parameter, and then
                        // refreshes this folder.
                        var action = new Action(() =>
                            {
                                ExplorerUserControl.Windows.Navigation.RefreshTreeView(source);
                                ExplorerUserControl.Windows.Navigation.RefreshTreeView(explorerItem);
                            });

                        ExplorerActions.PasteFilesOrFolder(explorerItem, out source, action);

                        break;
                    }
                case "Create":
                    {
                        // Create a new folder
                        var name = Vegas.LRZ("New Folder");
                        // Runs when ExplorerActions.Create invokes it. It reloads the folder's
                        // children, finds one whose Title equals the name just used, and turns on
                        // both name editors for it so it can be renamed. If the folder has no
                        // children after the refresh, or no title matches, nothing enters edit
                        // mode.
                        var action = new Action(() =>
                            {
                                explorerItem.Refresh();

                                // Have the TreeViewItem expanded and created to get the name edited
                                if (explorerItem.Items.Count > 0)
                                {
                                    var item = ExplorerNavigation.FindExplorerItem(explorerItem, element => element.Title == name, true);
                                    if (item != null)
                                    {
                                        item.NameEditorVisibility = System.Windows.Visibility.Visible;
                                        item.NameEditorVisibilityLV = System.Windows.Visibility.Visible;
                                    }
                                }
                            });
                        // The same name value is passed to Create and matched in the callback, so
                        // the lookup only works while both use this variable.
                        ExplorerActions.Create(explorerItem, name, action);

                        break;
                    }
                case "Properties":
                    {
                        // Open system based file properties dialog
                        ExplorerActions.OpenProperties(explorerItem);

                        break;
                    }
                case "Explorer":
                    {
                        // Open system based file browser
                        ExplorerActions.OpenInExplorer(explorerItem);

                        break;
                    }
                case "AddToFavorites":
                    {
                        // Rechecks membership before adding, and refreshes the favorites view only
                        // on the branch that adds.
                        if (!Favorites.Instance.IsFavorite(explorerItem.Location))
                        {
                            Favorites.Instance.AddUnique(explorerItem.Title, explorerItem.Location);
                            ExplorerUserControl.Windows.Navigation.RefreshFavorites();
                        }

                        break;
                    }
                case "RemoveFromFavorites":
                    {
                        // Mirrors adding: it deletes by Location and refreshes only when the
                        // location was a favorite.
                        if (Favorites.Instance.IsFavorite(explorerItem.Location))
                        {
                            Favorites.Instance.DeleteByPath(explorerItem.Location);
                            ExplorerUserControl.Windows.Navigation.RefreshFavorites();
                        }

                        break;
                    }
                case "Remove":
					{
                        // Gather selected items in the list
                        var selection = new System.Collections.Generic.List<ExplorerItem>(ExplorerUserControl.Windows.ExplorerContentView.SelectedItems);

                        // When called from FolderTreeView, then the selected list is not aware of this item
                        // In that case we clear the selection and remove only the menu-item
                        bool usedFromTreeView = !selection.Contains(explorerItem);
                        // Same selection rule as Cut and Copy. The callback below also captures
                        // usedFromTreeView.
                        if (usedFromTreeView)
                        {
                            selection.Clear();
                            selection.Add(explorerItem);
                        }

                        // Delete files, then clear folders from memory
                        var action = new Action(() =>
                            {
                                // After deletion the folder is collapsed and deselected. The tree
                                // is refreshed from the folder's parent when the command came from
                                // the tree, and with null otherwise.
                                explorerItem.IsExpanded = false;
                                explorerItem.IsSelected = false;
                                ExplorerUserControl.Windows.Navigation.RefreshTreeView(usedFromTreeView ? explorerItem.Parent : null);
                            });

                        ExplorerActions.DeleteFilesOrFolder(selection, action, false);

						break;
					}
                case "Refresh":
                    {
                        // The file menu refreshes with null; this one refreshes the tree at the
                        // clicked folder.
                        ExplorerUserControl.Windows.Navigation.RefreshTreeView(explorerItem);

                        break;
                    }
				default:
					{
                        // Shows, for example, "Music : Foo" for an enabled tag that has no case
                        // above.
                        VegasUtilities.InformationDialog.ShowDialogOk(explorerItem.Title, $"{explorerItem.Title} : {tagOrCommand}");
						break;
					}
            }
		}

        // Event-Handler
        void ExplorerMenuItems_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Click events and routed command executions share this MenuItems.Click path.
            MenuItems.Click(sender, e);
        }

        // Event-Handler
        void MenuItem_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            MenuItems.Click(sender, e);
        }
    }
}
