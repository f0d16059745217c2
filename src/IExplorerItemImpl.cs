using System;
using System.Windows;
using System.Windows.Controls;

namespace CalsaVel.Vegas.UnifiedExplorer
{
    /// <summary>
    /// What an ExplorerItem shows and does for one kind of entry: a disk node or a hub item.
    /// </summary>
    public interface IExplorerItemImpl
    {
        string PathPartName { get; }
        string DisplayName { get; }
        ExplorerUserControl.FileType FileType { get; }
        string TypeName { get; }
        bool IsRenamable { get; }
        bool IsDeletable { get; }
        bool CanCreate { get; }
        DateTime Date { get; }
        long FileSize { get; }
        string FileFormat { get; }
        string Location { get; }
        Guid Id { get; }
        Guid ParentId { get; }
        MediaSoftware.MediaInfo.MediaInfo RequestMediaInfo();
        IExplorerItemIcon ItemIcon { get; }
        bool IsFavorite { get; }
        ContextMenu Menu { get; }
        DataTemplate Buttons { get; }

        void Rename(string value);
        /// <summary>Hands a new child item for each enumerated child to append.</summary>
        void Populate(ExplorerItem item, Action<ExplorerItem> append);
        /// <summary>Enumerates the children, then calls onFinished on the UI thread.</summary>
        void EnqueueEnumeration(Action onFinished);
        void Refresh();
        void Delete(Action onFinished);
        void Create(string name, Action onFinished);
        void Move(IExplorerItemImpl source, Action onFinished);
        void Copy(IExplorerItemImpl source, Action onFinished);
        void Synchronize(Action onFinished);
        void Properties(Action onFinished);
        void Upload(Action onFinished);
        bool Represents(object item);
        object RawData { get; }
    }
}
