/*
 * Declares the home tab's listener; its factory builds it from the home screen controller, the
 * home tab view and a texture cache.
 */
using Script.Services;
using Script.UI_Script.Toolkit.Views;
using Script.UI_Script.Toolkit.Views.HomeScreen;
using UnityEngine;
using Zenject;

namespace Script.UI_Script.Toolkit.Controllers.HomeScreen
{
    public interface IHomeScreenHomeTabController : ITabListener
    {
        public class Factory : PlaceholderFactory<IHomeScreenController, IHomeScreenHomeTabViewComponent, IWebCache<Texture2D>, IHomeScreenHomeTabController>
        {
        }
    }
}
