/*
 * Adds a text filter above the menu's options. The search field is built once in the constructor
 * and inserted ahead of the scroll view on each DropDown. Typing hides every option whose name
 * lacks the text and resets the scroll. Focus moves to the field once the menu is laid out.
 */
using Script.UI_Script.Toolkit.Controls;
using UnityEngine;
using UnityEngine.UIElements;

namespace Script.UI_Script.Toolkit.Views.Dropdown
{
    public class SearchableDropdownMenu : CustomDropdownMenu, ISearchableDropdownMenu
    {
        public TextFieldWithPlaceholder SearchField { get; }

        public string SearchTextPlaceholder
        {
            get => SearchField.PlaceholderString;
            set => SearchField.PlaceholderString = value;
        } 
        
        public SearchableDropdownMenu(CustomDropdownContainer.Factory containerFactory) 
            : base(new VisualElement(), containerFactory)
        {
            SearchField = new TextFieldWithPlaceholder();
            SearchField.RegisterValueChangedCallback(HandleSearchTextChanged);
            SearchField.AddToClassList("custom-dropdown-menu__search-field");
            SearchField.AddToClassList("text-field");

            var iconElement = new VisualElement();
            iconElement.AddToClassList("search-field__icon");
            iconElement.pickingMode = PickingMode.Ignore;
            SearchField.Add(iconElement);
        }

        public override void DropDown(Rect position)
        {
            base.DropDown(position);
            // Index 0 places the field before the scroll view in their shared parent.
            Container.ScrollView.parent.Insert(0, SearchField);
            Container.DropdownContainer.AddToClassList("searchable-dropdown-menu");
        }

        private void HandleSearchTextChanged(ChangeEvent<string> evt)
        {
            string searchString = SearchField.value;

            foreach (CustomDropdownMenu.Item item in Items)
            {
                // Ordinal, case-insensitive substring match; an empty search string matches every
                // name.
                item.Element.style.display =
                    item.Name.Contains(searchString, System.StringComparison.OrdinalIgnoreCase)
                        ? DisplayStyle.Flex
                        : DisplayStyle.None;
            }
            
            // Starts the filtered list at its top.
            Container.ScrollView.scrollOffset = Vector2.zero;
        }

        protected override void HandleFullyOpen(GeometryChangedEvent a)
        {
            base.HandleFullyOpen(a);
            // Focus goes to the field only after the base pass has sized the panel.
            SearchField.Focus();
        }
    }
}
