/*
 * Edits the loaded file's page setup: paper type, orientation, custom size, margins, length unit
 * and RGB or CMYK color table. Start copies the stored PageSetupData into private fields, and
 * every control handler changes only those copies. Apply writes them back, reloads the custom
 * color definitions, clears cached colors, materials and textures, resizes the page view and marks
 * all page cards for rebuilding. Cancel and Close discard the copies. Start reads through the
 * service given to Init, so Init must run first.
 */
using System;
using System.IO;
using UnityEngine;
using StudioZenject = Script.StudioZenject;

public class Ins_PageSetupDialog : MonoBehaviour
{
    public delegate void BoolDelegate(bool value);
    
    /// <summary>
    /// In millimeter mode the inputs show centimeters: stored values are multiplied by 0.1 for
    /// display and typed values by 10 when stored.
    /// </summary>
    private const float MULTIPLIER_MM_TO_CM = 0.1f;
    private const float MULTIPLIER_CM_TO_MM = 10f;
    
    public SBTabControl ColorTableTabControl;
    public SBButton m_Button_EditColorTable;
    private SBButton m_Button_switchWidthHeight;
    /// <summary>
    /// Held in the current length unit, and in millimeters (not the centimeters shown) when that
    /// unit is millimeters.
    /// </summary>
    private Vector2 m_customSize;
    private UIInput m_Input_customSizeHeight;
    private UIInput m_Input_customSizeWidth;
    private UIInput m_Input_marginsBottom;
    private UIInput m_Input_marginsLeft;
    private UIInput m_Input_marginsRight;
    private UIInput m_Input_marginsTop;
    private bool m_isPortrait;
    /// <summary>
    /// x, y, z and w are the top, bottom, left and right margins, in the same unit as m_customSize.
    /// </summary>
    private Vector4 m_margins;
    private Ins_PageSetupData.PaperT m_paperType;
    private Ins_StyleHelper.LengthUnitT m_unitType;
    private bool m_useCMYK;
    /// <summary>
    /// Called with true on Apply and false on Cancel or Close.
    /// </summary>
    public BoolDelegate onSubmit;
    public SBPopupListRoot PaperSizePopupListRoot;
    public SBTabControl UnitsTabControl;
    
    private Script.Services.ILoadedFileService _loadedFileService;
    private StudioPathInfoManager _studioPathInfoManager;
    private Script.Supports.IColorLibrary _colorLibrary;
    private Zenject.SignalBus _signalBus;
    
    private void OnDestroy()
    {
        UICamera.filterEventNotifyByTag.Remove("PopUpDialog");
        PanelForOverlay.HideShadow();
    }

    private void Start()
    {
        UICamera.filterEventNotifyByTag.Add("PopUpDialog");
        initComponents();
        initEventHandler();

        var pageSetupData = _loadedFileService.LoadedFile.InsData.PageSetupData;
        m_paperType = pageSetupData.PaperType;
        m_unitType = pageSetupData.LengthUnit;
        m_customSize = pageSetupData.CustomSize;
        m_isPortrait = pageSetupData.IsPortrait;
        m_margins = pageSetupData.Margins;
        m_useCMYK = pageSetupData.UseCMYKColorTable;
        // Selecting the paper type also runs UpdatePageSize, which fills the size inputs.
        OnSelectPaperType(m_paperType.ToString());
        // The tab index is the numeric value of the length unit enum, so the tabs must follow the
        // enum order; OnChangeUnit casts back the same way.
        UnitsTabControl.SetActiveTab((int) m_unitType, true);
        // Tab 1 is the CMYK table and tab 0 the RGB table, matching OnChangeColorTable.
        ColorTableTabControl.SetActiveTab(m_useCMYK ? 1 : 0, true);
        UpdatePageSize();
        UpdateMargins();
        PanelForOverlay.ShowShadow();
    }

    private void initComponents()
    {
        // Controls are found by fixed child paths, so renaming or moving them in the prefab makes
        // these lookups fail with a NullReferenceException.
        var panel = transform.Find("Panel");
        var customSizeContainer = panel.Find("Container").Find("CustomSize");
        m_Input_customSizeWidth = customSizeContainer.Find("Width").Find("Input").GetComponent<UIInput>();
        m_Input_customSizeHeight = customSizeContainer.Find("Height").Find("Input").GetComponent<UIInput>();
        m_Button_switchWidthHeight = customSizeContainer.Find("Switch").GetComponent<SBButton>();

        var marginsContainer = panel.Find("Container").Find("Margins");
        m_Input_marginsTop = marginsContainer.Find("Top").Find("Input").GetComponent<UIInput>();
        m_Input_marginsBottom = marginsContainer.Find("Bottom").Find("Input").GetComponent<UIInput>();
        m_Input_marginsLeft = marginsContainer.Find("Left").Find("Input").GetComponent<UIInput>();
        m_Input_marginsRight = marginsContainer.Find("Right").Find("Input").GetComponent<UIInput>();

        foreach (object paperType in Enum.GetValues(typeof(Ins_PageSetupData.PaperT)))
        {
            // Menu items are the enum names, and OnSelectPaperType parses a chosen name back with
            // Enum.Parse, so any other text would throw.
            PaperSizePopupListRoot.subItems.Add(paperType.ToString());
        }
    }

    private void initEventHandler()
    {
        var apply = transform.Find("Panel").Find("Apply").GetComponent<SBButton>();
        var cancel = transform.Find("Panel").Find("Cancel").GetComponent<SBButton>();
        var close = transform.Find("Panel").Find("Title").Find("Close").GetComponent<SBButton>();

        EventDelegate.Add(apply.onClick, new EventDelegate.Callback(OnClickApply));
        EventDelegate.Add(cancel.onClick, new EventDelegate.Callback(OnClickCancel));
        EventDelegate.Add(close.onClick, new EventDelegate.Callback(OnClickCancel));

        PaperSizePopupListRoot.onPopup = new SBPopupListRoot.VoidDelegate(OnPopupPaperSize);
        PaperSizePopupListRoot.onSelectMenuItem = delegate (SBMenuItem menuItem)
        {
            OnSelectPaperType(menuItem.name);
        };
        
        UnitsTabControl.onActived += OnChangeUnit;
        EventDelegate.Add(m_Input_customSizeWidth.onChange, new EventDelegate.Callback(OnChangeCustomSize));
        EventDelegate.Add(m_Input_customSizeHeight.onChange, new EventDelegate.Callback(OnChangeCustomSize));
        EventDelegate.Add(m_Input_customSizeWidth.onDeselected, new EventDelegate.Callback(OnConfirmChangeCustomSize));
        EventDelegate.Add(m_Input_customSizeHeight.onDeselected, new EventDelegate.Callback(OnConfirmChangeCustomSize));
        // Flips orientation only; the stored custom size stays as it is and UpdatePageSize shows
        // the two values swapped.
        EventDelegate.Add(m_Button_switchWidthHeight.onClick, delegate
        {
            m_isPortrait = !m_isPortrait;
            UpdatePageSize();
        });
        EventDelegate.Add(m_Input_marginsTop.onChange, new EventDelegate.Callback(OnChangeMargins));
        EventDelegate.Add(m_Input_marginsBottom.onChange, new EventDelegate.Callback(OnChangeMargins));
        EventDelegate.Add(m_Input_marginsLeft.onChange, new EventDelegate.Callback(OnChangeMargins));
        EventDelegate.Add(m_Input_marginsRight.onChange, new EventDelegate.Callback(OnChangeMargins));

        ColorTableTabControl.onActived += OnChangeColorTable;
        EventDelegate.Add(m_Button_EditColorTable.onClick, new EventDelegate.Callback(EditCustomColorDefinitionFile));
    }

    private void OnClickApply()
    {
        try
        {
            // A failure to read the custom color definitions is only logged and the rest of Apply
            // still runs.
            _colorLibrary.LoadCustomColorDefinitionFromUserLocalPaths();
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }

        // Runs before the fields are written back, so a handler that reads PageSetupData here
        // still sees the previous values.
        if (onSubmit != null)
        {
            onSubmit(true);
        }

        
        var pageSetupData = _loadedFileService.LoadedFile.InsData.PageSetupData;
        pageSetupData.PaperType = m_paperType;
        pageSetupData.IsPortrait = m_isPortrait;
        pageSetupData.LengthUnit = m_unitType;
        pageSetupData.CustomSize = m_customSize;
        pageSetupData.Margins = m_margins;
        pageSetupData.UseCMYKColorTable = m_useCMYK;

        var oldUseCMYK = Ins_DrawableElement.UseCMYKColor;
        Ins_DrawableElement.UseCMYKColor = m_useCMYK;
        // The color map is cleared and ColorMapChangedSignal fired only when the RGB or CMYK
        // choice actually changed.
        if (oldUseCMYK != m_useCMYK)
        {
            Ins_DrawableElement.ClearCachedColorMap();
            _signalBus.Fire(new StudioZenject.Signals.ColorMapChangedSignal());
        }

        DrawableElement.ClearCachedMaterials();
        RenderTextureGenerator.ClearCache();

        // The page view works in pixels, so size and margins are converted from the chosen unit
        // before being passed on.
        var pageSize = Ins_PageSetupData.GetPageSize(m_paperType, Ins_StyleHelper.LengthUnitT.Pixels, m_isPortrait, pageSetupData.CustomSize, m_unitType);
        var margins = m_margins * Ins_StyleHelper.LengthUnit.GetMultiplier(m_unitType, Ins_StyleHelper.LengthUnitT.Pixels);

        if (Ins_PageDesign_PageView.Current != null)
        {
            Ins_PageDesign_PageView.Current.SetPageSize(pageSize, margins);
        }

        if (Ins_PageDesign_PageCardList.Current != null)
        {
            foreach (Ins_PageDesign_PageItemMeta pageMeta in Ins_PageDesign_PageCardList.Current.PageItemMetaList)
            {
                foreach (Ins_PageDesign_SlotItemMeta slotMeta in pageMeta.SlotMetaList)
                {
                    // Only slots that hold a step have a cached texture to clear.
                    if(slotMeta.Contents.StepMeta != null)
                    {
                        slotMeta.Contents.StepMeta.ClearCachedTexture();

                        // カメラの予想移動方向に関する情報を初期化で再生成してもらう（変更前PageSetupDataでCachedが作られてしまっているため、作成時と報の値が乖離するのを回避するため）
                        slotMeta.Contents.StepMeta.CachedStepItemData.DefaultCameraControlInfo = null;
                    }
                }
            }

            // Every page card is rebuilt, since all of them were drawn with the old page size.
            Ins_PageDesign_PageCardList.Current.SetIsNeedRebuildAll(true);
        }

        Ins_DrawableElement.ClearCachedColorMap();
        if (Ins_StepEditor.Current != null)
        {
            Ins_StepEditor.Current.NotifyCurrentStepModified();
        }

        Destroy(gameObject);
    }

    private void OnClickCancel()
    {
        if (onSubmit != null)
        {
            onSubmit(false);
        }

        Destroy(gameObject);
    }

    /// <summary>
    /// Sets the popup's scroll panel to no clip softness and depth 22, and passes the current paper
    /// type name to each menu item's showIcon.
    /// </summary>
    private void OnPopupPaperSize()
    {
        var panel = PaperSizePopupListRoot.PopUpGO.transform.Find("Scroll View").GetComponent<UIPanel>();
        panel.clipSoftness = Vector2.zero;
        panel.depth = 22;
        var components = PaperSizePopupListRoot.PopUpGO.GetComponent<SBPopUpList>().GetMenuItems();
        var record = m_paperType.ToString();
        foreach (Transform transform in components)
        {
            transform.GetComponent<SBMenuItem_Style8>().showIcon(record);
        }
    }

    private void OnSelectPaperType(string name)
    {
        // Throws when the name is not a PaperT member; callers pass enum names only.
        m_paperType = (Ins_PageSetupData.PaperT) Enum.Parse(typeof (Ins_PageSetupData.PaperT), name);
        PaperSizePopupListRoot.transform.Find("name").GetComponent<UILabel>().text = name;
        UpdatePageSize();
    }

    private void UpdatePageSize()
    {
        // Gets the size in the current unit; for a preset paper the stored custom size is passed
        // but the paper type decides the result.
        var value = Ins_PageSetupData.GetPageSize(m_paperType, m_unitType, m_isPortrait, m_customSize, m_unitType);
        var isPixels = m_unitType == Ins_StyleHelper.LengthUnitT.Pixels;
        if (!isPixels)
        {
            value = Ins_StyleHelper.LengthUnit.ConvertUnits(value, m_unitType, m_unitType, 3);
        }
        else
        {
            // Pixel sizes are shown as whole numbers, in line with the integer validation set
            // below.
            value.x = Mathf.RoundToInt(value.x);
            value.y = Mathf.RoundToInt(value.y);
        }

        if(m_unitType == Ins_StyleHelper.LengthUnitT.Millimeters)
        {
            // cmに変換
            value *= MULTIPLIER_MM_TO_CM;
        }

        var validation = isPixels ? UIInput.Validation.Integer : UIInput.Validation.Float;
        m_Input_customSizeWidth.validation = validation;
        m_Input_customSizeHeight.validation = validation;

        // A field the user is typing in is not overwritten, because the change handlers call back
        // into this method on every keystroke.
        if (!m_Input_customSizeWidth.isSelected)
        {
            // Passing false to UIInput.Set skips the onChange notification, so filling the field
            // does not re-enter OnChangeCustomSize.
            m_Input_customSizeWidth.Set(value.x.ToString(), false);
        }

        if (!m_Input_customSizeHeight.isSelected)
        {
            m_Input_customSizeHeight.Set(value.y.ToString(), false);
        }
    }

    /// <summary>
    /// Shows margins with 0 decimals in pixels and 2 otherwise; for example a stored 12.34 mm shows
    /// as "1.23" centimeters.
    /// </summary>
    private void UpdateMargins()
    {
        var isPixels = m_unitType == Ins_StyleHelper.LengthUnitT.Pixels;
        var validation = isPixels ? UIInput.Validation.Integer : UIInput.Validation.Float;
        m_Input_marginsTop.validation = validation;
        m_Input_marginsBottom.validation = validation;
        m_Input_marginsLeft.validation = validation;
        m_Input_marginsRight.validation = validation;

        var value = m_margins;
        if (m_unitType == Ins_StyleHelper.LengthUnitT.Millimeters)
        {
            value *= MULTIPLIER_MM_TO_CM;
        }

        m_Input_marginsTop.Set(Math.Round(value.x, (isPixels ? 0 : 2)).ToString(), false);
        m_Input_marginsBottom.Set(Math.Round(value.y, (isPixels ? 0 : 2)).ToString(), false);
        m_Input_marginsLeft.Set(Math.Round(value.z, (isPixels ? 0 : 2)).ToString(), false);
        m_Input_marginsRight.Set(Math.Round(value.w, (isPixels ? 0 : 2)).ToString(), false);
    }

    /// <summary>
    /// Converts the stored values from the old unit to the new one before m_unitType is replaced,
    /// because the conversion reads the old unit from it.
    /// </summary>
    private void OnChangeUnit(int index)
    {
        var newUnitType = (Ins_StyleHelper.LengthUnitT) index;
        // The custom size is converted only when Custom is selected; preset sizes come from the
        // paper type.
        if (m_paperType == Ins_PageSetupData.PaperT.Custom)
        {
            m_customSize = Ins_StyleHelper.LengthUnit.ConvertUnits(m_customSize, m_unitType, newUnitType);
        }
        m_margins = Ins_StyleHelper.LengthUnit.ConvertUnits(m_margins, m_unitType, newUnitType);

        m_unitType = newUnitType;
        UpdatePageSize();
        UpdateMargins();
    }

    private void OnChangeColorTable(int index)
    {
        m_useCMYK = index == 1;
    }

    /// <summary>
    /// Fires on every text change; it returns when neither size field is focused, which also stops
    /// the programmatic updates from UpdatePageSize from coming back here.
    /// </summary>
    private void OnChangeCustomSize()
    {
        if (!m_Input_customSizeWidth.isSelected && !m_Input_customSizeHeight.isSelected)
        {
            return;
        }

        try
        {
            // float.Parse throws on partial text such as "" or "-", and the empty catch then keeps
            // the previous size until the text parses.
            float width = float.Parse(m_Input_customSizeWidth.value);
            float height = float.Parse(m_Input_customSizeHeight.value);

            var minInMM = MULTIPLIER_CM_TO_MM;
            // The lower bound is 10 pixels and the upper bound MaxPageSizeInPixel pixels, both
            // converted into the current unit before clamping.
            var minValue = Ins_StyleHelper.LengthUnit.ConvertUnits(minInMM, Ins_StyleHelper.LengthUnitT.Pixels, m_unitType);

            var maxValue = Ins_StyleHelper.LengthUnit.ConvertUnits((float)Ins_PageSetupData.MaxPageSizeInPixel, Ins_StyleHelper.LengthUnitT.Pixels, m_unitType);

            width = Mathf.Max(Mathf.Min(width, maxValue), minValue);
            height = Mathf.Max(Mathf.Min(height, maxValue), minValue);

            // In landscape the typed width and height are stored swapped, in line with the swapped
            // display UpdatePageSize gives for that orientation.
            if (m_isPortrait)
            {
                m_customSize.x = width;
                m_customSize.y = height;
            }
            else
            {
                m_customSize.x = height;
                m_customSize.y = width;
            }

            if(m_unitType == Ins_StyleHelper.LengthUnitT.Millimeters)
            {
                m_customSize *= MULTIPLIER_CM_TO_MM;
            }

            // Any edit switches the paper type to Custom, which updates the popup label and
            // refreshes whichever size field is not focused.
            OnSelectPaperType(Ins_PageSetupData.PaperT.Custom.ToString());
        }
        catch
        {
        }
    }

    /// <summary>
    /// Same parsing and clamping as OnChangeCustomSize but runs when a field loses focus and
    /// without the focus check; with both fields unfocused, UpdatePageSize then rewrites them with
    /// the clamped values.
    /// </summary>
    private void OnConfirmChangeCustomSize()
    {
        try
        {
            float width = float.Parse(m_Input_customSizeWidth.value);
            float height = float.Parse(m_Input_customSizeHeight.value);

            var minInMM = MULTIPLIER_CM_TO_MM;
            var minValue = Ins_StyleHelper.LengthUnit.ConvertUnits(minInMM, Ins_StyleHelper.LengthUnitT.Pixels, m_unitType);

            var maxValue = Ins_StyleHelper.LengthUnit.ConvertUnits((float)Ins_PageSetupData.MaxPageSizeInPixel, Ins_StyleHelper.LengthUnitT.Pixels, m_unitType);

            width = Mathf.Max(Mathf.Min(width, maxValue), minValue);
            height = Mathf.Max(Mathf.Min(height, maxValue), minValue);

            if (m_isPortrait)
            {
                m_customSize.x = width;
                m_customSize.y = height;
            }
            else
            {
                m_customSize.x = height;
                m_customSize.y = width;
            }

            if (m_unitType == Ins_StyleHelper.LengthUnitT.Millimeters)
            {
                m_customSize *= MULTIPLIER_CM_TO_MM;
            }

            OnSelectPaperType(Ins_PageSetupData.PaperT.Custom.ToString());
        }
        catch
        {
        }
    }

    private void OnChangeMargins()
    {
        if (!m_Input_marginsTop.isSelected && !m_Input_marginsBottom.isSelected && !m_Input_marginsLeft.isSelected && !m_Input_marginsRight.isSelected)
        {
            return;
        }

        try
        {
            // Negative margins become 0. All four fields are parsed before any is stored, so one
            // unparseable field leaves all four margins unchanged.
            float top = Mathf.Max(0, float.Parse(m_Input_marginsTop.value));
            float bottom = Mathf.Max(0, float.Parse(m_Input_marginsBottom.value));
            float left = Mathf.Max(0, float.Parse(m_Input_marginsLeft.value));
            float right = Mathf.Max(0, float.Parse(m_Input_marginsRight.value));

            m_margins.x = top;
            m_margins.y = bottom;
            m_margins.z = left;
            m_margins.w = right;

            if (m_unitType == Ins_StyleHelper.LengthUnitT.Millimeters)
            {
                // Scales the whole vector after the four values are set, turning the centimeters
                // shown into stored millimeters.
                m_margins *= MULTIPLIER_CM_TO_MM;
            }
        }
        catch
        {
        }
    }

    private void EditCustomColorDefinitionFile()
    {
        var filePath = _colorLibrary.CachedCustomColorDefinitionFilePath;
        // If no user copy exists yet, the default definition file from the application data
        // directory is copied there before it is opened.
        if(File.Exists(filePath) == false)
        {
            File.Copy(_studioPathInfoManager.ApplicationDataDirectory + "CustomColorDefinition.txt", filePath);
        }
        string url = "file://" + filePath;

        if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer)
        {
            // On macOS spaces in the path are written as %20 before the file URL is opened.
            url = url.Replace(" ", "%20");
        }
        Application.OpenURL(url);
    }

    /// <summary>
    /// Called by Zenject when the factory creates the dialog, which sets the services that Start
    /// and Apply use.
    /// </summary>
    [Zenject.Inject]
    public void Init(
        Script.Services.ILoadedFileService loadedFileService,
        StudioPathInfoManager studioPathInfoManager,
        Script.Supports.IColorLibrary colorLibrary,
        Zenject.SignalBus signalBus)
    {
        _loadedFileService = loadedFileService;
        _studioPathInfoManager = studioPathInfoManager;
        _colorLibrary = colorLibrary;
        _signalBus = signalBus;
    }
}
