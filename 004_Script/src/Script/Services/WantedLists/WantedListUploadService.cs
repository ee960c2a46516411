/*
 * Uploads a wanted list once the user is logged in, then opens the completion URL the server
 * returns. UploadInteractivelyAsync returns a task backed by a completion source that is passed
 * through the whole flow. That task completes when the URL is opened, is cancelled if login is
 * abandoned or a retry is declined, and stays pending while a dialog is open. Each upload attempt
 * reports an analytics event with its outcome. A failure shows a try-again dialog that reruns the
 * same upload.
 */
using System;
using System.Collections.Generic;
using Script.PriviNex.Analytics;
using Cysharp.Threading.Tasks;
using Script.DataModels;
using Studio.BFF.API;
using Studio.BFF.Model;
using Studio.Common.Client;
using Script.UI_Script.PopUpDialog;
using Script.UI_Script.Toolkit.Views;
using UnityEngine;

namespace Script.Services.WantedLists
{
    public class WantedListUploadService : IWantedListUploadService
    {
        private readonly IPriviNexLoginDialogService _loginDialogService;
        private readonly IWantedListAPI _wantedListAPI;
        private readonly IURLOpener _urlOpener;
        private readonly IStudioAnalyticsService _studioAnalyticsService;
        private readonly IOkayDialog.Factory _okayDialogFactory;
        private readonly ITryAgainDialog.Factory _tryAgainDialogFactory;

        public WantedListUploadService(
            IPriviNexLoginDialogService loginDialogService, 
            IWantedListAPI wantedListAPI,
            IURLOpener urlOpener,
            IStudioAnalyticsService studioAnalyticsService,
            IOkayDialog.Factory okayDialogFactory,
            ITryAgainDialog.Factory tryAgainDialogFactory)
        {
            _loginDialogService = loginDialogService;
            _wantedListAPI = wantedListAPI;
            _urlOpener = urlOpener;
            _studioAnalyticsService = studioAnalyticsService;
            _okayDialogFactory = okayDialogFactory;
            _tryAgainDialogFactory = tryAgainDialogFactory;
        }

        private static readonly ITryAgainDialog.InitializationData s_TryAgainData = new()
        {
            Title = "Add to Wanted List Error Notification",
            Content = "Failed to add to wanted list. Do you want to try again?"
        };

        private const string k_UnknownPartsMessage = "This model includes {0} custom {1} missing BL item no. They won't be added to wanted list.";

        public UniTask UploadInteractivelyAsync(DataModels.WantedList wantedList, bool isSelectedPartsOnly = false)
        {
            var tcs = new UniTaskCompletionSource();
            // The upload is started without being awaited, because its outcome reaches the caller
            // through tcs. The second callback cancels the returned task.
            _loginDialogService.DoLoggedInAction(() =>
            {
                UploadAndOpenWantedListLoggedIn(wantedList, isSelectedPartsOnly, tcs).Forget();
            }, () =>
            {
                tcs.TrySetCanceled();
            });
            return tcs.Task;
        }

        private async UniTask UploadAndOpenWantedListLoggedIn(DataModels.WantedList wantedList, bool isSelectedPartsOnly,
            UniTaskCompletionSource tcs)
        {
            try
            {
                var wantedItemDtos = wantedList.MapToBFFItems();

                var request = new UploadWantedListRequestDTO(wantedList.Name, wantedItemDtos);

                var success = false;
                // The finally block reports analytics for this attempt whether the post succeeds
                // or throws. success becomes true only after the status check passes, and any
                // exception still reaches the outer catch.
                try
                {
                    var apiResponse =
                        await _wantedListAPI.PostWantedListUploadAsync(request);
                    apiResponse.EnsureSuccessStatusCode();

                    success = true;
                    HandleSuccessfulWantedListUpload(wantedList, apiResponse.Data, tcs);
                }
                finally
                {
                    _studioAnalyticsService.ReportAnalyticsEvent(
                        new AddToWantedListAnalyticsEvent(success, isSelectedPartsOnly)
                    );
                }
            }
            catch (Exception exception)
            {
                // Any exception raised in the try block, whether from mapping, the post, the
                // status check or the success handling, is logged and leads to the retry dialog
                // instead of faulting the returned task.
                Debug.LogException(exception);
                HandleFailedWantedListUpload(wantedList, isSelectedPartsOnly, tcs);
            }
        }

        private void HandleFailedWantedListUpload(DataModels.WantedList wantedList, bool isSelectedPartsOnly, UniTaskCompletionSource tcs)
        {
            var dialog = _tryAgainDialogFactory.Create(s_TryAgainData);
            // A retry reruns the whole upload with the same completion source, so the caller's
            // task stays pending across attempts; declining cancels it.
            dialog.Submitted += (retry) =>
            {
                if (retry)
                {
                    UploadAndOpenWantedListLoggedIn(wantedList, isSelectedPartsOnly, tcs).Forget();
                }
                else
                {
                    tcs.TrySetCanceled();
                }
            };
        }

        private void HandleSuccessfulWantedListUpload(DataModels.WantedList wantedList, UploadWantedListResponseDTO response, UniTaskCompletionSource tcs)
        {
            var unknownCount = wantedList.NumberOfUnknownItems;
            // With no unknown parts the URL opens at once. Otherwise a notice giving the number of
            // custom parts that lack a BL item number is shown first, and the URL opens and the
            // task completes only when that notice closes.
            switch (unknownCount)
            {
                case 0:
                    _urlOpener.OpenURL(response.CompleteUploadUrl);
                    tcs.TrySetResult();
                    break;
                default:
                    // For example, 1 unknown part reads "1 custom part" and 3 reads "3 custom
                    // parts".
                    var piece = unknownCount == 1 ? "part" : "parts";
                    var message = string.Format(k_UnknownPartsMessage, unknownCount, piece);
                    var popup = _okayDialogFactory.Create(new IOkayDialog.InitializationData
                    {
                        Title = "Notification",
                        Content = message
                    });

                    popup.Closed += () =>
                    {
                        _urlOpener.OpenURL(response.CompleteUploadUrl);
                        tcs.TrySetResult();
                    };

                    break;
            }
        }
    }
}
