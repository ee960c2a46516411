/*
 * Builds a component by cloning a visual tree asset and handing the new element and the data to
 * the container, which injects any other constructor arguments.
 */
using UnityEngine.UIElements;
using Zenject;

namespace Script.UI_Script.Toolkit {
    public class ViewComponentFactory<TData, TComponent> : IFactory<TData, TComponent> {
        private readonly DiContainer _container;
        private readonly VisualTreeAsset _asset;

        public ViewComponentFactory(DiContainer container, VisualTreeAsset asset) {
            _container = container;
            _asset = asset;
        }

        public TComponent Create(TData data) {
            var element = _asset.Instantiate();
            // The clone is named after the asset.
            element.name = _asset.name;
            return _container.Instantiate<TComponent>(new object[] {element, data});
        }
    }
}
