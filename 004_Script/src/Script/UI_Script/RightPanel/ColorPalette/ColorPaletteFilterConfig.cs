/*
 * Holds the colour palette's three filter switches as a Unity asset, saves them as a JSON object
 * in PlayerPrefs, and tells listeners through OnChanged. Zenject calls Init to supply Preferences,
 * then Initialize, which loads the JSON. Only when no isOn value was stored does it fall back to
 * an obsolete Preferences setting that hides unavailable colours. Callers change the fields, then
 * call SaveToPlayerPrefs and NotifyChanged themselves. Load errors, such as bad JSON or
 * Preferences not injected, are logged rather than thrown.
 */
using System;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Zenject;

namespace Script.UI_Script.RightPanel.ColorPalette
{
    [CreateAssetMenu(fileName = "Data", menuName = "Studio/Config/ColorPaletteFilterConfig")]
    public class ColorPaletteFilterConfig : ScriptableObject, IInitializable
    {
        const string PlayerPrefKeyName = nameof(ColorPaletteFilterConfig);
        const string IsOnString = "isOn";
        const string AvailableColorsInBLString = "availableColorsInBL";
        const string WithinTheSelectedBuildingPaletteString = "withinTheSelectedBuildingPalette";
        
        const string k_NullPreferenceErrorMessage = $"{nameof(Preferences)} has not be bound before " +
                                                    $"binding this ColorPaletteFilterConfig.";
        
        Preferences _preferences;
        
        /// <summary>
        /// True only when isOn was found in the stored JSON; it decides whether the obsolete
        /// setting is consulted.
        /// </summary>
        public bool IsLoadedFromPlayerPrefs { get; set; }
        public bool AvailableColorsInBL;
        public bool IsOn;
        public Action OnChanged;
        public bool WithinTheSelectedBuildingPalette;

        public void NotifyChanged()
        {
            OnChanged?.Invoke();
        }

        public void SaveToPlayerPrefs()
        {
            // Keys must match those LoadFromPlayerPrefs reads, or stored settings won't load back.
            JObject preference = new()
            {
                [IsOnString] = IsOn,
                [AvailableColorsInBLString] = AvailableColorsInBL,
                [WithinTheSelectedBuildingPaletteString] = WithinTheSelectedBuildingPalette
            };

            PlayerPrefs.SetString(PlayerPrefKeyName, preference.ToString());
        }

        void LoadFromPlayerPrefs()
        {
            string preferenceString = PlayerPrefs.GetString(PlayerPrefKeyName);

            // With nothing stored, fields keep their asset values and IsLoadedFromPlayerPrefs
            // stays false.
            if(string.IsNullOrEmpty(preferenceString))
            {
                return;
            }

            JObject preference = JObject.Parse(preferenceString);
            // Each key is optional, so a missing key keeps its field's value. A non-boolean value
            // makes the cast throw, and Initialize logs it.
            if(preference.TryGetValue(IsOnString,
                out JToken isOnToken))
            {
                IsOn = (bool)isOnToken;
                IsLoadedFromPlayerPrefs = true;
            }

            if(preference.TryGetValue(AvailableColorsInBLString,
                out JToken availableColorsInBLToken))
            {
                AvailableColorsInBL = (bool)availableColorsInBLToken;
            }

            if(preference.TryGetValue(WithinTheSelectedBuildingPaletteString,
                out JToken withinTheSelectedBuildingPaletteToken))
            {
                WithinTheSelectedBuildingPalette = (bool)withinTheSelectedBuildingPaletteToken;
            }
        }

        void LoadDeprecatedColorPalettePreferenceSetting(Preferences preferences)
        {
            // Throws so a Preferences binding that was never injected shows in Initialize's log.
            if(preferences == null)
            {
                throw new ZenjectException(k_NullPreferenceErrorMessage);
            }
            #pragma warning disable CS0618
            // The obsolete setting can only turn filtering on and limit colours to those available
            // in BL; when it is off, nothing changes.
            if(!preferences.BelleMexConfig.IsHideUnAvailableColor)
            #pragma warning restore CS0618
            {
                return;
            }

            IsOn = true;
            AvailableColorsInBL = true;
        }
        
        [Inject]
        public void Init(
            Preferences preferences)
        {
            _preferences = preferences;
        }
        
        public void Initialize()
        {
            try
            {
                LoadFromPlayerPrefs();

                if(IsLoadedFromPlayerPrefs)
                {
                    return;
                }

                LoadDeprecatedColorPalettePreferenceSetting(_preferences);
            }
            catch(Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
