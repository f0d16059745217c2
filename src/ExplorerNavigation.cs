/*
 * Navigation helpers for ExplorerItem trees linked by Parent and Items. They build the chain from
 * the root down to an item, turn that chain or a backslash-separated path into path parts, and
 * expand ancestors before selecting an item. Lookups work by predicate, by a "title"/"location"
 * key, or by FileSystemNode; the node lookup walks names down from the root first and falls back
 * to a full-tree search. Further helpers pick the next type-ahead match and flatten the expanded
 * tree into visible order.
 */
using CalsaVel.MediaSoftware.FileExplorer;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace CalsaVel.Vegas.UnifiedExplorer
{
  public class ExplorerNavigation
  {
    /// <summary>
    /// Follows Parent links upward and prepends each item, so the list runs from the root to the
    /// item itself. For Drive &gt; Folder &gt; File, the result is [Drive, Folder, File].
    /// </summary>
    public static LinkedList<ExplorerItem> FindAllRootItems(ExplorerItem item)
    {
      LinkedList<ExplorerItem> parents = new LinkedList<ExplorerItem>();
      for (ExplorerItem? parent = item; parent != null; parent = parent.Parent)
      {
        parents.AddFirst(parent);
      }

      return parents;
    }

    public static List<string> GetPathParts(ExplorerItem selectedItem)
    {
      List<string> pathParts = new List<string>();
      LinkedList<ExplorerItem> itemsInPath = FindAllRootItems(selectedItem);
      foreach (ExplorerItem underPath in itemsInPath)
      {
        // Items whose Type equals the Explorer type name add nothing; all other items add their
        // PathPartName in root-first order.
        if (underPath.Type != nameof(ExplorerType.Explorer))
        {
          pathParts.Add(underPath.PathPartName);
        }
      }

      return pathParts;
    }

    public static List<string> GetPathParts(string path)
    {
      // For "C:\Music\a.veg", the split gives ["C:", "Music", "a.veg"]. Doubled or trailing
      // backslashes produce no empty parts.
      string[] parts = path.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
      return PathPartsToItemList(parts);
    }
    public static string GetNavigationPath(string systempath)
    {
      List<string> parts = GetPathParts(systempath);
      // The drive part keeps the backslash added by PathPartsToItemList, so "C:\Music" is joined
      // as "C:\\Music".
      return string.Join("\\", parts);
    }

    public static List<string> PathPartsToItemList(string[] pathparts)
    {
      List<string> itemParts = new List<string>();
      for (int i = 0; i < pathparts.Length; i++)
      {
        // Every colon gets a backslash after it, which turns "C:" into "C:\", the form a drive
        // item's path part is compared against.
        string part = pathparts[i].Replace(":", ":\\");
        itemParts.Add(part);
      }
      return itemParts;
    }

    public static void ExpandAllRootItems(ExplorerItem item)
    {
      LinkedList<ExplorerItem> parents = FindAllRootItems(item);
      foreach (ExplorerItem parent in parents) {
        // Only folders are expanded, and the target item counts too if it is a folder.
        if (parent.IsFolder) {
          parent.IsExpanded = true;
        }
      }
    }

    public static void ExpandAndSelectItem(ExplorerItem itemToSelect)
    {
      // first expand the path
      ExpandAllRootItems(itemToSelect);

      // select the item
      itemToSelect.IsSelected = true;
    }

    private static Func<ExplorerItem, bool> GetPredicateFor(string searchValue, string searchKey)
    {
      switch (searchKey)
      {
        case "title":
          return (ExplorerItem item) => item.Title == searchValue;
        case "location":
          return (ExplorerItem item) => item.Location == searchValue;
      }
      // An unrecognised key yields a predicate that never matches, so searches using it return
      // null.
      return (ExplorerItem item) => false;
    }
    private static Func<ExplorerItem, bool> GetPredicateFor(FileSystemNode node)
    {
      return (ExplorerItem item) => item.Represents(node);
    }

    /// <summary>
    /// Searches depth-first, checking each item before its children. When recursive is false, only
    /// the children of expanded items are searched, which limits the search to the part of the tree
    /// that is already open. A null item returns null.
    /// </summary>
    public static ExplorerItem? FindExplorerItem(ExplorerItem? item, Func<ExplorerItem, bool> predicate, bool recursive = true)
    {
      if (item == null || predicate(item))
        return item;
      if (!recursive && !item.IsExpanded)
        return null;
      return FindExplorerItem(item.Items, predicate, recursive);
    }

    public static ExplorerItem? FindExplorerItem(IEnumerable items, Func<ExplorerItem, bool> predicate, bool recursive = true)
    {
      foreach (var item in items.OfType<ExplorerItem>())
      {
        var match = FindExplorerItem(item, predicate, recursive);
        if (match is not null)
          return match;
      }

      return null;
    }

    public static ExplorerItem? FindExplorerItem(IEnumerable items, string searchValue, string searchKey)
    {
      return FindExplorerItem(items, GetPredicateFor(searchValue, searchKey), true);
    }

    public static ExplorerItem? FindExplorerItem(IEnumerable items, FileSystemNode node)
    {
      // The name-by-name path walk is tried first. If any level is missing, the whole tree is
      // searched with Represents instead.
      ExplorerItem? result = FindExplorerItemByPath(items, node);
      if (result is not null)
        return result;

      // fallback
      return FindExplorerItem(items, GetPredicateFor(node), true);
    }

    public static ExplorerItem? FindTopLevelItem(IEnumerable items, Func<ExplorerItem, bool> predicate)
    {
      return items.OfType<ExplorerItem>().FirstOrDefault(predicate);
    }

    /// <param name="node">A system file node for the search path.</param>
    public static ExplorerItem? FindExplorerItemByPath(IEnumerable items, FileSystemNode node)
    {
      // get everything due to a path, that goes down to the top parent
      Func<ExplorerItem, bool> predicate = (ExplorerItem element) => element.PathPartName == node.Name;
      // The recursion climbs to the root node and matches it among the top-level items by name.
      // Each level on the way back searches only the direct children of the parent found, and
      // returns null as soon as one level is missing.
      if (node.Parent is null)
      {
        return FindTopLevelItem(items, predicate);
      }

      ExplorerItem? parentItem = FindExplorerItemByPath(items, node.Parent);
      if (parentItem is null)
        return null;

      return parentItem.Items.FirstOrDefault(predicate);
    }

    /// <summary>
    /// Works the same way as FindExplorerItemByPath but matches Title, which locates the item at
    /// the corresponding position in another tree of ExplorerItems.
    /// </summary>
    public static ExplorerItem? FindRelatedExplorerItemByPath(IEnumerable items, ExplorerItem node)
    {
      // get everything due to a path, that goes down to the top parent
      Func<ExplorerItem, bool> predicate = (ExplorerItem element) => element.Title == node.Title;
      if (node.Parent is null)
      {
        return FindTopLevelItem(items, predicate);
      }

      ExplorerItem? parentItem = FindRelatedExplorerItemByPath(items, node.Parent);
      if (parentItem is null)
        return null;

      return parentItem.Items.FirstOrDefault(predicate);
    }
    public static ExplorerItem? GetNextSearchItem(List<ExplorerItem> items, string searchChar)
    {
      ExplorerItem? selectedItem = items.FirstOrDefault(item => item.IsSelected);

      // If no item is selected, IndexOf returns -1, so the scan below starts at index 0.
      return GetNextSearchItem(items, selectedItem!, searchChar);
    }

    public static ExplorerItem? GetNextSearchItem(List<ExplorerItem> items, ExplorerItem selectedItem, string searchChar)
    {
      int selectedItemIndex = items.IndexOf(selectedItem);
      for (int i = 1; i <= items.Count; i++)
      {
        // With 5 items and the selected one at index 3, the indices checked are 4, 0, 1, 2, 3. The
        // selected item comes last, so it is returned only when no other title matches. An empty
        // list skips the loop and returns null.
        int currentIndex = (selectedItemIndex + i) % items.Count; // Calculate the current index using modulo arithmetic
        ExplorerItem currentItem = items[currentIndex];

        if (!string.IsNullOrEmpty(currentItem.Title) && currentItem.Title.StartsWith(searchChar, System.StringComparison.OrdinalIgnoreCase))
        {
          return currentItem;
        }
      }

      return null;
    }

    public static bool IsAlphabetOrDigit(KeyEventArgs e)
    {
      // filter escape and control characters
      return (e.Key >= Key.A && e.Key <= Key.Z) ||
        (e.Key >= Key.D0 && e.Key <= Key.D9) ||
        (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9);
    }

    public static List<ExplorerItem> GetVisibleItems(IEnumerable items)
    {
      List<ExplorerItem> visibleItems = new List<ExplorerItem>();

      // Items that are not ExplorerItem are skipped, and each expanded level adds one recursive
      // call.
      foreach (var item in items.OfType<ExplorerItem>())
      {
        // Descendants of an expanded item follow the item itself, as the tree shows them.
        // Collapsed items contribute only themselves.
        visibleItems.Add(item);
        if (item.Items.Any() && item.IsExpanded)
        {
          visibleItems.AddRange(GetVisibleItems(item.Items));
        }
      }
      return visibleItems;
    }
  }
}
