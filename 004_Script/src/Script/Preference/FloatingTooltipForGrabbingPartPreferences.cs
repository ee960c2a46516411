/*
 * A ScriptableObject that wraps the bool preference asset recording whether the floating tooltip
 * for grabbing a part was dismissed. It maps that preference to and from
 * FloatingTooltipForGrabbingPartPreferencesData for the preference framework.
 */
using System;
using Infohazard.Core;
using Script.Preference.Framework;
using UnityEngine;

namespace Script.Preference
{
    public class FloatingTooltipForGrabbingPartPreferences : ScriptableObject, IFloatingTooltipForGrabbingPartPreferences
    {
        /// <summary>
        /// The path is built with nameof, so renaming the class also changes this location string.
        /// </summary>
        private const string k_AssetSaveLocation = "Data/Preferences/" + nameof(FloatingTooltipForGrabbingPartPreferences);

        /// <summary>
        /// The field is stored as ScriptableObject so Unity can serialize the reference; the
        /// HasDismissedTooltip getter casts it.
        /// </summary>
        [SerializeField, Expandable(false, k_AssetSaveLocation, true, false, new Type[] { typeof(IPreference<bool>) })]
        private ScriptableObject _hasDismissedTooltip;

        /// <summary>
        /// The cast throws if the assigned asset does not implement IPreference&lt;bool&gt;.
        /// </summary>
        public IPreference<bool> HasDismissedTooltip => (IPreference<bool>)_hasDismissedTooltip;

        public FloatingTooltipForGrabbingPartPreferencesData Data
        {
            get
            {
                // Returns a new copy on each read; writing to that copy changes nothing until it
                // is assigned back.
                return new FloatingTooltipForGrabbingPartPreferencesData()
                {
                    HasDismissedTooltip = HasDismissedTooltip.Value
                };
            }
            set
            {
                HasDismissedTooltip.Value = value.HasDismissedTooltip;
            }
        }

        /// <summary>
        /// Uses the wrapped preference's DefaultValue, so the asset configures the default.
        /// </summary>
        public FloatingTooltipForGrabbingPartPreferencesData DefaultData => new FloatingTooltipForGrabbingPartPreferencesData
        {
            HasDismissedTooltip = HasDismissedTooltip.DefaultValue
        };

        public string Key => typeof(FloatingTooltipForGrabbingPartPreferences).FullName;
    }
    
    public struct FloatingTooltipForGrabbingPartPreferencesData
    {
        public bool HasDismissedTooltip { get; set; }
    }
}
