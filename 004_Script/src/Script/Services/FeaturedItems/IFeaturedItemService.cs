/*
 * Declares the display modes for featured items and an async, cancellable fetch that returns a
 * read-only list of FeaturedItem.
 */
using System.Threading;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;

namespace Script.Services.FeaturedItems
{
    public enum FeaturedItemDisplayMode
    {
        Default,
        Once,                           // Show it once
        NPS,                            // Netpromoter Score
    }

    public interface IFeaturedItemService
    {
        UniTask<IReadOnlyList<FeaturedItem>> GetItemsAsync(CancellationToken cancellationToken);
    }
}
