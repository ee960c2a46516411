/*
 * Drives the model details tab. Given a gallery or uploaded model, it first fills the view with
 * the fields already in hand. It then fetches full details to add part, lot and color counts, the
 * image slide show and the rich description, loading every image and the creator avatar in the
 * background through the texture cache. Each load owns a fresh cancellation token source, so a
 * newer load or Deactivate makes older background work throw before it touches the view. Like
 * toggling goes through a GalleryModelLikeStatusUpdater that calls back into this class via
 * ICanToggleLikeStatus, and the import button downloads the model file into a per-model cache
 * folder before opening it.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using Script.PriviNex.Analytics;
using Script.DataModels;
using Script.Services;
using Script.StudioZenject.Signals;
using Script.Supports.StudioPath;
using Script.UI_Script.Toolkit.Views;
using Script.UI_Script.Toolkit.Views.HomeScreen;
using Studio.NorveVik;
using Studio.NorveVik.Models.Gallery;
using UnityEngine;
using Zenject;

namespace Script.UI_Script.Toolkit.Controllers.HomeScreen
{
    public class HomeScreenModelDetailsTabController : IHomeScreenModelDetailsTabController, ITabListener, ICanToggleLikeStatus
    {
        private const string k_ProfileURLBase = "profile.privinex.com";
        private const string k_LoadingTextTemplate = "Importing {0}...";
        private readonly SignalBus _signalBus;
        private readonly IGalleryAPI _galleryAPI;
        private readonly IPriviNexLoginService _loginService;
        private readonly IPriviNexLoginDialogService _loginDialogService;
        private readonly IStudioAnalyticsService _studioAnalyticsService;
        private readonly string _cacheDirectory;
        private readonly ILoadingOverlayView.Factory _loadingOverlayFactory;
        private readonly IHomeScreenController _homeScreenController;
        private readonly IHomeScreenModelDetailsTabViewComponent _viewComponent;
        private readonly IWebCache<Texture2D> _textureCache;
        /// <summary>
        /// When set, this is the liked state shown in the view in place of ModelInfo.IsModelLiked;
        /// null means the model's own state is shown.
        /// </summary>
        private bool? _overrideDisplayAsLiked;
        /// <summary>
        /// Belongs to the latest LoadModelDetailsAsync call, which cancels, disposes and replaces
        /// it; Deactivate also sets it to null. Its token also scopes like status requests.
        /// </summary>
        private System.Threading.CancellationTokenSource _currentLoadCancellationToken;
        public UserModel ModelInfo { get; private set; }
        private readonly GalleryModelLikeStatusUpdater _likeStatusUpdater;
        /// <summary>
        /// Holds only this controller; it is built once in the constructor and reused for every
        /// login-triggered like refresh.
        /// </summary>
        private readonly ICanToggleLikeStatus[] _updateLikeStatusArray;

        public bool? OverrideDisplayAsLiked
        {
            get => _overrideDisplayAsLiked;
            set
            {
                // Equal values return early, so the view is not rewritten when nothing changed.
                if (_overrideDisplayAsLiked == value)
                {
                    return;
                }

                _overrideDisplayAsLiked = value;
                UpdateViewFromOverriddenLikeStatus();
            }
        }

        public HomeScreenModelDetailsTabController(
            SignalBus signalBus,
            IGalleryAPI galleryAPI,
            IPriviNexLoginService loginService,
            IPriviNexLoginDialogService loginDialogService,
            IStudioAnalyticsService studioAnalyticsService,
            CachedGalleryDataDirectory cacheDirectory,
            ILoadingOverlayView.Factory loadingOverlayFactory,
            IHomeScreenController homeScreenController,
            IHomeScreenModelDetailsTabViewComponent viewComponent,
            IWebCache<Texture2D> textureCache
        )
        {
            _signalBus = signalBus;
            _galleryAPI = galleryAPI;
            _loginService = loginService;
            _loginDialogService = loginDialogService;
            _studioAnalyticsService = studioAnalyticsService;
            // Imported model files live in a model subfolder of the gallery cache, with one folder
            // per model id.
            _cacheDirectory = System.IO.Path.Combine(cacheDirectory.Path, "model");
            _loadingOverlayFactory = loadingOverlayFactory;
            _homeScreenController = homeScreenController;
            _viewComponent = viewComponent;
            _textureCache = textureCache;
            _updateLikeStatusArray = new ICanToggleLikeStatus[] { this };
            _likeStatusUpdater = new GalleryModelLikeStatusUpdater(loginService, loginDialogService, _galleryAPI);
            // View events are hooked for the controller's whole lifetime, unlike the login signal,
            // which is only subscribed between Activate and Deactivate.
            _viewComponent.LikeButtonPressed += HandleViewComponentLikeButtonPressed;
            _viewComponent.ImportButtonPressed += HandleViewComponentImportButtonPressed;
        }

        /// <summary>
        /// Shows a model in two phases: first from the given model's own data, then from the detail
        /// request. It cancels any previous load first. If a newer load starts while the request is
        /// pending, this call throws TaskCanceledException instead of writing stale data. A null
        /// detail response is logged and leaves the first-phase view in place.
        /// </summary>
        public async UniTask LoadModelDetailsAsync(
            UserModel model
        )
        {
            // ModelInfo is set before any await, so the like and import handlers act on the new
            // model at once.
            ModelInfo = model;
            _currentLoadCancellationToken?.Cancel();
            _currentLoadCancellationToken?.Dispose();
            // Background loads check this local source, so they still see their own cancellation
            // after the field points to a newer one.
            var cts = _currentLoadCancellationToken = new CancellationTokenSource();

            var initialViewData = new IHomeScreenModelDetailsTabViewComponent.InitializationData();
            var isMyCreation = false;

            int modelId;
            // Uploaded models carry their own creator, date and publish flag; other gallery models
            // have these derived below.
            if (model is UploadedModelAdapter uploadedModel)
            {
                initialViewData = new IHomeScreenModelDetailsTabViewComponent.InitializationData()
                {
                    ModelName = uploadedModel.ModelName,
                    ModelID = uploadedModel.ModelId,
                    Creator = new IHomeScreenView.AccountInfo()
                    {
                        Username = uploadedModel.Creator.Username,
                    },
                    ModifiedDate = uploadedModel.ModifiedDate,
                    ViewCount = uploadedModel.ViewCount,
                    DownloadCount = uploadedModel.DownloadCount,
                    LikeCount = model.LikesCount,
                    IsLikedByMe = model.IsModelLiked,
                    IsDownloadable = uploadedModel.IsDownloadable,
                    IsPublished = uploadedModel.IsPublished,
                };
                isMyCreation = IsModelOwnedByLoggedInUser(uploadedModel);
                modelId = uploadedModel.ModelId;
            }
            else
            {
                // Status 1 is treated as published. A published model shows its publish date when
                // one exists; otherwise the creation date is shown. Both are Unix milliseconds,
                // converted to UTC.
                var isPublished = model.ModelStatus == 1;
                long modifiedDate = model.CreationDate;
                if (isPublished)
                {
                    if (model.PublishDate != null)
                    {
                        modifiedDate = model.PublishDate.Value;
                    }
                }
                
                initialViewData = new IHomeScreenModelDetailsTabViewComponent.InitializationData()
                {
                    ModelName = model.ModelName,
                    ModelID = model.ModelId,
                    Creator = new IHomeScreenView.AccountInfo()
                    {
                        Username = model.UserBuilder.User.UserName,
                    },
                    ModifiedDate = DateTimeOffset.FromUnixTimeMilliseconds(modifiedDate).UtcDateTime,
                    ViewCount = model.ViewCount,
                    DownloadCount = model.DownloadCount,
                    LikeCount = model.LikesCount,
                    IsLikedByMe = model.IsModelLiked,
                    IsDownloadable = GalleryItemController.IsDownloadable(model),
                    IsPublished = isPublished,
                };
                isMyCreation = IsModelOwnedByLoggedInUser(model);
                modelId = model.ModelId;
            }

            _viewComponent.Data = initialViewData;
            // Emptying the slides and setting the current slide to -1 keeps the previous model's
            // images from showing while details load.
            _viewComponent.ModelImageSlideShow.Slides = Array.Empty<ImageSlideData>();
            _viewComponent.ModelImageSlideShow.CurrentSlide.Value = -1;
            _viewComponent.IsMyCreation = isMyCreation;
            
            string avatarUrl;
            if (model is UploadedModelAdapter uploadedModelAdapter)
            {
                avatarUrl = uploadedModelAdapter.Creator.AvatarUrl;
            }
            else
            {
                avatarUrl = "https://" + GetAvatarPath(model.UserBuilder.User);
            }
            // Not awaited: the avatar arrives independently of the detail request and patches only
            // the creator field.
            UpdateAvatarAsync(avatarUrl, cts).Forget();

            var modelDetail = await _galleryAPI.GetModelDetailAsync(modelId, true);
            if (cts.IsCancellationRequested)
            {
                throw new TaskCanceledException();
            }

            if (modelDetail == null)
            {
                Debug.LogError($"Failed to load model details for {modelId}.");
                return;
            }

            // The view data is read again rather than reusing the local copy, so an avatar applied
            // while the request was pending is not overwritten.
            initialViewData = _viewComponent.Data;
            initialViewData.PartCount = modelDetail.ItemsCount;
            initialViewData.LotCount = modelDetail.LotsCount;
            initialViewData.ColorCount = modelDetail.ColorsCount;
            // A null CustomParts makes the comparison false, so it shows as no custom parts.
            initialViewData.ContainsCustomParts = modelDetail.CustomParts?.Length > 0;
            _viewComponent.Data = initialViewData;
            // Slides are sized up front, and the current slide is 0 only when there is at least
            // one image. Each LoadImage fills its own index, so download order does not matter.
            _viewComponent.ModelImageSlideShow.Slides = new ImageSlideData[modelDetail.Images.Length];
            _viewComponent.ModelImageSlideShow.CurrentSlide.Value = modelDetail.Images.Length > 0 ? 0 : -1;
            for (int i = 0; i < modelDetail.Images.Length; i++)
            {
                var imageURL = "https:" + modelDetail.Images[i].Image.Url;
                LoadImage(imageURL, i, cts.Token).Forget();
            }
            
            _viewComponent.ModelDescription.Clear();
            for (int i = 0; i < modelDetail.UserModelContents.Length; i++)
            {
                var content = modelDetail.UserModelContents[i];
                // Type 1 is HTML-encoded text, 2 is an image and 3 is a video link; any other type
                // adds nothing.
                switch (content.ContentType)
                {
                    case 1:
                        var htmlText = System.Net.WebUtility.HtmlDecode(content.Description);
                        _viewComponent.ModelDescription.AddHTML(htmlText);
                        break;
                    case 2:
                        string imageUrl = "https:" + content.ContentImage.Url;
                        
                        // An empty image entry is added now to keep the description in order;
                        // LoadContentImage later replaces the entry at index i with the texture.
                        _viewComponent.ModelDescription.AddImage(null);
                        LoadContentImage(i, imageUrl, cts.Token).Forget();
                        
                        break;
                    case 3:
                        string url = content.VideoURL;
                        _viewComponent.ModelDescription.AddLink(url);
                        break;
                }
            }
        }

        /// <summary>
        /// Fills a description image placeholder once its texture is cached or downloaded, unless
        /// the load that started it has been cancelled.
        /// </summary>
        private async UniTask LoadContentImage(
            int index,
            string url,
            System.Threading.CancellationToken token
        )
        {
            var texture = await _textureCache.GetOrDownload(url);
            if (token.IsCancellationRequested)
            {
                throw new TaskCanceledException();
            }

            _viewComponent.ModelDescription.UpdateImage(index, texture);
        }

        /// <summary>
        /// Sets the creator avatar after download, checking the passed source after the await; a
        /// null texture leaves the view unchanged. The view data is read at completion, so counts
        /// set in the meantime are kept, and only the username is carried into the new AccountInfo.
        /// </summary>
        private async UniTask UpdateAvatarAsync(string avatarURL, CancellationTokenSource cts)
        {
            var avatarTexture = await _textureCache.GetOrDownload(avatarURL);
            if (cts.IsCancellationRequested)
            {
                throw new TaskCanceledException();
            }

            if (avatarTexture == null)
            {
                return;
            }

            var viewData = _viewComponent.Data;
            viewData.Creator = new IHomeScreenView.AccountInfo()
            {
                Username = viewData.Creator.Username,
                Avatar = avatarTexture,
            };

            _viewComponent.Data = viewData;
        }

        /// <summary>
        /// Maps the profile image id to a path without a scheme. 0 is the default face. -1 and -2
        /// are the user's id card as gif or jpg, with the profile revision as the query string, so
        /// a new revision yields a new URL. Any other id picks that face image; for example, id 7
        /// gives Images/Faces/7.gif under the profile host.
        /// </summary>
        private static string GetAvatarPath(Studio.NorveVik.Models.Gallery.User user)
        {
            switch (user.ProfileImageId)
            {
                case 0:
                    return $"{k_ProfileURLBase}/Images/Faces/head.gif";
                case -1:
                    return $"{k_ProfileURLBase}/Images/Idcards/{user.UserId}.gif?{user.ProfileRevision}";
                case -2:
                    return $"{k_ProfileURLBase}/Images/Idcards/{user.UserId}.jpg?{user.ProfileRevision}";
                default:
                    return $"{k_ProfileURLBase}/Images/Faces/{user.ProfileImageId}.gif";
            }
        }

        /// <summary>
        /// Downloads one slide texture and stores it at its index, unless cancelled.
        /// </summary>
        private async UniTask LoadImage(string url, int index, System.Threading.CancellationToken token)
        {
            var texture = await _textureCache.GetOrDownload(url);
            if (token.IsCancellationRequested)
            {
                throw new TaskCanceledException();
            }

            _viewComponent.ModelImageSlideShow.SetSlideData(index, new ImageSlideData()
            {
                Texture = texture,
            });
        }

        public void Activate()
        {
            _signalBus.Subscribe<LoginStateChangedSignal>(HandleLoginStateChanged);
        }

        /// <summary>
        /// Cancels in-flight background loads and drops the source; the next LoadModelDetailsAsync
        /// creates a new one.
        /// </summary>
        public void Deactivate()
        {
            _signalBus.Unsubscribe<LoginStateChangedSignal>(HandleLoginStateChanged);

            _currentLoadCancellationToken?.Cancel();
            _currentLoadCancellationToken?.Dispose();
            _currentLoadCancellationToken = null;
        }

        #region - ICanToggleLikeStatus Interface -
        /// <summary>
        /// Clears any override and shows the model's own like count and liked state; called through
        /// ICanToggleLikeStatus.
        /// </summary>
        public void UpdateViewFromModelLikeStatus()
        {
            _overrideDisplayAsLiked = null;
            var viewData = _viewComponent.Data;
            viewData.LikeCount = ModelInfo.LikesCount;
            viewData.IsLikedByMe = ModelInfo.IsModelLiked;
            _viewComponent.Data = viewData;
        }

        /// <summary>
        /// Shows the override when one is set, otherwise the model's own liked state; the like
        /// count is left as it is.
        /// </summary>
        public void UpdateViewFromOverriddenLikeStatus()
        {
            var viewData = _viewComponent.Data;
            viewData.IsLikedByMe = _overrideDisplayAsLiked ?? ModelInfo.IsModelLiked;
            _viewComponent.Data = viewData;
        }
        #endregion

        /// <summary>
        /// On login or logout, ownership is recomputed. A model that is neither the user's own nor
        /// published sends the home screen back to its last main tab; for example, logging out
        /// while viewing your own unpublished model does this. Otherwise the like state is reloaded
        /// for the new user.
        /// </summary>
        private void HandleLoginStateChanged(LoginStateChangedSignal evt)
        {
            bool shouldGoToHome;
            if (ModelInfo is UploadedModelAdapter uploadedModel) 
            {
                var isMyCreation = IsModelOwnedByLoggedInUser(uploadedModel);
                _viewComponent.IsMyCreation = isMyCreation;
                shouldGoToHome = !isMyCreation && !uploadedModel.IsPublished;
            }
            else
            {
                var isMyCreation = IsModelOwnedByLoggedInUser(ModelInfo);
                _viewComponent.IsMyCreation = isMyCreation;
                shouldGoToHome = !isMyCreation && ModelInfo.ModelStatus != 1;
            }

            if (shouldGoToHome)
            {
                _homeScreenController.GoToLastMainTab();
                return;
            }

            _likeStatusUpdater.UpdateModelsLikedStatus(_updateLikeStatusArray, _currentLoadCancellationToken.Token);  
        }
        
        private void HandleViewComponentLikeButtonPressed()
        {
            // The toggle runs in the background under the current load's token.
            _likeStatusUpdater.ToggleModelLikeAsync(this, _currentLoadCancellationToken.Token).Forget();
        }
        
        private void HandleViewComponentImportButtonPressed()
        {
            // The import runs only through the login dialog service's logged-in action, and it is
            // not awaited, so its result is dropped.
            _loginDialogService.DoLoggedInAction(() => ImportModel(ModelInfo).Forget());
        }
        
        /// <summary>
        /// Downloads the model file into the cache unless it is already there, then opens it as a
        /// modified document named after the model. Uploaded models go to the overload below. Any
        /// failure, including a failed download, is logged and returns false.
        /// </summary>
        private async UniTask<bool> ImportModel(UserModel model)
        {
            if (model is UploadedModelAdapter adapter)
            {
                return await ImportModel(adapter);
            }

            var modelId = model.ModelId;
            var temporaryModelFilePath = model.ModelName;
            // Characters that are invalid in file names become underscores, for example a/b
            // becomes a_b, so the name can serve as the default save path.
            temporaryModelFilePath = string.Join("_", temporaryModelFilePath.Split(System.IO.Path.GetInvalidFileNameChars()));
            try
            {
                // For model 42 this is <cache>/model/42/42.io. An existing file is reused without
                // downloading it or raising the download count.
                var pathToCachedIOFile = System.IO.Path.Combine(_cacheDirectory, modelId.ToString(), $"{modelId}.io");
                if (!System.IO.File.Exists(pathToCachedIOFile))
                {
                    var loadingOverlay = _loadingOverlayFactory.Create(string.Format(k_LoadingTextTemplate, model.ModelName));
                    try
                    {
                        if (!await _galleryAPI.DownloadIOFileAsync(modelId, pathToCachedIOFile))
                        {
                            throw new Exception($"Failed to import model: \nid:{model.ModelId} \nfilename: {model.ModelName}");   
                        }
                    }
                    finally
                    {
                        // The overlay closes whether the download succeeds, reports failure or
                        // throws.
                        loadingOverlay.Close();
                    }
                    // The local download count rises only when a file was actually fetched.
                    model.DownloadCount += 1;
                }

                _homeScreenController.OpenFile(
                    pathToCachedIOFile,
                    setToModified: true, 
                    defaultFilePath: temporaryModelFilePath
                );

                _studioAnalyticsService.ReportFeatureUsage("InAppGallery", IsModelOwnedByLoggedInUser(model) ? "Import_Mine" : "Import");
                return true;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return false;
            }
        }
        
        /// <summary>
        /// Same flow as the UserModel overload, with the id, name and ownership taken from the
        /// uploaded model's own fields.
        /// </summary>
        private async UniTask<bool> ImportModel(UploadedModelAdapter model)
        {
            var modelId = model.ModelId;
            var temporaryModelFilePath = model.ModelName;
            temporaryModelFilePath = string.Join("_", temporaryModelFilePath.Split(System.IO.Path.GetInvalidFileNameChars()));
            try
            {
                var pathToCachedIOFile = System.IO.Path.Combine(_cacheDirectory, modelId.ToString(), $"{modelId}.io");
                if (!System.IO.File.Exists(pathToCachedIOFile))
                {
                    var loadingOverlay = _loadingOverlayFactory.Create(string.Format(k_LoadingTextTemplate, model.ModelName));
                    try
                    {
                        if (!await _galleryAPI.DownloadIOFileAsync(modelId, pathToCachedIOFile))
                        {
                            throw new Exception($"Failed to import model: \nid:{model.ModelId} \nfilename: {model.ModelName}");   
                        }
                    }
                    finally
                    {
                        loadingOverlay.Close();
                    }
                    model.DownloadCount += 1;
                }

                _homeScreenController.OpenFile(
                    pathToCachedIOFile,
                    setToModified: true, 
                    defaultFilePath: temporaryModelFilePath
                );

                _studioAnalyticsService.ReportFeatureUsage("InAppGallery", IsModelOwnedByLoggedInUser(model) ? "Import_Mine" : "Import");
                return true;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return false;
            }
        }

        /// <summary>
        /// False when no one is logged in or any link from model to user is null, since the lifted
        /// comparison of null with a number is false.
        /// </summary>
        private bool IsModelOwnedByLoggedInUser(UserModel model)
        {
            return _loginService.LoggedInUser != null &&
                   model?.UserBuilder?.User?.UserId == _loginService.LoggedInUser.UserNumber;
        }
        
        /// <summary>
        /// Same rule as above, but ownership is read from the uploaded model's creator.
        /// </summary>
        private bool IsModelOwnedByLoggedInUser(UploadedModelAdapter model)
        {
            return _loginService.LoggedInUser != null &&
                   model?.Creator?.UserId == _loginService.LoggedInUser.UserNumber;
        }
    }
}
