/*
 * Shows a draggable preferences window that lists the user's brick palettes and offers ways to add
 * new ones. Start parents the window under PanelForOverlay, keeps dragging inside the first UI
 * root panel, shows a shadow just below the window, wires the handlers and fills the list. The
 * list skips built-in, contest and collection palettes, and it is rebuilt whenever PaletteDataBase
 * reports a change. The add menu can create an empty palette, import a wanted-list XML with or
 * without quantities, or switch to the home screen's set tab, possibly after a confirmation
 * dialog. Zenject injects the services through Init.
 */
using Script.Preference;
using Script.Preference.Framework;
using Script.Services;
using Script.UI_Script;
using Script.UI_Script.PopUpDialog;
using Script.UI_Script.Toolkit.Controllers.HomeScreen;
using UnityEngine;
using Zenject;

public class BuildingPalette_Config : MonoBehaviour
{
    /// <summary>
    /// s_DialogData holds the confirmation dialog contents shown before switching to the set tab.
    /// It is shared by all windows.
    /// </summary>
    private static readonly YesNoDialogInitializationData s_DialogData = new YesNoDialogInitializationData()
    {
        Text = "This will bring up the 'Import LEGO Sets' tab of the welcome screen. When you find a set you wish to import, select the \"Import as a palette\" option.",
        Title = "Switching to the Welcome Screen",
        YesText = "OK, proceed",
        NoText = "Cancel",
        CenterAlign = false,
        PanelForOverlay = PanelForOverlayT.PanelForOverlayDepth1,
        SpaceY = 0
    };

    public UIFlow flowlayout;
    public SBPopupListRoot m_popupListRoot = null;
    public UIScrollView m_scrollView;

    /// <summary>
    /// paletteItemPrefFab is loaded on the first use in instantiateFolderItem and kept for later
    /// rebuilds.
    /// </summary>
    GameObject paletteItemPrefFab = null;

    private IPreference<bool> _dontShowAgainPreference;
    
    private IHomeScreenController.Factory _homeScreenControllerFactory;
    
    private IShadowRoot _shadowRoot;
    
    private YesNoDialogWithDontShowAgainCheckBox_Factory _yesNoDialogFactory;

    public static BuildingPalette_Config Instantiate()
    {
        GameObject gameObject = GameObject.Instantiate(Resources.Load("PreferencesWindowForBuildingPalette")) as GameObject;
        BuildingPalette_Config buildingPaletteConfig = gameObject.GetComponent<BuildingPalette_Config>();

        return buildingPaletteConfig;
    }
    
    void Start()
    {
        GameObject gameObjectForOverlay = GameObject.Find("PanelForOverlay");
        // Start needs an object named PanelForOverlay in the scene.
        transform.SetParent(gameObjectForOverlay.transform);
        transform.localScale = Vector3.one;
        transform.localPosition = Vector3.zero;
     
        UIWidget uiWidget = GetComponent<UIWidget>();

        UIDragObject dragObject = transform.Find("Title").GetComponent<UIDragObject>();
        dragObject.restrictWithinPanel = true;
        dragObject.contentRect = uiWidget;
        // Dragging is limited to the panel of the first UIRoot in UIRoot.list.
        dragObject.panelRegion = UIRoot.list[0].GetComponent<UIPanel>();
 
        BlockUIInput(gameObjectForOverlay, uiWidget);
        initEventHandler();
        updateFolderList();
    }

    protected void BlockUIInput(GameObject gameObjectForOverlay, UIWidget widgetMain)
    {
        int depth = 0;
        if (gameObjectForOverlay != null)
        {
            depth = gameObjectForOverlay.GetComponent<UIPanel>().depth;
        }

        // The shadow depth is one below the window's depth plus the overlay panel's depth. For
        // example, window depth 10 in a panel of depth 5 gives 14. Without an overlay object the
        // panel depth counts as 0.
        int blackOverlayDepth = widgetMain.depth + depth - 1;

        _shadowRoot.Show(blackOverlayDepth, this.tag, true);
    }
    
    void OnClickNewEmptyPalette()
    {
        // The first free name is picked, trying "Custom Palette", then "Custom Palette 1", "Custom
        // Palette 2", and so on.
        string name = "Custom Palette";
        int idx = 1;
        while (PaletteDataBase.Instance.IsNewPaletteName(name) == false)
        {
            name = "Custom Palette " + (idx++).ToString();
        }

        BrickPalette brickPalette = PaletteDataBase.Instance.createNewPalette(name);
        BuildingPalette_FolderItem item = instantiateFolderItem(brickPalette);
        // The new entry goes straight into rename mode.
        item.OnClickRename();

        flowlayout.Reposition();
    }

    void OnClickImportingWantedListXml(bool withQuantity = false)
    {
        // The callback runs with the chosen path after the file dialog offers only xml files.
        FileBrowserHelper.Current.OpenDialog("Import a wanted list", new string[] { "xml" }, "Import",
            (filePath) =>
            {
                string fileString = System.IO.File.ReadAllText(filePath);
                // The parsed result maps each part to its quantity. A null or empty result shows
                // an error and creates no palette.
                var parsedData = PriviNexManager.Instance.ParseWantedListXMLString(fileString, 1);

                if (parsedData == null || parsedData.Count == 0)
                {
                    OkayWindow.Instantiate("Invalid xml. \nPlease check the contents", "Error", true, null, 0);
                    return;
                }

                string name = System.IO.Path.GetFileNameWithoutExtension(filePath);
                int idx = 1;
                // Here the number is appended to the current name. A taken "list" becomes "list1",
                // then if needed "list12", then "list123".
                while (PaletteDataBase.Instance.IsNewPaletteName(name) == false)
                {
                    name = name + (idx++).ToString();
                }

                BrickPalette brickPalette = PaletteDataBase.Instance.createNewPalette(name);

                // The palette's root bucket is filled directly as a loaded, coloured, non-category
                // list. Brick counting is on only when quantities are imported.
                Bucket bucket = brickPalette.RootBucket;
                bucket.IsLoaded = true;
                bucket.BucketName = name;
                bucket.IsCategory = false;
                bucket.IsHavingColoredBricks = true;

                bucket.IsUsingBrickCounting = withQuantity;
                    
                foreach (LDrawPart part in parsedData.Keys)
                {
                    // Parts with no mapping info are skipped.
                    PartInfo info = PartIdInfoManager.Instance.GetFirstMappingInfoFromLDraw(part.PartName);

                    if (info != null)
                    {
                        BucketItem created = new BucketItem();

                        created.ColorCode = part.ColorCode;
                        created.ModelFileName = part.PartName;
                        created.Description = info.description;
                        created.ModelName = info.blItemNo;

                        if (withQuantity)
                        {
                            created.qty = parsedData[part];
                        }

                        bucket.AddItem(created, false, true);
                    }
                }

                // The cache is updated once, after all items have been added.
                bucket.UpdateCache();
            });
    }

    /// <summary>
    /// handleAddingMethodSelected matches menu entries by their exact OriginalText. The set-import
    /// entry's text ends with a space.
    /// </summary>
    void handleAddingMethodSelected(SBMenuItem item)
    {
        if (item.OriginalText == "Create an empty palette")
        {
            OnClickNewEmptyPalette();
            return;
        }
        if (item.OriginalText == "Import a store inventory")
        {
            return;
        }
        if (item.OriginalText == "Import a wanted list xml w/o quantity")
        {
            OnClickImportingWantedListXml(false);
            return;
        }
        if (item.OriginalText == "Import a wanted list xml w/ quantity")
        {
            OnClickImportingWantedListXml(true);
            return;
        }
        if (item.OriginalText == "Import a LEGO® set ")
        {
            // Once "don't show again" is stored, the dialog is skipped.
            if (_dontShowAgainPreference.Value)
            {
                OpenLEGOSetsTab();
            }
            else
            {
                // The window is hidden while the dialog is open. Cancel, or a "no" submit, shows
                // it again if the window still exists.
                base.gameObject.SetActive(false);
                
                YesNoDialogWithDontShowAgainCheckBox createdYesNoDiaglog = _yesNoDialogFactory.Create(s_DialogData);
                
                // The checkbox writes the preference as soon as it changes, whether or not the
                // user proceeds.
                createdYesNoDiaglog.OnClickDontShowAgain += value => { _dontShowAgainPreference.Value = value; };

                createdYesNoDiaglog.OnCancel += () =>
                {
                    if (base.gameObject != null)
                    {
                        base.gameObject.SetActive(true);
                    }
                };
                
                createdYesNoDiaglog.OnSubmit += value =>
                {
                    if (value)
                    {
                        OpenLEGOSetsTab();
                    }
                    else
                    {
                        if (base.gameObject != null)
                        {
                            base.gameObject.SetActive(true);
                        }
                    }
                };
            }
        }
    }

    /// <summary>
    /// The window is destroyed before the home screen goes to the set tab.
    /// </summary>
    void OpenLEGOSetsTab()
    {
        OnHandleClose();
        _homeScreenControllerFactory.Create().GoToLEGOSetsTab();
    }

    void initEventHandler()
    {
        EventDelegate.Add(transform.Find("Title").Find("CloseButton").GetComponent<UIButton>().onClick, this.OnHandleClose);
        // m_popupListRoot is public and must be assigned on the prefab.
        m_popupListRoot.onSelectMenuItem = this.handleAddingMethodSelected;
        // Each database change rebuilds the list. OnDestroy removes the subscription.
        PaletteDataBase.Instance.onPaletteDataBaseChanged += this.updateFolderList;
    }

    /// <summary>
    /// Each entry's label and object name are the palette name. Callers reposition flowlayout
    /// afterwards.
    /// </summary>
    BuildingPalette_FolderItem instantiateFolderItem(BrickPalette palette)
    {
        if (paletteItemPrefFab == null)
        {
            paletteItemPrefFab = Resources.Load("BuildingPalette_PaletteItem") as GameObject;
        }

        GameObject go = GameObject.Instantiate(paletteItemPrefFab);

        var label = go.transform.Find("Label").GetComponent<UILabel>();
        label.text = palette.Name;
        go.name = palette.Name;
                    
        go.transform.SetParent(this.flowlayout.transform);
        go.transform.localScale = Vector3.one;
        go.transform.localPosition = Vector3.zero;

        BuildingPalette_FolderItem folderItem = go.GetComponent<BuildingPalette_FolderItem>();
        folderItem.BrickPalette = palette;
        
        return folderItem;
    }
    
    void updateFolderList()
    {
        // DestroyImmediate removes the old entries before the Reposition call below.
        foreach (var t in flowlayout.GetChildList())
        {
            DestroyImmediate(t.gameObject);
        }

        foreach (BrickPalette palette in PaletteDataBase.Instance.Palettes)
        {
            // Built-in palettes (recent, new, custom, master and hidden parts), contest palettes
            // and collection palettes are left out of the list.
            if(palette != PaletteDataBase.Instance.Recent &&
                palette != PaletteDataBase.Instance.NewParts &&
                palette != PaletteDataBase.Instance.CustomParts &&
                palette != PaletteDataBase.Instance.MasterPalette &&
                palette != PaletteDataBase.Instance.HiddenParts &&
                palette.IsAContestPalette == false &&
                palette.IsMyCollectionPalette == false)
            {
                instantiateFolderItem(palette);
            }
        }

        this.flowlayout.Reposition();
        m_scrollView.ResetPosition();
    }
    
    void OnDestroy()
    {
        // PaletteDataBase.Instance is checked because it may already be gone. The shadow shown in
        // Start is hidden together with the window.
        if (PaletteDataBase.Instance != null)
        {
            PaletteDataBase.Instance.onPaletteDataBaseChanged -= this.updateFolderList;
        }
        
        _shadowRoot.Hide();
    }

    /// <summary>
    /// OnHandleClose destroys the window, and OnDestroy does the cleanup.
    /// </summary>
    public void OnHandleClose()
    {
        Destroy(this.gameObject);
    }

    /// <summary>
    /// Init must run before Start, because Start shows the shadow through _shadowRoot.
    /// </summary>
    [Inject]
    public void Init(
        IHomeScreenController.Factory homeScreenControllerFactory,
        YesNoDialogWithDontShowAgainCheckBox_Factory yesNoDialogFactory,
        YesNoDialogDontShowAgainPreferences dontShowAgainPreferences,
        IShadowRoot shadowRoot)
    {
        _homeScreenControllerFactory = homeScreenControllerFactory;
        _yesNoDialogFactory = yesNoDialogFactory;
        // Only the "don't show" preference for the set-palette message is kept from
        // dontShowAgainPreferences.
        _dontShowAgainPreference = dontShowAgainPreferences.DontShowLEGOSetPaletteMessage;
        _shadowRoot = shadowRoot;
    }
}
