/*
 * Checks two parts of the explorer's media-info handling: the order and shutdown of the background
 * loader's queue, and what MediaInfoCreator reads from small files the test writes to a temporary
 * folder.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Collections.Generic;
using Xunit;

namespace CalsaVel.Vegas.UnifiedExplorer.Tests
{
    public class MediaInfoTests
    {
        [Fact]
        public void LoaderRunsRaisedJobFirstAndShutdownDropsTheRest()
        {
            var order = new List<string>();
            using var blocker = new ManualResetEventSlim();
            using var ran = new SemaphoreSlim(0);
            // Each job records its name under a lock and releases the semaphore, so the test can
            // wait for every run and then read the order.
            Action job(string name) => () => { lock (order) order.Add(name); ran.Release(); };
            Action first = job("first"), second = job("second"), third = job("third");

            MediaInfoLoader.Initialize();
            // This job holds the loader until blocker is set, so the next three stay queued while
            // RaisePriority moves third to the front.
            MediaInfoLoader.Enqueue(() => blocker.Wait());
            MediaInfoLoader.Enqueue(first);
            MediaInfoLoader.Enqueue(second);
            MediaInfoLoader.Enqueue(third);
            MediaInfoLoader.RaisePriority(third);
            // This delegate was never enqueued, so it must not run; if it ran, order would hold
            // four entries and the check below would fail.
            MediaInfoLoader.RaisePriority(() => order.Add("never queued"));
            blocker.Set();
            // Each Wait takes one release, so this passes only once all three jobs have run, with
            // up to five seconds for each.
            Assert.True(ran.Wait(5000) && ran.Wait(5000) && ran.Wait(5000));
            Assert.Equal(new[] { "third", "first", "second" }, order);

            // The loader itself clears blocker and then blocks on it, so first is still queued
            // when Shutdown is called; the 200 ms sleep gives the loader time to reach that wait.
            MediaInfoLoader.Enqueue(() => blocker.Reset());
            MediaInfoLoader.Enqueue(() => blocker.Wait());
            MediaInfoLoader.Enqueue(first);
            Thread.Sleep(200);
            MediaInfoLoader.Shutdown();
            blocker.Set();
            // first is dropped: no release comes within half a second and order keeps its three
            // entries.
            Assert.False(ran.Wait(500));
            Assert.Equal(3, order.Count);
        }

        [Fact]
        public void CreatorReadsWaveAndPictureAndRefusesOtherFiles()
        {
            string folder = Directory.CreateTempSubdirectory().FullName;
            string wave = Path.Combine(folder, "tone.wav");
            const int sampleRate = 8000, channels = 2, seconds = 2;
            // 8000 samples/s × 2 channels × 2 bytes × 2 s gives 64000 data bytes; the header's
            // byte rate is 32000, so the expected duration is 64000 / 32000 = 2 s, or 2000 ms.
            int dataLength = sampleRate * channels * 2 * seconds;
            using (var writer = new BinaryWriter(File.Create(wave)))
            {
                writer.Write(Encoding.ASCII.GetBytes("RIFF"));
                writer.Write(36 + dataLength);
                writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                writer.Write(16);
                writer.Write((short)1);
                writer.Write((short)channels);
                writer.Write(sampleRate);
                writer.Write(sampleRate * channels * 2);
                writer.Write((short)(channels * 2));
                writer.Write((short)16);
                writer.Write(Encoding.ASCII.GetBytes("data"));
                writer.Write(dataLength);
                writer.Write(new byte[dataLength]);
            }
            string picture = Path.Combine(folder, "frame.jpg");
            File.WriteAllBytes(picture, new byte[] { 0xFF, 0xD8, 0xFF, 0xC0, 0, 11, 8, 0, 48, 0, 64, 1, 1, 0x11, 0, 0xFF, 0xD9 });
            string text = Path.Combine(folder, "notes.mp4");
            File.WriteAllText(text, "not a video");

            var info = MediaInfoCreator.Create(wave);

            Assert.Equal(channels, info.AudioChannels);
            Assert.Equal(sampleRate, info.AudioSampleRate);
            Assert.Equal(seconds * 1000, info.Duration);
            Assert.Equal(16, info.BitDepth);
            Assert.Null(info.Width);
            var pictureInfo = MediaInfoCreator.Create(picture);
            Assert.Equal(64, pictureInfo.Width);
            Assert.Equal(48, pictureInfo.Height);
            // A file named .mp4 whose content is plain text gives null, so the extension alone is
            // not enough.
            Assert.Null(MediaInfoCreator.Create(text));
        }
    }
}
