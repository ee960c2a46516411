/*
 * Shows the building instructions for an imported set. Construction at once starts a background
 * load that clears the view's list, fetches the instruction files for SetNumber and adds one slide
 * per file. Each slide's cover image loads separately, and clicking the slide opens the file URL.
 * Closing the view cancels the shared token and clears the texture cache made for this controller,
 * so cover loads still pending throw instead of updating slides.
 */
using Cysharp.Threading.Tasks;
using Infohazard.Core;
using Script.Services;
using Script.Services.LEGOSetImport;
using Script.UI_Script.Toolkit.Views;
using Script.UI_Script.Toolkit.Views.LEGOSetImporter;
using Studio.LEGOAPI.Models;
using System;
using System.Threading;
using UnityEngine;

namespace Script.UI_Script.Toolkit.Controllers.LEGOSetImporter
{
    public class LEGOSetImportSuccessController : ILEGOSetImportSuccessController
    {
        private readonly ILEGOSetImportSuccessView _view;
        private readonly CancellationTokenSource _cancellationTokenSource;

        private readonly ILEGOSetInfoService _setInfoService;
        private readonly IURLOpener _urlOpener;

        private readonly IWebCache<Texture2D> _textureCache;

        /// <summary>
        /// Number of the imported set
        /// </summary>
        public string SetNumber { get; }

        public LEGOSetImportSuccessController(string setNumber, ILEGOSetImportSuccessView view,
            ILEGOSetInfoService setInfoService, IURLOpener urlOpener,
            IWebCache<Texture2D>.Factory textureCacheFactory)
        {
            SetNumber = setNumber;
            _view = view;
            _setInfoService = setInfoService;
            _urlOpener = urlOpener;

            // The cache comes from the factory when this controller is built, and it is the one
            // cleared when the view closes.
            _textureCache = textureCacheFactory.Create();

            _cancellationTokenSource = new CancellationTokenSource();
            _view.Closed += HandleViewClosed;

            // Forget starts the load without awaiting it, so the constructor returns before any
            // instructions arrive and exceptions are not propagated to its caller.
            UpdateInstructionLinksAsync(_cancellationTokenSource.Token).Forget();
        }

        private async UniTaskVoid UpdateInstructionLinksAsync(CancellationToken token)
        {
            _view.InstructionLinkList.ClearItems();
            _view.IsLoading = true;

            try
            {
                var instructions = await _setInfoService.GetBuildingInstructionsAsync(SetNumber, token);

                _view.IsLoading = false;
                // A null result leaves the list empty with loading already switched off.
                if (instructions == null)
                    return;

                foreach (var file in instructions)
                {
                    var viewComponent = _view.InstructionLinkList.CreateItem(new ImageSlideData());
                    LoadInstructionImageAsync(viewComponent, file.CoverUrl, token).Forget();
                    // Each handler captures the file from its own loop pass, so a click opens that
                    // file's URL. IsCurrent is set to false before the URL is opened.
                    viewComponent.Clicked += () =>
                    {
                        viewComponent.IsCurrent = false;
                        _urlOpener.OpenURL(file.FileUrl);
                    };
                }
            }
            finally
            {
                // This also runs on errors and cancellation, so the loading flag is always cleared
                // when the method ends.
                _view.IsLoading = false;
            }
        }

        private async UniTaskVoid LoadInstructionImageAsync(IImageSlideViewComponent viewComponent, string imageUrl,
            CancellationToken cancellationToken)
        {
            var texture = await _textureCache.GetOrDownload(imageUrl);
            // The download itself ignores the token, and this check afterwards keeps a closed
            // view's slide from being assigned a texture.
            cancellationToken.ThrowIfCancellationRequested();
            viewComponent.Data = new ImageSlideData { Texture = texture };
        }

        private void HandleViewClosed()
        {
            _cancellationTokenSource.Cancel();
            _textureCache.ClearCache();
        }
    }
}
