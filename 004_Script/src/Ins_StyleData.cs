using System.Collections.Generic;
using System.Xml;
using UnityEngine;

/// <summary>
/// The document-wide style: the page look that pages using the global style take, the step
/// components and their layout, and the outline of the parts new in a step.
/// </summary>
public class Ins_StyleData
{
    public static List<EventDelegate> onChangedStepLayout = new List<EventDelegate>();
    public static List<EventDelegate> onChangedPartSizeGuide = new List<EventDelegate>();

    private Ins_InsData m_insData;

    public Color m_pageBgColor = Color.white;
    public Color m_pageBorderColor = Color.black;
    private bool m_isPageUseBgColor = true;
    private bool m_isPageUseBorder;
    private byte[] m_pageBgImageData;
    private Ins_ImageDisplayT m_pageBgImageDisplayType = Ins_ImageDisplayT.Fill;
    private float m_pageBgImageScale = 1f;
    private int m_pageBorderThickness = 1;
    private int m_pageBorderRadius;
    private bool m_isPageUseLineSeparator_Columns;
    private bool m_isPageUseLineSeparator_Rows;
    private Color m_pageLineSeparatorColor = Color.gray;
    private int m_pageLineSeparatorThickness = 1;
    private Vector2 m_pageSlotSpacingInMili = new Vector2(5f, 5f);
    private Ins_StepItem_LayoutData m_stepItemLayoutData = new Ins_StepItem_LayoutData();
    private bool m_isShowStepNumber = true;
    private bool m_isShowPartList = true;
    private bool m_isShowSubmodelPreview = true;

    public string PageBgImageId { get; set; }
    public Ins_StyleHelper.LengthUnitT PaddingUnit { get; set; } = Ins_StyleHelper.LengthUnitT.Millimeters;
    public bool IsHighlightNewPart { get; set; } = true;
    public Color HighlightNewPartColor { get; set; } = Color.red;
    public float HighlightNewPartThickness { get; set; } = 2f;

    public bool IsPageUseBgColor { get => m_isPageUseBgColor; set => SetPageStyle(ref m_isPageUseBgColor, value); }
    public Color PageBgColor { get => m_pageBgColor; set => SetPageStyle(ref m_pageBgColor, value); }
    public byte[] PageBgImageData { get => m_pageBgImageData; set => SetPageStyle(ref m_pageBgImageData, value); }
    public Ins_ImageDisplayT PageBgImageDisplayType { get => m_pageBgImageDisplayType; set => SetPageStyle(ref m_pageBgImageDisplayType, value); }
    public float PageBgImageScale { get => m_pageBgImageScale; set => SetPageStyle(ref m_pageBgImageScale, value); }
    public bool IsPageUseBorder { get => m_isPageUseBorder; set => SetPageStyle(ref m_isPageUseBorder, value); }
    public Color PageBorderColor { get => m_pageBorderColor; set => SetPageStyle(ref m_pageBorderColor, value); }
    public int PageBorderThickness { get => m_pageBorderThickness; set => SetPageStyle(ref m_pageBorderThickness, value); }
    public int PageBorderRadius { get => m_pageBorderRadius; set => SetPageStyle(ref m_pageBorderRadius, value); }
    public bool IsPageUseLineSeparator_Columns { get => m_isPageUseLineSeparator_Columns; set => SetPageStyle(ref m_isPageUseLineSeparator_Columns, value); }
    public bool IsPageUseLineSeparator_Rows { get => m_isPageUseLineSeparator_Rows; set => SetPageStyle(ref m_isPageUseLineSeparator_Rows, value); }
    public Color PageLineSeparatorColor { get => m_pageLineSeparatorColor; set => SetPageStyle(ref m_pageLineSeparatorColor, value); }
    public int PageLineSeparatorThickness { get => m_pageLineSeparatorThickness; set => SetPageStyle(ref m_pageLineSeparatorThickness, value); }
    public Vector2 PageSlotSpacingInMili { get => m_pageSlotSpacingInMili; set => SetPageStyle(ref m_pageSlotSpacingInMili, value); }

    public Ins_StepItem_LayoutData StepItemLayoutData { get => m_stepItemLayoutData; set => SetStepStyle(ref m_stepItemLayoutData, value); }
    public bool IsShowStepNumber { get => m_isShowStepNumber; set => SetStepStyle(ref m_isShowStepNumber, value); }
    public bool IsShow_PartList { get => m_isShowPartList; set => SetStepStyle(ref m_isShowPartList, value); }
    public bool IsShowSubmodelPreview { get => m_isShowSubmodelPreview; set => SetStepStyle(ref m_isShowSubmodelPreview, value); }

    public Ins_StyleData()
    {
    }

    public Ins_StyleData(Ins_InsData insData, XmlElement xmlElement)
    {
        m_insData = insData;
        m_isPageUseBgColor = xmlElement.GetBool("IsUseBgColor", m_isPageUseBgColor);
        m_pageBgColor = xmlElement.GetColor("BgColor", m_pageBgColor);
        PageBgImageId = xmlElement.GetAttribute("BgImage");
        if (!string.IsNullOrEmpty(PageBgImageId))
            insData.ImageResources.TryGetImageData(PageBgImageId, out m_pageBgImageData);
        m_pageBgImageDisplayType = xmlElement.GetEnum("BgImageDisplayT", m_pageBgImageDisplayType);
        m_pageBgImageScale = xmlElement.GetFloat("BgImageScale", m_pageBgImageScale);
        m_isPageUseBorder = xmlElement.GetBool("IsUseBorder", m_isPageUseBorder);
        m_pageBorderColor = xmlElement.GetColor("BorderColor", m_pageBorderColor);
        m_pageBorderThickness = xmlElement.GetInt("BorderThickness", m_pageBorderThickness);
        m_pageBorderRadius = xmlElement.GetInt("BorderRadius", m_pageBorderRadius);
        m_isPageUseLineSeparator_Columns = xmlElement.GetBool("IsUseLineSeparatorColumns", m_isPageUseLineSeparator_Columns);
        m_isPageUseLineSeparator_Rows = xmlElement.GetBool("IsUseLineSeparatorRows", m_isPageUseLineSeparator_Rows);
        m_pageLineSeparatorColor = xmlElement.GetColor("LineSeperatorColor", m_pageLineSeparatorColor);
        m_pageLineSeparatorThickness = xmlElement.GetInt("LineSeperatorThickness", m_pageLineSeparatorThickness);
        m_pageSlotSpacingInMili = xmlElement.GetVector("SlotSpacing", m_pageSlotSpacingInMili);
        PaddingUnit = xmlElement.GetEnum("PaddingUnit", PaddingUnit);
        IsHighlightNewPart = xmlElement.GetBool("IsHighlightNewPart", IsHighlightNewPart);
        HighlightNewPartColor = xmlElement.GetColor("HighlightNewPartColor", HighlightNewPartColor);
        HighlightNewPartThickness = xmlElement.GetFloat("HighlightNewPartThickness", HighlightNewPartThickness);
        m_isShowStepNumber = xmlElement.GetBool("IsShowStepNumber", m_isShowStepNumber);
        m_isShowPartList = xmlElement.GetBool("IsShowPartList", m_isShowPartList);
        m_isShowSubmodelPreview = xmlElement.GetBool("IsShowSubmodelPreview", m_isShowSubmodelPreview);
        if (xmlElement.SelectSingleNode("StepCompLayout") is XmlElement layout)
            m_stepItemLayoutData = new Ins_StepItem_LayoutData(layout);
    }

    public void WriteToXML(XmlDocument xmlDoc, XmlElement element)
    {
        element.SetAttribute("IsUseBgColor", IsPageUseBgColor.ToString());
        element.SetAttribute("BgColor", MyColorUtil.ColorToString(PageBgColor));
        if (PageBgImageData != null && !string.IsNullOrEmpty(PageBgImageId))
            element.SetAttribute("BgImage", PageBgImageId);
        element.SetAttribute("BgImageDisplayT", PageBgImageDisplayType.ToString());
        element.SetAttribute("BgImageScale", PageBgImageScale.ToString());
        element.SetAttribute("IsUseBorder", IsPageUseBorder.ToString());
        element.SetAttribute("BorderColor", MyColorUtil.ColorToString(PageBorderColor));
        element.SetAttribute("BorderThickness", PageBorderThickness.ToString());
        element.SetAttribute("BorderRadius", PageBorderRadius.ToString());
        element.SetAttribute("IsUseLineSeparatorColumns", IsPageUseLineSeparator_Columns.ToString());
        element.SetAttribute("IsUseLineSeparatorRows", IsPageUseLineSeparator_Rows.ToString());
        element.SetAttribute("LineSeperatorColor", MyColorUtil.ColorToString(PageLineSeparatorColor));
        element.SetAttribute("LineSeperatorThickness", PageLineSeparatorThickness.ToString());
        element.SetAttribute("SlotSpacing", Ins_StyleHelper.StringFormatter.Vector2(PageSlotSpacingInMili));
        element.SetAttribute("PaddingUnit", PaddingUnit.ToString());
        element.SetAttribute("IsHighlightNewPart", IsHighlightNewPart.ToString());
        element.SetAttribute("HighlightNewPartColor", MyColorUtil.ColorToString(HighlightNewPartColor));
        element.SetAttribute("HighlightNewPartThickness", HighlightNewPartThickness.ToString());
        element.SetAttribute("IsShowStepNumber", IsShowStepNumber.ToString());
        element.SetAttribute("IsShowPartList", IsShow_PartList.ToString());
        element.SetAttribute("IsShowSubmodelPreview", IsShowSubmodelPreview.ToString());
        StepItemLayoutData.WriteToXml(xmlDoc, element);
    }

    /// <summary>
    /// Tells every page that follows the global style, the step panels and the size guides that the
    /// style was replaced.
    /// </summary>
    public void NotifyChangedAll()
    {
        NotifyPagesChanged();
        EventDelegate.Execute(onChangedStepLayout);
        EventDelegate.Execute(onChangedPartSizeGuide);
    }

    private void SetPageStyle<T>(ref T field, T value)
    {
        if (EqualityComparer<T>.Default.Equals(field, value))
            return;
        field = value;
        NotifyPagesChanged();
    }

    private void SetStepStyle<T>(ref T field, T value)
    {
        if (EqualityComparer<T>.Default.Equals(field, value))
            return;
        field = value;
        EventDelegate.Execute(onChangedStepLayout);
    }

    private void NotifyPagesChanged()
    {
        var insData = m_insData ?? Ins_InsData.Current;
        if (insData == null || insData.StyleData != this)
            return;
        foreach (var page in insData.PageDataList)
        {
            if (page.IsUseGlobalStyle)
            {
                page.NotifyBGChanged();
                page.NotifySlotSizeChanged();
            }
        }
    }
}
