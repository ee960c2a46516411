// Stand-in for Unity's UI Toolkit: the controls keep their text and value and react to the events sent to them; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine.UIElements
{
    public class TemplateContainer : VisualElement { }

    public class GroupBox : VisualElement { }

    public class TextElement : VisualElement
    {
        public new class UxmlTraits : VisualElement.UxmlTraits
        {
            public override void Init(VisualElement ve, IUxmlAttributes bag, CreationContext cc)
            {
                base.Init(ve, bag, cc);
                if (bag.TryGetAttributeValue("text", out string s)) {
                    ((TextElement)ve).text = s;
                }
            }
        }

        public virtual string text { get; set; } = string.Empty;
        public bool enableRichText { get; set; } = true;
    }

    public class Label : TextElement
    {
        public Label() : this(string.Empty) { }

        public Label(string text) => this.text = text;
    }

    public class Button : TextElement
    {
        public event Action clicked;

        public Button() : this(null) { }

        public Button(Action clickEvent)
        {
            focusable = true;
            clicked += clickEvent;
        }

        internal override void DefaultAction(EventBase e)
        {
            if (e is ClickEvent || e is NavigationSubmitEvent) {
                clicked?.Invoke();
            }
        }
    }

    public interface INotifyValueChanged<T>
    {
        T value { get; set; }
        void SetValueWithoutNotify(T newValue);
    }

    public static class INotifyValueChangedExtensions
    {
        public static bool RegisterValueChangedCallback<T>(this INotifyValueChanged<T> control, EventCallback<ChangeEvent<T>> callback)
        {
            if (control is CallbackEventHandler handler) {
                handler.RegisterCallback(callback);
                return true;
            }
            return false;
        }
    }

    public abstract class BaseField<TValueType> : VisualElement, INotifyValueChanged<TValueType>
    {
        public new class UxmlTraits : VisualElement.UxmlTraits
        {
            public override void Init(VisualElement ve, IUxmlAttributes bag, CreationContext cc)
            {
                base.Init(ve, bag, cc);
                var field = (BaseField<TValueType>)ve;
                if (bag.TryGetAttributeValue("label", out string s)) {
                    field.label = s;
                }
                if (bag.TryGetAttributeValue("value", out s)) {
                    field.SetValueWithoutNotify((TValueType)Convert.ChangeType(s, typeof(TValueType), CultureInfo.InvariantCulture));
                }
            }
        }

        TValueType m_Value;
        Label m_Label;

        protected BaseField(string label)
        {
            focusable = true;
            this.label = label;
        }

        public string label
        {
            get => m_Label?.text;
            set {
                if (m_Label == null && value != null) {
                    hierarchy.Insert(0, m_Label = new Label());
                }
                if (m_Label != null) {
                    m_Label.text = value;
                }
            }
        }

        // A change sends ChangeEvent<TValueType> from this field; the same value sends nothing.
        public virtual TValueType value
        {
            get => m_Value;
            set {
                if (EqualityComparer<TValueType>.Default.Equals(m_Value, value)) {
                    return;
                }
                var previous = m_Value;
                SetValueWithoutNotify(value);
                // The event is sent whether or not the field is attached to a panel; Unity sends
                // ChangeEvent only for a field inside a panel and otherwise just stores the value.
                using var e = ChangeEvent<TValueType>.GetPooled(previous, m_Value);
                e.target = this;
                SendEvent(e);
            }
        }

        public virtual void SetValueWithoutNotify(TValueType newValue) => m_Value = newValue;
    }

    // Toggle and RadioButton: an input element holding the text label, classes "<prefix>__input" and "<prefix>__text".
    public abstract class BaseBoolField : BaseField<bool>
    {
        public new class UxmlTraits : BaseField<bool>.UxmlTraits
        {
            public override void Init(VisualElement ve, IUxmlAttributes bag, CreationContext cc)
            {
                base.Init(ve, bag, cc);
                if (bag.TryGetAttributeValue("text", out string s)) {
                    ((BaseBoolField)ve).text = s;
                }
            }
        }

        readonly Label m_Text = new Label();

        protected BaseBoolField(string label, string ussPrefix) : base(label)
        {
            // Only the input and text elements are made; Unity's Toggle and RadioButton also place
            // a checkmark element inside the input.
            var input = new VisualElement();
            input.AddToClassList(ussPrefix + "__input");
            m_Text.AddToClassList(ussPrefix + "__text");
            input.Add(m_Text);
            Add(input);
        }

        public string text
        {
            get => m_Text.text;
            set => m_Text.text = value;
        }
    }

    public class Toggle : BaseBoolField
    {
        public Toggle() : this(null) { }

        public Toggle(string label) : base(label, "unity-toggle") { }

        internal override void DefaultAction(EventBase e)
        {
            if (e is ClickEvent || e is NavigationSubmitEvent) {
                value = !value;
            }
        }
    }

    // Checking one unchecks the others of its GroupBox or RadioButtonGroup (else of its top-most ancestor).
    public class RadioButton : BaseBoolField
    {
        public RadioButton() : this(null) { }

        public RadioButton(string label) : base(label, "unity-radio-button") { }

        internal override void DefaultAction(EventBase e)
        {
            if (e is ClickEvent || e is NavigationSubmitEvent) {
                value = true;
            }
        }

        public override void SetValueWithoutNotify(bool newValue)
        {
            base.SetValueWithoutNotify(newValue);
            var group = parent;
            while (group?.parent != null && group is not (GroupBox or RadioButtonGroup)) {
                group = group.parent;
            }
            if (!newValue || group == null) {
                return;
            }
            var buttons = new List<RadioButton>();
            UQueryExtensions.Collect(group, buttons);
            foreach (var other in buttons) {
                if (other != this) {
                    other.value = false;
                }
            }
        }
    }

    // value is the index of the checked RadioButton among those inside it, -1 for none.
    public class RadioButtonGroup : BaseField<int>
    {
        public new class UxmlTraits : BaseField<int>.UxmlTraits
        {
            public override void Init(VisualElement ve, IUxmlAttributes bag, CreationContext cc)
            {
                if (bag.TryGetAttributeValue("choices", out string s)) {
                    ((RadioButtonGroup)ve).choices = s.Split(',');
                }
                base.Init(ve, bag, cc);
            }
        }

        public RadioButtonGroup() : base(null)
        {
            SetValueWithoutNotify(-1);
            RegisterCallback<ChangeEvent<bool>>(e => {
                if (e.target is RadioButton button && button.value) {
                    value = Buttons().IndexOf(button);
                }
            });
        }

        public IEnumerable<string> choices
        {
            // Each set adds buttons after those already present, and the list cannot be read back;
            // Unity's choices property can be read, and setting it replaces the buttons made from
            // the earlier choices.
            set {
                foreach (string choice in value) {
                    Add(new RadioButton { text = choice.Trim() });
                }
            }
        }

        List<RadioButton> Buttons()
        {
            var buttons = new List<RadioButton>();
            UQueryExtensions.Collect(this, buttons);
            return buttons;
        }

        public override void SetValueWithoutNotify(int newValue)
        {
            base.SetValueWithoutNotify(newValue);
            var buttons = Buttons();
            for (int i = 0; i < buttons.Count; i++) {
                if (i != newValue) {
                    buttons[i].SetValueWithoutNotify(false);
                }
            }
            if (newValue >= 0 && newValue < buttons.Count) {
                buttons[newValue].SetValueWithoutNotify(true);
            }
        }
    }

    public class TextField : BaseField<string>
    {
        public new class UxmlTraits : BaseField<string>.UxmlTraits { }

        public TextField() : this(null) { }

        public TextField(string label) : base(label) => SetValueWithoutNotify(string.Empty);

        // Nothing is typed here, so only kept.
        public bool isDelayed { get; set; }

        public string text
        {
            get => value;
            set => this.value = value;
        }
    }
}
