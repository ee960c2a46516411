/*
 * A ScriptableObject asset that gives the mouse wheel scroll speed for the current platform, with
 * both speeds serialized so each asset can tune them.
 */
using UnityEngine;

namespace Studio.UI
{
    public class ScrollSettings : ScriptableObject, IScrollSettings
    {
        [SerializeField]
        private float _scrollSpeedMac = 300f;
        [SerializeField]
        private float _scrollSpeedWindows = 900f;

        public float ScrollSpeed
        {
            get
            {
                // The macOS player and editor get the Mac value, and every other platform falls
                // back to the Windows value.
                switch (Application.platform)
                {
                    case RuntimePlatform.OSXPlayer:
                    case RuntimePlatform.OSXEditor:
                        return _scrollSpeedMac;
                    default:
                        return _scrollSpeedWindows;
                }
            }
        }
    }
}
