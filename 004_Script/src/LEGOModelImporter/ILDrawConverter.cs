using Script.UI_Script.Exporter;
using System;
using System.Collections.Generic;
using System.Xml;

namespace LEGOModelImporter
{
    /// <summary>
    /// Converts LDraw files to LXFML
    /// </summary>
    public interface ILDrawConverter
    {
        /// <summary>
        /// Convert the LDraw file into LXFML
        /// </summary>
        XmlDocument ConvertLDrawToLXFML(LDrawFile ldrawfile, string name);

        LXFMLVersion LXFMLVersion { get; }

        /// <summary>
        /// Reads the results of the most recent ConvertLDrawToLXFML call, so call it right after
        /// converting. The lists describe that conversion only.
        /// </summary>
        void GetMissingPartsInfoFromLastConversion(
            out List<PartInfo> nonExistingPartInfoList, 
            out List<PartInfo> missingPartInfoList, 
            out List<PartInfo> missingAssemblyInfoList,
            out List<PartInfo> missingDecorationsInfoList, 
            out List<PartInfo> missingStickersInfoList);
    }
}
