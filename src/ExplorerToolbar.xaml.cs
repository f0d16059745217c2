/*
 * A code-behind for the explorer toolbar, registered in its constructor as
 * ExplorerUserControl.Windows.Toolbar. It builds a breadcrumb list of the folders above the
 * selected item and lets the user switch between those breadcrumbs and an editable location box.
 * It passes folder selections, typed paths and refresh requests to Navigation. It keeps the view
 * and sort menu checks in step with what it sends to ExplorerContentView.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static CalsaVel.Vegas.UnifiedExplorer.ExplorerUserControl.Windows;

namespace CalsaVel.Vegas.UnifiedExplorer
{
    public partial class ExplorerToolbar : UserControl
    {
        #region Recently Selected Folder.
        /// <summary>
        /// The list that bindings read, holding the selected item's folder chain from root to
        /// innermost folder; it is cleared and refilled in place, never replaced.
        /// </summary>
        public ObservableCollection<ExplorerItem> RecentFolderItems { get; private set; }
        /// <summary>
        /// A scratch list that UpdateRecentFolder fills; PreviousRecentFolderCanExecute also reads
        /// its count.
        /// </summary>
        LinkedList<ExplorerItem> FolderItems { get; set; }
        void InitRecentFolder()
        {
            RecentFolderItems = new ObservableCollection<ExplorerItem>();
            FolderItems = new LinkedList<ExplorerItem>();
        }

        /// <summary>
        /// Rebuilds the chain for a new selection. Example: a file clip.mp4 under Videos under C:\
        /// gives [C:\, Videos], because the file itself is not a folder.
        /// </summary>
        public void RefreshRecentFolder(ExplorerItem selectedItem)
        {
            FolderItems.Clear();
            RecentFolderItems.Clear();
            UpdateRecentFolder(selectedItem);
            foreach (var item in FolderItems)
            {
                RecentFolderItems.Add(item);
            }
        }

        /// <summary>
        /// Walks up to the root and prepends each folder with AddFirst, so the root ends up first.
        /// Non-folder items are skipped, but their parents are still visited.
        /// </summary>
        void UpdateRecentFolder(ExplorerItem selectedItem)
        {
            if (selectedItem == null)
                return;

            if (selectedItem.IsFolder)
                FolderItems.AddFirst(selectedItem);

            UpdateRecentFolder(selectedItem.Parent);
        }

        void RecentFolderItem_Click(object sender, RoutedEventArgs e)
        {
            // OriginalSource is the clicked submenu entry, whose DataContext is the ExplorerItem
            // it was generated for.
            var menuItem = e.OriginalSource as MenuItem;
            var item = menuItem.DataContext as ExplorerItem;
            Navigation.SelectExplorerItem(item);
        }

        private void LocationTextBox_TextChanged(object sender)
        {
            Navigation.NavigateToAsync(LocationTextBox.Text);
        }

        /// <summary>
        /// Leaving the box brings the breadcrumbs back. LostFocus, LostKeyboardFocus and Return
        /// each start a navigation to the typed text.
        /// </summary>
        private void LocationTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            BreadcrumbsItemsControl.Visibility = Visibility.Visible;
            LocationTextBox_TextChanged(sender);
        }

        private void LocationTextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            LocationTextBox_TextChanged(sender);
        }

        private void LocationTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Return:
                    LocationTextBox_TextChanged(sender);
                    // Marks Return as handled so no other handler processes the same key press.
                    e.Handled = true;
                    break;
                default:
                    break;
            }
        }

        private void PreviousRecentFolderCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Needs at least two folders in the chain, so the second-to-last entry read by
            // PreviousRecentFolderExecuted exists.
            e.CanExecute = FolderItems.Count > 1;
        }
        private void PreviousRecentFolderExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // The second-to-last entry is the folder above the innermost one. For [C:\,
                // Videos, Clips] this selects Videos.
                var previousFolder = RecentFolderItems.ElementAt(RecentFolderItems.Count - 2);
                Navigation.SelectExplorerItem(previousFolder);
            }
            catch (Exception)
            { }
            return;
        }

        private void DismissBorder_MouseEnter(object sender, MouseEventArgs e)
        {
            (sender as System.Windows.Shapes.Rectangle).Cursor = Cursors.IBeam;
        }

        private void DismissBorder_MouseLeave(object sender, MouseEventArgs e)
        {
            (sender as System.Windows.Shapes.Rectangle).Cursor = Cursors.Arrow;

        }

        /// <summary>
        /// Clicking the empty area of the breadcrumb bar swaps it for the location box, then
        /// focuses the box and selects all its text so typing replaces the path.
        /// </summary>
        private void DismissBorder_MouseUp(object sender, MouseButtonEventArgs e)
        {
            BreadcrumbsItemsControl.Visibility = Visibility.Collapsed;
            LocationTextBox.Visibility = Visibility.Visible;
            LocationTextBox.Focus();
            LocationTextBox.SelectAll();
         
        }

        private void BreadcrumbsScrollViewer_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            ((ScrollViewer)sender).ScrollToHorizontalOffset(((ScrollViewer)sender).HorizontalOffset - e.Delta);
        }
        private void BreadcrumbsButton_Click(object sender, RoutedEventArgs e)
        {
            var item = (sender as Button).DataContext as ExplorerItem;
            Navigation.SelectExplorerItem(item);
        }
        #endregion
        void InitToolTip()
        {
            // Each tooltip is looked up by key through Vegas.LRZ.
            BrowseBack.ToolTip = Vegas.LRZ("UnifiedExplorer.Navigation.ToolTip.BrowseBack");
            BrowseForward.ToolTip = Vegas.LRZ("UnifiedExplorer.Navigation.ToolTip.BrowseForward");
            PreviousPage.ToolTip = Vegas.LRZ("UnifiedExplorer.Navigation.ToolTip.PreviousPage");
            Refresh.ToolTip = Vegas.LRZ("UnifiedExplorer.Navigation.ToolTip.Refresh");
            AutoPlay.ToolTip = Vegas.LRZ("UnifiedExplorer.Navigation.ToolTip.AutoPlay");
            MenuView.ToolTip = Vegas.LRZ("UnifiedExplorer.Navigation.ToolTip.View");
        }


        public ExplorerToolbar()
        {
            // Runs before InitializeComponent so both recent-folder lists exist before the markup
            // and command handlers first touch them.
            InitRecentFolder();

            InitializeComponent();
            InitToolTip();
            // Setting DataContext to the control itself lets the markup bind to RecentFolderItems.
            DataContext = this;

            ExplorerUserControl.Windows.Toolbar = this;
        }

        #region Sort Menu.

        /// <summary>
        /// Checks the sort field whose Tag matches sortBy and unchecks the other fields, leaving
        /// SortShowMore and the two direction items alone. If no field matches, the field checks
        /// are left unchanged. A direction that matches neither tag also leaves the direction
        /// checks as they are.
        /// </summary>
        public void UpdateViewMenu(string sortBy, string sortDirection)
        {
            var items = SortBy.Items.OfType<MenuItem>().ToList();
            var selectedItem = items.FirstOrDefault(item => item.Tag?.ToString() == sortBy);
            if (selectedItem != null)
            {
                items.Where(item => item != SortShowMore && item != Ascending && item != Descending).ToList()
                     .ForEach(item => item.IsChecked = false);
                selectedItem.IsChecked = true;
            }

            if (Ascending.Tag.ToString() == sortDirection)
            {
                Ascending.IsChecked = true;
                Descending.IsChecked = false;
            }
            else if (Descending.Tag.ToString() == sortDirection)
            {
                Ascending.IsChecked = false;
                Descending.IsChecked = true;
            }
        }

        void ListViewMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Updates the menu checks first, then tells the content view to change its layout; the
            // same pattern applies to the other two views.
            SwitchView(ListViewStyle.List);
            ExplorerContentView.SwitchView(ListViewStyle.List);
        }
        void DetailsViewMenuItem_Click(object sender, RoutedEventArgs e)
        {
            SwitchView(ListViewStyle.Detail);
            ExplorerContentView.SwitchView(ListViewStyle.Detail);
        }

        void ThumbViewMenuItem_Click(object sender, RoutedEventArgs e)
        {
            SwitchView(ListViewStyle.Thumbnail);
            ExplorerContentView.SwitchView(ListViewStyle.Thumbnail);
        }

        /// <summary>
        /// Leaves exactly one view item checked for the three known styles. Any other style changes
        /// nothing.
        /// </summary>
        public void SwitchView(ListViewStyle view)
        {
            if (view == ListViewStyle.List)
            {
                ListViewMenuItem.IsChecked = true;
                DetailsViewMenuItem.IsChecked = false;
                ThumbViewMenuItem.IsChecked = false;
            }
            if (view == ListViewStyle.Detail)
            {
                ListViewMenuItem.IsChecked = false;
                DetailsViewMenuItem.IsChecked = true;
                ThumbViewMenuItem.IsChecked = false;
            }
            if (view == ListViewStyle.Thumbnail)
            {
                ListViewMenuItem.IsChecked = false;
                DetailsViewMenuItem.IsChecked = false;
                ThumbViewMenuItem.IsChecked = true;
            }
        }
        void RefreshView_Click(object sender, RoutedEventArgs e)
        {
            Navigation.RefreshTreeView(null);
        }

        void NotifySortBy(string sortBy, string sortDirection)
        {
            ExplorerContentView.SortBy(sortBy, sortDirection);
        }

        private void RadioMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Serves both the field items and the Ascending and Descending items, telling them
            // apart by Tag.
            if (sender is MenuItem menuItem)
            {
                string sortBy = menuItem.Tag.ToString();
                // For a field click, the direction is taken from whichever direction item is
                // checked right now.
                string sortDirection = Ascending.IsChecked? Ascending.Tag.ToString() : Descending.Tag.ToString();

                var items = SortBy.Items.OfType<MenuItem>()
                     .Where(item => item != SortShowMore && item != Ascending && item != Descending && item.Tag != null).ToList();

                switch (menuItem.Tag)
                {
                    case "Ascending":
                    case "Descending":
                        // For a direction click, the field is taken from the currently checked
                        // field item; if none is checked, sortBy becomes null. Example: clicking
                        // Descending while Name is checked yields ("Name", "Descending").
                        sortBy = items.FirstOrDefault(item => item.IsChecked)?.Tag.ToString();
                        sortDirection = menuItem.Tag.ToString();
                        break;
                }

                // The menu is brought into line first, then the content view is asked to sort with
                // the same pair.
                UpdateViewMenu(sortBy, sortDirection);
                NotifySortBy(sortBy, sortDirection);
            }
        }
        #endregion
    }
}
