// Stand-in for the host video editor that loads the explorer panel. The host is not rebuilt: its
// texts are the keys' last parts, its preferences are kept in memory (reset when it is started with
// /resetprefs), and its media functions only write each call to the trace.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace CalsaVel.Vegas
{
    public enum TPreferenceBOOLType { MediaHubSupportLibrary, MediaHubEnable, FileExplorerUpdateIfFilesystemChanges }

    public enum TPreferenceStringType { MediaHubDownloadPathName, PrTransitionFilePath }

    public class Vegas
    {
        private readonly Dictionary<TPreferenceBOOLType, bool> m_boolPreferences = new Dictionary<TPreferenceBOOLType, bool>();
        private readonly Dictionary<TPreferenceStringType, string> m_stringPreferences = new Dictionary<TPreferenceStringType, string>();

        public Vegas()
        {
            // The running host is the one the domain manager hands out.
            DomainManager.VegasDomainManager = new DomainManager(this);
        }

        /// <summary>
        /// The localized text of a key: here the part after its last '.', so "UnifiedExplorer.Menu.Rename"
        /// shows "Rename" and "New Folder" stays itself.
        /// </summary>
        public static string LRZ(string key) => key.Substring(key.LastIndexOf('.') + 1);

        public string LongAppName => "Unified Explorer Host";

        /// <summary>True when the host was started with /resetprefs.</summary>
        public bool IsResetPrefs => Environment.GetCommandLineArgs().Contains("/resetprefs", StringComparer.OrdinalIgnoreCase);

        public bool GetPreference(TPreferenceBOOLType type) => !m_boolPreferences.TryGetValue(type, out bool value) || value;

        public string GetPreference(TPreferenceStringType type)
        {
            return m_stringPreferences.TryGetValue(type, out string value)
                ? value
                : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Media Hub");
        }

        public void SetPreference(TPreferenceStringType type, string value) => m_stringPreferences[type] = value;

        public void AddMediaToTimeline(IEnumerable<string> paths) => Record(nameof(AddMediaToTimeline), paths);

        public void AddMediaToProject(IEnumerable<string> paths) => Record(nameof(AddMediaToProject), paths);

        public void OpenProject(string path) => Record(nameof(OpenProject), new[] { path });

        public void OpenInTrimmer(string path) => Record(nameof(OpenInTrimmer), new[] { path });

        public void PreviewStart(string path) => Record(nameof(PreviewStart), new[] { path });

        public void OpenInPlayer(string path) => Record(nameof(OpenInPlayer), new[] { path });

        private void Record(string call, IEnumerable<string> paths)
        {
            foreach (string path in paths)
                Trace.WriteLine($"Host {call}: {path}");
        }
    }

    /// <summary>
    /// Hands out the running host.
    /// </summary>
    public class DomainManager
    {
        private readonly Vegas m_vegas;

        internal DomainManager(Vegas vegas)
        {
            m_vegas = vegas;
        }

        public static DomainManager VegasDomainManager { get; internal set; }

        public Vegas GetVegas() => m_vegas;
    }
}
