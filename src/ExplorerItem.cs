/*
 * Wraps one IExplorerItemImpl as a bindable WPF node for the explorer tree and list views,
 * forwarding most properties and file operations to Impl and raising PropertyChanged so bindings
 * refresh. Children are filled lazily: reading Items asks Impl to enumerate, and its completion
 * callback runs Populate, which sorts results into folder children (m_items) and FileItems. Media
 * details, thumbnails and icons are also loaded on demand and pushed back through setters that
 * raise change notifications. Hub update events enter through UpdateViewAction, which finds the
 * matching node anywhere below this one and refreshes its sync state, container, media info and
 * view.
 */
using CalsaVel.MediaSoftware.MediaInfo;
using CalsaVel.Vegas.UnifiedExplorer.HubClient;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using static CalsaVel.Vegas.UnifiedExplorer.ExplorerUserControl;

namespace CalsaVel.Vegas.UnifiedExplorer
{
    /// <summary>
    /// Silences CA1416 platform-compatibility warnings for the whole class.
    /// </summary>
    [SuppressMessage("Style", "CA1416")]
    public class ExplorerItem : INotifyPropertyChanged
    {
        #region Fields

        /// <summary>
        /// Back end every property and operation delegates to; set once in the constructor and read
        /// by almost every member, so it must never be null.
        /// </summary>
        public IExplorerItemImpl Impl { get; private set; }

        /// <summary>
        /// Local override of the hub sync state; Unknown means "defer to the hub implementation" in
        /// the SyncState getter.
        /// </summary>
        private HubSyncState _hubSyncState;
        /// <summary>
        /// Cached display title, filled from Impl.DisplayName on first read.
        /// </summary>
        private string m_title;

        private bool m_IsExpanded;

        private int m_CountMediaOnTime;
        private bool m_IsNetworkOrHasItems;

        private bool m_IsSelected;
        /// <summary>
        /// Snapshot of the global setting taken when the item is constructed; later changes to
        /// ExplorerSettings are not picked up unless the property is set.
        /// </summary>
        private bool m_IsAutoArchiveEnabled = ExplorerSettings.Instance.IsAutoArchiveEnabled;

        private Visibility m_NameEditorVisibility = Visibility.Collapsed;
        private Visibility m_NameEditorVisibilityLV = Visibility.Collapsed;

        /// <summary>
        /// Guards m_MediaInfoLoadingState and m_MediaInfo, which the media-info loader callback and
        /// UI-side property reads can touch concurrently.
        /// </summary>
        private readonly object m_lock = new object();

        private LoadingState m_MediaInfoLoadingState = LoadingState.None;
        private MediaInfo m_MediaInfo;
        /// <summary>
        /// Created once so the same delegate instance is passed to MediaInfoLoader.Enqueue and
        /// later to RaisePriority.
        /// </summary>
        private Action m_loadMediaInfo;

        private BitmapSource m_thumbnail;
        private BitmapSource m_icon;

        /// <summary>
        /// Folder children only; files go to FileItems. ItemsCollectionView wraps this exact
        /// instance.
        /// </summary>
        private ObservableCollection<ExplorerItem> m_items = new ObservableCollection<ExplorerItem>();
        public ObservableCollection<ExplorerItem> FileItems { get; } = new ObservableCollection<ExplorerItem>();

        #endregion

        #region Constructors

        /// <summary>
        /// Order matters: Impl must be set before Initialize reads Location, Initialize must create
        /// m_loadMediaInfo before PreloadMediaInfo may enqueue it, and CustomSort needs m_items
        /// already constructed.
        /// </summary>
        public ExplorerItem(IExplorerItemImpl impl, ExplorerItem parent)
        {
            this.Impl = impl;
            this.Parent = parent;
            this.ToolTip = new ExplorerToolTip();

            this.Initialize();
            this.PreloadMediaInfo();
            CustomSort();
        }

        #endregion

        #region Initialization

        private void Initialize()
        {
            m_loadMediaInfo = () => MediaInfo = Impl.RequestMediaInfo();
            // Seeds the network flag so network folders can show an expander before they are
            // enumerated; Populate later overwrites it.
            m_IsNetworkOrHasItems = IsNetworkDrive();
        }

        #endregion

        #region Implementation

        /// <summary>
        /// Takes the root of Location and treats it as network when it is a UNC root, or when
        /// DriveInfo reports DriveType.Network. For example "C:\Media\a.mp4" gives root "C:\" and
        /// is checked via DriveInfo, while a "\\host\share\..." path is UNC and returns true
        /// directly. Empty Location, an empty root for a relative path, or any exception from Uri
        /// or DriveInfo all yield false.
        /// </summary>
        private bool IsNetworkDrive()
        {
            bool isNetwork = false;
            try
            {
                if (!string.IsNullOrEmpty(Location))
                {
                    string rootPath = Path.GetPathRoot(Location);
                    if (!string.IsNullOrEmpty(rootPath))
                    {
                        var uri = new Uri(rootPath, UriKind.Absolute);
                        if (!uri.IsUnc)
                        {
                            DriveInfo driveInfo = new DriveInfo(rootPath);
                            if (driveInfo.DriveType == DriveType.Network)
                                isNetwork = true;
                        }
                        else
                        {
                            isNetwork = true;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return isNetwork;
        }

        /// <summary>
        /// Resets Impl, detaches and clears all children, then refills synchronously; Populate only
        /// runs its body when both child collections are empty, which the clear guarantees here.
        /// </summary>
        public void Refresh()
        {
            Impl.Refresh();
            RemoveAllChildItems();
            Populate();
        }

        public void Delete(Action onFinished)
        {
            Impl.Delete(onFinished);
        }

        public void Create(string name, Action onFinished)
        {
            Impl.Create(name, onFinished);
        }

        public void Move(ExplorerItem source, Action onFinished)
        {
            Impl.Move(source.Impl, onFinished);
        }

        public void Copy(ExplorerItem source, Action onFinished)
        {
            Impl.Copy(source.Impl, onFinished);
        }

        public void Synchronize(Action onFinished)
        {
            Impl.Synchronize(onFinished);
        }

        public void Properties(Action onFinished)
        {
            Impl.Properties(onFinished);
        }

        public void Upload(Action onFinished)
        {
            Impl.Upload(onFinished);
        }

        /// <summary>
        /// Recurses depth-first through folder and file children before releasing this item's own
        /// hub resources; non-hub items only have their children cleaned up. Reading Items here
        /// also goes through EnqueueEnumeration.
        /// </summary>
        public void CleanUp()
        {
            foreach (var item in Items)
            {
                item.CleanUp();
            }
            foreach (var item in FileItems)
            {
                item.CleanUp();
            }

            if (Impl is IHubItemImpl hubItem)
            {
                hubItem.CleanUp();
            }
        }
        
        public bool Represents(object node)
        {
            return Impl.Represents(node);
        }

        public object RawData => Impl.RawData;

        public bool IsFile => FileType == FileType.File;

        public bool IsFolder => FileType == FileType.Folder || FileType == FileType.Drive;

        public bool IsDrive => FileType == FileType.Drive;

        /// <summary>
        /// Case-insensitive check of the extension, so "clip.LNK" counts; any exception while
        /// reading the path is treated as not a link.
        /// </summary>
        public bool IsLink()
        {
            try
            {
                if (!string.IsNullOrEmpty(this.Location))
                {
                    var extension = Path.GetExtension(this.Location).ToLower();
                    if (extension == ".lnk")
                    {
                        return true;
                    }
                }
            }
            catch
            {
            }

            return false;
        }
        #endregion

        #region Icon and Thumbnail loading

        public void IconLargeLoaded(BitmapSource icon)
        {
            this.Thumb = icon;
        }

        public void IconSmallLoaded(BitmapSource icon)
        {
            this.Icon = icon;
        }

        #endregion

        #region Update View

        /// <summary>
        /// Pre-order depth-first search: returns the item itself if it matches, otherwise the first
        /// match among its descendants, with folders searched before files at each level. A null
        /// item returns null. Reading item.Items during the walk also requests enumeration for
        /// every visited node.
        /// </summary>
        public static  ExplorerItem FindExplorerItem(ExplorerItem item, Func<ExplorerItem, bool> predicate)
        {
            if (item == null || predicate(item))
                return item;

            return FindExplorerItem(item.Items, item.FileItems, predicate);
        }

        /// <summary>
        /// Accepts non-generic sequences and filters with OfType, so entries that are not
        /// ExplorerItem are skipped rather than causing a cast failure.
        /// </summary>
        public static ExplorerItem FindExplorerItem(System.Collections.IEnumerable folderItems, System.Collections.IEnumerable fileItems, Func<ExplorerItem, bool> predicate)
        {
            // Folders First
            foreach (var child in folderItems.OfType<ExplorerItem>())
            {
                var r = FindExplorerItem(child, predicate);
                if (r != null)
                    return r;
            }
            // Files
            foreach (var child in fileItems.OfType<ExplorerItem>())
            {
                var r = FindExplorerItem(child, predicate);
                if (r != null)
                    return r;
            }

            return null;
        }

        /// <summary>
        /// Runs synchronously on the UI dispatcher because it mutates bound properties and
        /// collections. The target is matched by either its Id or its hub ContentId, so an update
        /// carrying a content id still finds the node.
        /// </summary>
        public void UpdateViewAction(object sender, UpdateViewInfo info)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                var item = FindExplorerItem(this, element => element.Id == info.Id || element.ContentId == info.Id);
                if (item != null)
                {
                    if (item.IsFile)
                    {
                        // A newly synced file has new content: its container is updated first,
                        // then Thumb and Icon are cleared so the next binding read reloads them
                        // from Impl.ItemIcon.
                        if (info.SyncState == HubSyncState.Synced)
                        {
                            if (item.Impl is IHubItemImpl hubImpl)
                            {
                                Action onFinished = () =>
                                {
                                    item.Thumb = null;
                                    item.Icon = null;
                                    item.UpdateViewFile(info);
                                };
                                hubImpl.UpdateContainer(onFinished);
                            }
                        }
                        else
                        {
                            item.UpdateViewFile(info);
                        }
                    }
                    else if (item.IsFolder)
                    {
                        // Non-hub folders are ignored; hub folders update their container before
                        // the view is refreshed.
                        var hubImpl = item.Impl as IHubItemImpl;
                        if (hubImpl != null)
                        {
                            Action onFinished = () => { item.UpdateViewFolder(info); };
                            hubImpl.UpdateContainer(onFinished);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Synced is sticky: once the item is Synced, later non-synced infos do not lower it. An
        /// Unknown info state falls back to the hub implementation's own state.
        /// </summary>
        public void UpdateViewFolder(UpdateViewInfo info)
        {
            if (Impl is IHubItemImpl hubImpl)
            {
                if (SyncState != HubSyncState.Synced)
                {
                    SyncState = info.SyncState != HubSyncState.Unknown ? info.SyncState : hubImpl.SyncState;
                }
                
                // A selected folder is refreshed through the navigation tree so the current view
                // stays consistent; otherwise the node just reloads its own children.
                if (IsSelected)
                {
                    ExplorerUserControl.Windows.Navigation.RefreshTreeView(this);
                }
                else
                {
                    Refresh();
                }
              
                OnPropertyChanged(nameof(Title));
            }
        }

        /// <summary>
        /// Only hub items react. A Synced info re-raises the content-related properties and reloads
        /// media info directly from Impl, bypassing MediaInfoLoader; the MediaInfo setter marks it
        /// Ready and notifies the dependent properties.
        /// </summary>
        public void UpdateViewFile(UpdateViewInfo info)
        {
            AdvancedDebugOutput.DebugLog(AdvancedDebugOutput.DebugType.VegasHub, "UpdateView " + info.SyncState.ToString() + " " + info.Id.ToString());
            if (Impl is IHubItemImpl hubImpl)
            {
                if (info.SyncState == HubSyncState.Synced)
                {
                    OnPropertyChanged(nameof(Thumb));
                    OnPropertyChanged(nameof(Icon));
                    OnPropertyChanged(nameof(Buttons));
                    OnPropertyChanged(nameof(FileSize));
                    OnPropertyChanged(nameof(FileFormat));

                    MediaInfo = Impl.RequestMediaInfo();
                    SyncState = HubSyncState.Synced;
                }
                else
                {
                    // Same sticky rule as in UpdateViewFolder: a Synced item keeps that state.
                    if (SyncState != HubSyncState.Synced)
                    {
                        SyncState = info.SyncState != HubSyncState.Unknown ? info.SyncState : hubImpl.SyncState;
                    }
                }
            }
        }
        
        #endregion



        #region ExplorerItem Properties

        public ExplorerItem Parent { get; set; }

        public ExplorerToolTip ToolTip { get; set; }

        public string AutomationId
        {
            get { return this.Title; }
        }

        public string PathPartName
        {
            get { return Impl.PathPartName; }
        }

        public bool IsRenamable
        {
            get { return Impl.IsRenamable; }
        }

        public string Type
        {
            get { return Impl.TypeName; }
        }

        public FileType FileType
        {
            get { return Impl.FileType; }
        }

        public DateTime Date
        {
            get { return Impl.Date; }
        }

        public long FileSize
        {
            get { return Impl.FileSize; }
        }

        public string FileFormat
        {
            get { return Impl.FileFormat; }
        }

        /// <summary>
        /// Favorite status is inherited: an item counts as favorite if it or any ancestor in the
        /// Parent chain is marked favorite.
        /// </summary>
        public bool IsFavorite
        {
            get { return Impl.IsFavorite || ((Parent != null) && Parent.IsFavorite); }
        }

        public string Location
        {
            get { return Impl.Location; }
        }

        public bool IsDeletable
        {
            get { return Impl.IsDeletable; }
        }

        public bool CanCreate
        {
            get { return Impl.CanCreate; }
        }

        /// <summary>
        /// For hub items a stored Unknown defers to hubImpl.SyncState; the setter compares against
        /// the stored field only, so setting Unknown restores that fallback.
        /// </summary>
        public HubSyncState SyncState
        {
            get
            {
                if ( Impl is IHubItemImpl hubImpl)
                {
                    return _hubSyncState != HubSyncState.Unknown ? _hubSyncState : hubImpl.SyncState;
                }
                return _hubSyncState;
            }
            set
            {
                if (_hubSyncState == value)
                    return;
                _hubSyncState = value;
                OnPropertyChanged(nameof(SyncState));
            }
        }

        public Guid Id => Impl.Id;

        /// <summary>
        /// Non-hub items have no content id and return a default Guid.
        /// </summary>
        public Guid ContentId
        {
            get
            {
                if (Impl is IHubItemImpl hubImpl)
                {
                    return hubImpl.ContentId;
                }
                return new System.Guid();
            }
        }

        public string Title
        {
            // An empty or null cache is reloaded, so setting an empty title makes the next read
            // return Impl.DisplayName again.
            get
            {
                if (string.IsNullOrEmpty(m_title))
                    m_title = Impl.DisplayName;
                return m_title;
            }
            set
            {
                // Titles of non-renamable items silently ignore new values and raise no
                // notification; renamable ones update the cache before calling Impl.Rename.
                if (value != m_title)
                    if (IsRenamable)
                    {
                        m_title = value;
                        Impl.Rename(value);
                        OnPropertyChanged(nameof(Title));
                    }
            }
        }

        public bool IsExpanded
        {
            get { return this.m_IsExpanded; }
            set
            {
                if (this.m_IsExpanded != value)
                {
                    this.m_IsExpanded = value;
                    this.OnPropertyChanged(nameof(IsExpanded));
                }
                if (this.m_IsExpanded == true)
                {
                    // Reading Items here is what queues enumeration once the node is expanded.
                    _ = this.Items;
                }
            }
        }

        public int CountMediaOnTime
        {
            get { return this.m_CountMediaOnTime; }
            set
            {
                if (this.m_CountMediaOnTime != value)
                {
                    this.m_CountMediaOnTime = value;
                    this.OnPropertyChanged(nameof(CountMediaOnTime));
                }
            }
        }

        public bool IsNetworkOrHasItems
        {
            // Also true whenever folder children exist; note the getter reads Items, which
            // requests enumeration.
            get { return m_IsNetworkOrHasItems || Items.Count > 0; }
            set
            {
                if (m_IsNetworkOrHasItems != value)
                {
                    m_IsNetworkOrHasItems = value;
                    OnPropertyChanged(nameof(IsNetworkOrHasItems));
                }
            }
        }

        public bool IsSelected
        {
            get { return m_IsSelected; }
            set
            {
                if (m_IsSelected != value)
                {
                    m_IsSelected = value;
                    OnPropertyChanged(nameof(IsSelected));
                }
            }
        }

        public bool IsAutoArchiveEnabled
        {
            get { return m_IsAutoArchiveEnabled; }
            set
            {
                if (m_IsAutoArchiveEnabled != value)
                {
                    m_IsAutoArchiveEnabled = value;
                    OnPropertyChanged(nameof(IsAutoArchiveEnabled));
                }
            }
        }

        public Visibility NameEditorVisibility
        {
            get { return m_NameEditorVisibility; }
            set
            {
                if (m_NameEditorVisibility == value)
                    return;

                m_NameEditorVisibility = value;
                OnPropertyChanged(nameof(NameEditorVisibility));
            }
        }

        public Visibility NameEditorVisibilityLV
        {
            get { return m_NameEditorVisibilityLV; }
            set
            {
                if (m_NameEditorVisibilityLV == value)
                    return;

                m_NameEditorVisibilityLV = value;
                OnPropertyChanged(nameof(NameEditorVisibilityLV));
            }
        }

        #endregion

        #region MediaInfo Properties

        public void RaiseContentMediaInfoPriority()
        {
            // Walks the children in reverse, folders then files; only those whose media info is
            // still Loading have their job priority raised.
            foreach (var item in this.Items.Reverse())
                item.RaiseMediaInfoJobPriority();
            foreach (var item in this.FileItems.Reverse())
                item.RaiseMediaInfoJobPriority();
        }

        /// <summary>
        /// Read only in the constructor, so changing it affects items created afterwards.
        /// </summary>
        public static bool IsMediaInfoPreloadEnabled { get; set; }

        private void PreloadMediaInfo()
        {
            if (IsMediaInfoPreloadEnabled)
            {
                LoadMediaInfo();
            }
        }

        /// <summary>
        /// Enqueues at most one load per item: the None to Loading transition is made under the
        /// lock, so concurrent callers cannot enqueue twice.
        /// </summary>
        private void LoadMediaInfo()
        {
            lock (m_lock)
            {
                if (m_MediaInfoLoadingState == LoadingState.None)
                {
                    m_MediaInfoLoadingState = LoadingState.Loading;
                    MediaInfoLoader.Enqueue(m_loadMediaInfo);
                }
            }
        }

        /// <summary>
        /// Never blocks waiting for data: None starts a load and returns null, Loading bumps the
        /// job's priority and returns null, Ready returns the stored value. LoadMediaInfo and
        /// RaiseMediaInfoJobPriority take m_lock again, which is allowed because C# lock is
        /// re-entrant on the same thread.
        /// </summary>
        private MediaInfo RequestMediaInfo()
        {
            lock (m_lock)
            {
                switch (m_MediaInfoLoadingState)
                {
                    case LoadingState.None:
                        {
                            LoadMediaInfo();
                            // LoadMediaInfo has just set the state to Loading, so this raises the
                            // new job's priority because something is already asking for the data.
                            RaiseMediaInfoJobPriority();
                            return null;
                        }
                    case LoadingState.Loading:
                        {
                            RaiseMediaInfoJobPriority();
                            return null;
                        }
                    case LoadingState.Ready:
                        {
                            return m_MediaInfo;
                        }
                }
            }
            return null;
        }

        private void RaiseMediaInfoJobPriority()
        {
            lock (m_lock)
            {
                if (m_MediaInfoLoadingState == LoadingState.Loading)
                {
                    MediaInfoLoader.RaisePriority(m_loadMediaInfo);
                }
            }
        }

        /// <summary>
        /// Reading is what triggers loading; writing (from the loader delegate or UpdateViewFile)
        /// marks the data Ready even when the value is null, so a null result is not retried.
        /// </summary>
        private MediaInfo MediaInfo
        {
            get { return RequestMediaInfo(); }
            set
            {
                lock (m_lock)
                {
                    m_MediaInfoLoadingState = LoadingState.Ready;
                    m_MediaInfo = value;
                }

                // raise MediaInfo dependent properties
                NotifyMediaInfoDependentProperties();
            }
        }

        /// <summary>
        /// Bindings first read null while loading; these notifications make them read again and get
        /// the Ready value. Any new MediaInfo-based property must be added here or its binding will
        /// stay empty.
        /// </summary>
        private void NotifyMediaInfoDependentProperties()
        {
            // raise MediaInfo dependent properties
            OnPropertyChanged(nameof(Width));
            OnPropertyChanged(nameof(Height));
            OnPropertyChanged(nameof(PixelCount));
            OnPropertyChanged(nameof(Resolution));
            OnPropertyChanged(nameof(Duration));
            OnPropertyChanged(nameof(VideoFormat));
            OnPropertyChanged(nameof(FrameRate));
            OnPropertyChanged(nameof(FieldOrder));
            OnPropertyChanged(nameof(DisplayAspectRatio));
            OnPropertyChanged(nameof(BitRate));
            OnPropertyChanged(nameof(BitDepth));
            OnPropertyChanged(nameof(ChromaSubsampling));
            OnPropertyChanged(nameof(ColorSpace));
            OnPropertyChanged(nameof(BitRateString));

            OnPropertyChanged(nameof(AudioFormat));
            OnPropertyChanged(nameof(AudioChannels));
            OnPropertyChanged(nameof(AudioSampleRate));
            OnPropertyChanged(nameof(AudioBitRate));
            OnPropertyChanged(nameof(AudioBitRateString));
        }

        /// <summary>
        /// Each of these getters goes through RequestMediaInfo and so may start or prioritise a
        /// load and return null until it finishes.
        /// </summary>
        public int? Width => MediaInfo?.Width;

        public int? Height => MediaInfo?.Height;

        /// <summary>
        /// Lifted multiplication: null if either side is null, e.g. 1920 by 1080 gives 2073600.
        /// </summary>
        public int? PixelCount => Width * Height;

        /// <summary>
        /// Only built when both dimensions are known; otherwise null rather than a zero size.
        /// </summary>
        public Size? Resolution => (Width.HasValue && Height.HasValue) ? new Size(Width.Value, Height.Value) : (Size?)null;

        public int? Duration => MediaInfo?.Duration;

        public string VideoFormat => MediaInfo?.Format;

        public double? FrameRate => MediaInfo?.FrameRate;

        public string FieldOrder => MediaInfo?.FieldOrder;

        public double? DisplayAspectRatio => MediaInfo?.DisplayAspectRatio;

        public int? BitRate => MediaInfo?.BitRate;

        public int? BitDepth => MediaInfo?.BitDepth;

        public string ChromaSubsampling => MediaInfo?.ChromaSubsampling;

        public string ColorSpace => MediaInfo?.ColorSpace;

        public string BitRateString => MediaInfo?.BitRateString;

        public string AudioFormat => MediaInfo?.AudioFormat;

        public int? AudioChannels => MediaInfo?.AudioChannels;

        public int? AudioSampleRate => MediaInfo?.AudioSampleRate;

        public int? AudioBitRate => MediaInfo?.AudioBitRate;

        public string AudioBitRateString => MediaInfo?.AudioBitRateString;

        #endregion

        #region Thumbnail and Icons

        public BitmapSource Thumb
        {
            get
            {
                // The large icon arrives through the IconLargeLoaded callback, whose Thumb setter
                // raises PropertyChanged; until then a default icon is returned, and each read
                // while nothing is stored issues another load request.
                if (m_thumbnail == null)
                {
                    // Workaround: ThumbnailManager will not raise PropertyChanged event, so we have to rely on Callback mechanism here.
                    Impl.ItemIcon.LoadIconLarge(IconLargeLoaded);

                    // Use default icon as temporarily solution for missing thumbnail.
                    return Impl.ItemIcon.GetDefaultIconLarge();
                }

                return m_thumbnail;
            }

            set
            {
                m_thumbnail = value;
                OnPropertyChanged(nameof(Thumb));
            }
        }

        public BitmapSource Icon
        {
            get
            {
                // Unlike Thumb there is no placeholder: the getter returns null until
                // IconSmallLoaded stores the result and notifies.
                if (m_icon == null)
                {
                    Impl.ItemIcon.LoadIconSmall(IconSmallLoaded);
                }
                return m_icon;
            }

            set
            {
                m_icon = value;
                OnPropertyChanged(nameof(Icon));
            }
        }

        public void ClearPendingThumbnailJobs()
        {
            Impl.ItemIcon.ClearPendingThumbnailJobs();
        }

        public DataTemplate XamlIcon
        {
            get { return Impl.ItemIcon.GetXamlIcon(); }
        }

        #endregion

        #region Popup Menu

        public ContextMenu Menu => Impl.Menu;

        #endregion

        public DataTemplate Buttons => Impl.Buttons;

        #region TreeView Pupulation

        public event EventHandler ChildEnumerationCompleted;
        
        /// <summary>
        /// Fills children only when both collections are empty, so repeated enumeration completions
        /// do not duplicate entries. Impl.Populate hands each created child to the callback, which
        /// routes files to FileItems and everything else to m_items. The completion event fires
        /// only when something was added, and IsNetworkOrHasItems is then set from folder children
        /// alone, replacing the network flag set in Initialize.
        /// </summary>
        private void Populate()
        {
            if (m_items.Count == 0 && FileItems.Count == 0)
            {
                Impl.Populate(this, item =>
                {
                    if (item.IsFile)
                    {
                        FileItems.Add(item);
                    }
                    else
                    {
                        m_items.Add(item);
                    }
                });

                if (m_items.Count > 0 || FileItems.Count > 0)
                {
                    ChildEnumerationCompleted?.Invoke(this, EventArgs.Empty);
                }

                IsNetworkOrHasItems = (m_items.Count > 0);
            }
        }
        
        /// <summary>
        /// Network drives defer enumeration until the node is expanded or selected, so merely
        /// displaying or touching them does not hit the network; the drive check is recomputed on
        /// every call.
        /// </summary>
        private void EnqueueEnumeration()
        {
            if (IsNetworkDrive() && !IsExpanded && !IsSelected)
                return;

            Impl.EnqueueEnumeration(EnumerationComplete);
        }

        private void EnumerationComplete()
        {
            // Locking on Impl serialises Populate for this back end, so completions arriving from
            // different threads cannot fill the collections at the same time.
            lock (Impl)
            {
                Populate();
            }
        }
        #endregion

        #region ExplorerItem Populate

        public ObservableCollection<ExplorerItem> Items
        {
            get
            {
                // Every read, including internal ones, asks Impl to enumerate; Populate's empty
                // check keeps repeated completions from adding duplicates.
                EnqueueEnumeration();
                return m_items;
            }
            private set => m_items = value;
        }

        /// <summary>
        /// Folder children are cleaned up and then cleared recursively before the collections are
        /// emptied; since CleanUp already recurses, deeper items are cleaned more than once.
        /// </summary>
        public void RemoveAllChildItems()
        {
            foreach(var item in Items)
            {
                item.CleanUp();
                item.RemoveAllChildItems();
            }
            foreach (var item in FileItems)
            {
                item.CleanUp();
            }

            Items.Clear();
            FileItems.Clear();
        }

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given name; all callers here pass an explicit property
        /// name, and a null name is the WPF convention for all properties changed.
        /// </summary>
        private void OnPropertyChanged(string name = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        #endregion

        #region       ListView Sorting

        public ListCollectionView ItemsCollectionView { get; set; }

        
        /// <summary>
        /// Only folder children (m_items) are sorted. Top-level nodes whose Type is "Explorer" or
        /// whose PathPartName is "Computer" keep the order Impl produced; all others use
        /// TreeNodeComparer with live sorting, so items are re-sorted as they are added or change.
        /// </summary>
        private void CustomSort()
        {
            ItemsCollectionView = new ListCollectionView(m_items);

            if (Type == "Explorer" || PathPartName == "Computer")
                return;

            ItemsCollectionView.CustomSort = new TreeNodeComparer();
            ItemsCollectionView.IsLiveSorting = true;
        }

        #endregion
    }
}
