using System;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Studio.Backend.Client;
using Studio.Backend.Model;

namespace Studio.Backend.Api
{
    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// </summary>
    public class GalleryActivitiesApi : IDisposable, IGalleryActivitiesApi
    {
        /// <summary>
        /// The field starts as a factory that always returns null, so the property is never null
        /// before a constructor runs. Every constructor then replaces it with the default factory.
        /// Setting the property to null later turns off response-to-exception mapping entirely,
        /// because each call skips the factory when it is null.
        /// </summary>
        private Studio.Backend.Client.ExceptionFactory _exceptionFactory = (name, response) => null;

        /// <summary>
        /// Initializes a new instance of the <see cref="GalleryActivitiesApi"/> class
        /// using the global configuration.
        /// </summary>
        public GalleryActivitiesApi() : this((string)null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GalleryActivitiesApi"/> class
        /// using the global configuration and the specified base path.
        /// </summary>
        /// <param name="basePath">The target service's base path in URL format.</param>
        public GalleryActivitiesApi(string basePath)
        {
            // The local settings are combined with GlobalConfiguration.Instance. The parameterless
            // constructor reaches this point with a null base path.
            this.Configuration = Studio.Backend.Client.Configuration.MergeConfigurations(
                Studio.Backend.Client.GlobalConfiguration.Instance,
                new Studio.Backend.Client.Configuration { BasePath = basePath }
            );
            // One ApiClient serves as both the blocking and the asynchronous client, so disposing
            // it ends both. It is built from the merged configuration's base path, not from the
            // argument alone.
            this.ApiClient = new Studio.Backend.Client.ApiClient(this.Configuration.BasePath);
            this.Client = this.ApiClient;
            this.AsynchronousClient = this.ApiClient;
            this.ExceptionFactory = Studio.Backend.Client.Configuration.DefaultExceptionFactory;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GalleryActivitiesApi"/> class
        /// </summary>
        /// <exception cref="ArgumentNullException"></exception>
        public GalleryActivitiesApi(Studio.Backend.Client.Configuration configuration)
        {
            if (configuration == null) throw new ArgumentNullException("configuration");

            this.Configuration = Studio.Backend.Client.Configuration.MergeConfigurations(
                Studio.Backend.Client.GlobalConfiguration.Instance,
                configuration
            );
            this.ApiClient = new Studio.Backend.Client.ApiClient(this.Configuration.BasePath);
            this.Client = this.ApiClient;
            this.AsynchronousClient = this.ApiClient;
            ExceptionFactory = Studio.Backend.Client.Configuration.DefaultExceptionFactory;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GalleryActivitiesApi"/> class
        /// using a Configuration object and client instance.
        /// </summary>
        /// <param name="client">The client interface for synchronous API access.</param>
        /// <param name="asyncClient">The client interface for asynchronous API access.</param>
        /// <param name="configuration">The configuration object.</param>
        public GalleryActivitiesApi(Studio.Backend.Client.ISynchronousClient client, Studio.Backend.Client.IAsynchronousClient asyncClient, Studio.Backend.Client.IReadableConfiguration configuration)
        {
            // This overload never creates an ApiClient, so that property stays null and Dispose
            // releases nothing. The caller keeps ownership of both clients. The configuration is
            // used as given and is not combined with the global one.
            if (client == null) throw new ArgumentNullException("client");
            if (asyncClient == null) throw new ArgumentNullException("asyncClient");
            if (configuration == null) throw new ArgumentNullException("configuration");

            this.Client = client;
            this.AsynchronousClient = asyncClient;
            this.Configuration = configuration;
            this.ExceptionFactory = Studio.Backend.Client.Configuration.DefaultExceptionFactory;
        }

        /// <summary>
        /// Disposes resources if they were created by us
        /// </summary>
        public void Dispose()
        {
            // Only the ApiClient property is disposed. Client and AsynchronousClient are separate
            // references, so reassigning ApiClient changes which object is disposed here but not
            // which one sends requests.
            this.ApiClient?.Dispose();
        }

        /// <summary>
        /// Holds the ApiClient if created
        /// </summary>
        public Studio.Backend.Client.ApiClient ApiClient { get; set; } = null;

        /// <summary>
        /// The client for accessing this underlying API asynchronously.
        /// </summary>
        public Studio.Backend.Client.IAsynchronousClient AsynchronousClient { get; set; }

        /// <summary>
        /// The client for accessing this underlying API synchronously.
        /// </summary>
        public Studio.Backend.Client.ISynchronousClient Client { get; set; }

        /// <summary>
        /// Gets the base path of the API client.
        /// </summary>
        /// <value>The base path</value>
        public String GetBasePath()
        {
            // This reads the current Configuration, which has a public setter. The ApiClient built
            // in the constructor received the base path as a string at that moment, so replacing
            // Configuration later does not change the path that client was created with.
            return this.Configuration.BasePath;
        }

        /// <summary>
        /// Gets or sets the configuration object
        /// </summary>
        /// <value>An instance of the Configuration</value>
        public Studio.Backend.Client.IReadableConfiguration Configuration { get; set; }

        /// <summary>
        /// Provides a factory method hook for the creation of exceptions.
        /// </summary>
        public Studio.Backend.Client.ExceptionFactory ExceptionFactory
        {
            get
            {
                // A delegate with several targets would return only the last target's exception
                // and drop the others, so the getter refuses it. Every request reads this
                // property, so assigning a combined delegate makes each later API call throw
                // InvalidOperationException; the setter itself accepts it without complaint.
                if (_exceptionFactory != null && _exceptionFactory.GetInvocationList().Length > 1)
                {
                    throw new InvalidOperationException("Multicast delegate for ExceptionFactory is unsupported.");
                }
                return _exceptionFactory;
            }
            set { _exceptionFactory = value; }
        }

        /// <summary>
        /// Get model list with filtering, saving date filter, sorting and searching params
        /// </summary>
        /// <exception cref="Studio.Backend.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="eventId"></param>
        /// <param name="page">Page number (optional)</param>
        /// <param name="pageSize">Number of items per page (optional)</param>
        /// <param name="galleryPublishDateFilter"> (optional)</param>
        /// <param name="sortType"> (optional)</param>
        /// <param name="sortOrder"> (optional)</param>
        /// <param name="searchText">Part of model name (optional)</param>
        /// <returns>GalleryModelListResponse</returns>
        public Studio.Backend.Model.GalleryModelListResponse GalleryActivitiesEventIdModelsGet(int eventId, int? page = default(int?), int? pageSize = default(int?), string galleryPublishDateFilter = default(string), string sortType = default(string), string sortOrder = default(string), string searchText = default(string))
        {
            Studio.Backend.Client.ApiResponse<Studio.Backend.Model.GalleryModelListResponse> localVarResponse = GalleryActivitiesEventIdModelsGetWithHttpInfo(eventId, page, pageSize, galleryPublishDateFilter, sortType, sortOrder, searchText);
            // Only Data is returned, and the status code and headers are dropped. Call the
            // WithHttpInfo variant when those are needed.
            return localVarResponse.Data;
        }

        /// <summary>
        /// Get model list with filtering, saving date filter, sorting and searching params
        /// </summary>
        /// <exception cref="Studio.Backend.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="eventId"></param>
        /// <param name="page">Page number (optional)</param>
        /// <param name="pageSize">Number of items per page (optional)</param>
        /// <param name="galleryPublishDateFilter"> (optional)</param>
        /// <param name="sortType"> (optional)</param>
        /// <param name="sortOrder"> (optional)</param>
        /// <param name="searchText">Part of model name (optional)</param>
        /// <returns>ApiResponse of GalleryModelListResponse</returns>
        public Studio.Backend.Client.ApiResponse<Studio.Backend.Model.GalleryModelListResponse> GalleryActivitiesEventIdModelsGetWithHttpInfo(int eventId, int? page = default(int?), int? pageSize = default(int?), string galleryPublishDateFilter = default(string), string sortType = default(string), string sortOrder = default(string), string searchText = default(string))
        {
            // A new RequestOptions for each call keeps the headers and parameters of one request
            // out of the next.
            Studio.Backend.Client.RequestOptions localVarRequestOptions = new Studio.Backend.Client.RequestOptions();

            // A GET carries no body, so no content types are listed. The null check lets the
            // Content-Type header be left out when the selector picks none.
            string[] _contentTypes = new string[] {
            };
            string _contentType = Studio.Backend.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (_contentType != null)
                localVarRequestOptions.HeaderParameters.Add("Content-Type", _contentType);

            // to determine the Accept header
            string[] _accepts = new string[] {
                    "application/json"
                };
            string _accept = Studio.Backend.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (_accept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", _accept);

            // This fills the {eventId} placeholder in the route template passed to Get. It is
            // always sent, unlike the optional values below.
            localVarRequestOptions.PathParameters.Add("eventId", Studio.Backend.Client.ClientUtils.ParameterToString(eventId)); // path parameter
            // Each optional value is sent only when non-null, so leaving one out keeps it out of
            // the query altogether. An empty string is not null: searchText = "" still adds an
            // empty searchText parameter.
            if (page != null)
            {
                localVarRequestOptions.QueryParameters.Add(Studio.Backend.Client.ClientUtils.ParameterToMultiMap("", "page", page));
            }
            if (pageSize != null)
            {
                localVarRequestOptions.QueryParameters.Add(Studio.Backend.Client.ClientUtils.ParameterToMultiMap("", "pageSize", pageSize));
            }
            if (galleryPublishDateFilter != null)
            {
                localVarRequestOptions.QueryParameters.Add(Studio.Backend.Client.ClientUtils.ParameterToMultiMap("", "galleryPublishDateFilter", galleryPublishDateFilter));
            }
            if (sortType != null)
            {
                localVarRequestOptions.QueryParameters.Add(Studio.Backend.Client.ClientUtils.ParameterToMultiMap("", "sortType", sortType));
            }
            if (sortOrder != null)
            {
                localVarRequestOptions.QueryParameters.Add(Studio.Backend.Client.ClientUtils.ParameterToMultiMap("", "sortOrder", sortOrder));
            }
            if (searchText != null)
            {
                localVarRequestOptions.QueryParameters.Add(Studio.Backend.Client.ClientUtils.ParameterToMultiMap("", "searchText", searchText));
            }

            // authentication
            if (!String.IsNullOrEmpty(this.Configuration.GetApiKeyWithPrefix("Authorization")))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", this.Configuration.GetApiKeyWithPrefix("Authorization"));
            }

            // make the HTTP request
            Studio.Backend.Client.ApiResponse<Studio.Backend.Model.GalleryModelListResponse> localVarResponse = this.Client.Get<Studio.Backend.Model.GalleryModelListResponse>("/api/v1/gallery/activities/{eventId}/models", localVarRequestOptions, this.Configuration);
            // Every response, successful or not, is passed to the factory. Only a non-null result
            // is thrown; otherwise the response goes back to the caller unchanged. The name passed
            // is the base operation name, which the blocking, async and WithHttpInfo variants all
            // share, so a factory cannot tell them apart.
            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("GalleryActivitiesEventIdModelsGet", localVarResponse);
                if (exception != null) throw exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// Get model list with filtering, saving date filter, sorting and searching params
        /// </summary>
        /// <exception cref="Studio.Backend.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="eventId"></param>
        /// <param name="page">Page number (optional)</param>
        /// <param name="pageSize">Number of items per page (optional)</param>
        /// <param name="galleryPublishDateFilter"> (optional)</param>
        /// <param name="sortType"> (optional)</param>
        /// <param name="sortOrder"> (optional)</param>
        /// <param name="searchText">Part of model name (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of GalleryModelListResponse</returns>
        public async System.Threading.Tasks.Task<Studio.Backend.Model.GalleryModelListResponse> GalleryActivitiesEventIdModelsGetAsync(int eventId, int? page = default(int?), int? pageSize = default(int?), string galleryPublishDateFilter = default(string), string sortType = default(string), string sortOrder = default(string), string searchText = default(string), System.Threading.CancellationToken cancellationToken = default(CancellationToken))
        {
            // With ConfigureAwait(false), the rest of this method may run off the captured
            // context, such as Unity's main thread. Nothing after the await here touches that
            // context, but callers resuming from this task must not assume they are back on it.
            Studio.Backend.Client.ApiResponse<Studio.Backend.Model.GalleryModelListResponse> localVarResponse = await GalleryActivitiesEventIdModelsGetWithHttpInfoAsync(eventId, page, pageSize, galleryPublishDateFilter, sortType, sortOrder, searchText, cancellationToken).ConfigureAwait(false);
            return localVarResponse.Data;
        }

        /// <summary>
        /// Get model list with filtering, saving date filter, sorting and searching params
        /// </summary>
        /// <exception cref="Studio.Backend.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="eventId"></param>
        /// <param name="page">Page number (optional)</param>
        /// <param name="pageSize">Number of items per page (optional)</param>
        /// <param name="galleryPublishDateFilter"> (optional)</param>
        /// <param name="sortType"> (optional)</param>
        /// <param name="sortOrder"> (optional)</param>
        /// <param name="searchText">Part of model name (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (GalleryModelListResponse)</returns>
        public async System.Threading.Tasks.Task<Studio.Backend.Client.ApiResponse<Studio.Backend.Model.GalleryModelListResponse>> GalleryActivitiesEventIdModelsGetWithHttpInfoAsync(int eventId, int? page = default(int?), int? pageSize = default(int?), string galleryPublishDateFilter = default(string), string sortType = default(string), string sortOrder = default(string), string searchText = default(string), System.Threading.CancellationToken cancellationToken = default(CancellationToken))
        {
            Studio.Backend.Client.RequestOptions localVarRequestOptions = new Studio.Backend.Client.RequestOptions();

            string[] _contentTypes = new string[] {
            };
            string _contentType = Studio.Backend.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (_contentType != null)
                localVarRequestOptions.HeaderParameters.Add("Content-Type", _contentType);

            // to determine the Accept header
            string[] _accepts = new string[] {
                    "application/json"
                };
            string _accept = Studio.Backend.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (_accept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", _accept);


            // The path and query rules here match the blocking variant, so both must change
            // together when a parameter is added or renamed.
            localVarRequestOptions.PathParameters.Add("eventId", Studio.Backend.Client.ClientUtils.ParameterToString(eventId)); // path parameter
            if (page != null)
            {
                localVarRequestOptions.QueryParameters.Add(Studio.Backend.Client.ClientUtils.ParameterToMultiMap("", "page", page));
            }
            if (pageSize != null)
            {
                localVarRequestOptions.QueryParameters.Add(Studio.Backend.Client.ClientUtils.ParameterToMultiMap("", "pageSize", pageSize));
            }
            if (galleryPublishDateFilter != null)
            {
                localVarRequestOptions.QueryParameters.Add(Studio.Backend.Client.ClientUtils.ParameterToMultiMap("", "galleryPublishDateFilter", galleryPublishDateFilter));
            }
            if (sortType != null)
            {
                localVarRequestOptions.QueryParameters.Add(Studio.Backend.Client.ClientUtils.ParameterToMultiMap("", "sortType", sortType));
            }
            if (sortOrder != null)
            {
                localVarRequestOptions.QueryParameters.Add(Studio.Backend.Client.ClientUtils.ParameterToMultiMap("", "sortOrder", sortOrder));
            }
            if (searchText != null)
            {
                localVarRequestOptions.QueryParameters.Add(Studio.Backend.Client.ClientUtils.ParameterToMultiMap("", "searchText", searchText));
            }

            // authentication
            if (!String.IsNullOrEmpty(this.Configuration.GetApiKeyWithPrefix("Authorization")))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", this.Configuration.GetApiKeyWithPrefix("Authorization"));
            }

            // make the HTTP request
            Studio.Backend.Client.ApiResponse<Studio.Backend.Model.GalleryModelListResponse> localVarResponse = await this.AsynchronousClient.GetAsync<Studio.Backend.Model.GalleryModelListResponse>("/api/v1/gallery/activities/{eventId}/models", localVarRequestOptions, this.Configuration, cancellationToken).ConfigureAwait(false);

            // The cancellation token reaches only the transport call above. Once a response has
            // arrived, the factory check and the return run whatever the token's state.
            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("GalleryActivitiesEventIdModelsGet", localVarResponse);
                if (exception != null) throw exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// Get list of all gallery activities with display status
        /// </summary>
        /// <exception cref="Studio.Backend.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>GalleryActivityListResponse</returns>
        public Studio.Backend.Model.GalleryActivityListResponse GalleryActivitiesGet()
        {
            // This endpoint takes no path or query parameters; only the Accept and, when a key is
            // configured, Authorization headers are set.
            Studio.Backend.Client.ApiResponse<Studio.Backend.Model.GalleryActivityListResponse> localVarResponse = GalleryActivitiesGetWithHttpInfo();
            return localVarResponse.Data;
        }

        /// <summary>
        /// Get list of all gallery activities with display status
        /// </summary>
        /// <exception cref="Studio.Backend.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of GalleryActivityListResponse</returns>
        public Studio.Backend.Client.ApiResponse<Studio.Backend.Model.GalleryActivityListResponse> GalleryActivitiesGetWithHttpInfo()
        {
            Studio.Backend.Client.RequestOptions localVarRequestOptions = new Studio.Backend.Client.RequestOptions();

            string[] _contentTypes = new string[] {
            };
            string _contentType = Studio.Backend.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (_contentType != null)
                localVarRequestOptions.HeaderParameters.Add("Content-Type", _contentType);

            // to determine the Accept header
            string[] _accepts = new string[] {
                    "application/json"
                };
            string _accept = Studio.Backend.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (_accept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", _accept);

            // authentication
            if (!String.IsNullOrEmpty(this.Configuration.GetApiKeyWithPrefix("Authorization")))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", this.Configuration.GetApiKeyWithPrefix("Authorization"));
            }

            // make the HTTP request
            Studio.Backend.Client.ApiResponse<Studio.Backend.Model.GalleryActivityListResponse> localVarResponse = this.Client.Get<Studio.Backend.Model.GalleryActivityListResponse>("/api/v1/gallery/activities", localVarRequestOptions, this.Configuration);
            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("GalleryActivitiesGet", localVarResponse);
                if (exception != null) throw exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// Get list of all gallery activities with display status
        /// </summary>
        /// <exception cref="Studio.Backend.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of GalleryActivityListResponse</returns>
        public async System.Threading.Tasks.Task<Studio.Backend.Model.GalleryActivityListResponse> GalleryActivitiesGetAsync(System.Threading.CancellationToken cancellationToken = default(CancellationToken))
        {
            Studio.Backend.Client.ApiResponse<Studio.Backend.Model.GalleryActivityListResponse> localVarResponse = await GalleryActivitiesGetWithHttpInfoAsync(cancellationToken).ConfigureAwait(false);
            return localVarResponse.Data;
        }

        /// <summary>
        /// Get list of all gallery activities with display status
        /// </summary>
        /// <exception cref="Studio.Backend.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (GalleryActivityListResponse)</returns>
        public async System.Threading.Tasks.Task<Studio.Backend.Client.ApiResponse<Studio.Backend.Model.GalleryActivityListResponse>> GalleryActivitiesGetWithHttpInfoAsync(System.Threading.CancellationToken cancellationToken = default(CancellationToken))
        {
            Studio.Backend.Client.RequestOptions localVarRequestOptions = new Studio.Backend.Client.RequestOptions();

            string[] _contentTypes = new string[] {
            };
            string _contentType = Studio.Backend.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (_contentType != null)
                localVarRequestOptions.HeaderParameters.Add("Content-Type", _contentType);

            // to determine the Accept header
            string[] _accepts = new string[] {
                    "application/json"
                };
            string _accept = Studio.Backend.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (_accept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", _accept);


            // authentication
            if (!String.IsNullOrEmpty(this.Configuration.GetApiKeyWithPrefix("Authorization")))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", this.Configuration.GetApiKeyWithPrefix("Authorization"));
            }

            // make the HTTP request
            Studio.Backend.Client.ApiResponse<Studio.Backend.Model.GalleryActivityListResponse> localVarResponse = await this.AsynchronousClient.GetAsync<Studio.Backend.Model.GalleryActivityListResponse>("/api/v1/gallery/activities", localVarRequestOptions, this.Configuration, cancellationToken).ConfigureAwait(false);

            // The factory receives the same name as the blocking call, so an exception mapped for
            // one is mapped identically for the other.
            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("GalleryActivitiesGet", localVarResponse);
                if (exception != null) throw exception;
            }

            return localVarResponse;
        }

    }
}
