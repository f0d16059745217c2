using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace CalsaVel.Vegas.UnifiedExplorer.Tests
{
    internal static class TestSettingsFolder
    {
        /// <summary>
        /// Points the user's configuration folder, and with it ExplorerSettings.SettingsPath, at a new
        /// temporary folder before any test runs.
        /// </summary>
        [ModuleInitializer]
        internal static void Initialize()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateTempSubdirectory().FullName);
        }
    }
}
