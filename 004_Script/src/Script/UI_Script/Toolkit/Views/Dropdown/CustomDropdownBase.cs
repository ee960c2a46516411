/*
 * Opens a dropdown by creating a fresh container from the injected factory, and reports closing
 * through Closed once that container raises Hidden. Container is non-null only while a dropdown is
 * open.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;
using Zenject;

namespace Script.UI_Script.Toolkit.Views.Dropdown
{
    public class CustomDropdownBase : ICustomDropdown, IToolkitViewComponent
    {
        private readonly CustomDropdownContainer.Factory _containerFactory;
        
        public VisualElement RootElement { get; }
        public event Action<bool> Closed;
        
        public CustomDropdownContainer Container { get; private set; }
        
        public CustomDropdownBase(VisualElement rootElement, CustomDropdownContainer.Factory containerFactory)
        {
            RootElement = rootElement;
            _containerFactory = containerFactory;
        }
        
        public virtual void DropDown(Rect position)
        {
            Container = _containerFactory.Create();
            Container.Hidden += HandleContainerHide;
            Container.DropDown(position);
        }

        public virtual void Hide(bool giveFocusBack = false)
        {
            Container?.Hide(giveFocusBack);
        }

        protected virtual void HandleContainerHide(bool giveFocusBack)
        {
            // Cleared before Closed fires, so a handler that calls Hide again finds no container
            // and does nothing.
            Container = null;
            Closed?.Invoke(giveFocusBack);
        }
    }
}
