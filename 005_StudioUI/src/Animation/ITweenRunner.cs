using System;

namespace Studio.UI.Animation
{
    public interface ITweenRunner
    {
        /// <summary>
        /// Calls update with each frame's delta time, in seconds, until it returns false.
        /// </summary>
        void Run(Func<float, bool> update);
    }
}
