// Stand-in for the file-explorer library's icon and thumbnail loader. The shell's images can't be
// had: every node gets a blank placeholder, handed to the callback on the UI thread.
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace CalsaVel.MediaSoftware.FileExplorer
{
    public class FileIconsLoader : IDisposable
    {
        private readonly Dispatcher m_dispatcher;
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
                    onLoaded(large ? DefaultIconLarge : DefaultIconSmall);
            }));
        }

        public void ClearPendingJobs(FileSystemNode node) => m_pending.RemoveWhere(job => job.Item1 == node);

        public void Dispose() => m_pending.Clear();

        private static BitmapSource CreateBlank(int size)
        {
            var bitmap = BitmapSource.Create(size, size, 96, 96, PixelFormats.Bgra32, null, new byte[size * size * 4], size * 4);
            bitmap.Freeze();
            return bitmap;
        }
    }
}
