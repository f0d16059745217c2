/*
 * Gives list items a display size by measuring an explorer item's title in the given font with one
 * shared screen graphics object, then adding padding that depends on whether the item is a file;
 * any other item gets a 40 by 24 default.
 */
#region Imports

using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using CalsaVel.Vegas;

#endregion

namespace CalsaVel.Vegas.UnifiedExplorer
{
    class ListViewItemSizeProvider : WpfToolkit.Controls.IItemSizeProvider
    {

        private System.Drawing.Font font;
        // One screen device context serves every provider, as none of them is ever disposed.
        private static System.Drawing.Graphics gr = System.Drawing.Graphics.FromHwnd(IntPtr.Zero);

        public ListViewItemSizeProvider(System.Drawing.Font font)
        {
            this.font = font;
        }
        public Size GetSizeForItem(Object item)
        {
		    System.Drawing.SizeF size = new System.Drawing.SizeF(40f, 24f);
		    ExplorerItem explorerItem = item as ExplorerItem;
		    if (explorerItem != null)
		    {
			    size = gr.MeasureString(explorerItem.Title, font);
			    size.Width += 40f;
			    // For example, a file whose title measures 100 gets 100 + 40 + 96 = 236 wide.
			    if (explorerItem.IsFile)
			    {
				    size.Width += 96f;
			    }
			    else
			    {
				    size.Width += 24f;
			    }
			    size.Height = Math.Max(size.Height, 24f);
		    }
            // Width is capped at 240, and the height floor and cap together always give 24.
            return new Size(Math.Min(240, Math.Ceiling(size.Width)), Math.Min(24, Math.Ceiling(size.Height)));
        }
    }
    
}
