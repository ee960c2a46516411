/*
 * Declares the controller for one featured item. It exposes a swappable view, raises Dismissed and
 * refreshes its image or video under a cancellation token; a factory builds it from a FeaturedItem
 * and a texture cache.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;
using Script.Services;
using Script.Services.FeaturedItems;
using Script.UI_Script.Toolkit.Views;
using Zenject;

namespace Script.UI_Script.Toolkit.Controllers.HomeScreen
{
    public interface IFeaturedItemController : IDisposable
    {
        public event Action Dismissed;
        public IFeaturedItemViewComponent ViewComponent { get; set; }
        public UniTask              UpdateImageOrVideo(CancellationToken cancellationToken);

        public class Factory : PlaceholderFactory<FeaturedItem, IWebCache<Texture2D>, IFeaturedItemController> {}
    }
}
