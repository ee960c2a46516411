// Stand-in for the Unity engine's UnityEngine.Networking: UnityWebRequest handed on to HttpClient (file: URLs read from disk).
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        static readonly HttpClient s_Client = new HttpClient();

        readonly string m_Url;
        long m_ResponseCode;

        UnityWebRequest(string url) { m_Url = url; }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri);

        public DownloadHandler downloadHandler { get; } = new DownloadHandler();
        public bool isNetworkError { get; private set; }
        public bool isHttpError => m_ResponseCode >= 400;

        // The operation is done at the start of a frame after the answer came (at once with no frame loop running).
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var operation = new UnityWebRequestAsyncOperation();
            Task.Run(Fetch).ContinueWith(_ => {
                if (EngineLoop.IsRunning) EngineLoop.Post(operation.Done);
                else operation.Done();
            });
            return operation;
        }

        async Task Fetch()
        {
            try {
                var uri = new Uri(m_Url);
                if (uri.IsFile) {
                    downloadHandler.data = await File.ReadAllBytesAsync(uri.LocalPath);
                    m_ResponseCode = 200;
                    return;
                }
                using HttpResponseMessage response = await s_Client.GetAsync(uri);
                m_ResponseCode = (long)response.StatusCode;
                downloadHandler.data = await response.Content.ReadAsByteArrayAsync();
            }
            catch (Exception) {
                isNetworkError = true;
            }
        }

        /// <summary>
        /// Empty here, so a request still under way runs on, unlike Unity, whose Dispose aborts it
        /// and frees its native memory.
        /// </summary>
        public void Dispose() { }
    }

    public class DownloadHandler
    {
        public byte[] data { get; internal set; }
        public string text => data == null ? null : Encoding.UTF8.GetString(data);
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal void Done() => SetDone();
    }
}
