// Stand-in for the file-explorer library: the tree of the real disk, read with System.IO. The root
// holds "Favorites" (one link per favourite folder) and "Computer" (one node per ready drive).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace CalsaVel.MediaSoftware.FileExplorer
{
    public enum FileSystemNodeType { Folder, File, Drive, Link }

    public enum ExplorerType { Explorer }

    public class FileSystem
    {
        public FileSystem()
        {
            RootNode = new FileSystemNode(this, null, FileSystemNodeType.Folder, "Explorer", string.Empty);
            FavoritesNode = new FileSystemNode(this, RootNode, FileSystemNodeType.Link, "Favorites", "Favorites");
            ComputerNode = new FileSystemNode(this, RootNode, FileSystemNodeType.Folder, "Computer", "Computer");
        }

        public FileSystemNode RootNode { get; }

        public FileSystemNode FavoritesNode { get; }

        public FileSystemNode ComputerNode { get; }

        /// <summary>The favourite folders, as title and path, that enumerating FavoritesNode lists.</summary>
        public List<KeyValuePair<string, string>> Links { get; } = new List<KeyValuePair<string, string>>();

        /// <summary>
        /// Reads the node's children from disk, folders before files, and marks it enumerated. A node
        /// whose path can't be read, whatever the reason, has no children.
        /// </summary>
        public void Enumerate(FileSystemNode node)
        {
            var children = new List<FileSystemNode>();
            if (node == RootNode)
            {
                children.Add(FavoritesNode);
                children.Add(ComputerNode);
            }
            else if (node == FavoritesNode)
            {
                children.AddRange(Links.Select(link => new FileSystemNode(this, node, FileSystemNodeType.Link, link.Key, link.Value)));
            }
            else if (node == ComputerNode)
            {
                foreach (DriveInfo drive in DriveInfo.GetDrives().Where(d => d.IsReady))
                {
                    // Drive nodes are kept, so the items already shown for them stay valid.
                    children.Add(node.Children.FirstOrDefault(c => c.Name == drive.Name)
                        ?? new FileSystemNode(this, node, FileSystemNodeType.Drive, drive.Name, drive.RootDirectory.FullName));
                }
            }
            else if (node.SpecialType != FileSystemNodeType.File)
            {
                try
                {
                    var directory = new DirectoryInfo(node.FullPath);
                    children.AddRange(directory.EnumerateDirectories().Select(d => new FileSystemNode(this, node, FileSystemNodeType.Folder, d.Name, d.FullName)));
                    children.AddRange(directory.EnumerateFiles().Select(f => new FileSystemNode(this, node, FileSystemNodeType.File, f.Name, f.FullName)));
                }
                catch (Exception)
                {
                    children.Clear();
                }
            }

            lock (node)
            {
                node.Children = children;
                node.HasBeenEnumerated = true;
            }
        }

        /// <summary>
        /// Renames the file or folder on disk and the node with it. A name that exists already, an
        /// empty or invalid name, or a file in use leaves both as they are.
        /// </summary>
        public void Rename(FileSystemNode node, string newName)
        {
            string newPath = Path.Combine(Path.GetDirectoryName(node.FullPath), newName);
            try
            {
                if (Directory.Exists(node.FullPath))
                    Directory.Move(node.FullPath, newPath);
                else
                    File.Move(node.FullPath, newPath);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
            {
                return;
            }

            lock (node)
            {
                node.Name = newName;
                node.FullPath = newPath;
                // The children's paths changed with it.
                node.ClearForRefresh();
            }
        }
    }

    public class FileSystemNode
    {
        public FileSystemNode(FileSystem system, FileSystemNode parent, FileSystemNodeType type, string name, string fullPath)
        {
            System = system;
            Parent = parent;
            SpecialType = type;
            Name = name;
            FullPath = fullPath;
            if (type == FileSystemNodeType.File)
            {
                var file = new FileInfo(fullPath);
                FileSize = file.Length;
                ModifiedDate = file.LastWriteTime;
                FileType = file.Extension.TrimStart('.').ToUpperInvariant();
            }
            else if (Directory.Exists(fullPath))
            {
                ModifiedDate = Directory.GetLastWriteTime(fullPath);
            }
        }

        public FileSystem System { get; }

        public FileSystemNode Parent { get; }

        public FileSystemNodeType SpecialType { get; }

        public string Name { get; internal set; }

        public string DisplayName => Name;

        public string FullPath { get; internal set; }

        /// <summary>Only plain files and folders can be renamed or deleted.</summary>
        public bool NoRename => Parent == null || Parent.Parent == null || SpecialType == FileSystemNodeType.Drive || SpecialType == FileSystemNodeType.Link;

        public bool NoDelete => NoRename;

        public DateTime ModifiedDate { get; }

        public long FileSize { get; }

        /// <summary>The type text of a file, its extension in capitals; empty for the others.</summary>
        public string FileType { get; } = string.Empty;

        public List<FileSystemNode> Children { get; internal set; } = new List<FileSystemNode>();

        public bool HasChildren => Children.Count > 0;

        public bool HasBeenEnumerated { get; internal set; }

        public void ClearForRefresh()
        {
            Children = new List<FileSystemNode>();
            HasBeenEnumerated = false;
        }
    }
}
