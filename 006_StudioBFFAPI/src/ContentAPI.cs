/*
 * Fetches four kinds of client content with authenticated GET requests: critical notifications,
 * external links, featured items and feedback notifications. Each method repeats the same
 * pipeline. A fresh RequestOptions gets an Accept header, plus a Content-Type header if the helper
 * selects one, and the method's arguments become query parameters. The configuration is then
 * awaited until ready, a bearer token from it is attached, and the shared client sends to an
 * endpoint URL that the configuration names. The two injected dependencies are the only state, and
 * these methods read them without changing them. Every response goes back to the caller unaltered.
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
    public class ContentAPI : IContentAPI
    {
        private readonly IAPIClient _apiClient;
        private readonly IStudioBFFAPIConfiguration _configuration;

        /// <summary>
        /// Initializes a new instance of the <see cref="ContentAPI"/> class using Configuration object
        /// </summary>
        /// <exception cref="ArgumentNullException"></exception>
        public ContentAPI(IAPIClient apiClient, IStudioBFFAPIConfiguration configuration)
        {
            // Null dependencies are refused here, so every request method can use both fields
            // without checking them.
            _apiClient = apiClient ?? throw new ArgumentNullException("apiClient");
            _configuration = configuration ?? throw new ArgumentNullException("configuration");
        }

        /// <summary>
        /// Describes the calling app, its OS and the locale in the query string of a request to the
        /// critical notifications URL. All five values go to the query helper without null checks,
        /// unlike the optional filters in the gallery classes, so what a null produces is left to
        /// that helper.
        /// </summary>
        public async UniTask<APIResponse<NotificationsResponseDTO>> GetCriticalNotificationsAsync(AppTypeDTO appType, string appVersion, OSTypeDTO osType, string osVersion, string locale, CancellationToken cancellationToken = default(CancellationToken))
        {
            RequestOptions localVarRequestOptions = new RequestOptions();

            // The list is empty because a GET carries no body. The helper's choice decides whether
            // any Content-Type header is added at all.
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

            // Entries are appended to QueryParameters in call order, so the query list always runs
            // appType, appVersion, osType, osVersion, locale.
            localVarRequestOptions.QueryParameters.AddRange(ClientUtils.ParameterToQuery("appType", appType));
            localVarRequestOptions.QueryParameters.AddRange(ClientUtils.ParameterToQuery("appVersion", appVersion));
            localVarRequestOptions.QueryParameters.AddRange(ClientUtils.ParameterToQuery("osType", osType));
            localVarRequestOptions.QueryParameters.AddRange(ClientUtils.ParameterToQuery("osVersion", osVersion));
            localVarRequestOptions.QueryParameters.AddRange(ClientUtils.ParameterToQuery("locale", locale));

            // This is awaited only after the query is built, and the token below is read
            // afterwards. A configuration that fills in AccessToken while becoming ready is
            // therefore picked up. The cancellation token reaches only the client call, not this
            // wait.
            await _configuration.WaitUntilReadyAsync();

            // bearer authentication required
            if (!string.IsNullOrEmpty(_configuration.AccessToken) && !localVarRequestOptions.HeaderParameters.ContainsKey("Authorization"))
            {
                // With an empty or null token, the request goes out without Authorization rather
                // than being refused here. An existing Authorization entry is left as it is.
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + _configuration.AccessToken);
            }

            // GetCriticalNotificationsUrl is read after the readiness wait, like the token, so
            // both come from the ready configuration.
            var localVarResponse = await _apiClient.RequestAsync<NotificationsResponseDTO>(
                _configuration.GetCriticalNotificationsUrl,
                HttpMethod.Get,
                localVarRequestOptions,
                _configuration,
                cancellationToken);

            return localVarResponse;
        }

        /// <summary>
        /// Only the locale shapes this request. Unlike the other three calls, it sends no app or OS
        /// details.
        /// </summary>
        public async UniTask<APIResponse<ExternalLinksResponseDTO>> GetExternalLinksAsync(string locale, CancellationToken cancellationToken = default(CancellationToken))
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

            // This is added without a null check, so a null locale is still handed to the query
            // helper.
            localVarRequestOptions.QueryParameters.AddRange(ClientUtils.ParameterToQuery("locale", locale));

            await _configuration.WaitUntilReadyAsync();

            // bearer authentication required
            if (!string.IsNullOrEmpty(_configuration.AccessToken) && !localVarRequestOptions.HeaderParameters.ContainsKey("Authorization"))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + _configuration.AccessToken);
            }

            // No status or content check happens here. The caller receives the APIResponse exactly
            // as the client built it.
            var localVarResponse = await _apiClient.RequestAsync<ExternalLinksResponseDTO>(
                _configuration.GetExternalLinksUrl,
                HttpMethod.Get,
                localVarRequestOptions,
                _configuration,
                cancellationToken);

            return localVarResponse;
        }

        /// <summary>
        /// Takes the same five query values as GetCriticalNotificationsAsync. It differs only in
        /// the URL it reads from the configuration and in returning FeaturedItemsResponseDTO.
        /// </summary>
        public async UniTask<APIResponse<FeaturedItemsResponseDTO>> GetFeaturedItemsAsync(AppTypeDTO appType, string appVersion, OSTypeDTO osType, string osVersion, string locale, CancellationToken cancellationToken = default(CancellationToken))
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

            // This is the same five-entry block as in the notification methods. A new query field
            // for these endpoints must be added to each copy separately.
            localVarRequestOptions.QueryParameters.AddRange(ClientUtils.ParameterToQuery("appType", appType));
            localVarRequestOptions.QueryParameters.AddRange(ClientUtils.ParameterToQuery("appVersion", appVersion));
            localVarRequestOptions.QueryParameters.AddRange(ClientUtils.ParameterToQuery("osType", osType));
            localVarRequestOptions.QueryParameters.AddRange(ClientUtils.ParameterToQuery("osVersion", osVersion));
            localVarRequestOptions.QueryParameters.AddRange(ClientUtils.ParameterToQuery("locale", locale));

            await _configuration.WaitUntilReadyAsync();

            // bearer authentication required
            if (!string.IsNullOrEmpty(_configuration.AccessToken) && !localVarRequestOptions.HeaderParameters.ContainsKey("Authorization"))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + _configuration.AccessToken);
            }

            // The featured items route from the configuration, together with the response type, is
            // all that separates this call from its notification siblings.
            var localVarResponse = await _apiClient.RequestAsync<FeaturedItemsResponseDTO>(
                _configuration.GetFeaturedItemsUrl,
                HttpMethod.Get,
                localVarRequestOptions,
                _configuration,
                cancellationToken);

            return localVarResponse;
        }

        /// <summary>
        /// Three methods in this class share this signature and build identical queries. Only the
        /// configured URL and the DTO type returned differ.
        /// </summary>
        public async UniTask<APIResponse<FeedbackNotificationsResponseDTO>> GetFeedbackNotificationsAsync(AppTypeDTO appType, string appVersion, OSTypeDTO osType, string osVersion, string locale, CancellationToken cancellationToken = default(CancellationToken))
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

            localVarRequestOptions.QueryParameters.AddRange(ClientUtils.ParameterToQuery("appType", appType));
            localVarRequestOptions.QueryParameters.AddRange(ClientUtils.ParameterToQuery("appVersion", appVersion));
            localVarRequestOptions.QueryParameters.AddRange(ClientUtils.ParameterToQuery("osType", osType));
            localVarRequestOptions.QueryParameters.AddRange(ClientUtils.ParameterToQuery("osVersion", osVersion));
            localVarRequestOptions.QueryParameters.AddRange(ClientUtils.ParameterToQuery("locale", locale));

            // Readiness is awaited before the token read for the same reason as in the other
            // methods. Moving the token check above this line could send a request without
            // Authorization.
            await _configuration.WaitUntilReadyAsync();

            // bearer authentication required
            if (!string.IsNullOrEmpty(_configuration.AccessToken) && !localVarRequestOptions.HeaderParameters.ContainsKey("Authorization"))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + _configuration.AccessToken);
            }

            // The result is deserialised as FeedbackNotificationsResponseDTO, and no further
            // processing happens in this class.
            var localVarResponse = await _apiClient.RequestAsync<FeedbackNotificationsResponseDTO>(
                _configuration.GetFeedbackNotificationsUrl,
                HttpMethod.Get,
                localVarRequestOptions,
                _configuration,
                cancellationToken);

            return localVarResponse;
        }
    }
}
