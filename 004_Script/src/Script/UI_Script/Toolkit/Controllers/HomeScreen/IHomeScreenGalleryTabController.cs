/*
 * Declares the gallery tab's listener, which can also be told to apply the staff-picks filters.
 * Its factory takes the home screen controller, the tab view and a texture cache.
 */
using Script.Services;
using Script.UI_Script.Toolkit.Views;
using Script.UI_Script.Toolkit.Views.HomeScreen;
using UnityEngine;
using Zenject;

namespace Script.UI_Script.Toolkit.Controllers.HomeScreen
{
    public interface IHomeScreenGalleryTabController : ITabListener
    {
        void SetFiltersForStaffPicks();

        public class Factory : PlaceholderFactory<IHomeScreenController, IHomeScreenGalleryTabViewComponent,
            IWebCache<Texture2D>, IHomeScreenGalleryTabController>
        {
        }
    }
}
