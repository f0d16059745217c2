using System.Windows;

namespace CalsaVel.Vegas.UnifiedExplorer
{
    /// <summary>
    /// The action buttons of an item: the button's Tag runs as a command of the item's menu.
    /// </summary>
    public class ExplorerActionItems
    {
        public void Click(object sender, RoutedEventArgs e)
        {
            if (sender is FrameworkElement button && button.DataContext is ExplorerItem item && item.Menu is IExplorerItemMenu menu)
            {
                menu.SetupMenu(item);
                menu.ExecuteCommand(button.Tag.ToString());
                e.Handled = true;
            }
        }
    }
}
