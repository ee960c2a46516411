/*
 * Keeps the origin indicator GameObject's visibility equal to the ShowOriginIndicator appearance
 * preference. The constructor applies the current value, Initialize follows later changes, and
 * Dispose stops following them.
 */
using System;
using Script.Preference.Framework;
using UnityEngine;
using Zenject;

namespace Script.Services
{
    public class OriginIndicatorService: IInitializable, IDisposable
    {
        public OriginIndicatorService(GameObject originIndicator,  Preferences preferences)
        {
            _originIndicator = originIndicator;
            _preferences = preferences;
            // Applied here so the indicator shows the right state even before Initialize
            // subscribes.
            originIndicator.SetActive(_preferences.Appearance.ShowOriginIndicator.Value);
        }

        private void AppearancePreferences_ShowOriginIndicatorChanged(bool previousValue, bool newValue)
        {
            _originIndicator.SetActive(newValue);
        }

        public void Initialize()
        {
            _preferences.Appearance.ShowOriginIndicator.ValueChanged += AppearancePreferences_ShowOriginIndicatorChanged;
        }

        public void Dispose()
        {
            _preferences.Appearance.ShowOriginIndicator.ValueChanged -= AppearancePreferences_ShowOriginIndicatorChanged;
        }
        
        private GameObject _originIndicator;
        private Preferences _preferences;
    }
}
