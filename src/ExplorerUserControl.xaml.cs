/*
 * Hosts the explorer as a WPF control and publishes itself through the static properties of the
 * nested Windows class, so other parts can reach the shared views and the host. Construction
 * creates the menu and action handlers and initializes media info loading and enumeration work
 * before the XAML tree is built. Loading builds the navigation tree, then reads settings;
 * unloading saves them. Dispose releases the navigation view and shuts down media info loading.
 */
using System.Windows.Input;
using System.Windows;
using System.Windows.Controls;
using CalsaVel.Vegas;
using System;
using CalsaVel.MediaSoftware.FileExplorer;

namespace CalsaVel.Vegas.UnifiedExplorer
{
    /// <summary>
    /// Interaction logic for ExplorerUserControl.xaml
    /// </summary>
    public partial class ExplorerUserControl : UserControl, IDisposable
    {
        /// <summary>
        /// Assigned in Initialize before InitializeComponent, so it is already set before any
        /// XAML-wired click handler can run.
        /// </summary>
        public ExplorerMenuItems MenuItems { get; private set; }
        public ExplorerActionItems ActionItems { get; private set; }

        /// <summary>
        /// Each static property holds a single instance, so a second control overwrites the
        /// Explorer reference left by the first one.
        /// </summary>
        public class Windows
        {
            public static ExplorerContent ExplorerContentView { get; set; }
            public static ExplorerToolbar Toolbar { get; set; }
            public static ExplorerUserControl Explorer { get; set; }
            public static ExplorerNavigationView Navigation { get; set; }
            public enum ListViewStyle { List, Detail, Thumbnail };
            public static Vegas Vegas { get; set; }
        }
        public enum FileType { Folder, File, Drive };

        public ExplorerUserControl()
        {
            Initialize();
        }

        private void Initialize()
        {
            MenuItems = new ExplorerMenuItems(); 
            ActionItems = new ExplorerActionItems();

            MediaInfoLoader.Initialize();
            MediaSoftware.FileExplorer.EnumerationWork.Initialize();
            // Enumeration work is given this control's Dispatcher before the XAML tree is built.
            MediaSoftware.FileExplorer.EnumerationWork.UIDispatcher = this.Dispatcher;
            InitializeComponent();

            // Registered last, once the XAML tree exists.
            Windows.Explorer = this;
        }

        public ExplorerUserControl(Vegas vegas)
        {
            // Stored before Initialize runs; the parameterless constructor leaves any earlier
            // value in place.
            Windows.Vegas = vegas;
            Initialize();
            // Settings are reset after initialization, before the Loaded handler reads them.
            if (vegas.IsResetPrefs){
                ExplorerSettings.Reset();
            }
        }

        public void Dispose()
        {
            // Null-conditional, so Dispose still works when no navigation view was ever assigned.
            Windows.Navigation?.Dispose();
            MediaInfoLoader.Shutdown();
        }

        private void ExplorerUserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The tree is created before the settings are read.
            Navigation.CreateTreeView();
            ExplorerSettings.Read();
        }

        private void ExplorerUserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            ExplorerSettings.Save();
        }

        // Back button click event handlers
        private void BrowseBackExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            Navigation.History.BrowseBackExecuted();
        }

        private void BrowseBackCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // The history's answer decides whether the back command is enabled.
            e.CanExecute = Navigation.History.BrowseBackCanExecute();
        }

        // Forward button click event handlers
        private void BrowseForwardExecuted(object sender, ExecutedRoutedEventArgs e)
        {
           Navigation.History.BrowseForwardExecuted();
        }

        private void BrowseForwardCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = Navigation.History.BrowseForwardCanExecute();
        }

        // Menu Item click event handler
        private void ExplorerMenuItems_Click(object sender, RoutedEventArgs e)
        {
            MenuItems.Click(sender, e);
        }

        // More button click event handler
        private void MoreButton_Click(object sender, RoutedEventArgs e)
        {
            Windows.Navigation.MoreButton_Click(sender, e);
        }

        // Action Button click event handler
        private void ActionButton_Click(object sender, RoutedEventArgs e)
        {
            ActionItems.Click(sender, e);
        }

        private void MenuItem_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Routes commands to the same MenuItems.Click used by the menu click handler.
            MenuItems.Click(sender, e);
        }
    }
}
