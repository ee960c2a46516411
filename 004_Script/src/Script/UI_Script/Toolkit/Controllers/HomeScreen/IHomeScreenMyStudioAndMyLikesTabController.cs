/*
 * Declares the combined own-models and liked-models tab listener, built by a factory from the home
 * screen controller, the combined view and a texture cache.
 */
using Zenject;
using UnityEngine;
using Script.Services;
using Script.UI_Script.Toolkit.Views;
using Script.UI_Script.Toolkit.Views.HomeScreen;

namespace Script.UI_Script.Toolkit.Controllers.HomeScreen
{
    public interface IHomeScreenMyStudioAndMyLikesTabController : ITabListener
    {
        public class Factory : PlaceholderFactory<IHomeScreenController, IHomeScreenMyStudioAndMyLikesTabViewComponent, IWebCache<Texture2D>, IHomeScreenMyStudioAndMyLikesTabController>
        {
        }
    }
}
