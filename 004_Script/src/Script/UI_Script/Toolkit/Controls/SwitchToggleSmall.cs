using UnityEngine;
using UnityEngine.UIElements;

namespace Script.UI_Script.Toolkit.Controls
{
    public class SwitchToggleSmall : SwitchToggle
    {
        public new class UxmlFactory : UxmlFactory<SwitchToggleSmall, UxmlTraits> { }

        public new class UxmlTraits : SwitchToggle.UxmlTraits
        {
            // Add no new fields
        }

        /// <summary>
        /// The input and the label are moved into one container so the base field input styles wrap
        /// them both.
        /// </summary>
        public SwitchToggleSmall()
        {
            // We need the input to be in a centered container so that they are filled by "unity-base-field__input" styles
            //  i.e border-radius and padding
            var container = new VisualElement();
            container.name = "Container";
            Add(container);
            container.AddToClassList("switch-toggle__container");

            // This relies on the input and text elements that Toggle creates in its own
            // constructor, so this code must run after the base constructor.
            var input = this.Q<VisualElement>(null, "unity-toggle__input");
            // Auto flex basis lets the input size to its content inside the new container.
            input.style.flexBasis = new StyleLength(StyleKeyword.Auto);
            input.parent.Remove(input);
            container.Add(input);

            var label = this.Q<Label>(null, "unity-toggle__text");
            label.parent.Remove(label);
            container.Add(label);
        }
    }
}
