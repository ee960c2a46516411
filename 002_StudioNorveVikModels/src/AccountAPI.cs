using System;
using System.IO;
using System.Net.Http;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using Studio.NorveVik.Models.Account;
using Studio.NorveVik.Models.Wanted;
using Studio.NorveVik.Settings;
using Studio.NorveVik.Settings.Interfaces;
using UnityEngine;

namespace Studio.NorveVik
{
    /// <summary>
    /// Sign-in and the calls made for the signed-in account. Each call answers with a response
    /// whose ReturnCode tells the outcome; a call that fails gives ReturnCodeType.Fail (or
    /// TimeoutError), never null.
    /// </summary>
    public class AccountAPI : APIBase
    {
        private readonly ISessionSettings _session;

        public AccountAPI(IAccountAPISettings settings, ISessionSettings session) : base(settings.BaseUrl, session)
        {
            _session = session;
        }

        /// <summary>
        /// On success the session settings take the new session id and the signed-in user.
        /// A refused sign-in comes back with the service's return code.
        /// </summary>
        public async UniTask<LoginResponse> LoginAsync(string username, string password, string machineID)
        {
            var response = await SendForResponseAsync<LoginResponse>(CreateRequest(HttpMethod.Post, "login",
                new { username, password, machineId = machineID }));
            if (response.ReturnCode == 0)
            {
                _session.LoggedInUser = response.User;
                if (!string.IsNullOrEmpty(response.SessionId))
                {
                    _session.SessionId = response.SessionId;
                }
            }
            return response;
        }

        public UniTask<AddToWantedListResponse> AddItemsToWantedListAsync(string wantedListName, WantedXMLResult xml)
        {
            return SendForResponseAsync<AddToWantedListResponse>(CreateRequest(HttpMethod.Post, "wanted-list",
                new { name = wantedListName, xml = xml.XML }));
        }

        /// <summary>
        /// The service's key for a catalog item number; null when unknown or on failure.
        /// </summary>
        public UniTask<string> GetKeyForId(string partId)
        {
            return SendAsync<string>(HttpMethod.Get, "items/key", null, ("id", partId));
        }

        public async UniTask<AccountResponse> UploadFileAsync(Stream stream, string modelName, IProgress<float> progressReporter)
        {
            var request = CreateRequest(HttpMethod.Post, "models/upload", null, ("name", modelName));
            request.Content = new MultipartFormDataContent { { new StreamContent(stream), "file", modelName + ".io" } };
            var response = await SendForResponseAsync<AccountResponse>(request);
            progressReporter?.Report(1f);
            return response;
        }

        /// <summary>
        /// Reads the answer whatever its status, since refusals carry their return code in the body.
        /// </summary>
        private static async UniTask<T> SendForResponseAsync<T>(WebRequest request) where T : AccountResponse, new()
        {
            try
            {
                var response = await request.SendRequestAsync();
                var result = JsonConvert.DeserializeObject<T>(response.ResponseMessage ?? "");
                if (result != null && (response.HadSuccessCode || result.ReturnCode != 0))
                {
                    return result;
                }
                Debug.LogError($"Request {request.RequestUri} failed: {(int)response.StatusCode} {response.ResponseMessage}");
            }
            catch (OperationCanceledException e)
            {
                Debug.LogWarning($"Request {request.RequestUri} failed: {e.Message}");
                return new T { ReturnCode = (int)AccountResponse.ReturnCodeType.TimeoutError };
            }
            catch (Exception e) when (e is HttpRequestException || e is JsonException)
            {
                Debug.LogWarning($"Request {request.RequestUri} failed: {e.Message}");
            }
            return new T { ReturnCode = (int)AccountResponse.ReturnCodeType.Fail };
        }
    }
}
