/*
 * Holds one page of a document: its slots, the resize bars that divide the page, a layout
 * template, a lock flag, and page styling. The styling either follows the parent's shared
 * StyleData or keeps its own copy. While IsUseGlobalStyle is true, the style getters (all but
 * PageBgImageId and PageSlotSpacingUnit) read StyleData. Their setters first clear that flag,
 * which copies the shared values into the local fields through RevertToGlobal(false) before the
 * new value is applied. Changes are reported through four public delegates, and UpdateSlotLayout
 * pads the slot list and wires each slot's four side indices into the resize bar list. InitWithXml
 * and WriteToXML load and save a Page element with its bars, style attributes and Slot children.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Xml;
using System.IO;
using System.Globalization;
using System;

/// <summary>
/// Slots added through the Add and Insert methods get ParentPageItemData pointed back at this page.
/// ParentInsData must be set before any style getter runs while the page follows the global style,
/// because those getters dereference ParentInsData.StyleData.
/// </summary>
public class Ins_PageItemData
{
    /// <summary>
    /// Local style values are read only while m_useGlobalStyle is false. Switching to local style
    /// first overwrites every one of them with the shared StyleData value.
    /// </summary>
    Color m_bgColor = Color.white;
    /// <summary>
    /// Raw image bytes. When the page is local, the PageBgImageData getter hands them out only
    /// while IsPageUseBgColor is true and returns null otherwise.
    /// </summary>
    byte[] _bgImageData;
    Ins_ImageDisplayT m_bgImageDisplayType;
    float m_bgImageScale = 1f;

    Color m_borderColor = Color.black;
    int m_borderThickness;
    int m_borderRadius;

    bool m_isUseLineSeparator_Rows;
    bool m_isUseLineSeparator_Columns;
    /// <summary>
    /// Public field: writing it directly skips both the switch to local style and the
    /// NotifyBGChanged call that the PageLineSeparatorColor setter performs.
    /// </summary>
    public Color m_lineSepratorColor;
    int m_lineSeparatorThickness;

    bool m_locked;
    /// <summary>
    /// Per-page slot spacing. Its unit is not stored per page but taken from StyleData.PaddingUnit
    /// through PageSlotSpacingUnit.
    /// </summary>
    Vector2 m_slotSpacingInMili;
    /// <summary>
    /// Because the setters skip equal values, assigning OneByOne and a null id to a fresh page
    /// raises no layout notification.
    /// </summary>
    Ins_PageDesign_TemplateT m_template = Ins_PageDesign_TemplateT.OneByOne;
    string m_customLayoutId;

    bool m_useBackground = true;
    bool m_useBorder = true;
    /// <summary>
    /// Starts true, so a new page follows the parent's StyleData until a local style setter runs or
    /// a loaded page carries style attributes.
    /// </summary>
    bool m_useGlobalStyle = true;

    List<Ins_SlotItemData> m_slotDataList;
    /// <summary>
    /// Bars are addressed by position: each slot's RefResizebarIndex values index into this list,
    /// and -1 is what the templates give to sides without a bar. Reordering or removing entries
    /// therefore shifts every reference.
    /// </summary>
    List<Ins_PageItemData_ResizeBar> m_resizeBarList;

    public Ins_InsData ParentInsData { get; set; }

    /// <summary>
    /// A different template is only recorded and announced through onLayoutChanged. Slots and
    /// resize bars change only when UpdateSlotLayout is called.
    /// </summary>
    public Ins_PageDesign_TemplateT Template
    {
        get { return m_template; }
        set
        {
            if (m_template == value)
            {
                return;
            }
            m_template = value;
            NotifyLayoutChanged();
        }
    }
    /// <summary>
    /// Used only by the Custom template. It holds either a plain layout id or a device identifier
    /// and a layout id separated by a space, which UpdateSlotLayout splits apart.
    /// </summary>
    public string CustomLayoutId
    {
        get { return m_customLayoutId; }
        set
        {
            if (m_customLayoutId == value)
            {
                return;
            }
            m_customLayoutId = value;
            NotifyLayoutChanged();
        }
    }
    /// <summary>
    /// Turning this off stores false first and then calls RevertToGlobal(false). The nested style
    /// setters find the flag already false and return early from their own switch, so every local
    /// field equals the shared value before the caller's change lands. Both directions raise
    /// onSlotSizeChanged, since the effective spacing can change either way.
    /// </summary>
    public bool IsUseGlobalStyle
    {
        get { return m_useGlobalStyle; }
        set
        {
            if (m_useGlobalStyle == value)
            {
                return;
            }
            m_useGlobalStyle = value;
            if (!m_useGlobalStyle)
            {
                RevertToGlobal(false);
            }
            NotifySlotSizeChanged();
        }
    }

    /// <summary>
    /// Pattern shared by the style properties below: the getter returns the StyleData value while
    /// global style is on, and the setter first forces local style. Its comparison therefore runs
    /// against the freshly copied shared value. Example: with the shared background on and the
    /// caller setting true, the copy writes true locally, the comparison matches and this setter
    /// raises nothing itself, though the copy inside RevertToGlobal may already have raised
    /// onBgChanged.
    /// </summary>
    public bool IsPageUseBgColor
    {
        get
        {
            if (IsUseGlobalStyle)
            {
                return ParentInsData.StyleData.IsPageUseBgColor;
            }
            return m_useBackground;
        }
        set
        {
            IsUseGlobalStyle = false;
            if (IsPageUseBgColor == value)
            {
                return;
            }
            m_useBackground = value;
            NotifyBGChanged();
        }
    }
    public bool IsPageUseBorder
    {
        get
        {
            if (IsUseGlobalStyle)
            {
                return ParentInsData.StyleData.IsPageUseBorder;
            }
            return m_useBorder;
        }
        set
        {
            IsUseGlobalStyle = false;
            if (IsPageUseBorder == value)
            {
                return;
            }
            m_useBorder = value;
            NotifyBGChanged();
        }
    }
    public Color PageBgColor
    {
        get
        {
            if (IsUseGlobalStyle)
            {
                return ParentInsData.StyleData.PageBgColor;
            }
            return m_bgColor;
        }
        set
        {
            IsUseGlobalStyle = false;
            if (m_bgColor == value)
            {
                return;
            }
            m_bgColor = value;
            NotifyBGChanged();
        }
    }

    /// <summary>
    /// Plain auto property: it neither falls back to StyleData nor switches the page to local
    /// style. InitWithXml fills it from the BgImage attribute and WriteToXML writes it back.
    /// </summary>
    public string PageBgImageId { get; set; }
    /// <summary>
    /// When the page is local, the bytes are gated by IsPageUseBgColor, so with the background off
    /// this returns null even though _bgImageData is kept. The setter compares by reference, so a
    /// new array holding the same bytes still counts as a change.
    /// </summary>
    public byte[] PageBgImageData
    {
        get
        {
            if (IsUseGlobalStyle)
            {
                return ParentInsData.StyleData.PageBgImageData;
            }
            if (IsPageUseBgColor)
            {
                return _bgImageData;
            }
            return null;
        }
        set
        {
            IsUseGlobalStyle = false;
            if (_bgImageData == value)
            {
                return;
            }
            _bgImageData = value;
            NotifyBGChanged();
        }
    }
    public Ins_ImageDisplayT PageBgImageDisplayType
    {
        get
        {
            if (IsUseGlobalStyle)
            {
                return ParentInsData.StyleData.PageBgImageDisplayType;
            }
            return m_bgImageDisplayType;
        }
        set
        {
            IsUseGlobalStyle = false;
            if (m_bgImageDisplayType == value)
            {
                return;
            }
            m_bgImageDisplayType = value;
            NotifyBGChanged();
        }
    }
    public float PageBgImageScale
    {
        get
        {
            if (IsUseGlobalStyle)
            {
                return ParentInsData.StyleData.PageBgImageScale;
            }
            return m_bgImageScale;
        }
        set
        {
            IsUseGlobalStyle = false;
            if (m_bgImageScale == value)
            {
                return;
            }
            m_bgImageScale = value;
            NotifyBGChanged();
        }
    }



    public Color PageBorderColor
    {
        get
        {
            if (IsUseGlobalStyle)
            {
                return ParentInsData.StyleData.PageBorderColor;
            }
            return m_borderColor;
        }
        set
        {
            IsUseGlobalStyle = false;
            if (m_borderColor == value)
            {
                return;
            }
            m_borderColor = value;
            NotifyBGChanged();
        }
    }
    public int PageBorderThickness
    {
        get
        {
            if (IsUseGlobalStyle)
            {
                return ParentInsData.StyleData.PageBorderThickness;
            }
            return m_borderThickness;
        }
        set
        {
            IsUseGlobalStyle = false;
            if (m_borderThickness == value)
            {
                return;
            }
            m_borderThickness = value;
            NotifyBGChanged();
        }
    }
    public int PageBorderRadius
    {
        get
        {
            if (IsUseGlobalStyle)
            {
                return ParentInsData.StyleData.PageBorderRadius;
            }
            return m_borderRadius;
        }
        set
        {
            IsUseGlobalStyle = false;
            if (m_borderRadius == value)
            {
                return;
            }
            m_borderRadius = value;
            NotifyBGChanged();
        }
    }

    public bool IsPageUseLineSeparator_Columns
    {
        get
        {
            if (IsUseGlobalStyle)
            {
                return ParentInsData.StyleData.IsPageUseLineSeparator_Columns;
            }
            return m_isUseLineSeparator_Columns;
        }
        set
        {
            IsUseGlobalStyle = false;
            if (m_isUseLineSeparator_Columns == value)
            {
                return;
            }
            m_isUseLineSeparator_Columns = value;
            NotifyBGChanged();
        }
    }
    public bool IsPageUseLineSeparator_Rows
    {
        get
        {
            if (IsUseGlobalStyle)
            {
                return ParentInsData.StyleData.IsPageUseLineSeparator_Rows;
            }
            return m_isUseLineSeparator_Rows;
        }
        set
        {
            IsUseGlobalStyle = false;
            if (m_isUseLineSeparator_Rows == value)
            {
                return;
            }
            m_isUseLineSeparator_Rows = value;
            NotifyBGChanged();
        }
    }

    public Color PageLineSeparatorColor
    {
        get
        {
            if (IsUseGlobalStyle)
            {
                return ParentInsData.StyleData.PageLineSeparatorColor;
            }
            return m_lineSepratorColor;
        }
        set
        {
            IsUseGlobalStyle = false;
            if (m_lineSepratorColor == value)
            {
                return;
            }
            m_lineSepratorColor = value;
            NotifyBGChanged();
        }
    }
    public int PageLineSeparatorThickness
    {
        get
        {
            if (IsUseGlobalStyle)
            {
                return ParentInsData.StyleData.PageLineSeparatorThickness;
            }
            return m_lineSeparatorThickness;
        }
        set
        {
            IsUseGlobalStyle = false;
            if (m_lineSeparatorThickness == value)
            {
                return;
            }
            m_lineSeparatorThickness = value;
            NotifyBGChanged();
        }
    }

    /// <summary>
    /// Unlike the background and border setters, a change here raises onSlotSizeChanged rather than
    /// onBgChanged.
    /// </summary>
    public Vector2 PageSlotSpacingInMili
    {
        get
        {
            if (IsUseGlobalStyle)
            {
                return ParentInsData.StyleData.PageSlotSpacingInMili;
            }
            return m_slotSpacingInMili;
        }
        set
        {
            IsUseGlobalStyle = false;
            if (m_slotSpacingInMili == value)
            {
                return;
            }
            m_slotSpacingInMili = value;
            NotifySlotSizeChanged();
        }
    }

    //NOTE: Unitは全Pageで同じ設定になるようにしている
    public Ins_StyleHelper.LengthUnitT PageSlotSpacingUnit
    {
        // There is no per-page value and no global-style check. Reads and writes go straight to
        // StyleData.PaddingUnit and raise none of this page's notifications.
        get
        {
            return ParentInsData.StyleData.PaddingUnit;
        }
        set
        {
            if (ParentInsData.StyleData.PaddingUnit == value)
            {
                return;
            }
            ParentInsData.StyleData.PaddingUnit = value;
        }
    }
    /// <summary>
    /// Only a real change raises onLockChanged. While locked, CanApplyTemplate is false.
    /// </summary>
    public bool IsLocked
    {
        get
        {
            return m_locked;
        }
        set
        {
            if (m_locked == value)
            {
                return;
            }
            m_locked = value;
            if (onLockChanged != null)
            {
                onLockChanged();
            }
        }
    }

    public List<Ins_SlotItemData> SlotDataList
    {
        get
        {
            return m_slotDataList;
        }
    }
    public List<Ins_PageItemData_ResizeBar> ResizebarList
    {
        get
        {
            return m_resizeBarList;
        }
    }

    /// <summary>
    /// False only when the page holds exactly one slot and that slot is not IsForStep. An empty
    /// list (Count 0) or any page with two or more slots gives true, and on an empty list the
    /// &amp;&amp; stops before indexing.
    /// </summary>
    public bool CanHaveStep
    {
        get { return !(m_slotDataList.Count == 1 && !(m_slotDataList[0].IsForStep)); }
    }

    public bool CanApplyTemplate
    {
        get
        {
            return !IsLocked && CanHaveStep;
        }
    }



    /// <summary>
    /// Slot count the current template expects, taken from NumSubItems with the custom layout id.
    /// UpdateSlotLayout makes the same call to pad the slot list.
    /// </summary>
    public int GetNumSlotsOfTemplate
    {
        get
        {
            return m_template.NumSubItems(CustomLayoutId);
        }
    }

    /// <summary>
    /// True when no slot carries StepItemData, including when the slot list is empty.
    /// </summary>
    public bool IsNonStepPage
    {
        get
        {
            foreach (var slotItemData in m_slotDataList)
            {
                if (slotItemData.StepItemData != null)
                {
                    return false;
                }
            }
            return true;
        }
    }

    /// <summary>
    /// Counts slots whose IsEmptySlot is false; for example, three slots with one empty give 2.
    /// </summary>
    public int GetNumSlotsNonEmpty
    {
        get
        {
            int count = 0;
            foreach (var slotItemData in m_slotDataList)
            {
                if (!slotItemData.IsEmptySlot)
                {
                    count++;
                }
            }
            return count;
        }
    }



    /// <summary>
    /// Every other constructor chains here, so both lists exist before any slot or bar is added.
    /// </summary>
    public Ins_PageItemData(Ins_InsData parentInsData)
    {
        ParentInsData = parentInsData;
        m_slotDataList = new List<Ins_SlotItemData>();
        m_resizeBarList = new List<Ins_PageItemData_ResizeBar>();
    }
    /// <summary>
    /// Wraps one existing slot. OneByOne and null already equal the defaults, so these assignments
    /// raise nothing, and no resize bars or side indices are set up here.
    /// </summary>
    public Ins_PageItemData(Ins_InsData parentInsData, Ins_SlotItemData slotData)
        : this(parentInsData)
    {
        Template = Ins_PageDesign_TemplateT.OneByOne;
        CustomLayoutId = null;
        AddSlotData(slotData);
    }
    /// <summary>
    /// Adopts the given slots, then UpdateSlotLayout(false) pads them to the template's slot count.
    /// It also appends the template's bars to the still-empty bar list and sets each slot's side
    /// indices without raising onLayoutChanged. A null slot list is ignored by AddSlotData, and the
    /// padding loop then creates every slot.
    /// </summary>
    public Ins_PageItemData(Ins_InsData parentInsData, Ins_PageDesign_TemplateT template, string customLayoutId, List<Ins_SlotItemData> slotDataList)
        : this(parentInsData)
    {
        Template = template;
        CustomLayoutId = customLayoutId;
        AddSlotData(slotDataList);
        UpdateSlotLayout(false);
    }
    /// <summary>
    /// The chained constructor has already set ParentInsData, which the style setters called during
    /// loading rely on.
    /// </summary>
    public Ins_PageItemData(Ins_InsData parentInsData, XmlElement xmlElement)
        : this(parentInsData)
    {
        InitWithXml(parentInsData, xmlElement);
    }



    /// <summary>
    /// Copies every shared style value into this page through the public setters. If the page was
    /// following the global style, the first setter flips it to local, which itself runs
    /// RevertToGlobal(false) once. The remaining assignments then compare against values already
    /// copied. With setUseGlobal true, the page ends up following StyleData again, with its local
    /// fields equal to it.
    /// </summary>
    public void RevertToGlobal(bool setUseGlobal = true)
    {
        IsPageUseBgColor = ParentInsData.StyleData.IsPageUseBgColor;
        PageBgColor = ParentInsData.StyleData.m_pageBgColor;
        PageBgImageData = ParentInsData.StyleData.PageBgImageData;
        PageBgImageDisplayType = ParentInsData.StyleData.PageBgImageDisplayType;
        PageBgImageScale = ParentInsData.StyleData.PageBgImageScale;

        IsPageUseBorder = ParentInsData.StyleData.IsPageUseBorder;
        PageBorderColor = ParentInsData.StyleData.m_pageBorderColor;
        PageBorderThickness = ParentInsData.StyleData.PageBorderThickness;
        PageBorderRadius = ParentInsData.StyleData.PageBorderRadius;

        IsPageUseLineSeparator_Columns = ParentInsData.StyleData.IsPageUseLineSeparator_Columns;
        IsPageUseLineSeparator_Rows = ParentInsData.StyleData.IsPageUseLineSeparator_Rows;
        PageLineSeparatorColor = ParentInsData.StyleData.PageLineSeparatorColor;
        PageLineSeparatorThickness = ParentInsData.StyleData.PageLineSeparatorThickness;

        PageSlotSpacingInMili = ParentInsData.StyleData.PageSlotSpacingInMili;

        if (setUseGlobal)
        {
            IsUseGlobalStyle = true;
        }
    }
    /// <summary>
    /// Reverse of RevertToGlobal: pushes this page's effective values into the shared StyleData,
    /// which changes what every page following the global style reads. Values come through the
    /// getters, so a page already following global writes StyleData back onto itself.
    /// PageBgImageData arrives as null when the page is local with its background off.
    /// </summary>
    public void UpdateGlobal(bool setUseGlobal = true)
    {
        ParentInsData.StyleData.IsPageUseBgColor = IsPageUseBgColor;
        ParentInsData.StyleData.PageBgColor = PageBgColor;
        ParentInsData.StyleData.PageBgImageData = PageBgImageData;
        ParentInsData.StyleData.PageBgImageDisplayType = PageBgImageDisplayType;
        ParentInsData.StyleData.PageBgImageScale = PageBgImageScale;

        ParentInsData.StyleData.IsPageUseBorder = IsPageUseBorder;
        ParentInsData.StyleData.PageBorderColor = PageBorderColor;
        ParentInsData.StyleData.PageBorderThickness = PageBorderThickness;
        ParentInsData.StyleData.PageBorderRadius = PageBorderRadius;

        ParentInsData.StyleData.IsPageUseLineSeparator_Columns = IsPageUseLineSeparator_Columns;
        ParentInsData.StyleData.IsPageUseLineSeparator_Rows = IsPageUseLineSeparator_Rows;
        ParentInsData.StyleData.PageLineSeparatorColor = PageLineSeparatorColor;
        ParentInsData.StyleData.PageLineSeparatorThickness = PageLineSeparatorThickness;

        ParentInsData.StyleData.PageSlotSpacingInMili = PageSlotSpacingInMili;


        if (setUseGlobal)
        {
            IsUseGlobalStyle = true;
        }
    }


    /// <summary>
    /// Parameterless callback type used for all four change notifications. The fields are public,
    /// so listeners attach with += and the fields stay null when nobody listens.
    /// </summary>
    public delegate void VoidDelegate();
    public VoidDelegate onLayoutChanged;
    /// <summary>
    /// Raised by the Template and CustomLayoutId setters, and by UpdateSlotLayout when isUpdate is
    /// true.
    /// </summary>
    public void NotifyLayoutChanged()
    {
        if (onLayoutChanged != null)
        {
            onLayoutChanged();
        }
    }
    public VoidDelegate onSlotSizeChanged;
    /// <summary>
    /// Raised by the IsUseGlobalStyle and PageSlotSpacingInMili setters.
    /// </summary>
    public void NotifySlotSizeChanged()
    {
        if (onSlotSizeChanged != null)
        {
            onSlotSizeChanged();
        }
    }
    public VoidDelegate onBgChanged;
    /// <summary>
    /// Raised on a real change by each background, border and line separator setter.
    /// </summary>
    public void NotifyBGChanged()
    {
        if (onBgChanged != null)
        {
            onBgChanged();
        }
    }
    /// <summary>
    /// Invoked from the IsLocked setter with its own null check.
    /// </summary>
    public VoidDelegate onLockChanged;



    /// <summary>
    /// Reference lookup through List.IndexOf; returns -1 when the slot is not on this page.
    /// </summary>
    public int GetSlotIndex(Ins_SlotItemData slotData)
    {
        return m_slotDataList.IndexOf(slotData);
    }


    /// <summary>
    /// Index may range from 0 to Count; anything else makes List.Insert throw. Existing side
    /// indices in the slots and the resize bars are left as they were.
    /// </summary>
    public void InsertSlotData(int index, Ins_SlotItemData slotData)
    {
        m_slotDataList.Insert(index, slotData);
        slotData.ParentPageItemData = this;
    }
    public void AddSlotData(Ins_SlotItemData slotData)
    {
        m_slotDataList.Add(slotData);
        slotData.ParentPageItemData = this;
    }
    /// <summary>
    /// Slots are appended in list order, and each gets this page as its parent.
    /// </summary>
    public void AddSlotData(List<Ins_SlotItemData> slotDataList)
    {
        if (slotDataList == null)
        {
            return;
        }
        m_slotDataList.AddRange(slotDataList);
        for (int i = 0; i < slotDataList.Count; i++)
        {
            slotDataList[i].ParentPageItemData = this;
        }
    }

    /// <summary>
    /// isUpdate false is the first-time build: bars are appended to the list, which is never
    /// cleared here, and no notification is raised. isUpdate true keeps the existing bars, rewrites
    /// each slot's side indices and raises onLayoutChanged. The slot list only grows; slots beyond
    /// the template's count keep their old values.
    /// </summary>
    public void UpdateSlotLayout(bool isUpdate = true)
    {
        // データがまだスロットアイテム分ない場合は追加する
        var numSlotItem = Template.NumSubItems(CustomLayoutId);
        // The fixed cases below index slots up to the template's size directly, so they depend on
        // this padding reaching NumSubItems.
        for (int i = m_slotDataList.Count; i < numSlotItem; i++)
        {
            AddSlotData(new Ins_SlotItemData());
        }

        Ins_CustomLayoutData customLayoutData = null;
        if (Template == Ins_PageDesign_TemplateT.Custom)
        {
            // An id containing a space is read as device identifier, then layout id. The layout is
            // fetched only when the first part equals this machine's
            // SystemInfo.deviceUniqueIdentifier; otherwise customLayoutData stays null and the
            // Custom case changes nothing. An id without a space is looked up as is.
            string[] ids = (CustomLayoutId).Split(' ');
            if (ids.Length > 1)
            {
                if (SystemInfo.deviceUniqueIdentifier.Equals(ids[0]))
                {
                    customLayoutData = Preferences.Instance.InstructionMakerPref.GetCustomLayoutData(ids[1]);
                }
            }
            else
            {
                customLayoutData = Preferences.Instance.InstructionMakerPref.GetCustomLayoutData(CustomLayoutId);
            }
        }


        //レイアウトに応じて初期配置を決めていく
        switch (Template)
        {
            // Single slot: all four sides are -1 and no bar is added.
            case Ins_PageDesign_TemplateT.OneByOne:
                m_slotDataList[0].RefResizebarIndex_Left = m_slotDataList[0].RefResizebarIndex_Right = m_slotDataList[0].RefResizebarIndex_Top = m_slotDataList[0].RefResizebarIndex_Bottom = -1;
                break;
            // Trace: one bar with isVertical false at offset 0.5 becomes index 0. Slot 0 uses it
            // as its bottom and slot 1 as its top, so the two slots sit on either side of one
            // horizontal bar.
            case Ins_PageDesign_TemplateT.TwoByOne:
                if (!isUpdate)
                {
                    ResizebarList.Add(new Ins_PageItemData_ResizeBar(false, -1, -1, 0.5f));
                }
                m_slotDataList[0].RefResizebarIndex_Left = m_slotDataList[0].RefResizebarIndex_Right =
                    m_slotDataList[0].RefResizebarIndex_Top = -1;
                m_slotDataList[0].RefResizebarIndex_Bottom = 0;
                m_slotDataList[1].RefResizebarIndex_Left = m_slotDataList[1].RefResizebarIndex_Right =
                    m_slotDataList[1].RefResizebarIndex_Bottom = -1;
                m_slotDataList[1].RefResizebarIndex_Top = 0;

                break;
            // Same shape turned sideways: one vertical bar, with slot 0's right side and slot 1's
            // left side both pointing to bar 0.
            case Ins_PageDesign_TemplateT.OneByTwo:
                if (!isUpdate)
                {
                    ResizebarList.Add(new Ins_PageItemData_ResizeBar(true, -1, -1, 0.5f));
                }
                m_slotDataList[0].RefResizebarIndex_Left = m_slotDataList[0].RefResizebarIndex_Bottom =
                    m_slotDataList[0].RefResizebarIndex_Top = -1;
                m_slotDataList[0].RefResizebarIndex_Right = 0;
                m_slotDataList[1].RefResizebarIndex_Top = m_slotDataList[1].RefResizebarIndex_Bottom =
                    m_slotDataList[1].RefResizebarIndex_Right = -1;
                m_slotDataList[1].RefResizebarIndex_Left = 0;

                break;
            // Two horizontal bars are added, 0.66 first and then 0.33. Slot 0 is bounded below by
            // bar 0, slot 1 lies between bars 0 and 1, and slot 2 is bounded above by bar 1. The
            // order of the Add calls fixes which offset is index 0.
            case Ins_PageDesign_TemplateT.ThreeByOne:
                if (!isUpdate)
                {
                    ResizebarList.Add(new Ins_PageItemData_ResizeBar(false, -1, -1, 0.66f));
                    ResizebarList.Add(new Ins_PageItemData_ResizeBar(false, -1, -1, 0.33f));
                }
                m_slotDataList[0].RefResizebarIndex_Left = m_slotDataList[0].RefResizebarIndex_Right =
                    m_slotDataList[0].RefResizebarIndex_Top = -1;
                m_slotDataList[0].RefResizebarIndex_Bottom = 0;
                m_slotDataList[1].RefResizebarIndex_Left = m_slotDataList[1].RefResizebarIndex_Right = -1;
                m_slotDataList[1].RefResizebarIndex_Top = 0;
                m_slotDataList[1].RefResizebarIndex_Bottom = 1;
                m_slotDataList[2].RefResizebarIndex_Left = m_slotDataList[2].RefResizebarIndex_Right =
                    m_slotDataList[2].RefResizebarIndex_Bottom = -1;
                m_slotDataList[2].RefResizebarIndex_Top = 1;
                break;
            // Vertical counterpart, added at 0.33 and then 0.66. Slot 1 has bar 0 on its left and
            // bar 1 on its right.
            case Ins_PageDesign_TemplateT.OneByThree:
                if (!isUpdate)
                {
                    ResizebarList.Add(new Ins_PageItemData_ResizeBar(true, -1, -1, 0.33f));
                    ResizebarList.Add(new Ins_PageItemData_ResizeBar(true, -1, -1, 0.66f));
                }
                m_slotDataList[0].RefResizebarIndex_Left = m_slotDataList[0].RefResizebarIndex_Bottom =
                    m_slotDataList[0].RefResizebarIndex_Top = -1;
                m_slotDataList[0].RefResizebarIndex_Right = 0;
                m_slotDataList[1].RefResizebarIndex_Top = m_slotDataList[1].RefResizebarIndex_Bottom = -1;
                m_slotDataList[1].RefResizebarIndex_Left = 0;
                m_slotDataList[1].RefResizebarIndex_Right = 1;
                m_slotDataList[2].RefResizebarIndex_Right = m_slotDataList[2].RefResizebarIndex_Bottom =
                    m_slotDataList[2].RefResizebarIndex_Top = -1;
                m_slotDataList[2].RefResizebarIndex_Left = 1;
                break;
            // Bar 0 is a full horizontal split. Bars 1 and 2 are vertical and carry 0 in refIndex1
            // and refIndex2 respectively, pointing at bar 0. Slots 0 and 1 share bar 1 and sit
            // above bar 0; slots 2 and 3 share bar 2 and sit below it.
            case Ins_PageDesign_TemplateT.TwoByTwo:
                if (!isUpdate)
                {
                    ResizebarList.Add(new Ins_PageItemData_ResizeBar(false, -1, -1, 0.5f));
                    ResizebarList.Add(new Ins_PageItemData_ResizeBar(true, 0, -1, 0.5f));
                    ResizebarList.Add(new Ins_PageItemData_ResizeBar(true, -1, 0, 0.5f));
                }
                m_slotDataList[0].RefResizebarIndex_Top = m_slotDataList[0].RefResizebarIndex_Left = -1;
                m_slotDataList[0].RefResizebarIndex_Right = 1;
                m_slotDataList[0].RefResizebarIndex_Bottom = 0;

                m_slotDataList[1].RefResizebarIndex_Top = m_slotDataList[1].RefResizebarIndex_Right = -1;
                m_slotDataList[1].RefResizebarIndex_Left = 1;
                m_slotDataList[1].RefResizebarIndex_Bottom = 0;

                m_slotDataList[2].RefResizebarIndex_Bottom = m_slotDataList[2].RefResizebarIndex_Left = -1;
                m_slotDataList[2].RefResizebarIndex_Right = 2;
                m_slotDataList[2].RefResizebarIndex_Top = 0;

                m_slotDataList[3].RefResizebarIndex_Bottom = m_slotDataList[3].RefResizebarIndex_Right = -1;
                m_slotDataList[3].RefResizebarIndex_Left = 2;
                m_slotDataList[3].RefResizebarIndex_Top = 0;
                break;
            // Transposed form: bar 0 is the full vertical split. Slots 0 and 1 lie left of it and
            // are divided by bar 1; slots 2 and 3 lie right of it and are divided by bar 2.
            case Ins_PageDesign_TemplateT.TwoByTwo_Col:
                if (!isUpdate)
                {
                    ResizebarList.Add(new Ins_PageItemData_ResizeBar(true, -1, -1, 0.5f));
                    ResizebarList.Add(new Ins_PageItemData_ResizeBar(false, -1, 0, 0.5f));
                    ResizebarList.Add(new Ins_PageItemData_ResizeBar(false, 0, -1, 0.5f));
                }

                m_slotDataList[0].RefResizebarIndex_Top = m_slotDataList[0].RefResizebarIndex_Left = -1;
                m_slotDataList[0].RefResizebarIndex_Right = 0;
                m_slotDataList[0].RefResizebarIndex_Bottom = 1;

                m_slotDataList[1].RefResizebarIndex_Bottom = m_slotDataList[1].RefResizebarIndex_Left = -1;
                m_slotDataList[1].RefResizebarIndex_Right = 0;
                m_slotDataList[1].RefResizebarIndex_Top = 1;

                m_slotDataList[2].RefResizebarIndex_Top = m_slotDataList[2].RefResizebarIndex_Right = -1;
                m_slotDataList[2].RefResizebarIndex_Left = 0;
                m_slotDataList[2].RefResizebarIndex_Bottom = 2;

                m_slotDataList[3].RefResizebarIndex_Bottom = m_slotDataList[3].RefResizebarIndex_Right = -1;
                m_slotDataList[3].RefResizebarIndex_Left = 0;
                m_slotDataList[3].RefResizebarIndex_Top = 2;
                break;
            // Bar 0 splits the rows. Bars 1 and 2 divide the upper row (refIndex1 = 0) at 0.33 and
            // 0.66, and bars 3 and 4 divide the lower row (refIndex2 = 0). Slots 0 to 2 run left
            // to right above bar 0, and slots 3 to 5 below it.
            case Ins_PageDesign_TemplateT.TwoByThree:
                if (!isUpdate)
                {
                    ResizebarList.Add(new Ins_PageItemData_ResizeBar(false, -1, -1, 0.5f));
                    ResizebarList.Add(new Ins_PageItemData_ResizeBar(true, 0, -1, 0.33f));
                    ResizebarList.Add(new Ins_PageItemData_ResizeBar(true, 0, -1, 0.66f));
                    ResizebarList.Add(new Ins_PageItemData_ResizeBar(true, -1, 0, 0.33f));
                    ResizebarList.Add(new Ins_PageItemData_ResizeBar(true, -1, 0, 0.66f));
                }

                m_slotDataList[0].RefResizebarIndex_Top = m_slotDataList[0].RefResizebarIndex_Left = -1;
                m_slotDataList[0].RefResizebarIndex_Right = 1;
                m_slotDataList[0].RefResizebarIndex_Bottom = 0;
                m_slotDataList[1].RefResizebarIndex_Top = -1;
                m_slotDataList[1].RefResizebarIndex_Left = 1;
                m_slotDataList[1].RefResizebarIndex_Right = 2;
                m_slotDataList[1].RefResizebarIndex_Bottom = 0;

                m_slotDataList[2].RefResizebarIndex_Top = m_slotDataList[2].RefResizebarIndex_Right = -1;
                m_slotDataList[2].RefResizebarIndex_Left = 2;
                m_slotDataList[2].RefResizebarIndex_Bottom = 0;

                m_slotDataList[3].RefResizebarIndex_Bottom = m_slotDataList[3].RefResizebarIndex_Left = -1;
                m_slotDataList[3].RefResizebarIndex_Right = 3;
                m_slotDataList[3].RefResizebarIndex_Top = 0;
                m_slotDataList[4].RefResizebarIndex_Bottom = -1;
                m_slotDataList[4].RefResizebarIndex_Left = 3;
                m_slotDataList[4].RefResizebarIndex_Right = 4;
                m_slotDataList[4].RefResizebarIndex_Top = 0;

                m_slotDataList[5].RefResizebarIndex_Bottom = m_slotDataList[5].RefResizebarIndex_Right = -1;
                m_slotDataList[5].RefResizebarIndex_Left = 4;
                m_slotDataList[5].RefResizebarIndex_Top = 0;
                break;
            // Bar 0 splits the columns. Bars 1 and 2 divide the left column and bars 3 and 4 the
            // right one, each pair added at 0.66 and then 0.33. Slots 0 to 2 stack top to bottom
            // left of bar 0, and slots 3 to 5 right of it.
            case Ins_PageDesign_TemplateT.ThreeByTwo:
                if (!isUpdate)
                {
                    ResizebarList.Add(new Ins_PageItemData_ResizeBar(true, -1, -1, 0.5f));
                    ResizebarList.Add(new Ins_PageItemData_ResizeBar(false, -1, 0, 0.66f));
                    ResizebarList.Add(new Ins_PageItemData_ResizeBar(false, -1, 0, 0.33f));
                    ResizebarList.Add(new Ins_PageItemData_ResizeBar(false, 0, -1, 0.66f));
                    ResizebarList.Add(new Ins_PageItemData_ResizeBar(false, 0, -1, 0.33f));
                }

                m_slotDataList[0].RefResizebarIndex_Top = m_slotDataList[0].RefResizebarIndex_Left = -1;
                m_slotDataList[0].RefResizebarIndex_Right = 0;
                m_slotDataList[0].RefResizebarIndex_Bottom = 1;
                m_slotDataList[1].RefResizebarIndex_Left = -1;
                m_slotDataList[1].RefResizebarIndex_Right = 0;
                m_slotDataList[1].RefResizebarIndex_Top = 1;
                m_slotDataList[1].RefResizebarIndex_Bottom = 2;
                m_slotDataList[2].RefResizebarIndex_Left = -1;
                m_slotDataList[2].RefResizebarIndex_Right = 0;
                m_slotDataList[2].RefResizebarIndex_Top = 2;
                m_slotDataList[2].RefResizebarIndex_Bottom = -1;

                m_slotDataList[3].RefResizebarIndex_Top = m_slotDataList[3].RefResizebarIndex_Right = -1;
                m_slotDataList[3].RefResizebarIndex_Left = 0;
                m_slotDataList[3].RefResizebarIndex_Bottom = 3;
                m_slotDataList[4].RefResizebarIndex_Left = 0;
                m_slotDataList[4].RefResizebarIndex_Right = -1;
                m_slotDataList[4].RefResizebarIndex_Top = 3;
                m_slotDataList[4].RefResizebarIndex_Bottom = 4;
                m_slotDataList[5].RefResizebarIndex_Bottom = m_slotDataList[5].RefResizebarIndex_Right = -1;
                m_slotDataList[5].RefResizebarIndex_Left = 0;
                m_slotDataList[5].RefResizebarIndex_Top = 4;
                break;

            // Bars are copied from the stored layout in its own order. Each rectRefs Vector4 maps
            // x, y, z, w to left, right, bottom, top, so z is the bottom and w the top. Slots
            // beyond rectRefs.Count keep their old indices, and a layout that was not found leaves
            // bars and indices untouched.
            case Ins_PageDesign_TemplateT.Custom:
                if (customLayoutData != null)
                {
                    if (!isUpdate)
                    {
                        for (int i = 0; i < customLayoutData.resizeBars.Count; i++)
                        {
                            var data = customLayoutData.resizeBars[i];
                            ResizebarList.Add(new Ins_PageItemData_ResizeBar(data.isVertical, data.refIndex1, data.refIndex2, data.offset));
                        }
                    }

                    for (int i = 0; i < customLayoutData.rectRefs.Count; ++i)
                    {
                        var data = customLayoutData.rectRefs[i];
                        m_slotDataList[i].RefResizebarIndex_Left = (int)data.x;
                        m_slotDataList[i].RefResizebarIndex_Right = (int)data.y;
                        m_slotDataList[i].RefResizebarIndex_Bottom = (int)data.z;
                        m_slotDataList[i].RefResizebarIndex_Top = (int)data.w;
                    }
                }
                break;
        }
        if (isUpdate)
        {
            NotifyLayoutChanged();
        }
    }



    /// <summary>
    /// Each attribute is handled on its own. A missing or unparsable one in the TryParse and
    /// try/catch groups leaves its current value. Template and id go straight to the fields, so no
    /// layout notification fires during load. A present style attribute goes through a public
    /// setter, which switches the page to local style after copying StyleData. A page saved with
    /// local style therefore reloads as local, while a global one, saved without these attributes,
    /// stays global.
    /// </summary>
    void InitWithXml(Ins_InsData parentInsData, XmlElement xmlElement)
    {
        ParentInsData = parentInsData;
        var tempStr = xmlElement.GetAttribute("template");
        if (string.IsNullOrEmpty(tempStr))
        {
            // A missing template attribute means OneByOne. An unknown name makes Enum.Parse throw
            // out of the constructor.
            m_template = Ins_PageDesign_TemplateT.OneByOne;
            m_customLayoutId = null;
        }
        else
        {
            m_template = (Ins_PageDesign_TemplateT)Enum.Parse(typeof(Ins_PageDesign_TemplateT), tempStr);
            m_customLayoutId = (xmlElement.GetAttribute("customLayoutId"));
        }

        // resizeBars holds groups of four space-separated tokens: orientation, two reference
        // indices, offset. For example, "False -1 -1 0.5 True 0 -1 0.5" yields two bars. A missing
        // attribute gives "", which splits into one token, so the length check stops at once. A
        // trailing incomplete group is dropped, and malformed tokens make bool.Parse or int.Parse
        // throw.
        tempStr = xmlElement.GetAttribute("resizeBars");
        var sptStr = tempStr.Split(' ');
        for (int i = 0; i < sptStr.Length; i += 4)
        {
            if (sptStr.Length < i + 4)
            {
                break;
            }
            ResizebarList.Add(new Ins_PageItemData_ResizeBar(bool.Parse(sptStr[i + 0]), int.Parse(sptStr[i + 1]), int.Parse(sptStr[i + 2]), ParseResizebarOffset(sptStr[i + 3])));
        }

        tempStr = xmlElement.GetAttribute("IsLocked");
        bool flag;
        if (bool.TryParse(tempStr, out flag))
        {
            IsLocked = flag;
        }

        tempStr = xmlElement.GetAttribute("IsUseBgColor");
        if (bool.TryParse(tempStr, out flag))
        {
            IsPageUseBgColor = flag;
        }
        Color tempColor;
        if (MyColorUtil.TryParseStringToColor(xmlElement.GetAttribute("BgColor"), out tempColor))
        {
            PageBgColor = tempColor;
        }
        // BgImage is first looked up as an id in the document's image resources. On a hit, the
        // bytes go straight into _bgImageData without NotifyBGChanged and the page is made local.
        // Otherwise the value is tried as a file path, and the bytes are loaded without touching
        // the global-style flag.
        tempStr = xmlElement.GetAttribute("BgImage");
        if (!string.IsNullOrEmpty(tempStr))
        {
            PageBgImageId = tempStr;
            byte[] imgData;
            if (parentInsData.ImageResources.TryGetImageData(PageBgImageId, out imgData))
            {
                _bgImageData = imgData;
                IsUseGlobalStyle = false;
            }
            else
            {
                if (File.Exists(tempStr))
                {
                    _bgImageData = File.ReadAllBytes(tempStr);
                }
            }

        }
        tempStr = xmlElement.GetAttribute("BgImageDisplayT");
        if (!string.IsNullOrEmpty(tempStr))
        {
            // An unknown display type name is logged and skipped instead of aborting the load.
            try
            {
                var tempDisplayType = (Ins_ImageDisplayT)Enum.Parse(typeof(Ins_ImageDisplayT), tempStr);
                PageBgImageDisplayType = tempDisplayType;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
        tempStr = xmlElement.GetAttribute("BgImageScale");
        float tempScale;
        // Parsed with the current culture, the same culture WriteToXML's ToString uses for this
        // value.
        if (float.TryParse(tempStr, out tempScale))
        {
            PageBgImageScale = tempScale;
        }

        tempStr = xmlElement.GetAttribute("IsUseBorder");
        if (bool.TryParse(tempStr, out flag))
        {
            IsPageUseBorder = flag;
        }
        if (MyColorUtil.TryParseStringToColor(xmlElement.GetAttribute("BorderColor"), out tempColor))
        {
            PageBorderColor = tempColor;
        }
        tempStr = xmlElement.GetAttribute("BorderThickness");
        // An empty or non-numeric value throws FormatException, which is swallowed so the
        // thickness stays as it was. The radius and separator thickness below behave the same way.
        try
        {
            var tempNumInt = int.Parse(tempStr);
            PageBorderThickness = tempNumInt;
        }
        catch
        {

        }

        tempStr = xmlElement.GetAttribute("BorderRadius");
        try
        {
            var tempNumInt = int.Parse(tempStr);
            PageBorderRadius = tempNumInt;
        }
        catch
        {

        }

        tempStr = xmlElement.GetAttribute("IsUseLineSeparatorColumns");
        if (bool.TryParse(tempStr, out flag))
        {
            IsPageUseLineSeparator_Columns = flag;
        }
        tempStr = xmlElement.GetAttribute("IsUseLineSeparatorRows");
        if (bool.TryParse(tempStr, out flag))
        {
            IsPageUseLineSeparator_Rows = flag;
        }
        if (MyColorUtil.TryParseStringToColor(xmlElement.GetAttribute("LineSeperatorColor"), out tempColor))
        {
            PageLineSeparatorColor = tempColor;
        }
        tempStr = xmlElement.GetAttribute("LineSeperatorThickness");
        try
        {
            var tempNumInt = int.Parse(tempStr);
            PageLineSeparatorThickness = tempNumInt;
        }
        catch
        {

        }

        // Two space-separated floats are written straight into the field. This neither switches
        // the page to local style nor raises onSlotSizeChanged. Any other token count is ignored,
        // while a non-numeric token makes float.Parse throw.
        tempStr = xmlElement.GetAttribute("SlotSpacing");
        if (!string.IsNullOrEmpty(tempStr))
        {
            var tempStrArray = tempStr.Split(' ');
            if (tempStrArray.Length == 2)
            {
                m_slotSpacingInMili.x = float.Parse(tempStrArray[0]);
                m_slotSpacingInMili.y = float.Parse(tempStrArray[1]);
            }
        }



        // Slot children are parsed in document order and appended. No padding or side-index
        // rewiring happens during load.
        var slotNodeList = xmlElement.SelectNodes("Slot");
        for (int i = 0; i < slotNodeList.Count; i++)
        {
            var tempSlotData = new Ins_SlotItemData(parentInsData, slotNodeList.Item(i) as XmlElement);
            tempSlotData.ParentPageItemData = this;
            AddSlotData(tempSlotData);
        }
    }
    /// <summary>
    /// Tries the invariant culture first, matching how WriteToXML formats offsets, so "0.66" reads
    /// as 0.66 in any locale. Only if that fails does it fall back to the current culture, and a
    /// value neither culture can read throws.
    /// </summary>
    private static float ParseResizebarOffset(string s)
    {
        float value;
        if (float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
        {
            return value;
        }
        return float.Parse(s);
    }
    /// <summary>
    /// Appends one Page element under parentNode. customLayoutId is written only for the Custom
    /// template, and style attributes only when the page keeps its own style, which is how
    /// InitWithXml tells local pages from global ones.
    /// </summary>
    public void WriteToXML(XmlDocument xmlDoc, XmlNode parentNode)
    {
        var instructionElement = xmlDoc.CreateElement("Page");

        parentNode.AppendChild(instructionElement);
        instructionElement.SetAttribute("template", m_template.ToString());
        if (m_template == Ins_PageDesign_TemplateT.Custom)
        {
            instructionElement.SetAttribute("customLayoutId", m_customLayoutId);
        }
        var resizebarStr = "";
        for (int i = 0; i < ResizebarList.Count; i++)
        {
            // Invariant formatting with at most two decimals: a bar (false, -1, -1, 0.666) becomes
            // "False -1 -1 0.67". Groups are joined by single spaces so InitWithXml can read them
            // back in fours.
            resizebarStr += string.Format(CultureInfo.InvariantCulture, "{0} {1} {2} {3:0.##}",
                ResizebarList[i].isVertical, ResizebarList[i].refIndex1, ResizebarList[i].refIndex2, ResizebarList[i].offset);
            if (ResizebarList.Count - 1 != i)
            {
                resizebarStr += " ";
            }
        }
        // A page without bars gets no resizeBars attribute, which InitWithXml reads back as an
        // empty list.
        if (!string.IsNullOrEmpty(resizebarStr))
        {
            instructionElement.SetAttribute("resizeBars", resizebarStr);
        }
        // Written for every page, whether or not it follows the global style.
        instructionElement.SetAttribute("IsLocked", IsLocked.ToString());
        if(!m_useGlobalStyle)
        {
            instructionElement.SetAttribute("IsUseBgColor", IsPageUseBgColor.ToString());
            instructionElement.SetAttribute("BgColor", MyColorUtil.ColorToString(PageBgColor));
            instructionElement.SetAttribute("BgImage", PageBgImageId);
            instructionElement.SetAttribute("BgImageDisplayT", PageBgImageDisplayType.ToString());
            instructionElement.SetAttribute("BgImageScale", PageBgImageScale.ToString());
            instructionElement.SetAttribute("IsUseBorder", IsPageUseBorder.ToString());
            instructionElement.SetAttribute("BorderColor", MyColorUtil.ColorToString(PageBorderColor));
            instructionElement.SetAttribute("BorderThickness", PageBorderThickness.ToString());
            instructionElement.SetAttribute("BorderRadius", PageBorderRadius.ToString());
            instructionElement.SetAttribute("IsUseLineSeparatorColumns", IsPageUseLineSeparator_Columns.ToString());
            instructionElement.SetAttribute("IsUseLineSeparatorRows", IsPageUseLineSeparator_Rows.ToString());
            instructionElement.SetAttribute("LineSeperatorColor", MyColorUtil.ColorToString(PageLineSeparatorColor));
            instructionElement.SetAttribute("LineSeperatorThickness", PageLineSeparatorThickness.ToString());
            instructionElement.SetAttribute("SlotSpacing", Ins_StyleHelper.StringFormatter.Vector2(PageSlotSpacingInMili));
        }

        // Slots are written after the page attributes and in list order, so reloading restores the
        // same slot order.
        for (int i = 0; i < SlotDataList.Count; i++)
        {
            SlotDataList[i].WriteToXML(xmlDoc, instructionElement);
        }
    }

    public void CompactContentsItem()
    {

    }
}
