/*
 * Holds Collada export switches and a file path as a Unity asset, and stores the three switches
 * (not the path) in PlayerPrefs as one comma-separated string.
 */
using UnityEngine;

namespace Script.UI_Script.Exporter
{
    [CreateAssetMenu(fileName = "ColladaExportConfig", menuName = "Studio/Export/ColladaExportConfig", order = 1)]
    public class ColladaExportConfig : ScriptableObject
    {
        public bool CW = true;
        public bool includeStudLogo = true;
        public bool rightHanded = true;
        public string filePath;

        public void LoadFromPreference()
        {
            string config = PlayerPrefs.GetString("ColladaExportConfig");
            if(!string.IsNullOrEmpty(config))
            {
                string[] components = config.Split(',');
                if(components.Length > 0)
                {
                    // Fields past the stored count keep their values; a component that fails to
                    // parse sets its field to false.
                    bool.TryParse(components[0], out includeStudLogo);
                }

                if(components.Length > 1)
                {
                    bool.TryParse(components[1], out CW);
                }

                if(components.Length > 2)
                {
                    bool.TryParse(components[2], out rightHanded);
                }
            }
            else
            {
                includeStudLogo = true;
                CW = true;
                // With nothing stored, rightHanded becomes false even though its field starts as
                // true.
                rightHanded = false;
            }
        }

        public void SaveToPreference()
        {
            // The order written here must match the indexes LoadFromPreference reads.
            PlayerPrefs.SetString("ColladaExportConfig", $"{includeStudLogo},{CW},{rightHanded}");
        }
    }
}
