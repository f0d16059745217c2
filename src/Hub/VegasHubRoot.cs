using CalsaVel.MediaSoftware.FileExplorer;
using CalsaVel.Vegas.BelrinorHubIntegration;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace CalsaVel.Vegas.UnifiedExplorer.ExplorerItemImpls
{
    /// <summary>
    /// Top-level entry of the media hub. Its children are the hub's default containers, and its
    /// location is the local download folder, which holds the local copies of every container.
    /// </summary>
    public class VegasHubRoot : IExplorerItemImpl, IHubItemImpl
    {
        /// <summary>
        /// One menu is shared by every hub folder, the root included.
        /// </summary>
        internal static readonly ContextMenu S_FolderMenu = new VegasHubFolderContextMenu();

        private readonly FileIconsLoader m_iconLoader;
        private readonly ExplorerItemIcon m_explorerItemIcon;
        private readonly Lazy<DataTemplate> m_Buttons = new Lazy<DataTemplate>(() => ExplorerUserControl.Windows.Explorer.Resources["FolderButtons"] as DataTemplate);
        private string m_downloadFolder = ExplorerUserControl.Windows.Vegas.GetPreference(TPreferenceStringType.PrTransitionFilePath);
        private EventHandler<Guid> m_changedHandler;

        public VegasHubRoot(FileIconsLoader iconLoader)
        {
            m_iconLoader = iconLoader;
            m_explorerItemIcon = CreateIcon(iconLoader, m_downloadFolder, false);
        }

        /// <summary>
        /// Makes path the local download folder. The items below follow it at once; the selected
        /// tree item, the root when its menu asked, is refreshed to show their states there.
        /// </summary>
        public void SetHubDownloadFolder(string path)
        {
            m_downloadFolder = path;
            ExplorerUserControl.Windows.Navigation.RefreshTreeView();
        }

        /// <summary>
        /// Hands the hub's change reports to handler until CleanUp.
        /// </summary>
        internal void Subscribe(EventHandler<Guid> handler)
        {
            m_changedHandler = handler;
            HubStore.Changed += handler;
        }

        /// <summary>
        /// The local folder of a container: its name and its parents' names under the download
        /// folder, e.g. "...\Media Share\Drop".
        /// </summary>
        internal string LocalFolderOf(HubContainer container)
        {
            var names = new Stack<string>();
            for (HubContainer c = container; c != null; c = HubStore.GetContainer(c.ParentId))
                names.Push(c.Name);
            names.Push(m_downloadFolder);
            return Path.Combine(names.ToArray());
        }

        /// <summary>
        /// The state now of the content or container with that id; Unknown when the hub no longer
        /// holds it.
        /// </summary>
        internal HubSyncState SyncStateOf(Guid id)
        {
            HubContent content = HubStore.GetContent(id);
            HubContainer container = HubStore.GetContainer(content?.ContainerId ?? id);
            if (container == null)
                return HubSyncState.Unknown;

            string folder = LocalFolderOf(container);
            return content != null ? VegasHubFile.StateOf(content, Path.Combine(folder, content.Name)) : VegasHubFolder.StateOf(container.Id, folder);
        }

        internal VegasHubFolder CreateFolder(HubContainer container)
        {
            switch (container.Kind)
            {
                case HubContainerId.MediaShareSubFolder:
                    return new MediaShareSubFolder(this, container, m_iconLoader);
                case HubContainerId.VEGASProjectsSubFolder:
                    return new VEGASProjectsSubFolder(this, container, m_iconLoader);
                default:
                    return new VegasHubFolder(this, container, m_iconLoader);
            }
        }

        /// <summary>
        /// The icons of a hub item, keyed by a stand-in disk node for its local path. A file node
        /// reads its size from disk, so a file with no local copy is keyed by a folder node.
        /// </summary>
        internal static ExplorerItemIcon CreateIcon(FileIconsLoader iconLoader, string path, bool isFile)
        {
            FileSystemNodeType type = isFile && File.Exists(path) ? FileSystemNodeType.File : FileSystemNodeType.Folder;
            return new ExplorerItemIcon(iconLoader, new CalsaVel.MediaSoftware.FileExplorer.FileSystemNode(null, null, type, Path.GetFileName(path), path));
        }

        string IExplorerItemImpl.PathPartName => "Hub";
        string IExplorerItemImpl.DisplayName => Vegas.LRZ("UnifiedExplorer.Title.Hub");
        ExplorerUserControl.FileType IExplorerItemImpl.FileType => ExplorerUserControl.FileType.Folder;
        string IExplorerItemImpl.TypeName => "VegasHub";
        bool IExplorerItemImpl.IsRenamable => false;
        bool IExplorerItemImpl.IsDeletable => false;
        bool IExplorerItemImpl.CanCreate => false;
        DateTime IExplorerItemImpl.Date => default;
        long IExplorerItemImpl.FileSize => -1;
        string IExplorerItemImpl.FileFormat => string.Empty;
        string IExplorerItemImpl.Location => m_downloadFolder;
        Guid IExplorerItemImpl.Id => default;
        Guid IExplorerItemImpl.ParentId => default;
        CalsaVel.MediaSoftware.MediaInfo.MediaInfo IExplorerItemImpl.RequestMediaInfo() => null;
        IExplorerItemIcon IExplorerItemImpl.ItemIcon => m_explorerItemIcon;
        bool IExplorerItemImpl.IsFavorite => false;
        ContextMenu IExplorerItemImpl.Menu => S_FolderMenu;
        DataTemplate IExplorerItemImpl.Buttons => m_Buttons.Value;

        void IExplorerItemImpl.Rename(string value)
        {
            // NoThingToDo
        }

        void IExplorerItemImpl.Populate(ExplorerItem item, Action<ExplorerItem> append)
        {
            foreach (HubContainer container in HubStore.GetContainers(Guid.Empty))
                append(new ExplorerItem(CreateFolder(container), item));
        }

        /// <summary>
        /// The hub is read in Populate, so enumeration is finished at once.
        /// </summary>
        void IExplorerItemImpl.EnqueueEnumeration(Action onFinished) => onFinished();

        void IExplorerItemImpl.Refresh()
        {
            // NoThingToDo: Populate reads the hub again.
        }

        void IExplorerItemImpl.Delete(Action onFinished) => onFinished();

        void IExplorerItemImpl.Create(string name, Action onFinished)
        {
            // NoThingToDo
        }

        void IExplorerItemImpl.Move(IExplorerItemImpl source, Action onFinished) => onFinished();
        void IExplorerItemImpl.Copy(IExplorerItemImpl source, Action onFinished) => onFinished();

        /// <summary>
        /// Syncs each of the hub's containers, then calls onFinished.
        /// </summary>
        void IExplorerItemImpl.Synchronize(Action onFinished)
        {
            List<HubContainer> containers = HubStore.GetContainers(Guid.Empty);
            Action containerFinished = ExplorerActions.WhenAllFinished(containers.Count, onFinished);
            foreach (HubContainer container in containers)
                (CreateFolder(container) as IExplorerItemImpl).Synchronize(containerFinished);
        }

        void IExplorerItemImpl.Properties(Action onFinished) => onFinished();
        void IExplorerItemImpl.Upload(Action onFinished) => onFinished();
        bool IExplorerItemImpl.Represents(object item) => item == this;
        object IExplorerItemImpl.RawData => this;

        HubSyncState IHubItemImpl.SyncState => HubSyncState.Unknown;
        Guid IHubItemImpl.ContentId => default;

        void IHubItemImpl.CleanUp() => HubStore.Changed -= m_changedHandler;

        void IHubItemImpl.UpdateContainer(Action onFinished) => onFinished();

        void IHubItemImpl.Delete(bool online, Action onFinished) => onFinished();
    }
}
