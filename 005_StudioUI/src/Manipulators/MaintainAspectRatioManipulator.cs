/*
 * Keeps the target's height tied to its width through a GeometryChangedEvent callback that writes
 * style.height.
 */
using UnityEngine.UIElements;

namespace Studio.UI.Manipulators
{
    /// <summary>
    /// Sets the target's height from its width so that width / height stays the aspect ratio.
    /// </summary>
    public class MaintainAspectRatioManipulator : Manipulator
    {
        private readonly float _aspectRatio;

        public bool Enabled { get; set; } = true;

        public MaintainAspectRatioManipulator(float aspectRatio)
        {
            _aspectRatio = aspectRatio;
        }

        protected override void RegisterCallbacksOnTarget()
        {
            target.RegisterCallback<GeometryChangedEvent>(HandleGeometryChanged);
        }

        protected override void UnregisterCallbacksFromTarget()
        {
            target.UnregisterCallback<GeometryChangedEvent>(HandleGeometryChanged);
        }

        private void HandleGeometryChanged(GeometryChangedEvent evt)
        {
            Update();
        }

        public void Update()
        {
            // Example: a ratio of 2 and a worldBound 300 wide give a height of 150. Callers can
            // call Update directly after setting Enabled back to true, without waiting for a
            // geometry change.
            if (Enabled)
                target.style.height = new StyleLength(target.worldBound.width / _aspectRatio);
        }
    }
}
