/*
 * Presents the root node of a file system as the top-level "Explorer" entry of the unified
 * explorer. It always reports itself as a folder with a localized title and the folder menu, and
 * it cannot be renamed, deleted, moved onto or created in. Enumeration, listing and refresh follow
 * the same steps and lock as FileSystemNode, and every child is wrapped as a FileSystemNode. Copy
 * is the one change it accepts, placing the source inside the root's own path.
 */
using CalsaVel.MediaSoftware.FileExplorer;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace CalsaVel.Vegas.UnifiedExplorer.ExplorerItemImpls
{
    public class FileSystemRoot : IExplorerItemImpl
    {
        private FileIconsLoader m_iconLoader;
        private CalsaVel.MediaSoftware.FileExplorer.FileSystemNode m_fsNode;
        private ExplorerItemIcon m_explorerItemIcon;
        /// <summary>
        /// Static, so one folder menu is shared by every root; unlike FileSystemNode, no menu is
        /// chosen per instance.
        /// </summary>
        private static ContextMenu S_Menu = new FolderContextMenu();

        /// <summary>
        /// Roots always use folder buttons; Lazy delays the resource lookup until Buttons is first
        /// read.
        /// </summary>
        private void Initialize()
        {
            m_Buttons = new Lazy<DataTemplate>(() =>
            {
                return ExplorerUserControl.Windows.Explorer.Resources["FolderButtons"] as DataTemplate;
            });
        }

        /// <summary>
        /// Takes the file system's RootNode and hands it to the node constructor.
        /// </summary>
        public FileSystemRoot(FileIconsLoader iconLoader, FileSystem fileSystem) : this(iconLoader, fileSystem.RootNode) { }
        public FileSystemRoot(FileIconsLoader iconLoader, CalsaVel.MediaSoftware.FileExplorer.FileSystemNode rootNode)
        {
            m_iconLoader = iconLoader;
            m_fsNode = rootNode;
            m_explorerItemIcon = new ExplorerItemIcon(m_iconLoader, m_fsNode);

            Initialize();
        }

        string IExplorerItemImpl.PathPartName => m_fsNode.Name;
        /// <summary>
        /// The title comes from a localization key, not from the node, so every root shows the same
        /// name.
        /// </summary>
        string IExplorerItemImpl.DisplayName => Vegas.LRZ("UnifiedExplorer.Title.Explorer");
        ExplorerUserControl.FileType IExplorerItemImpl.FileType => ExplorerUserControl.FileType.Folder;
        string IExplorerItemImpl.TypeName => "Explorer";
        bool IExplorerItemImpl.IsRenamable => false;
        bool IExplorerItemImpl.IsDeletable => false;
        bool IExplorerItemImpl.CanCreate => false;
        DateTime IExplorerItemImpl.Date => m_fsNode.ModifiedDate;

        /// <summary>
        /// A root has no size, so -1 is returned, as for folders in FileSystemNode.
        /// </summary>
        long IExplorerItemImpl.FileSize => -1;
        string IExplorerItemImpl.FileFormat => m_fsNode.FileType;

        string IExplorerItemImpl.Location => m_fsNode.FullPath;
        CalsaVel.MediaSoftware.MediaInfo.MediaInfo IExplorerItemImpl.RequestMediaInfo() => null;
        IExplorerItemIcon IExplorerItemImpl.ItemIcon => m_explorerItemIcon;
        Guid IExplorerItemImpl.Id => default;
        Guid IExplorerItemImpl.ParentId => default;
        /// <summary>
        /// Uses the same Link test as FileSystemNode, though FileType is always Folder here.
        /// </summary>
        bool IExplorerItemImpl.IsFavorite => m_fsNode.SpecialType == FileSystemNodeType.Link;
        ContextMenu IExplorerItemImpl.Menu => S_Menu;

        Lazy<DataTemplate> m_Buttons;
        DataTemplate IExplorerItemImpl.Buttons => m_Buttons.Value;

        void IExplorerItemImpl.Rename(string value)
        {
            // NoThingToDo
        }
        /// <summary>
        /// Children become FileSystemNode wrappers, which choose their own menus and buttons in
        /// Initialize.
        /// </summary>
        void IExplorerItemImpl.Populate(ExplorerItem item, Action<ExplorerItem> append)
        {
            // make sure we do not change the files.
            lock (m_fsNode)
            {
                if (m_fsNode.HasChildren && m_fsNode.HasBeenEnumerated)
                {
                    foreach (var fsNode in m_fsNode.Children)
                    {
                        append(new ExplorerItem(new FileSystemNode(m_iconLoader, fsNode), item));
                    }
                }
            }
        }
        /// <summary>
        /// Calls back at once if the root has already been enumerated, otherwise when the
        /// background work item finishes.
        /// </summary>
        void IExplorerItemImpl.EnqueueEnumeration(Action onFinished)
        {
            if (!m_fsNode.HasBeenEnumerated)
            {
                EnumerationWork.AddWorkItem(m_fsNode, (fsNode) =>
                {
                    onFinished();
                });
            }
            else
            {
                onFinished();
            }
        }
        /// <summary>
        /// Clears the root under the lock, then starts re-enumeration after the lock is released.
        /// </summary>
        void IExplorerItemImpl.Refresh()
        {
            // make sure we do not change the files.
            lock (m_fsNode)
            {
                m_fsNode.ClearForRefresh();
            }

            m_fsNode.System.Enumerate(m_fsNode);
        }
        /// <summary>
        /// A root cannot be deleted, but onFinished still runs so the caller gets its completion
        /// signal.
        /// </summary>
        void IExplorerItemImpl.Delete(Action onFinished)
        {
            // NoThingToDo
            onFinished();
        }
        void IExplorerItemImpl.Create(string name, Action onFinished)
        {
            // NoThingToDo
        }

        void IExplorerItemImpl.Move(IExplorerItemImpl source, Action onFinished)
        {
            // NoThingToDo
        }
        void IExplorerItemImpl.Copy(IExplorerItemImpl source, Action onFinished)
        {
            try
            {
                string sourcePath = source.Location;
                // The target is the root's own path plus the source's name, joined with a
                // backslash.
                string destinationPath = (this as IExplorerItemImpl).Location + "\\" + source.PathPartName;

                FileAttributes attributes = System.IO.File.GetAttributes(sourcePath);

                // A folder source is copied with ExplorerActions.CopyDirectory, a file with
                // File.Copy without overwrite.
                if (attributes.HasFlag(FileAttributes.Directory))
                {
                    // we copy a directory
                    ExplorerActions.CopyDirectory(sourcePath, destinationPath, true);
                }
                else
                {
                    // we copy a file
                    System.IO.File.Copy(sourcePath, destinationPath);
                }
            }
            catch (Exception ex)
            {
                // The user is told why; onFinished still runs, so the views are refreshed.
                VegasUtilities.InformationDialog.ShowDialogOk(source.DisplayName, ex.Message);
            }

            onFinished();
        }
        void IExplorerItemImpl.Synchronize(Action onFinished) => onFinished();
        void IExplorerItemImpl.Properties(Action onFinished) => onFinished();

        void IExplorerItemImpl.Upload(Action onFinished) => onFinished();
        /// <summary>
        /// Matches only the same root node instance, by reference.
        /// </summary>
        bool IExplorerItemImpl.Represents(object item) => item == m_fsNode;

        object IExplorerItemImpl.RawData => m_fsNode;
    }
}
