using Script.Preference.Framework;
using UnityEngine;

namespace Script.Preference
{
    /// <summary>
    /// Stores preferences related to the studio's visual settings.
    /// </summary>
    public interface IAppearancePreferences : IPreferences<AppearancePreferencesData>
    {
        /// <summary>
        /// Each setting is its own IPreference with its own change events, so listeners can
        /// subscribe to a single setting.
        /// </summary>
        IPreference<Color> BackGroundColor { get; }

        /// <summary>
        /// Whether or not parts should have an outline edge.
        /// </summary>
        /// <remarks>Overrides <see cref="DuplexGround"/>.</remarks>
        IPreference<bool> OutlineEdge { get; }

        /// <summary>
        /// Part rendering quality level.
        /// </summary>
        IPreference<int> RenderingQuality { get; }
        IPreference<bool> DuplexGround { get; }

        IPreference<bool> UseMaxFrameRate60 { get; }

        IPreference<bool> ShowOriginIndicator { get; }
        IPreference<bool> UseLargeGizmo { get; }
    }
}
