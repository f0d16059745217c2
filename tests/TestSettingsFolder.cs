using System.IO;
using System.Runtime.CompilerServices;

namespace CalsaVel.Vegas.UnifiedExplorer.Tests
{
    internal static class TestSettingsFolder
    {
        /// <summary>
        /// Points ExplorerSettings.SettingsPath at a new temporary folder before any test runs.
        /// </summary>
        [ModuleInitializer]
        internal static void Initialize()
        {
            ExplorerSettings.SettingsPath = Directory.CreateTempSubdirectory().FullName;
        }
    }
}
