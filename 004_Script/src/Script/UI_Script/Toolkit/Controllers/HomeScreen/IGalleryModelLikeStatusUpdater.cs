/*
 * Toggles one item's like asynchronously and refreshes the liked status of many items; the latter
 * returns void, so it cannot be awaited.
 */
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;

namespace Script.UI_Script.Toolkit.Controllers.HomeScreen
{
    public interface IGalleryModelLikeStatusUpdater
    {
        UniTask ToggleModelLikeAsync(ICanToggleLikeStatus item, CancellationToken cancellationToken);
        void UpdateModelsLikedStatus(IReadOnlyList<ICanToggleLikeStatus> itemControllers, CancellationToken cancellationToken);
    }
}
