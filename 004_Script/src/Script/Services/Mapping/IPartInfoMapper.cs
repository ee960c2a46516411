/*
 * Looks up PartInfo by LDraw file name or by BL item number.
 */
namespace Script.Services.Mapping
{
    public interface IPartInfoMapper
    {
        PartInfo GetFirstMappingInfoFromLDraw(string ldrawFileName);
        PartInfo GetFirstMappingInfoFromBLItemNo(string blItemNo);
    }
}
