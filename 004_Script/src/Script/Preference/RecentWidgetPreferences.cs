/*
 * Groups a widget's size, position and hidden flag, each backed by its own IPreference asset, into
 * one struct that can be read, written and reset as a whole. The ScriptableObject casts each
 * serialized asset to its IPreference type, builds snapshots from Value or DefaultValue, and
 * writes snapshots back field by field. The struct gives value equality and a hash over all five
 * fields, so callers can tell whether two snapshots differ. This class raises no event itself.
 */
using System;
using Infohazard.Core;
using Script.Preference.Framework;
using UnityEngine;

namespace Script.Preference
{
    /// <summary>
    /// Equality checks all five fields, so two snapshots that differ only in IsHidden are unequal.
    /// </summary>
    public struct RecentWidgetPreferencesData : IEquatable<RecentWidgetPreferencesData>
    {
        public int       Width  { get; set; }
        public int       Height { get; set; }
        public int       PosX   { get; set; }
        public int       PosY   { get; set; }
        public bool      IsHidden  { get; set; }
        public bool Equals(RecentWidgetPreferencesData other)
        {
            return Width == other.Width && Height == other.Height && PosX == other.PosX && PosY == other.PosY && IsHidden == other.IsHidden;
        }

        public override bool Equals(object obj)
        {
            return obj is RecentWidgetPreferencesData other && Equals(other);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Width, Height, PosX, PosY, IsHidden);
        }
    }

    [CreateAssetMenu(fileName = "RecentWidgetPreferences", menuName = "Preferences/RecentWidgetPreferences")]
    public class RecentWidgetPreferences: ScriptableObject, IRecentWidgetPreferences
    {
        private const string k_AssetSaveLocation = "Data/Preferences/RecentWidgetPreferences";

        /// <summary>
        /// Serialized as plain ScriptableObject references. The matching properties cast them, so a
        /// wrong asset type fails with InvalidCastException when read, and an empty field fails
        /// with NullReferenceException once .Value is used.
        /// </summary>
        [SerializeField] [Expandable(false, k_AssetSaveLocation, true, false, typeof(IPreference<int>))]
        private ScriptableObject _width;
        [SerializeField] [Expandable(false, k_AssetSaveLocation, true, false, typeof(IPreference<int>))]
        private ScriptableObject _height;
        [SerializeField] [Expandable(false, k_AssetSaveLocation, true, false, typeof(IPreference<int>))]
        private ScriptableObject _posX;
        [SerializeField] [Expandable(false, k_AssetSaveLocation, true, false, typeof(IPreference<int>))]
        private ScriptableObject _posY;
        [SerializeField] [Expandable(false, k_AssetSaveLocation, true, false, typeof(IPreference<bool>))]
        private ScriptableObject _isHidden;
        
        public IPreference<int> Width => (IPreference<int>) _width;
        public IPreference<int> Height => (IPreference<int>) _height;
        public IPreference<int> PosX => (IPreference<int>) _posX;
        public IPreference<int> PosY => (IPreference<int>) _posY;
        public IPreference<bool> IsHidden => (IPreference<bool>) _isHidden;
        public RecentWidgetPreferencesData Data
        {
            get => new()
            {
                Width = Width.Value,
                Height = Height.Value,
                PosX = PosX.Value,
                PosY = PosY.Value,
                IsHidden = IsHidden.Value
            };
            // Writes the five settings one after another in declaration order, with no batching.
            // Any notifications the assets raise fire once per assignment.
            set
            {
                Width.Value = value.Width;
                Height.Value = value.Height;
                PosX.Value = value.PosX;
                PosY.Value = value.PosY;
                IsHidden.Value = value.IsHidden;
            }
        }

        public RecentWidgetPreferencesData DefaultData => new()
        {
            Width = Width.DefaultValue,
            Height = Height.DefaultValue,
            PosX = PosX.DefaultValue,
            PosY = PosY.DefaultValue,
            IsHidden = IsHidden.DefaultValue
        };
        /// <summary>
        /// The full type name, "Script.Preference.RecentWidgetPreferences", identifies this group.
        /// </summary>
        public string Key => typeof(RecentWidgetPreferences).FullName;
    }
}
