/*
 * Preference asset holding a SortType value, created from the Studio Preferences menu.
 */
using Studio.NorveVik.Enums.Gallery;
using Newtonsoft.Json;
using Script.Preference.Framework;
using UnityEngine;

namespace Script.Preference.PreferenceTypes
{
    [CreateAssetMenu(menuName = "Studio/Preferences/SortTypePreference")]
    public class SortTypePreference : PreferenceBase<SortType>
    {
        
    }
}
