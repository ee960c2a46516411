/*
 * Controls the building palette panel's size and its collapsed or expanded state, anchoring its
 * UIWidget from Preferences.LayoutInfo. collapse and expand flip isCollapsed, choose either the
 * stored size or a size derived from the screen, and call init. init repositions the widget,
 * broadcasts UpdateAnchors to each child and raises onChangedPanelSize. Layout events only set a
 * flag, and init runs in the next Update; a tab activation after a screen-size change re-runs
 * OnLayoutChanged from LateUpdate. Tab 0 is insert mode and tab 1 is replace mode.
 */
using Script.PriviNex.Analytics;
using Zenject;

/// <summary>
/// BuildingPalettePanel에 대한 Controller class
/// </summary>
public class BuildingPalettePanel : UnityEngine.MonoBehaviour
{
    public delegate void VoidDelegate();

    /// <summary>
    /// Static, so subscribers hear size changes from any instance; raised from init and from
    /// HandleOnScreenSizeChanged.
    /// </summary>
    public static VoidDelegate onChangedPanelSize;
    public UnityEngine.Collider resizeBarCollider;
    public UnityEngine.Transform statusBarTrs;
    public SBTabControl TabControl;
    public UnityEngine.GameObject TabTitle;
    /// <summary>
    /// Set when a tab is activated after a screen-size change; LateUpdate consumes it by re-running
    /// OnLayoutChanged.
    /// </summary>
    private bool _isNeedToUpdateLayoutLately;
    /// <summary>
    /// Starts true, so the first expand takes effect and a collapse before any expand returns at
    /// once.
    /// </summary>
    private bool isCollapsed = true;
    private bool isScreenSizeChanged;
    /// <summary>
    /// Set at the end of Start, so OnEnable re-runs the layout only on a re-enable after Start has
    /// subscribed and read the sizes.
    /// </summary>
    private bool isStarted;

    public int LeftWidth => mLeftWidth;
    public bool IsCollapsed => isCollapsed;
    /// <summary>
    /// Selects the axis: the vertical layout sizes the panel by width through the right anchor, the
    /// horizontal one by height through the top anchor.
    /// </summary>
    public bool IsVertical = true;
    /// <summary>
    /// Panel extents in pixels. While collapsed they mirror LayoutInfo; while expanded they hold
    /// the size set by expand.
    /// </summary>
    private int mBottomHeight = 32;
    private int mLeftWidth = 2;

    private bool m_isNeedtoUpdateLayout;

    /// <summary>
    /// Restores the saved size from LayoutInfo. The resize bar is enabled only when the panel is
    /// not minimized, so a minimized panel cannot be dragged.
    /// </summary>
    public void collapse()
    {
        if (isCollapsed)
            return;

        isCollapsed = true;
        mBottomHeight = Preferences.Instance.LayoutInfo.BottomHeight;
        mLeftWidth = Preferences.Instance.LayoutInfo.LeftWidth;

        init();
        if (Preferences.Instance.LayoutInfo.IsBuildingPalettePanelMinimized)
        {
            resizeBarCollider.enabled = false;
        }
        else
        {
            resizeBarCollider.enabled = true;
        }

        // Focus leaves the search box on collapse and returns to it on expand.
        SearchBox.Current.setFocus(false);

        Preferences.Instance.LayoutInfo.NotifyBottomPanelExpandingStateChanged();
    }

    public void ShowInsertMode()
    {
        if (Preferences.Instance.LayoutInfo.IsBuildingPalettePanelMinimized)
        {
            expand();
        }
        TabControl.SetActiveTab(0);
    }

    public void ShowReplaceMode()
    {
        if (Preferences.Instance.LayoutInfo.IsBuildingPalettePanelMinimized)
        {
            expand();
        }
        TabControl.SetActiveTab(1);
    }

    public void SwitchBuildingPaletteMode()
    {
        if (TabControl.ActivedTabIndex == 0)
        {
            ShowReplaceMode();
        }
        else
        {
            ShowInsertMode();
        }
    }

    public void expand()
    {
        if (!isCollapsed)
            return;

        isCollapsed = false;
        // The expanded size is 70% of the screen height and all the width left of the right panel.
        // For example, height 1080 gives 756, and width 1920 with a right width of 320 gives 1600.
        // The resize bar stays off while expanded.
        mBottomHeight = (int)(UnityEngine.Screen.height * 0.7f);
        mLeftWidth = UnityEngine.Screen.width - Preferences.Instance.LayoutInfo.RightWidth;

        init();
        resizeBarCollider.enabled = false;

        Script.UI_Script.ActionPalette.ActionPaletteService.Instance.DestroyAllActionPalettes();

        SearchBox.Current.setFocus(true);

        Preferences.Instance.LayoutInfo.NotifyBottomPanelExpandingStateChanged();
    }

    /// <summary>
    /// Ignored while the panel is inactive, while UICamera filters events by tag, or while an
    /// overlay shadow panel is open.
    /// </summary>
    public void ExpandOrCollapse()
    {
        if (!isActiveAndEnabled)
            return;

        if (UICamera.filterEventNotifyByTag.Count > 0
            || OverlayShadowPanelRoot.Current.HasAtLeastOneOverlayShadowPanel == true)
            return;

        if (isCollapsed)
            expand();
        else
            collapse();
    }

    /// <summary>
    /// Decides by comparing the current height with the stored BottomHeight, not by isCollapsed.
    /// </summary>
    private void OnClick(UnityEngine.GameObject obj)
    {
        if (mBottomHeight == Preferences.Instance.LayoutInfo.BottomHeight)
        {
            expand();
        }
        else
        {
            collapse();
        }
    }

    /// <summary>
    /// Records only the resize bar state and the sizes; init applies the layout in the next Update.
    /// Sizes are copied from LayoutInfo only while collapsed, so an expanded panel keeps its
    /// screen-derived size.
    /// </summary>
    private void OnLayoutChanged()
    {
        // for Initialization
        if (!isActiveAndEnabled)
            return;

        if (Preferences.Instance.LayoutInfo.IsBuildingPalettePanelMinimized)
        {
            resizeBarCollider.enabled = false;
        }
        else if (isCollapsed == true)
        {
            resizeBarCollider.enabled = true;
        }

        if (isCollapsed)
        {
            mBottomHeight = Preferences.Instance.LayoutInfo.BottomHeight;
            mLeftWidth = Preferences.Instance.LayoutInfo.LeftWidth;
        }

        m_isNeedtoUpdateLayout = true;
    }

    public static BuildingPalettePanel Current;

    /// <summary>
    /// Current is replaced on every enable, so with several panels the one enabled last wins.
    /// </summary>
    private void OnEnable()
    {
        Current = this;
        UnityEngine.Debug.Log(this);

        if (isStarted)
        {
            OnLayoutChanged();
        }
    }

    /// <summary>
    /// Order matters: the drag limits are set first, then the events are subscribed, the sizes read
    /// and a layout requested, and isStarted is set last.
    /// </summary>
    private void Start()
    {
        HandleOnScreenSizeChanged();

        Preferences.Instance.LayoutInfo.onChangedBuildingPalettePanelSize += OnLayoutChanged;
        Preferences.Instance.LayoutInfo.onChangedRightPanelSize += OnLayoutChanged;
        Preferences.Instance.onScreenSizeChanged += HandleOnScreenSizeChanged;
        TabControl.onActived += (index) =>
        {
            if (isScreenSizeChanged == true)
            {
                _isNeedToUpdateLayoutLately = true;

            }
        };

        mBottomHeight = Preferences.Instance.LayoutInfo.BottomHeight;
        mLeftWidth = Preferences.Instance.LayoutInfo.LeftWidth;

        OnLayoutChanged();

        isStarted = true;
    }

    /// <summary>
    /// Caps the resize bar's drag range. Vertical width limit: min(screen width − right width −
    /// 100, 70% of screen width); for example, 1920 and 320 give min(1500, 1344) = 1344. Horizontal
    /// height limit: min(screen height − 100, 70% of screen height).
    /// </summary>
    void HandleOnScreenSizeChanged()
    {
        if (!isActiveAndEnabled)
            return;

        isScreenSizeChanged = true;

        if (IsVertical == true)
        {
            resizeBarCollider.GetComponent<UIDragResize>().maxWidth = (int)UnityEngine.Mathf.Min(UnityEngine.Screen.width - Preferences.Instance.LayoutInfo.RightWidth - 100,
                                                                                UnityEngine.Screen.width * 0.7f);
        }
        else
        {
            resizeBarCollider.GetComponent<UIDragResize>().maxHeight = (int)UnityEngine.Mathf.Min(UnityEngine.Screen.height - 100,
                                                                                UnityEngine.Screen.height * 0.7f);
        }

        onChangedPanelSize?.Invoke();
    }

    /// <summary>
    /// Removes the Preferences handlers that Start added; the TabControl lambda is not removed
    /// here.
    /// </summary>
    private void OnDestroy()
    {
        Preferences.Instance.LayoutInfo.onChangedBuildingPalettePanelSize -= OnLayoutChanged;
        Preferences.Instance.LayoutInfo.onChangedRightPanelSize -= OnLayoutChanged;
        Preferences.Instance.onScreenSizeChanged -= HandleOnScreenSizeChanged;
    }

    private void Update()
    {
        if (m_isNeedtoUpdateLayout)
        {
            m_isNeedtoUpdateLayout = false;
            init();
        }
    }

    private void LateUpdate()
    {
        if (_isNeedToUpdateLayoutLately == true)
        {
            _isNeedToUpdateLayoutLately = false;
            OnLayoutChanged();
        }
    }



    /// <summary>
    /// Shows the status bar only while collapsed. A panel that is both collapsed and minimized
    /// shrinks to a 6-pixel strip, with left anchor −6 and right 0, and the vertical one also hides
    /// the tab title. Otherwise the vertical panel spans mLeftWidth and the horizontal one spans
    /// mBottomHeight. The horizontal panel always stops at the right panel's width.
    /// </summary>
    private void init()
    {
        var layoutInfo = Preferences.Instance.LayoutInfo;
        var widget = transform.GetComponent<UIWidget>();

        if (isCollapsed)
        {
            statusBarTrs.gameObject.SetActive(true);
        }
        else
        {
            statusBarTrs.gameObject.SetActive(false);
        }

        if (IsVertical)
        {
            if (isCollapsed && layoutInfo.IsBuildingPalettePanelMinimized)
            {
                widget.rightAnchor.absolute = 0;
                widget.leftAnchor.absolute = -6;
                _HideSubUIsToMinimize();
            }
            else
            {
                widget.rightAnchor.absolute = mLeftWidth;
                widget.leftAnchor.absolute = 0;
                _ShowSubUIsToDeminimize();
            }
        }
        else
        {
            if (isCollapsed && layoutInfo.IsBuildingPalettePanelMinimized)
            {
                widget.topAnchor.absolute = 0;
                widget.bottomAnchor.absolute = -6;
            }
            else
            {
                widget.topAnchor.absolute = mBottomHeight;
                widget.bottomAnchor.absolute = 0;
            }
            widget.rightAnchor.absolute = -layoutInfo.RightWidth;
        }
        widget.UpdateAnchors();

        // update children
        for (int i = 0; i < transform.childCount; ++i)
        {
            // Children re-anchor after the widget, so they measure its new bounds; children
            // without an UpdateAnchors receiver are skipped.
            transform.GetChild(i).BroadcastMessage("UpdateAnchors", UnityEngine.SendMessageOptions.DontRequireReceiver);
        }

        onChangedPanelSize?.Invoke();
    }

    /// <summary>
    /// Passes −1 to SetActiveTab before hiding the title. The activeSelf checks in both methods
    /// make repeated calls do nothing, and _ShowSubUIsToDeminimize reapplies ActivedTabIndex.
    /// </summary>
    void _HideSubUIsToMinimize()
    {
        // Text  ( Building Bricks, Replace Bricks )
        if (TabTitle != null && TabTitle.activeSelf == true)
        {
            TabControl?.SetActiveTab(-1);
            TabTitle.SetActive(false);
        }
    }
    void _ShowSubUIsToDeminimize()
    {
        // Text  ( Building Bricks, Replace Bricks )
        if (TabTitle != null && TabTitle.activeSelf == false)
        {
            TabTitle.SetActive(true);
            TabControl?.SetActiveTab(TabControl.ActivedTabIndex);
        }
    }

    /// <summary>
    /// Its name matches the UpdateAnchors message that init broadcasts, so any broadcast reaching
    /// this GameObject runs it. Unless the panel is minimized, it rounds an odd size down to even
    /// and saves it to LayoutInfo; for example, width 301 becomes 300.
    /// </summary>
    private void UpdateAnchors()
    {
        var layoutInfo = Preferences.Instance.LayoutInfo;
        var widget = transform.GetComponent<UIWidget>();
        if (!layoutInfo.IsBuildingPalettePanelMinimized)
        {
            if (IsVertical)
            {
                if (widget.width % 2 == 1)
                {
                    widget.width -= 1;
                }
                layoutInfo.LeftWidth = widget.width;
            }
            else
            {
                if (widget.height % 2 == 1)
                {
                    widget.height -= 1;
                }
                layoutInfo.BottomHeight = widget.height;
            }
        }
    }
}
