/*
 * Shows the tutorial banner only while the snail tutorial is not completed and the banner
 * preference is on; otherwise it dismisses the view. Activate creates a looping video rendered to
 * a texture for the banner and subscribes to its buttons. Deactivate undoes this once per
 * activation. Dismissing turns the preference off, and launching raises LaunchTutorial.
 */
using System;
using Script.Preference;
using Script.Services.VideoPlayback;
using Script.UI_Script.Toolkit.Views.HomeScreen;
using UnityEngine;

 namespace Script.UI_Script.Toolkit.Controllers.HomeScreen
{
	public class TutorialBannerController : ITutorialBannerController
	{
		public event Action LaunchTutorial;

		private readonly ITutorialBannerViewComponent _tutorialBannerViewComponent;
		private readonly ITutorialState _tutorialState;
		private readonly ITutorialBannerPreferences _tutorialBannerPreferences;
		private readonly ITutorialBannerController.InitializationData _initData;
		private readonly IPlayingVideoFactory<RenderTexture> _videoToRenderTextureFactory;

		private IPlayingVideo<RenderTexture> _bannerVideo;

		private bool _isInitialized;

		/// <summary>
		/// Both values are read at each use, so Activate sees the current tutorial and preference
		/// state.
		/// </summary>
		private bool ShowBanner => !_tutorialState.CompletedSnailTutorial.Value && _tutorialBannerPreferences.ShowBanner.Value;

		public TutorialBannerController(
			ITutorialBannerViewComponent tutorialBannerViewComponent,
			ITutorialState tutorialState,
			ITutorialBannerPreferences tutorialBannerPreferences,
			ITutorialBannerController.InitializationData initData,
			IPlayingVideoFactory<RenderTexture> videoToRenderTextureFactory)
		{
			_tutorialBannerViewComponent = tutorialBannerViewComponent;
			_tutorialState = tutorialState;
			_tutorialBannerPreferences = tutorialBannerPreferences;
			_videoToRenderTextureFactory = videoToRenderTextureFactory;
			_initData = initData;
		}

		public void Activate()
		{
			if (!ShowBanner)
			{
				_tutorialBannerViewComponent.Dismiss();
				return;
			}

			// Set before setup, so Deactivate knows there is a video and subscriptions to release.
			_isInitialized = true;

			InitializeBannerImages();
			SubscribeToEvents();
		}

		public void Deactivate()
		{
			if (!_isInitialized)
			{
				return;
			}

			// Cleared first, so the second of two calls, such as dismiss followed by screen exit,
			// returns early.
			_isInitialized = false;

			UnsubscribeFromEvents();
			_bannerVideo.Dispose();
			// The view drops the video output after the video is disposed.
			_tutorialBannerViewComponent.SetBannerImage(null);
		}

		private void SubscribeToEvents()
		{
			_tutorialBannerViewComponent.LaunchTutorialButtonPressed += OnStartTutorialButtonPressed;
			_tutorialBannerViewComponent.DismissButtonPressed += OnDismissedButtonPressed;
		}

		private void UnsubscribeFromEvents()
		{
			_tutorialBannerViewComponent.DismissButtonPressed -= OnDismissedButtonPressed;
			_tutorialBannerViewComponent.LaunchTutorialButtonPressed -= OnStartTutorialButtonPressed;
		}

		private void OnDismissedButtonPressed()
		{
			// The preference is written first, so later Activate calls dismiss immediately.
			_tutorialBannerPreferences.ShowBanner.Value = false;
			Deactivate();
			_tutorialBannerViewComponent.Dismiss();
		}

		private void OnStartTutorialButtonPressed()
		{
			LaunchTutorial?.Invoke();
		}

		/// <summary>
		/// The render size is taken from the clip, and playback loops and starts on creation.
		/// </summary>
		private void InitializeBannerImages()
		{
			_bannerVideo = _videoToRenderTextureFactory.CreateFromClip(
				_initData.VideoClip,
				new VideoPlaybackSettings
				{
					Width = (int)_initData.VideoClip.width,
					Height = (int)_initData.VideoClip.height,
					IsLooping = true,
					PlayOnAwake = true,
				});

			_tutorialBannerViewComponent.SetBannerImage(_bannerVideo.Output);
		}
	}
}
