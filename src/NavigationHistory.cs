using System.Collections.Generic;
using System.Windows.Controls;

namespace CalsaVel.Vegas.UnifiedExplorer
{
    /// <summary>
    /// The back and forward list of the folders selected in the tree.
    /// </summary>
    public class NavigationHistory
    {
        private readonly ItemCollection m_treeItems;
        private readonly List<ExplorerItem> m_entries = new List<ExplorerItem>();
        private int m_current = -1;

        public NavigationHistory(ItemCollection treeItems)
        {
            m_treeItems = treeItems;
        }

        /// <summary>
        /// Appends the item after the current entry, dropping the forward entries. An item equal by path
        /// to the current entry, as when Back itself selects, is ignored.
        /// </summary>
        public void Add(ExplorerItem item)
        {
            if (m_current >= 0 && ExplorerItemCompare.AreEqualByPath(m_entries[m_current], item))
                return;

            m_entries.RemoveRange(m_current + 1, m_entries.Count - m_current - 1);
            m_entries.Add(item);
            m_current++;
        }

        public bool BrowseBackCanExecute() => m_current > 0;

        public bool BrowseForwardCanExecute() => m_current < m_entries.Count - 1;

        public void BrowseBackExecuted()
        {
            if (BrowseBackCanExecute())
                Select(--m_current);
        }

        public void BrowseForwardExecuted()
        {
            if (BrowseForwardCanExecute())
                Select(++m_current);
        }

        private void Select(int index)
        {
            // A refresh rebuilds the tree's items, so the entry's item is found again by its path.
            ExplorerItem item = ExplorerNavigation.FindRelatedExplorerItemByPath(m_treeItems, m_entries[index]);
            if (item != null)
                ExplorerNavigation.ExpandAndSelectItem(item);
        }
    }
}
