using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// Settings handed to the photorealistic renderer with the exported COLLADA scene. The text form is
/// JSON with every member; the constructor from text throws on a missing one, and the preferences
/// then start from the defaults.
/// </summary>
public class KOGRendererConfig
{
    public int ImageWidth = 1024;
    public int ImageHeight = 768;
    public RenderPref.ImageFormatT ImageFormat = RenderPref.ImageFormatT.PNG_8_BIT_RGBA;
    public Color FloorColor = new Color(0.8f, 0.8f, 0.8f, 1f);
    public bool IsUsingLegoLogoOnStud = true;

    public bool IsAnim;
    public bool Anim_IsShowBuildingSeq;
    public RenderPrefAnim.BuildingSeqT Anim_BuildingSeqType = RenderPrefAnim.BuildingSeqT.ShowBySteps;

    public KOGRendererConfig()
    {
    }

    public KOGRendererConfig(string contents)
    {
        JToken s = JToken.Parse(contents);
        ImageWidth = (int)s["imageWidth"];
        ImageHeight = (int)s["imageHeight"];
        ImageFormat = s["imageFormat"].ToObject<RenderPref.ImageFormatT>();
        FloorColor = MyColorUtil.ParseStringToColor((string)s["floorColor"]);
        IsUsingLegoLogoOnStud = (bool)s["isUsingLegoLogoOnStud"];
        IsAnim = (bool)s["isAnim"];
        Anim_IsShowBuildingSeq = (bool)s["animIsShowBuildingSeq"];
        Anim_BuildingSeqType = s["animBuildingSeqType"].ToObject<RenderPrefAnim.BuildingSeqT>();
    }

    public override string ToString()
    {
        return new JObject
        {
            { "imageWidth", ImageWidth },
            { "imageHeight", ImageHeight },
            { "imageFormat", ImageFormat.ToString() },
            { "floorColor", MyColorUtil.ColorToString(FloorColor) },
            { "isUsingLegoLogoOnStud", IsUsingLegoLogoOnStud },
            { "isAnim", IsAnim },
            { "animIsShowBuildingSeq", Anim_IsShowBuildingSeq },
            { "animBuildingSeqType", Anim_BuildingSeqType.ToString() },
        }.ToString();
    }
}
