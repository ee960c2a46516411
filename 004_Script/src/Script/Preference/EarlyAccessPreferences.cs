/*
 * A ScriptableObject asset that wraps a single bool preference asset for the feedback banner and
 * converts it to and from an EarlyAccessPreferencesData snapshot for the preference framework.
 */
using System;
using Infohazard.Core;
using Script.Preference.Framework;
using UnityEngine;

namespace Script.Preference
{
    [CreateAssetMenu(fileName = "EarlyAccessPreferences", menuName = "Preferences/EarlyAccessPreferences")]
    public class EarlyAccessPreferences : ScriptableObject, IEarlyAccessPreferences
    {
        private const string k_AssetSaveLocation = "Data/Preferences/EarlyAccessPreferences";

        /// <summary>
        /// The field is typed ScriptableObject because Unity serializes object references, not
        /// interfaces.
        /// </summary>
        [SerializeField, Expandable(false, k_AssetSaveLocation, true, false, new Type[] { typeof(IPreference<bool>) })]
        private ScriptableObject _showFeedbackBanner;

        /// <summary>
        /// The cast throws InvalidCastException if the assigned asset does not implement
        /// IPreference&lt;bool&gt;.
        /// </summary>
        public IPreference<bool> ShowFeedbackBanner => (IPreference<bool>)_showFeedbackBanner;
        
        public EarlyAccessPreferencesData Data
        {
            get
            {
                // Each read builds a new struct, so changing the returned copy has no effect until
                // it is assigned back to Data.
                return new EarlyAccessPreferencesData()
                {
                    ShowFeedbackBanner = ShowFeedbackBanner.Value
                };
            }
            set
            {
                ShowFeedbackBanner.Value = value.ShowFeedbackBanner;
            }
        }

        /// <summary>
        /// Defaults come from the wrapped preference's own DefaultValue, not from this class.
        /// </summary>
        public EarlyAccessPreferencesData DefaultData => new EarlyAccessPreferencesData
        {
            ShowFeedbackBanner = ShowFeedbackBanner.DefaultValue
        };
        
        public string Key => typeof(EarlyAccessPreferences).FullName;
    }
    
    public struct EarlyAccessPreferencesData
    {
        public bool ShowFeedbackBanner { get; set; }
    }
}
