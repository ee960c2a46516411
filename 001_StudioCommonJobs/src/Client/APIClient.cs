/*
 * Sends HTTP requests through one shared HttpClient. RequestAsync fills the URL's placeholders and
 * query string, redirects the host through the prefix map, sends the body as camelCase JSON and
 * turns the answer into an APIResponse. CreateRequest builds raw requests for ClientRequest with
 * the same client and the same host redirection. AddHostResolver writes the map that both paths
 * read, so a redirection added later affects only requests built after it. An HttpRequestException
 * becomes a status-0 response, while other exceptions such as cancellation propagate to the
 * caller.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Studio.Common.Client {
    /// <summary>
    /// Sends API requests over one HttpClient. Bodies go out as camelCase JSON; an answer outside
    /// 2xx, or none at all (status 0), comes back as a response with ErrorText set rather than as an
    /// exception.
    /// </summary>
    public class APIClient : IAPIClient, IRequestClient, IDisposable {
        /// <summary>
        /// Camel-case names and omitted nulls apply both to outgoing bodies and to reading answers.
        /// </summary>
        static readonly JsonSerializerSettings s_SerializerSettings = new JsonSerializerSettings {
            ContractResolver = new DefaultContractResolver { NamingStrategy = new CamelCaseNamingStrategy() },
            NullValueHandling = NullValueHandling.Ignore,
        };

        readonly HttpClient _httpClient = new HttpClient();
        /// <summary>
        /// Keys are URL prefixes and values their replacements; the dictionary is concurrent so
        /// AddHostResolver may run while requests read it.
        /// </summary>
        readonly ConcurrentDictionary<string, string> _hostResolvers = new ConcurrentDictionary<string, string>();

        public async Task<APIResponse<T>> RequestAsync<T>(string url, HttpMethod method, RequestOptions options, IAPIClientConfiguration configuration, CancellationToken cancellationToken = default) {
            foreach (KeyValuePair<string, string> pair in options.PathParameters) {
                // Each {name} is replaced by its escaped value, e.g. "/items/{id}" with id "a b"
                // becomes "/items/a%20b"; a placeholder with no entry stays as written.
                url = url.Replace("{" + pair.Key + "}", Uri.EscapeDataString(pair.Value));
            }
            if (options.QueryParameters.Count > 0) {
                // Uses "&" when the URL already has a query; a null value is sent as empty, e.g.
                // "x=".
                url += (url.Contains('?') ? "&" : "?")
                    + string.Join("&", options.QueryParameters.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value ?? "")));
            }

            using var request = new HttpRequestMessage(method, ResolveHost(url));
            if (options.Data != null) {
                // The Content-Type header only sets the body's media type and is skipped below,
                // since it belongs to the content rather than the request headers; without a body
                // it is dropped.
                options.HeaderParameters.TryGetValue("Content-Type", out string contentType);
                request.Content = new StringContent(JsonConvert.SerializeObject(options.Data, s_SerializerSettings), Encoding.UTF8, contentType ?? "application/json");
            }
            foreach (KeyValuePair<string, string> pair in options.HeaderParameters) {
                if (pair.Key != "Content-Type") {
                    request.Headers.TryAddWithoutValidation(pair.Key, pair.Value);
                }
            }

            HttpResponseMessage response;
            try {
                response = await _httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false);
            }
            catch (HttpRequestException e) {
                // No answer came: status 0, empty headers, no body and the exception's message as
                // ErrorText.
                return new APIResponse<T>(0, new Dictionary<string, string>(), null, default, e.Message);
            }

            using (response) {
                string rawContent = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
                // Response and content headers merge into one map, and a header with several
                // values is joined with ", ".
                var headers = response.Headers.Concat(response.Content.Headers).ToDictionary(h => h.Key, h => string.Join(", ", h.Value));
                if (!response.IsSuccessStatusCode) {
                    // ErrorText falls back to the reason phrase when the body is empty.
                    return new APIResponse<T>(response.StatusCode, headers, rawContent, default, string.IsNullOrEmpty(rawContent) ? response.ReasonPhrase : rawContent);
                }
                // An empty success body, such as a 204, gives default Data without parsing.
                T data = string.IsNullOrEmpty(rawContent) ? default : JsonConvert.DeserializeObject<T>(rawContent, s_SerializerSettings);
                return new APIResponse<T>(response.StatusCode, headers, rawContent, data, null);
            }
        }

        public ClientRequest CreateRequest(HttpMethod method, string url) {
            return new ClientRequest(_httpClient, new HttpRequestMessage(method, ResolveHost(url)));
        }

        public void AddHostResolver(string originalUri, string redirectUri) {
            _hostResolvers[originalUri] = redirectUri;
        }

        public void Dispose() {
            _httpClient.Dispose();
        }

        string ResolveHost(string url) {
            foreach (KeyValuePair<string, string> pair in _hostResolvers) {
                if (url.StartsWith(pair.Key, StringComparison.OrdinalIgnoreCase)) {
                    return pair.Value + url.Substring(pair.Key.Length);
                }
            }
            return url;
        }
    }
}
