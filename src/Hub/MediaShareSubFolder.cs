using CalsaVel.MediaSoftware.FileExplorer;
using CalsaVel.Vegas.BelrinorHubIntegration;
using System;
using System.Windows;

namespace CalsaVel.Vegas.UnifiedExplorer.ExplorerItemImpls
{
    /// <summary>
    /// A file drop: a container of the media share, into which local files from anywhere are
    /// uploaded.
    /// </summary>
    public class MediaShareSubFolder : VegasHubFolder, IExplorerItemImpl
    {
        public MediaShareSubFolder(VegasHubRoot root, HubContainer container, FileIconsLoader iconLoader) : base(root, container, iconLoader)
        {
        }

        /// <summary>
        /// Set on a new file drop: its action buttons then offer Upload.
        /// </summary>
        public bool ShowQuickUpload { get; set; }

        DataTemplate IExplorerItemImpl.Buttons => ExplorerUserControl.Windows.Explorer.Resources[ShowQuickUpload ? "UploadButtons" : "FolderButtons"] as DataTemplate;

        /// <summary>
        /// Queues the files picked in a file dialog for upload into the file drop.
        /// </summary>
        void IExplorerItemImpl.Upload(Action onFinished)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog { Multiselect = true };
            if (dialog.ShowDialog() == true)
            {
                foreach (string path in dialog.FileNames)
                    HubStore.QueueUpload(Container.Id, path);
            }
            onFinished();
        }

        /// <summary>
        /// Shows where the hub keeps the file drop.
        /// </summary>
        void IExplorerItemImpl.Properties(Action onFinished)
        {
            VegasUtilities.InformationDialog.ShowDialogOk(Container.Name, HubStore.GetOnlineFolder(Container.Id));
            onFinished();
        }
    }
}
