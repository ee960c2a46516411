/*
 * Backs one entry of a set list whose views can be swapped in and out; the controller keeps the
 * display data itself and pushes it to whichever view is attached. UpdateInfo first computes the
 * part count through the set info service and shows it, then UpdateImage fetches the main image
 * through the web cache and shows that. Pressing the view's image raises OpenDetailsRequested.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using UnityEngine;
using Script.Services;
using Script.Services.LEGOSetImport;
using Script.UI_Script.Toolkit.Views;
using Zenject;

namespace Script.UI_Script.Toolkit.Controllers.HomeScreen
{
    public interface ILEGOSetItemController : ISwappableController<ILEGOSetItemViewComponent>, IModelController, IDisposable
    {
        public LEGOSetInfo  SetInfo { get; }
        public UniTask UpdateInfo(System.Threading.CancellationToken cancellationToken);

        public class Factory : PlaceholderFactory<LEGOSetInfo, IWebCache<Texture2D>, ILEGOSetItemController> {}
    }

    public class LEGOSetItemController : ILEGOSetItemController
    {
        private readonly IWebCache<Texture2D> _webCache;
        private readonly ILEGOSetInfoService _infoService;
        private ILEGOSetItemViewComponent? _viewComponent;
        /// <summary>
        /// Display data is kept independently of any view, so a view attached later shows the
        /// latest name, count and thumbnail.
        /// </summary>
        private ILEGOSetItemViewComponent.InitializationData _cachedData;

        public LEGOSetInfo SetInfo { get; }

        public ILEGOSetItemViewComponent? ViewComponent
        {
            get => _viewComponent;
            set
            {
                if (_viewComponent == value)
                {
                    return;
                }

                // A detached view is unhooked and emptied, so if it is reused for another entry it
                // does not keep showing this set.
                if (_viewComponent != null)
                {
                    _viewComponent.ImageButtonPressed -= HandleViewComponentImageButtonPressed;
                    _viewComponent.Data = new();
                }

                _viewComponent = value;

                if (_viewComponent != null)
                {
                    _viewComponent.ImageButtonPressed += HandleViewComponentImageButtonPressed;
                    UpdateView();
                }
            }
        }

        public event Action? OpenDetailsRequested;

        public LEGOSetItemController(LEGOSetInfo setInfo, IWebCache<Texture2D> webCache, ILEGOSetInfoService infoService)
        {
            SetInfo = setInfo;
            _webCache = webCache;
            _infoService = infoService;
            // PartCount stays -1 until UpdateInfo replaces it.
            _cachedData = new ILEGOSetItemViewComponent.InitializationData
            {
                Name = setInfo.SetName,
                PartCount = -1,
                Thumbnail = null
            };
        }

        private void HandleViewComponentImageButtonPressed()
        {
            OpenDetailsRequested?.Invoke();
        }

        public async UniTask UpdateInfo(CancellationToken cancellationToken)
        {
            // Counts the set's subset with minifig handling set to PartOut.
            var partCount = _infoService.GetPartCountForSubset(SetInfo.SubsetInfo, new LEGOSetPartOutOptions
            {
                MinifigHandling = LEGOSetPartOutHandling.PartOut
            });

            // Rebuilding the data clears Thumbnail, so the count shows without an image until
            // UpdateImage finishes.
            _cachedData = new ILEGOSetItemViewComponent.InitializationData
            {
                Name = SetInfo.SetName,
                PartCount = partCount,
                Thumbnail = null
            };

            UpdateView();

            await UpdateImage(cancellationToken);
        }

        public async UniTask UpdateImage(CancellationToken cancellationToken)
        {
            // Without a main image URL, the thumbnail is cleared and nothing is downloaded.
            if (string.IsNullOrEmpty(SetInfo.MainImageURL))
            {
                _cachedData.Thumbnail = null;
                UpdateView();
                return;
            }

            var texture = await _webCache.GetOrDownload(SetInfo.MainImageURL);
            // The token is checked only after the download returns. A cancelled call drops the
            // texture and throws TaskCanceledException instead of updating the view.
            if (cancellationToken.IsCancellationRequested)
            {
                throw new TaskCanceledException();
            }

            _cachedData.Thumbnail = texture;
            UpdateView();
        }

        private void UpdateView()
        {
            // With no view attached, the data stays cached and is pushed when the ViewComponent
            // setter receives a view.
            if (_viewComponent == null)
            {
                return;
            }

            _viewComponent.Data = _cachedData;
        }

        public void Dispose()
        {
        }
    }
}
