using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;

namespace Script.Patcher
{
    public interface INetworkRepository
    {
        /// <summary>
        /// Blocking counterpart of GetStringFromServerAsync, with no timeout or cancellation
        /// parameter.
        /// </summary>
        string GetStringFromServer(string fileName);

        /// <summary>
        /// Text fetches default to a 3 second timeout, whereas DownloadFileASync allows 3600
        /// seconds (one hour).
        /// </summary>
        Task<string> GetStringFromServerAsync(string fileName,
                                              CancellationToken cancellationToken,
                                              int timeoutInSeconds = 3);

        /// <summary>
        /// Takes a full address, unlike the server methods, which take only a file name.
        /// </summary>
        Task<string> GetStringFromURLAsync(string urlAddr,
                                           CancellationToken cancellationToken,
                                           int timeoutInSeconds = 3);

        /// <summary>
        /// Asynchronously downloads the contents of the specified file from the server <paramref name="url"/>,
        /// and stores it as a local file <paramref name="filepath"/>.
        /// This configures a <see cref="WebRequest"/> for the URI specified by <paramref name="url"/>.
        /// </summary>
        Task<bool> DownloadFileASync(string url,
                                     string filepath,
                                     CancellationToken cancellationToken,
                                     int timeoutInSeconds = 3600);

        Task<VersionInfoForServer> ReadVersionInfoAsync();
    }
}
