/*
 * Opens the part designer from the path stored in a file. If that path is missing, it fetches the
 * download address from the remote configuration, caches it and opens it through the URL opener,
 * falling back first to the cached address and then to the backup page.
 */
using System.Diagnostics;
using System.IO;
using Script.Patcher;

namespace Script.Services
{
    /// <summary>
    /// Starts the part designer, an outside program whose location is kept in a file; when it is
    /// not installed, opens its download page (read from the remote configuration and cached,
    /// else the backup page).
    /// </summary>
    public class PartDesignerService : IPartDesignerService
    {
        private readonly string _localCacheDirectory;
        private readonly string _applicationPathFile;
        private readonly string _downloadPathRemoteConfiguration;
        private readonly string _backupDownloadPage;
        private readonly IURLOpener _urlOpener;

        public PartDesignerService(string localCacheDirectory, string applicationPathFile, string downloadPathRemoteConfiguration,
            string backupDownloadPage, IURLOpener urlOpener)
        {
            _localCacheDirectory = localCacheDirectory;
            _applicationPathFile = applicationPathFile;
            _downloadPathRemoteConfiguration = downloadPathRemoteConfiguration;
            _backupDownloadPage = backupDownloadPage;
            _urlOpener = urlOpener;
        }

        public void OpenPartDesigner()
        {
            var applicationPath = File.Exists(_applicationPathFile) ? File.ReadAllText(_applicationPathFile).Trim() : null;
            // A directory counts as an installed location as well as a file.
            if (!string.IsNullOrEmpty(applicationPath) && (File.Exists(applicationPath) || Directory.Exists(applicationPath)))
            {
                // Shell execute lets the system open the path with its default handler instead of
                // starting it directly as an executable.
                Process.Start(new ProcessStartInfo(applicationPath) { UseShellExecute = true });
                return;
            }

            var cachedURLFile = Path.Combine(_localCacheDirectory, "download_url.txt");
            var downloadURL = NetworkRepository.GetStringFromURL(_downloadPathRemoteConfiguration, 3)?.Trim();
            // A freshly fetched address overwrites the cache each time, so the cache holds the
            // last address fetched.
            if (!string.IsNullOrEmpty(downloadURL))
            {
                Directory.CreateDirectory(_localCacheDirectory);
                File.WriteAllText(cachedURLFile, downloadURL);
            }
            else if (File.Exists(cachedURLFile))
            {
                downloadURL = File.ReadAllText(cachedURLFile).Trim();
            }
            // The order of choice is the fetched address, then the cached address, then the backup
            // page.
            _urlOpener.OpenURL(string.IsNullOrEmpty(downloadURL) ? _backupDownloadPage : downloadURL);
        }
    }
}
