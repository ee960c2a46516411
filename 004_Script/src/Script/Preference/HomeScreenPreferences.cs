/*
 * A ScriptableObject that wraps two bool preference assets: whether to show the home screen on
 * start and whether this is the first launch. It converts them to and from
 * HomeScreenPreferencesData for the preference framework. The data struct gives value equality
 * over both flags.
 */
using System;
using Infohazard.Core;
using Script.Preference.Framework;
using UnityEngine;

namespace Script.Preference
{
    [CreateAssetMenu(fileName = nameof(HomeScreenPreferences), menuName = "Preferences/" + nameof(HomeScreenPreferences))]
    public class HomeScreenPreferences : ScriptableObject, IHomeScreenPreferences
    {
        private const string k_AssetSaveLocation = "Data/Preferences/" + nameof(HomeScreenPreferences);

        /// <summary>
        /// Both fields are stored as ScriptableObject so Unity can serialize them; the ShowOnStart
        /// and IsFirstLaunch getters cast them.
        /// </summary>
        [SerializeField, Expandable(false, k_AssetSaveLocation, true, false, new Type[] { typeof(IPreference<bool>) })]
        private ScriptableObject _showOnStart;
        
        [SerializeField, Expandable(false, k_AssetSaveLocation, true, false, new Type[] { typeof(IPreference<bool>) })]
        private ScriptableObject _isFirstLaunch;

        /// <summary>
        /// The casts throw InvalidCastException if an assigned asset does not implement
        /// IPreference&lt;bool&gt;.
        /// </summary>
        public IPreference<bool> ShowOnStart => (IPreference<bool>)_showOnStart;
        public IPreference<bool> IsFirstLaunch => (IPreference<bool>)_isFirstLaunch;

        public HomeScreenPreferencesData Data
        {
            get
            {
                // Returns a fresh copy on each read; changes to the copy need to be assigned back
                // through Data.
                return new HomeScreenPreferencesData()
                {
                    ShowOnStart = ShowOnStart.Value,
                    IsFirstLaunch = IsFirstLaunch.Value,
                };
            }
            // Writes ShowOnStart and then IsFirstLaunch, so any listener on the first preference
            // runs while the second still holds its old value.
            set
            {
                ShowOnStart.Value = value.ShowOnStart;
                IsFirstLaunch.Value = value.IsFirstLaunch;
            }
        }

        /// <summary>
        /// Defaults come from each wrapped preference's DefaultValue.
        /// </summary>
        public HomeScreenPreferencesData DefaultData => new HomeScreenPreferencesData
        {
            ShowOnStart = ShowOnStart.DefaultValue,
            IsFirstLaunch = IsFirstLaunch.DefaultValue,
        };

        public string Key => typeof(HomeScreenPreferences).FullName;
    }
    
    /// <summary>
    /// Implements IEquatable so comparing two snapshots avoids boxing.
    /// </summary>
    public struct HomeScreenPreferencesData : IEquatable<HomeScreenPreferencesData>
    {
        public bool ShowOnStart { get; set; }
        public bool IsFirstLaunch { get; set; }

        public bool Equals(HomeScreenPreferencesData other)
        {
            // Two snapshots are equal only when both flags match.
            return ShowOnStart == other.ShowOnStart && IsFirstLaunch == other.IsFirstLaunch;
        }

        public override bool Equals(object obj)
        {
            return obj is HomeScreenPreferencesData other && Equals(other);
        }

        public override int GetHashCode()
        {
            // Hashes the same two flags that Equals compares, so it stays consistent with Equals.
            return HashCode.Combine(ShowOnStart, IsFirstLaunch);
        }
    }
}
