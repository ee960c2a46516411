/*
 * Turns the element by the clock, rescheduling itself each scheduler tick from attachment until it
 * leaves its panel; attaching again restarts it.
 */
using UnityEngine;
using UnityEngine.UIElements;

namespace Studio.UI.Controls
{
    /// <summary>
    /// Turns once a second, frame by frame, while it is on a panel and displayed.
    /// </summary>
    public class LoadingSpinner : VisualElement
    {
        private const float DegreesPerSecond = 360f;
        private bool _spinning;

        public LoadingSpinner()
        {
            RegisterCallback<AttachToPanelEvent>(HandleAttachToPanel);
        }

        private void HandleAttachToPanel(AttachToPanelEvent evt)
        {
            if (!_spinning)
                Spin();
        }

        private void Spin()
        {
            // Off a panel, the loop ends without rescheduling, and the cleared flag lets the next
            // attach start it again.
            _spinning = panel != null;
            if (!_spinning)
                return;

            // The angle comes from Time.time, so at 2.25 s it is 810 % 360 = 90 degrees.
            if (resolvedStyle.display != DisplayStyle.None)
                transform.rotation = Quaternion.Euler(0f, 0f, Time.time * DegreesPerSecond % 360f);
            schedule.Execute(Spin);
        }
    }
}
