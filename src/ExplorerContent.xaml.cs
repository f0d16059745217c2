/*
 * Lists the children of the folder set as CurrentItem: its child items, then its file items with a
 * listed extension, ordered by a custom comparer on the list's default view. Changes to that
 * folder's children rebuild the list, and changes to an item's sorted field re-sort it. Each of
 * the two is gathered into one dispatcher call by a pending flag. The handlers below cover view
 * styles, selection, navigation, row buttons, menus and renaming, and a converter formats sizes
 * for the list's bindings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using WpfToolkit.Controls;
using static CalsaVel.Vegas.UnifiedExplorer.ExplorerUserControl.Windows;

namespace CalsaVel.Vegas.UnifiedExplorer
{
    /// <summary>
    /// The content of the folder selected in the tree: its folders, then its media files.
    /// </summary>
    public partial class ExplorerContent : UserControl
    {
        /// <summary>
        /// The toolbar's sort tags and the ExplorerItem property each sorts by. The other tags keep
        /// the order.
        /// </summary>
        private static readonly Dictionary<string, string> S_SortProperties = new Dictionary<string, string>
        {
            { "Name", nameof(ExplorerItem.Title) }, { "Title", nameof(ExplorerItem.Title) },
            { "DateModified", nameof(ExplorerItem.Date) }, { "Type", nameof(ExplorerItem.Type) },
            { "Size", nameof(ExplorerItem.FileSize) }, { "Duration", nameof(ExplorerItem.Duration) },
            { "Format", nameof(ExplorerItem.FileFormat) }, { "Resolution", nameof(ExplorerItem.PixelCount) },
            { "FrameRate", nameof(ExplorerItem.FrameRate) }, { "BitRate", nameof(ExplorerItem.BitRate) },
            { "Channels", nameof(ExplorerItem.AudioChannels) }, { "SampleRate", nameof(ExplorerItem.AudioSampleRate) },
            { "BitDepth", nameof(ExplorerItem.BitDepth) }, { "Codec", nameof(ExplorerItem.VideoFormat) },
        };

        private ExplorerItem m_currentItem;
        /// <summary>
        /// True from queuing a fill until it runs, so further changes in between add no second
        /// fill.
        /// </summary>
        private bool m_fillPending;
        /// <summary>
        /// Null when the sort tag has no entry in the table, and ApplySort then removes the custom
        /// sort.
        /// </summary>
        private PropertyInfo m_sortProperty;
        private bool m_sortDescending;
        private bool m_sortPending;

        public ExplorerContent()
        {
            InitializeComponent();
            SwitchView(ListViewStyle.Detail);
            // The toolbar may be unset while this control is built, so it is told the start state
            // only when present.
            Toolbar?.SwitchView(ListViewStyle.Detail);
            // No list is set yet, so this only stores Name ascending, and the first Fill applies
            // it.
            SortBy("Name", "Ascending");
            Toolbar?.UpdateViewMenu("Name", "Ascending");

            ExplorerUserControl.Windows.ExplorerContentView = this;
        }

        /// <summary>
        /// The lower-case extensions, dot included, of the files shown: media, projects and shortcuts.
        /// </summary>
        public HashSet<string> FileExtensions { get; } = new HashSet<string>
        {
            ".mp4", ".m4v", ".mov", ".avi", ".wmv", ".mkv", ".mpg", ".mpeg", ".mts", ".m2ts", ".mxf", ".webm", ".flv", ".3gp",
            ".mp3", ".wav", ".aac", ".m4a", ".wma", ".flac", ".ogg", ".aif", ".aiff",
            ".jpg", ".jpeg", ".png", ".bmp", ".gif", ".tif", ".tiff",
            ".veg", ".lnk", ".zip",
        };

        /// <summary>
        /// Kept equal to the list's selection.
        /// </summary>
        public List<ExplorerItem> SelectedItems { get; } = new List<ExplorerItem>();

        /// <summary>
        /// The folder selected in the tree.
        /// </summary>
        public ExplorerItem CurrentItem
        {
            get { return m_currentItem; }
            set
            {
                // Detaches from the previous folder first, so its later changes no longer refill
                // this list, and drops the thumbnail work still queued for its children, which
                // leave the view.
                if (m_currentItem != null)
                {
                    m_currentItem.ChildEnumerationCompleted -= ScheduleFill;
                    m_currentItem.Items.CollectionChanged -= ScheduleFill;
                    m_currentItem.FileItems.CollectionChanged -= ScheduleFill;
                    foreach (ExplorerItem item in m_currentItem.Items.Concat(m_currentItem.FileItems))
                        item.ClearPendingThumbnailJobs();
                }

                m_currentItem = value;
                if (m_currentItem != null)
                {
                    m_currentItem.ChildEnumerationCompleted += ScheduleFill;
                    m_currentItem.Items.CollectionChanged += ScheduleFill;
                    m_currentItem.FileItems.CollectionChanged += ScheduleFill;
                    m_currentItem.RaiseContentMediaInfoPriority();
                }
                // Fills at once rather than queued, so the list shows the new folder, or nothing
                // for null, when the setter returns.
                Fill();
            }
        }

        /// <summary>
        /// Fills the list once after a run of changes, such as the children one enumeration adds.
        /// </summary>
        private void ScheduleFill(object sender, EventArgs e)
        {
            // Example: an enumeration that adds 40 children raises 40 CollectionChanged events.
            // The first queues one dispatcher call, the other 39 return here, and the list is
            // filled once.
            if (m_fillPending)
                return;

            m_fillPending = true;
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // Cleared before Fill so that a change raised during or after it schedules a new
                // fill rather than being lost.
                m_fillPending = false;
                Fill();
            }));
        }

        /// <summary>
        /// Unsubscribes the items of the list being replaced first, so items left out stop
        /// re-sorting this view and items shown again are not subscribed twice.
        /// </summary>
        private void Fill()
        {
            (ContentListView.ItemsSource as List<ExplorerItem>)?.ForEach(item => item.PropertyChanged -= Item_PropertyChanged);
            // Child items are kept as they are. A file item must have a listed extension, compared
            // in lower case, so "Clip.MP4" passes, and a null Location gives an empty extension
            // and is left out. A null CurrentItem gives a null list.
            var items = m_currentItem?.Items
                .Concat(m_currentItem.FileItems.Where(item => FileExtensions.Contains(Path.GetExtension(item.Location ?? string.Empty).ToLower())))
                .ToList();
            items?.ForEach(item => item.PropertyChanged += Item_PropertyChanged);
            // A new list gets a new default collection view, so the sort is applied again right
            // after.
            ContentListView.ItemsSource = items;
            ApplySort();
        }

        /// <summary>
        /// Sorts again, once on the UI thread, when an item's value of the sort field changes, such as
        /// the media details that arrive on the loader's thread.
        /// </summary>
        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // With no sort field set, any named change differs from null and is ignored.
            if (e.PropertyName != m_sortProperty?.Name || m_sortPending)
                return;

            m_sortPending = true;
            Dispatcher.BeginInvoke(new Action(() =>
            {
                m_sortPending = false;
                ApplySort();
            }));
        }

        public void SwitchView(ListViewStyle view)
        {
            // Only Detail uses a view, the DetailView resource, and the other styles set it to
            // null so the panel and template below take effect. Horizontal scrolling is off
            // outside Detail, so the panel gets the visible width to wrap in.
            ContentListView.View = view == ListViewStyle.Detail ? (ViewBase)Resources["DetailView"] : null;
            ScrollViewer.SetHorizontalScrollBarVisibility(ContentListView, view == ListViewStyle.Detail ? ScrollBarVisibility.Auto : ScrollBarVisibility.Disabled);
            switch (view)
            {
                case ListViewStyle.List:
                    // The List panel gets a size provider holding a GDI+ font of the control's
                    // family and size, in pixels to match WPF's device-independent font size.
                    var panel = new FrameworkElementFactory(typeof(ItemSizeWrapPanel));
                    var font = new System.Drawing.Font(FontFamily.Source, (float)FontSize, System.Drawing.GraphicsUnit.Pixel);
                    panel.SetValue(ItemSizeWrapPanel.ItemSizeProviderProperty, new ListViewItemSizeProvider(font));
                    ContentListView.ItemsPanel = new ItemsPanelTemplate(panel);
                    ContentListView.ItemTemplate = (DataTemplate)Resources["ListItemTemplate"];
                    break;
                case ListViewStyle.Detail:
                    // Clearing the local values undoes a List or Thumbnail panel and template, so
                    // the ListView's own defaults render the DetailView rows.
                    ContentListView.ClearValue(ItemsControl.ItemsPanelProperty);
                    ContentListView.ClearValue(ItemsControl.ItemTemplateProperty);
                    break;
                case ListViewStyle.Thumbnail:
                    ContentListView.ItemsPanel = (ItemsPanelTemplate)Resources["ThumbnailPanel"];
                    ContentListView.ItemTemplate = (DataTemplate)Resources["ThumbnailItemTemplate"];
                    break;
            }
        }

        /// <summary>
        /// Sorts by the field of a toolbar tag, folders staying before files. A null sortBy keeps the
        /// current field.
        /// </summary>
        public void SortBy(string sortBy, string sortDirection)
        {
            if (sortBy != null)
                m_sortProperty = S_SortProperties.TryGetValue(sortBy, out string property) ? typeof(ExplorerItem).GetProperty(property) : null;
            // Any direction other than exactly "Descending", null included, sorts ascending.
            m_sortDescending = sortDirection == "Descending";
            ApplySort();
        }

        private void ApplySort()
        {
            if (ContentListView.ItemsSource != null)
            {
                // Fill sets ItemsSource to a List, whose default view is a ListCollectionView.
                // Setting CustomSort re-sorts at once, and null restores the list's own order.
                var view = (ListCollectionView)CollectionViewSource.GetDefaultView(ContentListView.ItemsSource);
                view.CustomSort = m_sortProperty == null ? null : new ContentComparer(m_sortProperty, m_sortDescending);
            }
        }

        private class ContentComparer : IComparer
        {
            private static readonly TreeNodeComparer S_TitleComparer = new TreeNodeComparer();
            private readonly PropertyInfo m_property;
            private readonly bool m_descending;

            public ContentComparer(PropertyInfo property, bool descending)
            {
                m_property = property;
                m_descending = descending;
            }

            public int Compare(object x, object y)
            {
                var lhs = (ExplorerItem)x;
                var rhs = (ExplorerItem)y;
                // Example: a folder against a file returns -1 before any field is read, and this
                // result is not negated, so folders stay on top when sorting descending.
                if (lhs.IsFile != rhs.IsFile)
                    return lhs.IsFile ? 1 : -1;

                // Titles go through TreeNodeComparer. Other fields use Comparer.Default, where a
                // null value sorts before any value, so such an item comes first ascending and
                // last descending.
                int result = m_property.Name == nameof(ExplorerItem.Title)
                    ? S_TitleComparer.Compare(lhs, rhs)
                    : Comparer.Default.Compare(m_property.GetValue(lhs), m_property.GetValue(rhs));
                return m_descending ? -result : result;
            }
        }

        private void ContentListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SelectedItems.Clear();
            SelectedItems.AddRange(ContentListView.SelectedItems.Cast<ExplorerItem>());

            // A preview starts only for exactly one selected file, so selecting a folder or
            // several items plays nothing.
            if (Toolbar.AutoPlay.IsChecked == true && SelectedItems.Count == 1 && SelectedItems[0].IsFile)
                ExplorerActions.PreviewStart(SelectedItems[0]);
        }

        private void ContentListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The clicked element inherits the row's item as DataContext, so a double-click
            // anywhere on a folder row hands that folder to the tree navigation.
            if ((e.OriginalSource as FrameworkElement)?.DataContext is ExplorerItem item && item.IsFolder)
                ExplorerNavigation.ExpandAndSelectItem(item);
        }

        /// <summary>
        /// A press on a row's button selects the row first, when it is not selected already, so the
        /// button acts on its own row.
        /// </summary>
        private void Item_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var row = (ListViewItem)sender;
            // Walks up from the clicked element to the row: by visual parent for visuals, and by
            // logical parent for content elements such as text runs.
            for (var element = e.OriginalSource as DependencyObject; element != null && element != row; element = element is Visual ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element))
            {
                if (element is ButtonBase)
                {
                    // A row already selected is left alone, so a multi-selection that includes it
                    // survives; otherwise the selection becomes this row.
                    if (!row.IsSelected)
                        ContentListView.SelectedItem = row.DataContext;
                    return;
                }
            }
        }

        private void Item_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            var item = (sender as FrameworkElement).DataContext as ExplorerItem;
            if (item?.Menu is IExplorerItemMenu menu)
                menu.SetupMenu(item);
        }

        /// <summary>
        /// Hides the list's name editor and renames the item to its text.
        /// </summary>
        private void NameEditor_Refresh(object sender)
        {
            if ((sender as TextBox)?.DataContext is ExplorerItem item)
            {
                item.NameEditorVisibilityLV = Visibility.Collapsed;
                item.Title = ((TextBox)sender).Text;
            }
        }

        private void NameEditor_LostFocus(object sender, RoutedEventArgs e)
        {
            NameEditor_Refresh(sender);
        }

        /// <summary>
        /// Enter renames; Escape puts the title back first, so the edit is cancelled.
        /// </summary>
        private void NameEditor_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape && (sender as TextBox)?.DataContext is ExplorerItem item)
                ((TextBox)sender).Text = item.Title;
            if (e.Key == Key.Enter || e.Key == Key.Escape)
            {
                NameEditor_Refresh(sender);
                e.Handled = true;
            }
        }
    }

    /// <summary>
    /// A size as its number of bytes; nothing for a negative size, which folders and drives have.
    /// </summary>
    public class FileSizeConverter : IValueConverter
    {
        public static FileSizeConverter Instance { get; } = new FileSizeConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Example: a long 1536 shows as "1536", in plain digits. A value of -1, or a value
            // that is not a long, shows nothing.
            return value is long size && size >= 0 ? size.ToString(culture) : string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
