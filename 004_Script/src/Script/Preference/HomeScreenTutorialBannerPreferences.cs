/*
 * A ScriptableObject that wraps the bool preference asset deciding whether the home screen
 * tutorial banner is shown. It maps that preference to and from TutorialBannerPreferencesData for
 * the preference framework.
 */
using System;
using Infohazard.Core;
using Script.Preference.Framework;
using UnityEngine;

namespace Script.Preference
{
    [CreateAssetMenu(fileName = nameof(HomeScreenTutorialBannerPreferences), menuName = "Preferences/" + nameof(HomeScreenTutorialBannerPreferences))]
    public class HomeScreenTutorialBannerPreferences : ScriptableObject, ITutorialBannerPreferences
    {
        private const string k_AssetSaveLocation = "Data/Preferences/" + nameof(HomeScreenTutorialBannerPreferences);

        /// <summary>
        /// The field is stored as ScriptableObject so Unity can serialize it; ShowBanner casts it
        /// and throws if the asset does not implement IPreference&lt;bool&gt;.
        /// </summary>
        [SerializeField, Expandable(false, k_AssetSaveLocation, true, false, new Type[] { typeof(IPreference<bool>) })]
        private ScriptableObject _showBanner;

        public IPreference<bool> ShowBanner => (IPreference<bool>)_showBanner;
        
        public TutorialBannerPreferencesData Data
        {
            get
            {
                // Builds a new snapshot on each read; edits to the snapshot need to be assigned
                // back.
                return new TutorialBannerPreferencesData()
                {
                    ShowBanner = ShowBanner.Value
                };
            }
            set
            {
                ShowBanner.Value = value.ShowBanner;
            }
        }

        /// <summary>
        /// The default comes from the wrapped preference's DefaultValue.
        /// </summary>
        public TutorialBannerPreferencesData DefaultData => new TutorialBannerPreferencesData
        {
            ShowBanner = ShowBanner.DefaultValue
        };
        
        public string Key => typeof(HomeScreenTutorialBannerPreferences).FullName;
    }
}
