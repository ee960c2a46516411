/*
 * Preference asset holding an int, created from the Studio Preferences asset menu.
 */
using Newtonsoft.Json;
using Script.Preference.Framework;
using UnityEngine;

namespace Script.Preference.PreferenceTypes
{
    [CreateAssetMenu(menuName = "Studio/Preferences/IntPreference")]
    public class IntPreference : PreferenceBase<int>
    {

    }
}
