/*
 * Holds a zoom factor clamped to ZoomMinValue–ZoomMaxValue. TryZoomIn and TryZoomOut step it by
 * ZoomSpeed, and TrySetZoomValue sets it directly. Every assignment raises ZoomValueChanged and
 * returns the clamped result.
 */
using System;
using UnityEngine;

namespace Script.InstructionMaker
{
    public class Ins_PageDesignZoomController : IZoomController
    {
        public float ZoomValue
        {
            get { return _zoomValue; }
            private set
            {
                _zoomValue = value;
                // Clamping happens after assignment, e.g. 4.95 zoomed in by 0.1 becomes 5.05 and
                // then 5.
                if (_zoomValue > ZoomMaxValue) _zoomValue = ZoomMaxValue;
                if (_zoomValue < ZoomMinValue) _zoomValue = ZoomMinValue;
                            
                // Raised on every set, even when clamping leaves the value unchanged.
                ZoomValueChanged?.Invoke();
            }
        }

        public float ZoomSpeed { get; set; } = 0.1f;
        public float ZoomMinValue { get; set; } = 0.1f;
        public float ZoomMaxValue { get; set; } = 5f;
        
        private float _zoomValue = 1f;

        public float TryZoomIn()
        {
            ZoomValue += ZoomSpeed;
            return ZoomValue;
        }

        public float TryZoomOut()
        {
            ZoomValue -= ZoomSpeed;
            return ZoomValue;
        }

        public float TrySetZoomValue(float value)
        {
            ZoomValue = value;
            return ZoomValue;
        }

        public Action ZoomValueChanged { get; set; }
    }
}
