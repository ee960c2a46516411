/*
 * Produces suggested LEGO sets asynchronously toward a target count. Its settings give a chunk
 * size, how many wanted, collection and total items to show, and a minimum ratio of parts not
 * missing.
 */
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;

namespace Script.Services.LEGOSetImport
{
    public interface ILEGOSetSuggestionService
    {
        int TargetSuggestionCount { get; }
        UniTask<IReadOnlyList<LEGOSetInfo>> GetSuggestedLEGOSetsAsync(CancellationToken cancellationToken);
    }

    public interface ILEGOSetSuggestionServiceSettings
    {
        int ChunkSize { get; }
        int WantedItemsToShow { get; }
        int CollectionItemsToShow { get; }
        int TotalItemsToShow { get; }
        float MinPartNotMissingRatio { get; }
    }
}
