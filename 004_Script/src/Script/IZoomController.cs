/*
 * Zoom control whose Try methods return floats; limits and speed are settable, ZoomValue is
 * read-only.
 */
using System;

namespace Script
{
    public interface IZoomController
    {
        float TryZoomIn();
        float TryZoomOut();
        float TrySetZoomValue(float value);

        float ZoomMinValue { get; set; }
        float ZoomMaxValue { get; set; }
        float ZoomValue { get; }
        float ZoomSpeed { get; set; }

        Action ZoomValueChanged { get; set; }
    }
}
