/*
 * Builds a list of clickable option buttons inside RootElement and shows it in a dropdown
 * container. DropDown moves RootElement into the container's scroll view and waits for the first
 * layout pass. In that pass HandleFullyOpen can scroll the first checked option into view, and it
 * fixes the panel width. Clicking an option runs its action and then hides the menu.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

namespace Script.UI_Script.Toolkit.Views.Dropdown
{
    public class CustomDropdownMenu : CustomDropdownBase, ICustomDropdownMenu
    {
        public struct Item
        {
            public VisualElement Element;
            public string Name;
        }

        private readonly List<Item> _items = new ();
        /// <summary>
        /// First option added with isChecked true; later checked options don't replace it.
        /// </summary>
        private VisualElement _firstCheckedItem;

        public IReadOnlyList<Item> Items => _items;
        public bool ScrollToFirstCheckedItem { get; set; }

        public CustomDropdownMenu(VisualElement rootElement, CustomDropdownContainer.Factory containerFactory) : base(rootElement, containerFactory)
        {
            RootElement.AddToClassList("custom-dropdown-menu__content");
        }

        public override void DropDown(Rect position)
        {
            base.DropDown(position);
            // Container is set by base.DropDown, so it exists here.
            Container.ScrollView.contentContainer.Add(RootElement);
            // Removed inside HandleFullyOpen, so it runs once per opening.
            Container.ScrollView.RegisterCallback<GeometryChangedEvent>(HandleFullyOpen);
        }

        public void AddItem(string itemName, bool isChecked, Action action)
        {
            var dropDownOption = new Button(() =>
            {
                action.Invoke();
                // Hide runs after the action, so the action sees the menu still open.
                Hide();
            });
            dropDownOption.AddToClassList("custom-dropdown-menu__item");

            if (isChecked)
            {
                dropDownOption.AddToClassList("custom-dropdown-menu__item--checked");

                if (_firstCheckedItem == null)
                {
                    _firstCheckedItem = dropDownOption;
                }
            }
            
            var checkmarkElement = new VisualElement();
            checkmarkElement.AddToClassList("custom-dropdown-menu__item-checkmark");
            dropDownOption.Add(checkmarkElement);
            
            var labelElement = new Label(itemName);
            labelElement.AddToClassList("custom-dropdown-menu__item-label");
            dropDownOption.Add(labelElement);
            
            RootElement.Add(dropDownOption);
            _items.Add(new Item
            {
                Element = dropDownOption,
                Name = itemName,
            });
        }

        protected virtual void HandleFullyOpen(GeometryChangedEvent a)
        {
            if (ScrollToFirstCheckedItem && _firstCheckedItem != null)
            {
                ScrollToItem(_firstCheckedItem);
            }

            // Sets the resolved width as an explicit style, pinning the panel to its first
            // laid-out width.
            Container.DropdownContainer.style.width = Container.DropdownContainer.worldBound.width;
            Container.ScrollView.UnregisterCallback<GeometryChangedEvent>(HandleFullyOpen);
        }

        private void ScrollToItem(VisualElement item)
        {
            Rect itemWorldBounds = item.worldBound;
            Rect scrollViewWorldBounds = Container.ScrollView.contentViewport.worldBound;
            
            // Example: item top-left (0, 420), viewport top-left (0, 100), offset (0, 0): the
            // offset becomes (0, 320), bringing the item's top to the viewport's top.
            Container.ScrollView.scrollOffset += itemWorldBounds.min - scrollViewWorldBounds.min;
        }
    }
}
