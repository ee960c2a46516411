/*
 * Wraps a UI Toolkit GenericDropdownMenu to add items and to reach the scroll view holding them.
 */
using System;
using UnityEngine.UIElements;

namespace Studio.UI.Dropdown
{
    public class GenericDropdownMenuWrapper
    {
        private readonly GenericDropdownMenu _innerMenu = new GenericDropdownMenu();

        /// <summary>
        /// The nearest ScrollView around the menu's items, or null.
        /// </summary>
        public ScrollView ScrollView
        {
            get
            {
                // The search starts at the content container itself and climbs through parents, so
                // the container counts if it is itself a ScrollView.
                VisualElement element = _innerMenu.contentContainer;
                while (element != null && !(element is ScrollView))
                    element = element.parent;

                return element as ScrollView;
            }
        }

        public void AddItem(string itemName, bool isChecked, Action action)
        {
            _innerMenu.AddItem(itemName, isChecked, action);
        }
    }
}
