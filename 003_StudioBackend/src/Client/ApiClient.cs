/*
 * HTTP GET client that builds the request URL from a base path, path placeholders and repeated
 * query values, copies headers without validation, and turns the answer into ApiResponse with
 * headers, raw body and JSON-decoded data. The blocking Get runs GetAsync to completion; awaits
 * use ConfigureAwait(false) so that blocking does not wait on a captured context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Studio.Backend.Client
{
    /// <summary>
    /// Sends the requests of the API classes over HttpClient, blocking or asynchronously. A request
    /// that gets no answer comes back with status 0 and the failure in ErrorText.
    /// </summary>
    public class ApiClient : ISynchronousClient, IAsynchronousClient, IDisposable
    {
        private readonly string _baseUrl;
        /// <summary>
        /// Owned by this instance and released in Dispose; no request may start after that.
        /// </summary>
        private readonly HttpClient _httpClient = new HttpClient();

        public ApiClient(string basePath)
        {
            _baseUrl = basePath;
        }

        public void Dispose()
        {
            _httpClient.Dispose();
        }

        public ApiResponse<T> Get<T>(string path, RequestOptions options, IReadableConfiguration configuration = null)
        {
            // Blocks the calling thread until the whole response is read.
            return GetAsync<T>(path, options, configuration).GetAwaiter().GetResult();
        }

        public async Task<ApiResponse<T>> GetAsync<T>(string path, RequestOptions options, IReadableConfiguration configuration = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Each {name} in path becomes the escaped value, so "/items/{id}" with id "a b"
            // becomes "/items/a%20b".
            foreach (KeyValuePair<string, string> pair in options.PathParameters)
                path = path.Replace("{" + pair.Key + "}", Uri.EscapeDataString(pair.Value));

            // A trailing slash on the base is dropped before path is appended, so path needs its
            // own leading "/"; a null base leaves just the path.
            var url = new StringBuilder(_baseUrl?.TrimEnd('/')).Append(path);
            char separator = '?';
            foreach (KeyValuePair<string, IList<string>> pair in options.QueryParameters)
                foreach (string value in pair.Value)
                {
                    // The first pair opens with ? and later ones with &; a key with values ["1",
                    // "2"] appears as k=1&k=2, and a null value becomes empty.
                    url.Append(separator).Append(Uri.EscapeDataString(pair.Key)).Append('=').Append(Uri.EscapeDataString(value ?? ""));
                    separator = '&';
                }

            using var request = new HttpRequestMessage(HttpMethod.Get, url.ToString());
            foreach (KeyValuePair<string, IList<string>> pair in options.HeaderParameters)
                request.Headers.TryAddWithoutValidation(pair.Key, pair.Value);

            HttpResponseMessage response;
            try
            {
                response = await _httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false);
            }
            catch (HttpRequestException e)
            {
                // Only network errors become a status-0 response; cancellation and timeouts leave
                // the method as exceptions.
                return new ApiResponse<T>(0, new Multimap<string, string>(), default(T), null) { ErrorText = e.Message };
            }

            using (response)
            {
                var headers = new Multimap<string, string>();
                foreach (KeyValuePair<string, IEnumerable<string>> header in response.Headers.Concat(response.Content.Headers))
                    foreach (string value in header.Value)
                        headers.Add(header.Key, value);

                string rawContent = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
                // Data is decoded only for a success status with a non-empty body; otherwise it is
                // the default of T, and on failure ErrorText holds the reason phrase.
                T data = response.IsSuccessStatusCode && !string.IsNullOrEmpty(rawContent) ? JsonConvert.DeserializeObject<T>(rawContent) : default(T);
                return new ApiResponse<T>(response.StatusCode, headers, data, rawContent)
                {
                    ErrorText = response.IsSuccessStatusCode ? null : response.ReasonPhrase
                };
            }
        }
    }
}
