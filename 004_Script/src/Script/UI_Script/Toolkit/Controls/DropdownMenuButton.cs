/*
 * Builds a button-like element from a text label and an arrow child; on each click it builds a
 * dropdown menu and drops it down at the button's world-space bounds. The menu comes from
 * CreateMenuCallback, which the owner sets. When that callback is unset or returns null, a fixed
 * sample menu is shown instead. Text reads and writes the label directly, and the UXML "text"
 * attribute is routed to it through UxmlTraits.
 */
using System;
using Script.UI_Script.Toolkit.Views.Dropdown;
using UnityEngine.UIElements;

namespace Script.UI_Script.Toolkit.Controls
{
    public class DropdownMenuButton : VisualElement
    {
        readonly Label _textElement;
        readonly VisualElement _arrowElement;

        const string k_USSClassName = "dropdown-button";
        const string k_TextUSSClassName = "dropdown-button__text";
        const string k_ArrowUSSClassName = "dropdown-button__arrow";
        const string k_MenuUSSClassName = "dropdown-button__menu";

        public new class UxmlFactory : UxmlFactory<DropdownMenuButton, UxmlTraits> { }

        public new class UxmlTraits : VisualElement.UxmlTraits
        {
            private readonly UxmlStringAttributeDescription _textAttribute = new UxmlStringAttributeDescription { name = "text" };

            public override void Init(VisualElement ve, IUxmlAttributes bag, CreationContext cc)
            {
                base.Init(ve, bag, cc);
                (ve as DropdownMenuButton)!.Text = _textAttribute.GetValueFromBag(bag, cc);
            }
        }

        public string Text
        {
            get => _textElement.text;
            set => _textElement.text = value;
        }

        /// <summary>
        /// The label text is stored only in the Label child, and this parameterless constructor
        /// starts it as null.
        /// </summary>
        public DropdownMenuButton() : this(null) { }

        public DropdownMenuButton(string label)
        {
            AddToClassList(k_USSClassName);

            _textElement = new Label(label);
            // Both children ignore picking, so pointer clicks hit the button itself and reach the
            // ClickEvent callback registered below.
            _textElement.pickingMode = PickingMode.Ignore;
            _textElement.AddToClassList(k_TextUSSClassName);

            _arrowElement = new VisualElement();
            _arrowElement.AddToClassList(k_ArrowUSSClassName);
            _arrowElement.pickingMode = PickingMode.Ignore;

            AddToClassList(k_USSClassName);
            Add(_textElement);
            Add(_arrowElement);

            RegisterCallback<ClickEvent>(OnClick);
        }

        void OnClick(ClickEvent evt)
        {
            ShowMenu();
        }

        IDropdown CreatePlaceholderMenu()
        {
            var menu = new GenericDropdownMenuWrapper(this, false);

            menu.AddDisabledItem("DISABLED", false);
            menu.AddItem("Item 1", false);
            menu.AddItem("Item 2", true);
            menu.AddSeparator();
            menu.AddDisabledItem("Disabled 2", true);
            menu.AddItem("Item 3", false);
            menu.AddItem("Item 4", true);

            return menu;
        }

        void ShowMenu()
        {
            // A menu is built anew on every click, and a null callback and a null return both fall
            // back to the sample menu.
            var menuToUse = CreateMenuCallback?.Invoke() ?? CreatePlaceholderMenu();
            menuToUse.DropDown(worldBound);
        }
        
        public Func<IDropdown> CreateMenuCallback { get; set; }
    }
}
