using Studio.Backend.Client;
using Studio.Backend.Model;

namespace Studio.Backend.Api
{
    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// </summary>
    public interface IGalleryActivitiesApiSync : IApiAccessor
    {
        #region Synchronous Operations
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
        GalleryModelListResponse GalleryActivitiesEventIdModelsGet(int eventId, int? page = default(int?), int? pageSize = default(int?), string galleryPublishDateFilter = default(string), string sortType = default(string), string sortOrder = default(string), string searchText = default(string));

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
        ApiResponse<GalleryModelListResponse> GalleryActivitiesEventIdModelsGetWithHttpInfo(int eventId, int? page = default(int?), int? pageSize = default(int?), string galleryPublishDateFilter = default(string), string sortType = default(string), string sortOrder = default(string), string searchText = default(string));
        /// <summary>
        /// Get list of all gallery activities with display status
        /// </summary>
        /// <exception cref="Studio.Backend.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>GalleryActivityListResponse</returns>
        GalleryActivityListResponse GalleryActivitiesGet();

        /// <summary>
        /// Get list of all gallery activities with display status
        /// </summary>
        /// <exception cref="Studio.Backend.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of GalleryActivityListResponse</returns>
        ApiResponse<GalleryActivityListResponse> GalleryActivitiesGetWithHttpInfo();
        #endregion Synchronous Operations
    }

    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// </summary>
    public interface IGalleryActivitiesApiAsync : IApiAccessor
    {
        #region Asynchronous Operations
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
        System.Threading.Tasks.Task<GalleryModelListResponse> GalleryActivitiesEventIdModelsGetAsync(int eventId, int? page = default(int?), int? pageSize = default(int?), string galleryPublishDateFilter = default(string), string sortType = default(string), string sortOrder = default(string), string searchText = default(string), System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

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
        System.Threading.Tasks.Task<ApiResponse<GalleryModelListResponse>> GalleryActivitiesEventIdModelsGetWithHttpInfoAsync(int eventId, int? page = default(int?), int? pageSize = default(int?), string galleryPublishDateFilter = default(string), string sortType = default(string), string sortOrder = default(string), string searchText = default(string), System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));
        /// <summary>
        /// Get list of all gallery activities with display status
        /// </summary>
        /// <exception cref="Studio.Backend.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of GalleryActivityListResponse</returns>
        System.Threading.Tasks.Task<GalleryActivityListResponse> GalleryActivitiesGetAsync(System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <summary>
        /// Get list of all gallery activities with display status
        /// </summary>
        /// <exception cref="Studio.Backend.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (GalleryActivityListResponse)</returns>
        System.Threading.Tasks.Task<ApiResponse<GalleryActivityListResponse>> GalleryActivitiesGetWithHttpInfoAsync(System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));
        #endregion Asynchronous Operations
    }

    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// </summary>
    public interface IGalleryActivitiesApi : IGalleryActivitiesApiSync, IGalleryActivitiesApiAsync
    {

    }
}
