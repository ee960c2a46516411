/*
 * Collects eighteen import settings, four integers and fourteen flags each stored in its own
 * IPreference asset, into one value struct that can be read, written, compared and reset as a
 * whole. The ScriptableObject casts every serialized asset to its IPreference type. It builds a
 * snapshot from all Value or all DefaultValue properties and writes a snapshot back one setting at
 * a time. Adding a setting means touching the struct's property, Equals and GetHashCode, and also
 * the field, cast property, Data getter and setter, and DefaultData. If any of these is skipped,
 * snapshots silently drop or ignore that setting.
 */
using System;
using Infohazard.Core;
using Script.Preference.Framework;
using UnityEngine;

namespace Script.Preference
{
    /// <summary>
    /// The ten Use flags are independent booleans; nothing here stops a snapshot from having all of
    /// them false.
    /// </summary>
    public struct SculptureImportPreferencesData
    {
        /// <summary>
        /// The integer settings get no range checks in this file, so whatever is stored in the
        /// asset is copied through unchanged.
        /// </summary>
        public int ResultSize { get; set; }
        public int SkinThickness { get; set; }
        public int BaseThickness { get; set; }
        public bool MergeBricks { get; set; }
        public bool FillColorsForLayers { get; set; }
        /// <summary>
        /// Held as a plain int rather than an enum, so any integer round-trips through the
        /// snapshot.
        /// </summary>
        public int UpDirection { get; set; }
        public bool Use1x2 { get; set; }
        public bool Use1x3 { get; set; }
        public bool Use1x4 { get; set; }
        public bool Use1x6 { get; set; }
        public bool Use1x8 { get; set; }
        public bool Use2x2 { get; set; }
        public bool Use2x3 { get; set; }
        public bool Use2x4 { get; set; }
        public bool Use2x6 { get; set; }
        public bool Use2x8 { get; set; }
        public bool GenerateSteps { get; set; }
        public bool GenerateSubModel { get; set; }

        /// <summary>
        /// Compares all eighteen fields. A snapshot that differs only in GenerateSubModel is
        /// unequal, so Equals detects any single changed setting.
        /// </summary>
        public bool Equals(SculptureImportPreferencesData other)
        {
            return ResultSize == other.ResultSize && SkinThickness == other.SkinThickness && BaseThickness == other.BaseThickness && MergeBricks == other.MergeBricks && FillColorsForLayers == other.FillColorsForLayers && UpDirection == other.UpDirection && Use1x2 == other.Use1x2 && Use1x3 == other.Use1x3 && Use1x4 == other.Use1x4 && Use1x6 == other.Use1x6 && Use1x8 == other.Use1x8 && Use2x2 == other.Use2x2 && Use2x3 == other.Use2x3 && Use2x4 == other.Use2x4 && Use2x6 == other.Use2x6 && Use2x8 == other.Use2x8 && GenerateSteps == other.GenerateSteps && GenerateSubModel == other.GenerateSubModel;
        }

        public override bool Equals(object obj)
        {
            return obj is SculptureImportPreferencesData other && Equals(other);
        }

        /// <summary>
        /// HashCode.Combine accepts at most eight values, so the eighteen fields are fed one by one
        /// into a HashCode builder instead.
        /// </summary>
        public override int GetHashCode()
        {
            HashCode hash = new();
            // Adds the fields in the same order Equals checks them. Any fixed order works, but
            // reordering changes every hash value produced.
            hash.Add(ResultSize);
            hash.Add(SkinThickness);
            hash.Add(BaseThickness);
            hash.Add(MergeBricks);
            hash.Add(FillColorsForLayers);
            hash.Add(UpDirection);
            hash.Add(Use1x2);
            hash.Add(Use1x3);
            hash.Add(Use1x4);
            hash.Add(Use1x6);
            hash.Add(Use1x8);
            hash.Add(Use2x2);
            hash.Add(Use2x3);
            hash.Add(Use2x4);
            hash.Add(Use2x6);
            hash.Add(Use2x8);
            hash.Add(GenerateSteps);
            hash.Add(GenerateSubModel);
            // Finalizes the builder. Equal snapshots add identical values in identical order, so
            // they get identical hashes.
            return hash.ToHashCode();
        }
    }
    
    [CreateAssetMenu(fileName = "SculptureImportPreferences", menuName = "Preferences/SculptureImportPreferences")]
    public class SculptureImportPreferences: ScriptableObject, ISculptureImportPreferences
    {
        private const string k_AssetSaveLocation = "Data/Preferences/SculptureImportPreferences";

        /// <summary>
        /// Each field references an asset typed only as ScriptableObject. The cast property below
        /// throws InvalidCastException if the asset does not implement the listed IPreference type,
        /// and an empty field leads to NullReferenceException once .Value is read.
        /// </summary>
        [SerializeField] [Expandable(false, k_AssetSaveLocation, true, false, typeof(IPreference<int>))]
        private ScriptableObject _resultSize;
        [SerializeField] [Expandable(false, k_AssetSaveLocation, true, false, typeof(IPreference<int>))]
        private ScriptableObject _skinThickness;
        [SerializeField] [Expandable(false, k_AssetSaveLocation, true, false, typeof(IPreference<int>))]
        private ScriptableObject _baseThickness;
        [SerializeField] [Expandable(false, k_AssetSaveLocation, true, false, typeof(IPreference<bool>))]
        private ScriptableObject _mergeBricks;
        [SerializeField] [Expandable(false, k_AssetSaveLocation, true, false, typeof(IPreference<bool>))]
        private ScriptableObject _fillColorsForLayers;
        [SerializeField] [Expandable(false, k_AssetSaveLocation, true, false, typeof(IPreference<int>))]
        private ScriptableObject _upDirection;
        [SerializeField] [Expandable(false, k_AssetSaveLocation, true, false, typeof(IPreference<bool>))]
        private ScriptableObject _use1x2;
        [SerializeField] [Expandable(false, k_AssetSaveLocation, true, false, typeof(IPreference<bool>))]
        private ScriptableObject _use1x3;
        [SerializeField] [Expandable(false, k_AssetSaveLocation, true, false, typeof(IPreference<bool>))]
        private ScriptableObject _use1x4;
        [SerializeField] [Expandable(false, k_AssetSaveLocation, true, false, typeof(IPreference<bool>))]
        private ScriptableObject _use1x6;
        [SerializeField] [Expandable(false, k_AssetSaveLocation, true, false, typeof(IPreference<bool>))]
        private ScriptableObject _use1x8;
        [SerializeField] [Expandable(false, k_AssetSaveLocation, true, false, typeof(IPreference<bool>))]
        private ScriptableObject _use2x2;
        [SerializeField] [Expandable(false, k_AssetSaveLocation, true, false, typeof(IPreference<bool>))]
        private ScriptableObject _use2x3;
        [SerializeField] [Expandable(false, k_AssetSaveLocation, true, false, typeof(IPreference<bool>))]
        private ScriptableObject _use2x4;
        [SerializeField] [Expandable(false, k_AssetSaveLocation, true, false, typeof(IPreference<bool>))]
        private ScriptableObject _use2x6;
        [SerializeField] [Expandable(false, k_AssetSaveLocation, true, false, typeof(IPreference<bool>))]
        private ScriptableObject _use2x8;
        [SerializeField] [Expandable(false, k_AssetSaveLocation, true, false, typeof(IPreference<bool>))]
        private ScriptableObject _generateSteps;
        [SerializeField] [Expandable(false, k_AssetSaveLocation, true, false, typeof(IPreference<bool>))]
        private ScriptableObject _generateSubModel;
        
        /// <summary>
        /// The cast runs on every access rather than once, so the current serialized reference is
        /// always the one used.
        /// </summary>
        public IPreference<int> ResultSize => (IPreference<int>)_resultSize;
        public IPreference<int> SkinThickness => (IPreference<int>)_skinThickness;
        public IPreference<int> BaseThickness => (IPreference<int>)_baseThickness;
        public IPreference<bool> MergeBricks => (IPreference<bool>)_mergeBricks;
        public IPreference<bool> FillColorsForLayers => (IPreference<bool>)_fillColorsForLayers;
        public IPreference<int> UpDirection => (IPreference<int>) _upDirection;
        public IPreference<bool> Use1x2 => (IPreference<bool>)_use1x2;
        public IPreference<bool> Use1x3 => (IPreference<bool>)_use1x3;
        public IPreference<bool> Use1x4 => (IPreference<bool>)_use1x4;
        public IPreference<bool> Use1x6 => (IPreference<bool>)_use1x6;
        public IPreference<bool> Use1x8 => (IPreference<bool>)_use1x8;
        public IPreference<bool> Use2x2 => (IPreference<bool>)_use2x2;
        public IPreference<bool> Use2x3 => (IPreference<bool>)_use2x3;
        public IPreference<bool> Use2x4 => (IPreference<bool>)_use2x4;
        public IPreference<bool> Use2x6 => (IPreference<bool>)_use2x6;
        public IPreference<bool> Use2x8 => (IPreference<bool>)_use2x8;
        public IPreference<bool> GenerateSteps => (IPreference<bool>)_generateSteps;
        public IPreference<bool> GenerateSubModel => (IPreference<bool>)_generateSubModel;
        
        public SculptureImportPreferencesData Data
        {
            // Reads each setting's current Value into a fresh struct. The snapshot is a copy and
            // does not follow later changes to the assets.
            get => new()
            {
                ResultSize = ResultSize.Value,
                SkinThickness = SkinThickness.Value,
                BaseThickness = BaseThickness.Value,
                MergeBricks = MergeBricks.Value,
                FillColorsForLayers = FillColorsForLayers.Value,
                UpDirection = UpDirection.Value,
                Use1x2 = Use1x2.Value,
                Use1x3 = Use1x3.Value,
                Use1x4 = Use1x4.Value,
                Use1x6 = Use1x6.Value,
                Use1x8 = Use1x8.Value,
                Use2x2 = Use2x2.Value,
                Use2x3 = Use2x3.Value,
                Use2x4 = Use2x4.Value,
                Use2x6 = Use2x6.Value,
                Use2x8 = Use2x8.Value,
                GenerateSteps = GenerateSteps.Value,
                GenerateSubModel = GenerateSubModel.Value
            };
            // Writes the settings one after another, with no batching. If an assignment throws,
            // the settings before it keep their new values and the rest keep their old ones.
            set
            {
                ResultSize.Value = value.ResultSize;
                SkinThickness.Value = value.SkinThickness;
                BaseThickness.Value = value.BaseThickness;
                MergeBricks.Value = value.MergeBricks;
                FillColorsForLayers.Value = value.FillColorsForLayers;
                UpDirection.Value = value.UpDirection;
                Use1x2.Value = value.Use1x2;
                Use1x3.Value = value.Use1x3;
                Use1x4.Value = value.Use1x4;
                Use1x6.Value = value.Use1x6;
                Use1x8.Value = value.Use1x8;
                Use2x2.Value = value.Use2x2;
                Use2x3.Value = value.Use2x3;
                Use2x4.Value = value.Use2x4;
                Use2x6.Value = value.Use2x6;
                Use2x8.Value = value.Use2x8;
                GenerateSteps.Value = value.GenerateSteps;
                GenerateSubModel.Value = value.GenerateSubModel;
            }
        }
        
        /// <summary>
        /// Assigning this to Data restores each of the eighteen settings to its asset default.
        /// </summary>
        public SculptureImportPreferencesData DefaultData => new()
        {
            ResultSize = ResultSize.DefaultValue,
            SkinThickness = SkinThickness.DefaultValue,
            BaseThickness = BaseThickness.DefaultValue,
            MergeBricks = MergeBricks.DefaultValue,
            FillColorsForLayers = FillColorsForLayers.DefaultValue,
            UpDirection = UpDirection.DefaultValue,
            Use1x2 = Use1x2.DefaultValue,
            Use1x3 = Use1x3.DefaultValue,
            Use1x4 = Use1x4.DefaultValue,
            Use1x6 = Use1x6.DefaultValue,
            Use1x8 = Use1x8.DefaultValue,
            Use2x2 = Use2x2.DefaultValue,
            Use2x3 = Use2x3.DefaultValue,
            Use2x4 = Use2x4.DefaultValue,
            Use2x6 = Use2x6.DefaultValue,
            Use2x8 = Use2x8.DefaultValue,
            GenerateSteps = GenerateSteps.DefaultValue,
            GenerateSubModel = GenerateSubModel.DefaultValue
        };
        /// <summary>
        /// Full type name, "Script.Preference.SculptureImportPreferences".
        /// </summary>
        public string Key => typeof(SculptureImportPreferences).FullName;
    }
}
