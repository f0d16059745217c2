/*
 * Holds favourite folders as pairs of title and path, loaded once from a JSON file in the settings
 * folder and written back only by Save. Adding skips a path that is already listed, and deleting
 * removes every entry with that path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace CalsaVel.Vegas.UnifiedExplorer
{
    /// <summary>
    /// The user's favourite folders, kept in a file under ExplorerSettings.SettingsPath.
    /// </summary>
    public class Favorites
    {
        public class Favorite
        {
            public string Title { get; set; }
            public string Path { get; set; }
        }

        private static Favorites S_Instance;

        private static string FilePath => Path.Combine(ExplorerSettings.SettingsPath, "Favorites.json");

        /// <summary>Loaded from its file on first use.</summary>
        public static Favorites Instance => S_Instance ??= Load();

        public List<Favorite> Items { get; private set; }

        /// <summary>Paths are compared ignoring case and a trailing separator.</summary>
        public bool IsFavorite(string path) => Items.Any(item => SamePath(item.Path, path));

        public void AddUnique(string title, string path)
        {
            if (!IsFavorite(path))
                Items.Add(new Favorite { Title = title, Path = path });
        }

        public void DeleteByPath(string path) => Items.RemoveAll(item => SamePath(item.Path, path));

        internal static Favorites Load()
        {
            return new Favorites { Items = File.Exists(FilePath) ? JsonSerializer.Deserialize<List<Favorite>>(File.ReadAllText(FilePath)) : new List<Favorite>() };
        }

        public void Save()
        {
            // Creates the settings folder first, since it need not exist before the first save.
            Directory.CreateDirectory(ExplorerSettings.SettingsPath);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Items));
        }

        private static bool SamePath(string a, string b)
        {
            // Example: "C:\Clips\" and "c:\clips" are equal, since both are trimmed of the
            // trailing separator and case is ignored. A null path equals only another null.
            return string.Equals(a?.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar), b?.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar), StringComparison.OrdinalIgnoreCase);
        }
    }
}
