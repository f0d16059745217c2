using System;
using System.Collections;

namespace CalsaVel.Vegas.UnifiedExplorer
{
    /// <summary>
    /// Orders ExplorerItems by title, ignoring case, in the current culture.
    /// </summary>
    public class TreeNodeComparer : IComparer
    {
        public int Compare(object x, object y)
        {
            return string.Compare((x as ExplorerItem)?.Title, (y as ExplorerItem)?.Title, StringComparison.CurrentCultureIgnoreCase);
        }
    }
}
