// Stand-in for the media hub's online store, which can't be had. The online side is a folder on disk
// under the user's local application data: one folder per container holding its contents' files, and
// an index file of the containers and contents, so ids last from run to run.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace CalsaVel.Vegas.BelrinorHubIntegration
{
    public class HubContainer
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public HubContainerId Kind { get; set; }
        /// <summary>Guid.Empty for the default containers.</summary>
        public Guid ParentId { get; set; }
    }

    public class HubContent
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public long Size { get; set; }
        /// <summary>The last write time (UTC) of the file that was uploaded.</summary>
        public DateTime Date { get; set; }
        public Guid ContainerId { get; set; }
    }

    /// <summary>
    /// The hub's containers and contents. Every member may be called from any thread.
    /// </summary>
    public static class HubStore
    {
        private class Index
        {
            public List<HubContainer> Containers { get; set; } = new List<HubContainer>();
            public List<HubContent> Contents { get; set; } = new List<HubContent>();
        }

        private static readonly object S_Lock = new object();
        private static readonly List<(Guid ContainerId, string Path)> S_Uploads = new List<(Guid, string)>();
        private static readonly HashSet<Guid> S_Downloading = new HashSet<Guid>();
        private static readonly Index S_Index = Load();

        /// <summary>
        /// Raised, outside any lock and on the thread that made the change, with the id of what the
        /// change shows on: the parent of a container created or deleted, the container a file was
        /// uploaded or archived into, and otherwise the container or content itself (renamed,
        /// downloaded, deleted online).
        /// </summary>
        public static event EventHandler<Guid> Changed;

        /// <summary>Where the online side is kept.</summary>
        public static string OnlineFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MediaHub");

        private static string IndexPath => Path.Combine(OnlineFolder, "index.json");

        /// <summary>Where the files of a container are kept online.</summary>
        public static string GetOnlineFolder(Guid containerId) => Path.Combine(OnlineFolder, containerId.ToString());

        /// <summary>The containers under parentId; Guid.Empty gives the default containers.</summary>
        public static List<HubContainer> GetContainers(Guid parentId)
        {
            lock (S_Lock)
                return S_Index.Containers.Where(c => c.ParentId == parentId).ToList();
        }

        public static HubContainer GetContainer(Guid id)
        {
            lock (S_Lock)
                return S_Index.Containers.FirstOrDefault(c => c.Id == id);
        }

        public static List<HubContent> GetContents(Guid containerId)
        {
            lock (S_Lock)
                return S_Index.Contents.Where(c => c.ContainerId == containerId).ToList();
        }

        public static HubContent GetContent(Guid id)
        {
            lock (S_Lock)
                return S_Index.Contents.FirstOrDefault(c => c.Id == id);
        }

        public static HubContainer CreateContainer(Guid parentId, string name, HubContainerId kind)
        {
            var container = new HubContainer { Id = Guid.NewGuid(), Name = name, Kind = kind, ParentId = parentId };
            Directory.CreateDirectory(GetOnlineFolder(container.Id));
            lock (S_Lock)
            {
                S_Index.Containers.Add(container);
                Save();
            }
            Changed?.Invoke(null, parentId);
            return container;
        }

        public static void RenameContainer(Guid id, string name)
        {
            lock (S_Lock)
            {
                S_Index.Containers.First(c => c.Id == id).Name = name;
                Save();
            }
            Changed?.Invoke(null, id);
        }

        /// <summary>Deletes the container with its sub-containers and all their contents.</summary>
        public static void DeleteContainer(Guid id)
        {
            var ids = new List<Guid> { id };
            Guid parentId;
            lock (S_Lock)
            {
                for (int i = 0; i < ids.Count; i++)
                {
                    Guid parent = ids[i];
                    ids.AddRange(S_Index.Containers.Where(c => c.ParentId == parent).Select(c => c.Id));
                }
                parentId = S_Index.Containers.First(c => c.Id == id).ParentId;
                S_Index.Containers.RemoveAll(c => ids.Contains(c.Id));
                S_Index.Contents.RemoveAll(c => ids.Contains(c.ContainerId));
                Save();
            }
            foreach (string folder in ids.Select(GetOnlineFolder).Where(Directory.Exists))
                Directory.Delete(folder, true);
            Changed?.Invoke(null, parentId);
        }

        /// <summary>
        /// Queues a local file for upload into the container; the SynchronizeToHub service uploads it.
        /// </summary>
        public static void QueueUpload(Guid containerId, string path)
        {
            lock (S_Lock)
                S_Uploads.Add((containerId, path));
        }

        /// <summary>
        /// Copies the queued files online. A file takes the place of the container's content of the
        /// same name, which keeps its id.
        /// </summary>
        internal static void UploadQueued()
        {
            List<(Guid ContainerId, string Path)> uploads;
            lock (S_Lock)
            {
                uploads = S_Uploads.ToList();
                S_Uploads.Clear();
            }

            var targets = new List<(Guid ContainerId, string Path)>();
            foreach ((Guid containerId, string path) in uploads)
            {
                string target = Path.Combine(GetOnlineFolder(containerId), Path.GetFileName(path));
                File.Copy(path, target, true);
                File.SetLastWriteTimeUtc(target, File.GetLastWriteTimeUtc(path));
                targets.Add((containerId, target));
            }

            lock (S_Lock)
            {
                foreach ((Guid containerId, string target) in targets)
                    Put(containerId, target);
                Save();
            }
            foreach (Guid containerId in targets.Select(t => t.ContainerId).Distinct())
                Changed?.Invoke(null, containerId);
        }

        /// <summary>
        /// Copies the contents into the local folder on a worker thread, each given its online date.
        /// Until its copy is done, a content counts as downloading.
        /// </summary>
        public static Task Download(IEnumerable<Guid> contentIds, string localFolder)
        {
            HashSet<Guid> ids = contentIds.ToHashSet();
            List<HubContent> contents;
            lock (S_Lock)
            {
                contents = S_Index.Contents.Where(c => ids.Contains(c.Id)).ToList();
                S_Downloading.UnionWith(ids);
            }

            return Task.Run(() =>
            {
                try
                {
                    Directory.CreateDirectory(localFolder);
                    foreach (HubContent content in contents)
                    {
                        string target = Path.Combine(localFolder, content.Name);
                        File.Copy(Path.Combine(GetOnlineFolder(content.ContainerId), content.Name), target, true);
                        File.SetLastWriteTimeUtc(target, content.Date);
                        lock (S_Lock)
                            S_Downloading.Remove(content.Id);
                        Changed?.Invoke(null, content.Id);
                    }
                }
                finally
                {
                    lock (S_Lock)
                        S_Downloading.ExceptWith(ids);
                }
            });
        }

        /// <summary>Raises Changed with the id, as when a container's sync has finished.</summary>
        public static void ReportChanged(Guid id) => Changed?.Invoke(null, id);

        public static bool IsDownloading(Guid contentId)
        {
            lock (S_Lock)
                return S_Downloading.Contains(contentId);
        }

        /// <summary>Deletes the content's online copy.</summary>
        public static void DeleteContent(Guid id)
        {
            HubContent content;
            lock (S_Lock)
            {
                content = S_Index.Contents.First(c => c.Id == id);
                S_Index.Contents.Remove(content);
                Save();
            }
            File.Delete(Path.Combine(GetOnlineFolder(content.ContainerId), content.Name));
            Changed?.Invoke(null, id);
        }

        /// <summary>
        /// Packs the project container's other contents into one archive, "name.zip", a content of the
        /// container itself, replacing the last archive.
        /// </summary>
        public static void ArchiveProject(Guid containerId)
        {
            string folder = GetOnlineFolder(containerId);
            string archive = Path.Combine(folder, GetContainer(containerId).Name + ".zip");
            File.Delete(archive);
            using (ZipArchive zip = ZipFile.Open(archive, ZipArchiveMode.Create))
            {
                foreach (HubContent content in GetContents(containerId).Where(c => !c.Name.Equals(Path.GetFileName(archive), StringComparison.OrdinalIgnoreCase)))
                    zip.CreateEntryFromFile(Path.Combine(folder, content.Name), content.Name);
            }

            lock (S_Lock)
            {
                Put(containerId, archive);
                Save();
            }
            Changed?.Invoke(null, containerId);
        }

        /// <summary>
        /// Enters the online file as a content of the container: a new one, or the content of the same
        /// name with its size and date brought up to date.
        /// </summary>
        private static void Put(Guid containerId, string onlinePath)
        {
            string name = Path.GetFileName(onlinePath);
            HubContent content = S_Index.Contents.FirstOrDefault(c => c.ContainerId == containerId && c.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
            if (content == null)
            {
                content = new HubContent { Id = Guid.NewGuid(), Name = name, ContainerId = containerId };
                S_Index.Contents.Add(content);
            }

            var file = new FileInfo(onlinePath);
            content.Size = file.Length;
            content.Date = file.LastWriteTimeUtc;
        }

        /// <summary>Reads the index; on the first run, makes the default containers.</summary>
        private static Index Load()
        {
            if (File.Exists(IndexPath))
                return JsonSerializer.Deserialize<Index>(File.ReadAllText(IndexPath));

            var index = new Index();
            foreach ((string name, HubContainerId kind) in new[] { ("Content", HubContainerId.VEGASContent), ("Projects", HubContainerId.VEGASProjects), ("Media Share", HubContainerId.MediaShare) })
            {
                var container = new HubContainer { Id = Guid.NewGuid(), Name = name, Kind = kind };
                Directory.CreateDirectory(GetOnlineFolder(container.Id));
                index.Containers.Add(container);
            }
            File.WriteAllText(IndexPath, JsonSerializer.Serialize(index));
            return index;
        }

        private static void Save() => File.WriteAllText(IndexPath, JsonSerializer.Serialize(S_Index));
    }
}
