/*
 * Signal carrying the collection of LDraw primitives whose visibility was changed.
 */
using System.Collections.Generic;

namespace Script.StudioZenject.Signals.Model
{
    public class PrimitivesVisibilityChangedSignal : ItemsChangedBaseSignal<LDrawPrimitive>
    {
        public PrimitivesVisibilityChangedSignal(IReadOnlyCollection<LDrawPrimitive> primitives) : base(primitives)
        {
        }
    }
}
