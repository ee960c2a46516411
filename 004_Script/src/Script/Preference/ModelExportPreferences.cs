/*
 * Exposes one export setting, stored in an IPreference asset, as a small value struct that can be
 * read, written and reset as a whole. The struct compares and hashes by its single enum field. The
 * ScriptableObject builds snapshots from the asset's Value or DefaultValue and writes back through
 * the same property, raising no event of its own.
 */
using Infohazard.Core;
using Script.Preference.Framework;
using Script.UI_Script.Exporter;
using UnityEngine;

namespace Script.Preference
{
    public struct ModelExportPreferencesData
    {
        public LXFMLVersion LXFMLExportVersion { get; set; }
        public bool Equals(ModelExportPreferencesData other)
        {
            return LXFMLExportVersion == other.LXFMLExportVersion;
        }

        public override bool Equals(object obj)
        {
            return obj is ModelExportPreferencesData other && Equals(other);
        }

        public override int GetHashCode()
        {
            // The enum's integer value serves directly as the hash, so equal snapshots always hash
            // alike.
            return (int)LXFMLExportVersion;
        }
    }
    
    [CreateAssetMenu(fileName = "ModelExportPreferences", menuName = "Preferences/ModelExportPreferences")]
    public class ModelExportPreferences: ScriptableObject, IModelExportPreferences
    {
        private const string k_AssetSaveLocation = "Data/Preferences/BasePlatePreferences";
        
        [SerializeField] [Expandable(false, k_AssetSaveLocation, true, false, typeof(IPreference<LXFMLVersion>))]
        private ScriptableObject _lxfmlExportVersion;
        
        public ModelExportPreferencesData Data
        {
            get => new()
            {
                LXFMLExportVersion = LXFMLExportVersion.Value
            };
            set => LXFMLExportVersion.Value = value.LXFMLExportVersion;
        }

        public ModelExportPreferencesData DefaultData => new()
        {
            LXFMLExportVersion = LXFMLExportVersion.DefaultValue
        };
        public string Key => typeof(ModelExportPreferences).FullName;
        
        /// <summary>
        /// Cast on every access; an asset that does not implement IPreference&lt;LXFMLVersion&gt;
        /// throws InvalidCastException here.
        /// </summary>
        public IPreference<LXFMLVersion> LXFMLExportVersion => (IPreference<LXFMLVersion>) _lxfmlExportVersion;
    }
}
