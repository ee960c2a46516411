using System.Threading;
using Studio.BFF.Model;
using Studio.Common.Client;

namespace Studio.BFF.API
{
    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// </summary>
    public interface IGalleryActivitiesAPI
    {
        /// <param name="cancellationToken">Optional cancellation token to cancel the request.</param>
        Cysharp.Threading.Tasks.UniTask<Studio.Common.Client.APIResponse<GalleryActivityListResponseDTO>> GetActivitiesAsync(CancellationToken cancellationToken = default(CancellationToken));
        /// <param name="page"> (optional)</param>
        /// <param name="pageSize"> (optional)</param>
        /// <param name="galleryPublishDateFilter"> (optional)</param>
        /// <param name="sortType"> (optional)</param>
        /// <param name="sortOrder">Order direction. (optional)</param>
        /// <param name="searchText"> (optional)</param>
        /// <param name="cancellationToken">Optional cancellation token to cancel the request.</param>
        Cysharp.Threading.Tasks.UniTask<Studio.Common.Client.APIResponse<GalleryModelListResponseDTO>> GetActivityModelsAsync(int eventId, int? page = default(int?), int? pageSize = default(int?), BLGalleryPublishDateFilterDTO? galleryPublishDateFilter = default(BLGalleryPublishDateFilterDTO?), BLGalleryModelSortTypeDTO? sortType = default(BLGalleryModelSortTypeDTO?), BLSortOrderDTO? sortOrder = default(BLSortOrderDTO?), string searchText = default(string), CancellationToken cancellationToken = default(CancellationToken));
    }
}
