/*
 * Holds one slot of a page: its content items, the step item among them if there is one, an
 * optional private step layout, and four indices into the parent page's resize bar list that mark
 * the slot's edges. Content enters through AddContentData, which sets each item's parent
 * back-reference and records a step item. InitWithXml rebuilds a slot from a saved element, and
 * WriteToXML writes it back using the same attribute and child names. Width and Height turn the
 * offsets of the bounding resize bars into sizes in document units. onStepLayoutChanged is raised
 * by the StepItem_LayoutData setter, and onDataChanged by NotifySlotDataChanged.
 */
using System.Xml;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Ins_SlotItemData
{
    public VoidDelegate onDataChanged;                  //event delegate
    public VoidDelegate onStepLayoutChanged;            //event delegate     - new / change / remove stepLayoutData

    /// <summary>
    /// Private step layout for this slot; null means GetApplyingStepLayoutData falls back to the
    /// document style or the default layout.
    /// </summary>
    private Ins_StepItem_LayoutData m_stepItem_LayoutData;
    private List<Ins_IContentItemData> m_contentDataList;
    private Ins_StepItemData m_stepItemData;
    /// <summary>
    /// Cleared by every AddContentData and carried over by CopyContents.
    /// </summary>
    private bool m_userCreatedEmptySlot;
    private Ins_InsData m_parentInsData;

    public Ins_InsData ParentInsData
    {
        get
        {
            // If no parent was assigned, the first read binds to whatever Ins_InsData.Current is
            // at that moment, and later reads keep that instance.
            if (m_parentInsData == null)
            {   //in case setting value is later than constructor (setting value later is needed deep copy...)
                m_parentInsData = Ins_InsData.Current;
            }
            return m_parentInsData;
        }
        set { m_parentInsData = value; }
    }
    public Ins_PageItemData ParentPageItemData { get; set; }

    //Copy contents from the given data (copy pointer only)
    public void CopyContents(Ins_SlotItemData data)
    {
        // Both slots now share one list instance, so later adds or removes through either slot
        // show up in both; each item's parent is moved to this slot.
        m_contentDataList = data.m_contentDataList;
        foreach (Ins_IContentItemData contents in m_contentDataList)
        {
            contents.ParentSlotItemData = this;
        }
        m_stepItemData = data.m_stepItemData;
        m_userCreatedEmptySlot = data.m_userCreatedEmptySlot;
    }

    //Clear contents
    public void ClearContents()
    {
        // Assigns a new list rather than calling Clear, so a slot that shares the old list through
        // CopyContents keeps its items; the step layout and resize indices are left as they are.
        m_contentDataList = new List<Ins_IContentItemData>();
        m_stepItemData = null;
    }

    public int Width
    {
        get
        {
            // An index of -1 means no bar, so the edge falls back to 0 on the left and 1 on the
            // right of the 0..1 range; with a left offset of 0.25, no right bar and DocumentWidth
            // 800, the result is (int)(800 * 0.75) = 600.
            float l = m_refResizebarIndex_Left == -1 ? 0 : ParentPageItemData.ResizebarList[m_refResizebarIndex_Left].offset;
            float r = m_refResizebarIndex_Right == -1 ? 1 : ParentPageItemData.ResizebarList[m_refResizebarIndex_Right].offset;
            return (int)(ParentPageItemData.ParentInsData.DocumentWidth * (r - l));
        }
    }
    public int Height
    {
        get
        {
            // Vertical offsets run from bottom 0 to top 1; with a bottom offset of 0.5, no top bar
            // and DocumentHeight 1000, the result is (int)(1000 * 0.5) = 500.
            float b = m_refResizebarIndex_Bottom == -1 ? 0 : ParentPageItemData.ResizebarList[m_refResizebarIndex_Bottom].offset;
            float t = m_refResizebarIndex_Top == -1 ? 1 : ParentPageItemData.ResizebarList[m_refResizebarIndex_Top].offset;
            return (int)(ParentPageItemData.ParentInsData.DocumentHeight * (t - b));
        }
    }

    public Ins_StepItem_LayoutData StepItem_LayoutData
    {
        get
        {
            return m_stepItem_LayoutData;
        }
        set
        {
            // Compares references, so assigning the same object again raises no notification,
            // while an equal but separate object does.
            if (m_stepItem_LayoutData == value)
            {
                return;
            }
            m_stepItem_LayoutData = value;
            //notify
            if (onStepLayoutChanged != null)
            {
                onStepLayoutChanged();
            }
        }
    }

    public List<Ins_IContentItemData> ContentDataList
    {
        get { return m_contentDataList; }
    }

    public Ins_StepItemData StepItemData
    {
        get { return m_stepItemData; }
    }

    //Return applying step layout data (private slot data > insdata-> default layout data)
    public Ins_StepItem_LayoutData GetApplyingStepLayoutData()
    {
        // Order of precedence: the slot's private layout, then the current document's style
        // layout, then the static default when no document is current.
        if (StepItem_LayoutData != null)
        {
            return StepItem_LayoutData;
        }
        if (Ins_InsData.Current == null)
        {
            return Ins_StepItem_LayoutData.DefaultLayoutData;
        }
        return Ins_InsData.Current.StyleData.StepItemLayoutData;
    }

    //Notify changed
    public void NotifySlotDataChanged()
    {
        if (onDataChanged != null)
        {
            onDataChanged();
        }
    }

    //Clear indicies
    public void ClearResizeBarIndex()
    {
        m_refResizebarIndex_Left = -1;
        m_refResizebarIndex_Right = -1;
        m_refResizebarIndex_Top = -1;
        m_refResizebarIndex_Bottom = -1;
    }

    /// <summary>
    /// Indices into ParentPageItemData.ResizebarList, with -1 meaning the slot runs to the page
    /// edge; they are public and also exposed through the properties below.
    /// </summary>
    public int m_refResizebarIndex_Left = -1;
    public int m_refResizebarIndex_Right = -1;
    public int m_refResizebarIndex_Top = -1;
    public int m_refResizebarIndex_Bottom = -1;

    public bool IsEmptySlot
    {
        // Any item counts, including a step item, so a slot that holds only a step is not empty.
        get { return m_contentDataList.Count == 0; }
    }
    public bool IsForStep
    {
        get { return StepItemData != null; }
    }

    public int RefResizebarIndex_Left
    {
        get { return m_refResizebarIndex_Left; }
        set { m_refResizebarIndex_Left = value; }
    }
    public int RefResizebarIndex_Right
    {
        get { return m_refResizebarIndex_Right; }
        set { m_refResizebarIndex_Right = value; }
    }
    public int RefResizebarIndex_Top
    {
        get { return m_refResizebarIndex_Top; }
        set { m_refResizebarIndex_Top = value; }
    }
    public int RefResizebarIndex_Bottom
    {
        get { return m_refResizebarIndex_Bottom; }
        set { m_refResizebarIndex_Bottom = value; }
    }


    //=======================
    //constructor
    public Ins_SlotItemData()
    {
        m_contentDataList = new List<Ins_IContentItemData>();
    }
    public Ins_SlotItemData(Ins_IContentItemData contentData)
        : this()
    {
        AddContentData(contentData);
    }
    /// <summary>
    /// The parent is set before InitWithXml so that content created during loading sees this
    /// document.
    /// </summary>
    public Ins_SlotItemData(Ins_InsData insData, XmlElement xmlElement)
        : this()
    {
        ParentInsData = insData;
        InitWithXml(insData, xmlElement);
    }

    //Initialization
    public void InitWithMeta(Ins_PageDesign_SlotItemMeta slotMeta)
    {
        // Each meta content goes through AddContentData, so parent links and the step reference
        // are set the same way as for hand-added items.
        m_contentDataList.Clear();

        foreach (Ins_IPageDesign_ContentItemMeta content in slotMeta.Contents.ContentsList)
        {
            AddContentData(content.ContentsItemData);
        }
    }
    private void InitWithXml(Ins_InsData insData, XmlElement xmlElement)
    {   //resize bar data need resizebar lists initialized.
        string str = xmlElement.GetAttribute("refResizeBarLeft");
        if (!string.IsNullOrEmpty(str)) { RefResizebarIndex_Left = int.Parse(str); }
        str = xmlElement.GetAttribute("refResizeBarRight");
        if (!string.IsNullOrEmpty(str)) { RefResizebarIndex_Right = int.Parse(str); }
        str = xmlElement.GetAttribute("refResizeBarTop");
        if (!string.IsNullOrEmpty(str)) { RefResizebarIndex_Top = int.Parse(str); }
        str = xmlElement.GetAttribute("refResizeBarBottom");
        if (!string.IsNullOrEmpty(str)) { RefResizebarIndex_Bottom = int.Parse(str); }

        //Step
        XmlNodeList nodeList = xmlElement.SelectNodes("StepCompLayout");
        // A layout is read only when exactly one StepCompLayout child exists. It is written
        // straight to the field, so onStepLayoutChanged does not fire during loading.
        if (nodeList.Count == 1)
        {
            m_stepItem_LayoutData = new Ins_StepItem_LayoutData(nodeList.Item(0) as XmlElement);
        }
        nodeList = xmlElement.SelectNodes("Step");
        // The step is added before its InitWithXml runs, so it already has its parent slot while
        // it reads its element; SizeGuide and ColorGuide follow the same order.
        if (nodeList.Count == 1)
        {
            Ins_StepItemData stepData = new Ins_StepItemData();
            AddContentData(stepData);
            stepData.ParentSlotItemData = this;
            stepData.InitWithXml(insData, nodeList.Item(0) as XmlElement);
        }
        //Image
        nodeList = xmlElement.SelectNodes("Image");
        // After loading, the list is grouped by kind (step, images, texts, arrows, size guides,
        // color guides, BOM) whatever their order in the file, and WriteToXML saves them in that
        // order.
        for (int i = 0; i < nodeList.Count; i++)
        {
            Ins_ImageItemData imageData = new Ins_ImageItemData(insData, nodeList.Item(i) as XmlElement);
            AddContentData(imageData);
            imageData.ParentSlotItemData = this;
        }
        //Text
        nodeList = xmlElement.SelectNodes("Text");
        for (int i = 0; i < nodeList.Count; i++)
        {
            Ins_TextItemData textData = new Ins_TextItemData(insData, nodeList.Item(i) as XmlElement);
            AddContentData(textData);
            textData.ParentSlotItemData = this;
        }
        //Arrow
        nodeList = xmlElement.SelectNodes("Arrow");
        for (int i = 0; i < nodeList.Count; i++)
        {
            Ins_ArrowItemData arrowData = new Ins_ArrowItemData(insData, nodeList.Item(i) as XmlElement);
            AddContentData(arrowData);
            arrowData.ParentSlotItemData = this;
        }
        //SizeGuide
        nodeList = xmlElement.SelectNodes("SizeGuide");
        for (int i = 0; i < nodeList.Count; i++)
        {
            Ins_SizeGuideItemData sizeGuideData = new Ins_SizeGuideItemData();
            AddContentData(sizeGuideData);
            sizeGuideData.ParentSlotItemData = this;
            sizeGuideData.InitWithXml(insData, nodeList.Item(i) as XmlElement);
        }
        //ColorGuide
        nodeList = xmlElement.SelectNodes("ColorGuide");
        for (int i = 0; i < nodeList.Count; i++)
        {
            Ins_ColorGuideItemData colorGuideData = new Ins_ColorGuideItemData();
            AddContentData(colorGuideData);
            colorGuideData.ParentSlotItemData = this;
            colorGuideData.InitWithXml(insData, nodeList.Item(i) as XmlElement);
        }
        //BOM
        nodeList = xmlElement.SelectNodes("BOM");
        for (int i = 0; i < nodeList.Count; i++)
        {
            Ins_BOMItemData bomData = new Ins_BOMItemData(insData, nodeList.Item(i) as XmlElement);
            AddContentData(bomData);
            bomData.ParentSlotItemData = this;
        }
    }

    public void RemoveContentData(Ins_IContentItemData contentData)
    {
        // Removing the step item from the list also clears m_stepItemData, so IsForStep becomes
        // false.
        m_contentDataList.Remove(contentData);
        if (contentData == m_stepItemData) { m_stepItemData = null; }
    }
    public void AddContentData(Ins_IContentItemData contentData)
    {
        // Duplicates are not checked. Adding a second step item points m_stepItemData at the newer
        // one, while the earlier one stays in the list.
        m_contentDataList.Add(contentData);
        contentData.ParentSlotItemData = this;

        if (contentData is Ins_StepItemData) { m_stepItemData = contentData as Ins_StepItemData; }
        m_userCreatedEmptySlot = false;
    }

    //for file save
    public void WriteToXML(XmlDocument xmlDoc, XmlNode parentNode)
    {
        XmlElement el = xmlDoc.CreateElement("Slot");
        parentNode.AppendChild(el);

        // Only non-negative indices are written, so a missing attribute reloads as -1.
        if (RefResizebarIndex_Left >= 0)
        {
            el.SetAttribute("refResizeBarLeft", RefResizebarIndex_Left.ToString());
        }
        if (RefResizebarIndex_Right >= 0)
        {
            el.SetAttribute("refResizeBarRight", RefResizebarIndex_Right.ToString());
        }
        if (RefResizebarIndex_Top >= 0)
        {
            el.SetAttribute("refResizeBarTop", RefResizebarIndex_Top.ToString());
        }
        if (RefResizebarIndex_Bottom >= 0)
        {
            el.SetAttribute("refResizeBarBottom", RefResizebarIndex_Bottom.ToString());
        }

        // Only a private layout is saved, and it comes before the content elements; a layout
        // inherited from the style is not written here.
        if (m_stepItem_LayoutData != null)
        {   //Private layout
            m_stepItem_LayoutData.WriteToXml(xmlDoc, el);
        }

        // Each item writes its own child element under the Slot element, in list order.
        for (int i = 0; i < ContentDataList.Count; i++)
        {
            ContentDataList[i].WriteToXML(xmlDoc, el);
        }
    }

    /// <summary>
    /// Signature shared by both notification fields; it is nested, so outside code refers to it as
    /// Ins_SlotItemData.VoidDelegate.
    /// </summary>
    public delegate void VoidDelegate();
}
