/*
 * Holds one callout arrow's position as a four-component vector and loads and saves it as an XML
 * attribute of four space-separated numbers. Setting ArrowPosition to a different value raises
 * onDataChanged, but loading from XML sets the field directly and raises nothing. Clone writes
 * this item under a temporary root and builds a new instance from that child, so the copy carries
 * only the position, not the parent references or the listener.
 */
using System;
using System.Xml;
using UnityEngine;

public class Ins_CalloutArrowItemData : Ins_IContentItemData
{
    public const int MIN_ARROW_THICKNESS = 2;

    public delegate void VoidDelegate();

    public VoidDelegate onDataChanged;

    Vector4 m_calloutArrowPosition;

    public void NotifyDataChanged()
    {
        if (onDataChanged != null)
            onDataChanged();
    }
    public Ins_CalloutArrowItemData()
    {

    }

    public Ins_CalloutArrowItemData(Ins_InsData insData, XmlElement xmlElement)
        : this()
    {
        InitWithXml(insData, xmlElement);
    }

    public void Reset()
    {

    }

    public Ins_SlotItemData ParentSlotItemData { get; set; }

    public Ins_CallOutItemData ParentCalloutItemData { get; set; }

    public Vector4 ArrowPosition
    {
        get { return m_calloutArrowPosition; }
        set
        {
            // Returning on an equal value means listeners are told only about real changes.
            if (m_calloutArrowPosition == value) { return; }
            m_calloutArrowPosition = value;
            NotifyDataChanged();
        }
    }

    // implement IContentItemData
    public void InitWithXml(Ins_InsData insData, XmlElement xmlElement)
    {
        string strArrowPosition = xmlElement.GetAttribute("ArrowPosition");
        if (!string.IsNullOrEmpty(strArrowPosition))
        {
            string[] strPositions = strArrowPosition.Split(' ');
            // Any count other than four, such as "1 2 3", leaves the previous position untouched.
            // So does any part that fails to parse, because the vector is assigned only after all
            // four parse.
            if (strPositions.Length == 4)
            {
                try
                {
                    m_calloutArrowPosition = new Vector4(float.Parse(strPositions[0]), float.Parse(strPositions[1]), float.Parse(strPositions[2]), float.Parse(strPositions[3]));
                }
                catch (Exception e)
                {

                }
            }
        }
    }

    // implement IContentItemData
    public void WriteToXML(XmlDocument xmlDoc, XmlNode parentNode)
    {
        XmlElement node = xmlDoc.CreateElement("CallOutArrowItemData");
        parentNode.AppendChild(node);
        parentNode = node;

        // This uses the same layout InitWithXml reads, so (1,2,3,4) is written as "1 2 3 4".
        node.SetAttribute("ArrowPosition", string.Format("{0} {1} {2} {3}", 
            m_calloutArrowPosition.x, 
            m_calloutArrowPosition.y,
            m_calloutArrowPosition.z,
            m_calloutArrowPosition.w));
    }
    
    public Ins_CalloutArrowItemData Clone()
    {
        XmlDocument xmlDoc = new XmlDocument();
        XmlElement dataRootNode = xmlDoc.CreateElement("root");
        WriteToXML(xmlDoc, dataRootNode);

        // A null insData is passed here, and InitWithXml never reads it.
        var clone = new Ins_CalloutArrowItemData(null, (XmlElement)dataRootNode.FirstChild);
        
        return clone;
    }
}
