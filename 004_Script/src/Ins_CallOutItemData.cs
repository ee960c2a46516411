/*
 * Holds a callout: its callout steps and arrows, its placement and depth, and listeners for data
 * and depth changes. It is built either from a list of steps, marking each one as in a callout, or
 * from a CallOut XML element, and WriteToXML writes the same attributes and children back.
 * ContentRect, Depth and the arrow add and remove methods raise onDataChanged or
 * onComponentDepthChanged only on an actual change. The shared preview size is cached, so
 * IsValidTextureSize has to be cleared when a step's texture size changes for the maximum to be
 * recomputed.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

/// <summary>
/// The steps of a submodel shown in a box beside the step that places it (times MultiplierValue),
/// with arrows from the box. The box's steps share one preview size, the largest of theirs.
/// </summary>
public class Ins_CallOutItemData : Ins_IContentItemData
{
    public const string NodeName = "CallOut";

    public delegate void VoidDelegate();

    public VoidDelegate onDataChanged;
    public VoidDelegate onComponentDepthChanged;

    /// <summary>
    /// Default depth when nothing is loaded; the XML constructor keeps it when the depth attribute
    /// is missing.
    /// </summary>
    private int m_depth = -20;
    private Rect m_contentRect;
    private Vector2 m_stepItemTextureSize;
    private List<Ins_CalloutStepItemData> m_calloutStepDataList = new List<Ins_CalloutStepItemData>();
    private List<Ins_CalloutArrowItemData> m_calloutArrowDataList = new List<Ins_CalloutArrowItemData>();

    private Ins_SlotItemData m_parentSlotItemData;

    /// <summary>
    /// The slot of the step the callout belongs to.
    /// </summary>
    public Ins_SlotItemData ParentSlotItemData
    {
        // While the callout is attached to a step it takes the step's slot, so the stored value is
        // used only while ParentStepItemData is null.
        get => ParentStepItemData != null ? ParentStepItemData.ParentSlotItemData : m_parentSlotItemData;
        set => m_parentSlotItemData = value;
    }

    public Ins_StepItemData ParentStepItemData { get; set; }
    public int MultiplierValue { get; set; } = 1;
    public bool IsValidTextureSize { get; set; }

    public int Depth
    {
        get => m_depth;
        set
        {
            if (m_depth == value)
                return;
            m_depth = value;
            if (onComponentDepthChanged != null)
                onComponentDepthChanged();
        }
    }

    /// <summary>
    /// Position in the slot as fractions of it; size in millimetres.
    /// </summary>
    public Rect ContentRect
    {
        get => m_contentRect;
        set
        {
            if (m_contentRect == value)
                return;
            m_contentRect = value;
            NotifyDataChanged();
        }
    }

    /// <summary>
    /// The first callout step counts as the root; the result is null when the callout has no steps.
    /// </summary>
    public Ins_SerializedLDrawStep RootSerializedLDrawStep => m_calloutStepDataList.Count > 0 ? m_calloutStepDataList[0].StepItemData.SerializedStep : null;

    public Vector2 StepItemTextureSize
    {
        get
        {
            // Recomputes lazily as the component-wise maximum of each step's texture size. For
            // example, (200, 100) and (150, 180) give (200, 180), and an empty list gives zero.
            // The result stays cached until IsValidTextureSize is set false again.
            if (!IsValidTextureSize)
            {
                m_stepItemTextureSize = Vector2.zero;
                foreach (var step in m_calloutStepDataList)
                    m_stepItemTextureSize = Vector2.Max(m_stepItemTextureSize, step.TextureSize);
                IsValidTextureSize = true;
            }
            return m_stepItemTextureSize;
        }
    }

    public Ins_CallOutItemData(List<Ins_StepItemData> steps, int multiplier)
    {
        MultiplierValue = multiplier;
        foreach (var step in steps)
        {
            // Each step is marked before it is wrapped; a callout built this way starts with no
            // arrows.
            step.IsStepInCallOut = true;
            m_calloutStepDataList.Add(new Ins_CalloutStepItemData { StepItemData = step, ParentCalloutItemData = this });
        }
    }

    public Ins_CallOutItemData(Ins_InsData insData, XmlElement xmlElement)
    {
        // Reads the attributes with defaults of depth -20, an empty rect and multiplier 1. It then
        // reads the step and arrow children in document order, parenting each to this callout; no
        // listeners fire while loading.
        m_depth = xmlElement.GetInt("depth", m_depth);
        m_contentRect = xmlElement.GetRect("rect", m_contentRect);
        MultiplierValue = xmlElement.GetInt("multiplier", 1);
        foreach (XmlElement element in xmlElement.SelectNodes("CallOutStepItemData"))
            m_calloutStepDataList.Add(new Ins_CalloutStepItemData(insData, element) { ParentCalloutItemData = this });
        foreach (XmlElement element in xmlElement.SelectNodes("CallOutArrowItemData"))
            m_calloutArrowDataList.Add(new Ins_CalloutArrowItemData(insData, element) { ParentCalloutItemData = this });
    }

    public void NotifyDataChanged()
    {
        if (onDataChanged != null)
            onDataChanged();
    }

    /// <summary>
    /// Returns the live list, so edits made through it do not call NotifyDataChanged.
    /// </summary>
    public List<Ins_CalloutStepItemData> GetCalloutStepDataList()
    {
        return m_calloutStepDataList;
    }

    public List<Ins_StepItemData> GetCalloutSteps()
    {
        // Builds a new list on each call; changing it leaves the callout unchanged.
        return m_calloutStepDataList.ConvertAll(x => x.StepItemData);
    }

    public List<Ins_CalloutArrowItemData> GetCalloutArrowDataList()
    {
        return m_calloutArrowDataList;
    }

    public void AddCalloutArrow(Ins_CalloutArrowItemData arrow)
    {
        // The parent is set before the arrow is added, then listeners are notified.
        arrow.ParentCalloutItemData = this;
        m_calloutArrowDataList.Add(arrow);
        NotifyDataChanged();
    }

    public void RemoveCalloutArrow(Ins_CalloutArrowItemData arrow)
    {
        // Listeners are notified only when the arrow was actually in the list.
        if (m_calloutArrowDataList.Remove(arrow))
            NotifyDataChanged();
    }

    /// <summary>
    /// The view of the submodel from the camera's default angle, looking at the model's centre.
    /// </summary>
    public CameraControlInfo InitialCameraControlInfo()
    {
        // Needs at least one callout step; on an empty callout, indexing element 0 throws.
        var step = m_calloutStepDataList[0].StepItemData.SerializedStep.LDrawStep;
        return Ins_RenderTextureWorldExtension.GenerateCameraControlInfoForStep(step, null, true);
    }

    public void RemoveFromParentStep()
    {
        // Does nothing for a callout that is not attached to a step.
        if (ParentStepItemData != null)
            ParentStepItemData.RemoveCallout(this);
    }

    public void WriteToXML(XmlDocument xmlDoc, XmlNode parentNode)
    {
        var element = xmlDoc.CreateElement(NodeName);
        parentNode.AppendChild(element);
        element.SetAttribute("depth", Depth.ToString());
        element.SetAttribute("rect", Ins_XmlHelper.ToAttribute(ContentRect));
        element.SetAttribute("multiplier", MultiplierValue.ToString());
        // Steps are written before arrows, each group in list order.
        foreach (var step in m_calloutStepDataList)
            step.WriteToXML(xmlDoc, element);
        foreach (var arrow in m_calloutArrowDataList)
            arrow.WriteToXML(xmlDoc, element);
    }
}
