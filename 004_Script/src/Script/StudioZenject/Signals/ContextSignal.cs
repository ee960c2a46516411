using System;

namespace Script.StudioZenject.Signals
{
    /// <summary>
    /// 컨텍스트를 전달하기 위한 시그널
    /// </summary>
    public class ContextSignal
    {
        /// <summary>
        /// Object whose context is passed on. May be null.
        /// </summary>
        public Object Context { get; set; }
    }
}
