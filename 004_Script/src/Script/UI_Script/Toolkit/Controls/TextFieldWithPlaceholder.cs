/*
 * A UI Toolkit text field that shows a placeholder label inside itself while it is unfocused and
 * empty. The label is added as a child in the constructor and styled by the
 * text-field__placeholder_text class. Focusing hides it. Losing focus, change events and silent
 * value sets show it again only when the field is unfocused and its text is empty. The placeholder
 * text comes from the placeholder-string UXML attribute or from the PlaceholderString property.
 */
using UnityEngine.UIElements;

namespace Script.UI_Script.Toolkit.Controls
{
    public class TextFieldWithPlaceholder : TextField
    {
        public new class UxmlFactory : UxmlFactory<TextFieldWithPlaceholder, UxmlTraits>
        {
        }

        public new class UxmlTraits : TextField.UxmlTraits
        {
            public UxmlTraits()
            {
                var placeholderString = new UxmlStringAttributeDescription();
                {
                    // UXML files use this attribute name to set PlaceholderString.
                    placeholderString.name = "placeholder-string";
                }
                _placeholderString = placeholderString;
            }

            private UxmlStringAttributeDescription _placeholderString;

            public override void Init(VisualElement ve, IUxmlAttributes bag, CreationContext cc)
            {
                (ve as TextFieldWithPlaceholder)!.PlaceholderString =
                    _placeholderString!.GetValueFromBag(bag, cc);

                // if we placed the call for setting placeholder text
                // after base.Init(ve, bag, cc) and the textfield is 
                // focused, it would clear it's value
                base.Init(ve,bag,cc);

            }
        }

        readonly Label _placeholderLabel;

        string _placeholderString;

        /// <summary>
        /// Tracked so that value changes while the user is typing never bring the placeholder back
        /// over the text.
        /// </summary>
        bool _focused;

        public string PlaceholderString
        {
            get => _placeholderString;
            set
            {
                // Equal values return early, so the label text is not rewritten.
                if (_placeholderString == value)
                {
                    return;
                }

                _placeholderString = value;
                _placeholderLabel.text = value;
            }
        }
        public TextFieldWithPlaceholder()
        {


            _placeholderLabel = new Label
            {
                name = "placeholder-text"
            };
            _placeholderLabel.AddToClassList("text-field__placeholder_text");

            Add(_placeholderLabel);

            RegisterCallback<FocusInEvent>(OnFocusGained);
            RegisterCallback<FocusOutEvent>(OnFocusLost);
            RegisterCallback<ChangeEvent<string>>(OnValueChanged);
        }

        void OnFocusGained(FocusInEvent evt)
        {
            _focused = true;
            _placeholderLabel.style.display = DisplayStyle.None;
        }

        void OnFocusLost(FocusOutEvent evt)
        {
            _focused = false;
            // For example, leaving the field with empty text sets Flex and shows the label;
            // leaving it with "abc" sets None.
            _placeholderLabel.style.display = string.IsNullOrEmpty(text) ? DisplayStyle.Flex : DisplayStyle.None;
        }

        public override void SetValueWithoutNotify(string newValue)
        {
            base.SetValueWithoutNotify(newValue);

            // Silent updates raise no change event, so the placeholder is refreshed here as well.
            if (_focused || _placeholderLabel == null)
                return;

            _placeholderLabel.style.display =
                string.IsNullOrEmpty(text) ? DisplayStyle.Flex : DisplayStyle.None;
        }

        void OnValueChanged(ChangeEvent<string> evt)
        {
            if (_focused)
                return;

            _placeholderLabel.style.display =
                string.IsNullOrEmpty(text) ? DisplayStyle.Flex : DisplayStyle.None;
        }

    }
}
