using System.Collections.Generic;

namespace Script.StudioZenject.Signals.Model
{
    /// <summary>
    /// Carries the newly added steps as one collection.
    /// </summary>
    public class StepsAddedSignal : ItemsChangedBaseSignal<LDrawStep>
    {
        /// <summary>
        /// 새로운 스텝이 추가되면 호출됩니다.
        /// </summary>
        /// <param name="steps">새로 추가된 스텝의 목록</param>
        public StepsAddedSignal(IReadOnlyCollection<LDrawStep> steps) : base(steps)
        {
        }
    }
}
