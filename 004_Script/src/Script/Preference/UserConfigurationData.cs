/*
 * Groups the analytics consent preferences. A struct snapshot holds three flags: opted in, opt-in
 * dialog shown, and data tracked before. A ScriptableObject maps that snapshot to three referenced
 * bool preference assets. Defaults come from each asset's DefaultValue, and the storage key is the
 * class's full name.
 */
using Infohazard.Core;
using Script.Preference.Framework;
using UnityEngine;

namespace Script.Preference
{
    public struct UnityAnalyticsPreferencesData
    {
        public bool IsOptedIn { get; set; }
        public bool HasDisplayedOptInDialog { get; set; }
        public bool HasPreviouslyTrackedData { get; set; }
    }

    public class UnityAnalyticsPreferences : ScriptableObject, IUnityAnalyticsPreferences
    {
        private const string k_AssetSaveLocation = "Data/Preferences/UnityAnalyticsPreferences";
        
        /// <summary>
        /// Held as ScriptableObject so the inspector can take the asset; the properties below cast
        /// it to IPreference&lt;bool&gt; and throw for an asset of another type.
        /// </summary>
        [SerializeField, Expandable(false, k_AssetSaveLocation, true, false, new[] { typeof(IPreference<bool>) })]
        private ScriptableObject _isOptedIn = null;
        
        [SerializeField, Expandable(false, k_AssetSaveLocation, true, false, new[] { typeof(IPreference<bool>) })]
        private ScriptableObject _hasDisplayedOptInDialog = null;
        
        [SerializeField, Expandable(false, k_AssetSaveLocation, true, false, new[] { typeof(IPreference<bool>) })]
        private ScriptableObject _hasPreviouslyTrackedData = null;
        
        public IPreference<bool> IsOptedIn => (IPreference<bool>) _isOptedIn;
        public IPreference<bool> HasDisplayedOptInDialog => (IPreference<bool>) _hasDisplayedOptInDialog;
        public IPreference<bool> HasPreviouslyTrackedData => (IPreference<bool>) _hasPreviouslyTrackedData;

        public UnityAnalyticsPreferencesData Data { 
            // Each get builds a new snapshot from the three current values; changing it later does
            // not touch the assets.
            get => new UnityAnalyticsPreferencesData
            {
                IsOptedIn = IsOptedIn.Value,
                HasDisplayedOptInDialog = HasDisplayedOptInDialog.Value,
                HasPreviouslyTrackedData = HasPreviouslyTrackedData.Value
            };
            // Flags are assigned one at a time in this order, so a listener on IsOptedIn runs
            // while the other two still hold their old values.
            set
            {
                IsOptedIn.Value = value.IsOptedIn;
                HasDisplayedOptInDialog.Value = value.HasDisplayedOptInDialog;
                HasPreviouslyTrackedData.Value = value.HasPreviouslyTrackedData;
            }
        }

        public UnityAnalyticsPreferencesData DefaultData => new UnityAnalyticsPreferencesData
        {
            IsOptedIn = IsOptedIn.DefaultValue,
            HasDisplayedOptInDialog = HasDisplayedOptInDialog.DefaultValue,
            HasPreviouslyTrackedData = HasPreviouslyTrackedData.DefaultValue
        };

        /// <summary>
        /// Renaming or moving the class changes this key and orphans previously stored data.
        /// </summary>
        public string Key => typeof(UnityAnalyticsPreferences).FullName;
    }
}
