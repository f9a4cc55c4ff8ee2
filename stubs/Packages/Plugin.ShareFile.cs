// Stand-in for the Plugin.ShareFile package (not served here): own code written from the app's calls,
// not the vendor's. The share sheet: the remote file is downloaded for real into CrossShareFile.Folder
// under its file name, and the last shared file's path is kept for the host (LastSharedPath).
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace Plugin.ShareFile
{
    public static class CrossShareFile
    {
        static string folder;

        /// <summary>Where shared files land. Null sets it back to the default (a temp subfolder).</summary>
        public static string Folder
        {
            get => folder ?? Path.Combine(Path.GetTempPath(), "AlteTix", "Shared");
            set => folder = value;
        }

        public static ShareFile Current { get; } = new ShareFile();
    }

    public class ShareFile
    {
        static readonly HttpClient Client = new HttpClient();

        /// <summary>Host side: full path of the file shared last (null before any).</summary>
        public string LastSharedPath { get; private set; }

        /// <summary>Host side: the title the app gave the share sheet last.</summary>
        public string LastTitle { get; private set; }

        public async Task ShareRemoteFile(string url, string fileName, string title = "")
        {
            if (string.IsNullOrEmpty(fileName)) throw new ArgumentException("A file name is needed.", nameof(fileName));
            var folder = CrossShareFile.Folder;
            Directory.CreateDirectory(folder);
            var path = Path.Combine(folder, Path.GetFileName(fileName));
            using (var response = await Client.GetAsync(url).ConfigureAwait(false))
            {
                response.EnsureSuccessStatusCode();
                var bytes = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                File.WriteAllBytes(path, bytes);
            }
            LastSharedPath = path;
            LastTitle = title;
        }
    }
}
