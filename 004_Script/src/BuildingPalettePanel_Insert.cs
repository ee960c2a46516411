/*
 * Controls the insert-bricks tab of the building palette: it owns the search keyword and the
 * current BrickPalette and lays out the category, subtitle and gallery widgets. The palette is
 * read lazily from PaletteDataBase and dropped when the active insert palette changes, with
 * onPreCurrentBrickPaletteChanged raised before and onCurrentBrickPaletteChanged after. Layout
 * events only set m_isNeedtoUpdateLayout, and Update then runs init. A re-enable also refreshes
 * the palette's cached search results in Update. The filter button mirrors and toggles the
 * hide-decorated option in Preferences.
 */
using Script.PriviNex.Analytics;
using UnityEngine;
using Zenject;


/// <summary>
/// Contract for the insert palette: the layout axis, a search keyword with a change event, and
/// events raised around changes of the current palette.
/// </summary>
public interface IBuildingPalettePanel : IBucketLibraryInstance
{

    bool IsVertical { get; }

    string SearchKeyword { get; set; }
    event VoidDelegate onSearchKeywordChanged;

    event VoidDelegate onCurrentBrickPaletteChanged;
    event VoidDelegate onPreCurrentBrickPaletteChanged;
}


/// <summary>
/// BuildingPalettePanelInsert에 대한 Controller class
/// </summary>
public class BuildingPalettePanel_Insert : MonoBehaviour, IBuildingPalettePanel
{
    /// <summary>
    /// Delegates to the static BuildingPalettePanel.Current, which must already be set by that
    /// panel's OnEnable when this is read.
    /// </summary>
    public bool IsVertical => BuildingPalettePanel.Current.IsVertical;

    public static BuildingPalettePanel_Insert Current;
    private BrickPalette _currentBrickPalette;
    /// <summary>
    /// Set on every enable and consumed in the next Update, which re-lays out the tab and refreshes
    /// the search cache.
    /// </summary>
    private bool _isReEnabled;
    public UIWidget category_Widget;
    public UIWidget subTitle_Widget;
    public UIWidget galleryView_Widget;

    public UISprite collapsingCategory_Sprite;
    public Transform containerTrs;
    public SBButton m_Button_Filter;
    private bool m_isNeedtoUpdateLayout;

    public Transform titleTrs;

    public event VoidDelegate onSearchKeywordChanged;
    public event VoidDelegate onCurrentBrickPaletteChanged;
    public event VoidDelegate onPreCurrentBrickPaletteChanged;

    /// <summary>
    /// Raises onSearchKeywordChanged only when the value changes, so assigning the same string
    /// twice raises it once. The keyword starts as an empty string.
    /// </summary>
    public string SearchKeyword
    {
        get => searchKeyword;
        set
        {
            if (searchKeyword != value)
            {
                searchKeyword = value;
                if (onSearchKeywordChanged != null)
                {
                    onSearchKeywordChanged();
                }
            }
        }
    }
    private string searchKeyword = "";

    /// <summary>
    /// A null backing field is refilled from the active building palette, and its search cache is
    /// rebuilt for the current keyword. The getter can still return null when no palette is active.
    /// </summary>
    public BrickPalette BrickPaletteInstance
    {
        get
        {
            if (_currentBrickPalette == null)
            {
                _currentBrickPalette = PaletteDataBase.Instance.ActiveBuildingPalette;
                if (_currentBrickPalette != null)
                {
                    _currentBrickPalette.updateCachedSearchResult(SearchKeyword, false);
                }
            }
            return _currentBrickPalette;
        }
        // Also stores the palette name as the default palette, or an empty string for null; it
        // does not refresh the search cache.
        set
        {
            _currentBrickPalette = value;
            Preferences.Instance.BelleMexConfig.DefaultPalette = value == null ? "" : value.Name;
        }
    }

    /// <summary>
    /// The vertical layout swaps the collapse icon to match the category panel state; init applies
    /// the layout itself in the next Update.
    /// </summary>
    private void OnLayoutChanged()
    {
        // for Initialization
        if (!isActiveAndEnabled)
            return;

        if (IsVertical)
        {
            if (category_Widget.transform.Find("Icon_Collapse") != null)
            {
                if (Preferences.Instance.LayoutInfo.IsCategoryPanelCollapsed == false)
                {
                    category_Widget.transform.Find("Icon_Collapse").GetComponent<UISprite>().spriteName = "expand-down";
                }
                else
                {
                    category_Widget.transform.Find("Icon_Collapse").GetComponent<UISprite>().spriteName = "expand-collapsed";
                }
            }
        }

        m_isNeedtoUpdateLayout = true;
    }

    // Hide Decorated & Unabailable
    void updateHideDecoratedNUnavailable()
    {
        if (Preferences.Instance.BelleMexConfig.IsHideDecoratedInBuildingPalette == true)
        {
            m_Button_Filter.IsChecked = true;
        }
        else
        {
            m_Button_Filter.IsChecked = false;
        }
    }
    /// <summary>
    /// It only resyncs the filter button with the hide-decorated option, and does nothing while
    /// inactive.
    /// </summary>
    public void HandleHideUnavailablePartsForCurrentColor()
    {
        // for Initialization
        if (!isActiveAndEnabled)
            return;

        updateHideDecoratedNUnavailable();
    }

    private void OnEnable()
    {
        Current = this;
        _isReEnabled = true;
    }

    /// <summary>
    /// Clearing the field makes the getter in the log line fetch and re-cache the new active
    /// palette, so listeners of the second event see it.
    /// </summary>
    private void HandleCurrentBrickPaletteChanged()
    {
        onPreCurrentBrickPaletteChanged?.Invoke();
        _currentBrickPalette = null;
        Debug.Log($"HandleCurrentBrickPaletteChanged() = {BrickPaletteInstance.Name}");

        OnLayoutChanged();
        onCurrentBrickPaletteChanged?.Invoke();
    }

    /// <summary>
    /// A filter click flips the option and the button state together; other changes to the option
    /// arrive through onChangedBuildingPaletteFilterOption.
    /// </summary>
    private void Start()
    {
        EventDelegate.Add(m_Button_Filter.onClick, () =>
        {
            Preferences.Instance.BelleMexConfig.IsHideDecoratedInBuildingPalette = !Preferences.Instance.BelleMexConfig.IsHideDecoratedInBuildingPalette;
            m_Button_Filter.IsChecked = Preferences.Instance.BelleMexConfig.IsHideDecoratedInBuildingPalette;
        });
        Preferences.Instance.BelleMexConfig.onChangedBuildingPaletteFilterOption += HandleHideUnavailablePartsForCurrentColor;
        m_Button_Filter.IsChecked = Preferences.Instance.BelleMexConfig.IsHideDecoratedInBuildingPalette;
        updateHideDecoratedNUnavailable();

        Preferences.Instance.LayoutInfo.onChangedBuildingPalettePanelSize += OnLayoutChanged;
        Preferences.Instance.LayoutInfo.onChangedRightPanelSize += OnLayoutChanged;
        Preferences.Instance.LayoutInfo.onCategoryPanelCollapsingStateChanged += OnLayoutChanged;
        Preferences.Instance.BelleMexConfig.onChangedActiveBuildingPaletteForInsert += HandleCurrentBrickPaletteChanged;


        // A click only flips the stored preference; OnLayoutChanged, subscribed above to
        // onCategoryPanelCollapsingStateChanged, handles the relayout.
        if (collapsingCategory_Sprite != null)
        {
            collapsingCategory_Sprite.GetComponent<UIEventListener>().onClick += (obj) =>
            {
                Preferences.Instance.LayoutInfo.IsCategoryPanelCollapsed = !Preferences.Instance.LayoutInfo.IsCategoryPanelCollapsed;
            };
        }

        Current = this;
        OnLayoutChanged();
    }

    /// <summary>
    /// Removes every Preferences handler added in Start; the button and collapse-sprite listeners
    /// stay on those components.
    /// </summary>
    private void OnDestroy()
    {
        Preferences.Instance.LayoutInfo.onChangedBuildingPalettePanelSize -= OnLayoutChanged;
        Preferences.Instance.LayoutInfo.onChangedRightPanelSize -= OnLayoutChanged;
        Preferences.Instance.LayoutInfo.onCategoryPanelCollapsingStateChanged -= OnLayoutChanged;
        Preferences.Instance.BelleMexConfig.onChangedBuildingPaletteFilterOption -= HandleHideUnavailablePartsForCurrentColor;
        Preferences.Instance.BelleMexConfig.onChangedActiveBuildingPaletteForInsert -= HandleCurrentBrickPaletteChanged;
    }

    /// <summary>
    /// The re-enable step runs before the layout flag check, so the layout it requests is applied
    /// by init in the same Update.
    /// </summary>
    private void Update()
    {
        if (_isReEnabled)
        {
            _isReEnabled = false;
            OnLayoutChanged();
            BrickPaletteInstance.updateCachedSearchResult(SearchKeyword, false);
        }

        if (m_isNeedtoUpdateLayout)
        {
            m_isNeedtoUpdateLayout = false;
            init();
        }
    }


    /// <summary>
    /// Vertical: a submodel palette hides the category and puts the 48-pixel subtitle at the top.
    /// Otherwise the category takes 32 pixels when collapsed or 210 when open, and the subtitle and
    /// gallery follow it; open gives a subtitle from −210 to −258 and a gallery top at −258.
    /// Horizontal: the gallery starts 250 pixels from the left when the category is shown, else at
    /// 0.
    /// </summary>
    private void init()
    {
        if (IsVertical == true)
        {
            if (BrickPaletteInstance.IsASubmodelPalette == true)
            {
                category_Widget.gameObject.SetActive(false);
                subTitle_Widget.topAnchor.absolute = 0;
                subTitle_Widget.bottomAnchor.absolute = -48;

                galleryView_Widget.topAnchor.absolute = -48;
            }
            else
            {
                category_Widget.gameObject.SetActive(true);

                if (Preferences.Instance.LayoutInfo.IsCategoryPanelCollapsed == true)
                {
                    category_Widget.transform.Find("CategoryPanel").gameObject.SetActive(false);
                    category_Widget.transform.Find("OverlayPanelForScrollBar").gameObject.SetActive(false);
                    category_Widget.bottomAnchor.absolute = -32;

                    subTitle_Widget.topAnchor.absolute = -32;
                    subTitle_Widget.bottomAnchor.absolute = -32 - 48;

                    galleryView_Widget.topAnchor.absolute = -32 - 48;
                }
                else
                {
                    category_Widget.transform.Find("CategoryPanel").gameObject.SetActive(true);
                    category_Widget.transform.Find("OverlayPanelForScrollBar").gameObject.SetActive(true);
                    category_Widget.bottomAnchor.absolute = -210;

                    subTitle_Widget.topAnchor.absolute = -210;
                    subTitle_Widget.bottomAnchor.absolute = -210 - 48;

                    galleryView_Widget.topAnchor.absolute = -210 - 48;
                }
            }
        }
        else
        {
            if (BrickPaletteInstance.IsASubmodelPalette == true)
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

        // update children
        for (int i = 0; i < transform.childCount; ++i)
        {
            // Children re-anchor after the offsets above change, so the new values take effect at
            // once.
            transform.GetChild(i).BroadcastMessage("UpdateAnchors", UnityEngine.SendMessageOptions.DontRequireReceiver);
        }
    }
}
