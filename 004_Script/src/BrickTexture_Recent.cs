/*
 * Drives one entry of the Recent bricks palette. It shows a tooltip with the item's name, its
 * description and, when a price is found, a converted price. It keeps a pin button in step with
 * the item's pin flag and the hover state. It answers the context menu by copying this item, or
 * every pinned Recent item, into a chosen or newly created palette. Zenject calls Init with the
 * services before Start wires the pin button and menu events, and assigning BucketItem marks the
 * entry for redraw and refreshes the pin button.
 */
using System.Linq;
using Script.Supports;
using UnityEngine;
using Zenject;

public class BrickTexture_Recent : MonoBehaviour
{
    private delegate void NewCustomPaletteCreatedCallback(string paletteName);

    public static bool ShowPartId;

    private BelleMex _belleMex;
    private IBrickMetaInfoManager _brickMetaInfoManager;
    private IColorLibrary _colorLibrary;
    private PaletteDataBase _paletteDataBase;
    private PartIdInfoManager _partIdInfoManager;
    [SerializeField] private SBPopupListRoot _popUpListRoot;
    private Preferences _preferences;
    private Script.Services.ITooltipService _tooltipService;

    private BucketItem bucketItem;
    private bool isHover;
    private UISprite m_backgroundSprite;

    public SBButton m_PinButton;
    /// <summary>
    /// Set to true on every BucketItem assignment; nothing in this class clears it.
    /// </summary>
    public bool IsNeedReDraw { get; set; }

    public BucketItem BucketItem
    {
        get => bucketItem;
        set
        {
            bucketItem = value;
            IsNeedReDraw = true;

            // Refreshing here keeps the pin button correct when the entry is reused for a
            // different item.
            UpdatePinState();
        }
    }

    private void OnTooltip(bool isShow)
    {
        if (isShow && bucketItem != null)
        {
            // Takes the first part mapping for the item's model file; a null result means no price
            // lookup and a name-only tooltip.
            var partInfo = _partIdInfoManager.GetFirstMappingInfoFromLDraw(bucketItem.ModelFileName);
            // The price is only looked up for a single part that has a PriviNex mapping; group
            // representatives show just the name.
            if (!bucketItem.IsGroupRepresentative && partInfo != null)
            {
                // A price is looked up when unavailable colors are hidden or when the item has its
                // own color; when neither holds, only the name and description are shown.
                if (_preferences.BelleMexConfig.IsHideUnavailableColorInBuildingPalette ||
                    !bucketItem.IsUsingCurrentColor)
                {
                    // Items that follow the current color are priced in the palette's current
                    // color, and others in their own color, after GetBLColorIdFromLDrawId converts
                    // the code.
                    var price = _brickMetaInfoManager.GetBLBrickPriceInfo(partInfo.blItemNo,
                        _colorLibrary.GetBLColorIdFromLDrawId(bucketItem.IsUsingCurrentColor
                            ? _preferences.BelleMexConfig.PaletteColorCode
                            : bucketItem.ColorCode));
                    // A null price makes this comparison false, so a missing price and a negative
                    // price both fall back to the plain tooltip.
                    if (price?.GetPrice() >= 0)
                    {
                        var currency = _preferences.BelleMexConfig.DefaultCurrency;
                        // The stored price is multiplied by the default currency's exchange rate
                        // and shown with up to three decimals; for example 0.1234 at a rate of 2
                        // gives 0.2468, which prints as 0.247 followed by the currency code.
                        _tooltipService.ShowTooltip(bucketItem.ModelName + ": " + bucketItem.Description + ", Price: " +
                                                    string.Format("{0:0.###}",
                                                        price.GetPrice() * currency.exRate) + " " +
                                                    currency.code);
                    }
                    else
                    {
                        _tooltipService.ShowTooltip(bucketItem.ModelName + ": " + bucketItem.Description);
                    }
                }
                else
                {
                    _tooltipService.ShowTooltip(bucketItem.ModelName + ": " + bucketItem.Description);
                }
            }
            else
            {
                _tooltipService.ShowTooltip(bucketItem.ModelName + ": " + bucketItem.Description);
            }
        }
    }

    private void UpdatePinState()
    {
        // With no item the pin button is always hidden.
        if (bucketItem == null)
        {
            m_PinButton.gameObject.SetActive(false);
            return;
        }

        // A pinned item always shows the button; an unpinned item hides it unless the pointer is
        // over the entry, in which case its visibility is left as it is.
        if (bucketItem.IsPin)
        {
            m_PinButton.gameObject.SetActive(true);
        }
        else if (!isHover)
        {
            m_PinButton.gameObject.SetActive(false);
        }

        // Whenever an item is set, the check state mirrors IsPin.
        m_PinButton.IsChecked = bucketItem.IsPin;
    }

    private void OnClick()
    {
        // Publishes the Recent palette and this item as the current pair for the brick texture
        // popup.
        PopUpForBrickTexture.CurrentPalette = _paletteDataBase.Recent;
        PopUpForBrickTexture.CurrentItem = bucketItem;
    }

    private void OnHover(bool isOver)
    {
        // Remembered so that UpdatePinState does not hide the button while the pointer is on the
        // entry.
        isHover = isOver;

        if (isOver)
        {
            if (bucketItem != null)
            {
                m_PinButton.gameObject.SetActive(true);
            }
        }
        else
        {
            // On leave, the button stays visible when the item is pinned or when the current touch
            // is over the pin button itself, so moving from the entry onto the button does not
            // hide it.
            if ((bucketItem == null || UICamera.currentTouch == null ||
                 (UICamera.currentTouch.current != this &&
                  UICamera.currentTouch.current != m_PinButton.gameObject)) &&
                (bucketItem == null || !bucketItem.IsPin))
            {
                m_PinButton.gameObject.SetActive(false);
            }
        }
    }

    private void Start()
    {
        // Clicking the pin button flips the item's flag and passes the item to the Recent
        // palette's UpdatePinInfo.
        EventDelegate.Add(m_PinButton.onClick, () =>
        {
            bucketItem.IsPin = !bucketItem.IsPin;
            _paletteDataBase.Recent.UpdatePinInfo(bucketItem);
        });

        // Hover events on the pin button are routed to OnHover, so leaving the button hides it the
        // same way as leaving the entry.
        m_PinButton.GetComponent<UIEventListener>().onHover += (obj, isOver) => { OnHover(isOver); };

        _popUpListRoot.onSelectMenuItemWithHistory += OnSelectMenuItemWithHistory;
    }

    private void OnSelectMenuItemWithHistory(System.Collections.Generic.List<SBMenuItem> itemHistory)
    {
        // Only a two-level pick is handled: the last entry is the action and the first is the
        // target, either a palette name or New Palette...; any other depth is ignored.
        if (itemHistory.Count != 2)
        {
            return;
        }

        SBMenuItem actionItem = itemHistory.Last();
        SBMenuItem targetItem = itemHistory.First();

        var actionItemText = actionItem.OriginalText;
        var targetItemText = targetItem.OriginalText;

        if (actionItemText == "Add to palette")
        {
            switch (targetItemText)
            {
                case "New Palette...":
                    // Creates a palette first, then adds this item under the name the user
                    // entered.
                    HandleCreateNewCustomPalette(HandleAddToPalette);
                    break;
                default:
                    HandleAddToPalette(targetItem.OriginalText);
                    break;
            }
        }
        else if (actionItemText == "Add all pinned to palette")
        {
            switch (targetItemText)
            {
                case "New Palette...":
                    HandleCreateNewCustomPalette(HandleAddAllPinnedToPalette);
                    break;
                default:
                    HandleAddAllPinnedToPalette(targetItem.OriginalText);
                    break;
            }
        }
    }

    private void HandleCreateNewCustomPalette(NewCustomPaletteCreatedCallback callback)
    {
        // Picks the first unused default name by trying Custom Palette 1, then 2, 3 and so on;
        // with 1 and 2 taken, the dialog opens with Custom Palette 3.
        string initialPaletteName = "Custom Palette 1";
        int tryCount = 2;
        while (!_paletteDataBase.IsNewPaletteName(initialPaletteName))
        {
            initialPaletteName = "Custom Palette " + tryCount++;
        }

        CreateNewPaletteWindow dlg = CreateNewPaletteWindow.Instantiate("Name", "Create New Palette",
            initialPaletteName);
        // The dialog checks the typed name with the same IsNewPaletteName rule.
        dlg.textChecker = _paletteDataBase.IsNewPaletteName;

        dlg.onSubmit += (string newName, CreateNewPaletteWindow.PaletteTypeT type) =>
        {
            var palette = _paletteDataBase.createNewPalette(newName);

            // A Submodel palette is flagged as a submodel palette without colored bricks, and the
            // database is notified of the change.
            if (type == CreateNewPaletteWindow.PaletteTypeT.Submodel)
            {
                palette.IsASubmodelPalette = true;
                palette.IsHavingColoredBricks = false;
                _paletteDataBase.NotifyPaletteDataBaseChanged();
            }

            // The caller's add step runs inside the submit handler, after the palette exists, with
            // the name the user entered.
            callback(newName);
        };
    }

    private void HandleAddToPalette(string paletteName)
    {
        // A name that GetPalette cannot resolve leaves everything unchanged.
        var customPalette = _paletteDataBase.GetPalette(paletteName, true);
        if (customPalette == null)
        {
            return;
        }

        AddItemToCustomPalette(customPalette, bucketItem);
    }

    private void AddItemToCustomPalette(BrickPalette palette, BucketItem item)
    {
        // Adds a new BucketItem built from the given one, so the color set below lands on that new
        // object and not on the Recent entry.
        var itemToAdd = new BucketItem(item);
        if (itemToAdd.IsUsingCurrentColor)
        {
            // An item that follows the current color is fixed to the building palette's current
            // LDraw color, so the target palette keeps the color that was in use when the item was
            // added.
            itemToAdd.ColorCode = _belleMex.BuildingPaletteColor.LDrawColorCode;
        }

        palette.AddItem(itemToAdd, true, true);
    }

    private void HandleAddAllPinnedToPalette(string paletteName)
    {
        var customPalette = _paletteDataBase.GetPalette(paletteName, true);
        if (customPalette == null)
        {
            return;
        }

        // Adds every Recent item with IsPin set, read through PaletteDataBase.Instance; this
        // entry's own item is included only if it is pinned.
        foreach (var pinnedItem in PaletteDataBase.Instance.Recent.AllBucketItemList.Where(x => x.IsPin))
        {
            AddItemToCustomPalette(customPalette, pinnedItem);
        }
    }

    [Inject]
    public void Init(PaletteDataBase paletteDataBase, BelleMex belleMex, IBrickMetaInfoManager brickMetaInfoManager,
        IColorLibrary colorLibrary, Preferences preferences, Script.Services.ITooltipService tooltipService)
    {
        _paletteDataBase = paletteDataBase;
        _belleMex = belleMex;
        _brickMetaInfoManager = brickMetaInfoManager;
        _colorLibrary = colorLibrary;
        _preferences = preferences;
        _tooltipService = tooltipService;

        // Taken from its static instance instead of being injected.
        _partIdInfoManager = PartIdInfoManager.Instance;
    }
}
