/*
 * Holds one displaced part of a step: it is read from a BufferExchange XML element and written
 * back by WriteToXML, and it reports changes of its two flags to the owning step. Both flags go
 * through SetState, which raises the step's onBufferExchangeStateChanged only on a real change and
 * only once ParentStepItemData is set. The constructor writes the backing fields directly, so
 * loading raises nothing.
 */
using System.Xml;
using UnityEngine;

/// <summary>
/// A part of a step drawn displaced from its place, optionally with an arrow back to it. The part is
/// kept by its UID, so the data outlives reloading the model.
/// </summary>
public class Ins_BufferExchangeItemData
{
    public const string NodeName = "BufferExchange";

    private bool m_isActivated;
    private bool m_isShowArrow = true;

    public Ins_StepItemData ParentStepItemData { get; set; }
    public long PartUID { get; set; }
    public Vector3 Displacement { get; set; }
    public Ins_ArrowItemData ArrowItemData { get; set; } = new Ins_ArrowItemData();

    public bool IsActivated { get => m_isActivated; set => SetState(ref m_isActivated, value); }
    public bool IsShowArrow { get => m_isShowArrow; set => SetState(ref m_isShowArrow, value); }

    /// <summary>
    /// Missing attributes fall back to part UID 0, zero displacement, inactive and arrow shown. The
    /// arrow child is optional; without it the arrow made by the field initializer is kept.
    /// </summary>
    public Ins_BufferExchangeItemData(Ins_InsData insData, XmlElement xmlElement)
    {
        PartUID = xmlElement.GetLong("partUID", 0);
        Displacement = xmlElement.GetVector("displacement", Vector4.zero);
        m_isActivated = xmlElement.GetBool("activated", false);
        m_isShowArrow = xmlElement.GetBool("showArrow", true);
        if (xmlElement.SelectSingleNode(Ins_ArrowItemData.NodeName) is XmlElement arrow)
            ArrowItemData = new Ins_ArrowItemData(insData, arrow);
    }

    /// <summary>
    /// Takes the backing field by reference so both flags share one no-op check and one
    /// notification; setting true over true raises nothing.
    /// </summary>
    private void SetState(ref bool field, bool value)
    {
        if (field == value)
            return;
        field = value;
        if (ParentStepItemData != null && ParentStepItemData.onBufferExchangeStateChanged != null)
            ParentStepItemData.onBufferExchangeStateChanged();
    }

    public void WriteToXML(XmlDocument xmlDoc, XmlNode parentNode)
    {
        var element = xmlDoc.CreateElement(NodeName);
        parentNode.AppendChild(element);
        element.SetAttribute("partUID", PartUID.ToString());
        element.SetAttribute("displacement", Ins_XmlHelper.ToAttribute(Displacement));
        element.SetAttribute("activated", IsActivated.ToString());
        element.SetAttribute("showArrow", IsShowArrow.ToString());
        // The arrow is nested under this element; the constructor looks for it by
        // Ins_ArrowItemData.NodeName.
        ArrowItemData.WriteToXML(xmlDoc, element);
    }
}
