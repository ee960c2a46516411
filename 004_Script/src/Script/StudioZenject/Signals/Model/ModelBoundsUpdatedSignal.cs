/*
 * Immutable signal payload carrying a Unity Bounds value, copied in because Bounds is a struct.
 */
using UnityEngine;

namespace Script.StudioZenject.Signals.Model
{
    public class ModelBoundsUpdatedSignal
    {
        public Bounds Bounds { get; }

        public ModelBoundsUpdatedSignal(Bounds bounds)
        {
            Bounds = bounds;
        }
    }
}
