using CalsaVel.MediaSoftware.FileExplorer;
using CalsaVel.Vegas.BelrinorHubIntegration;
using System;

namespace CalsaVel.Vegas.UnifiedExplorer.ExplorerItemImpls
{
    /// <summary>
    /// A project folder: a container of the projects, which the hub can archive.
    /// </summary>
    public class VEGASProjectsSubFolder : VegasHubFolder, IExplorerItemImpl
    {
        public VEGASProjectsSubFolder(VegasHubRoot root, HubContainer container, FileIconsLoader iconLoader) : base(root, container, iconLoader)
        {
        }

        public void ArchiveProject() => HubStore.ArchiveProject(Container.Id);

        /// <summary>
        /// With auto-archive on, archives the project first, so the new archive downloads too.
        /// </summary>
        void IExplorerItemImpl.Synchronize(Action onFinished)
        {
            if (ExplorerSettings.Instance.IsAutoArchiveEnabled)
                ArchiveProject();
            Download(onFinished);
        }
    }
}
