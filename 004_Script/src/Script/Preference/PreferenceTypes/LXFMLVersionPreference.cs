/*
 * Preference asset holding an LXFMLVersion value, created from the Studio Preferences asset menu
 * entry.
 */
using Newtonsoft.Json;
using Script.Preference.Framework;
using Script.UI_Script.Exporter;
using UnityEngine;

namespace Script.Preference.PreferenceTypes
{
    [CreateAssetMenu(menuName = "Studio/Preferences/LXFMLVersionPreference")]
    public class LXFMLVersionPreference : PreferenceBase<LXFMLVersion>
    {
        
    }
}
