/*
 * Signal carrying the collection of LDraw primitives whose color was changed.
 */
using System.Collections.Generic;

namespace Script.StudioZenject.Signals.Model
{
    public class PrimitivesColorChangedSignal : ItemsChangedBaseSignal<LDrawPrimitive>
    {
        public PrimitivesColorChangedSignal(IReadOnlyCollection<LDrawPrimitive> primitives) : base(primitives)
        {
        }
    }
}
