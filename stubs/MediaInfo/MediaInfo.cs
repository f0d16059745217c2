// Stand-in for the media-info library's data class: the details of one media file, which the
// explorer's MediaInfoCreator fills.
namespace CalsaVel.MediaSoftware.MediaInfo
{
    public class MediaInfo
    {
        public int? Width { get; set; }
        public int? Height { get; set; }
        /// <summary>In milliseconds.</summary>
        public int? Duration { get; set; }
        public string Format { get; set; }
        public double? FrameRate { get; set; }
        public string FieldOrder { get; set; }
        public double? DisplayAspectRatio { get; set; }
        /// <summary>In kbit/s.</summary>
        public int? BitRate { get; set; }
        public int? BitDepth { get; set; }
        public string ChromaSubsampling { get; set; }
        public string ColorSpace { get; set; }
        public string BitRateString { get; set; }
        public string AudioFormat { get; set; }
        public int? AudioChannels { get; set; }
        public int? AudioSampleRate { get; set; }
        /// <summary>In kbit/s.</summary>
        public int? AudioBitRate { get; set; }
        public string AudioBitRateString { get; set; }
    }
}
