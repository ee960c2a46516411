using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Studio.Common.Client {
    public interface IAPIClient {
        /// <summary>
        /// Sends a request to url (its {placeholders} filled from options.PathParameters) and reads
        /// the JSON answer into T.
        /// </summary>
        Task<APIResponse<T>> RequestAsync<T>(string url, HttpMethod method, RequestOptions options, IAPIClientConfiguration configuration, CancellationToken cancellationToken = default);
    }
}
