/*
 * Displays one palette entry as a UI cell and handles its context-menu actions. Assigning
 * BucketItem refreshes the collapse icon and background colours. It then redraws the label, the
 * flexible marker, the remaining quantity and the price-based label colour, or, while the cell is
 * inactive, only raises IsNeedReDraw so that Start draws it later. Start finds the optional child
 * sprites by name and subscribes to the popup list. Menu choices then go to OnClickDelete, whose
 * behaviour depends on which palette is active, to OnClickAddToBucket, or to the thumbnail-angle
 * window.
 */
using Script.BLObjects;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;



using UnityEngine;


using System.IO;

public class BrickTexture : MonoBehaviour, IBrickTexture
{
    /// <summary>
    /// Static, so it is shared by every cell. When true, ReDraw shows the model file name in the
    /// Windows editor, or the model name elsewhere, instead of the description. The tooltip and
    /// label also get the mapped item number appended.
    /// </summary>
    public static bool ShowPartId = false;
    public UISprite blinkSprite;

    /// <summary>
    /// Write-only; it toggles the blink sprite's game object, so blinkSprite must be assigned
    /// before this is set.
    /// </summary>
    public bool IsBlinking { set { this.blinkSprite.gameObject.SetActive(value); } }

    /// <summary>
    /// Null means an empty cell: ReDraw clears the label, UpdateCollapsingSprite restores the
    /// default colours, and UpdateQtyInfo does nothing.
    /// </summary>
    private BucketItem bucketItem;

    /// <summary>
    /// These private sprites are filled in Start only when the matching child exists, so uses are
    /// null-checked. The collapse background is touched whenever the collapse sprite is set, so
    /// those two children are expected together.
    /// </summary>
    private UISprite m_backgroundSprite;
    private UISprite m_CollapsingBGSprite;
    private UISprite m_CollapsingSprite;
    public UISprite m_flexibleIndicatorSprite;
    private UISprite m_labelBackgroundSprite;
    public UILabel m_labelDesc;
    public UILabel m_Label_Qty;
    /// <summary>
    /// Each (sub-folder, extension) pair names one file to delete for a custom part. For "abc.dat",
    /// DeleteCustomPartData removes parts/abc.dat, collider/abc.col and connectivity/abc.conn under
    /// the custom parts directory.
    /// </summary>
    private static readonly List<KeyValuePair<string, string>> s_CustomPartsSubFolderPathAndFileExtensionList = new List<KeyValuePair<string, string>>() { new KeyValuePair<string, string>("parts/", ".dat"), new KeyValuePair<string, string>("collider/", ".col"), new KeyValuePair<string, string>("connectivity/", ".conn") };

    #region Property
    /// <summary>
    /// Plain cells use the default pair and group-representative cells use the group pair; each
    /// label background repeats its cell colour at half alpha.
    /// </summary>
    private static readonly Color defaultBackgroundColor = new Color(0.12941177f, 0.13725491f, 0.15686275f, 1);
    private static readonly Color defaultLabelBackgroundColor = new Color(0.12941177f, 0.13725491f, 0.15686275f, 0.5f);
    private static readonly Color groupBackgroundColor = new Color(0.18039216f, 0.19215687f, 0.21960784f, 1);
    private static readonly Color groupLabelBackgroundColor = new Color(0.18039216f, 0.19215687f, 0.21960784f, 0.5f);

    public BrickPalette CurrentPalette { get; set; }
    /// <summary>
    /// Raised on every new item and after a removal, and read by Start; nothing in this class
    /// clears it.
    /// </summary>
    public bool IsNeedReDraw { get; set; }
    /// <summary>
    /// Raised only after the thumbnail-angle window is saved; this class never reads or clears it.
    /// </summary>
    public bool IsNeedResetPreviewAngle { get; set; }

    public BucketItem BucketItem
    {
        get { return this.bucketItem; }
        set
        {
            // This runs before the new item is stored; it refreshes the collapse sprite and
            // background colours when the same item is assigned again.
            UpdateCollapsingSprite();
            if (this.bucketItem == value)
            {
                UpdateQtyInfo();
                return;
            }

            // Stored before the second collapse refresh so the icon and colours reflect the new
            // item.
            this.bucketItem = value;
            UpdateCollapsingSprite();

            // Start runs once, so a cell that is disabled after its first start relies on
            // IsNeedReDraw being acted on elsewhere.
            if (this.isActiveAndEnabled)
            {
                ReDraw();
            }

            this.IsNeedReDraw = true;
        }
    }
    #endregion

    [SuppressMessage("ReSharper", "UseNullPropagation")]
    public void UpdateSize()
    {
        // Find returns null for a missing child, so "border" and "background" must exist or
        // GetComponent throws here.
        this.transform.Find("border").GetComponent<UIWidget>().UpdateAnchors();
        this.transform.Find("background").GetComponent<UIWidget>().UpdateAnchors();

        if (this.m_labelDesc != null)
        {
            this.m_labelDesc.UpdateAnchors();
        }

        if (this.m_CollapsingSprite != null)
        {
            this.m_CollapsingSprite.UpdateAnchors();
        }

        if (this.m_CollapsingBGSprite != null)
        {
            this.m_CollapsingBGSprite.UpdateAnchors();
        }
    }

    [SuppressMessage("ReSharper", "UseNullPropagation")]
    private void ReDraw()
    {
        // An empty cell leaves the label colour and the quantity label as they were.
        if (this.bucketItem == null)
        {
            this.m_labelDesc.text = "";
            this.m_flexibleIndicatorSprite.gameObject.SetActive(false);
            return;
        }

        if (ShowPartId)
        {
            if (Application.platform == RuntimePlatform.WindowsEditor)
            {
                this.m_labelDesc.text = this.bucketItem.ModelFileName;
            }
            else
            {
                this.m_labelDesc.text = this.bucketItem.ModelName;
            }
        }
        else
        {
            this.m_labelDesc.text = this.bucketItem.Description;
        }

        // The mapping is looked up by model file name; a null result means no flexible marker, no
        // item-number suffix and no price colour.
        PartInfo partInfo = PartIdInfoManager.Instance.GetFirstMappingInfoFromLDraw(this.bucketItem.ModelFileName);

        if (partInfo != null && partInfo.isFlexible)
        {
            this.m_flexibleIndicatorSprite.gameObject.SetActive(true);
        }
        else
        {
            this.m_flexibleIndicatorSprite.gameObject.SetActive(false);
        }

        if (ShowPartId && partInfo != null && Application.platform == RuntimePlatform.WindowsEditor)
        {
            this.m_labelDesc.text += ": " + partInfo.studioItemNo;
        }
        UpdateQtyInfo();

        // Group representatives never get a price colour. Colour code 16 only qualifies when the
        // hide-unavailable preference is on, and is then priced with the palette colour. Example:
        // item colour 16 with the preference on prices PaletteColorCode; with it off, the grey
        // below is used.
        if (!bucketItem.IsGroupRepresentative && partInfo != null && (Preferences.Instance.BelleMexConfig.IsHideUnavailableColorInBuildingPalette || this.bucketItem.ColorCode != 16))
        {
            BLBrickPriceInfo bLBrickPriceInfo = BLBrickMetaInfoManager.Instance.GetBLBrickPriceInfo(partInfo.blItemNo, ColorLibrary.Instance.GetBLColorIdFromLDrawId(this.bucketItem.ColorCode == 16 ? Preferences.Instance.BelleMexConfig.PaletteColorCode : this.bucketItem.ColorCode));
            if (bLBrickPriceInfo != null)
            {
                this.m_labelDesc.color = ColorLibrary.Instance.GetColorForPrice((float)bLBrickPriceInfo.GetPrice());
                // Returning here keeps the price colour; every path without price info falls
                // through to the fixed grey.
                return;
            }
        }
        this.m_labelDesc.color = new Color(210 / 255.0f, 210 / 255.0f, 210 / 255.0f);
    }

    /// <summary>
    /// There are three outcomes: an empty cell hides both collapse sprites and uses default
    /// colours; a group representative shows the plus or minus icon with group colours; any other
    /// item hides the icons with default colours. A non-empty cell without a collapse sprite keeps
    /// whatever colours it already had.
    /// </summary>
    [SuppressMessage("ReSharper", "UseNullPropagation")]
    private void UpdateCollapsingSprite()
    {
        if (bucketItem == null)
        {
            if (this.m_CollapsingSprite != null)
            {
                this.m_CollapsingSprite.gameObject.SetActive(false);
                this.m_CollapsingBGSprite.gameObject.SetActive(false);
            }

            if (this.m_backgroundSprite != null)
            {
                this.m_backgroundSprite.color = defaultBackgroundColor;
            }

            if (this.m_labelBackgroundSprite != null)
            {
                this.m_labelBackgroundSprite.color = defaultLabelBackgroundColor;
            }
        }
        else if (this.m_CollapsingSprite != null)
        {
            if (bucketItem.IsGroupRepresentative)
            {
                // Expanded groups show the minus icon over its background; collapsed groups show
                // the plus icon alone.
                if (bucketItem.IsExpanding)
                {
                    this.m_CollapsingSprite.spriteName = "collapse-minus-14px";
                    this.m_CollapsingBGSprite.gameObject.SetActive(true);
                }
                else
                {
                    this.m_CollapsingSprite.spriteName = "expand-plus-14px";
                    this.m_CollapsingBGSprite.gameObject.SetActive(false);
                }
                this.m_CollapsingSprite.gameObject.SetActive(true);

                if (this.m_backgroundSprite != null)
                {
                    this.m_backgroundSprite.color = groupBackgroundColor;
                }

                if (this.m_labelBackgroundSprite != null)
                {
                    this.m_labelBackgroundSprite.color = groupLabelBackgroundColor;
                }
            }
            else
            {
                this.m_CollapsingSprite.gameObject.SetActive(false);
                this.m_CollapsingBGSprite.gameObject.SetActive(false);

                if (this.m_backgroundSprite != null)
                {
                    this.m_backgroundSprite.color = defaultBackgroundColor;
                }

                if (this.m_labelBackgroundSprite != null)
                {
                    this.m_labelBackgroundSprite.color = defaultLabelBackgroundColor;
                }
            }
        }
    }

    /// <summary>
    /// Confirmation callback for palette removal, also called directly with true when Shift or
    /// Command skips the dialog. The item is removed from the palette and its categories before the
    /// cache update and change notification, and false changes nothing.
    /// </summary>
    private void OnSubmit(bool result, string strValue)
    {
        if (result)
        {
            this.CurrentPalette.RemoveItem(this.bucketItem, true, true);
            this.CurrentPalette.RemoveItemFromCategories(this.bucketItem);
            this.CurrentPalette.UpdateCache();
            this.CurrentPalette.NotifyChanged();
            this.IsNeedReDraw = true;
        }
    }

    private void OnTooltip(bool isShow)
    {
        // The base text is "ModelName: Description". Priced items gain the colour name and the
        // price converted by the currency rate. Example: price 0.1234 at rate 2 gives 0.2468,
        // which the "0.###" format prints as "0.247".
        if (isShow && this.bucketItem != null)
        {
            PartInfo partInfo = PartIdInfoManager.Instance.GetFirstMappingInfoFromLDraw(this.bucketItem.ModelFileName);
            string modelName = this.bucketItem.ModelName;
            string description = this.bucketItem.Description;
            string tooltipText = modelName + ": " + description;

            if (!this.bucketItem.IsGroupRepresentative && partInfo != null && (Preferences.Instance.BelleMexConfig.IsHideUnavailableColorInBuildingPalette || this.bucketItem.ColorCode != 16))
            {
                int colorCode = this.bucketItem.ColorCode == 16 ? Preferences.Instance.BelleMexConfig.PaletteColorCode : this.bucketItem.ColorCode;
                BLBrickPriceInfo bLBrickPriceInfo = BLBrickMetaInfoManager.Instance.GetBLBrickPriceInfo(partInfo.blItemNo, ColorLibrary.Instance.GetBLColorIdFromLDrawId(colorCode));
                // Unlike ReDraw, a negative price is ignored here, so the tooltip stays in its
                // short form.
                if (bLBrickPriceInfo != null && bLBrickPriceInfo.GetPrice() >= 0d)
                {
                    CurrencyInfo currency = Preferences.Instance.BelleMexConfig.DefaultCurrency;
                    string colorName = ColorLibrary.Instance.GetStudioColorForLDrawCode(colorCode).ColorName;
                    string price = string.Format("{0:0.###}", bLBrickPriceInfo.GetPrice() * currency.exRate);
                    tooltipText = modelName + ": " + description + ", " + colorName + ", Price: " + price + " " + currency.code;
                }
            }

            Script.Services.TooltipService.Instance.ShowTooltip(tooltipText, KeyboardShortcutItemT.None, null);

            // A second tooltip call follows with the item number appended, under the same
            // conditions that add it to the label.
            if (ShowPartId && partInfo != null && Application.platform == RuntimePlatform.WindowsEditor)
            {
                Script.Services.TooltipService.Instance.ShowTooltip(this.bucketItem.ModelName + ": " + this.bucketItem.Description + ": " + partInfo.studioItemNo, KeyboardShortcutItemT.None, null);
            }
        }
    }

    private static void DeleteCustomPartData(string filename)
    {
        // Replace strips every ".dat" occurrence in the name, not only a trailing one; for example
        // "abc.dat" becomes "abc".
        string modelName = filename.Replace(".dat", "");

        foreach (KeyValuePair<string, string> folderPathAndFileExtension in s_CustomPartsSubFolderPathAndFileExtensionList)
        {
            string folderPath = folderPathAndFileExtension.Key;
            string fileExtension = folderPathAndFileExtension.Value;

            // Each delete has its own try, so one failure is logged and the remaining folders are
            // still processed. File.Delete does not throw when the file itself is absent.
            try
            {
                File.Delete(Path.Combine(StudioPathInfoManager.Instance.CustomPartsDir, folderPath, modelName + fileExtension));
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }
    }

    [SuppressMessage("ReSharper", "UseNullPropagation")]
    private void OnClickDelete()
    {
        if (PaletteDataBase.Instance.ActiveBuildingPalette == PaletteDataBase.Instance.CustomParts)
        {
            if (KeyboardShortCutManager.IsCommand || KeyboardShortCutManager.IsShift)
            {
                DeleteCustomPartData(BucketItem.ModelFileName);
                PaletteDataBase.Instance.CustomParts.RemoveItem(this.BucketItem, true, true);
                return;
            }

            DeleteCancelMessageDialog deleteCancelMessageDialog = DeleteCancelMessageDialog.Instantiate();
            deleteCancelMessageDialog.Text = "Are you really sure to remove this part?\r\nThis will permanently remove the part from your disk.";
            deleteCancelMessageDialog.GetComponent<UIWidget>().width = deleteCancelMessageDialog.GetComponent<UIWidget>().width + 40;
            // The handler reads BucketItem when the user confirms, not when the dialog opens.
            deleteCancelMessageDialog.onSubmit += delegate (bool isYes, string strValue)
            {
                if (isYes)
                {
                    DeleteCustomPartData(BucketItem.ModelFileName);
                    PaletteDataBase.Instance.CustomParts.RemoveItem(this.BucketItem, true, true);
                }
            };

            // The dialog is parented under the overlay panel when one exists; scale and position
            // are reset afterwards so it sits centred at unit size in that parent.
            GameObject panelForOverlay = GameObject.Find("PanelForOverlay");
            if (panelForOverlay != null) deleteCancelMessageDialog.transform.SetParent(panelForOverlay.transform);
            deleteCancelMessageDialog.transform.localScale = Vector3.one;
            deleteCancelMessageDialog.transform.localPosition = Vector3.zero;

            return;
        }
        
        if (PaletteDataBase.Instance.ActiveBuildingPalette.IsASubmodelPalette)
        {
            if (KeyboardShortCutManager.IsCommand || KeyboardShortCutManager.IsShift)
            {
                try
                {
                    // The model is reloaded when it is not cached. Any failure, including a null
                    // model reaching the loop, is caught below, and the item is still removed from
                    // the palette.
                    LDrawModel model = ModelLibrary.Instance.getModelForFileName(BucketItem.ModelFileName);
                    if (model == null)
                    {
                        model = ModelLibrary.Instance.getModelForFileNameReload(BucketItem.ModelFileName);
                    }
                    // Only derived models (user submodels, flexed, modified-assembly and generated
                    // mesh or string models) have their data files deleted; ordinary parts are
                    // skipped. Paths are joined with +, so the directory string must end in a
                    // separator.
                    foreach (LDrawPart part in model.RecursiveSubLDrawPartsSet)
                    {
                        if (part.Model.IsUserLevelSubModel || part.Model.IsFlexedFlexibleBrick || part.Model.IsModifiedAssemblyBrick || part.Model.IsModelForGeneratedMesh || part.Model.IsModelForGeneratedString)
                        {
                            File.Delete(StudioPathInfoManager.Instance.DefaultSubmodelPaletteModelDataDirectory + part.PartName);
                        }
                    }

                    File.Delete(StudioPathInfoManager.Instance.DefaultSubmodelPaletteModelDataDirectory + BucketItem.ModelFileName);
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                }
                PaletteDataBase.Instance.ActiveBuildingPalette.RemoveItem(this.BucketItem, true, true);
                return;
            }

            DeleteCancelMessageDialog deleteCancelMessageDialog = DeleteCancelMessageDialog.Instantiate();
            deleteCancelMessageDialog.Text = "Are you really sure to remove this part?\r\nThis will permanently remove the part from your disk.";
            deleteCancelMessageDialog.GetComponent<UIWidget>().width = deleteCancelMessageDialog.GetComponent<UIWidget>().width + 40;
            deleteCancelMessageDialog.onSubmit += delegate (bool isYes, string strValue)
            {
                if (isYes)
                {
                    try
                    {
                        LDrawModel model = ModelLibrary.Instance.getModelForFileName(BucketItem.ModelFileName);
                        if (model == null)
                        {
                            model = ModelLibrary.Instance.getModelForFileNameReload(BucketItem.ModelFileName);
                        }
                        foreach (LDrawPart part in model.RecursiveSubLDrawPartsSet)
                        {
                            if (part.Model.IsUserLevelSubModel || part.Model.IsFlexedFlexibleBrick || part.Model.IsModifiedAssemblyBrick || part.Model.IsModelForGeneratedMesh || part.Model.IsModelForGeneratedString)
                            {
                                File.Delete(StudioPathInfoManager.Instance.DefaultSubmodelPaletteModelDataDirectory + part.PartName);
                            }
                        }

                        File.Delete(StudioPathInfoManager.Instance.DefaultSubmodelPaletteModelDataDirectory + BucketItem.ModelFileName);
                    }
                    catch
                    {
                    }
                    PaletteDataBase.Instance.ActiveBuildingPalette.RemoveItem(this.BucketItem, true, true);
                }
            };

            GameObject panelForOverlay = GameObject.Find("PanelForOverlay");
            if (panelForOverlay != null) deleteCancelMessageDialog.transform.SetParent(panelForOverlay.transform);
            deleteCancelMessageDialog.transform.localScale = Vector3.one;
            deleteCancelMessageDialog.transform.localPosition = Vector3.zero;

            return;
        }

        // This branch does not return, so after hiding or restoring, non-category palettes still
        // reach the removal step below.
        if (PaletteDataBase.Instance.ActiveBuildingPalette.IsTheMasterPalette)
        {
            PaletteDataBase.Instance.HidePartFromMasterPalette(this.bucketItem);

            if (!Preferences.Instance.BelleMexConfig.DontShowAlertOnHidePartFromMasterPalette)
            {
                // The alert appears unless the preference is set; the checkbox value is written
                // back to that preference when the alert is submitted.
                AlertWindowWithCheckBox alertWindowWithCheckBox = AlertWindowWithCheckBox.Instantiate("The selected part has been hidden successfully. \nYou can browse all hidden parts in \"Hidden Parts\" palette and restore", "Alert", "Don't show this again");
                alertWindowWithCheckBox.onSubmit += delegate (bool isYes, bool isChecked)
                {
                    Preferences.Instance.BelleMexConfig.DontShowAlertOnHidePartFromMasterPalette = isChecked;
                };
            }
        }
        else if (PaletteDataBase.Instance.ActiveBuildingPalette == PaletteDataBase.Instance.HiddenParts)
        {
            PaletteDataBase.Instance.RemovePartFromHiddenPalette(this.bucketItem);
        }

        // Category palettes end here, so their items are only hidden or restored and never
        // removed.
        if (PaletteDataBase.Instance.ActiveBuildingPalette.IsCategory)
        {
            return;
        }

        if (KeyboardShortCutManager.IsShift || KeyboardShortCutManager.IsCommand)
        {
            OnSubmit(true, null);
        }
        else
        {
            DeleteCancelMessageDialog deleteCancelMessageDialog = DeleteCancelMessageDialog.Instantiate();
            deleteCancelMessageDialog.Text = "Are you sure you want to remove this part from the palette?";
            deleteCancelMessageDialog.GetComponent<UIWidget>().width = deleteCancelMessageDialog.GetComponent<UIWidget>().width + 40;
            // Removal happens only through OnSubmit when the user answers yes.
            deleteCancelMessageDialog.onSubmit += this.OnSubmit;

            GameObject panelForOverlay = GameObject.Find("PanelForOverlay");
            if (panelForOverlay != null) deleteCancelMessageDialog.transform.SetParent(panelForOverlay.transform);
            deleteCancelMessageDialog.transform.localScale = Vector3.one;
            deleteCancelMessageDialog.transform.localPosition = Vector3.zero;
        }
    }

    private void OnClickAddToBucket(string bucketName)
    {
        // Reads bucketItem before any check, so this assumes the cell is not empty.
        Debug.Log(bucketName + ": " + bucketItem.ModelFileName);

        BrickPalette bucket = PaletteDataBase.Instance.GetPalette(bucketName, true);
        if (bucket == null)
        {
            return;
        }

        // A copy is added so the target palette's colour change never alters this cell's item.
        // Colourless palettes force 16, and coloured palettes replace 16 with the current building
        // palette colour.
        BucketItem parseItem = new BucketItem(bucketItem);
        if (!bucket.IsHavingColoredBricks)
        {
            parseItem.ColorCode = 16;
        }
        else if (parseItem.ColorCode == 16)
        {
            parseItem.ColorCode = BelleMex.Instance.BuildingPaletteColor.LDrawColorCode;
        }

        bucket.AddItem(parseItem, true, true);
    }

    private void OnSelectionPopUpMenuItem(SBMenuItem menuItem)
    {
        // A "Delete" value routes to deletion; any other entry is treated as a palette name.
        if (menuItem.mValue != null && menuItem.mValue.Equals("Delete"))
        {
            OnClickDelete();
            return;
        }

        this.OnClickAddToBucket(menuItem.OriginalText);
    }

    private void OnSelectionPopUpMenuItemWithHierarchy(List<SBMenuItem> itemHistory)
    {
        // The first entry of the history is the one acted on. A single-entry history is a
        // top-level command (Delete or Thumbnail angle); longer histories pick a target palette.
        // An empty list throws here.
        SBMenuItem menuItem = itemHistory[0];
        if (itemHistory.Count <= 1)
        {
            if (menuItem.mValue != null && menuItem.mValue.Equals("Delete"))
            {
                OnClickDelete();
            }
            else if (menuItem.OriginalText.Equals("Thumbnail angle"))
            {
                List<PartInfo> partInfoList = new List<PartInfo>();
                PartInfo partInfo = PartIdInfoManager.Instance.GetFirstMappingInfoFromLDraw(bucketItem.ModelFileName);
                // Parts without a mapping fall back to the custom preview-angle entry, which is
                // given the item's description for display in the window.
                if (partInfo == null)
                {
                    partInfo = PartIdInfoManager.Instance.GetCustomPreviewAngleFromLDrawItemNo(bucketItem.ModelFileName);
                    partInfo.description = bucketItem.Description;
                }
                partInfoList.Add(partInfo);

                PartsThumbnailAngleSettingWindow partsThumbnailAngleSettingWindow = PartsThumbnailAngleSettingWindow.Instantiate(partInfoList, ModelLibrary.Instance);

                // Saving stores the edited angles for the whole list and flags the cell so its
                // preview angle can be reset.
                partsThumbnailAngleSettingWindow.onClickSave += delegate
                {
                    PartIdInfoManager.Instance.SetCustomPreviewAngle(partInfoList);
                    this.IsNeedResetPreviewAngle = true;
                };
            }

            return;
        }

        // Entries with an empty value are palette names; "New Palette..." carries a value and
        // opens the creation window.
        if (string.IsNullOrEmpty(menuItem.mValue))
        {
            this.OnClickAddToBucket(menuItem.OriginalText);
        }
        else if (menuItem.OriginalText.Equals("New Palette..."))
        {
            // Probes "Custom Palette 1", then 2, 3 and so on. For example, if 1 and 2 are taken,
            // the default name becomes "Custom Palette 3".
            string paletteName = "Custom Palette 1";
            int i = 2;
            while (!PaletteDataBase.Instance.IsNewPaletteName(paletteName))
            {
                paletteName = "Custom Palette " + (i++).ToString();
            }

            CreateNewPaletteWindow newPaletteWindow = CreateNewPaletteWindow.Instantiate("Name", "Create New Palette", paletteName);
            // The window validates typed names with the same predicate used for the default name.
            newPaletteWindow.textChecker = PaletteDataBase.Instance.IsNewPaletteName;

            newPaletteWindow.onSubmit += delegate (string newName, CreateNewPaletteWindow.PaletteTypeT type)
            {
                BrickPalette brickPalette = PaletteDataBase.Instance.createNewPalette(newName);
                // A submodel palette is marked colourless before the item is added, so
                // OnClickAddToBucket gives the copy colour code 16.
                if (type == CreateNewPaletteWindow.PaletteTypeT.Submodel)
                {
                    brickPalette.IsASubmodelPalette = true;
                    brickPalette.IsHavingColoredBricks = false;

                    PaletteDataBase.Instance.NotifyPaletteDataBaseChanged();
                }

                this.OnClickAddToBucket(newName);
            };
        }
    }

    private void OnClick()
    {
        // The popup's static properties are overwritten by whichever cell was clicked last.
        PopUpForBrickTexture.CurrentPalette = this.CurrentPalette;
        PopUpForBrickTexture.CurrentItem = this.bucketItem;
    }


    private void Start()
    {
        // Only the hierarchical menu handler is subscribed here.
        this.GetComponent<SBPopupListRoot>().onSelectMenuItemWithHistory += this.OnSelectionPopUpMenuItemWithHierarchy;

        Transform trans = this.transform.Find("CollapsingSprite");
        if (trans != null)
        {
            m_CollapsingSprite = trans.GetComponent<UISprite>();
            // Toggling only flips IsExpanding and refreshes the icon; it does not redraw or
            // re-filter the palette from here.
            m_CollapsingSprite.GetComponent<UIEventListener>().onClick += (obj) =>
            {
                if (BucketItem != null)
                {
                    BucketItem.IsExpanding = !BucketItem.IsExpanding;
                }

                UpdateCollapsingSprite();
            };
        }
        trans = this.transform.Find("CollapsingBackground");
        if (trans != null)
        {
            m_CollapsingBGSprite = trans.GetComponent<UISprite>();
        }

        trans = this.transform.Find("background");
        if (trans != null)
        {
            m_backgroundSprite = trans.GetComponent<UISprite>();
        }
        // The "Desc" child must exist; only its "Sprite" child is optional.
        trans = this.transform.Find("Desc").Find("Sprite");
        if (trans != null)
        {
            m_labelBackgroundSprite = trans.GetComponent<UISprite>();
        }

        // This applies the colours for an item that was assigned before Start found the sprites.
        this.UpdateCollapsingSprite();

        if (this.IsNeedReDraw)
        {
            this.ReDraw();
        }
    }

    public void UpdateQtyInfo()
    {
        if (bucketItem == null)
        {
            return;
        }

        // Remaining quantity is qty minus usedQty. Any non-zero result is shown, including
        // negatives: qty 3 with 5 used shows "-2x", while zero hides the label.
        if ((bucketItem.qty - bucketItem.usedQty) != 0)
        {
            this.m_Label_Qty.text = (bucketItem.qty - bucketItem.usedQty).ToString() + "x";
            this.m_Label_Qty.gameObject.SetActive(true);
            return;
        }

        this.m_Label_Qty.gameObject.SetActive(false);
    }
}
