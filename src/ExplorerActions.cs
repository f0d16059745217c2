using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace CalsaVel.Vegas.UnifiedExplorer
{
    /// <summary>
    /// What the menus do: hand files to the host, the system's file browser and properties, and the
    /// explorer's own cut, copy, paste, delete and create.
    /// </summary>
    public static class ExplorerActions
    {
        private static List<ExplorerItem> S_RememberedItems = new List<ExplorerItem>();
        private static bool S_IsCut;

        public static bool CanPaste => S_RememberedItems.Count > 0;

        public static void AddToTimeline(List<ExplorerItem> items) => ExplorerUserControl.Windows.Vegas?.AddMediaToTimeline(items.Select(item => item.Location).ToList());

        public static void AddToProject(List<ExplorerItem> items) => ExplorerUserControl.Windows.Vegas?.AddMediaToProject(items.Select(item => item.Location).ToList());

        public static void OpenProject(ExplorerItem item) => ExplorerUserControl.Windows.Vegas?.OpenProject(item.Location);

        public static void OpenInTrimmer(ExplorerItem item) => ExplorerUserControl.Windows.Vegas?.OpenInTrimmer(item.Location);

        public static void OpenInPlayer(ExplorerItem item) => ExplorerUserControl.Windows.Vegas?.OpenInPlayer(item.Location);

        public static void PreviewStart(ExplorerItem item) => ExplorerUserControl.Windows.Vegas?.PreviewStart(item.Location);

        /// <summary>
        /// Opens the system file browser at the item: a folder opened, a file selected in its folder.
        /// A hub folder's local folder is made first, as it may not exist before its first sync.
        /// </summary>
        public static void OpenInExplorer(ExplorerItem item)
        {
            if (item.Impl is IHubItemImpl && item.IsFolder)
                Directory.CreateDirectory(item.Location);
            Process.Start("explorer.exe", item.IsFile ? $"/select,\"{item.Location}\"" : $"\"{item.Location}\"");
        }

        public static void OpenProperties(ExplorerItem item)
        {
            SHObjectProperties(IntPtr.Zero, SHOP_FILEPATH, item.Location, null);
        }

        public static void CutFilesOrFolder(List<ExplorerItem> items) => Remember(items, true);

        public static void CopyFilesOrFolder(List<ExplorerItem> items) => Remember(items, false);

        private static void Remember(List<ExplorerItem> items, bool isCut)
        {
            S_RememberedItems = new List<ExplorerItem>(items);
            S_IsCut = isCut;
        }

        /// <summary>
        /// Moves (after a cut) or copies the remembered items into target. source is the folder a cut
        /// came from. A cut is forgotten after its paste; a copy can be pasted again.
        /// </summary>
        public static void PasteFilesOrFolder(ExplorerItem target, out ExplorerItem source, Action onFinished)
        {
            List<ExplorerItem> items = S_RememberedItems;
            bool isCut = S_IsCut;
            source = isCut ? items.FirstOrDefault()?.Parent : null;
            if (isCut)
                S_RememberedItems = new List<ExplorerItem>();

            Action itemFinished = WhenAllFinished(items.Count, onFinished);
            foreach (ExplorerItem item in items)
            {
                if (isCut)
                    target.Move(item, itemFinished);
                else
                    target.Copy(item, itemFinished);
            }
        }

        public static void DeleteFilesOrFolder(List<ExplorerItem> items, Action onFinished, bool permanently)
        {
            items = new List<ExplorerItem>(items);
            Action itemFinished = WhenAllFinished(items.Count, onFinished);
            foreach (ExplorerItem item in items)
                item.Delete(itemFinished);
        }

        public static void Create(ExplorerItem item, string name, Action onFinished) => item.Create(name, onFinished);

        /// <summary>
        /// Creates destination and copies the folder's files into it, and its subfolders too when
        /// recursive. What the folder holds is taken first, so a folder copied into itself is copied once.
        /// </summary>
        public static void CopyDirectory(string source, string destination, bool recursive)
        {
            var directory = new DirectoryInfo(source);
            FileInfo[] files = directory.GetFiles();
            DirectoryInfo[] subDirectories = directory.GetDirectories();
            Directory.CreateDirectory(destination);
            foreach (FileInfo file in files)
                file.CopyTo(Path.Combine(destination, file.Name));
            if (recursive)
            {
                foreach (DirectoryInfo subDirectory in subDirectories)
                    CopyDirectory(subDirectory.FullName, Path.Combine(destination, subDirectory.Name), true);
            }
        }

        /// <summary>
        /// An action that runs onFinished once, at its count-th call; with none to wait for, at once.
        /// </summary>
        internal static Action WhenAllFinished(int count, Action onFinished)
        {
            if (count == 0)
                onFinished();
            return () =>
            {
                if (--count == 0)
                    onFinished();
            };
        }

        private const uint SHOP_FILEPATH = 0x2;

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern bool SHObjectProperties(IntPtr hwnd, uint shopObjectType, string objectName, string propertyPage);
    }
}
