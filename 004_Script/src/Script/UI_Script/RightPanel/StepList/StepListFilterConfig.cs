/*
 * Holds the step list's three filter switches as a Unity asset and saves them as a JSON object in
 * PlayerPrefs under the type's name. Zenject's Initialize loads them once and logs any parse or
 * cast error instead of throwing. Callers change the fields, then call SaveToPlayerPrefs and
 * NotifyChanged; neither happens automatically. LoadFromPlayerPrefs is public and can be called
 * again to reload stored values.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;
using Zenject;

namespace Script.UI_Script.RightPanel.StepList
{
    [CreateAssetMenu(fileName = "StepListFilterConfig", menuName = "Studio/Config/StepListFilterConfig")]
    public class StepListFilterConfig : ScriptableObject, IInitializable
    {
        const string PlayerPrefKeyName = nameof(StepListFilterConfig);
        const string IsOnString = "isOn";
        const string AvailablePartsInBLString = "availablePartsInBL";
        const string WithinTheSelectedBuildingPaletteString = "withinTheSelectedBuildingPalette";
        
        public bool AvailablePartsInBL;
        public bool IsOn;
        public System.Action OnChanged;
        public bool WithinTheSelectedBuildingPalette;

        public void NotifyChanged()
        {
            OnChanged?.Invoke();
        }
        
        public void Initialize()
        {
            try
            {
                LoadFromPlayerPrefs();
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }

        public void SaveToPlayerPrefs()
        {
            // Keys must match those LoadFromPlayerPrefs reads, or stored settings won't load back.
            JObject preference = new()
            {
                [IsOnString] = IsOn,
                [AvailablePartsInBLString] = AvailablePartsInBL,
                [WithinTheSelectedBuildingPaletteString] = WithinTheSelectedBuildingPalette
            };
            
            PlayerPrefs.SetString(PlayerPrefKeyName, preference.ToString());
        }

        public void LoadFromPlayerPrefs()
        {
            string preferenceString = PlayerPrefs.GetString(PlayerPrefKeyName);
            
            // With nothing stored, every field keeps its asset value.
            if(string.IsNullOrEmpty(preferenceString))
            {
                return;
            }
            
            JObject preference = JObject.Parse(preferenceString);
            // Missing keys leave their fields unchanged; a non-boolean value throws from the cast.
            if(preference.TryGetValue(IsOnString, out JToken isOnToken))
            {
                IsOn = (bool)isOnToken;
            }
            if(preference.TryGetValue(AvailablePartsInBLString, out JToken availablePartsInBLToken))
            {
                AvailablePartsInBL = (bool)availablePartsInBLToken;
            }
            if(preference.TryGetValue(WithinTheSelectedBuildingPaletteString, out JToken withinTheSelectedBuildingPaletteToken))
            {
                WithinTheSelectedBuildingPalette = (bool)withinTheSelectedBuildingPaletteToken;
            }
        }
    }
}
