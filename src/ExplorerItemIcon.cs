/*
 * Binds one file-system node to a shared icon loader, so callers get that node's icons without
 * holding the node. Each load, default and clear call passes to the loader with the node, and the
 * bool chooses large when true and small when false.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using CalsaVel.MediaSoftware.FileExplorer;

namespace CalsaVel.Vegas.UnifiedExplorer
{
    /// <summary>
    /// The icons of one disk node, loaded through the shared icon loader.
    /// </summary>
    public class ExplorerItemIcon : IExplorerItemIcon
    {
        private static DataTemplate S_XamlIcon;

        private readonly FileIconsLoader m_iconLoader;
        private readonly FileSystemNode m_fsNode;

        public ExplorerItemIcon(FileIconsLoader iconLoader, FileSystemNode fsNode)
        {
            m_iconLoader = iconLoader;
            m_fsNode = fsNode;
        }

        public void LoadIconLarge(Action<BitmapSource> onLoaded) => m_iconLoader.LoadIcon(m_fsNode, true, onLoaded);

        public void LoadIconSmall(Action<BitmapSource> onLoaded) => m_iconLoader.LoadIcon(m_fsNode, false, onLoaded);

        public BitmapSource GetDefaultIconLarge() => m_iconLoader.DefaultIconLarge;

        public void ClearPendingThumbnailJobs() => m_iconLoader.ClearPendingJobs(m_fsNode);

        /// <summary>
        /// An Image of the item's small icon.
        /// </summary>
        public DataTemplate GetXamlIcon()
        {
            // Built once, sealed and shared by every instance, since it binds to whatever item is
            // its data context rather than to this node.
            if (S_XamlIcon == null)
            {
                var image = new FrameworkElementFactory(typeof(Image));
                image.SetBinding(Image.SourceProperty, new Binding(nameof(ExplorerItem.Icon)));
                S_XamlIcon = new DataTemplate { VisualTree = image };
                S_XamlIcon.Seal();
            }
            return S_XamlIcon;
        }
    }
}
