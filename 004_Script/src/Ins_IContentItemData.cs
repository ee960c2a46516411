using System.Xml;

/// <summary>
/// A content item of a page slot: a step, image, text, arrow, guide or parts list. Each writes itself
/// as one element under its slot's element.
/// </summary>
public interface Ins_IContentItemData
{
    Ins_SlotItemData ParentSlotItemData { get; set; }

    void WriteToXML(XmlDocument xmlDoc, XmlNode parentNode);
}
