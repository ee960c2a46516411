/*
 * Defines the tutorial preferences. A struct snapshot holds one completion flag. A
 * ScriptableObject builds that snapshot from a referenced bool preference asset and writes it back
 * through the asset's Value. The ScriptableObject also supplies the default snapshot from the
 * asset's DefaultValue, and a storage key taken from its own full type name.
 */
using Infohazard.Core;
using Script.Preference.Framework;
using UnityEngine;

namespace Script.Preference
{
    public struct TutorialConfigurationData
    {
        public bool CompletedSnailTutorial { get; set; }

        public bool Equals(TutorialConfigurationData other)
        {
            return CompletedSnailTutorial == other.CompletedSnailTutorial;
        }

        public override bool Equals(object obj)
        {
            return obj is TutorialConfigurationData other && Equals(other);
        }

        public override int GetHashCode()
        {
            return CompletedSnailTutorial.GetHashCode();
        }
    }

    [CreateAssetMenu(fileName = "TutorialConfiguration", menuName = "Preferences/TutorialConfiguration")]
    public class TutorialState : ScriptableObject, ITutorialState
    {
        private const string k_AssetSaveLocation = "Data/Preferences/TutorialConfiguration";

        [SerializeField, Expandable(false, k_AssetSaveLocation, true, false, new[] { typeof(IPreference<bool>) })]
        private ScriptableObject _completedSnailTutorial;

        /// <summary>
        /// The field is typed ScriptableObject for the inspector; this cast throws if the assigned
        /// asset is not an IPreference&lt;bool&gt;.
        /// </summary>
        public IPreference<bool> CompletedSnailTutorial => (IPreference<bool>) _completedSnailTutorial;

        public TutorialConfigurationData Data
        {
            get => new TutorialConfigurationData
            {
                CompletedSnailTutorial = CompletedSnailTutorial.Value
            };
            // Goes through the preference's Value setter, so its change listeners run for a
            // differing value.
            set => CompletedSnailTutorial.Value = value.CompletedSnailTutorial;
        }

        public TutorialConfigurationData DefaultData => new TutorialConfigurationData
        {
            CompletedSnailTutorial = CompletedSnailTutorial.DefaultValue
        };

        /// <summary>
        /// Derived from the class's full name, so renaming or moving TutorialState changes the key
        /// and data stored under the old key is no longer found.
        /// </summary>
        public string Key => typeof(TutorialState).FullName;
    }
}
