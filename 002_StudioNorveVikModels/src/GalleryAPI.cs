/*
 * Client for the model gallery over APIBase, sharing one session object with it. GetSessionIdAsync
 * writes the id it receives into that session; the list, detail and like calls each send one
 * request with their arguments as name–value pairs, except GetModelListAsync, which sends one per
 * page at once. DownloadIOFileAsync streams a model file to disk through WebRequest, and
 * UpdateModelsLoggedInUserLikedAsync fills the liked flag of a list already fetched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using Cysharp.Threading.Tasks;
using Studio.NorveVik.Enums.Gallery;
using Studio.NorveVik.Models.Account;
using Studio.NorveVik.Models.Gallery;
using Studio.NorveVik.Settings;
using Studio.NorveVik.Settings.Interfaces;
using UnityEngine;

namespace Studio.NorveVik
{
    public interface IGalleryAPI
    {
        UniTask<string> GetSessionIdAsync(CancellationToken? cancellationToken = null);
        UniTask<Dictionary<int, UserModelList>> GetModelListAsync(List<int> pageNumList, int pageSize, SortType sortType, SortOrder sortOrder,
            PublishedFilter publishedFilter, VisibilityFilter visibilityFilter, CategoryFilter categoryFilter, string textFilter = "", int idUser = 0);
        UniTask<UserModelList> GetUsersLikedModelListAsync(int page, int pageSize, SortType sortType, SortOrder sortOrder,
            PublishedFilter publishedFilter, VisibilityFilter visibilityFilter, CategoryFilter categoryFilter);
        UniTask<UserModelList> GetMyModelListAsync(Enum sortType, SortOrder sortOrder, PublishStatus publishStatus);
        UniTask<UserModelDetail> GetModelDetailAsync(int modelId, bool incrementViewCount);
        UniTask<bool> ToggleLikeAsync(int modelId);
        UniTask<bool> DownloadIOFileAsync(int modelId, string outputPath, IProgress<float> progressReporter = null);
        UniTask UpdateModelsLoggedInUserLikedAsync(UserModelList modelList);
    }

    /// <summary>
    /// The gallery of published models. Calls that fail return null (false for the bool calls).
    /// </summary>
    public class GalleryAPI : APIBase, IGalleryAPI
    {
        /// <summary>
        /// The same object handed to the base constructor, kept here so GetSessionIdAsync can write
        /// the new id into it.
        /// </summary>
        private readonly ISessionSettings _session;

        public GalleryAPI(IGalleryAPISettings settings, ISessionSettings session) : base(settings.BaseUrl, session)
        {
            _session = session;
        }

        /// <summary>
        /// Asks for a new session id and stores it in the session settings.
        /// </summary>
        public async UniTask<string> GetSessionIdAsync(CancellationToken? cancellationToken = null)
        {
            // The token is not passed to the request, so cancelling does not stop it; it is only
            // checked once the answer is back, and then throws instead of returning.
            var response = await SendAsync<LoginResponse>(HttpMethod.Get, "session");
            cancellationToken?.ThrowIfCancellationRequested();
            // A null response makes the left side null, which differs from 0, so the method
            // returns null without touching the session; a code of 0 with no id is rejected too.
            if (response?.ReturnCode != 0 || response.SessionId == null)
            {
                return null;
            }
            // With SessionSettings behind the interface, this raises SessionIdChanged only when
            // the id differs from the stored one.
            _session.SessionId = response.SessionId;
            return response.SessionId;
        }

        /// <summary>
        /// One request per page; null when any page fails.
        /// </summary>
        public async UniTask<Dictionary<int, UserModelList>> GetModelListAsync(List<int> pageNumList, int pageSize, SortType sortType, SortOrder sortOrder,
            PublishedFilter publishedFilter, VisibilityFilter visibilityFilter, CategoryFilter categoryFilter, string textFilter = "", int idUser = 0)
        {
            // All page requests start together and WhenAll keeps results in the order of
            // pageNumList, not finishing order; an idUser of 0 sends null for userId instead of
            // the number.
            var pages = await UniTask.WhenAll(pageNumList.Select(page => SendAsync<UserModelList>(HttpMethod.Get, "models",
                null, ("page", page), ("pageSize", pageSize), ("sortType", sortType), ("sortOrder", sortOrder), ("published", publishedFilter),
                ("visibility", visibilityFilter), ("category", categoryFilter), ("text", textFilter), ("userId", idUser == 0 ? null : (object)idUser))).ToArray());
            if (pages.Any(list => list == null))
            {
                return null;
            }
            // Pairs each page number with its result by position, so pages [3, 1] give {3: first
            // result, 1: second}; a page number listed twice makes ToDictionary throw.
            return pageNumList.Select((page, i) => (page, i)).ToDictionary(p => p.page, p => pages[p.i]);
        }

        public UniTask<UserModelList> GetUsersLikedModelListAsync(int page, int pageSize, SortType sortType, SortOrder sortOrder,
            PublishedFilter publishedFilter, VisibilityFilter visibilityFilter, CategoryFilter categoryFilter)
        {
            return SendAsync<UserModelList>(HttpMethod.Get, "models/liked", null, ("page", page), ("pageSize", pageSize), ("sortType", sortType),
                ("sortOrder", sortOrder), ("published", publishedFilter), ("visibility", visibilityFilter), ("category", categoryFilter));
        }

        public UniTask<UserModelList> GetMyModelListAsync(Enum sortType, SortOrder sortOrder, PublishStatus publishStatus)
        {
            return SendAsync<UserModelList>(HttpMethod.Get, "models/mine", null, ("sortType", sortType), ("sortOrder", sortOrder),
                ("publishStatus", publishStatus));
        }

        public UniTask<UserModelDetail> GetModelDetailAsync(int modelId, bool incrementViewCount)
        {
            return SendAsync<UserModelDetail>(HttpMethod.Get, $"models/{modelId}", null, ("incrementViewCount", incrementViewCount));
        }

        public async UniTask<bool> ToggleLikeAsync(int modelId)
        {
            var response = await SendAsync<AccountResponse>(HttpMethod.Post, $"models/{modelId}/like");
            // True only for a return code of 0; a null response gives false.
            return response?.ReturnCode == 0;
        }

        public async UniTask<bool> DownloadIOFileAsync(int modelId, string outputPath, IProgress<float> progressReporter = null)
        {
            // Catches network errors and cancellations, including the timeout RequestClient
            // raises; errors from writing or moving the file still propagate.
            try
            {
                // The body goes to a temporary file and is moved to outputPath only on a success
                // status.
                var response = await CreateRequest(HttpMethod.Get, $"models/{modelId}/file").SendRequestForFileAsync(outputPath);
                if (!response.HadSuccessCode)
                {
                    Debug.LogError($"Failed model download {modelId}: {(int)response.StatusCode} {response.ResponseMessage}");
                    return false;
                }
                // Progress is reported once, as 1, after the file is in place; nothing is reported
                // while bytes arrive.
                progressReporter?.Report(1f);
                return true;
            }
            catch (Exception e) when (e is HttpRequestException || e is OperationCanceledException)
            {
                Debug.LogWarning($"Failed model download {modelId}: {e.Message}");
                return false;
            }
        }

        /// <summary>
        /// Sets IsModelLiked on each model from the service's answer; unchanged when it fails.
        /// </summary>
        public async UniTask UpdateModelsLoggedInUserLikedAsync(UserModelList modelList)
        {
            // Sends the ids in model order; modelList and its Models must be non-null.
            var liked = await SendAsync<bool[]>(HttpMethod.Post, "models/liked-status", modelList.Models.Select(m => m.ModelId).ToArray());
            // Matches answers to models by position and stops at the shorter array, so 3 answers
            // for 5 models set only the first 3.
            for (int i = 0; liked != null && i < liked.Length && i < modelList.Models.Length; i++)
            {
                modelList.Models[i].IsModelLiked = liked[i];
            }
        }
    }
}
