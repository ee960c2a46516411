/*
 * Specializes the generic paged model handler for gallery models. It fixes paging at 10 models per
 * page, with 3 initial and 3 additional pages, creates item controllers through a factory, and
 * keys models by ModelId. Every controller it creates shares one like-status updater, which
 * UpdateLikedStatus uses to refresh the liked state of all current controllers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Studio.NorveVik;
using Studio.NorveVik.Enums.Gallery;
using Studio.NorveVik.Models.Gallery;
using UnityEngine;
using Script.Services;
using Script.UI_Script.Toolkit.Views;
using UserModel = Studio.NorveVik.Models.Gallery.UserModel;

namespace Script.UI_Script.Toolkit.Controllers.HomeScreen
{
    public class PagedGalleryModelHandler : PagedModelHandler<UserModel, Views.IGalleryItemViewComponent, IGalleryItemController>
    {
        private readonly IGalleryItemController.Factory _galleryItemControllerFactory;
        private readonly GalleryModelLikeStatusUpdater _likeStatusUpdater;
        private readonly IWebCache<Texture2D> _textureCache;

        public PagedGalleryModelHandler(
            IPriviNexLoginService loginService,
            IPriviNexLoginDialogService loginDialogService,
            IGalleryItemController.Factory galleryItemControllerFactory,
            IGalleryAPI galleryAPI,
            IVirtualListViewComponent<Views.IGalleryItemViewComponent> listViewComponent,
            IWebCache<Texture2D> textureCache,
            Action<bool> changeLoadingStateAction,
            Action<UserModel> openDetailsAction,
            Action<int?> setTotalItemCountAction,
            Func<List<int>, int, UniTask<ModelResult<UserModel>>> getModelsFunc) : base(
            null,
            listViewComponent,
            changeLoadingStateAction,
            openDetailsAction,
            setTotalItemCountAction,
            getModelsFunc,
            null,
            pageSize: 10, initialPageCount: 3, additionalPageCount: 3)
        {
            _galleryItemControllerFactory = galleryItemControllerFactory;
            _likeStatusUpdater = new GalleryModelLikeStatusUpdater(loginService, loginDialogService, galleryAPI);
            // Set here rather than passed to the base constructor, because a constructor
            // initializer cannot refer to the instance method CreateController.
            CreateControllerFunc = CreateController;
            GetModelIdFunc = model => model.ModelId;
            _textureCache = textureCache;
        }

        private IGalleryItemController CreateController(UserModel model)
        {
            return _galleryItemControllerFactory.Create(model, _likeStatusUpdater, _textureCache);
        }

        public void UpdateLikedStatus()
        {
            // ToArray takes a snapshot of the current controllers, and the base handler's refresh
            // cancellation token is passed so that this source can stop the update.
            _likeStatusUpdater.UpdateModelsLikedStatus(ControllerByModelID.Values.ToArray(), RefreshGalleryCancellationToken.Token);
        }
    }
}
