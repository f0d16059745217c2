/*
 * Checks that ExplorerSettings and Favorites keep their values through save and load, with the
 * settings path set to temporary folders.
 */
using System.IO;
using Xunit;

namespace CalsaVel.Vegas.UnifiedExplorer.Tests
{
    /// <summary>
    /// Settings and favourites share the settings folder, so they run one after the other.
    /// </summary>
    public class SettingsTests
    {
        [Fact]
        public void SettingsKeepAutoArchiveAndResetRestoresTheDefault()
        {
            // The folder named here does not exist yet, so Save has to work without it.
            ExplorerSettings.SettingsPath = Path.Combine(Directory.CreateTempSubdirectory().FullName, "not made yet");
            ExplorerSettings.Reset();

            ExplorerSettings.Instance.IsAutoArchiveEnabled = true;
            ExplorerSettings.Save();
            ExplorerSettings.Reset();
            Assert.False(ExplorerSettings.Instance.IsAutoArchiveEnabled);

            ExplorerSettings.Instance.IsAutoArchiveEnabled = true;
            ExplorerSettings.Save();
            ExplorerSettings.Instance.IsAutoArchiveEnabled = false;
            ExplorerSettings.Read();
            Assert.True(ExplorerSettings.Instance.IsAutoArchiveEnabled);

            // Read after Reset still gives false, so Reset also clears what Save stored, not only
            // the value in memory.
            ExplorerSettings.Reset();
            ExplorerSettings.Read();
            Assert.False(ExplorerSettings.Instance.IsAutoArchiveEnabled);
        }

        [Fact]
        public void FavoritesAreUniqueByPathAndComeBackAfterSave()
        {
            string clips = Path.Combine(Path.GetTempPath(), "Clips");
            var favorites = Favorites.Instance;
            favorites.AddUnique("Clips", clips);
            // The same folder written in upper case with a trailing separator counts as a
            // duplicate, so this add is ignored and Items keeps one entry.
            favorites.AddUnique("Clips again", clips.ToUpperInvariant() + Path.DirectorySeparatorChar);

            Assert.Single(favorites.Items);
            Assert.True(favorites.IsFavorite(clips.ToLowerInvariant() + Path.DirectorySeparatorChar));
            favorites.Save();
            // Load reads back what Save wrote.
            Assert.True(Favorites.Load().IsFavorite(clips));

            favorites.DeleteByPath(clips + Path.DirectorySeparatorChar);
            Assert.False(favorites.IsFavorite(clips));
            Assert.Empty(favorites.Items);
        }
    }
}
