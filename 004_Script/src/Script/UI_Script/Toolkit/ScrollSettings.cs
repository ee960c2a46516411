/*
 * Scroll speed asset: the macOS editor and player use the Mac value, and every other platform
 * falls back to the Windows value.
 */
using UnityEngine;

namespace Script.UI_Script.Toolkit {
    public class ScrollSettings : ScriptableObject, IScrollSettings {
        [SerializeField] private float _scrollSpeedMac = 300f;
        [SerializeField] private float _scrollSpeedWindows = 900f;

        public float ScrollSpeed => Application.platform switch {
            RuntimePlatform.OSXEditor or RuntimePlatform.OSXPlayer => _scrollSpeedMac,
            _ => _scrollSpeedWindows
        };
    }
}
