using System.Threading;
using Studio.BFF.Model;
using Studio.Common.Client;

namespace Studio.BFF.API
{
    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// </summary>
    public interface IItemInfoAPI
    {
        /// <param name="breakMinifigures"> (optional)</param>
        /// <param name="breakParts"> (optional)</param>
        /// <param name="breakSubsets"> (optional)</param>
        /// <param name="includeVariants"> (optional)</param>
        /// <param name="cancellationToken">Optional cancellation token to cancel the request.</param>
        Cysharp.Threading.Tasks.UniTask<Studio.Common.Client.APIResponse<InventoriesResponseDTO>> GetInventoryAsync(ItemTypeDTO itemType, string itemNumber, bool? breakMinifigures = default(bool?), bool? breakParts = default(bool?), bool? breakSubsets = default(bool?), bool? includeVariants = default(bool?), CancellationToken cancellationToken = default(CancellationToken));
        /// <param name="cancellationToken">Optional cancellation token to cancel the request.</param>
        Cysharp.Threading.Tasks.UniTask<Studio.Common.Client.APIResponse<MetaInfoBatchResponseDTO>> PostBatchMetaInfoQueryAsync(ItemIDsBatchQueryDTO itemIDsBatchQueryDTO, CancellationToken cancellationToken = default(CancellationToken));
        /// <param name="cancellationToken">Optional cancellation token to cancel the request.</param>
        Cysharp.Threading.Tasks.UniTask<Studio.Common.Client.APIResponse<SimilarItemsBatchResponseDTO>> PostBatchSimilarItemsQueryAsync(ItemIDsBatchQueryDTO itemIDsBatchQueryDTO, CancellationToken cancellationToken = default(CancellationToken));
    }
}
