/*
 * Holds the explorer's column and property header texts, each looked up once by localization key
 * and kept in a public static string. Each field passes a fixed key fragment to Localize, which
 * adds a shared prefix and calls Vegas.LRZ.
 */
using System.Runtime.CompilerServices;

namespace CalsaVel.Vegas.UnifiedExplorer.Localization
{
    // ReSharper disable StringLiteralTypo
    // ReSharper disable InconsistentNaming
    public static class ExplorerContent
    {
        /// <summary>
        /// Every field passes its name explicitly, so CallerMemberName is not used. For example,
        /// "Header.Name" gives the key "UnifiedExplorer.ExplorerContent.Header.Name".
        /// </summary>
        private static string Localize([CallerMemberName] string name = "") => Vegas.LRZ($"UnifiedExplorer.ExplorerContent.{name}");

        /// <summary>
        /// These initializers run when the class is first used, so the texts are looked up once and
        /// not again later.
        /// </summary>
        public static string HeaderName = Localize("Header.Name");
        public static string HeaderFileType = Localize("Header.FileType");
        public static string HeaderActions = Localize("Header.Actions");
        public static string HeaderUsed = Localize("Header.Used");
        public static string HeaderDate = Localize("Header.Date");
        public static string HeaderPixelCount = Localize("HeaderPixelCount");
        public static string HeaderFileSize = Localize("Header.FileSize");
        public static string HeaderDuration = Localize("Header.Duration");
        public static string HeaderFileFormat = Localize("Header.FileFormat");
        public static string HeaderFrame = Localize("Header.Frame");
        public static string HeaderSize = Localize("Header.Size");
        public static string HeaderLength = Localize("Header.Length");
        public static string HeaderVideoProperties = Localize("Header.VideoProperties");
        public static string HeaderAudioProperties = Localize("Header.AudioProperties");
        public static string HeaderVideoFormat = Localize("Header.VideoFormat");
        public static string HeaderFrameRate = Localize("Header.FrameRate");
        public static string HeaderFieldOrder = Localize("Header.FieldOrder");
        public static string HeaderDisplayAspectRatio = Localize("Header.DisplayAspectRatio");
        public static string HeaderBitRate = Localize("Header.BitRate");
        public static string HeaderBitDepth = Localize("Header.BitDepth");
        public static string HeaderColorSpace = Localize("Header.ColorSpace");
        public static string HeaderChromaSubsampling = Localize("Header.ChromaSubsampling");
        public static string HeaderAudioFormat = Localize("Header.AudioFormat");
        public static string HeaderAudioChannels = Localize("Header.AudioChannels");
        public static string HeaderAudioSampleRate = Localize("Header.AudioSampleRate");
        public static string HeaderAudioBitRate = Localize("Header.AudioBitRate");
    }
}
