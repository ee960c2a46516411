/*
 * Wraps a tutorial banner. It finds its dismiss button, launch button and image by name and
 * re-raises the buttons' clicks as events. It can also set the image or hide the banner.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;

namespace Script.UI_Script.Toolkit.Views.HomeScreen
{
    public class TutorialBannerViewComponent : ITutorialBannerViewComponent
    {
        private const string k_DismissButtonName = "DismissButton";
        private const string k_LaunchTutorialButtonName = "LaunchTutorialButton";
        private const string k_ImageName = "Image";
        
        public event Action LaunchTutorialButtonPressed;
        public event Action DismissButtonPressed;

        public VisualElement RootElement { get; }
        public Button DismissButton { get; }
        public Button LaunchTutorialButton { get; }
        public VisualElement Image { get; }

        public TutorialBannerViewComponent(VisualElement rootElement)
        {
            RootElement = rootElement;
            // Q returns null when no child has the name, and the click subscriptions below would
            // then throw.
            DismissButton = RootElement.Q<Button>(k_DismissButtonName);
            LaunchTutorialButton = RootElement.Q<Button>(k_LaunchTutorialButtonName);
            Image = RootElement.Q<VisualElement>(k_ImageName);

            DismissButton.clicked += OnPressDismissButton;
            LaunchTutorialButton.clicked += OnPressLaunchTutorialButton;
        }

        public void SetBannerImage(RenderTexture renderedImage)
        {
            // The cast gives the null branch a type the conditional can convert like the other
            // branch, so a null render texture clears the image.
            Image.style.backgroundImage = renderedImage != null ? Background.FromRenderTexture(renderedImage) : (Texture2D)null;
        }

        private void OnPressDismissButton()
        {
            DismissButtonPressed?.Invoke();
        }

        private void OnPressLaunchTutorialButton()
        {
            LaunchTutorialButtonPressed?.Invoke();
        }

        public void Dismiss()
        {
            // Only hides the banner; button handlers stay attached.
            RootElement.style.display = DisplayStyle.None;
        }
    }
}
