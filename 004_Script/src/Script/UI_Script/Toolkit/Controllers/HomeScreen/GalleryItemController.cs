/*
 * Binds one gallery model to a recyclable item view. It pushes name, thumbnail, like count, liked
 * flag and downloadability into whichever view is attached, and turns the view's like and image
 * presses into a like toggle or an OpenDetailsRequested event. UpdateImage loads the thumbnail
 * through the texture cache and redraws. The like updater sets OverrideDisplayAsLiked to show the
 * new state at once, and later calls UpdateViewFromModelLikeStatus to fall back to the model's own
 * flag. One cancellation source, cancelled in Dispose, stops the thumbnail loads and like toggles
 * started here.
 */
using System;
using System.Threading;
using Studio.NorveVik;
using Studio.NorveVik.Models.Gallery;
using Cysharp.Threading.Tasks;
using JetBrains.Annotations;
using Script.DataModels;
using Script.Services;
using Script.UI_Script.Toolkit.Controllers.HomeScreen;
using Script.UI_Script.Toolkit.Utility;
using Script.UI_Script.Toolkit.Views;
using UnityEngine;

namespace Script.UI_Script.Toolkit.Controllers.HomeScreen
{
    public class GalleryItemController : IGalleryItemController
    {
        public IGalleryItemViewComponent ViewComponent
        {
            get => _viewComponent;
            // Swapping views moves both button subscriptions and clears the old view's Data, so a
            // view handed to another item shows nothing from this one. The new view is filled at
            // once from the current state. Assigning the same view again does nothing, and
            // assigning null only detaches.
            set
            {
                if (_viewComponent == value)
                    return;

                if (_viewComponent != null)
                {
                    _viewComponent.LikeButtonPressed -= HandleViewComponentLikeButtonPressed;
                    _viewComponent.ImageButtonPressed -= HandleViewComponentImageButtonPressed;
                    _viewComponent.Data = default;
                }

                _viewComponent = value;

                if (_viewComponent != null)
                {
                    _viewComponent.LikeButtonPressed += HandleViewComponentLikeButtonPressed;
                    _viewComponent.ImageButtonPressed += HandleViewComponentImageButtonPressed;
                    UpdateViewInternal();
                }
            }
        }

        [CanBeNull] private IGalleryItemViewComponent _viewComponent;

        public event Action OpenDetailsRequested;

        public UserModel ModelInfo { get; }

        /// <summary>
        /// When non-null, this value is shown as the liked flag instead of the model's own; null
        /// shows the model value. Setting an unchanged value skips the redraw.
        /// </summary>
        public bool? OverrideDisplayAsLiked
        {
            get => _overrideDisplayAsLiked;
            set
            {
                if (_overrideDisplayAsLiked == value)
                    return;

                _overrideDisplayAsLiked = value;
                UpdateViewInternal();
            }
        }

        private readonly IGalleryModelLikeStatusUpdater _likeStatusUpdater;

        /// <summary>
        /// Its token is linked into thumbnail loads and passed to like toggles, so that work ends
        /// with the controller.
        /// </summary>
        private readonly CancellationTokenSource _disposeCancellationTokenSource = new CancellationTokenSource();

        private readonly IWebCache<Texture2D> _textureCache;

        private readonly IPriviNexLoginDialogService _loginDialogService;

        private readonly IPriviNexLoginService _loginService;

        private readonly IGalleryAPI _galleryAPI;

        private bool? _overrideDisplayAsLiked;

        private Texture2D _thumbnail;
        
        public GalleryItemController(
            IPriviNexLoginDialogService loginDialogService, IPriviNexLoginService loginService,
            IGalleryAPI galleryAPI, UserModel modelInfo, IGalleryModelLikeStatusUpdater likeStatusUpdater,
            IWebCache<Texture2D> textureCache)
        {
            _likeStatusUpdater = likeStatusUpdater;
            _loginDialogService = loginDialogService;
            _galleryAPI = galleryAPI;
            _loginService = loginService;
            ModelInfo = modelInfo;
            _textureCache = textureCache;
        }
        
        public async UniTask UpdateImage(CancellationToken cancellationToken)
        {
            // The fetch is cancelled by either the caller's token or disposal of this controller.
            var combinedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(
                cancellationToken, _disposeCancellationTokenSource.Token);

            Texture2D texture;

            // The pattern match picks the FetchTextureForModel overload for UploadedModelAdapter;
            // both branches pass the same cache and token.
            if (ModelInfo is UploadedModelAdapter uploadedModel)
            {
                texture = await ImageUtility.FetchTextureForModel(_textureCache, uploadedModel, combinedTokenSource.Token);
            }
            else
            {
                texture = await ImageUtility.FetchTextureForModel(_textureCache, ModelInfo, combinedTokenSource.Token);
            }

            // Unity's bool conversion treats a null or destroyed texture as false, so a failed
            // load keeps the previous thumbnail and skips the redraw.
            if (!texture)
                return;

            _thumbnail = texture;

            UpdateViewInternal();
        }

        private void HandleViewComponentLikeButtonPressed()
        {
            // Not awaited: the updater sets the override on this controller, which it receives as
            // the item, and redraws it when the toggle ends.
            _likeStatusUpdater.ToggleModelLikeAsync(this, _disposeCancellationTokenSource.Token).Forget();
        }

        private void HandleViewComponentImageButtonPressed()
        {
            OpenDetailsRequested?.Invoke();
        }

        /// <summary>
        /// Drops any override so the liked flag comes from ModelInfo again.
        /// </summary>
        public void UpdateViewFromModel()
        {
            _overrideDisplayAsLiked = null;
            UpdateViewInternal();
        }

        public void UpdateViewFromModelLikeStatus()
        {
            UpdateViewFromModel();
        }

        /// <summary>
        /// Rebuilds the whole Data value on every call. With no view attached nothing is drawn, and
        /// the state is applied when a view is next attached. Uploaded models take their values
        /// from the adapter; other models use UserModel fields plus IsDownloadable.
        /// </summary>
        private void UpdateViewInternal()
        {
            if (_viewComponent == null)
                return;

            if (ModelInfo is UploadedModelAdapter uploadedModel)
            {
                _viewComponent.Data = new IGalleryItemViewComponent.InitializationData
                {
                    Name = uploadedModel.ModelName,
                    Thumbnail = _thumbnail,
                    LikeCount = uploadedModel.LikeCount,
                    IsLikedByMe = _overrideDisplayAsLiked ?? uploadedModel.IsModelLiked,
                    IsDownloadable = uploadedModel.IsDownloadable
                };
            }
            else
            {
                _viewComponent.Data = new IGalleryItemViewComponent.InitializationData
                {
                    Name = ModelInfo.ModelName,
                    LikeCount = ModelInfo.LikesCount,
                    Thumbnail = _thumbnail,
                    IsLikedByMe = _overrideDisplayAsLiked ?? ModelInfo.IsModelLiked,
                    IsDownloadable = IsDownloadable(ModelInfo)
                };
            }
        }

        /// <summary>
        /// Downloadable only when the model's flag is set and it is not the case that there is no
        /// moderation action while PreviousAccess is nonzero. Example: with IsDownloadable true,
        /// ModerationAction None and PreviousAccess 0 the result is true; the same with
        /// PreviousAccess 1 gives false.
        /// </summary>
        public static bool IsDownloadable(UserModel model)
        {
            var moderationActionMakesNotDownloadable =
                model.ModerationAction == ModerationAction.None
                && model.PreviousAccess != 0;
            
            return model.IsDownloadable && !moderationActionMakesNotDownloadable;     
        }

        public void Dispose()
        {
            // Cancelling signals every linked thumbnail load and every like toggle that holds this
            // source's token.
            _disposeCancellationTokenSource.Cancel();
            _disposeCancellationTokenSource.Dispose();
        }
    }
}
