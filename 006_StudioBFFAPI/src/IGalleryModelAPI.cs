using System;
using System.Collections.Generic;
using System.Threading;
using Studio.BFF.Model;
using Studio.Common.Client;

namespace Studio.BFF.API
{

    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// </summary>
    public interface IGalleryModelAPI
    {
        /// <param name="galleryPublishDateFilter"> (optional)</param>
        /// <param name="sortType"> (optional)</param>
        /// <param name="sortOrder">Order direction. (optional)</param>
        /// <param name="visibilityFilter"> (optional)</param>
        /// <param name="searchText"> (optional)</param>
        /// <param name="cancellationToken">Optional cancellation token to cancel the request.</param>
        Cysharp.Threading.Tasks.UniTask<Studio.Common.Client.APIResponse<GalleryModelListResponseDTO>> GetGalleryModelsAsync(int page, int pageSize, BLGalleryCategoryDTO category, BLGalleryPublishDateFilterDTO? galleryPublishDateFilter = default(BLGalleryPublishDateFilterDTO?), BLGalleryModelSortTypeDTO? sortType = default(BLGalleryModelSortTypeDTO?), BLSortOrderDTO? sortOrder = default(BLSortOrderDTO?), BLGalleryVisibilityFilterDTO? visibilityFilter = default(BLGalleryVisibilityFilterDTO?), string searchText = default(string), CancellationToken cancellationToken = default(CancellationToken));
        /// <param name="cancellationToken">Optional cancellation token to cancel the request.</param>
        Cysharp.Threading.Tasks.UniTask<Studio.Common.Client.APIResponse<GalleryModelDetailsResponseDTO>> GetModelDetailsAsync(int modelId, CancellationToken cancellationToken = default(CancellationToken));
        /// <param name="cancellationToken">Optional cancellation token to cancel the request.</param>
        Cysharp.Threading.Tasks.UniTask<Studio.Common.Client.APIResponse<ModelFileResponseDTO>> GetModelFileAsync(int modelId, CancellationToken cancellationToken = default(CancellationToken));
        /// <param name="cancellationToken">Optional cancellation token to cancel the request.</param>
        Cysharp.Threading.Tasks.UniTask<Studio.Common.Client.APIResponse<ModelLikedResponseDTO>> GetModelIsLikedAsync(int modelId, CancellationToken cancellationToken = default(CancellationToken));
        /// <param name="modelIds"> (optional)</param>
        /// <param name="cancellationToken">Optional cancellation token to cancel the request.</param>
        Cysharp.Threading.Tasks.UniTask<Studio.Common.Client.APIResponse<ModelsLikedResponseDTO>> GetModelsAreLikedAsync(List<int> modelIds = default(List<int>), CancellationToken cancellationToken = default(CancellationToken));
        /// <param name="sortType"> (optional)</param>
        /// <param name="sortOrder">Order direction. (optional)</param>
        /// <param name="publishStatus"> (optional)</param>
        /// <param name="cancellationToken">Optional cancellation token to cancel the request.</param>
        Cysharp.Threading.Tasks.UniTask<Studio.Common.Client.APIResponse<GalleryModelListResponseDTO>> GetMyGalleryModelsAsync(int page, int pageSize, MyGalleryModelSortTypeDTO? sortType = default(MyGalleryModelSortTypeDTO?), BLSortOrderDTO? sortOrder = default(BLSortOrderDTO?), MyGalleryModelPublishStatusDTO? publishStatus = default(MyGalleryModelPublishStatusDTO?), CancellationToken cancellationToken = default(CancellationToken));
        /// <param name="galleryPublishDateFilter"> (optional)</param>
        /// <param name="sortType"> (optional)</param>
        /// <param name="sortOrder">Order direction. (optional)</param>
        /// <param name="visibilityFilter"> (optional)</param>
        /// <param name="galleryCategoryFilter"> (optional)</param>
        /// <param name="searchText"> (optional)</param>
        /// <param name="cancellationToken">Optional cancellation token to cancel the request.</param>
        Cysharp.Threading.Tasks.UniTask<Studio.Common.Client.APIResponse<GalleryModelListResponseDTO>> GetMyLikedModelsAsync(int page, int pageSize, BLGalleryPublishDateFilterDTO? galleryPublishDateFilter = default(BLGalleryPublishDateFilterDTO?), BLGalleryModelSortTypeDTO? sortType = default(BLGalleryModelSortTypeDTO?), BLSortOrderDTO? sortOrder = default(BLSortOrderDTO?), BLGalleryVisibilityFilterDTO? visibilityFilter = default(BLGalleryVisibilityFilterDTO?), BLGalleryCategoryDTO? galleryCategoryFilter = default(BLGalleryCategoryDTO?), string searchText = default(string), CancellationToken cancellationToken = default(CancellationToken));
        /// <param name="galleryPublishDateFilter"> (optional)</param>
        /// <param name="sortType"> (optional)</param>
        /// <param name="sortOrder">Order direction. (optional)</param>
        /// <param name="visibilityFilter"> (optional)</param>
        /// <param name="searchText"> (optional)</param>
        /// <param name="cancellationToken">Optional cancellation token to cancel the request.</param>
        Cysharp.Threading.Tasks.UniTask<Studio.Common.Client.APIResponse<GalleryModelListResponseDTO>> GetStaffPicksGalleryModelsAsync(int page, int pageSize, BLGalleryPublishDateFilterDTO? galleryPublishDateFilter = default(BLGalleryPublishDateFilterDTO?), BLGalleryModelSortTypeDTO? sortType = default(BLGalleryModelSortTypeDTO?), BLSortOrderDTO? sortOrder = default(BLSortOrderDTO?), BLGalleryVisibilityFilterDTO? visibilityFilter = default(BLGalleryVisibilityFilterDTO?), string searchText = default(string), CancellationToken cancellationToken = default(CancellationToken));
        /// <param name="cancellationToken">Optional cancellation token to cancel the request.</param>
        Cysharp.Threading.Tasks.UniTask<Studio.Common.Client.APIResponse<Object>> PostModelViewAsync(int modelId, CancellationToken cancellationToken = default(CancellationToken));
        /// <param name="body"> (optional)</param>
        /// <param name="cancellationToken">Optional cancellation token to cancel the request.</param>
        Cysharp.Threading.Tasks.UniTask<Studio.Common.Client.APIResponse<Object>> PutModelIsLikedAsync(int modelId, bool? body = default(bool?), CancellationToken cancellationToken = default(CancellationToken));
    }
}
