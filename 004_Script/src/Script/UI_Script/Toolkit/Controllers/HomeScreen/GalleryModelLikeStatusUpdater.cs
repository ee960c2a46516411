/*
 * Toggles a model's like on the server and refreshes the liked flags of a batch of gallery items,
 * keeping the two from interfering. ToggleModelLikeAsync goes through the login dialog.
 * ToggleLikeAsync then shows the new state at once, waits for any batch refresh started by
 * UpdateModelsLikedStatus, calls the gallery API and adjusts the like count. A shared set of items
 * with a toggle in flight makes repeat presses on one item do nothing, and keeps the batch refresh
 * from redrawing over a pending override.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Studio.NorveVik;
using Studio.NorveVik.Models.Gallery;
using Cysharp.Threading.Tasks;
using Script.Services;
using UnityEngine;

namespace Script.UI_Script.Toolkit.Controllers.HomeScreen
{
    public class GalleryModelLikeStatusUpdater : IGalleryModelLikeStatusUpdater
    {
        private readonly IPriviNexLoginService _loginService;
        private readonly IGalleryAPI _galleryAPI;
        private readonly IPriviNexLoginDialogService _loginDialogService;
        private readonly HashSet<ICanToggleLikeStatus> _updatingLikeStatusSet = new HashSet<ICanToggleLikeStatus>();
        /// <summary>
        /// The last batch liked-status refresh. Toggles await it so they read liked flags after it;
        /// it clears itself in its finally block.
        /// </summary>
        private Task _updateLikeStatusTask;

        public GalleryModelLikeStatusUpdater(
            IPriviNexLoginService loginService,
            IPriviNexLoginDialogService loginDialogService,
            IGalleryAPI galleryAPI)
        {
            _loginService = loginService;
            _loginDialogService = loginDialogService;
            _galleryAPI = galleryAPI;
        }

        public UniTask ToggleModelLikeAsync(ICanToggleLikeStatus item, CancellationToken cancellationToken)
        {
            var source = new UniTaskCompletionSource();

            // Captured before the dialog so ToggleLikeAsync can tell whether the user was logged
            // in at the moment of the press.
            var wasLoggedIn = _loginService.IsLoggedIn;

            // The first callback starts the toggle and settles the returned task through the
            // completion source. The second cancels that task, so callers see cancellation when
            // the action does not run.
            _loginDialogService.DoLoggedInAction(
                () => { ToggleLikeWithCompletionSourceAsync(item, wasLoggedIn, source, cancellationToken).Forget(); },
                () => { source.TrySetCanceled(); });

            return source.Task;
        }

        private async UniTask ToggleLikeWithCompletionSourceAsync(
            ICanToggleLikeStatus item,
            bool wasLoggedIn,
            UniTaskCompletionSource source,
            CancellationToken cancellationToken)
        {
            // Maps the toggle's outcome onto the completion source: a normal end or an early
            // return counts as success, OperationCanceledException as cancellation, and any other
            // exception as a fault.
            try
            {
                await ToggleLikeAsync(item, wasLoggedIn, cancellationToken);
                source.TrySetResult();
            }
            catch (OperationCanceledException)
            {
                source.TrySetCanceled();
            }
            catch (Exception ex)
            {
                source.TrySetException(ex);
            }
        }

        private async UniTask ToggleLikeAsync(ICanToggleLikeStatus item, bool wasLoggedIn,
            CancellationToken cancellationToken)
        {
            // A second press while this item's toggle is running returns at once with no change.
            if (!_updatingLikeStatusSet.Add(item))
                return;

            // Shows the flipped state before any network call; the finally block later redraws
            // from the model.
            item.OverrideDisplayAsLiked = !item.ModelInfo.IsModelLiked;

            try
            {
                // Waits for a batch refresh in progress so that IsModelLiked is read after it.
                if (_updateLikeStatusTask is { } task)
                    await task;

                cancellationToken.ThrowIfCancellationRequested();

                var wasLiked = item.ModelInfo.IsModelLiked;

                // If the user was logged out at the press and the refreshed model is already
                // liked, the press is treated as a like that is already in place, so no request is
                // sent.
                if (!wasLoggedIn && wasLiked)
                    return;

                var toggled = await _galleryAPI.ToggleLikeAsync(item.ModelInfo.ModelId);

                cancellationToken.ThrowIfCancellationRequested();

                if (!toggled)
                    return;

                // Example: 10 likes with wasLiked true gives 9; if the model was not liked it
                // gives 11.
                var increment = wasLiked ? -1 : 1;
                item.ModelInfo.LikesCount += increment;

                // Passes only this model, as a one-item list, so its liked flag is refreshed
                // before the redraw.
                await _galleryAPI.UpdateModelsLoggedInUserLikedAsync(new UserModelList
                {
                    Models = new[] { item.ModelInfo },
                    StartIndex = 0,
                    TotalCount = 1
                });
                
                cancellationToken.ThrowIfCancellationRequested();
            }
            finally
            {
                // The item always leaves the set, even on error or cancellation. The redraw is
                // skipped once the token is cancelled, for example after the owning item is
                // disposed.
                _updatingLikeStatusSet.Remove(item);
                if(!cancellationToken.IsCancellationRequested)
                    item.UpdateViewFromModelLikeStatus();
            }
        }

        public void UpdateModelsLikedStatus(IReadOnlyList<ICanToggleLikeStatus> itemControllers,
            CancellationToken cancellationToken)
        {
            // Stores the task so toggles started in the meantime await it. When the method
            // finishes without awaiting, as in the logged-out branch, its finally block runs
            // before this assignment, and the field keeps an already completed task.
            _updateLikeStatusTask = UpdateModelsLikedStatusAsync(itemControllers, cancellationToken);
        }

        private async Task UpdateModelsLikedStatusAsync(IReadOnlyList<ICanToggleLikeStatus> itemControllers,
            CancellationToken cancellationToken)
        {
            try
            {
                if (_loginService.IsLoggedIn)
                {
                    var userModelList = new UserModelList()
                    {
                        Models = new UserModel[itemControllers.Count], TotalCount = itemControllers.Count,
                        StartIndex = 0
                    };

                    for (var i = 0; i < itemControllers.Count; i++)
                        userModelList.Models[i] = itemControllers[i].ModelInfo;

                    // One call refreshes IsModelLiked for all listed models.
                    await _galleryAPI.UpdateModelsLoggedInUserLikedAsync(userModelList);

                    if (cancellationToken.IsCancellationRequested)
                        return;

                    foreach (var itemController in itemControllers)
                    {
                        // Items with a toggle running are skipped; that toggle redraws them when
                        // it ends.
                        if (_updatingLikeStatusSet.Contains(itemController))
                            continue;

                        itemController.UpdateViewFromModelLikeStatus();
                    }
                }
                else
                {
                    foreach (var itemController in itemControllers)
                    {
                        // While logged out nothing counts as liked, so the flags are cleared
                        // locally without a request.
                        itemController.ModelInfo.IsModelLiked = false;
                        itemController.UpdateViewFromModelLikeStatus();
                    }
                }
            }
            finally
            {
                _updateLikeStatusTask = null;
            }
        }
    }
}
