/*
 * Holds LXFML export options, which consist only of the target LXFMLVersion.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Script.Supports;
using Script.UI_Script.BuildingPalette;
using UnityEngine;

namespace Script.UI_Script.Exporter
{
    public struct LXFMLExportSettings
    {
        public LXFMLVersion Version { get; set; } 
    }
}
