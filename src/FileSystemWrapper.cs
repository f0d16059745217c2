using System;
using System.IO;
using System.Linq;
using System.Windows.Threading;
using CalsaVel.MediaSoftware.FileExplorer;

namespace CalsaVel.Vegas.UnifiedExplorer
{
    /// <summary>
    /// Joins the disk tree of the file-explorer library to the explorer's tree items.
    /// </summary>
    public class FileSystemWrapper : IDisposable
    {
        private readonly FileSystem m_fileSystem = new FileSystem();
        private readonly FileIconsLoader m_iconLoader;

        public FileSystemWrapper(Dispatcher dispatcher)
        {
            m_iconLoader = new FileIconsLoader(dispatcher);
        }

        public FileSystemNode FavoritesNode => m_fileSystem.FavoritesNode;

        public ExplorerItem CreateRootItem()
        {
            UpdateFavorites();
            return new ExplorerItem(new ExplorerItemImpls.FileSystemRoot(m_iconLoader, m_fileSystem), null);
        }

        /// <summary>
        /// Lists the favourites under the Favorites node again.
        /// </summary>
        public void UpdateFavorites()
        {
            m_fileSystem.Links.Clear();
            m_fileSystem.Links.AddRange(Favorites.Instance.Items.Select(favorite => new System.Collections.Generic.KeyValuePair<string, string>(favorite.Title, favorite.Path)));
            m_fileSystem.Enumerate(FavoritesNode);
        }

        public void AddDriveItem(DriveInfo drive, ExplorerItem computerItem)
        {
            var computer = (FileSystemNode)computerItem.RawData;
            m_fileSystem.Enumerate(computer);
            FileSystemNode node = computer.Children.FirstOrDefault(child => child.Name == drive.Name);
            if (node != null && !computerItem.Items.Any(item => item.Represents(node)))
            {
                computerItem.Items.Add(new ExplorerItem(new ExplorerItemImpls.FileSystemNode(m_iconLoader, node), computerItem));
            }
        }

        /// <summary>
        /// Removes the drive's item. The computer node is read again without the drive, so a drive
        /// that comes back under its name gets a new node, read anew.
        /// </summary>
        public void RemoveDriveItem(DriveInfo drive, ExplorerItem computerItem)
        {
            m_fileSystem.Enumerate((FileSystemNode)computerItem.RawData);
            ExplorerItem item = computerItem.Items.FirstOrDefault(child => child.PathPartName == drive.Name);
            if (item != null)
            {
                item.CleanUp();
                computerItem.Items.Remove(item);
            }
        }

        /// <summary>
        /// Enumerates the item's own node again and reports it.
        /// </summary>
        public void BuildTreeAsync(ExplorerItem item, Action<EnumerationWork.PathEnumeratedEventArgs> onFinished)
        {
            if (item.RawData is FileSystemNode node)
            {
                EnumerationWork.AddWorkItem(node, enumerated => onFinished(new EnumerationWork.PathEnumeratedEventArgs
                {
                    Result = EnumerationWork.PathEnumeratedResult.ResultOK,
                    ResultPath = enumerated.FullPath,
                    Node = enumerated,
                }));
            }
        }

        public void NavigateToAsync(string path, Action<EnumerationWork.PathEnumeratedEventArgs> onFinished)
        {
            EnumerationWork.AddPathWorkItem(m_fileSystem, path, onFinished);
        }

        public void Dispose()
        {
            m_iconLoader.Dispose();
        }
    }
}
