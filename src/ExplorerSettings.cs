using System;
using System.IO;
using System.Text.Json;

namespace CalsaVel.Vegas.UnifiedExplorer
{
    /// <summary>
    /// The explorer's own settings, kept in a file under the user's application data.
    /// </summary>
    public class ExplorerSettings
    {
        private const string FileName = "ExplorerSettings.json";

        public static ExplorerSettings Instance { get; private set; } = new ExplorerSettings();

        /// <summary>This explorer's folder under the user's application data.</summary>
        public static string SettingsPath { get; internal set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "UnifiedExplorer");

        private static string FilePath => Path.Combine(SettingsPath, FileName);

        public bool IsAutoArchiveEnabled { get; set; }

        /// <summary>Loads the settings file; without one, the defaults.</summary>
        public static void Read()
        {
            Instance = File.Exists(FilePath) ? JsonSerializer.Deserialize<ExplorerSettings>(File.ReadAllText(FilePath)) : new ExplorerSettings();
        }

        public static void Save()
        {
            Directory.CreateDirectory(SettingsPath);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Instance));
        }

        /// <summary>Restores the defaults and deletes the settings file.</summary>
        public static void Reset()
        {
            Instance = new ExplorerSettings();
            if (File.Exists(FilePath))
                File.Delete(FilePath);
        }
    }
}
