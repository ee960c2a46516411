/*
 * Groups the base plate preferences as inspector-assigned preference assets: hidden, auto-sized,
 * and manual stud width on X and Z. It exposes them as one BasePlatePreferencesData value for
 * reading, writing and defaults, and keeps the manual sizes even and at least 2. Initialize hooks
 * ValidateSize onto both size preferences' ValueChanging events and Dispose unhooks them, so the
 * size rule applies only between those two calls. Zenject calls both through IInitializable and
 * IDisposable when the object is bound in a container.
 */
using System;
using Infohazard.Core;
using Script.Preference.Framework;
using UnityEngine;
using Zenject;

namespace Script.Preference
{
    [CreateAssetMenu(fileName = "BasePlatePreferences", menuName = "Preferences/BasePlatePreferences")]
    public class BasePlatePreferences : ScriptableObject, IBasePlatePreferences, IInitializable, IDisposable
    {
        private const string k_AssetSaveLocation = "Data/Preferences/BasePlatePreferences";

        [SerializeField, Expandable(false, k_AssetSaveLocation, true, false, typeof(IPreference<bool>))]
        private ScriptableObject _isHidden;

        [SerializeField, Expandable(false, k_AssetSaveLocation, true, false, typeof(IPreference<bool>))]
        private ScriptableObject _isAutoSized;

        [SerializeField, Expandable(false, k_AssetSaveLocation, true, false, typeof(IPreference<int>))]
        private ScriptableObject _manualStudSizeX;

        [SerializeField, Expandable(false, k_AssetSaveLocation, true, false, typeof(IPreference<int>))]
        private ScriptableObject _manualStudSizeZ;

        /// <summary>
        /// Each property is null when its asset does not implement the expected preference type.
        /// </summary>
        public IPreference<bool> IsHidden => _isHidden as IPreference<bool>;
        public IPreference<bool> IsAutoSized => _isAutoSized as IPreference<bool>;
        public IPreference<int> ManualStudSizeX => _manualStudSizeX as IPreference<int>;
        public IPreference<int> ManualStudSizeZ => _manualStudSizeZ as IPreference<int>;

        public BasePlatePreferencesData Data
        {
            get => new BasePlatePreferencesData
            {
                IsHidden = IsHidden.Value,
                IsAutoSized = IsAutoSized.Value,
                ManualStudSizeX = ManualStudSizeX.Value,
                ManualStudSizeZ = ManualStudSizeZ.Value
            };
            // If the size preferences raise ValueChanging for these assignments after Initialize,
            // reading Data back can return adjusted sizes rather than the ones written.
            set
            {
                IsHidden.Value = value.IsHidden;
                IsAutoSized.Value = value.IsAutoSized;
                ManualStudSizeX.Value = value.ManualStudSizeX;
                ManualStudSizeZ.Value = value.ManualStudSizeZ;
            }
        }

        public BasePlatePreferencesData DefaultData => new()
        {
            IsHidden = IsHidden.DefaultValue,
            IsAutoSized = IsAutoSized.DefaultValue,
            ManualStudSizeX = ManualStudSizeX.DefaultValue,
            ManualStudSizeZ = ManualStudSizeZ.DefaultValue,
        };

        public string Key => typeof(BasePlatePreferences).FullName;

        public void Initialize()
        {
            ManualStudSizeX.ValueChanging += ValidateSize;
            ManualStudSizeZ.ValueChanging += ValidateSize;
        }

        public void Dispose()
        {
            ManualStudSizeX.ValueChanging -= ValidateSize;
            ManualStudSizeZ.ValueChanging -= ValidateSize;
        }

        /// <summary>
        /// Adjusts the incoming value through ref and never reads oldValue. For example, 7 becomes
        /// 6, and 1 becomes 0 and is then raised to 2. C# remainder keeps the sign, so for -3 the
        /// remainder is -1, the odd step is skipped, and the clamp turns -3 into 2.
        /// </summary>
        private static void ValidateSize(int oldValue, ref int newValue)
        {
            if (newValue % 2 == 1)
            {
                newValue = newValue - 1;
            }

            if (newValue < 2)
            {
                newValue = 2;
            }
        }
    }

    public struct BasePlatePreferencesData
    {
        public bool IsHidden { get; set; }
        public bool IsAutoSized { get; set; }
        public int ManualStudSizeX { get; set; }
        public int ManualStudSizeZ { get; set; }

        /// <summary>
        /// Field-wise equality over all four values; GetHashCode combines the same four.
        /// </summary>
        public bool Equals(BasePlatePreferencesData other)
        {
            return IsHidden == other.IsHidden && IsAutoSized == other.IsAutoSized &&
                   ManualStudSizeX == other.ManualStudSizeX && ManualStudSizeZ == other.ManualStudSizeZ;
        }

        public override bool Equals(object obj)
        {
            if (obj is BasePlatePreferencesData other)
            {
                return Equals(other);
            }

            return false;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(IsHidden, IsAutoSized, ManualStudSizeX, ManualStudSizeZ);
        }
    }
}
