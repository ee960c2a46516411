using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Studio.Common.Client {
    /// <summary>
    /// Plain HTTP requests (such as file downloads) through the same connection and host
    /// redirections as the API calls.
    /// </summary>
    public interface IRequestClient {
        ClientRequest CreateRequest(HttpMethod method, string url);

        /// <summary>
        /// Sends every later request whose URL starts with originalUri to redirectUri instead.
        /// </summary>
        void AddHostResolver(string originalUri, string redirectUri);
    }

    public class ClientRequest {
        readonly HttpClient _httpClient;
        readonly HttpRequestMessage _request;

        internal ClientRequest(HttpClient httpClient, HttpRequestMessage request) {
            _httpClient = httpClient;
            _request = request;
        }

        public async Task<ClientResponse> SendAsync(CancellationToken cancellationToken = default) {
            return new ClientResponse(await _httpClient.SendAsync(_request, HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false));
        }
    }

    public class ClientResponse {
        readonly HttpResponseMessage _response;

        internal ClientResponse(HttpResponseMessage response) {
            _response = response;
        }

        public void EnsureSuccessStatusCode() {
            if (!_response.IsSuccessStatusCode) {
                throw new APIException((int)_response.StatusCode, $"Request failed with status {(int)_response.StatusCode}: {_response.ReasonPhrase}");
            }
        }

        public Task<Stream> ReadContentAsStreamAsync(CancellationToken cancellationToken = default) {
            return _response.Content.ReadAsStreamAsync(cancellationToken);
        }
    }
}
