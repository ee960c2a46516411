/*
 * Fetches set listings and set categories over authenticated HTTP GET requests. Three list methods
 * (collection, all, popular, wanted make four) take the same optional paging, category, sort,
 * completeness and text filters and return the same list type, differing only in the configured
 * URL they hit. A fifth method fetches the category list with no parameters. Every method builds a
 * fresh RequestOptions, adds only the filters that were given, waits for the shared configuration
 * to be ready, attaches a bearer token when one exists, then delegates to the injected client and
 * returns its response untouched.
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
    public class LEGOSetsAPI : ILEGOSetsAPI
    {
        /// <summary>
        /// Performs each request; this class never touches HTTP directly.
        /// </summary>
        private readonly IAPIClient _apiClient;
        /// <summary>
        /// Provides the per-endpoint URLs, the readiness wait and the access token, and is
        /// forwarded to the client with every request.
        /// </summary>
        private readonly IStudioBFFAPIConfiguration _configuration;

        /// <summary>
        /// Initializes a new instance of the <see cref="LEGOSetsAPI"/> class using Configuration object
        /// </summary>
        /// <exception cref="ArgumentNullException"></exception>
        public LEGOSetsAPI(IAPIClient apiClient, IStudioBFFAPIConfiguration configuration)
        {
            // Null dependencies are rejected up front so every method can use both fields without
            // checking.
            _apiClient = apiClient ?? throw new ArgumentNullException("apiClient");
            _configuration = configuration ?? throw new ArgumentNullException("configuration");
        }

        /// <summary>
        /// Lists the sets from the URL held in GetCollectionLEGOSetsUrl. Each of the seven filters
        /// is optional and is sent only when non-null, so callers pick any subset. For example,
        /// pageNumber: 2, pageSize: 20 and textFilter: "castle" yield exactly those three query
        /// entries, and every other filter is omitted. No status check is made, so callers must
        /// inspect the returned APIResponse.
        /// </summary>
        public async UniTask<APIResponse<LEGOSetListResponseDTO>> GetCollectionLEGOSetsAsync(int? pageNumber = default(int?), int? pageSize = default(int?), string category = default(string), LEGOSetSortTypeDTO? sortType = default(LEGOSetSortTypeDTO?), BLSortOrderDTO? sortOrder = default(BLSortOrderDTO?), float? minCompletenessRatio = default(float?), string textFilter = default(string), CancellationToken cancellationToken = default(CancellationToken))
        {
            RequestOptions localVarRequestOptions = new RequestOptions();

            string[] _contentTypes = new string[] {
            };
            // No content types are listed because GETs here carry no body; a header is added only
            // if the helper returns a non-null value.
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

            // Each null check leaves the parameter out of the query rather than sending an empty
            // or default value. Whatever entries ParameterToQuery returns are appended in this
            // fixed order.
            if (pageNumber != null)
            {
                localVarRequestOptions.QueryParameters.AddRange(ClientUtils.ParameterToQuery("pageNumber", pageNumber));
            }
            if (pageSize != null)
            {
                localVarRequestOptions.QueryParameters.AddRange(ClientUtils.ParameterToQuery("pageSize", pageSize));
            }
            // The string filters are tested only for null, so any non-null string, including one
            // with no characters, is still sent.
            if (category != null)
            {
                localVarRequestOptions.QueryParameters.AddRange(ClientUtils.ParameterToQuery("category", category));
            }
            // sortType and sortOrder are nullable enums. The helper turns them into their query
            // text only when a value is given.
            if (sortType != null)
            {
                localVarRequestOptions.QueryParameters.AddRange(ClientUtils.ParameterToQuery("sortType", sortType));
            }
            if (sortOrder != null)
            {
                localVarRequestOptions.QueryParameters.AddRange(ClientUtils.ParameterToQuery("sortOrder", sortOrder));
            }
            // The ratio is passed through as given; no range is enforced on this side.
            if (minCompletenessRatio != null)
            {
                localVarRequestOptions.QueryParameters.AddRange(ClientUtils.ParameterToQuery("minCompletenessRatio", minCompletenessRatio));
            }
            if (textFilter != null)
            {
                localVarRequestOptions.QueryParameters.AddRange(ClientUtils.ParameterToQuery("textFilter", textFilter));
            }

            // Awaited before the token is read, so the Authorization decision uses the
            // configuration's state after readiness. The cancellation token reaches only
            // RequestAsync, so it cannot interrupt this wait.
            await _configuration.WaitUntilReadyAsync();

            // bearer authentication required
            if (!string.IsNullOrEmpty(_configuration.AccessToken) && !localVarRequestOptions.HeaderParameters.ContainsKey("Authorization"))
            {
                // A missing or empty token sends the request unauthenticated instead of failing
                // here. An Authorization entry already in the options is never replaced.
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + _configuration.AccessToken);
            }

            // The URL comes from the configuration, and the client combines it with the query
            // entries built above.
            var localVarResponse = await _apiClient.RequestAsync<LEGOSetListResponseDTO>(
                _configuration.GetCollectionLEGOSetsUrl,
                HttpMethod.Get,
                localVarRequestOptions,
                _configuration,
                cancellationToken);

            // The response, successful or not, goes back to the caller exactly as the client
            // produced it.
            return localVarResponse;
        }

        /// <summary>
        /// Takes no filters. It only sets the Accept header, waits for readiness, adds the token
        /// and calls GetLEGOSetCategoriesUrl, returning the category list response as is.
        /// </summary>
        public async UniTask<APIResponse<LEGOSetCategoryListResponseDTO>> GetLEGOSetCategoriesAsync(CancellationToken cancellationToken = default(CancellationToken))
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

            // The wait comes directly after the headers because this method has no parameters to
            // add first.
            await _configuration.WaitUntilReadyAsync();

            // bearer authentication required
            if (!string.IsNullOrEmpty(_configuration.AccessToken) && !localVarRequestOptions.HeaderParameters.ContainsKey("Authorization"))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + _configuration.AccessToken);
            }

            // The result is typed as the category list DTO, not the set list DTO the other four
            // methods use.
            var localVarResponse = await _apiClient.RequestAsync<LEGOSetCategoryListResponseDTO>(
                _configuration.GetLEGOSetCategoriesUrl,
                HttpMethod.Get,
                localVarRequestOptions,
                _configuration,
                cancellationToken);

            return localVarResponse;
        }

        /// <summary>
        /// This has the same parameters, filtering and response type as GetCollectionLEGOSetsAsync;
        /// only the target URL, GetLEGOSetsUrl, differs. A change to one list method's parameters
        /// usually has to be repeated in the other three to keep them in step.
        /// </summary>
        public async UniTask<APIResponse<LEGOSetListResponseDTO>> GetLEGOSetsAsync(int? pageNumber = default(int?), int? pageSize = default(int?), string category = default(string), LEGOSetSortTypeDTO? sortType = default(LEGOSetSortTypeDTO?), BLSortOrderDTO? sortOrder = default(BLSortOrderDTO?), float? minCompletenessRatio = default(float?), string textFilter = default(string), CancellationToken cancellationToken = default(CancellationToken))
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

            // The optional filters follow the same rule here: a null value is omitted, and any
            // value given becomes a query entry under the name shown.
            if (pageNumber != null)
            {
                localVarRequestOptions.QueryParameters.AddRange(ClientUtils.ParameterToQuery("pageNumber", pageNumber));
            }
            if (pageSize != null)
            {
                localVarRequestOptions.QueryParameters.AddRange(ClientUtils.ParameterToQuery("pageSize", pageSize));
            }
            if (category != null)
            {
                localVarRequestOptions.QueryParameters.AddRange(ClientUtils.ParameterToQuery("category", category));
            }
            if (sortType != null)
            {
                localVarRequestOptions.QueryParameters.AddRange(ClientUtils.ParameterToQuery("sortType", sortType));
            }
            if (sortOrder != null)
            {
                localVarRequestOptions.QueryParameters.AddRange(ClientUtils.ParameterToQuery("sortOrder", sortOrder));
            }
            if (minCompletenessRatio != null)
            {
                localVarRequestOptions.QueryParameters.AddRange(ClientUtils.ParameterToQuery("minCompletenessRatio", minCompletenessRatio));
            }
            if (textFilter != null)
            {
                localVarRequestOptions.QueryParameters.AddRange(ClientUtils.ParameterToQuery("textFilter", textFilter));
            }

            // The readiness wait stays between building the query and reading the token, the same
            // order used by every method in this class.
            await _configuration.WaitUntilReadyAsync();

            // bearer authentication required
            if (!string.IsNullOrEmpty(_configuration.AccessToken) && !localVarRequestOptions.HeaderParameters.ContainsKey("Authorization"))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + _configuration.AccessToken);
            }

            // GetLEGOSetsUrl is the only input that separates this request from the collection and
            // popular variants.
            var localVarResponse = await _apiClient.RequestAsync<LEGOSetListResponseDTO>(
                _configuration.GetLEGOSetsUrl,
                HttpMethod.Get,
                localVarRequestOptions,
                _configuration,
                cancellationToken);

            return localVarResponse;
        }

        /// <summary>
        /// This list method points at GetPopularLEGOSetsUrl. Its paging, category, sort,
        /// completeness and text filters are built exactly as in GetLEGOSetsAsync, and it returns
        /// the same list DTO.
        /// </summary>
        public async UniTask<APIResponse<LEGOSetListResponseDTO>> GetPopularLEGOSetsAsync(int? pageNumber = default(int?), int? pageSize = default(int?), string category = default(string), LEGOSetSortTypeDTO? sortType = default(LEGOSetSortTypeDTO?), BLSortOrderDTO? sortOrder = default(BLSortOrderDTO?), float? minCompletenessRatio = default(float?), string textFilter = default(string), CancellationToken cancellationToken = default(CancellationToken))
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

            // As in the other list methods, passing no filters at all sends a bare GET with no
            // query entries.
            if (pageNumber != null)
            {
                localVarRequestOptions.QueryParameters.AddRange(ClientUtils.ParameterToQuery("pageNumber", pageNumber));
            }
            if (pageSize != null)
            {
                localVarRequestOptions.QueryParameters.AddRange(ClientUtils.ParameterToQuery("pageSize", pageSize));
            }
            if (category != null)
            {
                localVarRequestOptions.QueryParameters.AddRange(ClientUtils.ParameterToQuery("category", category));
            }
            if (sortType != null)
            {
                localVarRequestOptions.QueryParameters.AddRange(ClientUtils.ParameterToQuery("sortType", sortType));
            }
            if (sortOrder != null)
            {
                localVarRequestOptions.QueryParameters.AddRange(ClientUtils.ParameterToQuery("sortOrder", sortOrder));
            }
            if (minCompletenessRatio != null)
            {
                localVarRequestOptions.QueryParameters.AddRange(ClientUtils.ParameterToQuery("minCompletenessRatio", minCompletenessRatio));
            }
            if (textFilter != null)
            {
                localVarRequestOptions.QueryParameters.AddRange(ClientUtils.ParameterToQuery("textFilter", textFilter));
            }

            await _configuration.WaitUntilReadyAsync();

            // bearer authentication required
            if (!string.IsNullOrEmpty(_configuration.AccessToken) && !localVarRequestOptions.HeaderParameters.ContainsKey("Authorization"))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + _configuration.AccessToken);
            }

            // The same options object is used for this single call and then discarded; nothing is
            // cached between calls.
            var localVarResponse = await _apiClient.RequestAsync<LEGOSetListResponseDTO>(
                _configuration.GetPopularLEGOSetsUrl,
                HttpMethod.Get,
                localVarRequestOptions,
                _configuration,
                cancellationToken);

            return localVarResponse;
        }

        /// <summary>
        /// The last list method reads GetWantedLEGOSetsUrl and shares the same seven optional
        /// filters and response type as the other three list methods.
        /// </summary>
        public async UniTask<APIResponse<LEGOSetListResponseDTO>> GetWantedLEGOSetsAsync(int? pageNumber = default(int?), int? pageSize = default(int?), string category = default(string), LEGOSetSortTypeDTO? sortType = default(LEGOSetSortTypeDTO?), BLSortOrderDTO? sortOrder = default(BLSortOrderDTO?), float? minCompletenessRatio = default(float?), string textFilter = default(string), CancellationToken cancellationToken = default(CancellationToken))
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

            // The query entries are added in the same order as in the other list methods, so the
            // query order matches across all four.
            if (pageNumber != null)
            {
                localVarRequestOptions.QueryParameters.AddRange(ClientUtils.ParameterToQuery("pageNumber", pageNumber));
            }
            if (pageSize != null)
            {
                localVarRequestOptions.QueryParameters.AddRange(ClientUtils.ParameterToQuery("pageSize", pageSize));
            }
            if (category != null)
            {
                localVarRequestOptions.QueryParameters.AddRange(ClientUtils.ParameterToQuery("category", category));
            }
            if (sortType != null)
            {
                localVarRequestOptions.QueryParameters.AddRange(ClientUtils.ParameterToQuery("sortType", sortType));
            }
            if (sortOrder != null)
            {
                localVarRequestOptions.QueryParameters.AddRange(ClientUtils.ParameterToQuery("sortOrder", sortOrder));
            }
            if (minCompletenessRatio != null)
            {
                localVarRequestOptions.QueryParameters.AddRange(ClientUtils.ParameterToQuery("minCompletenessRatio", minCompletenessRatio));
            }
            if (textFilter != null)
            {
                localVarRequestOptions.QueryParameters.AddRange(ClientUtils.ParameterToQuery("textFilter", textFilter));
            }

            // The readiness wait is not cancellable from this method. Only the request below
            // observes cancellationToken.
            await _configuration.WaitUntilReadyAsync();

            // bearer authentication required
            if (!string.IsNullOrEmpty(_configuration.AccessToken) && !localVarRequestOptions.HeaderParameters.ContainsKey("Authorization"))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + _configuration.AccessToken);
            }

            // The configuration object is passed along with the URL, so the client receives the
            // same settings this method used for readiness and the token.
            var localVarResponse = await _apiClient.RequestAsync<LEGOSetListResponseDTO>(
                _configuration.GetWantedLEGOSetsUrl,
                HttpMethod.Get,
                localVarRequestOptions,
                _configuration,
                cancellationToken);

            // The response is returned without any unwrapping, leaving success and error handling
            // to the caller.
            return localVarResponse;
        }
    }
}
