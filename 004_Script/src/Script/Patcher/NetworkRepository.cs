/*
 * Wraps one shared HttpClient for the update server. The constructor picks the version list URL,
 * reading it from TestServer2.txt in the app folder when that file exists. It derives ServerURL
 * from that URL, swaps in a proxied client when a proxy is injected, and publishes itself as
 * Instance. File names are appended to ServerURL, and the synchronous helpers block on the same
 * async readers. Async text reads throw on failure, GetStringFromURL logs and returns null, and
 * downloads report success as a bool.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Script.Services;
using Script.Supports.StudioPath;
using UnityEngine;
using Zenject;

namespace Script.Patcher
{
    /// <summary>
    /// Reads the studio's update server: text files, downloads and the version list. The server is
    /// the folder of the version list's URL; a TestServer2.txt in the app folder names another list.
    /// </summary>
    public class NetworkRepository : INetworkRepository
    {
        private const string DefaultVersionInfoURL = "http://127.0.0.1:5080/Studio/versionInfo.txt";
        private const string TestServerFileName = "TestServer2.txt";

        /// <summary>
        /// Being static, the client is shared by every instance and helper, and the constructor
        /// replaces it for all of them when a proxy is given.
        /// </summary>
        private static HttpClient s_client = new HttpClient();

        public static NetworkRepository Instance { get; private set; }

        private readonly LazyInject<IExternalLinksService> _externalLinksService;
        private readonly string _versionInfoURL;

        public string ServerURL { get; }

        public NetworkRepository(AppDirectory appDirectory, LazyInject<IExternalLinksService> externalLinksService, WebProxy webProxy = null)
        {
            _externalLinksService = externalLinksService;
            var testServerFile = Path.Combine(appDirectory.Path, TestServerFileName);
            // The test file's whole content, trimmed, is used as the URL.
            _versionInfoURL = File.Exists(testServerFile) ? File.ReadAllText(testServerFile).Trim() : DefaultVersionInfoURL;
            // ServerURL has no trailing slash, so fileName must bring its own leading slash. A URL
            // ending in /Studio/versionInfo.txt gives one ending in /Studio, and a URL with no '/'
            // makes Substring throw.
            ServerURL = _versionInfoURL.Substring(0, _versionInfoURL.LastIndexOf('/'));
            if (webProxy != null)
                s_client = new HttpClient(new HttpClientHandler { Proxy = webProxy, UseProxy = true });
            Instance = this;
        }

        public string getString(string fileName) => GetStringFromServer(fileName);

        /// <summary>
        /// Uses a 3 second timeout and returns null on any failure.
        /// </summary>
        public string GetStringFromServer(string fileName) => GetStringFromURL(ServerURL + fileName, 3);

        public Task<string> GetStringFromServerAsync(string fileName, CancellationToken cancellationToken, int timeoutInSeconds = 3)
        {
            return GetStringFromURLAsync(ServerURL + fileName, cancellationToken, timeoutInSeconds);
        }

        public Task<string> GetStringFromURLAsync(string urlAddr, CancellationToken cancellationToken, int timeoutInSeconds = 3)
        {
            return ReadStringAsync(urlAddr, cancellationToken, timeoutInSeconds);
        }

        /// <summary>
        /// The default timeout allows one hour per download.
        /// </summary>
        public Task<bool> DownloadFileASync(string url, string filepath, CancellationToken cancellationToken, int timeoutInSeconds = 3600)
        {
            return DownloadAsync(url, filepath, cancellationToken, timeoutInSeconds);
        }

        public async Task<VersionInfoForServer> ReadVersionInfoAsync()
        {
            // Throws if the list cannot be fetched. A list that is fetched but does not parse
            // gives null.
            var text = await ReadStringAsync(_versionInfoURL, CancellationToken.None, 3);
            var info = new VersionInfoForServer();
            return info.parseString(text) ? info : null;
        }

        /// <summary>
        /// The relay of Build Together, or null when none is known.
        /// </summary>
        public string GetRelayServiceUri()
        {
            // The links service is resolved lazily, on the first call.
            return _externalLinksService.Value.TryGetExternalLink(ExternalLinkKeyEnum.BuildTogetherRelayServer, out var uri) ? uri : null;
        }

        /// <summary>
        /// Null when the address cannot be read.
        /// </summary>
        public static string GetStringFromURL(string url, int timeoutInSeconds)
        {
            try
            {
                // Blocks the calling thread until the request ends. ConfigureAwait(false) in the
                // reader keeps it from resuming on the blocked caller's synchronization context.
                return ReadStringAsync(url, CancellationToken.None, timeoutInSeconds).GetAwaiter().GetResult();
            }
            catch (Exception e)
            {
                Debug.LogWarning($"Failed to read {url}: {e.Message}");
                return null;
            }
        }

        public static bool DownloadFileSync(string url, string filepath)
        {
            return DownloadAsync(url, filepath, CancellationToken.None, 3600).GetAwaiter().GetResult();
        }

        private static async Task<string> ReadStringAsync(string url, CancellationToken cancellationToken, int timeoutInSeconds)
        {
            // The linked source ends the request on the caller's cancellation or on the timeout,
            // whichever comes first.
            using var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            cts.CancelAfter(TimeSpan.FromSeconds(timeoutInSeconds));
            using var response = await s_client.GetAsync(url, cts.Token).ConfigureAwait(false);
            // A non-success status throws, so callers handle it like a network error or timeout.
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsStringAsync(cts.Token).ConfigureAwait(false);
        }

        /// <summary>
        /// Writes to a temporary file first, so a failed download leaves no partial file behind.
        /// </summary>
        private static async Task<bool> DownloadAsync(string url, string filepath, CancellationToken cancellationToken, int timeoutInSeconds)
        {
            var tempPath = filepath + ".download";
            try
            {
                using var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
                cts.CancelAfter(TimeSpan.FromSeconds(timeoutInSeconds));
                // ResponseHeadersRead returns once the headers arrive, so the body is streamed to
                // disk rather than buffered in memory.
                using var response = await s_client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, cts.Token).ConfigureAwait(false);
                response.EnsureSuccessStatusCode();
                var directory = Path.GetDirectoryName(Path.GetFullPath(filepath));
                // Creates the target folder and any missing parents, and leaves existing folders
                // as they are.
                Directory.CreateDirectory(directory);
                // The using block closes the temporary file before the move.
                await using (var file = File.Create(tempPath))
                    await response.Content.CopyToAsync(file, cts.Token).ConfigureAwait(false);
                // Replaces any file already at the target path.
                File.Move(tempPath, filepath, true);
                return true;
            }
            catch (Exception e)
            {
                Debug.LogWarning($"Failed to download {url}: {e.Message}");
                // Removes the temporary file left by the failed attempt; the target file is not
                // touched.
                if (File.Exists(tempPath))
                    File.Delete(tempPath);
                return false;
            }
        }
    }
}
