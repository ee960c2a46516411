/*
 * Signal carrying the collection of LDraw primitives that were just added.
 */
using System.Collections.Generic;

namespace Script.StudioZenject.Signals.Model
{
    public class PrimitivesAddedSignal : ItemsChangedBaseSignal<LDrawPrimitive>
    {
        public PrimitivesAddedSignal(IReadOnlyCollection<LDrawPrimitive> primitives) : base(primitives)
        {
        }
    }
}
