using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading;
using Cysharp.Threading.Tasks;

namespace Studio.NorveVik
{
    /// <summary>
    /// Sends every request of the service through one shared HttpClient. A proxy and the host
    /// redirects registered here apply to all requests made after they are set.
    /// </summary>
    public class RequestClient
    {
        public static RequestClient DefaultClient { get; } = new RequestClient();

        private readonly Dictionary<string, string> _hostResolvers = new Dictionary<string, string>();
        private IWebProxy _proxy;
        private HttpClient _client;

        public IWebProxy Proxy
        {
            get => _proxy;
            set
            {
                lock (_hostResolvers)
                {
                    _proxy = value;
                    _client = null;
                }
            }
        }

        public void SetProxyFromIPAndPort(string ip, int port)
        {
            Proxy = new WebProxy(ip, port);
        }

        /// <summary>
        /// Requests whose URL starts with originalUri go to redirectUri instead.
        /// </summary>
        public void AddHostResolver(string originalUri, string redirectUri)
        {
            lock (_hostResolvers)
            {
                _hostResolvers[originalUri.TrimEnd('/')] = redirectUri.TrimEnd('/');
            }
        }

        public Uri Resolve(string url)
        {
            lock (_hostResolvers)
            {
                foreach (var pair in _hostResolvers)
                {
                    if (url.StartsWith(pair.Key, StringComparison.OrdinalIgnoreCase))
                    {
                        return new Uri(pair.Value + url.Substring(pair.Key.Length));
                    }
                }
            }
            return new Uri(url);
        }

        /// <summary>
        /// Throws OperationCanceledException when the timeout passes before the headers arrive.
        /// </summary>
        public async UniTask<HttpResponseMessage> SendAsync(HttpRequestMessage request, int timeoutInSeconds)
        {
            HttpClient client;
            lock (_hostResolvers)
            {
                client = _client ??= new HttpClient(new HttpClientHandler { Proxy = _proxy, UseProxy = _proxy != null })
                {
                    Timeout = Timeout.InfiniteTimeSpan
                };
            }

            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(timeoutInSeconds));
            return await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cts.Token);
        }
    }
}
