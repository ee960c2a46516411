/*
 * Lets callers destroy a move tool, be told when it is gone, and create it through Zenject.
 */
using System;
using Zenject;

namespace Script.UI_Script.MoveTool
{
    public interface IMoveTool
    {
        public event Action OnDestroyed;
        void Destroy();

        public class Factory : PlaceholderFactory<IMoveTool>
        {
        }
    }
}
