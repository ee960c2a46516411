using System.Xml;
using UnityEngine;

/// <summary>
/// Where the components of a step sit in its slot: the top-left corner of the step number, the parts
/// list and the submodel preview, as 0..1 fractions of the slot measured from its top-left corner.
/// </summary>
public class Ins_StepItem_LayoutData
{
    public static readonly Ins_StepItem_LayoutData DefaultLayoutData = new Ins_StepItem_LayoutData();

    public Vector2 StepNumberPos = new Vector2(0f, 0f);
    public Vector2 PartListPos = new Vector2(0.1f, 0f);
    public Vector2 SubmodelPreviewPos = new Vector2(0.75f, 0f);

    public Ins_StepItem_LayoutData()
    {
    }

    public Ins_StepItem_LayoutData(XmlElement xmlElement)
    {
        StepNumberPos = xmlElement.GetVector("StepNumberPos", StepNumberPos);
        PartListPos = xmlElement.GetVector("PartListPos", PartListPos);
        SubmodelPreviewPos = xmlElement.GetVector("SubmodelPreviewPos", SubmodelPreviewPos);
    }

    public void WriteToXml(XmlDocument xmlDoc, XmlNode parentNode)
    {
        var element = xmlDoc.CreateElement("StepCompLayout");
        parentNode.AppendChild(element);
        element.SetAttribute("StepNumberPos", Ins_StyleHelper.StringFormatter.Vector2(StepNumberPos));
        element.SetAttribute("PartListPos", Ins_StyleHelper.StringFormatter.Vector2(PartListPos));
        element.SetAttribute("SubmodelPreviewPos", Ins_StyleHelper.StringFormatter.Vector2(SubmodelPreviewPos));
    }
}
