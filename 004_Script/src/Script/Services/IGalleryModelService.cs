/*
 * Contract for browsing, liking, viewing and downloading gallery models, with list results
 * returned as UserModelList pages. In GalleryModelService, the listing methods and AreLikedAsync
 * return null after logging on failure. UpdateLikeAsync, GetModelDetailsAsync and
 * ViewGalleryModelAsync throw StudioWebServiceException instead.
 */
using System.Collections.Generic;
using Studio.NorveVik.Enums.Gallery;
using Studio.NorveVik.Models.Gallery;
using Cysharp.Threading.Tasks;
using Script.DataModels;

namespace Script.Services
{
    public partial interface IGalleryModelService
    {
        /// <summary>
        /// In C#, a call made through this interface takes these default values, not the
        /// implementing class's, so the two sets must be kept matching.
        /// </summary>
        UniTask<UserModelList> GetModelsAsync(
            int page,
            int pageSize,
            SortType sortType = SortType.LastUpdatedDate,
            SortOrder sortOrder = SortOrder.Descending,
            PublishedFilter publishedFilter = PublishedFilter.Any,
            VisibilityFilter visibilityFilter = VisibilityFilter.All,
            CategoryFilter categoryFilter = CategoryFilter.All,
            string searchText = "",
            System.Threading.CancellationToken cancellationToken = default);

        UniTask<UserModelList> GetStaffPickedModelsAsync(
            int page,
            int pageSize,
            SortType sortType = SortType.StaffPick,
            SortOrder sortOrder = SortOrder.Descending,
            PublishedFilter publishedFilter = PublishedFilter.Any,
            VisibilityFilter visibilityFilter = VisibilityFilter.All,
            string searchText = "",
            System.Threading.CancellationToken cancellationToken = default);
        
        /// <summary>
        /// Flags come back in the order of the response's list, and callers pair them with the
        /// input IDs by position.
        /// </summary>
        UniTask<bool[]> AreLikedAsync(List<int> modelIds, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>
        /// Unlike GetModelsAsync, the publish filter comes before the sort type here, so positional
        /// callers must follow this order.
        /// </summary>
        UniTask<UserModelList> GetMyLikedModelsAsync(int page, int pageSize,
            PublishedFilter publishedFilter = PublishedFilter.Any,
            SortType sortType = SortType.LastUpdatedDate,
            SortOrder sortOrder = SortOrder.Descending, 
            VisibilityFilter visibilityFilter = VisibilityFilter.All, 
            CategoryFilter categoryFilter = CategoryFilter.All,
            string searchText = "",
            System.Threading.CancellationToken cancellationToken = default);
        
        UniTask UpdateLikeAsync(int modelId, bool newLikeStatus, System.Threading.CancellationToken cancellationToken = default);

        UniTask<UserModelList> GetMyModelsAsync(
            int page,
            int pageSize,
            MyModelsSortType sortType = MyModelsSortType.ModifiedDate,
            SortOrder sortOrder = SortOrder.Descending,
            MyModelPublishStatus publishStatus = MyModelPublishStatus.All,
            System.Threading.CancellationToken cancellationToken = default);

        /// <summary>
        /// Writes the model file to path, creating any missing parent directories and overwriting
        /// an existing file.
        /// </summary>
        UniTask DownloadModelAsync(int modelId, string path, System.Threading.CancellationToken cancellationToken = default);
        UniTask<GalleryModelDetails> GetModelDetailsAsync(int modelId, System.Threading.CancellationToken cancellationToken = default);
        UniTask ViewGalleryModelAsync(int modelId, System.Threading.CancellationToken cancellationToken = default);
    }
}
