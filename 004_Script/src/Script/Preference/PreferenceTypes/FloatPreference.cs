/*
 * Preference asset holding a float, made from the Studio Preferences menu.
 */
using Script.Preference.Framework;
using UnityEngine;

namespace Script.Preference.PreferenceTypes
{
    [CreateAssetMenu(menuName = "Studio/Preferences/FloatPreference")]
    public class FloatPreference : PreferenceBase<float>
    {
    }
}
