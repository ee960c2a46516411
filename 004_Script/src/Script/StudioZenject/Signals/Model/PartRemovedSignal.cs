/*
 * Immutable signal payload carrying an LDrawPart together with the LDrawStep passed alongside it.
 */
using UnityEngine;

namespace Script.StudioZenject.Signals.Model
{
    public class PartRemovedSignal
    {
        public PartRemovedSignal(LDrawStep step, LDrawPart part)
        {
            Step = step;
            Part = part;
        }
        
        public LDrawStep Step { get; }
        public LDrawPart Part { get; }
    }
}
