/*
 * Signal carrying the LDraw parts affected by a parts model change.
 */
using System.Collections.Generic;

namespace Script.StudioZenject.Signals.Model
{
    public class PartsModelChangedSignal : ItemsChangedBaseSignal<LDrawPart>
    {
        public PartsModelChangedSignal(IReadOnlyCollection<LDrawPart> items) : base(items)
        {
        }
    }
}
