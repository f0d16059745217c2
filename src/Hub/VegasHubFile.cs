using CalsaVel.MediaSoftware.FileExplorer;
using CalsaVel.Vegas.BelrinorHubIntegration;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace CalsaVel.Vegas.UnifiedExplorer.ExplorerItemImpls
{
    /// <summary>
    /// A file of a hub folder: a content of its container, with or without a local copy, or a file
    /// that is only in the folder's local folder.
    /// </summary>
    public class VegasHubFile : IExplorerItemImpl, IHubItemImpl
    {
        /// <summary>
        /// One menu is shared by every hub file.
        /// </summary>
        private static readonly ContextMenu S_Menu = new VegasHubFileContextMenu();

        private readonly VegasHubFolder m_folder;
        private readonly string m_name;
        private readonly FileIconsLoader m_iconLoader;
        private readonly Lazy<DataTemplate> m_Buttons = new Lazy<DataTemplate>(() => ExplorerUserControl.Windows.Explorer.Resources["FileButtons"] as DataTemplate);
        private HubContent m_content;
        private ExplorerItemIcon m_explorerItemIcon;

        /// <param name="content">Null for a file that is only local.</param>
        public VegasHubFile(VegasHubFolder folder, string name, HubContent content, FileIconsLoader iconLoader)
        {
            m_folder = folder;
            m_name = name;
            m_content = content;
            m_iconLoader = iconLoader;
            m_explorerItemIcon = VegasHubRoot.CreateIcon(iconLoader, LocalPath, true);
        }

        private string LocalPath => Path.Combine(m_folder.LocalFolder, m_name);

        private Guid ContentId => m_content?.Id ?? Guid.Empty;

        /// <summary>
        /// IsSyncing while the content downloads. Otherwise, by its copies: online and local equal in
        /// size and date, Synced; different, Conflicted; only online, Online; only local, Local.
        /// </summary>
        internal static HubSyncState StateOf(HubContent content, string path)
        {
            if (content != null && HubStore.IsDownloading(content.Id))
                return HubSyncState.IsSyncing;
            if (!File.Exists(path))
                return content != null ? HubSyncState.Online : HubSyncState.Unknown;
            if (content == null)
                return HubSyncState.Local;

            var file = new FileInfo(path);
            return file.Length == content.Size && file.LastWriteTimeUtc == content.Date ? HubSyncState.Synced : HubSyncState.Conflicted;
        }

        string IExplorerItemImpl.PathPartName => m_name;
        string IExplorerItemImpl.DisplayName => m_name;
        ExplorerUserControl.FileType IExplorerItemImpl.FileType => ExplorerUserControl.FileType.File;
        string IExplorerItemImpl.TypeName => "File";
        bool IExplorerItemImpl.IsRenamable => false;
        bool IExplorerItemImpl.IsDeletable => true;
        bool IExplorerItemImpl.CanCreate => false;
        DateTime IExplorerItemImpl.Date => m_content != null ? m_content.Date.ToLocalTime() : File.GetLastWriteTime(LocalPath);
        long IExplorerItemImpl.FileSize => m_content != null ? m_content.Size : new FileInfo(LocalPath).Length;
        string IExplorerItemImpl.FileFormat => Path.GetExtension(m_name).TrimStart('.').ToUpperInvariant();
        string IExplorerItemImpl.Location => LocalPath;
        Guid IExplorerItemImpl.Id => ContentId;
        Guid IExplorerItemImpl.ParentId => m_folder.Container.Id;

        /// <summary>
        /// Null while there is no local copy to read.
        /// </summary>
        CalsaVel.MediaSoftware.MediaInfo.MediaInfo IExplorerItemImpl.RequestMediaInfo() => File.Exists(LocalPath) ? MediaInfoCreator.Create(LocalPath) : null;
        IExplorerItemIcon IExplorerItemImpl.ItemIcon => m_explorerItemIcon;
        bool IExplorerItemImpl.IsFavorite => false;
        ContextMenu IExplorerItemImpl.Menu => S_Menu;
        DataTemplate IExplorerItemImpl.Buttons => m_Buttons.Value;

        void IExplorerItemImpl.Rename(string value)
        {
            // NoThingToDo
        }

        void IExplorerItemImpl.Populate(ExplorerItem item, Action<ExplorerItem> append)
        {
            // NoThingToDo
        }

        void IExplorerItemImpl.EnqueueEnumeration(Action onFinished) => onFinished();

        void IExplorerItemImpl.Refresh()
        {
            if (m_content != null)
                m_content = HubStore.GetContent(m_content.Id) ?? m_content;
        }

        void IExplorerItemImpl.Delete(Action onFinished) => (this as IHubItemImpl).Delete(false, onFinished);

        void IExplorerItemImpl.Create(string name, Action onFinished)
        {
            // NoThingToDo
        }

        void IExplorerItemImpl.Move(IExplorerItemImpl source, Action onFinished) => onFinished();
        void IExplorerItemImpl.Copy(IExplorerItemImpl source, Action onFinished) => onFinished();

        /// <summary>
        /// Downloads the content, then calls onFinished on the calling thread. A file that is only
        /// local has nothing to download.
        /// </summary>
        async void IExplorerItemImpl.Synchronize(Action onFinished)
        {
            if (m_content != null)
                await HubStore.Download(new[] { m_content.Id }, m_folder.LocalFolder);
            onFinished();
        }

        void IExplorerItemImpl.Properties(Action onFinished) => onFinished();
        void IExplorerItemImpl.Upload(Action onFinished) => onFinished();
        bool IExplorerItemImpl.Represents(object item) => item != null && item == m_content;
        object IExplorerItemImpl.RawData => m_content;

        HubSyncState IHubItemImpl.SyncState => StateOf(HubStore.GetContent(ContentId), LocalPath);
        Guid IHubItemImpl.ContentId => ContentId;

        void IHubItemImpl.CleanUp()
        {
            // NoThingToDo
        }

        /// <summary>
        /// Reads the content again. A local copy may have come, so the icon is keyed anew.
        /// </summary>
        void IHubItemImpl.UpdateContainer(Action onFinished)
        {
            (this as IExplorerItemImpl).Refresh();
            m_explorerItemIcon = VegasHubRoot.CreateIcon(m_iconLoader, LocalPath, true);
            onFinished();
        }

        /// <summary>
        /// Online: deletes the content from the hub. Otherwise: deletes the local copy, where there is one.
        /// </summary>
        void IHubItemImpl.Delete(bool online, Action onFinished)
        {
            if (!online)
            {
                if (File.Exists(LocalPath))
                    File.Delete(LocalPath);
            }
            else if (m_content != null)
                HubStore.DeleteContent(m_content.Id);
            onFinished();
        }
    }
}
