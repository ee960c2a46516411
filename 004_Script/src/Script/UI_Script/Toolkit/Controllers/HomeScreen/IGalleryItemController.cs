/*
 * Declares a gallery item controller that combines like toggling, a swappable view and a model. It
 * is built per UserModel with a shared like-status updater and a texture cache.
 */
using Studio.NorveVik.Models.Gallery;
using UnityEngine;
using Script.Services;
using Script.UI_Script.Toolkit.Views;
using Zenject;

namespace Script.UI_Script.Toolkit.Controllers.HomeScreen
{
    public interface IGalleryItemController : ICanToggleLikeStatus, ISwappableController<IGalleryItemViewComponent>, IModelController, System.IDisposable
    {
        public class Factory : PlaceholderFactory<UserModel, IGalleryModelLikeStatusUpdater, IWebCache<Texture2D>, IGalleryItemController> {}
    }
}
