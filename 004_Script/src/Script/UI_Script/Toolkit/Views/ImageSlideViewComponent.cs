/*
 * Shows one image slide backed by a radio button. Setting Data paints the image, tints the button
 * from the texture and marks the slide as loading while there is no texture. IsCurrent mirrors the
 * button's checked state, and clicks are forwarded as Clicked.
 */
using System;
using Script.UI_Script.Toolkit.Utility;
using UnityEngine;
using UnityEngine.UIElements;
using Zenject;

namespace Script.UI_Script.Toolkit.Views
{
    public struct ImageSlideData : IEquatable<ImageSlideData>
    {
        public Texture2D Texture { get; set; }

        public bool Equals(ImageSlideData other)
        {
            return Equals(Texture, other.Texture);
        }

        public override bool Equals(object obj)
        {
            return obj is ImageSlideData data && Equals(data);
        }

        public override int GetHashCode()
        {
            // A null texture hashes to 0, which agrees with Equals, since that treats two null
            // textures as equal.
            return Texture != null ? Texture.GetHashCode() : 0;
        }
    }

    public class ImageSlideViewComponent : IToolkitViewComponent, IImageSlideViewComponent
    {
        public const string LoadingClassName = "item--loading";

        private ImageSlideData _data;
        
        [VisualElementReference]
        public RadioButton RadioButton { get; private set; }
        
        [VisualElementReference]
        public VisualElement ImageElement { get; private set; }

        public VisualElement RootElement { get; }

        public ImageSlideData Data
        {
            get => _data;
            set
            {
                _data = value;
                ImageElement.style.backgroundImage = new StyleBackground(_data.Texture);
                // Unity texture rows start at the bottom, so column 0, row height - 1 is the
                // top-left pixel, and GetPixel needs a readable texture. With a null texture,
                // StyleKeyword.Null clears the color.
                RadioButton.style.backgroundColor = _data.Texture != null ? new StyleColor(_data.Texture.GetPixel(0, _data.Texture.height - 1)) : new StyleColor(StyleKeyword.Null);
                // Passes whether the texture is null as the loading-class flag, so a slide stays
                // loading until Data is set with a texture.
                RootElement.SetContainsClass(LoadingClassName, _data.Texture == null);
            }
        }

        public bool IsCurrent
        {
            get => RadioButton.value;
            set => RadioButton.value = value;
        }
        
        public event Action Clicked;

        public ImageSlideViewComponent(VisualElement rootElement, ImageSlideData data)
        {
            RootElement = rootElement;
            // References must be resolved before Data is assigned, because the setter writes to
            // ImageElement and RadioButton.
            VisualElementUtility.GetVisualElementReferences(this, rootElement);
            Data = data;
            
            RadioButton.RegisterCallback<ClickEvent>(HandleRadioButtonClicked);
        }

        private void HandleRadioButtonClicked(ClickEvent evt)
        {
            Clicked?.Invoke();
        }

        public class Factory : PlaceholderFactory<ImageSlideData, ImageSlideViewComponent>
        {
            
        }
    }
}
