/*
 * Immutable signal payload carrying the LDrawPart that was added.
 */
using UnityEngine;

namespace Script.StudioZenject.Signals.Model
{
    public class PartAddedSignal
    {
        public PartAddedSignal(LDrawPart part)
        {
            Part = part;
        }

        public LDrawPart Part { get; }
    }
}
