/*
 * Turns what TagLib reads from a file into a media-details record: the duration, the first video
 * codec's size and format or else a photo's size, the first audio codec's details, and the bit
 * depth. Null comes back when TagLib can't open the file or gives no properties.
 */
using System;
using System.IO;
using System.Linq;
using TagLib;

namespace CalsaVel.Vegas.UnifiedExplorer
{
    /// <summary>
    /// Reads a media file's details through TagLib.
    /// </summary>
    public static class MediaInfoCreator
    {
        /// <summary>
        /// The file's details, or null for a file TagLib can't read.
        /// </summary>
        public static MediaSoftware.MediaInfo.MediaInfo Create(string path)
        {
            TagLib.File file;
            try
            {
                file = TagLib.File.Create(path);
            }
            catch (Exception)
            {
                return null;
            }

            using (file)
            {
                Properties properties = file.Properties;
                if (properties == null)
                    return null;

                var info = new MediaSoftware.MediaInfo.MediaInfo { Duration = (int)properties.Duration.TotalMilliseconds };
                IVideoCodec video = properties.Codecs.OfType<IVideoCodec>().FirstOrDefault();
                if (video != null)
                {
                    info.Width = video.VideoWidth;
                    info.Height = video.VideoHeight;
                    info.Format = video.Description;
                    // Frame rate is read only from MPEG video headers, so other video codecs leave
                    // it unset.
                    if (video is TagLib.Mpeg.VideoHeader header)
                        info.FrameRate = header.VideoFrameRate;
                    // A zero duration would divide by zero, so the bit rate stays unset then.
                    if (properties.Duration.TotalSeconds > 0)
                    {
                        // This is the whole file's size over its duration, audio and container
                        // included. For example, 15,000,000 bytes over 60 s gives 120,000,000 bits
                        // / 60 / 1000 = 2000 kbps, truncated to int.
                        info.BitRate = (int)(new FileInfo(path).Length * 8 / properties.Duration.TotalSeconds / 1000);
                        info.BitRateString = $"{info.BitRate} kbps";
                    }
                }
                else if (properties.PhotoWidth > 0)
                {
                    info.Width = properties.PhotoWidth;
                    info.Height = properties.PhotoHeight;
                }

                IAudioCodec audio = properties.Codecs.OfType<IAudioCodec>().FirstOrDefault();
                if (audio != null)
                {
                    info.AudioFormat = audio.Description;
                    info.AudioChannels = audio.AudioChannels;
                    info.AudioSampleRate = audio.AudioSampleRate;
                    info.AudioBitRate = audio.AudioBitrate;
                    info.AudioBitRateString = $"{audio.AudioBitrate} kbps";
                }

                // A zero here means no bit depth was read, so BitDepth stays unset.
                if (properties.BitsPerSample > 0)
                    info.BitDepth = properties.BitsPerSample;
                return info;
            }
        }
    }
}
