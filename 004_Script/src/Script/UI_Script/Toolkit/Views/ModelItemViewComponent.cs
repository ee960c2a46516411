/*
 * Base class for list items that show a thumbnail and a name. The constructor finds the image
 * button, thumbnail and name label under the given root, forwards clicks through
 * ImageButtonPressed and puts a tooltip on the name. Assigning Data stores the struct and redraws
 * through the overridable UpdateUI. Subclasses extend UpdateUI to fill their own elements after
 * calling the base. The thumbnail sets the background image, the button colour, and the loading
 * and no-thumbnail classes on the root.
 */
using System;
using Cysharp.Threading.Tasks;
using Script.Services;
using Script.UI_Script.Toolkit.Utility;
using UnityEngine;
using UnityEngine.UIElements;
using Zenject;

namespace Script.UI_Script.Toolkit.Views
{
    /// <summary>
    /// T is a struct, so Data hands out copies; changing a field of a copy redraws nothing, and
    /// only assigning Data updates the view.
    /// </summary>
    public abstract class ModelItemViewComponent<T> : IModelItemViewComponent<T>, IToolkitViewComponent, IDataViewComponent<T> where T : struct, IModelItemViewComponent<T>.IData
    {
        private const string k_ImageButtonName = "ImageButton";
        private const string k_ThumbnailImageName = "ThumbnailImage";
        private const string k_NameLabelName = "NameLabel";
        private const string k_LoadingSpinnerName = "LoadingSpinner";
        
        public const string LoadingClassName = "item--loading";
        public const string NoThumbnailClassName = "file-card--no-thumbnail";
        
        public VisualElement RootElement { get; }
        public Button ImageButton { get; }
        public VisualElement ThumbnailImage { get; }
        public Label NameLabel { get; }
        
        /// <summary>
        /// Kept so UpdateUI can replace the tooltip text when Data changes.
        /// </summary>
        private readonly TooltipManipulator _tooltipManipulator;

        public event System.Action ImageButtonPressed;
        
        private T _data; 
        public T Data
        {
            get { return _data; }
            set
            {
                _data = value;
                UpdateUI();
            }
        }

        protected virtual bool UseLoadingClass => true;

        public ModelItemViewComponent(VisualElement rootElement, T data, ITooltipService tooltipService)
        {
            RootElement = rootElement;
            ImageButton = rootElement.Q<Button>(k_ImageButtonName);
            ThumbnailImage = rootElement.Q<VisualElement>(k_ThumbnailImageName);
            NameLabel = rootElement.Q<Label>(k_NameLabelName);
            
            ImageButton.clicked += OnImageButtonPressed;

            // The tooltip starts with the constructor's name; UpdateUI overwrites it from _data.
            _tooltipManipulator = new TooltipManipulator(tooltipService, data.Name, KeyboardShortcutItemT.None);
            NameLabel.AddManipulator(_tooltipManipulator);
            
            _data = data;
        }

        private void OnImageButtonPressed()
        {
            ImageButtonPressed?.Invoke();
        }

        /// <summary>
        /// Marked [Inject], so when Zenject builds the object this runs after the constructor and
        /// draws the initial data. By then subclass constructors have already looked up their own
        /// elements.
        /// </summary>
        [Inject]
        protected virtual void UpdateUI()
        {
            NameLabel.text = _data.Name;
            _tooltipManipulator.TooltipText = _data.Name;

            // The != null check also rejects destroyed Unity objects. The button is filled with
            // the pixel at x 0, y height-1, the top-left pixel because Unity texture rows count
            // from the bottom; for a texture 256 pixels high that is GetPixel(0, 255).
            if (_data.Thumbnail is Texture2D thumbnail && thumbnail != null)
            {
                ThumbnailImage.style.backgroundImage = new StyleBackground(thumbnail);

                ImageButton.style.backgroundColor =
                    new StyleColor(thumbnail.GetPixel(0, _data.Thumbnail.height - 1));
            }
            else if (_data.Thumbnail is RenderTexture renderTexture)
            {
                // A render texture is wrapped through Background.FromRenderTexture, and the inline
                // button colour is cleared back to the stylesheet value.
                ThumbnailImage.style.backgroundImage = new StyleBackground(Background.FromRenderTexture(renderTexture));

                ImageButton.style.backgroundColor = new StyleColor(StyleKeyword.Null);
            }
            else
            {
                // A missing thumbnail, or a Texture of any other type, clears the inline image and
                // colour.
                ThumbnailImage.style.backgroundImage = new StyleBackground(StyleKeyword.Null);
                ImageButton.style.backgroundColor = new StyleColor(StyleKeyword.Null);
            }
            
            // Both classes follow Thumbnail == null, so a non-null thumbnail of another Texture
            // type clears them but shows no image.
            if(UseLoadingClass)
                RootElement.SetContainsClass(LoadingClassName, _data.Thumbnail == null);
                
            RootElement.SetContainsClass(NoThumbnailClassName, _data.Thumbnail == null);
        }
    }
}
