/*
 * Preference asset holding a set sort type enum value, created from the Studio Preferences asset
 * menu.
 */
using Newtonsoft.Json;
using Script.Preference.Framework;
using Script.Services.LEGOSetImport;
using UnityEngine;

namespace Script.Preference.PreferenceTypes
{
    [CreateAssetMenu(menuName = "Studio/Preferences/LEGOSetSortTypePreference")]
    public class LEGOSetSortTypePreference : PreferenceBase<LEGOSetSortType>
    {
    }
}
