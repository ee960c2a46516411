using System;
using UnityEngine.UIElements;
using Zenject;

namespace Script.UI_Script.Toolkit {
    /// <summary>
    /// Lifecycle of a VisualTree as seen by the views.
    /// </summary>
    public interface IViewRoot {
        event Action VisualTreeReloaded;
        event Action ViewDestroyed;

        /// <summary>
        /// Views with a higher sorting order are drawn above those with a lower one.
        /// </summary>
        float SortingOrder { get; set; }

        VisualElement RootVisualElement { get; }

        bool IsDestroyed { get; }

        /// <summary>
        /// Sets the tree asset that this root displays.
        /// </summary>
        void Populate(VisualTreeAsset visualTreeAsset);

        void Destroy();

        public class Factory : PlaceholderFactory<IViewRoot> { }
    }
}
