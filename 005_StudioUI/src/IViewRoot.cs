/*
 * Hosts a view's visual tree. It is populated from a UXML asset, ordered by SortingOrder and
 * destroyed on demand, and raises events on reload and destruction. Factory lets Zenject create
 * roots.
 */
using System;
using UnityEngine.UIElements;
using Zenject;

namespace Studio.UI
{
    public interface IViewRoot
    {
        event Action VisualTreeReloaded;
        event Action ViewDestroyed;

        float SortingOrder { get; set; }
        VisualElement RootVisualElement { get; }
        bool IsDestroyed { get; }

        void Populate(VisualTreeAsset visualTreeAsset);
        void Destroy();

        public class Factory : PlaceholderFactory<IViewRoot> { }
    }
}
