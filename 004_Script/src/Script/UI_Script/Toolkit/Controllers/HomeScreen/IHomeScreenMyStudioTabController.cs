/*
 * Declares two interfaces: the own-models tab listener, whose factory takes the home screen
 * controller, the shared parent view, the tab's own view and a texture cache; and the per-model
 * item controller, built from one UserModel and the cache.
 */
using Zenject;
using Studio.NorveVik.Models.Gallery;
using Script.UI_Script.Toolkit.Views;
using Script.Services;
using UnityEngine;
using Script.UI_Script.Toolkit.Views.HomeScreen;
using UserModel = Studio.NorveVik.Models.Gallery.UserModel;

namespace Script.UI_Script.Toolkit.Controllers.HomeScreen
{
    public interface IHomeScreenMyStudioTabController : ITabListener
    {
        public class Factory : PlaceholderFactory<IHomeScreenController, IHomeScreenMyStudioAndMyLikesTabViewComponent, IHomeScreenMyStudioTabViewComponent, IWebCache<Texture2D>, IHomeScreenMyStudioTabController>
        {
        }
    }

    public interface IMyStudioItemController : ISwappableController<Views.IMyStudioItemViewComponent>, IModelController, System.IDisposable
    {
        public class Factory : PlaceholderFactory<UserModel, IWebCache<Texture2D>, IMyStudioItemController>
        {
        }
    }
}
