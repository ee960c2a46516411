/*
 * Declares the set details tab's listener, which exposes the set currently shown and loads a set's
 * details asynchronously. Its factory takes the home screen controller, the tab view and a texture
 * cache.
 */
using Cysharp.Threading.Tasks;
using UnityEngine;
using Script.Services;
using Script.Services.LEGOSetImport;
using Script.UI_Script.Toolkit.Views;
using Script.UI_Script.Toolkit.Views.HomeScreen;
using Zenject;

namespace Script.UI_Script.Toolkit.Controllers.HomeScreen
{
    public interface IHomeScreenLEGOSetDetailsTabController : ITabListener
    {
        public LEGOSetInfo SetInfo { get; }
        public UniTask LoadLEGOSetDetailsAsync(LEGOSetInfo setInfo);

        public class Factory : PlaceholderFactory<IHomeScreenController, IHomeScreenLEGOSetDetailsTabViewComponent,
            IWebCache<Texture2D>, IHomeScreenLEGOSetDetailsTabController>
        {
        }
    }
}
