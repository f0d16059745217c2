/*
 * Wraps one node of the media file explorer's file-system tree so the unified explorer can show
 * it, act on it and list its children through IExplorerItemImpl. The constructor stores the node
 * and an icon wrapper, then Initialize picks the context menu and a lazily loaded button template
 * from whether the node is a shortcut, a file or a folder. Children are listed in two steps:
 * EnqueueEnumeration starts background enumeration or calls back at once if it has already run,
 * then Populate wraps each child in a new FileSystemNode. Populate and Refresh lock the wrapped
 * node, so a refresh never clears children while they are being read.
 */
using CalsaVel.MediaSoftware.FileExplorer;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace CalsaVel.Vegas.UnifiedExplorer.ExplorerItemImpls
{
    public class FileSystemNode : IExplorerItemImpl
    {
        /// <summary>
        /// Passed on to every child wrapper built in Populate, so the whole subtree uses this one
        /// icon loader.
        /// </summary>
        private FileIconsLoader m_iconLoader;
        private CalsaVel.MediaSoftware.FileExplorer.FileSystemNode m_fsNode;
        private ExplorerItemIcon m_explorerItemIcon;

        /// <summary>
        /// Static, so one file menu and one folder menu are built when the class is first used and
        /// shared by every item.
        /// </summary>
        private static ContextMenu S_FileMenu = new FileContextMenu();
        private static ContextMenu S_FolderMenu = new FolderContextMenu();

        /// <summary>
        /// Goes through the explicit interface FileType, so drives and links count as not a file
        /// here.
        /// </summary>
        public bool IsFile => (this as IExplorerItemImpl).FileType == ExplorerUserControl.FileType.File;

        /// <summary>
        /// True only when the full path ends in ".lnk" after ToLower, e.g. "C:\Media\Clip.LNK"
        /// gives ".lnk" and true; an empty path or any exception from path parsing gives false.
        /// </summary>
        public bool IsLink()
        {
            try
            {
                if (!string.IsNullOrEmpty(m_fsNode.FullPath))
                {
                    string sFileExt = Path.GetExtension(m_fsNode.FullPath).ToLower();
                    if (sFileExt == ".lnk")
                    {
                        return true;
                    }
                }

            }
            catch { };
            return false;
        }

        /// <summary>
        /// Needs m_fsNode set first. A shortcut is resolved and its target's attributes choose
        /// folder or file buttons, but a shortcut always gets the file menu; if resolving or
        /// reading the attributes throws, the shortcut falls back to folder buttons.
        /// </summary>
        private void Initialize()
        {
            if (IsLink())
            {
                try
                {
                    string sLinkPath = LinkHelper.ResolveShortcut(m_fsNode.FullPath);
                    FileAttributes attributes = File.GetAttributes(sLinkPath);

                    // Tests the Directory flag alone, because a folder's attributes can carry
                    // other flags such as ReadOnly or Hidden.
                    if ((attributes & FileAttributes.Directory) == FileAttributes.Directory)
                    {
                        // it is a directory.
                        m_Buttons = new Lazy<DataTemplate>(() =>
                        {
                            return ExplorerUserControl.Windows.Explorer.Resources["FolderButtons"] as DataTemplate;
                        });
                    }
                    else
                    {
                        m_Buttons = new Lazy<DataTemplate>(() =>
                        {
                            return ExplorerUserControl.Windows.Explorer.Resources["FileButtons"] as DataTemplate;
                        });
                    }

                    m_Menu = S_FileMenu;
                }
                catch
                {
                    m_Menu = S_FileMenu;
                    m_Buttons = new Lazy<DataTemplate>(() =>
                    {
                        return ExplorerUserControl.Windows.Explorer.Resources["FolderButtons"] as DataTemplate;
                    });
                }
            }
            else
            {
                // Not a shortcut: only real files get the file menu, while folders and drives both
                // get the folder menu and buttons.
                if (IsFile)
                {
                    m_Menu = S_FileMenu;

                    // Lazy delays the resource lookup until Buttons is first read, so building
                    // many items does not touch the window's resources.
                    m_Buttons = new Lazy<DataTemplate>(() =>
                    {
                        return ExplorerUserControl.Windows.Explorer.Resources["FileButtons"] as DataTemplate;
                    });
                }
                else
                {
                    m_Menu = S_FolderMenu;

                    m_Buttons = new Lazy<DataTemplate>(() =>
                    {
                        return ExplorerUserControl.Windows.Explorer.Resources["FolderButtons"] as DataTemplate;
                    });
                }
            }
        }

        /// <summary>
        /// The icon wrapper is created before Initialize, and Initialize must come after m_fsNode
        /// is assigned because IsLink and IsFile read it.
        /// </summary>
        public FileSystemNode(FileIconsLoader iconLoader, CalsaVel.MediaSoftware.FileExplorer.FileSystemNode fsNode)
        {
            m_iconLoader = iconLoader;
            m_fsNode = fsNode;
            m_explorerItemIcon = new ExplorerItemIcon(m_iconLoader, fsNode);

            Initialize();
        }
        /// <summary>
        /// Tries to open the file for read and write with no sharing; if that works, the stream is
        /// closed at once and the file counts as unlocked. Every exception, including denied
        /// access, counts as locked. An empty path or one that File.Exists rejects, such as a
        /// folder, gives false.
        /// </summary>
        private bool IsFileLocked(string filePath)
        {
            try
            {
                if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
                {
                    return false;
                }

                using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                    return false;
                }
            }
            catch (IOException)
            {
                return true;
            }
            catch (UnauthorizedAccessException)
            {
                return true;
            }
            catch (Exception)
            {
                return true;
            }
        }

        string IExplorerItemImpl.PathPartName => m_fsNode.Name;
        string IExplorerItemImpl.DisplayName => m_fsNode.DisplayName;
        /// <summary>
        /// File maps to File and Drive to Drive; every other node type, links included, is shown as
        /// a Folder.
        /// </summary>
        ExplorerUserControl.FileType IExplorerItemImpl.FileType => m_fsNode.SpecialType == FileSystemNodeType.File? ExplorerUserControl.FileType.File : m_fsNode.SpecialType == FileSystemNodeType.Drive ? ExplorerUserControl.FileType.Drive : ExplorerUserControl.FileType.Folder;
        /// <summary>
        /// Drives are labelled "Folder" here because only File is tested.
        /// </summary>
        string IExplorerItemImpl.TypeName => (this as IExplorerItemImpl).FileType == ExplorerUserControl.FileType.File ? "File" : "Folder";
        /// <summary>
        /// Each read can open the file through IsFileLocked, so reading this property has a
        /// file-system cost.
        /// </summary>
        bool IExplorerItemImpl.IsRenamable => !m_fsNode.NoRename && !IsFileLocked((this as IExplorerItemImpl).Location);
        bool IExplorerItemImpl.IsDeletable => !m_fsNode.NoDelete;
        bool IExplorerItemImpl.CanCreate => false;
        DateTime IExplorerItemImpl.Date => m_fsNode.ModifiedDate;

        /// <summary>
        /// Non-files report -1, so a size is shown only for files.
        /// </summary>
        long IExplorerItemImpl.FileSize => (this as IExplorerItemImpl).FileType == ExplorerUserControl.FileType.File ? m_fsNode.FileSize : -1;
        string IExplorerItemImpl.FileFormat => m_fsNode.FileType;

        string IExplorerItemImpl.Location => m_fsNode.FullPath;
        Guid IExplorerItemImpl.Id => default;
        Guid IExplorerItemImpl.ParentId => default;
        CalsaVel.MediaSoftware.MediaInfo.MediaInfo IExplorerItemImpl.RequestMediaInfo()
        {
            if ((this as IExplorerItemImpl).FileType != ExplorerUserControl.FileType.File)
            {
                return null;
            }

            return MediaInfoCreator.Create(m_fsNode.FullPath);
        }
        IExplorerItemIcon IExplorerItemImpl.ItemIcon => m_explorerItemIcon;
        /// <summary>
        /// A Link node counts as a favorite, though FileType reports it as a Folder.
        /// </summary>
        bool IExplorerItemImpl.IsFavorite => m_fsNode.SpecialType == FileSystemNodeType.Link;

        ContextMenu m_Menu;
        ContextMenu IExplorerItemImpl.Menu => m_Menu;

        Lazy<DataTemplate> m_Buttons;
        /// <summary>
        /// The first read runs the Lazy factory and fetches the template from the explorer window's
        /// resources.
        /// </summary>
        DataTemplate IExplorerItemImpl.Buttons => m_Buttons.Value;

        void IExplorerItemImpl.Rename(string value) => m_fsNode.System.Rename(m_fsNode, value);
        /// <summary>
        /// Adds nothing until enumeration has finished; each call builds new wrappers for the same
        /// child nodes.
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
        /// The callback runs on the caller's thread when the node is already enumerated, otherwise
        /// from the enumeration work item; the node that the work item passes back is ignored.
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
        /// The node is cleared under the lock, but re-enumeration is started after the lock is
        /// released.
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
        void IExplorerItemImpl.Delete(Action onFinished)
        {
            // onFinished runs even when the item may not be deleted, so callers always get their
            // completion signal.
            if ((this as IExplorerItemImpl).IsDeletable)
            {
                Win32.MoveFileOrDirToRecycleBin(m_fsNode.FullPath);
            }
            onFinished();
        }
        void IExplorerItemImpl.Create(string name, Action onFinished)
        {
            //NoThingToDo
        }

        void IExplorerItemImpl.Move(IExplorerItemImpl source, Action onFinished)
        {
            try
            {
                string sourcePath = source.Location;
                // For example, the location "D:\Media" and the name "clip.mp4" give
                // "D:\Media\clip.mp4".
                string destinationPath = (this as IExplorerItemImpl).Location + "\\" + source.PathPartName;
                // The source's own attributes choose between Directory.Move and File.Move; a
                // missing source throws here and is reported in the dialog.
                FileAttributes attributes = File.GetAttributes(sourcePath);

                if (attributes.HasFlag(FileAttributes.Directory))
                {
                    // we move a directory
                    Directory.Move(sourcePath, destinationPath);
                }
                else
                {
                    // we move a file
                    File.Move(sourcePath, destinationPath);
                }
            }
            catch (Exception ex)
            {
                // The user is told why; onFinished still runs, so the views are refreshed.
                VegasUtilities.InformationDialog.ShowDialogOk(source.DisplayName, ex.Message);
            }

            onFinished();
        }
        void IExplorerItemImpl.Copy(IExplorerItemImpl source, Action onFinished)
        {
            try
            {
                string sourcePath = source.Location;
                string destinationPath = (this as IExplorerItemImpl).Location + "\\" + source.PathPartName;
                
                FileAttributes attributes = File.GetAttributes(sourcePath);

                // File.Copy is called without overwrite, so an existing file at the destination
                // throws and is reported.
                if (attributes.HasFlag(FileAttributes.Directory))
                {
                    // we copy a directory
                    ExplorerActions.CopyDirectory(sourcePath, destinationPath, true);
                }
                else
                {
                    // we copy a file
                    File.Copy(sourcePath, destinationPath);
                }
            }
            catch (Exception ex)
            {
                // The user is told why; onFinished still runs, so the views are refreshed.
                VegasUtilities.InformationDialog.ShowDialogOk(source.DisplayName, ex.Message);
            }

            onFinished();
        }
        /// <summary>
        /// Synchronize, Properties and Upload do no work here; they only signal completion.
        /// </summary>
        void IExplorerItemImpl.Synchronize(Action onFinished) => onFinished();
        void IExplorerItemImpl.Properties(Action onFinished) => onFinished();

        void IExplorerItemImpl.Upload(Action onFinished) => onFinished();
        /// <summary>
        /// Compares references, since item is typed as object, so only the same wrapped node
        /// instance matches.
        /// </summary>
        bool IExplorerItemImpl.Represents(object item) => item == m_fsNode;

        object IExplorerItemImpl.RawData => m_fsNode;
    }
}
