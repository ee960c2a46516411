using UnityEngine;

/// <summary>
/// Slot layouts of a page: rows by columns, or a user-made custom layout.
/// </summary>
public enum Ins_PageDesign_TemplateT
{
    OneByOne,
    TwoByOne,
    OneByTwo,
    ThreeByOne,
    OneByThree,
    TwoByTwo,
    TwoByTwo_Col,
    TwoByThree,
    ThreeByTwo,
    Custom
}

public static class ExtenstionsForIns_PageDegisn_TemplateT
{
    /// <summary>
    /// Number of slots of the layout. A custom layout id may carry the id of the machine that made it
    /// ("device id"); a layout of another machine, or one not found, counts as one slot.
    /// </summary>
    public static int NumSubItems(this Ins_PageDesign_TemplateT template, string customLayoutId)
    {
        switch (template)
        {
            case Ins_PageDesign_TemplateT.OneByOne:
                return 1;
            case Ins_PageDesign_TemplateT.TwoByOne:
            case Ins_PageDesign_TemplateT.OneByTwo:
                return 2;
            case Ins_PageDesign_TemplateT.ThreeByOne:
            case Ins_PageDesign_TemplateT.OneByThree:
                return 3;
            case Ins_PageDesign_TemplateT.TwoByTwo:
            case Ins_PageDesign_TemplateT.TwoByTwo_Col:
                return 4;
            case Ins_PageDesign_TemplateT.TwoByThree:
            case Ins_PageDesign_TemplateT.ThreeByTwo:
                return 6;
        }
        if (string.IsNullOrEmpty(customLayoutId))
            return 1;
        var ids = customLayoutId.Split(' ');
        if (ids.Length > 1 && !SystemInfo.deviceUniqueIdentifier.Equals(ids[0]))
            return 1;
        var data = Preferences.Instance.InstructionMakerPref.GetCustomLayoutData(ids[ids.Length - 1]);
        return data != null && data.rectRefs.Count > 0 ? data.rectRefs.Count : 1;
    }
}
