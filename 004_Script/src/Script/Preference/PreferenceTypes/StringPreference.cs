/*
 * Preference asset holding a string, made from the Studio Preferences menu.
 */
using Script.Preference.Framework;
using UnityEngine;

namespace Script.Preference.PreferenceTypes
{
    [CreateAssetMenu(menuName = "Studio/Preferences/StringPreference")]
    public class StringPreference : PreferenceBase<string>
    {
    }
}
