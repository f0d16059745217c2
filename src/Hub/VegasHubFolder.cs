using CalsaVel.MediaSoftware.FileExplorer;
using CalsaVel.Vegas.BelrinorHubIntegration;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace CalsaVel.Vegas.UnifiedExplorer.ExplorerItemImpls
{
    /// <summary>
    /// A hub container. Its local folder lies under its parent's, and its children are its
    /// sub-containers, then its files: its contents and the files that are only in the local folder.
    /// </summary>
    public class VegasHubFolder : IExplorerItemImpl, IHubItemImpl
    {
        private readonly VegasHubRoot m_root;
        private readonly FileIconsLoader m_iconLoader;
        private readonly ExplorerItemIcon m_explorerItemIcon;
        private readonly Lazy<DataTemplate> m_Buttons = new Lazy<DataTemplate>(() => ExplorerUserControl.Windows.Explorer.Resources["FolderButtons"] as DataTemplate);
        private HubContainer m_container;

        public VegasHubFolder(VegasHubRoot root, HubContainer container, FileIconsLoader iconLoader)
        {
            m_root = root;
            m_container = container;
            m_iconLoader = iconLoader;
            m_explorerItemIcon = VegasHubRoot.CreateIcon(iconLoader, LocalFolder, false);
        }

        /// <summary>
        /// The kind of the container, which decides what the folder menu offers.
        /// </summary>
        public HubContainerId HubDefaultId => m_container.Kind;

        internal HubContainer Container => m_container;

        internal string LocalFolder => m_root.LocalFolderOf(m_container);

        /// <summary>
        /// The contents of a container, each with the path of its local copy, then the files of the
        /// local folder that match no content, each with a null content.
        /// </summary>
        internal static IEnumerable<(HubContent Content, string Path)> FilesOf(Guid containerId, string folder)
        {
            List<HubContent> contents = HubStore.GetContents(containerId);
            foreach (HubContent content in contents)
                yield return (content, Path.Combine(folder, content.Name));

            if (!Directory.Exists(folder))
                yield break;
            foreach (string path in Directory.EnumerateFiles(folder))
            {
                if (!contents.Any(c => c.Name.Equals(Path.GetFileName(path), StringComparison.OrdinalIgnoreCase)))
                    yield return (null, path);
            }
        }

        /// <summary>
        /// Conflicted when one of the container's files is, Synced when all are, otherwise Unknown.
        /// </summary>
        internal static HubSyncState StateOf(Guid containerId, string folder)
        {
            List<HubSyncState> states = FilesOf(containerId, folder).Select(f => VegasHubFile.StateOf(f.Content, f.Path)).ToList();
            if (states.Contains(HubSyncState.Conflicted))
                return HubSyncState.Conflicted;
            return states.All(s => s == HubSyncState.Synced) ? HubSyncState.Synced : HubSyncState.Unknown;
        }

        private List<(HubContent Content, string Path)> FilesIn(HubSyncState state)
        {
            return FilesOf(m_container.Id, LocalFolder).Where(f => VegasHubFile.StateOf(f.Content, f.Path) == state).ToList();
        }

        /// <summary>
        /// The local versions of the conflicted files go online.
        /// </summary>
        public void ResolveUp()
        {
            foreach (var file in FilesIn(HubSyncState.Conflicted))
                HubStore.QueueUpload(m_container.Id, file.Path);
            _ = HubIntegration.ServicesConnector.TriggerServiceExecution(BelrinorHubIntegration.Enum.ServiceType.SynchronizeToHub);
        }

        /// <summary>
        /// The online versions of the conflicted files replace the local ones.
        /// </summary>
        public void ResolveDown()
        {
            _ = HubStore.Download(FilesIn(HubSyncState.Conflicted).Select(f => f.Content.Id), LocalFolder);
        }

        /// <summary>
        /// Downloads the files that are only online, then reports the container as changed, so that
        /// every file shows its state again, and calls onFinished on the calling thread. Conflicted
        /// files are left to ResolveUp and ResolveDown.
        /// </summary>
        protected async void Download(Action onFinished)
        {
            await HubStore.Download(FilesIn(HubSyncState.Online).Select(f => f.Content.Id), LocalFolder);
            HubStore.ReportChanged(m_container.Id);
            onFinished();
        }

        string IExplorerItemImpl.PathPartName => m_container.Name;
        string IExplorerItemImpl.DisplayName => m_container.Name;
        ExplorerUserControl.FileType IExplorerItemImpl.FileType => ExplorerUserControl.FileType.Folder;
        string IExplorerItemImpl.TypeName => "Collection";
        /// <summary>
        /// Only sub-containers; the default containers stay as they are.
        /// </summary>
        bool IExplorerItemImpl.IsRenamable => m_container.ParentId != Guid.Empty;
        bool IExplorerItemImpl.IsDeletable => m_container.ParentId != Guid.Empty;
        bool IExplorerItemImpl.CanCreate => HubDefaultId == HubContainerId.MediaShare || HubDefaultId == HubContainerId.VEGASProjects;
        DateTime IExplorerItemImpl.Date => default;
        long IExplorerItemImpl.FileSize => -1;
        string IExplorerItemImpl.FileFormat => string.Empty;
        string IExplorerItemImpl.Location => LocalFolder;
        Guid IExplorerItemImpl.Id => m_container.Id;
        Guid IExplorerItemImpl.ParentId => m_container.ParentId;
        CalsaVel.MediaSoftware.MediaInfo.MediaInfo IExplorerItemImpl.RequestMediaInfo() => null;
        IExplorerItemIcon IExplorerItemImpl.ItemIcon => m_explorerItemIcon;
        bool IExplorerItemImpl.IsFavorite => false;
        ContextMenu IExplorerItemImpl.Menu => VegasHubRoot.S_FolderMenu;
        DataTemplate IExplorerItemImpl.Buttons => m_Buttons.Value;

        /// <summary>
        /// The local folder moves first, so that the hub's report of the rename finds the local
        /// copies in their new place.
        /// </summary>
        void IExplorerItemImpl.Rename(string value)
        {
            string oldFolder = LocalFolder;
            if (Directory.Exists(oldFolder))
                Directory.Move(oldFolder, Path.Combine(Path.GetDirectoryName(oldFolder), value));
            HubStore.RenameContainer(m_container.Id, value);
        }

        void IExplorerItemImpl.Populate(ExplorerItem item, Action<ExplorerItem> append)
        {
            foreach (HubContainer container in HubStore.GetContainers(m_container.Id))
                append(new ExplorerItem(m_root.CreateFolder(container), item));
            foreach ((HubContent content, string path) in FilesOf(m_container.Id, LocalFolder))
                append(new ExplorerItem(new VegasHubFile(this, Path.GetFileName(path), content, m_iconLoader), item));
        }

        /// <summary>
        /// The hub is read in Populate, so enumeration is finished at once.
        /// </summary>
        void IExplorerItemImpl.EnqueueEnumeration(Action onFinished) => onFinished();

        /// <summary>
        /// Reads the container again; a container the hub no longer holds keeps its last state.
        /// </summary>
        void IExplorerItemImpl.Refresh()
        {
            m_container = HubStore.GetContainer(m_container.Id) ?? m_container;
        }

        void IExplorerItemImpl.Delete(Action onFinished) => (this as IHubItemImpl).Delete(false, onFinished);

        /// <summary>
        /// Creates a sub-container of the matching sub-folder kind.
        /// </summary>
        void IExplorerItemImpl.Create(string name, Action onFinished)
        {
            HubStore.CreateContainer(m_container.Id, name, HubDefaultId == HubContainerId.MediaShare ? HubContainerId.MediaShareSubFolder : HubContainerId.VEGASProjectsSubFolder);
            onFinished();
        }

        void IExplorerItemImpl.Move(IExplorerItemImpl source, Action onFinished) => onFinished();
        void IExplorerItemImpl.Copy(IExplorerItemImpl source, Action onFinished) => onFinished();
        void IExplorerItemImpl.Synchronize(Action onFinished) => Download(onFinished);
        void IExplorerItemImpl.Properties(Action onFinished) => onFinished();
        void IExplorerItemImpl.Upload(Action onFinished) => onFinished();
        bool IExplorerItemImpl.Represents(object item) => item == m_container;
        object IExplorerItemImpl.RawData => m_container;

        HubSyncState IHubItemImpl.SyncState => StateOf(m_container.Id, LocalFolder);
        Guid IHubItemImpl.ContentId => default;

        void IHubItemImpl.CleanUp()
        {
            // NoThingToDo
        }

        void IHubItemImpl.UpdateContainer(Action onFinished)
        {
            (this as IExplorerItemImpl).Refresh();
            onFinished();
        }

        /// <summary>
        /// Online: deletes the container from the hub. Otherwise: deletes the local folder.
        /// </summary>
        void IHubItemImpl.Delete(bool online, Action onFinished)
        {
            if (online)
                HubStore.DeleteContainer(m_container.Id);
            else if (Directory.Exists(LocalFolder))
                Directory.Delete(LocalFolder, true);
            onFinished();
        }
    }
}
