// Stand-in for the file-explorer library's enumeration worker: one background thread reads folders
// from disk and calls back on the UI thread's dispatcher.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Threading;

namespace CalsaVel.MediaSoftware.FileExplorer
{
    public static class EnumerationWork
    {
        public enum PathEnumeratedResult { ResultOK, FileNotFound }

        public class PathEnumeratedEventArgs : EventArgs
        {
            public PathEnumeratedResult Result { get; set; }

            public string ResultPath { get; set; }

            public FileSystemNode Node { get; set; }
        }

        private static BlockingCollection<Action> S_Jobs;

        public static Dispatcher UIDispatcher { get; set; }

        public static void Initialize()
        {
            if (S_Jobs != null)
                return;

            var jobs = S_Jobs = new BlockingCollection<Action>();
            new Thread(() =>
            {
                foreach (Action job in jobs.GetConsumingEnumerable())
                    job();
            }) { IsBackground = true, Name = "EnumerationWork" }.Start();
        }

        public static void Quit()
        {
            S_Jobs?.CompleteAdding();
            S_Jobs = null;
        }

        /// <summary>
        /// Enumerates the node, unless that is done already, then calls back on the UI thread.
        /// </summary>
        public static void AddWorkItem(FileSystemNode node, Action<FileSystemNode> onFinished)
        {
            Add(() =>
            {
                if (!node.HasBeenEnumerated)
                    node.System.Enumerate(node);
                return () => onFinished(node);
            });
        }

        /// <summary>
        /// Resolves a typed path part by part from the drives, enumerating each level. Reports ResultOK
        /// with the path's node (for a file, the folder that holds it), or FileNotFound with the
        /// deepest node that exists and its path.
        /// </summary>
        public static void AddPathWorkItem(FileSystem system, string path, Action<PathEnumeratedEventArgs> onFinished)
        {
            Add(() =>
            {
                var args = new PathEnumeratedEventArgs { Result = PathEnumeratedResult.FileNotFound, Node = system.ComputerNode };
                system.Enumerate(system.ComputerNode);
                FileSystemNode node = system.ComputerNode.Children
                    .Where(drive => path.StartsWith(drive.FullPath, StringComparison.OrdinalIgnoreCase))
                    .OrderByDescending(drive => drive.FullPath.Length)
                    .FirstOrDefault();
                if (node != null)
                {
                    string[] parts = path.Substring(node.FullPath.Length).Split(new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string part in parts.Append(null))
                    {
                        if (!node.HasBeenEnumerated)
                            system.Enumerate(node);
                        args.Node = node;
                        args.ResultPath = node.FullPath;
                        node = part == null ? null : node.Children.FirstOrDefault(child => string.Equals(child.Name, part, StringComparison.OrdinalIgnoreCase));
                        if (node == null || node.SpecialType == FileSystemNodeType.File)
                        {
                            args.Result = part == null || node != null ? PathEnumeratedResult.ResultOK : PathEnumeratedResult.FileNotFound;
                            break;
                        }
                    }
                }
                return () => onFinished(args);
            });
        }

        private static void Add(Func<Action> job)
        {
            S_Jobs?.Add(() =>
            {
                Action callback = job();
                UIDispatcher?.BeginInvoke(callback);
            });
        }
    }
}
