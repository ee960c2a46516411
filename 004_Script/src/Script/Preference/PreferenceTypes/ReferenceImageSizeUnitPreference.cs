/*
 * Preference asset holding a ReferenceImageSizeUnit value, made from the Studio Preferences asset
 * menu.
 */
using Script.Preference.Framework;
using UnityEngine;

namespace Script.Preference.PreferenceTypes
{
    [CreateAssetMenu(menuName = "Studio/Preferences/ReferenceImageSizeUnitPreference")]
    public class ReferenceImageSizeUnitPreference : PreferenceBase<ReferenceImageSizeUnit>
    {
        
    }
}
