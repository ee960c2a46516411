/*
 * Reads the list of gallery activities and the models belonging to one activity through
 * authenticated GET calls. Both methods build a fresh RequestOptions and set an Accept header.
 * They then await the configuration's readiness, add a bearer token when the configuration holds
 * one, and pass everything to the injected client with a URL from the configuration. The model
 * listing also puts the event id in the path. It appends each optional paging, filter, sort and
 * search argument only when that argument is not null.
 */
using Cysharp.Threading.Tasks;
using Studio.BFF.Model;
using System;
using System.Net.Http;
using System.Threading;
using Studio.Common.Utils;
using Studio.Common.Client;

namespace Studio.BFF.API
{
    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// </summary>
    public class GalleryActivitiesAPI : IGalleryActivitiesAPI
    {
        private readonly IAPIClient _apiClient;
        private readonly IStudioBFFAPIConfiguration _configuration;

        /// <summary>
        /// Initializes a new instance of the <see cref="GalleryActivitiesAPI"/> class using Configuration object
        /// </summary>
        /// <exception cref="ArgumentNullException"></exception>
        public GalleryActivitiesAPI(IAPIClient apiClient, IStudioBFFAPIConfiguration configuration)
        {
            // Both constructor arguments are required. A null throws ArgumentNullException naming
            // the parameter, so no instance can exist with a missing client or configuration.
            _apiClient = apiClient ?? throw new ArgumentNullException("apiClient");
            _configuration = configuration ?? throw new ArgumentNullException("configuration");
        }

        /// <summary>
        /// Takes no arguments besides cancellation, so the request carries only headers and no path
        /// or query parameters.
        /// </summary>
        public async UniTask<APIResponse<GalleryActivityListResponseDTO>> GetActivitiesAsync(CancellationToken cancellationToken = default(CancellationToken))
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

            // The token is read only after this wait, so it reflects the configuration once ready.
            // The cancellation token is not given to this wait.
            await _configuration.WaitUntilReadyAsync();

            // bearer authentication required
            if (!string.IsNullOrEmpty(_configuration.AccessToken) && !localVarRequestOptions.HeaderParameters.ContainsKey("Authorization"))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + _configuration.AccessToken);
            }

            // The activities URL comes from the configuration. The response is returned without
            // inspection, so callers must check the APIResponse themselves.
            var localVarResponse = await _apiClient.RequestAsync<GalleryActivityListResponseDTO>(
                _configuration.GetActivitiesUrl,
                HttpMethod.Get,
                localVarRequestOptions,
                _configuration,
                cancellationToken);

            return localVarResponse;
        }

        /// <summary>
        /// Only eventId is required. Every other argument defaults to null, and a null argument is
        /// left out of the request entirely.
        /// </summary>
        public async UniTask<APIResponse<GalleryModelListResponseDTO>> GetActivityModelsAsync(int eventId, int? page = default(int?), int? pageSize = default(int?), BLGalleryPublishDateFilterDTO? galleryPublishDateFilter = default(BLGalleryPublishDateFilterDTO?), BLGalleryModelSortTypeDTO? sortType = default(BLGalleryModelSortTypeDTO?), BLSortOrderDTO? sortOrder = default(BLSortOrderDTO?), string searchText = default(string), CancellationToken cancellationToken = default(CancellationToken))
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

            // The event id is converted with ParameterToString and added on every call, before any
            // optional query entries.
            localVarRequestOptions.PathParameters.Add("eventId", ClientUtils.ParameterToString(eventId)); // path parameter
            // Here page and pageSize are optional, unlike in GalleryModelAPI. For example, a call
            // with only eventId 7 yields one path parameter and no query entries at all.
            if (page != null)
            {
                localVarRequestOptions.QueryParameters.AddRange(ClientUtils.ParameterToQuery("page", page));
            }
            if (pageSize != null)
            {
                localVarRequestOptions.QueryParameters.AddRange(ClientUtils.ParameterToQuery("pageSize", pageSize));
            }
            // Nullable enum filters are tested with != null, so any value the caller supplies,
            // including an enum's first member, is sent.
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
            // This tests for null, not emptiness, so a searchText of "" is still added as a query
            // entry.
            if (searchText != null)
            {
                localVarRequestOptions.QueryParameters.AddRange(ClientUtils.ParameterToQuery("searchText", searchText));
            }

            // Cancellation takes effect only from the client call onward, because this readiness
            // wait gets no token.
            await _configuration.WaitUntilReadyAsync();

            // bearer authentication required
            if (!string.IsNullOrEmpty(_configuration.AccessToken) && !localVarRequestOptions.HeaderParameters.ContainsKey("Authorization"))
            {
                // With a missing token, the request is sent without Authorization instead of
                // failing here.
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + _configuration.AccessToken);
            }

            // The same list DTO as the gallery model listings is used for an activity's models.
            var localVarResponse = await _apiClient.RequestAsync<GalleryModelListResponseDTO>(
                _configuration.GetActivityModelsUrl,
                HttpMethod.Get,
                localVarRequestOptions,
                _configuration,
                cancellationToken);

            return localVarResponse;
        }
    }
}
