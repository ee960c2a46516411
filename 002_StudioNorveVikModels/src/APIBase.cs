using System;
using System.Collections;
using System.Linq;
using System.Net.Http;
using System.Text;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using Studio.NorveVik.Settings;
using UnityEngine;

namespace Studio.NorveVik
{
    /// <summary>
    /// Shared by the API classes: builds a request to baseUrl/path with the session and key
    /// headers, sends it and reads the JSON answer. Failed calls are logged and give default.
    /// </summary>
    public abstract class APIBase
    {
        private readonly string _baseUrl;
        private readonly ISessionSettings _session;
        protected string ApiKey { get; set; }

        protected APIBase(string baseUrl, ISessionSettings session)
        {
            _baseUrl = baseUrl;
            _session = session;
        }

        /// <summary>
        /// Query values are sent as text; arrays as comma-separated lists, nulls are left out.
        /// </summary>
        protected WebRequest CreateRequest(HttpMethod method, string path, object body = null, params (string Name, object Value)[] query)
        {
            var url = new StringBuilder(_baseUrl.TrimEnd('/')).Append('/').Append(path);
            var separator = '?';
            foreach (var (name, value) in query.Where(q => q.Value != null))
            {
                var text = value is IEnumerable list && !(value is string) ? string.Join(",", list.Cast<object>()) : value.ToString();
                url.Append(separator).Append(name).Append('=').Append(Uri.EscapeDataString(text));
                separator = '&';
            }

            var request = new WebRequest(method, url.ToString());
            if (body != null)
            {
                request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            }
            if (!string.IsNullOrEmpty(_session?.SessionId))
            {
                request.Headers["Authorization"] = "Bearer " + _session.SessionId;
            }
            if (!string.IsNullOrEmpty(ApiKey))
            {
                request.Headers["X-Api-Key"] = ApiKey;
            }
            return request;
        }

        protected async UniTask<T> SendAsync<T>(HttpMethod method, string path, object body = null, params (string Name, object Value)[] query)
        {
            try
            {
                var response = await CreateRequest(method, path, body, query).SendRequestAsync();
                if (response.HadSuccessCode)
                {
                    return JsonConvert.DeserializeObject<T>(response.ResponseMessage);
                }
                Debug.LogError($"Request {path} failed: {(int)response.StatusCode} {response.ResponseMessage}");
            }
            catch (Exception e) when (e is HttpRequestException || e is OperationCanceledException || e is JsonException)
            {
                // A failed request is a warning, not an exception: exception logs are themselves reported online.
                Debug.LogWarning($"Request {path} failed: {e.Message}");
            }
            return default;
        }
    }
}
