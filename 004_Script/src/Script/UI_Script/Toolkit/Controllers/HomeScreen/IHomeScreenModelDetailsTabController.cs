/*
 * Declares the model details tab's listener, which exposes the model being shown and loads a
 * model's details asynchronously. Its factory takes the home screen controller, the tab view and a
 * texture cache.
 */
using Studio.NorveVik;
using Studio.NorveVik.Models.Gallery;
using Cysharp.Threading.Tasks;
using UnityEngine;
using Script.Services;
using Script.UI_Script.Toolkit.Views;
using Script.UI_Script.Toolkit.Views.HomeScreen;
using Zenject;

namespace Script.UI_Script.Toolkit.Controllers.HomeScreen
{
    public interface IHomeScreenModelDetailsTabController : ITabListener
    {
        public UserModel ModelInfo { get; }

        public UniTask LoadModelDetailsAsync(UserModel model);

        public class Factory : PlaceholderFactory<IHomeScreenController, IHomeScreenModelDetailsTabViewComponent,
            IWebCache<Texture2D>, IHomeScreenModelDetailsTabController>
        {
        }
    }
}
