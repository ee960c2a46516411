using System.Collections.Generic;

namespace Script.StudioZenject.Signals.Model
{
    /// <summary>
    /// Carries the removed steps as one collection.
    /// </summary>
    public class StepsRemovedSignal : ItemsChangedBaseSignal<LDrawStep>
    {
        /// <summary>
        /// 스텝이 제거될 때 호출됩니다.
        /// </summary>
        /// <param name="steps">제거된 스텝의 목록</param>
        public StepsRemovedSignal(IReadOnlyCollection<LDrawStep> steps) : base(steps)
        {
        }
    }
}
