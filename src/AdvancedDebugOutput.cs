/*
 * Writes text to the debug output, prefixed by its type's name, as in "VegasHub: text".
 */
using System.Diagnostics;

namespace CalsaVel.Vegas.UnifiedExplorer
{
    public static class AdvancedDebugOutput
    {
        public enum DebugType { VegasHub, FileSystemWatcher }

        public static void DebugLog(DebugType type, string text)
        {
            Debug.WriteLine($"{type}: {text}");
        }
    }
}
