/*
 * Pairs a size-unit choice and a lock-explanation flag, each kept in its own IPreference asset,
 * into one value struct that is read, written and reset together. The struct defines no equality
 * of its own, so comparisons fall back to the default value-type Equals.
 */
using Infohazard.Core;
using Script.Preference.Framework;
using UnityEngine;

namespace Script.Preference
{
    public struct ReferenceImagePreferencesData
    {
        public ReferenceImageSizeUnit SizeUnit { get; set; }
        public bool ShowLockExplanation { get; set; }
    }
    
    [CreateAssetMenu(fileName = "ReferenceImagePreferences", menuName = "Preferences/ReferenceImagePreferences")]
    public class ReferenceImagePreferences: ScriptableObject, IReferenceImagePreferences
    {
        /// <summary>
        /// Both assets are cast on each property access, and an asset of the wrong type throws
        /// InvalidCastException there.
        /// </summary>
        [SerializeField] [Expandable(false, "Data/Preferences/ReferenceImage", true, false, typeof(IPreference<ReferenceImageSizeUnit>))]
        private ScriptableObject _sizeUnitPreference;
        [SerializeField] [Expandable(false, "Data/Preferences/ReferenceImage", true, false, typeof(IPreference<bool>))]
        private ScriptableObject _showLockExplanationPreference;

        public IPreference<ReferenceImageSizeUnit> SizeUnit => (IPreference<ReferenceImageSizeUnit>)_sizeUnitPreference;
        public IPreference<bool> ShowLockExplanation => (IPreference<bool>)_showLockExplanationPreference;
        
        public ReferenceImagePreferencesData Data
        {
            get => new()
            {
                ShowLockExplanation = ShowLockExplanation.Value,
                SizeUnit = SizeUnit.Value,
            };
            // Writes both settings in turn, with no surrounding notification or batching.
            set
            {
                ShowLockExplanation.Value = value.ShowLockExplanation;
                SizeUnit.Value = value.SizeUnit;
            }
        }

        public ReferenceImagePreferencesData DefaultData => new()
        {
            SizeUnit = SizeUnit.DefaultValue,
            ShowLockExplanation = ShowLockExplanation.DefaultValue
        };
        /// <summary>
        /// Full type name, "Script.Preference.ReferenceImagePreferences".
        /// </summary>
        public string Key => typeof(ReferenceImagePreferences).FullName;
    }
}
