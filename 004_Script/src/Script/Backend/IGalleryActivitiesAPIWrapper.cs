/*
 * Wraps gallery activity API calls: list gallery activities, or list the models of one event by
 * its integer id with optional paging, filtering, sorting and search. Each request comes in two
 * forms, one returning the response model and a GetWithHttpInfo form returning it inside an
 * ApiResponse. WaitUntilInitializedAsync returns a UniTask, while the request methods return Task.
 */
using Cysharp.Threading.Tasks;
using Studio.Backend.Api;
using Studio.Backend.Client;
using Studio.Backend.Model;
using System.Threading;
using System.Threading.Tasks;

namespace Script.Backend
{
    public interface IGalleryActivitiesAPIWrapper
    {
        UniTask WaitUntilInitializedAsync();

        /// <summary>
        /// Only eventId is required; the nullable paging values and the string filters default to
        /// null, and the token defaults to CancellationToken.None.
        /// </summary>
        Task<GalleryModelListResponse> GetGalleryActivitiesEventIdModelsAsync(int eventId,
                                                                              int? page = default,
                                                                              int? pageSize = default,
                                                                              string galleryPublishDateFilter = null,
                                                                              string sortType = null,
                                                                              string sortOrder = null,
                                                                              string searchText = null,
                                                                              CancellationToken cancellationToken = default);

        /// <summary>
        /// Takes the same arguments as the call above but wraps the result in ApiResponse.
        /// </summary>
        Task<ApiResponse<GalleryModelListResponse>> GetWithHttpInfoGalleryActivitiesEventIdModelsAsync(int eventId,
                                                                                                       int? page = default,
                                                                                                       int? pageSize = default,
                                                                                                       string galleryPublishDateFilter = null,
                                                                                                       string sortType = null,
                                                                                                       string sortOrder = null,
                                                                                                       string searchText = null,
                                                                                                       CancellationToken cancellationToken = default);

        Task<GalleryActivityListResponse> GetGalleryActivitiesAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// ApiResponse form of GetGalleryActivitiesAsync, with the same optional token.
        /// </summary>
        Task<ApiResponse<GalleryActivityListResponse>> GetWithHttpInfoGalleryActivitiesAsync(CancellationToken cancellationToken = default);
    }
}
