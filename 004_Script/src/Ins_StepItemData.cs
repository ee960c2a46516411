/*
 * Holds one step's layout state and reports changes through two delegates: camera and offset
 * changes raise onDataChanged, while component switches and callout edits raise
 * onStepLayoutChanged. The three component flags read from the style of the owning instruction
 * data, or of the current one, until any flag is set, which gives the step its own values.
 * Assigning SerializedStep registers the object with Ins_StepItemDataManager, which is how data
 * read from XML, knowing only an index, gets bound to a live step. InitWithXml and WriteToXML use
 * the same attribute names and child nodes.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

/// <summary>
/// Page design data of one step: its camera, the offset of its preview, which components it shows
/// (or the global style's choice), the parts drawn displaced, and the callouts of submodels built
/// beside it. A file keeps the step's index in the serialized step list; Ins_StepItemDataManager binds
/// it to the step again.
/// </summary>
public class Ins_StepItemData : Ins_IContentItemData
{
    public delegate void VoidDelegate();

    public VoidDelegate onDataChanged;
    public VoidDelegate onStepLayoutChanged;
    public VoidDelegate onBufferExchangeStateChanged;

    /// <summary>
    /// Insets of the step preview in its slot, as fractions of the slot size.
    /// </summary>
    public Rect m_rectOffset;
    public List<Ins_BufferExchangeItemData> m_BufferExchanges = new List<Ins_BufferExchangeItemData>();

    private Ins_SerializedLDrawStep m_serializedStep;
    private CameraControlInfo m_cameraControlInfo;
    private Vector3 m_targetPosOffset;
    /// <summary>
    /// Stays -1 until InitWithXml reads an index, and is used only while no serialized step is
    /// bound.
    /// </summary>
    private int m_serializedStepIndex = -1;
    private List<Ins_CallOutItemData> m_callouts = new List<Ins_CallOutItemData>();
    /// <summary>
    /// True by default, so a new step follows the style until one of its component flags is set.
    /// </summary>
    private bool m_isStepComponentsUseGlobalStyle = true;
    private bool m_isShowStepNumber = true;
    private bool m_isShowPartList = true;
    private bool m_isShowSubmodelPreview = true;

    public Ins_SlotItemData ParentSlotItemData { get; set; }
    public int StepNumber { get; set; }
    public bool IsStepInCallOut { get; set; }
    /// <summary>
    /// Fallback camera for GetUsedCameraControlInfo when the step has none of its own.
    /// </summary>
    public CameraControlInfo DefaultCameraControlInfo { get; set; }

    /// <summary>
    /// The step's own camera; a change (like one of the offset) makes the preview render again.
    /// </summary>
    public CameraControlInfo CameraControlInfo
    {
        get => m_cameraControlInfo;
        set
        {
            // Unlike TargetPosOffset there is no equality check, so assigning the same object
            // still notifies.
            m_cameraControlInfo = value;
            NotifyDataChanged();
        }
    }

    public Vector3 TargetPosOffset
    {
        get => m_targetPosOffset;
        set
        {
            if (m_targetPosOffset == value)
                return;
            m_targetPosOffset = value;
            NotifyDataChanged();
        }
    }

    /// <summary>
    /// Plain flag: setting it raises no event.
    /// </summary>
    public bool IsForcedTargetPosOffset { get; set; }

    public Ins_SerializedLDrawStep SerializedStep
    {
        get => m_serializedStep;
        set
        {
            m_serializedStep = value;
            // Registration replaces any data the manager held for the same serialized step.
            if (value != null)
                Ins_StepItemDataManager.Instance.Register(this);
        }
    }

    /// <summary>
    /// Once bound, the live step's index wins. For example, data read with index 5 but bound to a
    /// step now at 7 gives 7.
    /// </summary>
    public int SerializedStepIndex => m_serializedStep != null ? m_serializedStep.Index : m_serializedStepIndex;

    public bool IsStepComponentsUseGlobalStyle
    {
        get => m_isStepComponentsUseGlobalStyle;
        set
        {
            if (m_isStepComponentsUseGlobalStyle == value)
                return;
            // Switching to own values first copies the style's current flags, so what is shown
            // stays the same. With no style, the stored values are kept.
            if (!value && Style != null)
            {
                m_isShowStepNumber = Style.IsShowStepNumber;
                m_isShowPartList = Style.IsShow_PartList;
                m_isShowSubmodelPreview = Style.IsShowSubmodelPreview;
            }
            m_isStepComponentsUseGlobalStyle = value;
            NotifyStepLayoutChanged();
        }
    }

    /// <summary>
    /// Getters read the style while UseStyle holds. Any setter, even with an unchanged value,
    /// detaches the step from the style through SetComponent.
    /// </summary>
    public bool IsShowStepNumber { get => UseStyle ? Style.IsShowStepNumber : m_isShowStepNumber; set => SetComponent(ref m_isShowStepNumber, value); }
    public bool IsShow_PartList { get => UseStyle ? Style.IsShow_PartList : m_isShowPartList; set => SetComponent(ref m_isShowPartList, value); }
    public bool IsShowSubmodelPreview { get => UseStyle ? Style.IsShowSubmodelPreview : m_isShowSubmodelPreview; set => SetComponent(ref m_isShowSubmodelPreview, value); }

    /// <summary>
    /// The slot's instruction data is used if there is a slot, else Ins_InsData.Current. The result
    /// is null if that data or its style is missing.
    /// </summary>
    private Ins_StyleData Style => (ParentSlotItemData != null ? ParentSlotItemData.ParentInsData : Ins_InsData.Current)?.StyleData;
    /// <summary>
    /// With no style, the stored values are used even while the global flag is on.
    /// </summary>
    private bool UseStyle => m_isStepComponentsUseGlobalStyle && Style != null;

    public Ins_StepItemData()
    {
    }

    public Ins_StepItemData(Ins_InsData insData, XmlElement xmlElement)
    {
        InitWithXml(insData, xmlElement);
    }

    private void SetComponent(ref bool field, bool value)
    {
        // If all three style flags are true and IsShowStepNumber is set to false, this copies true
        // into all three fields. The check below then sees true, writes false and notifies a
        // second time.
        IsStepComponentsUseGlobalStyle = false;
        if (field == value)
            return;
        field = value;
        NotifyStepLayoutChanged();
    }

    public void NotifyDataChanged()
    {
        if (onDataChanged != null)
            onDataChanged();
    }

    public void NotifyStepLayoutChanged()
    {
        if (onStepLayoutChanged != null)
            onStepLayoutChanged();
    }

    public CameraControlInfo GetUsedCameraControlInfo()
    {
        // This can be null when neither camera is set.
        return CameraControlInfo ?? DefaultCameraControlInfo;
    }

    /// <summary>
    /// The step just before this one in the same placement of the same model, whose preview this
    /// one can line up with; null for a first step.
    /// </summary>
    public Ins_StepItemData CanSnapinToPrevStepPreview()
    {
        if (SerializedStep == null)
            return null;
        var list = Ins_StepItemDataManager.Instance.SerializedStepList;
        int index = SerializedStep.Index;
        // Walks back from the step before this one. The first step with the same access path is
        // returned, steps passing IsAccessPathContain are passed over, and any other step ends the
        // search with null.
        for (int i = index - 1; i >= 0 && i < list.Count; i--)
        {
            if (list[i].IsAccessPathSame(SerializedStep))
                return Ins_StepItemDataManager.Instance.GetStepItemData(list[i]);
            if (!list[i].IsAccessPathContain(SerializedStep))
                return null;
        }
        return null;
    }

    public Ins_BufferExchangeItemData GetBufferExchange(LDrawPart part)
    {
        // The first buffer exchange whose PartUID matches the part's UID is returned.
        return part == null ? null : m_BufferExchanges.Find(x => x.PartUID == part.UID);
    }

    public List<Ins_CallOutItemData> GetCallouts()
    {
        // The live list is returned, so changes made through it raise no layout event.
        return m_callouts;
    }

    public bool HasCalloutSteps()
    {
        // Callouts with no steps don't count.
        return m_callouts.Exists(x => x.GetCalloutStepDataList().Count > 0);
    }

    /// <summary>
    /// Makes a callout of the steps and puts it at index (-1: last).
    /// </summary>
    public Ins_CallOutItemData AddCalloutSteps(List<Ins_StepItemData> steps, int multiplier, int index)
    {
        var callout = new Ins_CallOutItemData(steps, multiplier);
        callout.ParentStepItemData = this;
        // Any index outside 0..Count appends. With 3 callouts, both -1 and 9 append, and 3 appends
        // through Insert.
        if (index < 0 || index > m_callouts.Count)
            m_callouts.Add(callout);
        else
            m_callouts.Insert(index, callout);
        NotifyStepLayoutChanged();
        return callout;
    }

    public void RemoveCallout(Ins_CallOutItemData callout)
    {
        // This notifies only if the callout was in the list.
        if (m_callouts.Remove(callout))
            NotifyStepLayoutChanged();
    }

    public void ClearCallout(bool notify)
    {
        m_callouts.Clear();
        if (notify)
            NotifyStepLayoutChanged();
    }

    public void InitWithXml(Ins_InsData insData, XmlElement xmlElement)
    {
        // Only the index is kept here; Ins_StepItemDataManager.Rebuild later binds it to a
        // serialized step.
        m_serializedStepIndex = xmlElement.GetInt("index", -1);
        // This goes through the property, so a non-zero offset raises onDataChanged.
        TargetPosOffset = xmlElement.GetVector("targetPosOffset", Vector4.zero);
        IsForcedTargetPosOffset = xmlElement.GetBool("forcedTargetPosOffset", false);
        // The component flags go straight into the fields, bypassing SetComponent, so loading
        // neither detaches from the style nor notifies.
        m_isStepComponentsUseGlobalStyle = xmlElement.GetBool("useGlobalStyle", true);
        m_isShowStepNumber = xmlElement.GetBool("showStepNumber", true);
        m_isShowPartList = xmlElement.GetBool("showPartList", true);
        m_isShowSubmodelPreview = xmlElement.GetBool("showSubmodelPreview", true);
        // Without an Orientation node the camera stays as it was, which is null on a new object,
        // and the default camera is used.
        if (xmlElement.SelectSingleNode("Orientation") is XmlElement orientation)
        {
            var info = new CameraControlInfo();
            // Missing attributes fall back to the values of a new CameraControlInfo.
            info.orthographicScale = orientation.GetFloat("cameraScale", info.orthographicScale);
            info.targetPos = orientation.GetVector("TargetPos", info.targetPos);
            Vector2 angle = orientation.GetVector("cameraAngle", new Vector2(info.fai, info.theta));
            info.fai = angle.x;
            info.theta = angle.y;
            Vector3 modelAngle = orientation.GetVector("modelAngle", Vector4.zero);
            info.rotationForModel_x = modelAngle.x;
            info.rotationForModel_y = modelAngle.y;
            info.rotationForModel_z = modelAngle.z;
            CameraControlInfo = info;
        }
        foreach (XmlElement element in xmlElement.SelectNodes(Ins_BufferExchangeItemData.NodeName))
        {
            // Loaded buffer exchanges and callouts are appended to any already held, with no event
            // raised.
            m_BufferExchanges.Add(new Ins_BufferExchangeItemData(insData, element) { ParentStepItemData = this });
        }
        foreach (XmlElement element in xmlElement.SelectNodes(Ins_CallOutItemData.NodeName))
        {
            m_callouts.Add(new Ins_CallOutItemData(insData, element) { ParentStepItemData = this });
        }
    }

    public void WriteToXML(XmlDocument xmlDoc, XmlNode parentNode)
    {
        var element = xmlDoc.CreateElement("Step");
        parentNode.AppendChild(element);
        // When a step is bound, its current index is written, not the one read earlier.
        element.SetAttribute("index", SerializedStepIndex.ToString());
        element.SetAttribute("targetPosOffset", Ins_XmlHelper.ToAttribute(TargetPosOffset));
        element.SetAttribute("forcedTargetPosOffset", IsForcedTargetPosOffset.ToString());
        element.SetAttribute("useGlobalStyle", m_isStepComponentsUseGlobalStyle.ToString());
        element.SetAttribute("showStepNumber", m_isShowStepNumber.ToString());
        element.SetAttribute("showPartList", m_isShowPartList.ToString());
        element.SetAttribute("showSubmodelPreview", m_isShowSubmodelPreview.ToString());
        // Only the step's own camera is written; DefaultCameraControlInfo never is.
        if (CameraControlInfo != null)
        {
            var orientation = xmlDoc.CreateElement("Orientation");
            element.AppendChild(orientation);
            orientation.SetAttribute("cameraScale", CameraControlInfo.orthographicScale.ToString());
            orientation.SetAttribute("TargetPos", Ins_XmlHelper.ToAttribute(CameraControlInfo.targetPos));
            // The angles are space-separated, fai then theta, in the order InitWithXml reads them.
            orientation.SetAttribute("cameraAngle", $"{CameraControlInfo.fai} {CameraControlInfo.theta}");
            orientation.SetAttribute("modelAngle", $"{CameraControlInfo.rotationForModel_x} {CameraControlInfo.rotationForModel_y} {CameraControlInfo.rotationForModel_z}");
        }
        foreach (var bufferExchange in m_BufferExchanges)
            bufferExchange.WriteToXML(xmlDoc, element);
        foreach (var callout in m_callouts)
            callout.WriteToXML(xmlDoc, element);
    }
}
