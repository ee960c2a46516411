/*
 * Backs one entry in the own-models list. It stores a model, fetches its thumbnail through
 * ImageUtility and the texture cache, and rebuilds display data from the model each time a view is
 * attached or the image arrives. The view's image button raises OpenDetailsRequested.
 */
using System;
using System.Threading;
using Studio.NorveVik.Models.Gallery;
using Cysharp.Threading.Tasks;
using UnityEngine;
using Script.Services;
using Script.UI_Script.Toolkit.Views;
using Script.UI_Script.Toolkit.Utility;

namespace Script.UI_Script.Toolkit.Controllers.HomeScreen
{
    public class MyStudioItemController : IMyStudioItemController
    {
        private Views.IMyStudioItemViewComponent? _viewComponent;
        private readonly IWebCache<Texture2D> _textureCache;
        private Texture2D? _thumbnail;

        public event Action? OpenDetailsRequested;

        public Views.IMyStudioItemViewComponent? ViewComponent
        {
            get => _viewComponent;
            set
            {
                // Reassigning the same view does nothing; an old view is unhooked and emptied
                // before a new one is hooked up and filled.
                if (_viewComponent == value)
                {
                    return;
                }

                if (_viewComponent != null)
                {
                    _viewComponent.ImageButtonPressed -= HandleViewComponentImageButtonPressed;
                    _viewComponent.Data = new();
                }

                _viewComponent = value;

                if (_viewComponent != null)
                {
                    _viewComponent.ImageButtonPressed += HandleViewComponentImageButtonPressed;
                    UpdateViewInternal();
                }
            }
        }

        public UserModel ModelInfo { get; }

        public MyStudioItemController(UserModel modelInfo, IWebCache<Texture2D> textureCache)
        {
            ModelInfo = modelInfo;
            _textureCache = textureCache;
        }

        public async UniTask UpdateImage(CancellationToken cancellationToken)
        {
            var texture = await ImageUtility.FetchTextureForModel(_textureCache, ModelInfo, cancellationToken);

            // Unity's object-to-bool check treats null and destroyed textures alike; either case
            // keeps the previous thumbnail.
            if (!texture)
            {
                return;
            }

            _thumbnail = texture;

            UpdateViewInternal();
        }

        private void HandleViewComponentImageButtonPressed()
        {
            OpenDetailsRequested?.Invoke();
        }

        private void UpdateViewInternal()
        {
            if (_viewComponent == null)
            {
                return;
            }

            // The shown date is the creation date, replaced by PublishDate only when ModelStatus
            // is 1 and PublishDate has a value.
            var isPublished = ModelInfo.ModelStatus == 1;
            long modifiedDate = ModelInfo.CreationDate;

            if (isPublished)
            {
                var publishDate = ModelInfo.PublishDate;

                if (publishDate.HasValue)
                {
                    modifiedDate = publishDate.Value;
                }
            }

            // Both dates are Unix milliseconds converted to a UTC DateTime here; for example, 1500
            // becomes 1.5 seconds past the Unix epoch.
            _viewComponent.Data = new IMyStudioItemViewComponent.InitializationData
            {
                Name = ModelInfo.ModelName,
                Thumbnail = _thumbnail,
                IsPublished = isPublished,
                ModifiedDate = DateTimeOffset.FromUnixTimeMilliseconds(modifiedDate).UtcDateTime
            };
        }

        public void Dispose()
        {
        }
    }
}
