/*
 * Drives one featured home-screen item. It fetches either an image through the texture cache or a
 * video, which is downloaded to a temporary cache file and played into a render texture. It then
 * pushes the label, the button text and the resulting thumbnail into whichever view component is
 * attached. The view can be attached before or after loading finishes, because both the
 * ViewComponent setter and each load path call UpdateView, and UpdateView does nothing while no
 * view is set. Pressing the item's image opens a link and, depending on the display mode, records
 * a dismissal or a survey date and raises Dismissed.
 */
using Cysharp.Threading.Tasks;
using Script.Preference;
using Script.Services;
using Script.Services.FeaturedItems;
using Script.Services.VideoPlayback;
using Script.Supports.StudioPath;
using Script.UI_Script.Toolkit.Views;
using Studio.NorveVik;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using Zenject;

namespace Script.UI_Script.Toolkit.Controllers.HomeScreen
{
    public class FeaturedItemController : IFeaturedItemController, IDisposable
    {
        public event Action Dismissed;
        public FeaturedItem ItemInfo { get; }

        public IFeaturedItemViewComponent ViewComponent
        {
            get => _viewComponent;
            // Assigning the same view again does nothing. Otherwise the old view is unsubscribed
            // and its Data is reset before the new view is subscribed and filled, so a detached
            // view neither calls this controller's handler nor keeps showing this item.
            set
            {
                if (_viewComponent == value) return;

                if (_viewComponent != null)
                {
                    _viewComponent.ImageButtonPressed -= HandleViewComponentImageButtonPressed;
                    _viewComponent.Data = default;
                }

                _viewComponent = value;

                if (_viewComponent != null)
                {
                    _viewComponent.ImageButtonPressed += HandleViewComponentImageButtonPressed;
                    UpdateView();
                }
            }
        }

        private IFeaturedItemViewComponent _viewComponent;

        private readonly IWebCache<Texture2D> _textureCache;
        private readonly IDismissedFeaturedItemPreferences _dismissedFeaturedItemPreferences;
        private readonly NPSSurveyConfig _npsSurveyConfig;

        private readonly IPlayingVideoFactory<RenderTexture> _videoToRenderTextureFactory;
        private IPlayingVideo<RenderTexture> _playingVideo;

        private readonly TemporaryCacheDirectory _temporaryCacheDirectory;

        private Texture _thumbnail;

        /// <summary>
        /// This is the injection entry point. It reads the survey config from Preferences and
        /// forwards to the public constructor, which can also be called directly with a config.
        /// </summary>
        [Inject]
        private FeaturedItemController(
            FeaturedItem itemInfo,
            IWebCache<Texture2D> textureCache,
            IDismissedFeaturedItemPreferences dismissedFeaturedItemPreferences,
            IPlayingVideoFactory<RenderTexture> videoToRenderTextureFactory,
            TemporaryCacheDirectory temporaryCacheDirectory,
            Preferences preferences
        ) : this(
            itemInfo,
            textureCache,
            dismissedFeaturedItemPreferences,
            videoToRenderTextureFactory,
            temporaryCacheDirectory,
            preferences.NPSConfig)
        {
        }

        public FeaturedItemController(FeaturedItem itemInfo,
            IWebCache<Texture2D> textureCache,
            IDismissedFeaturedItemPreferences dismissedFeaturedItemPreferences,
            IPlayingVideoFactory<RenderTexture> videoToRenderTextureFactory,
            TemporaryCacheDirectory temporaryCacheDirectory, NPSSurveyConfig npsSurveyConfig)
        {
            ItemInfo = itemInfo;
            _textureCache = textureCache;
            _dismissedFeaturedItemPreferences = dismissedFeaturedItemPreferences;

            _videoToRenderTextureFactory = videoToRenderTextureFactory;

            _temporaryCacheDirectory = temporaryCacheDirectory;
            _npsSurveyConfig = npsSurveyConfig;
        }

        /// <summary>
        /// An image URL takes precedence: a video is loaded only when ImageUrl is null or empty.
        /// When both are empty nothing is loaded and the thumbnail stays null.
        /// </summary>
        public async UniTask UpdateImageOrVideo(CancellationToken token)
        {
            if (!string.IsNullOrEmpty(ItemInfo.ImageUrl))
            {
                await UpdateImage(token);
            }
            else if (!string.IsNullOrEmpty(ItemInfo.VideoUrl))
            {
                await UpdateVideo(token);
            }
        }

        private async UniTask UpdateImage(CancellationToken token)
        {
            var texture = await _textureCache.GetOrDownload(ItemInfo.ImageUrl);

            // The cache call takes no token, so cancellation is checked only after the download
            // completes. A cancelled load throws instead of touching the view.
            if (token.IsCancellationRequested)
            {
                throw new TaskCanceledException();
            }

            // This uses Unity object truthiness, so a null or destroyed texture leaves the current
            // thumbnail unchanged.
            if (!texture)
            {
                return;
            }

            _thumbnail = texture;
            UpdateView();
        }

        private async UniTask UpdateVideo(CancellationToken token)
        {
            // Playback settings need a positive size. For example, a width of 0 logs an error and
            // nothing is downloaded.
            if (ItemInfo.VideoWidth <= 0 || ItemInfo.VideoHeight <= 0)
            {
                Debug.LogError("Video dimensions must be known before playing the video.");
                return;
            }

            var request = WebRequest.GetRequest(ItemInfo.VideoUrl);
            // The local file is named after the last URL segment, so a URL ending in clip.mp4 is
            // saved as clip.mp4 in the temporary cache directory. Items whose URLs end in the same
            // file name share one path.
            string filePath = Path.Combine(_temporaryCacheDirectory.Path, Path.GetFileName(ItemInfo.VideoUrl));

            WebResponse response;
            try
            {
                response = await request.SendRequestForFileAsync(filePath);

                if (!response.HadSuccessCode)
                {
                    Debug.LogError(
                        $"Failed video download: {request.RequestUri}\nServer Response:{response.ResponseMessage}");
                    return;
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return;
            }

            // The local path is turned into a file URI because the video factory is given a URL.
            string videoUrl = new Uri(filePath).AbsoluteUri;
            _playingVideo = _videoToRenderTextureFactory.CreateFromURL(
                videoUrl,
                new VideoPlaybackSettings
                {
                    IsLooping = true,
                    PlayOnAwake = true,
                    Width = ItemInfo.VideoWidth,
                    Height = ItemInfo.VideoHeight,
                });

            await _playingVideo.WaitUntilReady();

            // If cancellation happens while the video prepares, this throws. The video stays
            // assigned to _playingVideo, so Dispose still releases it.
            token.ThrowIfCancellationRequested();
            _thumbnail = _playingVideo.Output;
            UpdateView();
        }

        private void HandleViewComponentImageButtonPressed()
        {
            // Default only opens LinkUrl. Once also stores the item name as dismissed and raises
            // Dismissed. NPS opens the survey URL instead of LinkUrl, updates the survey date and
            // raises Dismissed. Any other mode throws.
            switch (ItemInfo.DisplayMode)
            {
                case FeaturedItemDisplayMode.Default:
                    Application.OpenURL(ItemInfo.LinkUrl);
                    break;
                case FeaturedItemDisplayMode.Once:
                    Application.OpenURL(ItemInfo.LinkUrl);
                    _dismissedFeaturedItemPreferences.Dismiss(ItemInfo.Name);
                    Dismissed?.Invoke();
                    break;
                case FeaturedItemDisplayMode.NPS:
                    Application.OpenURL(NorveVikClient.GetNPSSurveyURL());
                    _npsSurveyConfig.UpdateSurveyingDateTime();
                    Dismissed?.Invoke();
                    break;
                default: throw new ArgumentOutOfRangeException();
            }
        }

        private void UpdateView()
        {
            if (_viewComponent == null) return;

            // The data is rebuilt whole on every call, so Thumbnail is null until an image or
            // video has loaded.
            _viewComponent.Data = new IFeaturedItemViewComponent.InitializationData
            {
                Name = ItemInfo.LabelText,
                Thumbnail = _thumbnail,
                ButtonText = ItemInfo.ButtonText,
            };
        }

        public void Dispose()
        {
            _playingVideo?.Dispose();
        }
    }
}
