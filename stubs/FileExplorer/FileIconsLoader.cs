// Stand-in for the file-explorer library's icon and thumbnail loader. A file's icon is its associated
// icon, small (16) and large (96); a picture's large icon, its thumbnail, is the picture itself at 96
// pixels wide. Folders, drives and what can't be read get a blank placeholder. Each is handed to the
// callback on the UI thread.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace CalsaVel.MediaSoftware.FileExplorer
{
    public class FileIconsLoader : IDisposable
    {
        private readonly Dispatcher m_dispatcher;
        private static readonly HashSet<string> S_PictureExtensions = new HashSet<string> { ".jpg", ".jpeg", ".png", ".bmp", ".gif", ".tif", ".tiff" };

        private readonly HashSet<(FileSystemNode, bool)> m_pending = new HashSet<(FileSystemNode, bool)>();

        public FileIconsLoader(Dispatcher dispatcher)
        {
            m_dispatcher = dispatcher;
        }

        public BitmapSource DefaultIconSmall { get; } = CreateBlank(16);

        public BitmapSource DefaultIconLarge { get; } = CreateBlank(96);

        public void LoadIcon(FileSystemNode node, bool large, Action<BitmapSource> onLoaded)
        {
            m_pending.Add((node, large));
            m_dispatcher?.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                // A job dropped by ClearPendingJobs, or left when the loader was disposed, hands nothing back.
                if (m_pending.Remove((node, large)))
                    onLoaded(Load(node, large) ?? (large ? DefaultIconLarge : DefaultIconSmall));
            }));
        }

        public void ClearPendingJobs(FileSystemNode node) => m_pending.RemoveWhere(job => job.Item1 == node);

        public void Dispose() => m_pending.Clear();

        /// <summary>
        /// The file's associated icon, or a picture's large icon decoded from the picture; null for a
        /// folder, a drive and a file that can't be read.
        /// </summary>
        private static BitmapSource Load(FileSystemNode node, bool large)
        {
            if (node.SpecialType != FileSystemNodeType.File)
                return null;

            try
            {
                BitmapSource bitmap;
                if (large && S_PictureExtensions.Contains(Path.GetExtension(node.FullPath).ToLowerInvariant()))
                {
                    var picture = new BitmapImage();
                    picture.BeginInit();
                    picture.CacheOption = BitmapCacheOption.OnLoad;
                    picture.DecodePixelWidth = 96;
                    picture.UriSource = new Uri(node.FullPath);
                    picture.EndInit();
                    bitmap = picture;
                }
                else
                {
                    int size = large ? 96 : 16;
                    using (Icon icon = Icon.ExtractAssociatedIcon(node.FullPath))
                        bitmap = Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromWidthAndHeight(size, size));
                }
                bitmap.Freeze();
                return bitmap;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static BitmapSource CreateBlank(int size)
        {
            var bitmap = BitmapSource.Create(size, size, 96, 96, PixelFormats.Bgra32, null, new byte[size * size * 4], size * 4);
            bitmap.Freeze();
            return bitmap;
        }
    }
}
