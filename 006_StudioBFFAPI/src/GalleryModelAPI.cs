/*
 * Wraps the gallery model endpoints. These cover paged model listings (by category, the caller's
 * own, liked and staff picks), details and file data for one model, like status for one or many
 * models, recording a view and setting a like. Every method follows one sequence: a fresh
 * RequestOptions, an Accept header and an optional Content-Type header, then path and query
 * parameters from its arguments. Next come an awaited readiness check on the configuration and a
 * bearer token if the configuration has one. Finally there is a single call to the injected client
 * using the HTTP method written in the code and a URL the configuration names. Optional filters
 * reach the request only when not null, and responses are returned unaltered.
 */
using Cysharp.Threading.Tasks;
using Studio.BFF.Model;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using Studio.Common.Utils;
using Studio.Common.Client;

namespace Studio.BFF.API
{
    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// </summary>
    public class GalleryModelAPI : IGalleryModelAPI
    {
        private readonly IAPIClient _apiClient;
        private readonly IStudioBFFAPIConfiguration _configuration;

        /// <summary>
        /// Initializes a new instance of the <see cref="GalleryModelAPI"/> class using Configuration object
        /// </summary>
        /// <exception cref="ArgumentNullException"></exception>
        public GalleryModelAPI(IAPIClient apiClient, IStudioBFFAPIConfiguration configuration)
        {
            // A null client or configuration throws at construction, so the request methods never
            // check these fields.
            _apiClient = apiClient ?? throw new ArgumentNullException("apiClient");
            _configuration = configuration ?? throw new ArgumentNullException("configuration");
        }

        /// <summary>
        /// page, pageSize and category are required. Category goes in the path, page and pageSize
        /// always go in the query, and the five nullable filters are added only when given.
        /// Example: page 2, pageSize 20, a category and searchText "cat", with the other filters
        /// null, produce query entries page, pageSize and searchText, plus one path parameter.
        /// </summary>
        public async UniTask<APIResponse<GalleryModelListResponseDTO>> GetGalleryModelsAsync(int page, int pageSize, BLGalleryCategoryDTO category, BLGalleryPublishDateFilterDTO? galleryPublishDateFilter = default(BLGalleryPublishDateFilterDTO?), BLGalleryModelSortTypeDTO? sortType = default(BLGalleryModelSortTypeDTO?), BLSortOrderDTO? sortOrder = default(BLSortOrderDTO?), BLGalleryVisibilityFilterDTO? visibilityFilter = default(BLGalleryVisibilityFilterDTO?), string searchText = default(string), CancellationToken cancellationToken = default(CancellationToken))
        {
            RequestOptions localVarRequestOptions = new RequestOptions();

            string[] _contentTypes = new string[] {
            };
            string localVarContentType = ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarContentType != null)
            {
                localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarContentType);
            }

            string[] _accepts = new string[] {
                "application/json"
            };
            string localVarAccept = ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarAccept != null)
            {
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarAccept);
            }

            // Query entries are appended in code order, so page and pageSize always lead the query
            // list.
            localVarRequestOptions.QueryParameters.AddRange(ClientUtils.ParameterToQuery("page", page));
            localVarRequestOptions.QueryParameters.AddRange(ClientUtils.ParameterToQuery("pageSize", pageSize));
            // Unlike the query values, category becomes a single string via ParameterToString and
            // is never optional.
            localVarRequestOptions.PathParameters.Add("category", ClientUtils.ParameterToString(category)); // path parameter
            if (galleryPublishDateFilter != null)
            {
                localVarRequestOptions.QueryParameters.AddRange(ClientUtils.ParameterToQuery("galleryPublishDateFilter", galleryPublishDateFilter));
            }
            if (sortType != null)
            {
                localVarRequestOptions.QueryParameters.AddRange(ClientUtils.ParameterToQuery("sortType", sortType));
            }
            if (sortOrder != null)
            {
                localVarRequestOptions.QueryParameters.AddRange(ClientUtils.ParameterToQuery("sortOrder", sortOrder));
            }
            if (visibilityFilter != null)
            {
                localVarRequestOptions.QueryParameters.AddRange(ClientUtils.ParameterToQuery("visibilityFilter", visibilityFilter));
            }
            // Only null skips this step. An empty string is still sent as a searchText entry.
            if (searchText != null)
            {
                localVarRequestOptions.QueryParameters.AddRange(ClientUtils.ParameterToQuery("searchText", searchText));
            }

            // The cancellation token is not passed to this wait. Cancelling affects only the
            // client call below.
            await _configuration.WaitUntilReadyAsync();

            // bearer authentication required
            if (!string.IsNullOrEmpty(_configuration.AccessToken) && !localVarRequestOptions.HeaderParameters.ContainsKey("Authorization"))
            {
                // The header is added only when the configuration holds a non-empty token and no
                // Authorization entry exists. Otherwise the request goes out without one instead
                // of failing here.
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + _configuration.AccessToken);
            }

            // GetGalleryModelsUrl is read after the readiness wait, like the token, so both come
            // from the ready configuration.
            var localVarResponse = await _apiClient.RequestAsync<GalleryModelListResponseDTO>(
                _configuration.GetGalleryModelsUrl,
                HttpMethod.Get,
                localVarRequestOptions,
                _configuration,
                cancellationToken);

            return localVarResponse;
        }

        /// <summary>
        /// Fetches one model by id. The id is the only argument, and it travels in the path.
        /// </summary>
        public async UniTask<APIResponse<GalleryModelDetailsResponseDTO>> GetModelDetailsAsync(int modelId, CancellationToken cancellationToken = default(CancellationToken))
        {
            RequestOptions localVarRequestOptions = new RequestOptions();

            string[] _contentTypes = new string[] {
            };
            string localVarContentType = ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarContentType != null)
            {
                localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarContentType);
            }

            string[] _accepts = new string[] {
                "application/json"
            };
            string localVarAccept = ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarAccept != null)
            {
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarAccept);
            }

            // The int is turned into a string here. No range check is made, so zero or negative
            // ids are sent as given.
            localVarRequestOptions.PathParameters.Add("modelId", ClientUtils.ParameterToString(modelId)); // path parameter

            await _configuration.WaitUntilReadyAsync();

            // bearer authentication required
            if (!string.IsNullOrEmpty(_configuration.AccessToken) && !localVarRequestOptions.HeaderParameters.ContainsKey("Authorization"))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + _configuration.AccessToken);
            }

            // Nothing is cached in this class, so each call goes through the client again.
            var localVarResponse = await _apiClient.RequestAsync<GalleryModelDetailsResponseDTO>(
                _configuration.GetModelDetailsUrl,
                HttpMethod.Get,
                localVarRequestOptions,
                _configuration,
                cancellationToken);

            return localVarResponse;
        }

        /// <summary>
        /// Has the same shape as GetModelDetailsAsync and differs only in the configured URL and in
        /// ModelFileResponseDTO as its result.
        /// </summary>
        public async UniTask<APIResponse<ModelFileResponseDTO>> GetModelFileAsync(int modelId, CancellationToken cancellationToken = default(CancellationToken))
        {
            RequestOptions localVarRequestOptions = new RequestOptions();

            string[] _contentTypes = new string[] {
            };
            string localVarContentType = ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarContentType != null)
            {
                localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarContentType);
            }

            string[] _accepts = new string[] {
                "application/json"
            };
            string localVarAccept = ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarAccept != null)
            {
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarAccept);
            }

            localVarRequestOptions.PathParameters.Add("modelId", ClientUtils.ParameterToString(modelId)); // path parameter

            await _configuration.WaitUntilReadyAsync();

            // bearer authentication required
            if (!string.IsNullOrEmpty(_configuration.AccessToken) && !localVarRequestOptions.HeaderParameters.ContainsKey("Authorization"))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + _configuration.AccessToken);
            }

            // GetModelFileUrl selects the route, and the response arrives typed as
            // ModelFileResponseDTO.
            var localVarResponse = await _apiClient.RequestAsync<ModelFileResponseDTO>(
                _configuration.GetModelFileUrl,
                HttpMethod.Get,
                localVarRequestOptions,
                _configuration,
                cancellationToken);

            return localVarResponse;
        }

        /// <summary>
        /// Asks about one model. GetModelsAreLikedAsync covers several ids in a single request.
        /// </summary>
        public async UniTask<APIResponse<ModelLikedResponseDTO>> GetModelIsLikedAsync(int modelId, CancellationToken cancellationToken = default(CancellationToken))
        {
            RequestOptions localVarRequestOptions = new RequestOptions();

            string[] _contentTypes = new string[] {
            };
            string localVarContentType = ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarContentType != null)
            {
                localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarContentType);
            }

            string[] _accepts = new string[] {
                "application/json"
            };
            string localVarAccept = ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarAccept != null)
            {
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarAccept);
            }

            localVarRequestOptions.PathParameters.Add("modelId", ClientUtils.ParameterToString(modelId)); // path parameter

            await _configuration.WaitUntilReadyAsync();

            // bearer authentication required
            if (!string.IsNullOrEmpty(_configuration.AccessToken) && !localVarRequestOptions.HeaderParameters.ContainsKey("Authorization"))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + _configuration.AccessToken);
            }

            // The answer is typed as ModelLikedResponseDTO and is returned without interpretation.
            var localVarResponse = await _apiClient.RequestAsync<ModelLikedResponseDTO>(
                _configuration.GetModelIsLikedUrl,
                HttpMethod.Get,
                localVarRequestOptions,
                _configuration,
                cancellationToken);

            return localVarResponse;
        }

        /// <summary>
        /// modelIds defaults to null, and a null list sends no modelIds entry at all.
        /// </summary>
        public async UniTask<APIResponse<ModelsLikedResponseDTO>> GetModelsAreLikedAsync(List<int> modelIds = default(List<int>), CancellationToken cancellationToken = default(CancellationToken))
        {
            RequestOptions localVarRequestOptions = new RequestOptions();

            string[] _contentTypes = new string[] {
            };
            string localVarContentType = ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarContentType != null)
            {
                localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarContentType);
            }

            string[] _accepts = new string[] {
                "application/json"
            };
            string localVarAccept = ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarAccept != null)
            {
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarAccept);
            }

            if (modelIds != null)
            {
                // A non-null list, even an empty one, is handed to the query helper, which decides
                // how its elements are expanded into query entries.
                localVarRequestOptions.QueryParameters.AddRange(ClientUtils.ParameterToQuery("modelIds", modelIds));
            }

            await _configuration.WaitUntilReadyAsync();

            // bearer authentication required
            if (!string.IsNullOrEmpty(_configuration.AccessToken) && !localVarRequestOptions.HeaderParameters.ContainsKey("Authorization"))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + _configuration.AccessToken);
            }

            // The result type is ModelsLikedResponseDTO, the plural counterpart of the
            // single-model check.
            var localVarResponse = await _apiClient.RequestAsync<ModelsLikedResponseDTO>(
                _configuration.GetModelsAreLikedUrl,
                HttpMethod.Get,
                localVarRequestOptions,
                _configuration,
                cancellationToken);

            return localVarResponse;
        }

        /// <summary>
        /// Takes no user identifier, so the bearer token is the only identity in the request. It
        /// has its own sort type and a publish status filter, and no search, date or visibility
        /// filters.
        /// </summary>
        public async UniTask<APIResponse<GalleryModelListResponseDTO>> GetMyGalleryModelsAsync(int page, int pageSize, MyGalleryModelSortTypeDTO? sortType = default(MyGalleryModelSortTypeDTO?), BLSortOrderDTO? sortOrder = default(BLSortOrderDTO?), MyGalleryModelPublishStatusDTO? publishStatus = default(MyGalleryModelPublishStatusDTO?), CancellationToken cancellationToken = default(CancellationToken))
        {
            RequestOptions localVarRequestOptions = new RequestOptions();

            string[] _contentTypes = new string[] {
            };
            string localVarContentType = ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarContentType != null)
            {
                localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarContentType);
            }

            string[] _accepts = new string[] {
                "application/json"
            };
            string localVarAccept = ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarAccept != null)
            {
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarAccept);
            }

            // Here page and pageSize are plain ints and are always sent. Only the three nullable
            // arguments below can be omitted.
            localVarRequestOptions.QueryParameters.AddRange(ClientUtils.ParameterToQuery("page", page));
            localVarRequestOptions.QueryParameters.AddRange(ClientUtils.ParameterToQuery("pageSize", pageSize));
            if (sortType != null)
            {
                localVarRequestOptions.QueryParameters.AddRange(ClientUtils.ParameterToQuery("sortType", sortType));
            }
            if (sortOrder != null)
            {
                localVarRequestOptions.QueryParameters.AddRange(ClientUtils.ParameterToQuery("sortOrder", sortOrder));
            }
            if (publishStatus != null)
            {
                localVarRequestOptions.QueryParameters.AddRange(ClientUtils.ParameterToQuery("publishStatus", publishStatus));
            }

            // As elsewhere, the token is read only after this wait completes.
            await _configuration.WaitUntilReadyAsync();

            // bearer authentication required
            if (!string.IsNullOrEmpty(_configuration.AccessToken) && !localVarRequestOptions.HeaderParameters.ContainsKey("Authorization"))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + _configuration.AccessToken);
            }

            var localVarResponse = await _apiClient.RequestAsync<GalleryModelListResponseDTO>(
                _configuration.GetMyGalleryModelsUrl,
                HttpMethod.Get,
                localVarRequestOptions,
                _configuration,
                cancellationToken);

            return localVarResponse;
        }

        /// <summary>
        /// Has the widest filter set in the class. Besides the GetGalleryModelsAsync filters, it
        /// accepts an optional category, which goes in the query here rather than in the path.
        /// </summary>
        public async UniTask<APIResponse<GalleryModelListResponseDTO>> GetMyLikedModelsAsync(int page, int pageSize, BLGalleryPublishDateFilterDTO? galleryPublishDateFilter = default(BLGalleryPublishDateFilterDTO?), BLGalleryModelSortTypeDTO? sortType = default(BLGalleryModelSortTypeDTO?), BLSortOrderDTO? sortOrder = default(BLSortOrderDTO?), BLGalleryVisibilityFilterDTO? visibilityFilter = default(BLGalleryVisibilityFilterDTO?), BLGalleryCategoryDTO? galleryCategoryFilter = default(BLGalleryCategoryDTO?), string searchText = default(string), CancellationToken cancellationToken = default(CancellationToken))
        {
            RequestOptions localVarRequestOptions = new RequestOptions();

            string[] _contentTypes = new string[] {
            };
            string localVarContentType = ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarContentType != null)
            {
                localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarContentType);
            }

            string[] _accepts = new string[] {
                "application/json"
            };
            string localVarAccept = ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarAccept != null)
            {
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarAccept);
            }

            localVarRequestOptions.QueryParameters.AddRange(ClientUtils.ParameterToQuery("page", page));
            localVarRequestOptions.QueryParameters.AddRange(ClientUtils.ParameterToQuery("pageSize", pageSize));
            if (galleryPublishDateFilter != null)
            {
                localVarRequestOptions.QueryParameters.AddRange(ClientUtils.ParameterToQuery("galleryPublishDateFilter", galleryPublishDateFilter));
            }
            if (sortType != null)
            {
                localVarRequestOptions.QueryParameters.AddRange(ClientUtils.ParameterToQuery("sortType", sortType));
            }
            if (sortOrder != null)
            {
                localVarRequestOptions.QueryParameters.AddRange(ClientUtils.ParameterToQuery("sortOrder", sortOrder));
            }
            if (visibilityFilter != null)
            {
                localVarRequestOptions.QueryParameters.AddRange(ClientUtils.ParameterToQuery("visibilityFilter", visibilityFilter));
            }
            // The category is nullable here, so leaving it null omits the galleryCategoryFilter
            // entry entirely.
            if (galleryCategoryFilter != null)
            {
                localVarRequestOptions.QueryParameters.AddRange(ClientUtils.ParameterToQuery("galleryCategoryFilter", galleryCategoryFilter));
            }
            // This is a null check only, so an empty searchText is still appended.
            if (searchText != null)
            {
                localVarRequestOptions.QueryParameters.AddRange(ClientUtils.ParameterToQuery("searchText", searchText));
            }

            await _configuration.WaitUntilReadyAsync();

            // bearer authentication required
            if (!string.IsNullOrEmpty(_configuration.AccessToken) && !localVarRequestOptions.HeaderParameters.ContainsKey("Authorization"))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + _configuration.AccessToken);
            }

            // The response reuses GalleryModelListResponseDTO, the list type shared by all the
            // listing calls.
            var localVarResponse = await _apiClient.RequestAsync<GalleryModelListResponseDTO>(
                _configuration.GetMyLikedModelsUrl,
                HttpMethod.Get,
                localVarRequestOptions,
                _configuration,
                cancellationToken);

            return localVarResponse;
        }

        /// <summary>
        /// Takes the same parameters as GetGalleryModelsAsync without the category. Only the URL
        /// from GetStaffPicksGalleryModelsUrl separates the two requests.
        /// </summary>
        public async UniTask<APIResponse<GalleryModelListResponseDTO>> GetStaffPicksGalleryModelsAsync(int page, int pageSize, BLGalleryPublishDateFilterDTO? galleryPublishDateFilter = default(BLGalleryPublishDateFilterDTO?), BLGalleryModelSortTypeDTO? sortType = default(BLGalleryModelSortTypeDTO?), BLSortOrderDTO? sortOrder = default(BLSortOrderDTO?), BLGalleryVisibilityFilterDTO? visibilityFilter = default(BLGalleryVisibilityFilterDTO?), string searchText = default(string), CancellationToken cancellationToken = default(CancellationToken))
        {
            RequestOptions localVarRequestOptions = new RequestOptions();

            string[] _contentTypes = new string[] {
            };
            string localVarContentType = ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarContentType != null)
            {
                localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarContentType);
            }

            string[] _accepts = new string[] {
                "application/json"
            };
            string localVarAccept = ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarAccept != null)
            {
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarAccept);
            }

            localVarRequestOptions.QueryParameters.AddRange(ClientUtils.ParameterToQuery("page", page));
            localVarRequestOptions.QueryParameters.AddRange(ClientUtils.ParameterToQuery("pageSize", pageSize));
            if (galleryPublishDateFilter != null)
            {
                localVarRequestOptions.QueryParameters.AddRange(ClientUtils.ParameterToQuery("galleryPublishDateFilter", galleryPublishDateFilter));
            }
            if (sortType != null)
            {
                localVarRequestOptions.QueryParameters.AddRange(ClientUtils.ParameterToQuery("sortType", sortType));
            }
            if (sortOrder != null)
            {
                localVarRequestOptions.QueryParameters.AddRange(ClientUtils.ParameterToQuery("sortOrder", sortOrder));
            }
            if (visibilityFilter != null)
            {
                localVarRequestOptions.QueryParameters.AddRange(ClientUtils.ParameterToQuery("visibilityFilter", visibilityFilter));
            }
            if (searchText != null)
            {
                localVarRequestOptions.QueryParameters.AddRange(ClientUtils.ParameterToQuery("searchText", searchText));
            }

            await _configuration.WaitUntilReadyAsync();

            // bearer authentication required
            if (!string.IsNullOrEmpty(_configuration.AccessToken) && !localVarRequestOptions.HeaderParameters.ContainsKey("Authorization"))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + _configuration.AccessToken);
            }

            // The staff picks route comes from the configuration, and the response is passed back
            // untouched.
            var localVarResponse = await _apiClient.RequestAsync<GalleryModelListResponseDTO>(
                _configuration.GetStaffPicksGalleryModelsUrl,
                HttpMethod.Get,
                localVarRequestOptions,
                _configuration,
                cancellationToken);

            return localVarResponse;
        }

        /// <summary>
        /// Records a view with a POST that carries no body. Only the path's modelId and the headers
        /// are sent, and the result is typed as Object.
        /// </summary>
        public async UniTask<APIResponse<Object>> PostModelViewAsync(int modelId, CancellationToken cancellationToken = default(CancellationToken))
        {
            RequestOptions localVarRequestOptions = new RequestOptions();

            // The content type list is empty even for a POST, because Data is never set in this
            // method.
            string[] _contentTypes = new string[] {
            };
            string localVarContentType = ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarContentType != null)
            {
                localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarContentType);
            }

            string[] _accepts = new string[] {
                "application/json"
            };
            string localVarAccept = ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarAccept != null)
            {
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarAccept);
            }

            localVarRequestOptions.PathParameters.Add("modelId", ClientUtils.ParameterToString(modelId)); // path parameter

            await _configuration.WaitUntilReadyAsync();

            // bearer authentication required
            if (!string.IsNullOrEmpty(_configuration.AccessToken) && !localVarRequestOptions.HeaderParameters.ContainsKey("Authorization"))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + _configuration.AccessToken);
            }

            // Apart from the URL and result type, HttpMethod.Post is what distinguishes this from
            // the single-model GETs.
            var localVarResponse = await _apiClient.RequestAsync<Object>(
                _configuration.PostModelViewUrl,
                HttpMethod.Post,
                localVarRequestOptions,
                _configuration,
                cancellationToken);

            return localVarResponse;
        }

        /// <summary>
        /// Sends the like state as the body of a PUT. The nullable bool is assigned to Data even
        /// when null, so what goes over the wire then depends on the client's serialisation.
        /// </summary>
        public async UniTask<APIResponse<Object>> PutModelIsLikedAsync(int modelId, bool? body = default(bool?), CancellationToken cancellationToken = default(CancellationToken))
        {
            RequestOptions localVarRequestOptions = new RequestOptions();

            // Three JSON media types are offered because this call has a body. The helper picks
            // which one, if any, becomes Content-Type.
            string[] _contentTypes = new string[] {
                "application/json",
                "text/json",
                "application/*+json"
            };
            string localVarContentType = ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarContentType != null)
            {
                localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarContentType);
            }

            string[] _accepts = new string[] {
                "application/json"
            };
            string localVarAccept = ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarAccept != null)
            {
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarAccept);
            }

            localVarRequestOptions.PathParameters.Add("modelId", ClientUtils.ParameterToString(modelId)); // path parameter

            await _configuration.WaitUntilReadyAsync();

            // Data is assigned after the readiness wait and before the send. No other method in
            // this class sets a request body.
            localVarRequestOptions.Data = body;

            // bearer authentication required
            if (!string.IsNullOrEmpty(_configuration.AccessToken) && !localVarRequestOptions.HeaderParameters.ContainsKey("Authorization"))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + _configuration.AccessToken);
            }

            // HttpMethod.Put is used, and the result is typed Object, so callers get no DTO back,
            // only the APIResponse wrapper.
            var localVarResponse = await _apiClient.RequestAsync<Object>(
                _configuration.PutModelIsLikedUrl,
                HttpMethod.Put,
                localVarRequestOptions,
                _configuration,
                cancellationToken);

            return localVarResponse;
        }
    }
}
