/*
 * Wraps the gallery API for listing, liking, viewing and downloading models, turning list
 * responses into UserModelList pages of UploadedModelAdapter. Error handling splits in two: the
 * list methods and AreLikedAsync log a StudioWebServiceException and return null, while
 * UpdateLikeAsync, GetModelDetailsAsync and ViewGalleryModelAsync throw it. GetModelsAsync and
 * GetStaffPickedModelsAsync share HandleReturnedModels, which calls AreLikedAsync to set like
 * flags when a user is logged in. GetMyModelsAsync goes through HandleReturnedMyModels, which
 * stamps the logged-in user as creator. DownloadModelAsync first gets a URL from the API, then
 * fetches the file through the request client.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Studio.BFF.API;
using Studio.BFF.Model;
using Studio.NorveVik.Enums.Gallery;
using Studio.NorveVik.Models.Gallery;
using Studio.Common.Client;
using Cysharp.Threading.Tasks;
using Script.DataModels;
using UnityEngine;

namespace Script.Services
{
    public class GalleryModelService : IGalleryModelService
    {
        private readonly IGalleryModelAPI _galleryModelAPI;
        /// <summary>
        /// Used only by DownloadModelAsync, to fetch the file from the URL that the gallery API
        /// returns.
        /// </summary>
        private readonly IRequestClient _requestClient;
        /// <summary>
        /// Supplies IsLoggedIn, which gates the like lookup, and the logged-in user who is written
        /// as creator of the user's own models.
        /// </summary>
        private readonly IPriviNexLoginService _loginService;

        /// <summary>
        /// The three properties below fill {0}; for example, GetModelsErrorMessage yields "Failed
        /// to get gallery models". GetMyModelsAsync reuses GetModelsErrorMessage as well.
        /// </summary>
        private const string k_GetModelsErrorMessageTemplate = "Failed to get {0}";

        public static string GetModelsErrorMessage => string.Format(k_GetModelsErrorMessageTemplate, "gallery models");
        public static string GetLikeModelsErrorMessage => string.Format(k_GetModelsErrorMessageTemplate, "My liked models");
        public static string StaffPickedModelsErrorMessage => string.Format(k_GetModelsErrorMessageTemplate, "StaffPick models");

        public GalleryModelService(
            IGalleryModelAPI galleryModelAPI,
            IRequestClient requestClient,
            IPriviNexLoginService loginService)
        {
            _galleryModelAPI = galleryModelAPI;
            _requestClient = requestClient;
            _loginService = loginService;
        }

        /// <summary>
        /// Lists one page of gallery models, translating client enums through BFFEnumMapping. A
        /// caught APIException is logged and returns null, and so does a non-OK status inside
        /// HandleReturnedModels, so callers must treat null as failure.
        /// </summary>
        public async UniTask<UserModelList> GetModelsAsync(
            int page,
            int pageSize,
            SortType sortType = SortType.LastUpdatedDate,
            SortOrder sortOrder = SortOrder.Descending,
            PublishedFilter publishedFilter = PublishedFilter.Any,
            VisibilityFilter visibilityFilter = VisibilityFilter.All,
            CategoryFilter categoryFilter = CategoryFilter.All,
            string searchText = "",
            System.Threading.CancellationToken cancellationToken = default)
        {
            try
            {
                // Arguments are positional and their order differs between endpoints: here the
                // category comes before the publish filter, while GetMyLikedModelsAsync passes it
                // after visibility.
                var apiResponse = await _galleryModelAPI.GetGalleryModelsAsync(
                    page,
                    pageSize,
                    BFFEnumMapping.ToBFFGalleryCategory(categoryFilter),
                    BFFEnumMapping.ToBFFPublishDateFilter(publishedFilter),
                    BFFEnumMapping.ToBFFSortType(sortType),
                    BFFEnumMapping.ToBFFSortOrder(sortOrder),
                    BFFEnumMapping.ToBFFVisibilityFilter(visibilityFilter),
                    searchText,
                    cancellationToken);
                
                return await HandleReturnedModels(apiResponse);
            }
            catch (APIException greEx)
            {
                // The API's numeric error code is cast straight to HttpStatusCode, so the wrapped
                // exception carries it as a status.
                var exception = new StudioWebServiceException(GetModelsErrorMessage, 
                    (HttpStatusCode)greEx.ErrorCode, 
                    greEx.Message);
                
                Debug.LogException(exception);
                return null;
            }
        }
        
        /// <summary>
        /// Same flow as GetModelsAsync but against the staff-picks endpoint, which takes no
        /// category filter; the default sort is StaffPick.
        /// </summary>
        public async UniTask<UserModelList> GetStaffPickedModelsAsync(
            int page, 
            int pageSize, 
            SortType sortType = SortType.StaffPick, 
            SortOrder sortOrder = SortOrder.Descending, 
            PublishedFilter publishedFilter = PublishedFilter.Any,
            VisibilityFilter visibilityFilter = VisibilityFilter.All, 
            string searchText = "",
            System.Threading.CancellationToken cancellationToken = default)
        {
            try
            {
                var apiResponse = await _galleryModelAPI.GetStaffPicksGalleryModelsAsync(
                    page,
                    pageSize,
                    BFFEnumMapping.ToBFFPublishDateFilter(publishedFilter),
                    BFFEnumMapping.ToBFFSortType(sortType),
                    BFFEnumMapping.ToBFFSortOrder(sortOrder),
                    BFFEnumMapping.ToBFFVisibilityFilter(visibilityFilter),
                    searchText,
                    cancellationToken);

                return await HandleReturnedModels(apiResponse);
            }
            catch (APIException greEx)
            {
                var exception = new StudioWebServiceException(StaffPickedModelsErrorMessage,
                    (HttpStatusCode)greEx.ErrorCode,
                    greEx.Message);

                Debug.LogException(exception);
                return null;
            }
        }

        /// <summary>
        /// Returns one flag per entry of the response's ModelsLiked list, in response order;
        /// UpdateModelLikeStatusAsync pairs these flags with models by position. Returns null after
        /// logging when an APIException is caught.
        /// </summary>
        public async UniTask<bool[]> AreLikedAsync(List<int> modelIds, System.Threading.CancellationToken cancellationToken = default)
        {
            try
            {
                var response = await _galleryModelAPI.GetModelsAreLikedAsync(modelIds, cancellationToken);
                response.EnsureSuccessStatusCode();

                return response.Data.ModelsLiked.Select(x => x.IsLiked).ToArray();
            }
            catch (APIException greEx)
            {
                var exception = new StudioWebServiceException(
                    $"Failed to fetch whether models are liked by user: {modelIds}", 
                    (HttpStatusCode)greEx.ErrorCode, 
                    greEx.Message);

                Debug.LogException(exception);
                return null;
            }
        }

        /// <summary>
        /// Lists the current user's liked models. Unlike the other list methods, it builds the
        /// result inline and sets IsModelLiked to true on every model without calling
        /// AreLikedAsync, since each entry comes from the liked list.
        /// </summary>
        public async UniTask<UserModelList> GetMyLikedModelsAsync(
            int page, 
            int pageSize, 
            PublishedFilter publishedFilter = PublishedFilter.Any,
            SortType sortType = SortType.LastUpdatedDate, 
            SortOrder sortOrder = SortOrder.Descending, 
            VisibilityFilter visibilityFilter = VisibilityFilter.All,
            CategoryFilter categoryFilter = CategoryFilter.All, 
            string searchText = "",
            System.Threading.CancellationToken cancellationToken = default)
        {
            try
            {
                var apiResponse = await _galleryModelAPI.GetMyLikedModelsAsync(
                    page,
                    pageSize,
                    BFFEnumMapping.ToBFFPublishDateFilter(publishedFilter),
                    BFFEnumMapping.ToBFFSortType(sortType),
                    BFFEnumMapping.ToBFFSortOrder(sortOrder),
                    BFFEnumMapping.ToBFFVisibilityFilter(visibilityFilter),
                    BFFEnumMapping.ToBFFGalleryCategory(categoryFilter),
                    searchText,
                    cancellationToken);

                if (apiResponse.StatusCode != HttpStatusCode.OK)
                {
                    var exception = new StudioWebServiceException($"Failed to get user's Liked models.", apiResponse.StatusCode, apiResponse.ErrorText);
                    Debug.LogException(exception);
                    return null;
                }

                // StartIndex receives the page number from the response, not an item offset; the
                // same holds in both Handle methods.
                var result = new UserModelList()
                {
                    StartIndex = apiResponse.Data.PageNumber,
                    TotalCount = apiResponse.Data.TotalCount,
                    Models = Array.Empty<UserModel>()
                };

                // An empty list returns the result with its empty Models array and the reported
                // TotalCount.
                if (apiResponse.Data?.Models?.Count == 0)
                {
                    return result;
                }

                var models = apiResponse.Data.Models.Select(x => (UserModel)new UploadedModelAdapter(GalleryModel.Map(x))
                {
                    IsModelLiked = true
                }).ToArray();

                result.Models = models;
                return result;
            }
            catch (APIException greEx)
            {
                var exception = new StudioWebServiceException(GetLikeModelsErrorMessage,
                    (HttpStatusCode)greEx.ErrorCode,
                    greEx.Message);

                Debug.LogException(exception);
                return null;
            }
        }
        
        /// <summary>
        /// Sets the like flag to newLikeStatus for one model. Unlike the list methods, a failure is
        /// rethrown as StudioWebServiceException instead of returning null.
        /// </summary>
        public async UniTask UpdateLikeAsync(int modelId, bool newLikeStatus, System.Threading.CancellationToken cancellationToken = default)
        {
            try
            {
                var response = await _galleryModelAPI.PutModelIsLikedAsync(modelId, newLikeStatus, cancellationToken);
                response.EnsureSuccessStatusCode();
            }
            catch (APIException greEx)
            {
                throw new StudioWebServiceException(
                    $"Failed to like the model: {modelId}", 
                    (HttpStatusCode)greEx.ErrorCode, 
                    greEx.Message);
            }
        }
        
        /// <summary>
        /// Lists the models the user owns, using its own sort and publish-status enums. The
        /// response goes through HandleReturnedMyModels, which stamps the logged-in user as
        /// creator.
        /// </summary>
        public async UniTask<UserModelList> 
            GetMyModelsAsync(
                int page, 
                int pageSize, 
                MyModelsSortType sortType = MyModelsSortType.ModifiedDate,
                SortOrder sortOrder = SortOrder.Descending, 
                MyModelPublishStatus publishStatus = MyModelPublishStatus.All,
                System.Threading.CancellationToken cancellationToken = default)
        {
            try
            {
                var apiResponse = await _galleryModelAPI.GetMyGalleryModelsAsync(
                    page,
                    pageSize,
                    BFFEnumMapping.ToBFFMyGalleryModelSortType(sortType),
                    BFFEnumMapping.ToBFFSortOrder(sortOrder),
                    BFFEnumMapping.ToBFFMyGalleryModelPublishStatus(publishStatus),
                    cancellationToken);

                return await HandleReturnedMyModels(apiResponse);
            }
            catch (APIException greEx)
            {
                var exception = new StudioWebServiceException(GetModelsErrorMessage,
                    (HttpStatusCode)greEx.ErrorCode,
                    greEx.Message);
                
                Debug.LogException(exception);
                return null;
            }
        }
        
        /// <summary>
        /// Two-step download: asks the gallery API for a download URL, then fetches that URL
        /// through the request client and copies the body to path. There is no catch here, so
        /// failures propagate as the calls throw them.
        /// </summary>
        public async UniTask DownloadModelAsync(int modelId, string path, System.Threading.CancellationToken cancellationToken = default)
        {
            var modelFileAPIResponse = await _galleryModelAPI.GetModelFileAsync(modelId, cancellationToken);
            modelFileAPIResponse.EnsureSuccessStatusCode();
            var modelRequestUrl = modelFileAPIResponse.Data.DownloadUrl;
            
            var requestResult = await _requestClient.CreateRequest(System.Net.Http.HttpMethod.Get, modelRequestUrl)
                .SendAsync(cancellationToken);
            requestResult.EnsureSuccessStatusCode();
            
            // Missing parent folders are created first. CreateDirectory builds every missing
            // level, and File.Create overwrites any existing file at path.
            var directory = System.IO.Path.GetDirectoryName(path);
            if (!System.IO.Directory.Exists(directory)) 
            {
                System.IO.Directory.CreateDirectory(directory);
            }
            // Both streams are disposed when the method exits, the file stream first since it was
            // declared last.
            await using var downloadStream = await requestResult.ReadContentAsStreamAsync(cancellationToken);
            await using var fileStream = System.IO.File.Create(path);
            await downloadStream.CopyToAsync(fileStream, cancellationToken);
        }

        /// <summary>
        /// Throws rather than returning null, wrapping an APIException in StudioWebServiceException
        /// with the model ID in the message.
        /// </summary>
        public async UniTask<GalleryModelDetails> GetModelDetailsAsync(int modelId, System.Threading.CancellationToken cancellationToken = default)
        {
            try
            {
                var response = await _galleryModelAPI.GetModelDetailsAsync(modelId, cancellationToken);
                response.EnsureSuccessStatusCode();
                return GalleryModelDetails.Map(response.Data.Model);
            }
            catch (APIException greEx)
            {
                throw new StudioWebServiceException(
                    $"Failed to get model details for model: {modelId}", 
                    (HttpStatusCode)greEx.ErrorCode, 
                    greEx.Message);
            }
        }
        
        /// <summary>
        /// Posts a view of the model; failures are rethrown wrapped, as in GetModelDetailsAsync.
        /// </summary>
        public async UniTask ViewGalleryModelAsync(int modelId, System.Threading.CancellationToken cancellationToken = default)
        {
            try
            {
                var response = await _galleryModelAPI.PostModelViewAsync(modelId, cancellationToken);
                response.EnsureSuccessStatusCode();
            }
            catch (APIException greEx)
            {
                throw new StudioWebServiceException(
                    $"Failed to view model: {modelId}", 
                    (HttpStatusCode) greEx.ErrorCode, 
                    greEx.Message);
            }
        }
        
        /// <summary>
        /// Converts a my-models response, returning null after logging on a non-OK status. Each
        /// model DTO's Creator is overwritten in place with the logged-in user before mapping, so
        /// GalleryModel.Map reads that user as the creator.
        /// </summary>
        private async System.Threading.Tasks.Task<UserModelList> HandleReturnedMyModels(APIResponse<GalleryModelListResponseDTO> response)
        {
            if (response.StatusCode != HttpStatusCode.OK)
            {
                var exception = new StudioWebServiceException("Failed to get my models from the gallery.", response.StatusCode,
                    response.ErrorText);
                Debug.LogException(exception);
                return null;
            }
            
            var result = new UserModelList()
            {
                StartIndex = response.Data.PageNumber,
                TotalCount = response.Data.TotalCount,
                Models = Array.Empty<UserModel>()
            };
            
            if (response.Data.Models?.Count == 0)
            {
                return result;
            }

            // The login user's number goes into UserId and its user ID goes into Username.
            var loggedInUser = new PriviNexUserDTO
            {
                UserId = _loginService.LoggedInUser.UserNumber,
                Username = _loginService.LoggedInUser.UserId,
                AvatarUrl = _loginService.LoggedInUser.ProfileUrl
            };
            if (loggedInUser.AvatarUrl != null && loggedInUser.AvatarUrl.StartsWith("//"))
            {
                loggedInUser.AvatarUrl = "https://" + loggedInUser.AvatarUrl.Substring(2);
            }
            foreach (var model in response.Data.Models)
            {
                model.Creator = loggedInUser;
            }

            var models = response.Data.Models.ConvertAll(x => (UserModel)new UploadedModelAdapter(GalleryModel.Map(x))).ToArray();
            result.Models = models;
            return result;
        }
        
        /// <summary>
        /// Shared by GetModelsAsync and GetStaffPickedModelsAsync. A non-OK status logs and returns
        /// null, and an empty list returns an empty page. Otherwise the models are mapped and, only
        /// when someone is logged in, given their like flags.
        /// </summary>
        private async System.Threading.Tasks.Task<UserModelList> HandleReturnedModels(APIResponse<GalleryModelListResponseDTO> response)
        {
            if (response.StatusCode != HttpStatusCode.OK)
            {
                var exception = new StudioWebServiceException("Failed to get models from the gallery.", response.StatusCode,
                    response.ErrorText);
                Debug.LogException(exception);
                return null;
            }
            
            var modelResults = new UserModelList()
            {
                StartIndex = response.Data.PageNumber,
                TotalCount = response.Data.TotalCount,
                Models = Array.Empty<UserModel>()
            };
            
            if (response.Data.Models?.Count == 0)
            {
                return modelResults;
            }
            
            var requestedGalleryModels = response.Data.Models.Select(x => (UserModel)new UploadedModelAdapter(GalleryModel.Map(x))).ToArray();

            // Anonymous users skip the like lookup, so IsModelLiked keeps whatever value the
            // adapter starts with.
            if (_loginService.IsLoggedIn)
            {
                await UpdateModelLikeStatusAsync(requestedGalleryModels);
            }
            
            modelResults.Models = requestedGalleryModels;
            return modelResults;
        }

        /// <summary>
        /// Fills IsModelLiked by position: for IDs [7, 9] and flags [true, false], model 7 becomes
        /// liked and model 9 not. A null result from AreLikedAsync leaves every flag untouched, and
        /// the page is still returned. CancellationToken.None is passed, so the caller's token
        /// cannot cancel this lookup.
        /// </summary>
        private async UniTask UpdateModelLikeStatusAsync(UserModel[] galleryModels)
        {
            var modelIds = galleryModels.Select(x => x.ModelId).ToList();
            var modelsAreLiked = await AreLikedAsync(modelIds, System.Threading.CancellationToken.None);
            if (modelsAreLiked == null)
            {
                return;
            }

            for (int i = 0; i < modelsAreLiked.Length; i++)
            {
                galleryModels[i].IsModelLiked = modelsAreLiked[i];
            }
        }
    }
}
