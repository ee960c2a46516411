/*
 * Signal carrying the collection of LDraw steps after they were reordered.
 */
using System.Collections.Generic;

namespace Script.StudioZenject.Signals.Model
{
    public class StepsReorderedSignal : ItemsChangedBaseSignal<LDrawStep>
    {
        public StepsReorderedSignal(IReadOnlyCollection<LDrawStep> steps) : base(steps)
        {
        }
    }
}
