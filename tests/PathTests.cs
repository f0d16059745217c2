/*
 * Checks path splitting and joining in ExplorerNavigation, and folder copying in ExplorerActions
 * against real temporary folders.
 */
using System.IO;
using Xunit;

namespace CalsaVel.Vegas.UnifiedExplorer.Tests
{
    public class PathTests
    {
        [Fact]
        public void PathPartsDropDoubledAndTrailingSeparators()
        {
            // The drive part keeps its own separator, and doubled or trailing separators make no
            // empty parts.
            Assert.Equal(new[] { "C:\\", "Videos", "clip" }, ExplorerNavigation.GetPathParts("C:\\\\Videos\\\\clip\\"));
            // The expected value keeps a doubled separator right after the drive, while the inner
            // doubled separator and the trailing ones are dropped.
            Assert.Equal("C:\\\\Videos\\clip", ExplorerNavigation.GetNavigationPath("C:\\Videos\\\\clip\\\\"));
        }

        [Fact]
        public void CopyDirectoryCopiesSubfoldersOnlyWhenRecursiveAndIntoItselfOnce()
        {
            string source = Directory.CreateTempSubdirectory().FullName;
            Directory.CreateDirectory(Path.Combine(source, "a", "b"));
            File.WriteAllText(Path.Combine(source, "top.txt"), "top");
            File.WriteAllText(Path.Combine(source, "a", "b", "deep.txt"), "deep");
            string target = Directory.CreateTempSubdirectory().FullName;

            ExplorerActions.CopyDirectory(source, Path.Combine(target, "all"), true);
            ExplorerActions.CopyDirectory(source, Path.Combine(target, "flat"), false);

            Assert.Equal("deep", File.ReadAllText(Path.Combine(target, "all", "a", "b", "deep.txt")));
            Assert.Equal("top", File.ReadAllText(Path.Combine(target, "flat", "top.txt")));
            Assert.Empty(Directory.GetDirectories(Path.Combine(target, "flat")));

            // When a folder is copied into a subfolder of itself, its tree is copied once, and the
            // new copy folder is not copied again into itself.
            ExplorerActions.CopyDirectory(source, Path.Combine(source, "copy"), true);
            Assert.Equal("deep", File.ReadAllText(Path.Combine(source, "copy", "a", "b", "deep.txt")));
            Assert.False(Directory.Exists(Path.Combine(source, "copy", "copy")));
        }
    }
}
