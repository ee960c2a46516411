/*
 * Keeps the target's height equal to its width divided by AspectRatio, recomputing on each
 * geometry change while Enabled is true.
 */
using UnityEngine.UIElements;

namespace Script.UI_Script.Toolkit {
    public class MaintainAspectRatioManipulator : Manipulator {
        public float AspectRatio { get; set; }
        public bool Enabled { get; set; } = true;

        public MaintainAspectRatioManipulator(float aspectRatio) {
            AspectRatio = aspectRatio;
        }

        protected override void RegisterCallbacksOnTarget() {
            target.RegisterCallback<GeometryChangedEvent>(OnGeometryChanged);
        }

        protected override void UnregisterCallbacksFromTarget() {
            target.UnregisterCallback<GeometryChangedEvent>(OnGeometryChanged);
        }

        private void OnGeometryChanged(GeometryChangedEvent evt) {
            Update();
        }

        /// <summary>
        /// Public so callers can reapply after changing AspectRatio or Enabled, which raise no
        /// event themselves. For example, a 400-wide element with AspectRatio 2 gets height 200.
        /// </summary>
        public void Update() {
            if (!Enabled) {
                return;
            }

            target.style.height = new StyleLength(target.worldBound.width / AspectRatio);
        }
    }
}
