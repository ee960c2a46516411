/*
 * Shows an ImageSlideData's texture as an element's background, and marks the element as loading
 * while the texture is null.
 */
using Script.UI_Script.Toolkit.Utility;
using UnityEngine.UIElements;

namespace Script.UI_Script.Toolkit.Views.HomeScreen
{
    public class MainImageViewComponent : IDataViewComponent<ImageSlideData>
    {
        private readonly VisualElement _imageElement;

        private ImageSlideData _data;
        
        public ImageSlideData Data
        {
            get => _data;
            set
            {
                // Each assignment redraws immediately, with no check for unchanged data.
                _data = value;
                _imageElement.style.backgroundImage = new StyleBackground(_data.Texture);
                _imageElement.SetContainsClass("item--loading", _data.Texture == null);
            }
        }
        
        public MainImageViewComponent(VisualElement imageElement)
        {
            _imageElement = imageElement;
        }
    }
}
