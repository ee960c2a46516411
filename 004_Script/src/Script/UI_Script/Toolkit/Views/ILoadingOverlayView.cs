/*
 * Declares a loading overlay with settable label text, whose factory takes that text as its one
 * argument.
 */
using Zenject;

namespace Script.UI_Script.Toolkit.Views
{
    public interface ILoadingOverlayView : IView
    {
        string LabelText { get; set; }

        public class Factory : PlaceholderFactory<string, ILoadingOverlayView>
        {
        }
    }
}
