/*
 * Extends Toggle so its label text follows its value, showing OnText when true and OffText when
 * false. The text is refreshed whenever either string changes, on every ChangeEvent<bool>, and in
 * SetValueWithoutNotify, so silent value changes update it too. UXML supplies both strings through
 * the on-text and off-text attributes.
 */
using UnityEngine.UIElements;

namespace Script.UI_Script.Toolkit.Controls
{
    public class SwitchToggle : Toggle
    {
        private const string k_UssClassName = "switch-toggle";

        public new class UxmlFactory : UxmlFactory<SwitchToggle, UxmlTraits> { }

        public new class UxmlTraits : Toggle.UxmlTraits
        {
            private readonly UxmlStringAttributeDescription _onText = new UxmlStringAttributeDescription
            {
                name = "on-text",
                defaultValue = "On"
            };

            private readonly UxmlStringAttributeDescription _offText = new UxmlStringAttributeDescription
            {
                name = "off-text",
                defaultValue = "Off"
            };

            public override void Init(VisualElement element, IUxmlAttributes bag, CreationContext cc)
            {
                base.Init(element, bag, cc);
                var switchToggle = (SwitchToggle)element;
                switchToggle.OnText = _onText.GetValueFromBag(bag, cc);
                switchToggle.OffText = _offText.GetValueFromBag(bag, cc);
            }
        }

        public string OnText
        {
            get => _onText;
            set
            {
                _onText = value;
                UpdateText();
            }
        }

        public string OffText
        {
            get => _offText;
            set
            {
                _offText = value;
                UpdateText();
            }
        }

        private string _onText = "On";
        private string _offText = "Off";

        public SwitchToggle()
        {
            AddToClassList(k_UssClassName);
            // The value starts false here, so a new switch reads "Off" until it is changed.
            UpdateText();

            RegisterCallback<ChangeEvent<bool>>(_ => UpdateText());
        }

        private void UpdateText()
        {
            // If either string is null or empty, the current text is left as it is rather than
            // being blanked.
            if (string.IsNullOrEmpty(_onText) || string.IsNullOrEmpty(_offText))
                return;

            text = value ? _onText : _offText;
        }

        public override void SetValueWithoutNotify(bool newValue)
        {
            // SetValueWithoutNotify raises no ChangeEvent, so the text has to be refreshed here
            // directly.
            base.SetValueWithoutNotify(newValue);
            UpdateText();
        }
    }
}
