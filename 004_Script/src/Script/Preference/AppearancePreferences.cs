/*
 * Groups the appearance preferences as preference assets set in the inspector: background color,
 * edge outline, rendering quality, duplex ground, 60 fps cap, origin indicator and large gizmo. It
 * moves them in and out as one AppearancePreferencesData value. Data reads every current value
 * into a struct or writes a struct back field by field. DefaultData builds the same struct from
 * each preference's default, and Key gives the class's full type name. The struct carries a JSON
 * converter for its Color and value equality over all seven fields, so a snapshot can be compared
 * with the current or default settings.
 */
using Infohazard.Core;
using Newtonsoft.Json;
using Script.Preference.Framework;
using Script.Preference.PreferenceTypes;
using UnityEngine;

namespace Script.Preference
{
    [CreateAssetMenu(fileName = "AppearancePreferences", menuName = "Preferences/AppearancePreferences")]
    public class AppearancePreferences : ScriptableObject, IAppearancePreferences
    {
        private const string k_AssetSaveLocation = "Data/Preferences/AppearancePreferences";

        /// <summary>
        /// The fields are typed ScriptableObject so the inspector can hold any asset. The
        /// Expandable attribute names the required preference interface and the folder for assets
        /// it creates.
        /// </summary>
        [SerializeField, Expandable(false, k_AssetSaveLocation, true, false, typeof(IPreference<Color>))]
        private ScriptableObject _backGroundColor;

        [SerializeField, Expandable(false, k_AssetSaveLocation, true, false, typeof(IPreference<bool>))]
        private ScriptableObject _outlineEdge;

        [SerializeField, Expandable(false, k_AssetSaveLocation, true, false, typeof(IPreference<int>))]
        private ScriptableObject _renderingQuality;

        [SerializeField, Expandable(false, k_AssetSaveLocation, true, false, typeof(IPreference<bool>))]
        private ScriptableObject _duplexGround;

        [SerializeField, Expandable(false, k_AssetSaveLocation, true, false, typeof(IPreference<bool>))]
        private ScriptableObject _useMaxFrameRate60;

        [SerializeField, Expandable(false, k_AssetSaveLocation, true, false, typeof(IPreference<bool>))]
        private ScriptableObject _showOriginIndicator;

        [SerializeField, Expandable(false, k_AssetSaveLocation, true, false, typeof(IPreference<bool>))]
        private ScriptableObject _useLargeGizmo;

        /// <summary>
        /// Each as cast yields null when the assigned asset does not implement the expected
        /// preference type, and Data and DefaultData then throw a NullReferenceException on that
        /// member.
        /// </summary>
        public IPreference<Color> BackGroundColor => _backGroundColor as IPreference<Color>;
        public IPreference<bool> OutlineEdge => _outlineEdge as IPreference<bool>;
        public IPreference<int> RenderingQuality => _renderingQuality as IPreference<int>;
        public IPreference<bool> DuplexGround => _duplexGround as IPreference<bool>;
        public IPreference<bool> UseMaxFrameRate60 => _useMaxFrameRate60 as IPreference<bool>;
        public IPreference<bool> ShowOriginIndicator => _showOriginIndicator as IPreference<bool>;
        public IPreference<bool> UseLargeGizmo => _useLargeGizmo as IPreference<bool>;

        public AppearancePreferencesData Data
        {
            get => new AppearancePreferencesData
            {
                BackGroundColor = BackGroundColor.Value,
                OutlineEdge = OutlineEdge.Value,
                RenderingQuality = RenderingQuality.Value,
                DuplexGround = DuplexGround.Value,
                UseMaxFrameRate60 = UseMaxFrameRate60.Value,
                ShowOriginIndicator =  ShowOriginIndicator.Value,
                UseLargeGizmo = UseLargeGizmo.Value
            };
            // Each preference is assigned separately in this order; there is no single combined
            // update of the group.
            set
            {
                BackGroundColor.Value = value.BackGroundColor;
                OutlineEdge.Value = value.OutlineEdge;
                RenderingQuality.Value = value.RenderingQuality;
                DuplexGround.Value = value.DuplexGround;
                UseMaxFrameRate60.Value = value.UseMaxFrameRate60;
                ShowOriginIndicator.Value = value.ShowOriginIndicator;
                UseLargeGizmo.Value = value.UseLargeGizmo;
            }
        }

        public AppearancePreferencesData DefaultData => new()
        {
            BackGroundColor = BackGroundColor.DefaultValue,
            OutlineEdge = OutlineEdge.DefaultValue,
            RenderingQuality = RenderingQuality.DefaultValue,
            DuplexGround = DuplexGround.DefaultValue,
            UseMaxFrameRate60 = UseMaxFrameRate60.DefaultValue,
            ShowOriginIndicator = ShowOriginIndicator.DefaultValue,
            UseLargeGizmo = UseLargeGizmo.DefaultValue
        };

        /// <summary>
        /// Returns the namespace-qualified type name, Script.Preference.AppearancePreferences.
        /// </summary>
        public string Key => typeof(AppearancePreferences).FullName;
    }

    public struct AppearancePreferencesData
    {
        /// <summary>
        /// Newtonsoft.Json serializes this Color through JsonColorHandler instead of its default
        /// member handling.
        /// </summary>
        [JsonConverter(typeof(JsonColorHandler))]
        public Color BackGroundColor { get; set; }

        public bool OutlineEdge { get; set; }
        public int RenderingQuality { get; set; }
        public bool DuplexGround { get; set; }
        public bool UseMaxFrameRate60 { get; set; }
        public bool ShowOriginIndicator { get; set; }
        public bool UseLargeGizmo { get; set; }

        /// <summary>
        /// Compares all seven fields; the Color uses Unity's == operator for colors.
        /// </summary>
        public bool Equals(AppearancePreferencesData other)
        {
            return BackGroundColor == other.BackGroundColor &&
                   OutlineEdge == other.OutlineEdge &&
                   RenderingQuality == other.RenderingQuality &&
                   DuplexGround.Equals(other.DuplexGround) &&
                   UseMaxFrameRate60.Equals(other.UseMaxFrameRate60) &&
                   ShowOriginIndicator.Equals(other.ShowOriginIndicator) &&
                   UseLargeGizmo.Equals(other.UseLargeGizmo);
        }

        public override bool Equals(object obj)
        {
            if (obj is AppearancePreferencesData other)
            {
                return Equals(other);
            }

            return false;
        }

        /// <summary>
        /// Hashes the same seven fields that Equals compares.
        /// </summary>
        public override int GetHashCode()
        {
            return System.HashCode.Combine(BackGroundColor, OutlineEdge, RenderingQuality, DuplexGround,
                UseMaxFrameRate60, ShowOriginIndicator, UseLargeGizmo);
        }
    }
}
