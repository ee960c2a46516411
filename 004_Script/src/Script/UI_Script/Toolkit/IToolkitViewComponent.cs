/*
 * View component that exposes its root UI Toolkit VisualElement.
 */
using UnityEngine.UIElements;

namespace Script.UI_Script.Toolkit
{
    public interface IToolkitViewComponent
    {
        VisualElement RootElement { get; }
    }
}
