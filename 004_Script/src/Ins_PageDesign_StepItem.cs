/*
 * Draws one step inside a slot, lazily: setting StepItemMeta or the scale, or the meta's change
 * and layout events, only raise a dirty flag, and the next Update rebuilds. The rebuild renders
 * the step picture into the meta's cache only when the cache is empty, so the texture is reused
 * until the meta clears it. It then places the number and part list by the parent slot's step
 * layout, and recreates part entries and callout views through factories Zenject passes to Init.
 */
using System.Collections.Generic;
using UnityEngine;
using Zenject;

/// <summary>
/// View of a step in its slot: the step's picture (rendered once and kept in the meta), its number,
/// the list of parts it adds and its callouts, placed as the slot's step layout says.
/// </summary>
public class Ins_PageDesign_StepItem : MonoBehaviour
{
    public UITexture m_Texture;
    public UILabel m_StepNumber;
    public UIWidget m_PartList;
    public GameObject m_PartItemPrefab;
    public GameObject m_CalloutPrefab;

    private Ins_PageDesign_StepItemMeta m_stepItemMeta;
    private bool m_isNeedUpdate;
    private int m_componentScale = 1;
    private readonly List<GameObject> m_callouts = new List<GameObject>();
    private Ins_PageDesign_StepItem_PartItem_Factory _partItemFactory;
    private Ins_PageDesign_StepItem_Callout_Factory _calloutFactory;

    public Ins_PageDesign_SlotItem ParentSlot { get; set; }
    public bool IsForRendering { get; set; }

    public Ins_PageDesign_StepItemMeta StepItemMeta
    {
        get => m_stepItemMeta;
        set
        {
            // Setting the same meta again does nothing, so handlers are never added twice;
            // otherwise the old meta is unhooked before the new one is hooked.
            if (m_stepItemMeta == value)
                return;
            Hook(false);
            m_stepItemMeta = value;
            Hook(true);
            m_isNeedUpdate = true;
        }
    }

    public void SetComponentScale(int scale)
    {
        m_componentScale = scale;
        m_isNeedUpdate = true;
    }

    private void Hook(bool add)
    {
        if (m_stepItemMeta == null)
            return;
        if (add)
        {
            m_stepItemMeta.onChanged += MarkDirty;
            m_stepItemMeta.onStepLayoutChanged += MarkDirty;
        }
        else
        {
            m_stepItemMeta.onChanged -= MarkDirty;
            m_stepItemMeta.onStepLayoutChanged -= MarkDirty;
        }
    }

    private void MarkDirty()
    {
        m_isNeedUpdate = true;
    }

    /// <summary>
    /// NGUI sends this on a click; views made for rendering ignore it, so they never change the
    /// selection.
    /// </summary>
    private void OnClick()
    {
        if (!IsForRendering)
            Ins_PageDesign_PageView.Current.SetSelectedComponent(m_stepItemMeta, Ins_PageDesign_PageView.SelectingComponentT.StepPrview);
    }

    private void OnDestroy()
    {
        Hook(false);
    }

    private void Update()
    {
        // The dirty flag is not cleared while the meta has no LDraw step, so the view is rebuilt
        // on the first frame one exists.
        if (m_stepItemMeta == null || !m_isNeedUpdate || m_stepItemMeta.LDrawStep == null)
            return;
        m_isNeedUpdate = false;
        var data = m_stepItemMeta.CachedStepItemData;
        var widget = GetComponent<UIWidget>();
        if (m_stepItemMeta.CachedTexture == null)
        {
            // The camera is computed for the widget's pixel size and scale, with one flag set to
            // the inverse of IsForcedTargetPosOffset, and its target is then shifted by the data's
            // offset.
            var cameraInfo = new CameraControlInfo(Ins_RenderTextureWorldExtension.GetCameraControlInfo(data.SerializedStep, widget.width, widget.height,
                m_componentScale, !data.IsForcedTargetPosOffset, true));
            cameraInfo.targetPos += data.TargetPosOffset;
            m_stepItemMeta.CachedTexture = RenderTextureGenerator.makeTexture(m_stepItemMeta.LDrawStep, widget.width, widget.height, cameraInfo, out _,
                true, false, false, m_componentScale);
        }
        m_Texture.mainTexture = m_stepItemMeta.CachedTexture;

        var layout = ParentSlot.SlotMeta.SlotData.GetApplyingStepLayoutData();
        m_StepNumber.gameObject.SetActive(data.IsShowStepNumber);
        // StepNumber is zero-based, so step 0 shows as 1.
        m_StepNumber.text = (data.StepNumber + 1).ToString();
        Place(m_StepNumber.transform, layout.StepNumberPos, widget);
        UpdatePartList(data.IsShow_PartList);
        Place(m_PartList.transform, layout.PartListPos, widget);
        UpdateCallouts();
    }

    /// <summary>
    /// One entry per part and colour, with the count.
    /// </summary>
    private void UpdatePartList(bool isShown)
    {
        NGUITools.DestroyChildren(m_PartList.transform);
        m_PartList.gameObject.SetActive(isShown);
        if (!isShown)
            return;
        // Counts are keyed by part name and colour code, and parts keeps the first instance of
        // each key in list order; e.g. three red and one blue of the same part give two entries
        // with counts 3 and 1.
        var counts = new Dictionary<(string, int), int>();
        var parts = new List<LDrawPart>();
        foreach (var part in m_stepItemMeta.PartList)
        {
            var key = (part.PartName, part.ColorCode);
            counts.TryGetValue(key, out int count);
            if (count == 0)
                parts.Add(part);
            counts[key] = count + 1;
        }
        // Entries run left to right, each starting where the previous entry's widget width ended.
        float x = 0f;
        foreach (var part in parts)
        {
            var item = _partItemFactory.Create(m_PartItemPrefab);
            item.transform.SetParent(m_PartList.transform);
            item.transform.localScale = Vector3.one;
            item.transform.localPosition = new Vector3(x, 0f);
            item.gameObject.SetActive(true);
            item.Part = part;
            item.Count = counts[(part.PartName, part.ColorCode)];
            item.ComponentScale = m_componentScale;
            item.UpdateAll();
            x += item.GetComponent<UIWidget>().width;
        }
    }

    private void UpdateCallouts()
    {
        // Callout views are rebuilt every time because a layout change replaces the meta's callout
        // list.
        m_callouts.ForEach(Destroy);
        m_callouts.Clear();
        foreach (var calloutMeta in m_stepItemMeta.CalloutMetaList)
        {
            var callout = _calloutFactory.Create(m_CalloutPrefab);
            callout.transform.SetParent(transform);
            callout.transform.localScale = Vector3.one;
            callout.gameObject.SetActive(true);
            callout.ItemMeta = calloutMeta;
            callout.IsForRendering = IsForRendering;
            callout.ComponentScale = m_componentScale;
            m_callouts.Add(callout.gameObject);
        }
    }

    /// <summary>
    /// Puts a component's top-left corner at fractions of the step's widget, from its top-left.
    /// </summary>
    private static void Place(Transform component, Vector2 pos, UIWidget widget)
    {
        // NGUI's localCorners run bottom-left, top-left, top-right, bottom-right, so index 1 is
        // the top-left; y is subtracted because fractions grow downward. E.g. a 400x300 widget
        // with a centred pivot and pos (0.5, 0.1) gives (-200+200, 150-30) = (0, 120).
        var topLeft = widget.localCorners[1];
        component.localPosition = new Vector3(topLeft.x + pos.x * widget.width, topLeft.y - pos.y * widget.height);
    }

    /// <summary>
    /// Zenject calls this on injection; it must run before the first rebuild, which uses both
    /// factories.
    /// </summary>
    [Inject]
    public void Init(Ins_PageDesign_StepItem_PartItem_Factory partItemFactory, Ins_PageDesign_StepItem_Callout_Factory calloutFactory)
    {
        _partItemFactory = partItemFactory;
        _calloutFactory = calloutFactory;
    }
}
