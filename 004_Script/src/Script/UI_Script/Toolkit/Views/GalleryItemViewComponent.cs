/*
 * Gallery card that adds a like count, a downloadable or view-only icon and a liked style to the
 * shared model item card. Like clicks are forwarded as an event; the card changes no state itself
 * and only reflects new data on the next UI update.
 */
using System;
using Script.Services;
using UnityEngine.UIElements;
using Zenject;

namespace Script.UI_Script.Toolkit.Views {
    public class GalleryItemViewComponent : ModelItemViewComponent<IGalleryItemViewComponent.InitializationData>,
        IGalleryItemViewComponent {
        private const string k_LikeButtonName = "LikeButton";
        private const string k_LikeButtonLabelName = "LikeButtonLabel";
        private const string k_DownloadableIconName = "IconDownload";
        private const string k_ViewOnlyIconName = "IconView";
        public const string LikeButtonLikedClass = "like-button--liked";
        public Button LikeButton { get; }
        public Label LikeButtonLabel { get; }
        public VisualElement DownloadableIcon { get; }
        public VisualElement ViewOnlyIcon { get; }
        public event Action LikeButtonPressed;

        public GalleryItemViewComponent(VisualElement rootElement, IGalleryItemViewComponent.InitializationData data,
            ITooltipService tooltipService)
            : base(rootElement, data, tooltipService) {
            // Lookups by name; the click handler is attached once here, so later UI updates do not
            // attach it again.
            LikeButton = rootElement.Q<Button>(k_LikeButtonName);
            LikeButtonLabel = rootElement.Q<Label>(k_LikeButtonLabelName);
            DownloadableIcon = rootElement.Q<VisualElement>(k_DownloadableIconName);
            ViewOnlyIcon = rootElement.Q<VisualElement>(k_ViewOnlyIconName);
            LikeButton.clicked += OnLikeButtonPressed;
        }

        protected override void UpdateUI() {
            base.UpdateUI();
            // For example, LikeCount 12 shows "12 Likes".
            LikeButtonLabel.text = $"{Data.LikeCount} Likes";
            // Exactly one of the two icons shows: Flex for the matching state, None for the other.
            DownloadableIcon.style.display = Data.IsDownloadable ? DisplayStyle.Flex : DisplayStyle.None;
            ViewOnlyIcon.style.display = Data.IsDownloadable ? DisplayStyle.None : DisplayStyle.Flex;
            // The liked class is added or removed on each update, so the style follows IsLikedByMe
            // both ways.
            if (Data.IsLikedByMe) {
                LikeButton.AddToClassList(LikeButtonLikedClass);
            }
            else {
                LikeButton.RemoveFromClassList(LikeButtonLikedClass);
            }
        }

        /// <summary>
        /// Only raises the event; the count and liked style change when new data reaches UpdateUI.
        /// </summary>
        private void OnLikeButtonPressed() {
            LikeButtonPressed?.Invoke();
        }

        public new class Factory :
            PlaceholderFactory<IGalleryItemViewComponent.InitializationData, GalleryItemViewComponent> { }
    }
}
