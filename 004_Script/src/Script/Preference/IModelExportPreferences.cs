/*
 * Model export preferences holding one setting, the LXFMLVersion used for export.
 */
using Script.Preference.Framework;
using Script.UI_Script.Exporter;

namespace Script.Preference
{
    public interface IModelExportPreferences : IPreferences<ModelExportPreferencesData>
    {
        IPreference<LXFMLVersion> LXFMLExportVersion { get; }
    }
}
