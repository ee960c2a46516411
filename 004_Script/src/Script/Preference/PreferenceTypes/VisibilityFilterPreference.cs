/*
 * Preference asset holding a VisibilityFilter value, created from the Studio Preferences asset
 * menu.
 */
using Newtonsoft.Json;
using Script.Preference.Framework;
using Studio.NorveVik.Enums.Gallery;
using UnityEngine;

namespace Script.Preference.PreferenceTypes
{
    [CreateAssetMenu(menuName = "Studio/Preferences/VisibilityFilterPreference")]
    public class VisibilityFilterPreference : PreferenceBase<VisibilityFilter>
    {
    }
}
