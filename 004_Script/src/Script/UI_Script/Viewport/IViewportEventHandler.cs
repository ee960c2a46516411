using UnityEngine;

namespace Script.UI_Script.Viewport
{
    // A tool that sees the viewport's mouse events first; returning true consumes the event.
    public interface IViewportEventHandler
    {
        bool OnClick();
        bool OnDoubleClick();
        bool OnPress(bool isDown);
        bool OnDragStart();
        bool OnDrag(Vector2 delta);
        bool OnDragEnd();
        bool OnMouseMove(Vector2 delta);
    }
}
