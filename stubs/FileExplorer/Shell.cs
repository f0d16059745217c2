// Stand-in for the file-explorer library's shell helpers: shortcut targets, the recycle bin and the
// known media libraries.
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace CalsaVel.MediaSoftware.FileExplorer
{
    public static class LinkHelper
    {
        /// <summary>
        /// The local target path of a shell link (.lnk) file, read from its link info; a link without one
        /// throws.
        /// </summary>
        public static string ResolveShortcut(string path)
        {
            byte[] data = File.ReadAllBytes(path);
            int flags = BitConverter.ToInt32(data, 0x14);
            int offset = 0x4C;
            if ((flags & 0x1) != 0)
                offset += 2 + BitConverter.ToUInt16(data, offset);
            if ((flags & 0x2) == 0 || (BitConverter.ToInt32(data, offset + 0x8) & 0x1) == 0)
                throw new InvalidDataException("The shortcut holds no target path: " + path);

            int basePath = offset + BitConverter.ToInt32(data, offset + 0x10);
            int suffix = offset + BitConverter.ToInt32(data, offset + 0x18);
            return Path.Combine(ReadString(data, basePath), ReadString(data, suffix));
        }

        private static string ReadString(byte[] data, int start)
        {
            int end = Array.IndexOf(data, (byte)0, start);
            return Encoding.Default.GetString(data, start, end - start);
        }
    }

    public static class Win32
    {
        /// <summary>
        /// Moves the file or folder to the recycle bin. A file in use or already gone, or an error
        /// dialog the user cancels, deletes nothing.
        /// </summary>
        public static void MoveFileOrDirToRecycleBin(string path)
        {
            try
            {
                if (Directory.Exists(path))
                    Microsoft.VisualBasic.FileIO.FileSystem.DeleteDirectory(path, Microsoft.VisualBasic.FileIO.UIOption.OnlyErrorDialogs, Microsoft.VisualBasic.FileIO.RecycleOption.SendToRecycleBin);
                else
                    Microsoft.VisualBasic.FileIO.FileSystem.DeleteFile(path, Microsoft.VisualBasic.FileIO.UIOption.OnlyErrorDialogs, Microsoft.VisualBasic.FileIO.RecycleOption.SendToRecycleBin);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is OperationCanceledException)
            {
            }
        }
    }

    public class Library
    {
        public string Path { get; set; }
    }

    public static class LibraryDiscovery
    {
        private static readonly Library[] S_Libraries = new[]
        {
            Environment.SpecialFolder.MyVideos, Environment.SpecialFolder.MyMusic,
            Environment.SpecialFolder.MyPictures, Environment.SpecialFolder.MyDocuments,
        }.Select(folder => new Library { Path = Environment.GetFolderPath(folder) }).Where(library => library.Path.Length > 0).ToArray();

        /// <summary>
        /// The known media library that holds the path, or null.
        /// </summary>
        public static Library FindLibrary(string path)
        {
            return S_Libraries.FirstOrDefault(library => path.StartsWith(library.Path.TrimEnd(System.IO.Path.DirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase));
        }
    }
}
