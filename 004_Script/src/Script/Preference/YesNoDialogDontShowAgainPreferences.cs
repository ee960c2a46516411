/*
 * Holds the don't-show-again flags for three yes/no dialogs. A struct snapshot holds the three
 * flags, and a ScriptableObject implementing IPreferences maps it to bool preference assets. The
 * ScriptableObject builds defaults from each asset's DefaultValue and uses its full type name as
 * the key. A preference manager can therefore load and save all three flags as one serialized
 * string.
 */
using System;
using Infohazard.Core;
using Script.Preference.Framework;
using Script.Preference.PreferenceTypes;
using UnityEngine;

namespace Script.Preference
{
    public struct YesNoDialogDontShowAgainPreferencesData
    {
        public bool DontShowInstGeneratingSteps { get; set; }
        public bool DontShowInstReorderSortByOption { get; set; }
        public bool DontShowLEGOSetPaletteMessage { get; set; }
    }

    [CreateAssetMenu(fileName = "YesNoDialogDontShowAgainPreferences", menuName = "Preferences/YesNoDialogDontShowAgainPreferences")]
    public class YesNoDialogDontShowAgainPreferences : ScriptableObject, IPreferences<YesNoDialogDontShowAgainPreferencesData>
    {
        /// <summary>
        /// The first two flags are typed BoolPreference and need no cast; the third is a
        /// ScriptableObject cast to IPreference&lt;bool&gt; in its property.
        /// </summary>
        [SerializeField]
        private BoolPreference _dontShowInstGeneratingSteps = null;
        
        [SerializeField]
        private BoolPreference _dontShowInstReorderSortByOption = null;
        
        [SerializeField, Expandable(false, null, true, false, new Type[] { typeof(IPreference<bool>) })]
        private ScriptableObject _dontShowLEGOSetPaletteMessage = null;
        
        public IPreference<bool> DontShowInstGeneratingSteps => _dontShowInstGeneratingSteps;
        public IPreference<bool> DontShowInstReorderSortByOption => _dontShowInstReorderSortByOption;
        /// <summary>
        /// Throws if the assigned asset is not an IPreference&lt;bool&gt;, and yields null if
        /// nothing is assigned.
        /// </summary>
        public IPreference<bool> DontShowLEGOSetPaletteMessage => (IPreference<bool>)_dontShowLEGOSetPaletteMessage;

        public YesNoDialogDontShowAgainPreferencesData Data {
            // Reading Data with any field left unassigned throws, because each property is
            // dereferenced here.
            get => new YesNoDialogDontShowAgainPreferencesData
            {
                DontShowInstGeneratingSteps = DontShowInstGeneratingSteps.Value,
                DontShowInstReorderSortByOption = DontShowInstReorderSortByOption.Value,
                DontShowLEGOSetPaletteMessage = DontShowLEGOSetPaletteMessage.Value 
            };
            // Assigned one flag at a time in declaration order; each preference raises its own
            // change events, and only for values that differ.
            set
            {
                DontShowInstGeneratingSteps.Value = value.DontShowInstGeneratingSteps;
                DontShowInstReorderSortByOption.Value = value.DontShowInstReorderSortByOption;
                DontShowLEGOSetPaletteMessage.Value = value.DontShowLEGOSetPaletteMessage;
            }
        }

        public YesNoDialogDontShowAgainPreferencesData DefaultData => new YesNoDialogDontShowAgainPreferencesData
        {
            DontShowInstGeneratingSteps = DontShowInstGeneratingSteps.DefaultValue,
            DontShowInstReorderSortByOption = DontShowInstReorderSortByOption.DefaultValue,
            DontShowLEGOSetPaletteMessage = DontShowLEGOSetPaletteMessage.DefaultValue
        };

        /// <summary>
        /// Key is the full type name, so renaming or moving the class loses access to data saved
        /// under the previous key.
        /// </summary>
        public string Key => typeof(YesNoDialogDontShowAgainPreferences).FullName;
    }
}
