/*
 * Preference asset holding a MyModelsSortType value, created from the Studio Preferences asset
 * menu.
 */
using Newtonsoft.Json;
using Script.Preference.Framework;
using Studio.NorveVik.Enums.Gallery;
using UnityEngine;

namespace Script.Preference.PreferenceTypes
{
    [CreateAssetMenu(menuName = "Studio/Preferences/MyModelsSortTypePreference")]
    public class MyModelsSortTypePreference : PreferenceBase<MyModelsSortType>
    {
    }
}
