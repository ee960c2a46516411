/*
 * Preference asset holding a bool, created from the Studio Preferences asset menu.
 */
using Newtonsoft.Json;
using Script.Preference.Framework;
using UnityEngine;

namespace Script.Preference.PreferenceTypes
{
    [CreateAssetMenu(menuName = "Studio/Preferences/BoolPreference")]
    public class BoolPreference : PreferenceBase<bool>
    {
    }
}
