/*
 * Lays out the replace panel's building palette and tracks which brick palette it shows. Reading
 * BrickPaletteInstance falls back to the injected database's master palette when none is set, and
 * initialises the palette if it is not ready. Layout preference events and palette changes only
 * set a flag. Update consumes that flag at most once per frame, and init then moves the category,
 * subtitle and gallery widgets by anchor offsets. OnEnable refreshes the cached search for the
 * current keyword and subscribes to selection changes, which show or hide the empty-selection
 * hint; OnDisable unsubscribes.
 */
using LEGOModelImporter;
using Serilog;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class BuildingPalettePanel_Replace : MonoBehaviour, IBuildingPalettePanel, IBucketLibraryInstance
{
    /// <summary>
    /// Set in both OnEnable and Start and never cleared here, so it points at the most recently
    /// enabled or started instance.
    /// </summary>
    public static BuildingPalettePanel_Replace Current;

    // 最当前选中的砖块板参数调板对应的砖块对象
    BrickPalette _currentBrickPalette;

    public UIWidget            category_Widget;
    public UIWidget            subTitle_Widget;
    public UIWidget            galleryView_Widget;
    public UISprite            collapsingCategory_Sprite;
    public Transform           containerTrs;
    public GameObject          EmptySelectionUI_Go;
    bool                       isStarted;
    public SBButton            m_Button_Filter;
    bool                       m_isNeedtoUpdateLayout;
    public Transform           titleTrs;
    PaletteDataBase            _paletteDatabase;
    /// <summary>
    /// Delegates to BuildingPalettePanel.Current, so that panel must already exist whenever layout
    /// code runs.
    /// </summary>
    public bool IsVertical { get { return BuildingPalettePanel.Current.IsVertical; } }

    /// <summary>
    /// The getter never hands out an unprepared palette, but its fallback dereferences
    /// _paletteDatabase, so Init must have run first. The setter compares references, so assigning
    /// the same palette raises no events and causes no relayout.
    /// </summary>
    public BrickPalette BrickPaletteInstance
    {
        get
        {
            if (_currentBrickPalette == null) // 不该调用到，兜底处理，防止报空。
            {
                _currentBrickPalette = _paletteDatabase.MasterPalette;
            }

            if (!_currentBrickPalette.IsPaletteReady)
            {
                _currentBrickPalette.InitPalette();
            }

            return _currentBrickPalette;
        }

        set
        {
            if (_currentBrickPalette != value)
            {
                _currentBrickPalette = value;
                NotifyCurrentBrickPaletteChanged();
            }
        }
    }

    public event VoidDelegate onSearchKeywordChanged;
    public event VoidDelegate onCurrentBrickPaletteChanged;
    public event VoidDelegate onPreCurrentBrickPaletteChanged;

    string searchKeyword = "";

    /// <summary>
    /// Listeners fire only on a real change, so setting the same keyword twice is silent.
    /// </summary>
    public string SearchKeyword
    {
        get
        {
            return searchKeyword;
        }

        set
        {
            if (searchKeyword != value)
            {
                searchKeyword = value;
                if (onSearchKeywordChanged != null) onSearchKeywordChanged();
            }
        }
    }

    /// <summary>
    /// Returns while the panel is inactive; changes made while hidden are caught by OnEnable
    /// calling this again once Start has run. In vertical mode the collapse icon is swapped at
    /// once, but the anchor work waits for Update, so several events in one frame give one
    /// relayout.
    /// </summary>
    void OnLayoutChanged()
    {
        if (!isActiveAndEnabled) return;

        if (IsVertical)
        {
            if (!Preferences.Instance.LayoutInfo.IsCategoryPanelCollapsed)
            {
                category_Widget.transform.Find("Icon_Collapse").GetComponent<UISprite>().spriteName = "expand-down";
            }
            else
            {
                category_Widget.transform.Find("Icon_Collapse").GetComponent<UISprite>().spriteName = "expand-collapsed";
            }
        }

        m_isNeedtoUpdateLayout = true;
    }

    /// <summary>
    /// Makes the filter button's checked state match the stored hide-decorated preference.
    /// </summary>
    void updateHideDecoratedNUnavailable()
    {
        if (Preferences.Instance.BelleMexConfig.IsHideDecoratedInBuildingPalette)
        {
            m_Button_Filter.IsChecked = true;
        }
        else
        {
            m_Button_Filter.IsChecked = false;
        }
    }

    void OnEnable()
    {
        Current = this;

        // Skipped before Start because Start requests the first layout itself.
        if (isStarted)
        {
            OnLayoutChanged();
        }

        // 这里是为了解决在重新打开调板后 Tableview 只能显示之前搜索内容的问题
        BrickPaletteInstance.updateCachedSearchResult(SearchKeyword);

        // Paired with the Remove in OnDisable, so the handler is attached only while the panel is
        // enabled.
        EventDelegate.Add(SelectionManager.Instance.onChanged, HandleSelectedBrickChanged);

        // 更新下
        HandleSelectedBrickChanged();
    }

    void OnDisable()
    {
        EventDelegate.Remove(SelectionManager.Instance.onChanged, HandleSelectedBrickChanged);
    }

    void HandleSelectedBrickChanged()
    {
        // 当没有选择的时候，显示选择提醒
        EmptySelectionUI_Go.SetActive(SelectionManager.Instance.SelectingCount == 0);
    }

    void Start()
    {
        // The click flips the preference first and then copies the new value onto the button, so
        // the button always follows the stored setting.
        EventDelegate.Add(m_Button_Filter.onClick, delegate ()
        {
            Preferences.Instance.BelleMexConfig.IsHideDecoratedInBuildingPalette = !Preferences.Instance.BelleMexConfig.IsHideDecoratedInBuildingPalette;
            m_Button_Filter.IsChecked = Preferences.Instance.BelleMexConfig.IsHideDecoratedInBuildingPalette;
        });
        m_Button_Filter.IsChecked = Preferences.Instance.BelleMexConfig.IsHideDecoratedInBuildingPalette;

        // 初始化一下
        updateHideDecoratedNUnavailable();

        // Removed only in OnDestroy, so these stay attached while the panel is disabled; the
        // isActiveAndEnabled check in OnLayoutChanged makes them do nothing then.
        Preferences.Instance.LayoutInfo.onChangedBuildingPalettePanelSize += OnLayoutChanged;
        Preferences.Instance.LayoutInfo.onChangedRightPanelSize += OnLayoutChanged;
        Preferences.Instance.LayoutInfo.onCategoryPanelCollapsingStateChanged += OnLayoutChanged;

        if (collapsingCategory_Sprite != null)
        {
            // Only flips the stored collapse flag; no widget is moved here.
            collapsingCategory_Sprite.GetComponent<UIEventListener>().onClick += (GameObject obj) =>
            {
                Preferences.Instance.LayoutInfo.IsCategoryPanelCollapsed = !Preferences.Instance.LayoutInfo.IsCategoryPanelCollapsed;
            };
        }
        Current = this;

        // The first layout is requested before isStarted is set, so a later OnEnable does not
        // request it twice.
        OnLayoutChanged();
        isStarted = true;
    }

    /// <summary>
    /// Listeners get the pre event before the relayout request and the changed event after it.
    /// </summary>
    void NotifyCurrentBrickPaletteChanged()
    {
        onPreCurrentBrickPaletteChanged?.Invoke();
        OnLayoutChanged();
        onCurrentBrickPaletteChanged?.Invoke();
    }

    void OnDestroy()
    {
        Preferences.Instance.LayoutInfo.onChangedBuildingPalettePanelSize -= OnLayoutChanged;
        Preferences.Instance.LayoutInfo.onChangedRightPanelSize -= OnLayoutChanged;
        Preferences.Instance.LayoutInfo.onCategoryPanelCollapsingStateChanged -= OnLayoutChanged;
    }

    void Update()
    {
        if (m_isNeedtoUpdateLayout)
        {
            // The flag is cleared before init runs, so a layout event raised during init still
            // schedules another pass.
            m_isNeedtoUpdateLayout = false;
            init();
        }
    }

    /// <summary>
    /// Vertical and collapsed: the category widget ends at -32 and the subtitle spans -32 to -80,
    /// so the gallery starts at -80. Expanded: the category grows to -210 and the subtitle spans
    /// -210 to -258. A submodel palette hides the category and puts the subtitle at 0 to -48.
    /// Horizontal layout moves the gallery's left edge to 250 beside the category, or to 0 when the
    /// category is hidden.
    /// </summary>
    void init()
    {
        if (IsVertical)
        {
            if (BrickPaletteInstance.IsASubmodelPalette)
            {
                category_Widget.gameObject.SetActive(false);
                subTitle_Widget.topAnchor.absolute = 0;
                subTitle_Widget.bottomAnchor.absolute = -48;
                galleryView_Widget.topAnchor.absolute = -48;
            }
            else
            {
                category_Widget.gameObject.SetActive(true);

                if (Preferences.Instance.LayoutInfo.IsCategoryPanelCollapsed)
                {
                    category_Widget.transform.Find("CategoryPanel").gameObject.SetActive(false);
                    category_Widget.transform.Find("OverlayPanelForScrollBar").gameObject.SetActive(false);

                    category_Widget.bottomAnchor.absolute = -32;
                    subTitle_Widget.topAnchor.absolute = -32;
                    subTitle_Widget.bottomAnchor.absolute = -80;
                    galleryView_Widget.topAnchor.absolute = -80;
                }
                else
                {
                    category_Widget.transform.Find("CategoryPanel").gameObject.SetActive(true);
                    category_Widget.transform.Find("OverlayPanelForScrollBar").gameObject.SetActive(true);

                    category_Widget.bottomAnchor.absolute = -210;
                    subTitle_Widget.topAnchor.absolute = -210;
                    subTitle_Widget.bottomAnchor.absolute = -258;
                    galleryView_Widget.topAnchor.absolute = -258;
                }
            }
        }
        else
        {
            if (BrickPaletteInstance.IsASubmodelPalette)
            {
                category_Widget.gameObject.SetActive(false);
                galleryView_Widget.leftAnchor.absolute = 0;
            }
            else
            {
                category_Widget.gameObject.SetActive(true);
                galleryView_Widget.leftAnchor.absolute = 250;
            }
        }

        for (int i = 0; i < transform.childCount; i++)
        {
            // Children recompute their anchors from the offsets just written; DontRequireReceiver
            // lets children without UpdateAnchors be skipped without an error.
            transform.GetChild(i).BroadcastMessage("UpdateAnchors", SendMessageOptions.DontRequireReceiver);
        }
    }

    /// <summary>
    /// Called through dependency injection to supply the database used by the BrickPaletteInstance
    /// fallback.
    /// </summary>
    [Inject]
    public void Init(PaletteDataBase paletteDatabase)
    {
        _paletteDatabase = paletteDatabase;
    }
}
