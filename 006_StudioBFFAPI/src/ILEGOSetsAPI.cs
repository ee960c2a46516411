using System.Threading;
using Studio.BFF.Model;
using Studio.Common.Client;

namespace Studio.BFF.API
{
    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// </summary>
    public interface ILEGOSetsAPI
    {
        /// <param name="pageNumber"> (optional)</param>
        /// <param name="pageSize"> (optional)</param>
        /// <param name="category"> (optional)</param>
        /// <param name="sortType"> (optional)</param>
        /// <param name="sortOrder">Order direction. (optional)</param>
        /// <param name="minCompletenessRatio"> (optional)</param>
        /// <param name="textFilter"> (optional)</param>
        /// <param name="cancellationToken">Optional cancellation token to cancel the request.</param>
        Cysharp.Threading.Tasks.UniTask<Studio.Common.Client.APIResponse<LEGOSetListResponseDTO>> GetCollectionLEGOSetsAsync(int? pageNumber = default(int?), int? pageSize = default(int?), string category = default(string), LEGOSetSortTypeDTO? sortType = default(LEGOSetSortTypeDTO?), BLSortOrderDTO? sortOrder = default(BLSortOrderDTO?), float? minCompletenessRatio = default(float?), string textFilter = default(string), CancellationToken cancellationToken = default(CancellationToken));
        /// <param name="cancellationToken">Optional cancellation token to cancel the request.</param>
        Cysharp.Threading.Tasks.UniTask<Studio.Common.Client.APIResponse<LEGOSetCategoryListResponseDTO>> GetLEGOSetCategoriesAsync(CancellationToken cancellationToken = default(CancellationToken));
        /// <param name="pageNumber"> (optional)</param>
        /// <param name="pageSize"> (optional)</param>
        /// <param name="category"> (optional)</param>
        /// <param name="sortType"> (optional)</param>
        /// <param name="sortOrder">Order direction. (optional)</param>
        /// <param name="minCompletenessRatio"> (optional)</param>
        /// <param name="textFilter"> (optional)</param>
        /// <param name="cancellationToken">Optional cancellation token to cancel the request.</param>
        Cysharp.Threading.Tasks.UniTask<Studio.Common.Client.APIResponse<LEGOSetListResponseDTO>> GetLEGOSetsAsync(int? pageNumber = default(int?), int? pageSize = default(int?), string category = default(string), LEGOSetSortTypeDTO? sortType = default(LEGOSetSortTypeDTO?), BLSortOrderDTO? sortOrder = default(BLSortOrderDTO?), float? minCompletenessRatio = default(float?), string textFilter = default(string), CancellationToken cancellationToken = default(CancellationToken));
        /// <param name="pageNumber"> (optional)</param>
        /// <param name="pageSize"> (optional)</param>
        /// <param name="category"> (optional)</param>
        /// <param name="sortType"> (optional)</param>
        /// <param name="sortOrder">Order direction. (optional)</param>
        /// <param name="minCompletenessRatio"> (optional)</param>
        /// <param name="textFilter"> (optional)</param>
        /// <param name="cancellationToken">Optional cancellation token to cancel the request.</param>
        Cysharp.Threading.Tasks.UniTask<Studio.Common.Client.APIResponse<LEGOSetListResponseDTO>> GetPopularLEGOSetsAsync(int? pageNumber = default(int?), int? pageSize = default(int?), string category = default(string), LEGOSetSortTypeDTO? sortType = default(LEGOSetSortTypeDTO?), BLSortOrderDTO? sortOrder = default(BLSortOrderDTO?), float? minCompletenessRatio = default(float?), string textFilter = default(string), CancellationToken cancellationToken = default(CancellationToken));
        /// <param name="pageNumber"> (optional)</param>
        /// <param name="pageSize"> (optional)</param>
        /// <param name="category"> (optional)</param>
        /// <param name="sortType"> (optional)</param>
        /// <param name="sortOrder">Order direction. (optional)</param>
        /// <param name="minCompletenessRatio"> (optional)</param>
        /// <param name="textFilter"> (optional)</param>
        /// <param name="cancellationToken">Optional cancellation token to cancel the request.</param>
        Cysharp.Threading.Tasks.UniTask<Studio.Common.Client.APIResponse<LEGOSetListResponseDTO>> GetWantedLEGOSetsAsync(int? pageNumber = default(int?), int? pageSize = default(int?), string category = default(string), LEGOSetSortTypeDTO? sortType = default(LEGOSetSortTypeDTO?), BLSortOrderDTO? sortOrder = default(BLSortOrderDTO?), float? minCompletenessRatio = default(float?), string textFilter = default(string), CancellationToken cancellationToken = default(CancellationToken));
    }
}
