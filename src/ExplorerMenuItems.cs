/*
 * Static helpers find and tidy the context menu held by an ExplorerItem. FindMenuItem looks an
 * entry up by Tag, and HideAllUnusedEntries collapses disabled entries and then calls
 * UpdateSeparators so the remaining separators stay well placed. The instance handlers
 * MoreButton_Click and Click choose the target item from whichever view has keyboard focus. They
 * then let a menu that implements IExplorerItemMenu prepare itself for that item, and finally
 * either open the menu or run the command named by the tag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace CalsaVel.Vegas.UnifiedExplorer
{
  public class ExplorerMenuItems
  {
    /// <summary>
    /// Searches only the top-level entries and their direct children, so deeper submenus are never
    /// reached, and returns null when nothing matches. Tags are compared through ToString, so any
    /// entry checked with a null Tag throws before the search can finish.
    /// </summary>
    public static MenuItem FindMenuItem(ExplorerItem explorerItem, string tag)
    {
      foreach (var menuItem in explorerItem.Menu.Items.OfType<MenuItem>())
      {
        if (menuItem.Tag.ToString() == tag)
          return menuItem;
        if (menuItem.HasItems)
        {
          var subMenuItem = menuItem.Items.OfType<MenuItem>().FirstOrDefault(i => i.Tag.ToString() == tag);
          if (subMenuItem != null)
            return subMenuItem;
        }
      }

      return null;
    }

    public static void HideAllUnusedEntries(ExplorerItem explorerItem)
    {
      foreach (var menuItem in explorerItem.Menu.Items.OfType<MenuItem>())
      {
        // Only MenuItem entries are switched here. Separators keep their current visibility until
        // UpdateSeparators decides it.
        menuItem.Visibility = menuItem.IsEnabled == true ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
      }
      UpdateSeparators(explorerItem);
    }

    /// <summary>
    /// Runs three passes over the menu: re-show all separators, collapse leading and repeated
    /// separators, then collapse a trailing one.
    /// </summary>
    private static void UpdateSeparators(ExplorerItem explorerItem)
    {
      // Every separator is made visible again first, so a separator collapsed on an earlier call
      // can reappear when the entries around it come back.
      List<Separator> collapsed = explorerItem.Menu.Items.OfType<Separator>().Where(item => item.Visibility == System.Windows.Visibility.Collapsed).ToList();
      foreach (Separator separator in collapsed)
      {
        separator.Visibility = System.Windows.Visibility.Visible;
      }

      List<System.Windows.UIElement> visibleItems = explorerItem.Menu.Items.OfType<System.Windows.UIElement>().Where(item => item.Visibility == System.Windows.Visibility.Visible).ToList();
      if (visibleItems.Any() == false)
        return;
      // Starting with wasSep true collapses a separator at the very top. For example, visible
      // [Sep, A, Sep, Sep, B] becomes [A, Sep, B]. The snapshot list keeps collapsed items in the
      // walk, so wasSep still follows each item's type.
      bool wasSep = true;
      foreach (var item in visibleItems)
      {
        if (item is Separator && wasSep)
          item.Visibility = System.Windows.Visibility.Collapsed;
        wasSep = item is Separator;
      }

      // The list is queried again because the previous pass changed visibility. At this point only
      // a trailing separator can remain, as in [A, Sep], which leaves [A].
      visibleItems = explorerItem.Menu.Items.OfType<System.Windows.UIElement>().Where(item => item.Visibility == System.Windows.Visibility.Visible).ToList();
      if (visibleItems.Any() == false)
        return;
      if (visibleItems.First() is Separator)
        visibleItems.First().Visibility = System.Windows.Visibility.Collapsed;
      if (visibleItems.Last() is Separator)
        visibleItems.Last().Visibility = System.Windows.Visibility.Collapsed;
    }

    /// <summary>
    /// Matches ".veg" anywhere in Location, not only at the end, and ignores case under the current
    /// culture.
    /// </summary>
    public static bool IsProjectFile(ExplorerItem item)
    {
      if (item.Location.LastIndexOf(".veg", StringComparison.CurrentCultureIgnoreCase) != -1)
        return true;
      return false;
    }

    public void MoreButton_Click(object sender, System.Windows.RoutedEventArgs e)
    {
      ExplorerItem? explorerItem = null;

      // In the content view, a Button sender is the per-item button: its DataContext supplies the
      // item and the button becomes the menu's placement target. Any other sender takes the first
      // selected item, or the current item if none is selected.
      if (ExplorerUserControl.Windows.ExplorerContentView.IsKeyboardFocusWithin)
      {
        if (sender is Button button)
        {
          explorerItem = button.DataContext as ExplorerItem;
          explorerItem!.Menu.PlacementTarget = button;
        }
        else
        {
          explorerItem = ExplorerUserControl.Windows.ExplorerContentView.SelectedItems.FirstOrDefault();
          if (explorerItem == null)
            explorerItem = ExplorerUserControl.Windows.ExplorerContentView.CurrentItem;
          explorerItem!.Menu.DataContext = explorerItem;
        }
      }
      else if (ExplorerUserControl.Windows.Navigation.IsKeyboardFocusWithin)
      {
        // From the keyboard, without a button, the item selected in the tree is used.
        explorerItem = (sender as Button)?.DataContext as ExplorerItem ?? ExplorerUserControl.Windows.Navigation.LocalNaviListView.SelectedItem as ExplorerItem;
        explorerItem!.Menu.PlacementTarget = sender as Button;
        explorerItem.IsSelected = true;
      }

      // SetupMenu runs before IsOpen is set, so the menu entries already reflect this item when it
      // appears. Handled stops the event from routing further.
      IExplorerItemMenu? iExplorerItemMenu = explorerItem!.Menu as IExplorerItemMenu;
      if (iExplorerItemMenu != null)
      {
        iExplorerItemMenu.SetupMenu(explorerItem);
      }

      explorerItem.Menu.IsOpen = true;
      e.Handled = true;
    }

    public void Click(object sender, System.Windows.RoutedEventArgs e)
    {
      // The tag comes from a MenuItem's Tag, or from the Text of the RoutedUICommand when a
      // command reaches the ContextMenu or the ExplorerUserControl. An empty or null tag ends the
      // handler without doing anything.
      string? tag = string.Empty;
      if (sender is MenuItem item)
        tag = item.Tag.ToString()!;
      else if (sender is ContextMenu)
        tag = ((e as System.Windows.Input.ExecutedRoutedEventArgs)?.Command as System.Windows.Input.RoutedUICommand)?.Text;
      else if (sender is ExplorerUserControl)
        tag = ((e as System.Windows.Input.ExecutedRoutedEventArgs)?.Command as System.Windows.Input.RoutedUICommand)?.Text;
      if (string.IsNullOrEmpty(tag))
        return;

      ExplorerItem? explorerItem = null;

      // Target priority: the content view with focus (selection, else current item), the
      // navigation list with focus, any selection in the content view, then the content view's
      // current item.
      if (ExplorerUserControl.Windows.ExplorerContentView.IsKeyboardFocusWithin)
      {
        explorerItem = ExplorerUserControl.Windows.ExplorerContentView.SelectedItems.FirstOrDefault();
        if (explorerItem == null)
          explorerItem = ExplorerUserControl.Windows.ExplorerContentView.CurrentItem;
        e.Handled = true;
      }
      else if (ExplorerUserControl.Windows.Navigation.IsKeyboardFocusWithin)
      {
        explorerItem = ExplorerUserControl.Windows.Navigation.LocalNaviListView.SelectedItem as ExplorerItem;
        e.Handled = true;
      }
      else if (ExplorerUserControl.Windows.ExplorerContentView.SelectedItems.Any())
      {
        explorerItem = ExplorerUserControl.Windows.ExplorerContentView.SelectedItems.FirstOrDefault();
        e.Handled = true;
      }
      else if (explorerItem == null)
      {
        explorerItem = ExplorerUserControl.Windows.ExplorerContentView.CurrentItem;
        e.Handled = true;
      }

      IExplorerItemMenu? iExplorerItemMenu = explorerItem!.Menu as IExplorerItemMenu;
      if (iExplorerItemMenu != null)
      {
        // The menu is set up for the item before ExecuteCommand runs, so the command acts on the
        // item chosen above.
        iExplorerItemMenu.SetupMenu(explorerItem);
        iExplorerItemMenu.ExecuteCommand(tag!);
      }
    }
  }
}
