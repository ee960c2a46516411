/*
 * Drives one cell of the replace-bricks palette. Assigning a BucketItem fills the description
 * label, the flexible-part indicator, the remaining-quantity badge and a price-based label color,
 * then sets IsNeedReDraw. Start finds the optional child sprites by name and wires the collapse
 * toggle, and UpdateCollapsingSprite switches the expand/collapse icon and background tint between
 * group-representative and ordinary items. OnTooltip repeats the price lookup used for the label
 * color and adds a converted price to the hover text. Clicking the cell hands the item's model
 * file to ReplaceManager. Zenject's Init supplies the services, and Start falls back to
 * ReplaceManager.Instance only if none was injected.
 */
using UnityEngine;
using Zenject;
using Script.Supports;
using Script.Services;
using Script.PriviNex.Analytics;

/// <summary>
/// Zenject placeholder factory whose Create takes a GameObject and returns a BrickTexture_Replace.
/// </summary>
public class BrickTexture_Replace_Factory : PlaceholderFactory<GameObject, BrickTexture_Replace> { }

public class BrickTexture_Replace : MonoBehaviour, IBrickTexture
{
    /// <summary>
    /// Shared by every instance. When true, the label shows the model file name in the macOS editor
    /// and the model name elsewhere, instead of the description. It is read only when a different
    /// item is assigned, so toggling it does not relabel cells that already show an item.
    /// </summary>
    public static bool ShowPartId = false;
    public UISprite blinkSprite;
    private BucketItem bucketItem;
    private UISprite m_backgroundSprite;
    private UISprite m_CollapsingBGSprite;
    private UISprite m_CollapsingSprite;
    public UISprite m_flexibleIndicatorSprite;
    private UISprite m_labelBackgroundSprite;
    public UILabel m_labelDesc;
    public UILabel m_Label_Qty;
    private IStudioAnalyticsService _studioAnalyticsService;
    private ReplaceManager _replaceManager;
    private ITooltipService _tooltipService;
    private IColorLibrary _colorLibrary;
    /// <summary>
    /// Write-only; it toggles the blink sprite's GameObject, so blinkSprite must be assigned.
    /// </summary>
    public bool IsBlinking { set => blinkSprite.gameObject.SetActive(value); }
    /// <summary>
    /// Set to true at the end of every assignment of a different item; nothing in this class clears
    /// it.
    /// </summary>
    public bool IsNeedReDraw { get; set; }
    public bool IsNeedResetPreviewAngle { get; set; }
    public BrickPalette CurrentPalette { get; set; }
    public BucketItem BucketItem
    {
        get => bucketItem;
        set
        {
            // Runs before the identity check so the icon and tint follow a changed IsExpanding
            // even when the same item is reassigned.
            UpdateCollapsingSprite();
            // Reassigning the same instance only refreshes the collapse state and the quantity;
            // labels, colors and IsNeedReDraw are left as they are.
            if (object.ReferenceEquals(bucketItem, value))
            {
                UpdateQtyInfo();
                return;
            }

            bucketItem = value;
            // Runs again now that bucketItem holds the new value, so the icon and tint reflect the
            // new item.
            UpdateCollapsingSprite();
            // Null clears the description and hides the flexible indicator; the quantity badge and
            // label color keep their previous state.
            if (bucketItem == null)
            {
                m_labelDesc.text = "";
                m_flexibleIndicatorSprite.gameObject.SetActive(false);
                return;
            }

            if (ShowPartId)
            {
                if (Application.platform == RuntimePlatform.OSXEditor)
                {
                    m_labelDesc.text = bucketItem.ModelFileName;
                }
                else
                {
                    m_labelDesc.text = bucketItem.ModelName;
                }
            }
            else
            {
                m_labelDesc.text = bucketItem.Description;
            }

            // The first LDraw mapping for the file supplies both the flexible flag and the BL item
            // number used for the price lookup below.
            var partInfo = PartIdInfoManager.Instance.GetFirstMappingInfoFromLDraw(bucketItem.ModelFileName);
            if (partInfo != null && partInfo.isFlexible == true)
            {
                m_flexibleIndicatorSprite.gameObject.SetActive(true);
            }
            else
            {
                m_flexibleIndicatorSprite.gameObject.SetActive(false);
            }

            UpdateQtyInfo();

            // Group representatives and parts without a mapping get the fixed neutral label color.
            // A ColorCode of 16 is priced with the configured PaletteColorCode, but only when
            // hiding unavailable colors is on; with that option off, 16 skips the lookup. Any
            // other code, for example 4, is always looked up as itself.
            if (!bucketItem.IsGroupRepresentative && partInfo != null)
            {
                if (Preferences.Instance.BelleMexConfig.IsHideUnavailableColorInBuildingPalette || bucketItem.ColorCode != 16)
                {
                    var cachedBlInfo = BLBrickMetaInfoManager.Instance.GetBLBrickPriceInfo(partInfo.blItemNo, _colorLibrary.GetBLColorIdFromLDrawId(bucketItem.ColorCode == 16 ? Preferences.Instance.BelleMexConfig.PaletteColorCode : bucketItem.ColorCode));
                    if (cachedBlInfo != null)
                    {
                        // The color library maps the price, cast to float, to a label color; with
                        // no cached price info the label falls back to the neutral color.
                        m_labelDesc.color = _colorLibrary.GetColorForPrice((float)cachedBlInfo.GetPrice());
                    }
                    else
                    {
                        m_labelDesc.color = new Color(0.82353f, 0.82353f, 0.82353f);
                    }
                }
                else
                {
                    m_labelDesc.color = new Color(0.82353f, 0.82353f, 0.82353f);
                }
            }
            else
            {
                m_labelDesc.color = new Color(0.82353f, 0.82353f, 0.82353f);
            }
            IsNeedReDraw = true;
        }
    }

    /// <summary>
    /// Re-applies NGUI anchors after a size change. The border and background children are looked
    /// up by name on every call and must exist. The label and collapse sprites are skipped when
    /// null, and the collapse sprites are set only if Start found them.
    /// </summary>
    public void UpdateSize()
    {
        this.transform.Find("border").GetComponent<UIWidget>().UpdateAnchors();
        this.transform.Find("background").GetComponent<UIWidget>().UpdateAnchors();
        if (m_labelDesc != null)
        {
            m_labelDesc.UpdateAnchors();
        }
        if (m_CollapsingSprite != null)
        {
            m_CollapsingSprite.UpdateAnchors();
        }
        if (m_CollapsingBGSprite != null)
        {
            m_CollapsingBGSprite.UpdateAnchors();
        }
    }

    /// <summary>
    /// Tints for ordinary items and empty cells; the label background uses the same RGB at half
    /// alpha.
    /// </summary>
    static readonly Color defaultBackgroundColor = new Color(33f / 255f, 35f / 255f, 40f / 255f);
    static readonly Color defaultLabelBackgroundColor = new Color(33f / 255f, 35f / 255f, 40f / 255f, 0.5f);

    /// <summary>
    /// Lighter tints that mark a group representative, again with a half-alpha label variant.
    /// </summary>
    static readonly Color groupBackgroundColor = new Color(46f / 255f, 49f / 255f, 56f / 255f);
    static readonly Color groupLabelBackgroundColor = new Color(46f / 255f, 49f / 255f, 56f / 255f, 0.5f);

    /// <summary>
    /// Every sprite reference is null-checked, so a call made before Start has cached the sprites
    /// changes nothing for the missing ones. The collapse background is only reached through the
    /// collapse-sprite branch.
    /// </summary>
    private void UpdateCollapsingSprite()
    {
        if (bucketItem == null)
        {
            if (m_CollapsingSprite != null)
            {
                m_CollapsingSprite.gameObject.SetActive(false);
                m_CollapsingBGSprite.gameObject.SetActive(false);
            }
            if (m_backgroundSprite != null)
            {
                m_backgroundSprite.color = defaultBackgroundColor;
            }
            if (m_labelBackgroundSprite != null)
            {
                m_labelBackgroundSprite.color = defaultLabelBackgroundColor;
            }
        }
        else
        {
            // For a non-null item, the background tints are set only inside this branch, so they
            // change only when the collapse sprite was found.
            if (m_CollapsingSprite != null)
            {
                if (bucketItem.IsGroupRepresentative)
                {
                    // An expanded group shows the minus icon with its background visible; a
                    // collapsed group shows the plus icon with the background hidden.
                    if (bucketItem.IsExpanding)
                    {
                        m_CollapsingSprite.spriteName = "collapse-minus-14px";
                        m_CollapsingBGSprite.gameObject.SetActive(true);
                    }
                    else
                    {
                        m_CollapsingSprite.spriteName = "expand-plus-14px";
                        m_CollapsingBGSprite.gameObject.SetActive(false);
                    }
                    m_CollapsingSprite.gameObject.SetActive(true);
                    if (m_backgroundSprite != null)
                    {
                        m_backgroundSprite.color = groupBackgroundColor;
                    }

                    if (m_labelBackgroundSprite != null)
                    {
                        m_labelBackgroundSprite.color = groupLabelBackgroundColor;
                    }
                }
                else
                {
                    m_CollapsingSprite.gameObject.SetActive(false);
                    m_CollapsingBGSprite.gameObject.SetActive(false);
                    if (m_backgroundSprite != null)
                    {
                        m_backgroundSprite.color = defaultBackgroundColor;
                    }
                    if (m_labelBackgroundSprite != null)
                    {
                        m_labelBackgroundSprite.color = defaultLabelBackgroundColor;
                    }
                }
            }
        }
    }

    /// <summary>
    /// The tooltip always starts with the model name and description. A price is appended only when
    /// the label-coloring conditions hold and the cached price is not negative. The price is
    /// multiplied by the default currency's exchange rate and printed with up to three decimals, so
    /// 0.125 at rate 2 shows 0.25 followed by the currency code. A false isShow does nothing here.
    /// </summary>
    private void OnTooltip(bool isShow)
    {
        if (isShow && bucketItem != null)
        {
            var partInfo = PartIdInfoManager.Instance.GetFirstMappingInfoFromLDraw(bucketItem.ModelFileName);
            if (bucketItem.IsGroupRepresentative == false && partInfo != null)
            {
                if (Preferences.Instance.BelleMexConfig.IsHideUnavailableColorInBuildingPalette || bucketItem.ColorCode != 16)
                {
                    var cachedBlInfo = BLBrickMetaInfoManager.Instance.GetBLBrickPriceInfo(partInfo.blItemNo, _colorLibrary.GetBLColorIdFromLDrawId(bucketItem.ColorCode == 16 ? Preferences.Instance.BelleMexConfig.PaletteColorCode : bucketItem.ColorCode));
                    if (cachedBlInfo != null && cachedBlInfo.GetPrice() >= 0.0)
                    {
                        var priceCurrency = Preferences.Instance.BelleMexConfig.DefaultCurrency;
                        _tooltipService.ShowTooltip($"{bucketItem.ModelName}: {bucketItem.Description}, Price: {string.Format("{0:0.###}", (cachedBlInfo.GetPrice() * priceCurrency.exRate))} {priceCurrency.code}", KeyboardShortcutItemT.None, null);
                    }
                    else
                    {
                        _tooltipService.ShowTooltip($"{bucketItem.ModelName}: {bucketItem.Description}", KeyboardShortcutItemT.None, null);
                    }
                }
                else
                {
                    _tooltipService.ShowTooltip($"{bucketItem.ModelName}: {bucketItem.Description}", KeyboardShortcutItemT.None, null);
                }
            }
            else
            {
                _tooltipService.ShowTooltip($"{bucketItem.ModelName}: {bucketItem.Description}", KeyboardShortcutItemT.None, null);
            }
        }
    }

    /// <summary>
    /// Passes the model file of the cell's item to ReplaceManager; the cell holds no replacement
    /// logic of its own.
    /// </summary>
    private void OnClick()
    {
        _replaceManager.DoReplace(bucketItem.ModelFileName);
    }

    /// <summary>
    /// Caches the optional children by name, then applies the collapse state once, so an item
    /// assigned before Start gets its icon and tint.
    /// </summary>
    private void Start()
    {
        if (_replaceManager == null)
        {
            _replaceManager = ReplaceManager.Instance;
        }

        var collapsingSpriteTrs = transform.Find("CollapsingSprite");
        if (collapsingSpriteTrs != null)
        {
            m_CollapsingSprite = collapsingSpriteTrs.GetComponent<UISprite>();
            // Clicking the collapse icon flips IsExpanding on the item itself and then redraws
            // this cell's icon and tint.
            m_CollapsingSprite.GetComponent<UIEventListener>().onClick += (obj) => {
                if (BucketItem != null)
                {
                    BucketItem.IsExpanding = !BucketItem.IsExpanding;
                }
                UpdateCollapsingSprite();
            };
        }
        var collapsingBGTrs = transform.Find("CollapsingBackground");
        if (collapsingBGTrs != null)
        {
            m_CollapsingBGSprite = collapsingBGTrs.GetComponent<UISprite>();
        }

        var backgroundTrs = transform.Find("background");
        if (backgroundTrs != null)
        {
            m_backgroundSprite = backgroundTrs.GetComponent<UISprite>();
        }

        // Only the Sprite under Desc is treated as optional; Desc itself is dereferenced directly.
        var labelBGTrs = transform.Find("Desc").Find("Sprite");
        if (labelBGTrs != null)
        {
            m_labelBackgroundSprite = labelBGTrs.GetComponent<UISprite>();
        }

        UpdateCollapsingSprite();
    }

    /// <summary>
    /// Shows the remaining quantity, qty minus usedQty, with an x suffix; for example 5 and 2 give
    /// 3x. A difference of zero hides the badge, while a negative difference is still shown.
    /// </summary>
    public void UpdateQtyInfo()
    {
        if (bucketItem == null)
        {
            return;
        }

        if (bucketItem.qty - bucketItem.usedQty != 0)
        {
            m_Label_Qty.text = (bucketItem.qty - bucketItem.usedQty).ToString() + "x";
            m_Label_Qty.gameObject.SetActive(true);
        }
        else
        {
            m_Label_Qty.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Zenject method injection; it stores the replace, tooltip and color services used above,
    /// along with the analytics service.
    /// </summary>
    [Inject]
    public void Init(IStudioAnalyticsService studioAnalyticsService, ReplaceManager replaceManager, ITooltipService tooltipService, IColorLibrary colorLibrary)
    {
        _studioAnalyticsService = studioAnalyticsService;
        _replaceManager = replaceManager;
        _tooltipService = tooltipService;
        _colorLibrary = colorLibrary;
    }
}
