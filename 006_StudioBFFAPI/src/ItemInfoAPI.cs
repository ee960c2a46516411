/*
 * Builds and sends three authenticated HTTP calls for item data: a GET that reads one item's
 * inventory, and two POSTs that send a batch of item IDs and get back either meta info or similar
 * items. Each method fills a fresh RequestOptions with headers and parameters, waits for the
 * shared configuration to become ready, adds a bearer token if one is set, then hands the options,
 * the endpoint URL and the configuration to the injected client. The class holds no per-call state
 * of its own, so calls can overlap, and each method returns the client's response unchanged.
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
    public class ItemInfoAPI : IItemInfoAPI
    {
        /// <summary>
        /// Carries out the actual HTTP exchange; every method ends with exactly one RequestAsync
        /// call on it.
        /// </summary>
        private readonly IAPIClient _apiClient;
        /// <summary>
        /// Supplies the endpoint URLs, the readiness wait and the access token, and is also handed
        /// to the client on each call.
        /// </summary>
        private readonly IStudioBFFAPIConfiguration _configuration;

        /// <summary>
        /// Initializes a new instance of the <see cref="ItemInfoAPI"/> class using Configuration object
        /// </summary>
        /// <exception cref="ArgumentNullException"></exception>
        public ItemInfoAPI(IAPIClient apiClient, IStudioBFFAPIConfiguration configuration)
        {
            // Both checks run at construction, so a missing dependency fails here rather than on
            // the first request.
            _apiClient = apiClient ?? throw new ArgumentNullException("apiClient");
            _configuration = configuration ?? throw new ArgumentNullException("configuration");
        }

        /// <summary>
        /// Neither path value is null-checked here. Each of the four flags becomes a query
        /// parameter only when it has a value, so GetInventoryAsync(t, "3001", breakParts: true)
        /// sends a query holding breakParts alone. No status check is made on the result, so
        /// callers must inspect the returned APIResponse.
        /// </summary>
        public async UniTask<APIResponse<InventoriesResponseDTO>> GetInventoryAsync(ItemTypeDTO itemType, string itemNumber, bool? breakMinifigures = default(bool?), bool? breakParts = default(bool?), bool? breakSubsets = default(bool?), bool? includeVariants = default(bool?), CancellationToken cancellationToken = default(CancellationToken))
        {
            RequestOptions localVarRequestOptions = new RequestOptions();

            string[] _contentTypes = new string[] {
            };
            // The list is empty because this GET sends no body; the header is added only if the
            // helper returns a non-null value.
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

            localVarRequestOptions.PathParameters.Add("itemType", ClientUtils.ParameterToString(itemType)); // path parameter
            localVarRequestOptions.PathParameters.Add("itemNumber", ClientUtils.ParameterToString(itemNumber)); // path parameter
            // A null flag is left out of the query entirely rather than being sent as false.
            if (breakMinifigures != null)
            {
                localVarRequestOptions.QueryParameters.AddRange(ClientUtils.ParameterToQuery("breakMinifigures", breakMinifigures));
            }
            if (breakParts != null)
            {
                localVarRequestOptions.QueryParameters.AddRange(ClientUtils.ParameterToQuery("breakParts", breakParts));
            }
            if (breakSubsets != null)
            {
                localVarRequestOptions.QueryParameters.AddRange(ClientUtils.ParameterToQuery("breakSubsets", breakSubsets));
            }
            if (includeVariants != null)
            {
                localVarRequestOptions.QueryParameters.AddRange(ClientUtils.ParameterToQuery("includeVariants", includeVariants));
            }

            // This is awaited after the options are built but before the token is read, so the
            // token checked below is whatever the configuration holds once it reports ready. The
            // cancellation token is not passed here, so cancelling does not end this wait.
            await _configuration.WaitUntilReadyAsync();

            // bearer authentication required
            if (!string.IsNullOrEmpty(_configuration.AccessToken) && !localVarRequestOptions.HeaderParameters.ContainsKey("Authorization"))
            {
                // With a null or empty token the request goes out with no Authorization header at
                // all. The ContainsKey test means an Authorization entry already in the options is
                // kept rather than overwritten.
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + _configuration.AccessToken);
            }

            var localVarResponse = await _apiClient.RequestAsync<InventoriesResponseDTO>(
                _configuration.GetInventoryUrl,
                HttpMethod.Get,
                localVarRequestOptions,
                _configuration,
                cancellationToken);

            return localVarResponse;
        }

        /// <summary>
        /// Sends itemIDsBatchQueryDTO as the POST body and returns the batch meta info response.
        /// The DTO is not null-checked, so a null body is passed straight to the client.
        /// </summary>
        public async UniTask<APIResponse<MetaInfoBatchResponseDTO>> PostBatchMetaInfoQueryAsync(ItemIDsBatchQueryDTO itemIDsBatchQueryDTO, CancellationToken cancellationToken = default(CancellationToken))
        {
            RequestOptions localVarRequestOptions = new RequestOptions();

            string[] _contentTypes = new string[] {
                "application/json",
                "text/json",
                "application/*+json"
            };
            // When the helper returns a non-null choice from these three JSON types, that choice
            // becomes the Content-Type header.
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

            await _configuration.WaitUntilReadyAsync();

            // The body only has to be set before RequestAsync; placing it after the readiness wait
            // does not change what is sent.
            localVarRequestOptions.Data = itemIDsBatchQueryDTO;

            // bearer authentication required
            if (!string.IsNullOrEmpty(_configuration.AccessToken) && !localVarRequestOptions.HeaderParameters.ContainsKey("Authorization"))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + _configuration.AccessToken);
            }

            var localVarResponse = await _apiClient.RequestAsync<MetaInfoBatchResponseDTO>(
                _configuration.PostBatchMetaInfoQueryUrl,
                HttpMethod.Post,
                localVarRequestOptions,
                _configuration,
                cancellationToken);

            return localVarResponse;
        }

        /// <summary>
        /// The request has the same shape as PostBatchMetaInfoQueryAsync. Only the target URL and
        /// the response type that the client deserializes differ.
        /// </summary>
        public async UniTask<APIResponse<SimilarItemsBatchResponseDTO>> PostBatchSimilarItemsQueryAsync(ItemIDsBatchQueryDTO itemIDsBatchQueryDTO, CancellationToken cancellationToken = default(CancellationToken))
        {
            RequestOptions localVarRequestOptions = new RequestOptions();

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

            await _configuration.WaitUntilReadyAsync();

            localVarRequestOptions.Data = itemIDsBatchQueryDTO;

            // bearer authentication required
            if (!string.IsNullOrEmpty(_configuration.AccessToken) && !localVarRequestOptions.HeaderParameters.ContainsKey("Authorization"))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + _configuration.AccessToken);
            }

            // This is the only call that differs from the meta info batch request: a different URL
            // and response type.
            var localVarResponse = await _apiClient.RequestAsync<SimilarItemsBatchResponseDTO>(
                _configuration.PostBatchSimilarItemsQueryUrl,
                HttpMethod.Post,
                localVarRequestOptions,
                _configuration,
                cancellationToken);

            return localVarResponse;
        }
    }
}
