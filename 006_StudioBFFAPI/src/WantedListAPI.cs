using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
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
    public class WantedListAPI : IWantedListAPI
    {
        private readonly IAPIClient _apiClient;
        private readonly IStudioBFFAPIConfiguration _configuration;

        /// <summary>
        /// Initializes a new instance of the <see cref="WantedListAPI"/> class using Configuration object
        /// </summary>
        /// <exception cref="ArgumentNullException"></exception>
        public WantedListAPI(IAPIClient apiClient, IStudioBFFAPIConfiguration configuration)
        {
            // A missing client or configuration fails here at construction rather than at the
            // first upload.
            _apiClient = apiClient ?? throw new ArgumentNullException("apiClient"); ;
            _configuration = configuration ?? throw new ArgumentNullException("configuration"); ; 
        }

        /// <param name="uploadWantedListRequestDTO"> (optional)</param>
        /// <param name="cancellationToken">Optional cancellation token to cancel the request.</param>
        public async UniTask<APIResponse<UploadWantedListResponseDTO>> PostWantedListUploadAsync(UploadWantedListRequestDTO uploadWantedListRequestDTO = default(UploadWantedListRequestDTO), CancellationToken cancellationToken = default(CancellationToken))
        {
            RequestOptions localVarRequestOptions = new RequestOptions();

            // to determine the Content-Type header
            string[] _contentTypes = new string[] {
                "application/json",
                "text/json",
                "application/*+json"
            };
            // The first of these JSON media types that the helper picks is sent as the body's
            // Content-Type.
            string localVarContentType = ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarContentType != null)
            {
                localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarContentType);
            }

            // to determine the Accept header
            string[] _accepts = new string[] {
                "application/json"
            };
            string localVarAccept = ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarAccept != null)
            {
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarAccept);
            }

            // Waits for the configuration to be ready before its AccessToken is read below, so the
            // token is not taken too early.
            await _configuration.WaitUntilReadyAsync();

            // The DTO is optional and defaults to null. A null body is passed on to the client
            // unchanged rather than rejected here.
            localVarRequestOptions.Data = uploadWantedListRequestDTO;

            // bearer authentication required
            // Only add Authorization header if it hasn't been set already (e.g., by middleware)
            if (!string.IsNullOrEmpty(_configuration.AccessToken) && !localVarRequestOptions.HeaderParameters.ContainsKey("Authorization"))
            {
                // An empty or null token sends the upload with no Authorization header; the
                // request still goes out.
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + _configuration.AccessToken);
            }

            // Sent with POST to the wanted-list upload URL. The response is returned unchanged,
            // with no status check here.
            var localVarResponse = await _apiClient.RequestAsync<UploadWantedListResponseDTO>(
                _configuration.PostWantedListUploadUrl,
                HttpMethod.Post, 
                localVarRequestOptions,
                _configuration,
                cancellationToken);

            return localVarResponse;
        }
    }
}
