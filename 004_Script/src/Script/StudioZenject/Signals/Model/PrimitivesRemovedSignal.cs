/*
 * Signal carrying the removed LDraw primitives together with the LDraw step they were removed
 * from.
 */
using System.Collections.Generic;

namespace Script.StudioZenject.Signals.Model
{
    public class PrimitivesRemovedSignal : ItemsChangedBaseSignal<LDrawPrimitive>
    {
        public LDrawStep Step { get; }
        
        public PrimitivesRemovedSignal(LDrawStep step, IReadOnlyCollection<LDrawPrimitive> primitives) : base(primitives)
        {
            Step = step;
        }
    }
}
