/*
 * Wraps Unity's GenericDropdownMenu behind IDropdown. Item calls pass straight through, and
 * DropDown anchors the menu to TargetElement with the stored width option. Hide reaches a
 * non-public Hide method by reflection.
 */
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.UIElements;

namespace Script.UI_Script.Toolkit.Views.Dropdown
{
    public class GenericDropdownMenuWrapper : IDropdown
    {
        public GenericDropdownMenu InnerMenu { get; }
        public VisualElement TargetElement { get; set; }
        
        /// <summary>
        /// Passed to the inner menu on every DropDown; set only at construction.
        /// </summary>
        private bool UseTargetWidth { get; set; }
        
        public ScrollView ScrollView
        {
            get
            {
                // Walks up from the content container to the nearest ScrollView, counting the
                // container itself; returns null if no element on the way up is one.
                VisualElement element = InnerMenu.contentContainer;
                while (element != null && !(element is ScrollView))
                {
                    element = element.parent;
                }
                
                return element as ScrollView;
            }
        }

        public GenericDropdownMenuWrapper(VisualElement targetElement, bool useTargetWidth = false)
        {
            InnerMenu = new GenericDropdownMenu();
            TargetElement = targetElement;
            UseTargetWidth = useTargetWidth;
        }

        public void DropDown(Rect position)
        {
            // TargetElement can be reassigned between openings; each call uses its current value.
            InnerMenu.DropDown(position, TargetElement, UseTargetWidth);
        }

        public void Hide(bool giveFocusBack = false)
        {
            // Hide closes the menu without notifying dropdown menu overlay.
            // This workaround invokes the private method on the menu overlay to hide the popup properly.
            var hideMethod = typeof(GenericDropdownMenu).GetMethod("Hide", BindingFlags.Instance | BindingFlags.NonPublic);
            // giveFocusBack is passed as the single argument of the looked-up method.
            hideMethod.Invoke(InnerMenu, new object[] { giveFocusBack });
        }

        public void AddItem(string itemName, bool isChecked, Action action = null)
        {
            InnerMenu.AddItem(itemName, isChecked, action);
        }

        public void AddItem(string itemName, bool isChecked, Action<object> action, object data)
        {
            InnerMenu.AddItem(itemName, isChecked, action, data);
        }

        public void AddDisabledItem(string itemName, bool isChecked = false)
        {
            InnerMenu.AddDisabledItem(itemName, isChecked);
        }

        public void AddSeparator(string path = "")
        {
            InnerMenu.AddSeparator(path);
        }
    }
}
