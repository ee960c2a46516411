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
    public class ThirdPartyServicesStatusAPI : IThirdPartyServicesStatusAPI
    {
        private readonly IAPIClient _apiClient;
        private readonly IStudioBFFAPIConfiguration _configuration;

        /// <summary>
        /// Initializes a new instance of the <see cref="ThirdPartyServicesStatusAPI"/> class using Configuration object
        /// </summary>
        /// <exception cref="ArgumentNullException"></exception>
        public ThirdPartyServicesStatusAPI(IAPIClient apiClient, IStudioBFFAPIConfiguration configuration)
        {
            // A missing client or configuration fails here at construction rather than at the
            // first request.
            _apiClient = apiClient ?? throw new ArgumentNullException("apiClient"); ;
            _configuration = configuration ?? throw new ArgumentNullException("configuration"); ; 
        }

        /// <param name="cancellationToken">Optional cancellation token to cancel the request.</param>
        public async UniTask<APIResponse<ThirdPartyServicesStatusResponseDTO>> GetServicesStatusAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            RequestOptions localVarRequestOptions = new RequestOptions();

            // to determine the Content-Type header
            string[] _contentType = new string[] {
            };
            // The content-type list is empty because this GET sends no body. A null result adds no
            // Content-Type header.
            string localVarContentType = ClientUtils.SelectHeaderContentType(_contentType);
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

            // bearer authentication required
            // Only add Authorization header if it hasn't been set already (e.g., by middleware)
            if (!string.IsNullOrEmpty(_configuration.AccessToken) && !localVarRequestOptions.HeaderParameters.ContainsKey("Authorization"))
            {
                // An empty or null token sends the request with no Authorization header at all;
                // the call is not refused on the client side.
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + _configuration.AccessToken);
            }

            // The response is returned as the client gives it, with no status check or retry at
            // this level.
            var localVarResponse = await _apiClient.RequestAsync<ThirdPartyServicesStatusResponseDTO>(
                _configuration.GetServicesStatusUrl,
                HttpMethod.Get, 
                localVarRequestOptions,
                _configuration,
                cancellationToken);

            return localVarResponse;
        }
    }
}
