/*
 * Shows the replace manager's suggested palette in a simpler layout with no category widget. It
 * raises pre and changed palette events when the preference for the active replace palette
 * changes. Layout preference events and palette changes set a flag that Update consumes at most
 * once per frame, and init then sets the subtitle and gallery anchors and tells the children to
 * update theirs.
 */
using LEGOModelImporter;
using Serilog;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class BuildingPalettePanel_Replace_Suggest : MonoBehaviour, IBuildingPalettePanel, IBucketLibraryInstance
{
    /// <summary>
    /// Set through Init by injection; BrickPaletteInstance reads Suggested from it on every access,
    /// so the panel always shows the manager's current suggestion.
    /// </summary>
    ReplaceManager _replaceManager;

    public UIWidget            subTitle_Widget;
    public UIWidget            galleryView_Widget;
    BrickPalette               _currentBrickPalette;
    bool                       isStarted;
    bool                       m_isNeedtoUpdateLayout;

    [Inject]
    public void Init(ReplaceManager replaceManager)
    {
        _replaceManager = replaceManager;
    }

    public bool IsVertical { get { return BuildingPalettePanel.Current.IsVertical; } }

    public BrickPalette BrickPaletteInstance
    {
        get
        {
            return _replaceManager.Suggested;
        }

        set
        {

        }
    }

    public event VoidDelegate onSearchKeywordChanged;
    public event VoidDelegate onCurrentBrickPaletteChanged;
    public event VoidDelegate onPreCurrentBrickPaletteChanged;

    string searchKeyword = "";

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
    /// Does nothing while the panel is inactive; OnEnable asks for the layout again once Start has
    /// run.
    /// </summary>
    void OnLayoutChanged()
    {
        if (!isActiveAndEnabled) return;

        m_isNeedtoUpdateLayout = true;
    }

    void OnEnable()
    {
        if (isStarted)
        {
            OnLayoutChanged();
        }
    }

    void Start()
    {
        Preferences.Instance.LayoutInfo.onChangedBuildingPalettePanelSize += OnLayoutChanged;
        Preferences.Instance.LayoutInfo.onChangedRightPanelSize += OnLayoutChanged;
        Preferences.Instance.LayoutInfo.onCategoryPanelCollapsingStateChanged += OnLayoutChanged;
        // Unlike the layout events, this also raises the palette events through
        // HandleCurrentBrickPaletteChanged.
        Preferences.Instance.BelleMexConfig.onChangedActiveBuildingPaletteForReplace += HandleCurrentBrickPaletteChanged;

        OnLayoutChanged();
        isStarted = true;
    }

    /// <summary>
    /// Listeners get the pre event, then the relayout request, then the changed event.
    /// </summary>
    void HandleCurrentBrickPaletteChanged()
    {
        onPreCurrentBrickPaletteChanged?.Invoke();
        OnLayoutChanged();
        onCurrentBrickPaletteChanged?.Invoke();
    }

    void OnDestroy()
    {
        // All four subscriptions are removed only on destroy, so they stay attached while the
        // panel is disabled.
        Preferences.Instance.LayoutInfo.onChangedBuildingPalettePanelSize -= OnLayoutChanged;
        Preferences.Instance.LayoutInfo.onChangedRightPanelSize -= OnLayoutChanged;
        Preferences.Instance.LayoutInfo.onCategoryPanelCollapsingStateChanged -= OnLayoutChanged;
        Preferences.Instance.BelleMexConfig.onChangedActiveBuildingPaletteForReplace -= HandleCurrentBrickPaletteChanged;
    }

    void Update()
    {
        if (m_isNeedtoUpdateLayout)
        {
            m_isNeedtoUpdateLayout = false;
            init();
        }
    }

    /// <summary>
    /// Vertical layout puts the subtitle at 0 to -48 with the gallery starting at -48; horizontal
    /// layout puts the gallery flush against the left edge.
    /// </summary>
    void init()
    {
        if (IsVertical)
        {
            subTitle_Widget.topAnchor.absolute = 0;
            subTitle_Widget.bottomAnchor.absolute = -48;
            galleryView_Widget.topAnchor.absolute = -48;
        }
        else
        {
            galleryView_Widget.leftAnchor.absolute = 0;
        }

        for (int i = 0; i < transform.childCount; i++)
            transform.GetChild(i).BroadcastMessage("UpdateAnchors", SendMessageOptions.DontRequireReceiver);
    }
}
