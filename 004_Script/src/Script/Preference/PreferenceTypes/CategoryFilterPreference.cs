/*
 * Exposes a CategoryFilter preference as a ScriptableObject asset that can be created from the
 * editor menu.
 */
using Studio.NorveVik.Enums.Gallery;
using UnityEngine;

namespace Script.Preference.PreferenceTypes
{
    [CreateAssetMenu(menuName = "Studio/Preferences/CategoryFilterPreference")]
    public class CategoryFilterPreference : Framework.PreferenceBase<CategoryFilter>
    {
    }
}
