/*
 * Signal carrying the collection of LDraw primitives whose transform was changed.
 */
using System.Collections.Generic;

namespace Script.StudioZenject.Signals.Model
{
    public class PrimitivesTransformChangedSignal : ItemsChangedBaseSignal<LDrawPrimitive>
    {
        public PrimitivesTransformChangedSignal(IReadOnlyCollection<LDrawPrimitive> primitives) : base(primitives)
        {
        }
    }
}
