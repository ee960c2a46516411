/*
 * Sends one authenticated GET to the membership endpoint and returns the typed response to the
 * caller. The constructor stores a request client and a configuration object. The method then
 * builds a fresh RequestOptions with an Accept header and waits for the configuration to become
 * ready. It adds a bearer token taken from the configuration and lets the client send to the URL
 * that the configuration supplies. Nothing is cached between calls, so each call repeats the whole
 * sequence.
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
    public class BLMembershipAPI : IBLMembershipAPI
    {
        private readonly IAPIClient _apiClient;
        private readonly IStudioBFFAPIConfiguration _configuration;

        /// <summary>
        /// Initializes a new instance of the <see cref="BLMembershipAPI"/> class using Configuration object
        /// </summary>
        /// <exception cref="ArgumentNullException"></exception>
        public BLMembershipAPI(IAPIClient apiClient, IStudioBFFAPIConfiguration configuration)
        {
            // Both dependencies are mandatory. A null for either throws here at construction, so
            // the request method can use both fields without its own checks.
            _apiClient = apiClient ?? throw new ArgumentNullException("apiClient");
            _configuration = configuration ?? throw new ArgumentNullException("configuration");
        }

        public async UniTask<APIResponse<BLMembershipAuthorizeResponseDTO>> GetBLMembershipAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            RequestOptions localVarRequestOptions = new RequestOptions();

            // A GET with no body offers no content types. The null check below then leaves
            // Content-Type out whenever the helper selects none.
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

            // This wait must come before the token is read, so the Authorization header uses the
            // token as it stands once the configuration reports ready. The cancellation token is
            // not passed here, so cancelling cannot cut this wait short.
            await _configuration.WaitUntilReadyAsync();

            // bearer authentication required
            if (!string.IsNullOrEmpty(_configuration.AccessToken) && !localVarRequestOptions.HeaderParameters.ContainsKey("Authorization"))
            {
                // An empty or null token sends the request with no Authorization header instead of
                // failing locally. An Authorization entry that is already present is kept.
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + _configuration.AccessToken);
            }

            // The route comes from the configuration rather than this class, so changing the
            // endpoint means changing the configuration.
            var localVarResponse = await _apiClient.RequestAsync<BLMembershipAuthorizeResponseDTO>(
                _configuration.GetBLMembershipUrl,
                HttpMethod.Get,
                localVarRequestOptions,
                _configuration,
                cancellationToken);

            return localVarResponse;
        }
    }
}
