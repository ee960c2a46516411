/*
 * Draws one page of a page-design editor and keeps it in sync with its page meta. Meta events only
 * set dirty flags; Update then rebuilds slots, background, lock buttons or selection once Start
 * has run and the meta is valid. GenerateSlots creates a slot item for each slot meta and a
 * draggable resize bar for each bar entry. Slot and bar rectangles come from fractional bar
 * offsets scaled to the page canvas. Dropping a bar sends its new offset to the BelleMex wrapper.
 * Assigning DraggingComponents snapshots snap targets, and UpdateSnapInGuide then moves the
 * dragged widget each frame, snapping it and showing guide lines.
 */
using System;
using System.Collections.Generic;
using Studio.UI;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;
using Zenject;

/// <summary>
/// NGUI page view: the fields wired in the inspector supply the page sprite, the containers and the
/// guide sprites, while Zenject supplies the slot factory and the BelleMex wrapper.
/// </summary>
public class Ins_PageDesign_PageItem : MonoBehaviour
{
  private Ins_PageDesign_SlotItem_Factory _slotItemPrefabFactory;
  private BelleMexWrapper _belleMexWrapper;
  /// <summary>
  /// Multiplier applied to border thickness and radius, slot spacing, separator thickness and tile
  /// scale; starts at 1.
  /// </summary>
  private int _componentScale = 1;

  /// <summary>
  /// Called by Zenject during injection, so both dependencies are set before GenerateSlots or a
  /// resize-bar drag end can use them.
  /// </summary>
  [Inject]
  public void Init(Ins_PageDesign_SlotItem_Factory slotItemPrefabFactory, BelleMexWrapper belleMexWrapper)
  {
    _slotItemPrefabFactory = slotItemPrefabFactory;
    _belleMexWrapper = belleMexWrapper;
  }

  [FormerlySerializedAs("ResizeBarPrefab"),SerializeField]
  private GameObject _resizeBarPrefab;
  [FormerlySerializedAs("m_page"),SerializeField]
  private UISprite _page;
  [FormerlySerializedAs("m_backgroundTexture"),SerializeField]
  private UITexture _backgroundTexture;
  [SerializeField]
  private SBRoundedRect _roundedRect_Border;
  [TooltipAttribute("Prefab for Slot Item on Instruction Page Design"),SerializeField]
  private GameObject _slotItemPrefab;
  [SerializeField]
  private UISprite _stackedEffect1;
  [SerializeField]
  private UISprite _stackedEffect2;
  /// <summary>
  /// Filled by GetComponents during Start, first stacked effect first; UpdatePageStackedEffects
  /// reads entries 0 and 1 directly.
  /// </summary>
  private readonly List<UISprite> _pageStackedEffects = new List<UISprite>();
  private Ins_PageDesign_PageItemMeta _meta;
  [FormerlySerializedAs("m_slotContainer"),SerializeField]
  private UIWidget _slotContainer;
  [FormerlySerializedAs("m_resizeBarContainer"),SerializeField]
  private UIWidget _resizeBarContainer;
  [FormerlySerializedAs("m_pageNumber"),SerializeField]
  private UILabel _pageNumber;
  [FormerlySerializedAs("m_locked"),SerializeField]
  private SBButton _locked;
  [FormerlySerializedAs("m_unlocked"),SerializeField]
  private SBButton _unlocked;
  [SerializeField]
  private UIWidget _uiWidget;
  [SerializeField]
  private BoxCollider _collider;
  /// <summary>
  /// Set at the end of Start; Update and UpdateAll do nothing until then.
  /// </summary>
  private bool _isStarted;
  private Vector2 _pageSize;
  /// <summary>
  /// Only z (left) and y (bottom) place the containers; x and w only shorten the canvas height and
  /// width.
  /// </summary>
  private Vector4 _pageMargins;
  [FormerlySerializedAs("m_depthRoot"),SerializeField]
  private DepthControlRoot _depthRoot;

  /// <summary>
  /// When set, UpdateBgColor makes the page sprite clear and hides the border instead of drawing
  /// the background.
  /// </summary>
  public bool IsTransBgForExport;

  public DepthControlRoot DepthRoot => _depthRoot;

  public Transform SlotContainer => _slotContainer.transform;

  public int PageHeight => _page.height;

  [FormerlySerializedAs("m_GameObject_SnapInGuide"),SerializeField]
  private GameObject _snapInGuide;
  [FormerlySerializedAs("m_SnapInGuideLeft"),SerializeField]
  private UISprite _snapInGuideLeft;
  [FormerlySerializedAs("m_SnapInGuideRight"),SerializeField]
  private UISprite _snapInGuideRight;
  [FormerlySerializedAs("m_SnapInGuideBottom"),SerializeField]
  private UISprite _snapInGuideBottom;
  [FormerlySerializedAs("m_SnapInGuideTop"),SerializeField]
  private UISprite _snapInGuideTop;
  [FormerlySerializedAs("m_SnapInGuideCenterHorizontal"),SerializeField]
  private UISprite _snapInGuideCenterHorizontal;
  [FormerlySerializedAs("m_SnapInGuideCenterVertical"),SerializeField]
  private UISprite _snapInGuideCenterVertical;

  /// <summary>
  /// Rectangles in slot-container space that a dragged widget can snap to, rebuilt each time
  /// DraggingComponents is assigned.
  /// </summary>
  private List<UnityEngine.Rect> _draggingSnappableRectList = new List<UnityEngine.Rect>();
  private Bounds _draggingStartBounds;
  /// <summary>
  /// Together with the start bounds, the basis for each frame's position: the mouse delta since the
  /// drag began is added to these bounds.
  /// </summary>
  private Vector3 _draggingStartMousePosition;

  private UIWidget _draggingComponents;
  /// <summary>
  /// When true, GenerateSlots hands the flag to each slot item and fills its contents right away.
  /// </summary>
  private bool m_isForRendering = false;

  /// <summary>
  /// Assigning a widget starts a drag session and assigning null ends it; Update calls
  /// UpdateSnapInGuide while this is non-null.
  /// </summary>
  public UIWidget DraggingComponents
  {
    get => _draggingComponents;
    set
    {
      _draggingComponents = value;
      if (_draggingComponents != null)
      {
        // Bounds and mouse position are both taken in slot-container local space, so
        // UpdateSnapInGuide can subtract them directly.
        _draggingStartBounds = _draggingComponents.CalculateBounds(_slotContainer.transform);
        _draggingStartMousePosition = _slotContainer.transform.worldToLocalMatrix.MultiplyPoint3x4(UICamera.mainCamera.ScreenToWorldPoint(Input.mousePosition));

        _draggingSnappableRectList.Clear();
        var slotItemList = _slotContainer.GetComponentsInChildren<Ins_PageDesign_SlotItem>();
        foreach (var item in slotItemList)
        {
          var slotWiget = item.GetComponent<UIWidget>();
          // In call-out mode only the slot whose meta is the selected one becomes a snap target.
          if (Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.CallOut
              && item.GetComponent<Ins_PageDesign_SlotItem>().SlotMeta != Ins_PageDesign_PageView.Current.SelectingSlotMeta) continue;

          var itemBounds = slotWiget.CalculateBounds(_slotContainer.transform);
          // Each target is inset 8 units on every side; a slot with min (100, 50) and size 200x120
          // gives Rect(108, 58, 184, 104).
          _draggingSnappableRectList.Add(new UnityEngine.Rect(itemBounds.min.x + 8f, itemBounds.min.y + 8f, slotWiget.width - 16, slotWiget.height - 16));
        }

        // The inset container rectangle is added only when the page gave at least two slot
        // targets.
        if (_draggingSnappableRectList.Count > 1)
        {
          _draggingSnappableRectList.Add(new UnityEngine.Rect(8f, 8f, _slotContainer.localSize.x - 16f, _slotContainer.localSize.y - 16f));
        }
      }

      if (_snapInGuide != null)
      {
        // The guide root is visible only while a drag is in progress; Start hides it at first.
        _snapInGuide.gameObject.SetActive(value != null);
      }
    }
  }

  public bool IsForRendering
  {
    get => m_isForRendering;
    set => m_isForRendering = value;
  }

  public Vector2 PageSize => _pageSize;
  public Vector4 PageMargins { get => _pageMargins; set => _pageMargins = value; }
  /// <summary>
  /// Page width less left and right margins, cast to int; 800 wide with z = 40 and w = 40 gives
  /// 720.
  /// </summary>
  public int PageCanvasWidth => (int)(_pageSize.x - (_pageMargins.z + _pageMargins.w));
  public int PageCanvasHeight => (int)(_pageSize.y - (_pageMargins.x + _pageMargins.y));

  /// <summary>
  /// Setting the same meta returns early, so handlers are never subscribed twice. The old meta is
  /// unsubscribed before the new one is subscribed, and the next Update rebuilds the whole page.
  /// </summary>
  public Ins_PageDesign_PageItemMeta ItemMeta
  {
    get => _meta;
    set
    {
      if (_meta == value)
        return;
      RemoveEventHander();
      _meta = value;
      AddEventHandler();

      IsNeedUpdateAll = true;
    }
  }

  /// <summary>
  /// Backed by m_IsNeedUpdateAll, which starts true.
  /// </summary>
  public bool IsNeedUpdateAll { get => m_IsNeedUpdateAll; set => m_IsNeedUpdateAll  = value; }
  public bool IsNeedUpdateBg { get; set; }
  public bool IsNeedUpdateLock { get; set; }
  public bool IsNeedUpdateSelectionState { get; set; }

  private void AddEventHandler()
  {
    if(_meta == null)
      return;
    _meta.onLayoutChanged += HandleLayoutChanged;
    // A slot size change uses the layout handler, so it also triggers a full rebuild rather than a
    // lighter update.
    _meta.onSlotSizeChanged += HandleLayoutChanged;
    _meta.onBgChanged += HandleChangedBackground;
    _meta.onLockChanged += HandleChangedLock;
    _meta.onSelectionStateChanged += HandleChangedSelectionState;
  }
  /// <summary>
  /// Mirror of AddEventHandler; it must remove exactly the handlers that method added.
  /// </summary>
  private void RemoveEventHander()
  {
    if (_meta == null)
      return;
    _meta.onLayoutChanged    -= HandleLayoutChanged;
    _meta.onSlotSizeChanged  -= HandleLayoutChanged;
    _meta.onSelectionStateChanged -= HandleChangedSelectionState;
    _meta.onBgChanged        -= HandleChangedBackground;
    _meta.onLockChanged      -= HandleChangedLock;
  }
  private void HandleLayoutChanged()
  {
    IsNeedUpdateAll = true;
  }
  private void HandleChangedBackground()
  {
    IsNeedUpdateBg = true;
  }

  private void HandleChangedLock()
  {
    IsNeedUpdateLock = true;
  }
  private void HandleChangedSelectionState()
  {
    IsNeedUpdateSelectionState = true;
  }

  /// <summary>
  /// GetComponents must run here before UpdatePageStackedEffects is used, because that method
  /// indexes the list it fills.
  /// </summary>
  public void Start()
  {
    GetComponents();
    _isStarted = true;

    if (_snapInGuide != null)
    {
      _snapInGuide.gameObject.SetActive(false);
    }
  }

  /// <summary>
  /// Unsubscribing keeps the meta from invoking handlers on a destroyed component.
  /// </summary>
  private void OnDestroy()
  {
    RemoveEventHander();
  }

  /// <summary>
  /// Order matters: a full update runs UpdateBgColor, UpdateBgImage, UpdateLock and
  /// UpdateSelection, each of which clears its own flag. The later checks in the same frame are
  /// therefore skipped after a full rebuild.
  /// </summary>
  void Update()
  {
    if (!_isStarted || ItemMeta == null)
      return;

    if (!ItemMeta.IsValid)
      return;

    if (DraggingComponents != null)
    {
      UpdateSnapInGuide();
    }

    if (IsNeedUpdateAll)
    {
      UpdateAll();
    }

    // The background branch clears IsNeedUpdateBg itself; UpdateResizeBars clears no flag.
    if (IsNeedUpdateBg)
    {
      
      UpdateBgColor();
      UpdateBgImage();
      //while updating Background, the resize bar also update
      UpdateResizeBars();
    }

    if(IsNeedUpdateLock)
      UpdateLock();

    if (IsNeedUpdateSelectionState)
      UpdateSelection();
  }

  /// <summary>
  /// With zero or one selected card both stacked layers are hidden. With two cards, the first layer
  /// takes card 1's background color. With three or more, the second layer also takes card 2's. A
  /// page without a background color gives Color.clear. The list is only read, never reassigned.
  /// </summary>
  public void UpdatePageStackedEffects(ref List<Ins_PageDesign_PageCardItemMeta> selectedPageCardItemMetas)
  {
    if (selectedPageCardItemMetas.Count <= 1)
    {
      _pageStackedEffects[0].gameObject.SetActive(false);
      _pageStackedEffects[1].gameObject.SetActive(false);
      return;
    }

    if (selectedPageCardItemMetas.Count == 2)
    {
      _pageStackedEffects[0].gameObject.SetActive(true);
      _pageStackedEffects[0].color = selectedPageCardItemMetas[1].PageItemMeta.PageData.IsPageUseBgColor ?
          selectedPageCardItemMetas[1].PageItemMeta.PageData.PageBgColor : Color.clear;
      _pageStackedEffects[1].gameObject.SetActive(false);
      return;
    }

    _pageStackedEffects[0].gameObject.SetActive(true);
    _pageStackedEffects[0].color = selectedPageCardItemMetas[1].PageItemMeta.PageData.IsPageUseBgColor ?
        selectedPageCardItemMetas[1].PageItemMeta.PageData.PageBgColor : Color.clear;
    _pageStackedEffects[1].gameObject.SetActive(true);
    _pageStackedEffects[1].color = selectedPageCardItemMetas[2].PageItemMeta.PageData.IsPageUseBgColor ?
        selectedPageCardItemMetas[2].PageItemMeta.PageData.PageBgColor : Color.clear;
  }

  /// <summary>
  /// Only assigned effect sprites are registered and hidden, so the list holds zero, one or two
  /// entries.
  /// </summary>
  private void GetComponents()
  {
    if (_stackedEffect1 != null)
    {
      _pageStackedEffects.Add(_stackedEffect1);
      _stackedEffect1.gameObject.SetActive(false);
    }
      
    if (_stackedEffect2 != null)
    {
      _pageStackedEffects.Add(_stackedEffect2);
      _stackedEffect2.gameObject.SetActive(false);
    }
  }

  /// <summary>
  /// Clicking the page itself clears the page view's selection by selecting nothing with type None.
  /// </summary>
  void OnClick()
  {
    Ins_PageDesign_PageView.Current.SetSelectedComponent(null, Ins_PageDesign_PageView.SelectingComponentT.None, null);
  }

  /// <summary>
  /// Both containers are placed from the page centre out to the left and bottom margins. For an
  /// 800x600 page with margins (30, 20, 40, 40) the origin is (-360, -280) and the size 720x550.
  /// The collider takes the full page size, and a full rebuild is requested.
  /// </summary>
  public void AdjustPageSize(Vector2 pageSize, Vector4 pageMargins)
  {
    _pageSize                    = pageSize;
    _pageMargins                 = pageMargins;
    _uiWidget.width              = (int)_pageSize.x;
    _uiWidget.height             = (int)_pageSize.y;
    _slotContainer.SetRect(-PageSize.x / 2 + _pageMargins.z, -PageSize.y / 2 + _pageMargins.y, PageCanvasWidth,  PageCanvasHeight);
    _resizeBarContainer.SetRect(-PageSize.x / 2 + _pageMargins.z, -PageSize.y / 2 + _pageMargins.y, PageCanvasWidth, PageCanvasHeight);

    if (_collider != null)
      _collider.size = _pageSize;

    IsNeedUpdateAll = true;
  }

  /// <summary>
  /// Only stores the scale and reapplies the container rectangles, which do not depend on it. The
  /// scaled border, spacing and separators show up on the next UpdateAll or background update.
  /// </summary>
  public void SetComponentScale(int scale)
  {
    if (_componentScale == scale)
      return;
    _componentScale = scale;
    _slotContainer.SetRect(-PageSize.x / 2 + _pageMargins.z, -PageSize.y / 2 + _pageMargins.y, PageCanvasWidth, PageCanvasHeight);
    _resizeBarContainer.SetRect(-PageSize.x / 2 + _pageMargins.z, -PageSize.y / 2 + _pageMargins.y, PageCanvasWidth, PageCanvasHeight);
  }

  /// <summary>
  /// Scales the page widget uniformly in x and y with z set to 0.
  /// </summary>
  public void Resize(float ratio)
  {
    _uiWidget.transform.localScale = new Vector3(ratio, ratio, 0f);
    SetComponentScale(_componentScale);
  }

  /// <summary>
  /// Writes the number into the meta as well as the label; ItemMeta must be set.
  /// </summary>
  public void PageNumber(int value)
  {
    ItemMeta.PageNum = value;
    if (_pageNumber != null)
      _pageNumber.text = value.ToString();
  }

  /// <summary>
  /// Draws background fill and border through the rounded-rect texture. With no border, or a
  /// thickness of 0 or less, it draws with zero thickness and radius and the flag off. Otherwise
  /// thickness and radius are multiplied by the component scale, so thickness 2 at scale 2 draws 4.
  /// The rect is hidden when neither background color nor border is used.
  /// </summary>
  public void UpdateBgColor()
  {
    IsNeedUpdateBg = false;

    if (_roundedRect_Border != null)
    {
      var w = _uiWidget.width;
      var h = _uiWidget.height;

      if (IsTransBgForExport)
      {
        _page.color = Color.clear;
        _roundedRect_Border.gameObject.SetActive(false);
      }
      else
      {
        _page.color = Color.white;

        if (!ItemMeta.PageData.IsPageUseBorder || ItemMeta.PageData.PageBorderThickness <= 0)
          _roundedRect_Border.UpdateTexture(w, h,
            ItemMeta.PageData.IsPageUseBgColor ? ItemMeta.PageData.PageBgColor : Color.clear,
            0,
            ItemMeta.PageData.IsPageUseBorder ? ItemMeta.PageData.PageBorderColor : Color.clear,
            0,
            false, 0);
        else
          _roundedRect_Border.UpdateTexture(w, h,
            ItemMeta.PageData.IsPageUseBgColor ? ItemMeta.PageData.PageBgColor : Color.clear,
            ItemMeta.PageData.PageBorderThickness * _componentScale,
            ItemMeta.PageData.IsPageUseBorder ? ItemMeta.PageData.PageBorderColor : Color.clear,
            ItemMeta.PageData.PageBorderRadius * _componentScale,
            true, 0);

        if (!ItemMeta.PageData.IsPageUseBgColor && !ItemMeta.PageData.IsPageUseBorder)
        {
          _roundedRect_Border.gameObject.SetActive(false);
        }
        else
        {
          _roundedRect_Border.gameObject.SetActive(true);
        }
      }
    }
  }

  /// <summary>
  /// Decodes the stored image bytes into a new texture on every call and destroys the previous
  /// texture first. Any exception, including an unknown display type, leaves mainTexture null.
  /// </summary>
  public void UpdateBgImage()
  {
    IsNeedUpdateBg = false;

    if (_backgroundTexture == null)
    {
      return;
    }

    if (ItemMeta.PageData.PageBgImageData == null)
    {
      _backgroundTexture.mainTexture = null;
      _backgroundTexture.gameObject.SetActive(false);
      return;
    }

    try
    {
      // The widget starts at full page size with no offset; each display type then scales it
      // through the transform.
      _backgroundTexture.width = (int)_pageSize.x;
      _backgroundTexture.height = (int)_pageSize.y;
      _backgroundTexture.transform.localPosition = Vector3.zero;

      var bytes = ItemMeta.PageData.PageBgImageData;
      Texture2D tex = new Texture2D(1, 1);
      tex.LoadImage(bytes);

      if (_backgroundTexture.mainTexture != null)
        UnityEngine.Object.DestroyImmediate(_backgroundTexture.mainTexture, true);
      _backgroundTexture.mainTexture = tex;

      float scalex, scaley, x, y, scale;

      switch (ItemMeta.PageData.PageBgImageDisplayType)
      {
        // Fill stretches the short side past the page. For an 800x600 page and a 400x800 image, y
        // scale is 800/600 × 800/400 ≈ 2.67 with x at 1.
        case Ins_ImageDisplayT.Fill:
          _backgroundTexture.type = UIBasicSprite.Type.Sliced;
          if (tex.width < tex.height)
          {
            scaley = (float)_pageSize.x / _pageSize.y * ((float)tex.height / tex.width);
            _backgroundTexture.transform.localScale = new Vector3(1, scaley, 1f);
          }
          else
          {
            scalex = (float)_pageSize.y / _pageSize.x * ((float)tex.width / tex.height);
            _backgroundTexture.transform.localScale = new Vector3(scalex, 1, 1);
          }
          break;
        // Fit shrinks the long side inside the page. For an 800x600 page and an 800x400 image, y
        // scale is 800/600 × 400/800 ≈ 0.67.
        case Ins_ImageDisplayT.Fit:
          _backgroundTexture.type = UIBasicSprite.Type.Sliced;
          if (tex.width > tex.height)
          {
            scaley = (float)_pageSize.x / _pageSize.y * ((float)tex.height / tex.width);
            _backgroundTexture.transform.localScale = new Vector3(1, scaley, 1f);
          }
          else
          {
            scalex = (float)_pageSize.y / _pageSize.x * ((float)tex.width / tex.height);
            _backgroundTexture.transform.localScale = new Vector3(scalex, 1, 1);
          }
          break;
        case Ins_ImageDisplayT.Stretch:
          _backgroundTexture.type = UIBasicSprite.Type.Sliced;
          _backgroundTexture.transform.localScale = Vector3.one;
          break;
        // Center sizes the widget to the image's pixel size times PageBgImageScale, measured
        // against the page-sized widget.
        case Ins_ImageDisplayT.Center:
          _backgroundTexture.type = UIBasicSprite.Type.Sliced;
          scalex = tex.width / _pageSize.x;
          scaley = tex.height / _pageSize.y;
          scale = ItemMeta.PageData.PageBgImageScale;
          _backgroundTexture.transform.localScale = new Vector3(scalex * scale, scaley * scale, 1);
          break;
        // Tile counts how many scaled tiles cover the page, rounds that up, and raises an even
        // count to the next odd one. The widget width is the texture width times the count. For a
        // 300-pixel tile on an 800-wide page at scale 1: ceil(2.67) = 3, giving 900. For 600 wide,
        // 2 becomes 3.
        case Ins_ImageDisplayT.Tile:
          _backgroundTexture.type = UIBasicSprite.Type.Tiled;
          scale = ItemMeta.PageData.PageBgImageScale;
          _backgroundTexture.transform.localScale = new Vector3(scale * _componentScale, scale * _componentScale, 1);

          var stackingW = 1f;
          var stackingH = 1f;
          var scaledWidth = tex.width * scale;
          var scaledHeight = tex.height * scale;

          // This divides the full page size by the component scale, not the margin-reduced
          // PageCanvasWidth.
          var pageCanvasWidth = _pageSize.x / _componentScale;
          var pageCanvasHeight = _pageSize.y / _componentScale;
          
          if (scaledWidth < pageCanvasWidth)
          {
            stackingW = Mathf.CeilToInt(pageCanvasWidth / scaledWidth);

            if (stackingW % 2 == 0)
              ++stackingW;
          }
          if (scaledHeight < pageCanvasHeight)
          {
            stackingH = Mathf.CeilToInt(pageCanvasHeight / scaledHeight);

            if (stackingH % 2 == 0)
              ++stackingH;
          }

          // Dividing by scale gives the width in texture pixels; the transform scale from above
          // turns it back into page units.
          _backgroundTexture.width = Mathf.CeilToInt(scaledWidth * stackingW / scale);
          _backgroundTexture.height = Mathf.CeilToInt(scaledHeight * stackingH / scale);
          
          break;
        default:
          throw new ArgumentOutOfRangeException();
      }
      _backgroundTexture.gameObject.SetActive(true);
    }
    catch
    {
      _backgroundTexture.mainTexture = null;
    }
  }

  /// <summary>
  /// Shows exactly one of the locked and unlocked buttons for each button that is assigned.
  /// </summary>
  public void UpdateLock()
  {
    IsNeedUpdateLock = false;

    // locker
    if (_locked != null)
    {
      _locked.gameObject.SetActive(ItemMeta.PageData.IsLocked);
    }

    if (_unlocked != null)
    {
      _unlocked.gameObject.SetActive(!ItemMeta.PageData.IsLocked);
    }
  }

  /// <summary>
  /// Runs UpdateAll and discards the result, so before Start nothing is drawn.
  /// </summary>
  public void ForceToDraw()
  {
    UpdateAll();
  }

  /// <summary>
  /// Returns false and leaves the flag set before Start. Slots are rebuilt first, then selection,
  /// background color, image and lock. IsNeedUpdateAll is cleared only after all of them.
  /// </summary>
  public bool UpdateAll()
  {
    if (!_isStarted)
      return false;

    GenerateSlots();
    UpdateSelection();
    UpdateBgColor();
    UpdateBgImage();
    UpdateLock();

    IsNeedUpdateAll = false;
    return true;
  }

  private void UpdateSelection()
  {
    IsNeedUpdateSelectionState = false;
  }

  /// <summary>
  /// Destroys every child of both containers, then creates one slot item per slot meta and one
  /// resize bar per bar entry.
  /// </summary>
  private void GenerateSlots()
  {
    // clear old slot, resizebars

    NGUITools.DestroyChildren(_slotContainer.transform);
    NGUITools.DestroyChildren(_resizeBarContainer.transform);

    // re-generate slots

    Rect rect;
    // Half the slot spacing, converted from millimetres to pixels and scaled; each bar-bounded
    // edge is inset by it so two neighbouring slots share the full spacing.
    var ppc = Ins_StyleHelper.LengthUnit.ConvertUnits(ItemMeta.PageData.PageSlotSpacingInMili, Ins_StyleHelper.LengthUnitT.Millimeters, Ins_StyleHelper.LengthUnitT.Pixels) * _componentScale / 2;
    for (var i = 0; i < ItemMeta.SlotMetaList.Count; i++)
    {
      var meta = ItemMeta.SlotMetaList[i];
      // Back-link so each slot meta can reach the page meta that owns it.
      meta.ParentPageMeta       = ItemMeta;
      var sd                    = meta.SlotData;
      var item                  = _slotItemPrefabFactory.Create(_slotItemPrefab.gameObject);
      var itemObj               = item.gameObject;
      var trn                   = itemObj.transform;
      trn.SetParent(_slotContainer.transform);
      trn.localScale            = Vector3.one;
      itemObj.SetActive(true);
      rect                      = new Rect();
      // Index -1 means the edge lies on the canvas border; otherwise it is the bar's 0–1 offset
      // times the canvas size. A left bar at 0.5 on a 720 canvas with ppc.x = 5 gives xMin 365,
      // while the neighbour's xMax is 355.
      rect.xMin                 = sd.RefResizebarIndex_Left   == -1    ? 0.0f               : ItemMeta.PageData.ResizebarList[sd.RefResizebarIndex_Left].offset   * PageCanvasWidth  + ppc.x;
      rect.xMax                 = sd.RefResizebarIndex_Right  == -1   ? PageCanvasWidth    : ItemMeta.PageData.ResizebarList[sd.RefResizebarIndex_Right].offset  * PageCanvasWidth  - ppc.x;
      rect.yMin                 = sd.RefResizebarIndex_Bottom == -1   ? 0.0f               : ItemMeta.PageData.ResizebarList[sd.RefResizebarIndex_Bottom].offset * PageCanvasHeight + ppc.y;
      rect.yMax                 = sd.RefResizebarIndex_Top    == -1    ? PageCanvasHeight   : ItemMeta.PageData.ResizebarList[sd.RefResizebarIndex_Top].offset    * PageCanvasHeight - ppc.y;
      itemObj.GetComponent<UIWidget>().SetRect(rect.x, rect.y, rect.width, rect.height);
      item.ComponentScale       = _componentScale;
      item.SlotMeta             = meta;
      item.ParentPageItem       = this;
      item.IsForRendering       = IsForRendering;

      if (IsForRendering)
      {
        item.UpdateContents();
      }
    }

    // The running index equals the position in ResizebarList; it becomes the bar's name and Index,
    // which the drag-end handler and UpdateResizeBars use to find its data.
    var i0 = 0;
    foreach (var rbData in ItemMeta.PageData.ResizebarList)
    {
      if (rbData.isVertical)
      {
        var x  = rbData.offset;
        // A vertical bar spans from the offset of bar refIndex1 (or 0) to that of bar refIndex2
        // (or 1), so bars nest between other bars.
        var y0 = rbData.refIndex1 < 0 ? 0.0f : ItemMeta.PageData.ResizebarList[rbData.refIndex1].offset;
        var y1 = rbData.refIndex2 < 0 ? 1.0f : ItemMeta.PageData.ResizebarList[rbData.refIndex2].offset;
        // Bars are created 4 units thick; UpdateResizeBars then resets them to the real thickness
        // and padding.
        AddResizeBar(true, (int)(x * PageCanvasWidth), (int)(y0 * PageCanvasHeight), 4, (int)((y1 - y0) * PageCanvasHeight), i0++);
      }
      else
      {
        var y  = rbData.offset;
        var x0 = rbData.refIndex1 < 0 ? 0.0f : ItemMeta.PageData.ResizebarList[rbData.refIndex1].offset;
        var x1 = rbData.refIndex2 < 0 ? 1.0f : ItemMeta.PageData.ResizebarList[rbData.refIndex2].offset;
        AddResizeBar(false, (int)(x0 * PageCanvasWidth), (int)(y * PageCanvasHeight), (int)((x1 - x0) * PageCanvasWidth), 4, i0++);
      }
    }

    // Re-lays the new slots without notifying their metas, then styles the bars.
    UpdateContents(true);
    UpdateResizeBars();
  }

  /// <summary>
  /// Creates one draggable bar under the bar container, drawn at depth 20000, with its sprites at
  /// 20001 so it sits above slot widgets.
  /// </summary>
  private void AddResizeBar(bool isVertical, int x, int y, int width, int height, int resizeBarIndex)
  {
    var resizebar = Instantiate(_resizeBarPrefab);
    var trn       = resizebar.transform;
    trn.SetParent(_resizeBarContainer.transform);
    trn.localScale  = Vector3.one;
    var wid         = trn.GetComponent<UIWidget>();
    if (isVertical)
      wid.SetRect(x - width / 2, y, width, height);
    else
      wid.SetRect(x, y, width, height - width / 2);
    wid.depth = 20000;
    trn.GetComponent<Resizebar>().m_GameObject_HorizontalSprite.GetComponent<UIWidget>().depth = 20001;
    trn.GetComponent<Resizebar>().m_GameObject_VerticalSprite.GetComponent<UIWidget>().depth = 20001;
    // Vertical bars can move only along x and horizontal bars only along y.
    trn.GetComponent<UIDragObject>().dragMovement = new Vector3(isVertical ? 1 : 0, isVertical ? 0 : 1, 0f);
    resizebar.name = resizeBarIndex.ToString();
    trn.GetComponent<Resizebar>().isResizeTopBottom = isVertical;
    trn.GetComponent<Resizebar>().Index = resizeBarIndex;
    trn.GetComponent<Resizebar>().UpdateStyle(ItemMeta.PageData.IsPageUseLineSeparator_Columns, ItemMeta.PageData.IsPageUseLineSeparator_Rows, ItemMeta.PageData.PageLineSeparatorColor, ItemMeta.PageData.PageLineSeparatorThickness*_componentScale);

    var uievent = trn.GetComponent<UIEventListener>();
    uievent.onDragStart += (GameObject obj) =>
    {
      obj.GetComponent<Resizebar>().SetColor(true);
    };

    // On drop, the bar's local position divided by the canvas size gives a 0–1 offset, which is
    // sent to the wrapper for this bar index. The closure captures resizeBarIndex, so it always
    // refers to this bar.
    uievent.onDragEnd += (GameObject obj) =>
    {
      if (ItemMeta.PageData.ResizebarList[resizeBarIndex].isVertical)
      {
        _belleMexWrapper.Ins_PageDesign_PageItem_ResizeSlots(ItemMeta.PageData, resizeBarIndex, obj.transform.localPosition.x / PageCanvasWidth, true);
      }
      else
      {
        _belleMexWrapper.Ins_PageDesign_PageItem_ResizeSlots(ItemMeta.PageData, resizeBarIndex, obj.transform.localPosition.y / PageCanvasHeight, true);
      }
      obj.GetComponent<Resizebar>().SetColor(false);
    };
  }

  /// <summary>
  /// Re-lays every existing bar from its data. A nonzero separator thickness is raised to at least
  /// 2 and zero stays zero, then both are multiplied by the component scale. Each bar is shortened
  /// by 8×scale at both ends. A full-height vertical bar on a 550 canvas at scale 1 starts at 8 and
  /// is 534 tall.
  /// </summary>
  private void UpdateResizeBars()
  {
    int thickness = ItemMeta.PageData.PageLineSeparatorThickness;
    if (thickness != 0)
      thickness = Mathf.Max(thickness, 2);
    thickness *= _componentScale;
    float padSize = 8 * _componentScale;
    for (int i = 0; i < _resizeBarContainer.transform.childCount; ++i)
    {
      Resizebar resizebarScript = _resizeBarContainer.transform.GetChild(i).GetComponent<Resizebar>();
      UIWidget wid = resizebarScript.GetComponent<UIWidget>();
      // Looks up data by the Index set in AddResizeBar, so every child of the bar container must
      // have been created there.
      var rbData = ItemMeta.PageData.ResizebarList[resizebarScript.Index];
      if (rbData.isVertical)
      {
        var x = rbData.offset;
        var y0 = rbData.refIndex1 < 0 ? 0.0f : ItemMeta.PageData.ResizebarList[rbData.refIndex1].offset;
        var y1 = rbData.refIndex2 < 0 ? 1.0f : ItemMeta.PageData.ResizebarList[rbData.refIndex2].offset;
        // Subtracting half the thickness (integer division) centres the bar on its offset line.
        wid.SetRect((int)(x * PageCanvasWidth) - thickness / 2, (int)(y0 * PageCanvasHeight) + padSize, thickness, (int)((y1 - y0) * PageCanvasHeight) - padSize * 2);
      }
      else
      {
        var y = rbData.offset;
        var x0 = rbData.refIndex1 < 0 ? 0.0f : ItemMeta.PageData.ResizebarList[rbData.refIndex1].offset;
        var x1 = rbData.refIndex2 < 0 ? 1.0f : ItemMeta.PageData.ResizebarList[rbData.refIndex2].offset;
        wid.SetRect((int)(x0 * PageCanvasWidth) + padSize, (int)(y * PageCanvasHeight) - thickness/2, (int)((x1 - x0) * PageCanvasWidth) - padSize * 2, thickness);
      }
      resizebarScript.UpdateStyle(ItemMeta.PageData.IsPageUseLineSeparator_Columns, ItemMeta.PageData.IsPageUseLineSeparator_Rows, ItemMeta.PageData.PageLineSeparatorColor, thickness);
      wid.UpdateAnchors();
    }
  }

  /// <summary>
  /// Same rectangle rules as GenerateSlots, applied to the slot items already in the container.
  /// Children without a slot item are skipped. Unless called for initialization, each slot meta is
  /// notified after its rect changes.
  /// </summary>
  private void UpdateContents(bool isInitialize = false)
  {
    Rect rect;
    var ppc = Ins_StyleHelper.LengthUnit.ConvertUnits(ItemMeta.PageData.PageSlotSpacingInMili, Ins_StyleHelper.LengthUnitT.Millimeters, Ins_StyleHelper.LengthUnitT.Pixels) * _componentScale / 2;
    for (var i = 0; i < _slotContainer.transform.childCount; ++i)
    {
      var wid = _slotContainer.transform.GetChild(i).GetComponent<UIWidget>();
      var childItem = wid.GetComponent<Ins_PageDesign_SlotItem>();
      if (childItem == null) //=> child is not a slot item(sample text-box)
        continue;

      var meta = childItem.SlotMeta;
      var sd = meta.SlotData;

      rect = new Rect();
      
      if (sd.RefResizebarIndex_Left == -1)
        rect.xMin = 0.0f;
      else
        rect.xMin = ItemMeta.PageData.ResizebarList[sd.RefResizebarIndex_Left].offset * PageCanvasWidth + ppc.x;

      if (sd.RefResizebarIndex_Right == -1)
        rect.xMax = PageCanvasWidth;
      else
        rect.xMax = ItemMeta.PageData.ResizebarList[sd.RefResizebarIndex_Right].offset * PageCanvasWidth - ppc.x;

      if (sd.RefResizebarIndex_Bottom == -1)
        rect.yMin = 0.0f;
      else
        rect.yMin = ItemMeta.PageData.ResizebarList[sd.RefResizebarIndex_Bottom].offset * PageCanvasHeight + ppc.y;

      if (sd.RefResizebarIndex_Top == -1)
        rect.yMax = PageCanvasHeight;
      else
        rect.yMax = ItemMeta.PageData.ResizebarList[sd.RefResizebarIndex_Top].offset * PageCanvasHeight - ppc.y;
      
      wid.SetRect(rect.x, rect.y, rect.width, rect.height);

      if (!isInitialize)
        meta.NotifyChanged();
    }
  }

  /// <summary>
  /// Holding Command, Shift or Ctrl disables snapping and snap guides during a drag.
  /// </summary>
  private bool IsCombinationKeyPressed()
  {
    return Ins_KeyboardShortCutManager.IsCommand || Ins_KeyboardShortCutManager.IsShift || Ins_KeyboardShortCutManager.IsCtrl;
  }

  /// <summary>
  /// Runs each frame during a drag. Every guide is hidden first, and the current bounds are the
  /// start bounds moved by the mouse delta in container space. The method then snaps, keeps the
  /// widget on the page, positions it, and shows guides for edges that now line up.
  /// </summary>
  private void UpdateSnapInGuide()
  {
    _snapInGuideLeft.gameObject.SetActive(false);
    _snapInGuideRight.gameObject.SetActive(false);
    _snapInGuideBottom.gameObject.SetActive(false);
    _snapInGuideTop.gameObject.SetActive(false);
    _snapInGuideCenterHorizontal.gameObject.SetActive(false);
    _snapInGuideCenterVertical.gameObject.SetActive(false);

    var matrix = _slotContainer.transform.worldToLocalMatrix;

    var mousePos = matrix.MultiplyPoint3x4(UICamera.mainCamera.ScreenToWorldPoint(Input.mousePosition));

    var movingOffset = mousePos - _draggingStartMousePosition;
    var currentbounds = new Bounds(_draggingStartBounds.center + movingOffset, _draggingStartBounds.size);
    var snappedBounds = new Bounds(currentbounds.center, currentbounds.size);

    if (!IsCombinationKeyPressed())// when no combination of key will be snapping on. ( Illustrator )
    {
      // find arround snap
      float SNAP_DISTANCE = 20f;

      // Starting at the snap distance means an axis snaps only when some target is strictly closer
      // than 20 units.
      var minDistX = SNAP_DISTANCE;
      var minDistY = SNAP_DISTANCE;

      // For each target, matching min edges, matching max edges and centres are compared per axis,
      // and the signed distance with the smallest magnitude wins. A dragged min.x of 103 against a
      // target xMin of 108 gives +5.
      foreach (var target in _draggingSnappableRectList)
      {
        // corner points
        var dist0 = target.xMin - currentbounds.min.x;
        var dist1 = target.xMax - currentbounds.max.x;
        var dist2 = target.yMin - currentbounds.min.y;
        var dist3 = target.yMax - currentbounds.max.y;

        if (Mathf.Abs(dist0) < Mathf.Abs(minDistX))
        {
          minDistX = dist0;
        }

        if (Mathf.Abs(dist1) < Mathf.Abs(minDistX))
        {
          minDistX = dist1;
        }

        if (Mathf.Abs(dist2) < Mathf.Abs(minDistY))
        {
          minDistY = dist2;
        }

        if (Mathf.Abs(dist3) < Mathf.Abs(minDistY))
        {
          minDistY = dist3;
        }

        // center points
        var dist4 = target.center.x - currentbounds.center.x;
        var dist5 = target.center.y - currentbounds.center.y;

        if (Mathf.Abs(dist4) < Mathf.Abs(minDistX))
        {
          minDistX = dist4;
        }

        if (Mathf.Abs(dist5) < Mathf.Abs(minDistY))
        {
          minDistY = dist5;
        }
      }

      var offsetPosition = Vector3.zero;

      if (minDistX < SNAP_DISTANCE)
      {
        offsetPosition += new Vector3(minDistX, 0f, 0f);
      }

      if (minDistY < SNAP_DISTANCE)
      {
        offsetPosition += new Vector3(0f, minDistY, 0f);
      }

      snappedBounds.center += offsetPosition;
    }

    // Bound in the page
    var pageBounds = _page.CalculateBounds(_slotContainer.transform);

    // If the dragged bounds would leave the page, they are shifted so at least 8 units still
    // overlap it on that axis. A right edge at min.x + 3 moves right by 5.
    var BOUND_IN_PAGE = 8;

    if (snappedBounds.max.x <= pageBounds.min.x + BOUND_IN_PAGE)
    {
      snappedBounds.center += new Vector3(pageBounds.min.x + BOUND_IN_PAGE - snappedBounds.max.x, 0f, 0f);
    }
    else if (snappedBounds.min.x >= pageBounds.max.x - BOUND_IN_PAGE)
    {
      snappedBounds.center += new Vector3(pageBounds.max.x - BOUND_IN_PAGE - snappedBounds.min.x, 0f, 0f);
    }
    if (snappedBounds.max.y <= pageBounds.min.y + BOUND_IN_PAGE)
    {
      snappedBounds.center += new Vector3(0f, pageBounds.min.y + BOUND_IN_PAGE - snappedBounds.max.y, 0f);
    }
    else if (snappedBounds.min.y >= pageBounds.max.y - BOUND_IN_PAGE)
    {
      snappedBounds.center += new Vector3(0f, pageBounds.max.y - BOUND_IN_PAGE - snappedBounds.min.y, 0f);
    }

    // Apply snapping and Bound in the container
    var movingPos = snappedBounds.min + new Vector3(
      DraggingComponents.pivotOffset.x * snappedBounds.size.x,
      DraggingComponents.pivotOffset.y * snappedBounds.size.y);

    DraggingComponents.transform.localPosition = DraggingComponents.transform.parent.transform.worldToLocalMatrix.MultiplyPoint3x4(
      _slotContainer.transform.localToWorldMatrix.MultiplyPoint3x4(movingPos));

    if (!IsCombinationKeyPressed())// when no combination of key will be snapping on. ( Illustrator )
    {
      // Guides appear only for edges and centres that match a target within 0.001 after snapping.
      // Each guide is drawn at the target coordinate and spans the container length less 16.
      foreach (var target in _draggingSnappableRectList)
      {
        if (Vertex.FastApproximately(snappedBounds.min.x, target.xMin, 0.001f))
        {
          _snapInGuideLeft.transform.localPosition = new Vector3(target.xMin, _slotContainer.localSize.y / 2f, 0f);
          _snapInGuideLeft.height = _slotContainer.height - 16;
          _snapInGuideLeft.gameObject.SetActive(true);
        }

        if (Vertex.FastApproximately(snappedBounds.max.x, target.xMax, 0.001f))
        {
          _snapInGuideRight.transform.localPosition = new Vector3(target.xMax, _slotContainer.localSize.y / 2f, 0f);
          _snapInGuideRight.height = _slotContainer.height - 16;
          _snapInGuideRight.gameObject.SetActive(true);
        }

        if (Vertex.FastApproximately(snappedBounds.min.y, target.yMin, 0.001f))
        {
          _snapInGuideBottom.transform.localPosition = new Vector3(_slotContainer.localSize.x / 2f, target.yMin, 0f);
          _snapInGuideBottom.width = _slotContainer.width - 16;
          _snapInGuideBottom.gameObject.SetActive(true);
        }

        if (Vertex.FastApproximately(snappedBounds.max.y, target.yMax, 0.001f))
        {
          _snapInGuideTop.transform.localPosition = new Vector3(_slotContainer.localSize.x / 2f, target.yMax, 0f);
          _snapInGuideTop.width = _slotContainer.width - 16;
          _snapInGuideTop.gameObject.SetActive(true);
        }

        if (Vertex.FastApproximately(snappedBounds.center.x, target.center.x, 0.001f))
        {
          _snapInGuideCenterVertical.transform.localPosition = new Vector3(target.center.x, _slotContainer.localSize.y / 2f, 0f);
          _snapInGuideCenterVertical.height = _slotContainer.height - 16;
          _snapInGuideCenterVertical.gameObject.SetActive(true);
        }

        if (Vertex.FastApproximately(snappedBounds.center.y, target.center.y, 0.001f))
        {
          _snapInGuideCenterHorizontal.transform.localPosition = new Vector3(_slotContainer.localSize.x / 2f, target.center.y, 0f);
          _snapInGuideCenterHorizontal.width = _slotContainer.width - 16;
          _snapInGuideCenterHorizontal.gameObject.SetActive(true);
        }

      }
    }
  }

  /// <summary>
  /// Starts true so the first Update after Start does a full build even if no layout event has
  /// fired.
  /// </summary>
  private bool m_IsNeedUpdateAll = true;
}
