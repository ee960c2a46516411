/*
 * Draws one callout lazily: setting ItemMeta or a change on it marks the view dirty, and the next
 * Update rebuilds everything. Each callout step is rendered to a fresh texture in a row, sized
 * from the callout's stored step size or a 120-pixel default, times the component scale. The
 * multiplier label and arrow views are then rebuilt, and a DepthController, if present, gets the
 * callout's depth.
 */
using System.Collections.Generic;
using Script.InstructionMaker;
using UnityEngine;
using Zenject;

/// <summary>
/// View of a callout: its steps side by side, each with its picture and number, the multiplier, and
/// its arrows.
/// </summary>
public class Ins_PageDesign_StepItem_Callout : MonoBehaviour, IDepthSetter
{
    public UIWidget m_Container;
    public GameObject m_StepPrefab;
    public UILabel m_Multiplier;
    public GameObject m_CalloutArrowPrefab;

    private const int DefaultStepSize = 120;

    private Ins_PageDesign_CallOutItemMeta m_itemMeta;
    private bool m_isNeedUpdate;
    private readonly List<GameObject> m_arrows = new List<GameObject>();
    private Ins_PageDesign_CalloutArrowItem_Factory _calloutArrowFactory;

    public bool IsForRendering { get; set; }
    public int ComponentScale { get; set; } = 1;
    /// <summary>
    /// Writes straight into the callout data, so ItemMeta must be set first.
    /// </summary>
    public int Depth { set => m_itemMeta.ItemData.Depth = value; }

    public Ins_PageDesign_CallOutItemMeta ItemMeta
    {
        get => m_itemMeta;
        set
        {
            if (m_itemMeta != null)
                m_itemMeta.onChanged -= MarkDirty;
            m_itemMeta = value;
            if (m_itemMeta != null)
                m_itemMeta.onChanged += MarkDirty;
            // The handler moves from the old meta to the new one, and the view is marked dirty
            // even when the same meta is set again.
            m_isNeedUpdate = true;
        }
    }

    private void MarkDirty()
    {
        m_isNeedUpdate = true;
    }

    private void OnClick()
    {
        if (!IsForRendering)
            Ins_PageDesign_PageView.Current.SetSelectedComponent(m_itemMeta, Ins_PageDesign_PageView.SelectingComponentT.CallOut);
    }

    private void OnDestroy()
    {
        if (m_itemMeta != null)
            m_itemMeta.onChanged -= MarkDirty;
    }

    private void Update()
    {
        if (m_itemMeta == null || !m_isNeedUpdate)
            return;
        m_isNeedUpdate = false;
        NGUITools.DestroyChildren(m_Container.transform);
        var callout = m_itemMeta.ItemData;
        var size = callout.StepItemTextureSize;
        // A zero size means none was stored; e.g. with none stored and scale 2, each step is
        // 240x240 pixels and step i starts at x = i*240.
        if (size == Vector2.zero)
            size = new Vector2(DefaultStepSize, DefaultStepSize);
        size *= ComponentScale;
        var steps = m_itemMeta.CalloutStepMetaList;
        for (int i = 0; i < steps.Count; i++)
        {
            var stepData = steps[i].ItemData;
            // A step lacking camera info gets one first, since the render below reads it.
            if (stepData.GetUsedCameraControlInfo() == null)
                stepData.PropagateCameraControlInfo();
            var obj = Instantiate(m_StepPrefab, m_Container.transform);
            obj.SetActive(true);
            obj.transform.localScale = Vector3.one;
            obj.transform.localPosition = new Vector3(i * size.x, 0f);
            var texture = obj.transform.Find("Texture").GetComponent<UITexture>();
            texture.width = (int)size.x;
            texture.height = (int)size.y;
            // Nothing is cached here: each rebuild renders every step again.
            texture.mainTexture = RenderTextureGenerator.makeTexture(stepData.StepItemData.SerializedStep.LDrawStep, (int)size.x, (int)size.y,
                stepData.GetUsedCameraControlInfo(), out _, true, false, false, ComponentScale);
            // The unscaled size is stored only when the step has none, so the first rebuild fixes
            // it; e.g. 240 at scale 2 stores 120.
            if (stepData.TextureSize == Vector2.zero)
                stepData.TextureSize = size / ComponentScale;
            obj.transform.Find("Number").GetComponent<UILabel>().text = (i + 1).ToString();
        }
        // The label is hidden for a multiplier of 1 or less, though its text is still set.
        m_Multiplier.gameObject.SetActive(callout.MultiplierValue > 1);
        m_Multiplier.text = callout.MultiplierValue + "x";

        m_arrows.ForEach(Destroy);
        m_arrows.Clear();
        foreach (var arrowMeta in m_itemMeta.CalloutArrowMetaList)
        {
            var arrow = _calloutArrowFactory.Create(m_CalloutArrowPrefab);
            arrow.transform.SetParent(transform);
            arrow.transform.localScale = Vector3.one;
            arrow.gameObject.SetActive(true);
            arrow.ItemMeta = arrowMeta;
            arrow.IsForRendering = IsForRendering;
            arrow.ComponentScale = ComponentScale;
            m_arrows.Add(arrow.gameObject);
        }

        var depthController = GetComponent<DepthController>();
        if (depthController != null)
        {
            depthController.Depth = callout.Depth;
            depthController.RecalculateDepth();
        }
    }

    [Inject]
    public void Init(Ins_PageDesign_CalloutArrowItem_Factory calloutArrowFactory)
    {
        _calloutArrowFactory = calloutArrowFactory;
    }
}
