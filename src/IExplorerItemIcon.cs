/*
 * Icons of an explorer item: bitmaps arrive through callbacks when loaded, and pending thumbnail
 * work can be cleared.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;

namespace CalsaVel.Vegas.UnifiedExplorer
{
    public interface IExplorerItemIcon
    {
        void LoadIconLarge(Action<BitmapSource> onLoaded);
        void LoadIconSmall(Action<BitmapSource> onLoaded);
        BitmapSource GetDefaultIconLarge();
        void ClearPendingThumbnailJobs();
        DataTemplate GetXamlIcon();
    }
}
