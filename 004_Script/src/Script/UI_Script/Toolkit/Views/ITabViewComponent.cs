/*
 * Disposable tab view over a struct tab key, with a nullable current tab, a change event, and
 * per-tab listeners that can be activated and deactivated.
 */
using System;

namespace Script.UI_Script.Toolkit.Views
{
    public interface ITabListener
    {
        void Activate();
        void Deactivate();
    }

    public interface ITabViewComponent<T> : IDisposable where T : struct
    {
        T? CurrentTab { get; set; }

        event Action<T?> CurrentTabChanged;

        void SetListenerForTab(ITabListener listener, T tab);
    }
}
