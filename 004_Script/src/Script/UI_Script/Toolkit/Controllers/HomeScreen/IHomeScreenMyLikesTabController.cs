/*
 * Declares the liked-models tab's listener. Its factory takes the shared parent view beside the
 * tab's own view, matching how the combined tab controller creates it.
 */
using Studio.NorveVik.Models.Gallery;
using UnityEngine;
using Script.Services;
using Script.UI_Script.Toolkit.Views;
using Script.UI_Script.Toolkit.Views.HomeScreen;
using Zenject;

namespace Script.UI_Script.Toolkit.Controllers.HomeScreen
{
    public interface IHomeScreenMyLikesTabController : ITabListener
    {
        public class Factory : PlaceholderFactory<IHomeScreenController, IHomeScreenMyStudioAndMyLikesTabViewComponent, IHomeScreenMyLikesTabViewComponent, IWebCache<Texture2D>, IHomeScreenMyLikesTabController>
        {
        }
    }
}
