using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using Cysharp.Threading.Tasks;

namespace Studio.NorveVik
{
    /// <summary>
    /// One HTTP request to the service or a file host, sent through RequestClient.DefaultClient.
    /// </summary>
    public class WebRequest
    {
        private static string s_temporaryCachePath = Path.GetTempPath();

        public Uri RequestUri { get; }
        public HttpMethod Method { get; }
        public HttpContent Content { get; set; }
        public Dictionary<string, string> Headers { get; } = new Dictionary<string, string>();
        public int TimeoutInSeconds { get; set; } = 100;

        public WebRequest(HttpMethod method, string url)
        {
            Method = method;
            RequestUri = RequestClient.DefaultClient.Resolve(url);
        }

        public static WebRequest GetRequest(string url)
        {
            return new WebRequest(HttpMethod.Get, url);
        }

        /// <summary>
        /// Downloads land in this folder first and are moved to their target once complete.
        /// </summary>
        public static void OverrideTemporaryCachePath(string path)
        {
            s_temporaryCachePath = path;
        }

        public async UniTask<WebResponse> SendRequestAsync()
        {
            using var response = await SendAsync();
            return new WebResponse(response.StatusCode, await response.Content.ReadAsStringAsync());
        }

        /// <summary>
        /// Writes the body to filePath only when the status is a success; otherwise the body is
        /// returned as the response message and no file is written.
        /// </summary>
        public async UniTask<WebResponse> SendRequestForFileAsync(string filePath)
        {
            using var response = await SendAsync();
            if (!response.IsSuccessStatusCode)
            {
                return new WebResponse(response.StatusCode, await response.Content.ReadAsStringAsync());
            }

            Directory.CreateDirectory(s_temporaryCachePath);
            var temporaryPath = Path.Combine(s_temporaryCachePath, Guid.NewGuid().ToString("N"));
            await using (var file = File.Create(temporaryPath))
            {
                await response.Content.CopyToAsync(file);
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(filePath)));
            File.Move(temporaryPath, filePath, true);
            return new WebResponse(response.StatusCode, response.ReasonPhrase);
        }

        private UniTask<HttpResponseMessage> SendAsync()
        {
            var message = new HttpRequestMessage(Method, RequestUri) { Content = Content };
            foreach (var header in Headers)
            {
                message.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }
            return RequestClient.DefaultClient.SendAsync(message, TimeoutInSeconds);
        }
    }

    public class WebResponse
    {
        public HttpStatusCode StatusCode { get; }
        /// <summary>
        /// The body of the answer (the reason phrase for a file download).
        /// </summary>
        public string ResponseMessage { get; }
        public bool HadSuccessCode => (int)StatusCode >= 200 && (int)StatusCode < 300;

        public WebResponse(HttpStatusCode statusCode, string responseMessage)
        {
            StatusCode = statusCode;
            ResponseMessage = responseMessage;
        }
    }
}
