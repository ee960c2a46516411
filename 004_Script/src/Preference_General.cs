/*
 * Drives the General page of the preferences window: it finds its widgets by child name, fills
 * them from the shared config and the injected baseplate preferences, and wires click and input
 * handlers that write straight back to those stores. Start must run getComponents, then
 * initComponenets, then initEventListener, because each step uses the Transforms or snapshot
 * values set by the one before. initComponenets records a snapshot of several settings, which
 * HandleCancel writes back when the window raises OnCancel. Handlers that change currency, price
 * guide, baseplate or expand mode also set preferencesWindow.IsChanged when a window is present.
 */
using Script.Preference;
using Script.Preference.Framework;
using Script.Preference.PreferenceTypes;
using UnityEngine;
using Zenject;

public class Preference_General : MonoBehaviour
{
    /// <summary>
    /// Set by the Zenject Init method and read from Start onward, so injection must have happened
    /// before Start runs.
    /// </summary>
    private IBasePlatePreferences _basePlatePreferences;
    SBButton autoRecovoery_CheckBox;
    Transform baseplate_autoResizeChooseSizeRadio_Tr;
    Transform baseplate_autoResizeOnRadio_Tr;
    Transform baseplate_Size_Tr;
    UIInput baseplate_SizeXInput;
    UIInput baseplate_SizeZInput;
    SBButton brickInserting_CheckBox;
    Transform currency_DropDownMenu_Tr;
    [SerializeField] Preference_Currency expandAll_DropDown;
    Transform generalSettings_Tr;
    SBButton groundElevation_CheckBox;

    [SerializeField] SBButton GroupSimilarIssuesButton;
    /// <summary>
    /// The m_original fields hold the values captured at the end of initComponenets, and
    /// HandleCancel restores them.
    /// </summary>
    private bool m_originalAutoRecovery;
    private bool m_originalBrickInserting;
    private CurrencyInfo m_originalDefaultCurrency;
    private int m_originalDefaultStudSizeX;
    private int m_originalDefaultStudSizeZ;
    private bool m_originalIsAutoResizable;
    private bool m_originalPriceGuideFallbackOption;
    private bool m_originalPriceGuideIsUsingStock;
    /// <summary>
    /// Serialized, but getComponents falls back to the nearest PreferencesWindow in the parents
    /// when it is left unassigned.
    /// </summary>
    [SerializeField] PreferencesWindow preferencesWindow;
    Transform priceGuide_currentRadio_Tr;
    Transform priceGuide_lastSixMonthsRadio_Tr;
    Transform priceGuide_new_Tr;

    Transform priceGuide_used_Tr;

    [SerializeField] SBButton PriceGuideFallbackOptionCheckBoxButton;

    [SerializeField] SBButton RunPartValidatorButton;

    /// <summary>
    /// Called through preferencesWindow.OnCancel. It writes the snapshot back to the config and to
    /// the baseplate values. The IsAutoSized write also raises ValueChanged, which runs
    /// BasePlateValueChanged and redraws the baseplate widgets.
    /// </summary>
    private void HandleCancel ()
    {
        Preferences.Instance.BelleMexConfig.DefaultCurrency = m_originalDefaultCurrency;
        Preferences.Instance.BelleMexConfig.PriceGuideIsUsingStock = m_originalPriceGuideIsUsingStock;
        Preferences.Instance.BelleMexConfig.IsRepeatToInsertingBrick = m_originalBrickInserting;
        Preferences.Instance.BelleMexConfig.IsEnableAutoRecovery = m_originalAutoRecovery;
        Preferences.Instance.BelleMexConfig.IsEnabledPriceGuideFallBackOption = m_originalPriceGuideFallbackOption;
        _basePlatePreferences.IsAutoSized.Value = m_originalIsAutoResizable ;
        _basePlatePreferences.ManualStudSizeX.Value = m_originalDefaultStudSizeX;
        _basePlatePreferences.ManualStudSizeZ.Value = m_originalDefaultStudSizeZ;
    }

    void Start()
    {
        getComponents();
        initComponenets();
        initEventListener();
    }

    /// <summary>
    /// Subscribed to IsAutoSized.ValueChanged. It ignores both values and redraws the whole
    /// baseplate section, so changes made anywhere, including by HandleCancel, show on this page.
    /// </summary>
    private void BasePlateValueChanged<T>(T oldValue, T newValue)
    {
        updateBaseplateOption();
    }

    /// <summary>
    /// Renders the baseplate section from the stored values. For example, with IsAutoSized true,
    /// AutoResize is checked, ChooseSize is unchecked, the Size object's SBButtonColor components
    /// go to Disabled and the X/Z input colliders are turned off so the fields can't be clicked.
    /// With false, all of these are reversed.
    /// </summary>
    void updateBaseplateOption()
    {
        var isAutoReSizeOn = _basePlatePreferences.IsAutoSized.Value;
        baseplate_autoResizeOnRadio_Tr.Find("RadioButton").GetComponent<SBButton>().IsChecked = isAutoReSizeOn;
        baseplate_autoResizeChooseSizeRadio_Tr.Find("RadioButton").GetComponent<SBButton>().IsChecked = !isAutoReSizeOn;
        // GetComponents reads SBButtonColor components on the Size object itself, not on its
        // children.
        var buttons = baseplate_Size_Tr.GetComponents<SBButtonColor>();
        foreach (var button in buttons)
        {
            button.SetState(isAutoReSizeOn ? SBButtonColor.State.Disabled : SBButtonColor.State.Normal, false);
        }

        baseplate_SizeXInput.GetComponent<BoxCollider>().enabled = !isAutoReSizeOn;
        baseplate_SizeZInput.GetComponent<BoxCollider>().enabled = !isAutoReSizeOn;

        // The inputs always show the stored manual sizes, even while auto-resize is on.
        int studSizeX = _basePlatePreferences.ManualStudSizeX.Value;
        int studSizeZ = _basePlatePreferences.ManualStudSizeZ.Value;
        baseplate_SizeXInput.Set(studSizeX.ToString(), false);
        baseplate_SizeZInput.Set(studSizeZ.ToString(), false);
    }

    /// <summary>
    /// The New/Used pair and the Current/LastSixMonths pair are each driven by one bool, so exactly
    /// one radio in each pair ends up checked.
    /// </summary>
    void updatePriceGuideOption()
    {
        priceGuide_new_Tr.Find("RadioButton").GetComponent<SBButton>().IsChecked =
            Preferences.Instance.BelleMexConfig.PriceGuideIsUsingNew;
        priceGuide_used_Tr.Find("RadioButton").GetComponent<SBButton>().IsChecked =
            !Preferences.Instance.BelleMexConfig.PriceGuideIsUsingNew;
        priceGuide_currentRadio_Tr.Find("RadioButton").GetComponent<SBButton>().IsChecked =
            Preferences.Instance.BelleMexConfig.PriceGuideIsUsingStock;
        priceGuide_lastSixMonthsRadio_Tr.Find("RadioButton").GetComponent<SBButton>().IsChecked =
            !Preferences.Instance.BelleMexConfig.PriceGuideIsUsingStock;
    }

    /// <summary>
    /// Relies on a fixed child hierarchy under "Scroll View/flowLayout". Transform.Find returns
    /// null for a missing name, so the chained Find/GetComponent calls throw if the hierarchy is
    /// renamed.
    /// </summary>
    private void getComponents()
    {
        if (preferencesWindow == null)
            preferencesWindow = GetComponentInParent<PreferencesWindow>();

        var generalSettings_Tr = transform.Find("Scroll View").Find("flowLayout");

        currency_DropDownMenu_Tr = generalSettings_Tr.Find("Currency").Find("PanelforDropDownMenu").Find("DropDownMenuForCurrency");

        var priceGuide_Tr = generalSettings_Tr.Find("PriceGuide");

        priceGuide_new_Tr = priceGuide_Tr.Find("New");
        priceGuide_used_Tr = priceGuide_Tr.Find("Used");
        priceGuide_currentRadio_Tr = priceGuide_Tr.Find("Current");
        priceGuide_lastSixMonthsRadio_Tr = priceGuide_Tr.Find("LastSixMonths");

        var baseplateSettings_Tr = generalSettings_Tr.Find("Baseplate");

        baseplate_autoResizeOnRadio_Tr = baseplateSettings_Tr.Find("AutoResize");
        baseplate_autoResizeChooseSizeRadio_Tr = baseplateSettings_Tr.Find("ChooseSize");
        baseplate_Size_Tr = baseplateSettings_Tr.Find("Size");
        baseplate_SizeXInput = baseplate_Size_Tr.Find("XValue").GetComponent<UIInput>();
        baseplate_SizeZInput = baseplate_Size_Tr.Find("ZValue").GetComponent<UIInput>();

        groundElevation_CheckBox = generalSettings_Tr.Find("Auto Ground Elevation").Find("CheckBox")
            .GetComponent<SBButton>();
        brickInserting_CheckBox = generalSettings_Tr.Find("Brick Inserting").Find("CheckBox").GetComponent<SBButton>();
        autoRecovoery_CheckBox = generalSettings_Tr.Find("Auto Recovery").Find("CheckBox").GetComponent<SBButton>();
    }

    private void initComponenets()
    {
        // When no default currency is stored, the currency with id 1 is used only for the label.
        // The snapshot below still reads the config, so a null currency is restored as null on
        // cancel.
        var currency = Preferences.Instance.BelleMexConfig.DefaultCurrency;

        if (currency == null)
        {
            currency = BLCurrencyInfoManager.Instacne.getCurrencyInfoById(1);
        }

        if (currency != null)
        {
            currency_DropDownMenu_Tr.Find("name").GetComponent<UILabel>().text = currency.name;
        }

        // Every known currency name is appended to the popup's items. Because Start calls this
        // once, the list is built once per component.
        foreach (CurrencyInfo currencyInfo in BLCurrencyInfoManager.Instacne.getCurrencyInfos())
        {
            currency_DropDownMenu_Tr.GetComponent<SBPopupListRoot>().subItems.Add(currencyInfo.name);
        }

        updatePriceGuideOption();
        updateBaseplateOption();

        groundElevation_CheckBox.IsChecked = Preferences.Instance.BelleMexConfig.IsEnableAutoGroundElevation;
        brickInserting_CheckBox.IsChecked = Preferences.Instance.BelleMexConfig.IsRepeatToInsertingBrick;
        autoRecovoery_CheckBox.IsChecked = Preferences.Instance.BelleMexConfig.IsEnableAutoRecovery;

        // The snapshot is taken after the widgets are filled and before any listener exists, so it
        // reflects the stored state when the page opened.
        m_originalDefaultCurrency = Preferences.Instance.BelleMexConfig.DefaultCurrency;
        m_originalPriceGuideIsUsingStock = Preferences.Instance.BelleMexConfig.PriceGuideIsUsingStock;
        m_originalBrickInserting = Preferences.Instance.BelleMexConfig.IsRepeatToInsertingBrick;
        m_originalAutoRecovery = Preferences.Instance.BelleMexConfig.IsEnableAutoRecovery;
        m_originalPriceGuideFallbackOption = Preferences.Instance.BelleMexConfig.IsEnabledPriceGuideFallBackOption;
        m_originalIsAutoResizable = _basePlatePreferences.IsAutoSized.Value;
        m_originalDefaultStudSizeX = _basePlatePreferences.ManualStudSizeX.Value;
        m_originalDefaultStudSizeZ = _basePlatePreferences.ManualStudSizeZ.Value;

        RunPartValidatorButton.IsChecked = Preferences.Instance.BelleMexConfig.RunPartValidatorOnLoad;
        GroupSimilarIssuesButton.IsChecked = Preferences.Instance.BelleMexConfig.GroupSimilarIssues ;
        PriceGuideFallbackOptionCheckBoxButton.IsChecked = Preferences.Instance.BelleMexConfig.IsEnabledPriceGuideFallBackOption;

        // The label text must match the strings compared in the expandAll_DropDown handler, which
        // maps "Expand all" back to true.
        if (Preferences.Instance.BelleMexConfig.ExpandAll)
        {
            expandAll_DropDown.transform.Find("name").GetComponent<UILabel>().text = "Expand all";
        }
        else
        {
            expandAll_DropDown.transform.Find("name").GetComponent<UILabel>().text = "Collapse all";
        }
    }

    private void initEventListener()
    {

        // The chosen menu item is turned back into a CurrencyInfo by its display name.
        currency_DropDownMenu_Tr.GetComponent<Preference_Currency>().onChange += delegate (SBMenuItem menuItem)
        {
            Preferences.Instance.BelleMexConfig.DefaultCurrency =
                BLCurrencyInfoManager.Instacne.getCurrencyInfoByName(menuItem.name);

            if (preferencesWindow != null)
                preferencesWindow.IsChanged = true;
        };

        // Each radio handler returns early when the setting already has the clicked value.
        // Clicking an already checked radio therefore neither redraws nor marks the window
        // changed.
        EventDelegate.Add(baseplate_autoResizeOnRadio_Tr.Find("RadioButton").GetComponent<SBButton>().onClick, () =>
        {
            if (_basePlatePreferences.IsAutoSized.Value)
                return;
            // Setting IsAutoSized also fires ValueChanged, which redraws through
            // BasePlateValueChanged. The explicit redraw that follows draws the same state again.
            _basePlatePreferences.IsAutoSized.Value = true;
            updateBaseplateOption();

            if (preferencesWindow != null)
                preferencesWindow.IsChanged = true;
        });

        EventDelegate.Add(
            baseplate_autoResizeChooseSizeRadio_Tr.Find("RadioButton").GetComponent<SBButton>().onClick, () =>
            {
                if (!_basePlatePreferences.IsAutoSized.Value)
                    return;
                _basePlatePreferences.IsAutoSized.Value = false;
                updateBaseplateOption();

                if (preferencesWindow != null)
                    preferencesWindow.IsChanged = true;
            });

        EventDelegate.Add(priceGuide_new_Tr.Find("RadioButton").GetComponent<SBButton>().onClick, () =>
        {
            if (Preferences.Instance.BelleMexConfig.PriceGuideIsUsingNew)
                return;
            Preferences.Instance.BelleMexConfig.PriceGuideIsUsingNew = true;
            updatePriceGuideOption();

            if (preferencesWindow != null)
                preferencesWindow.IsChanged = true;
        });

        EventDelegate.Add(priceGuide_used_Tr.Find("RadioButton").GetComponent<SBButton>().onClick, () =>
        {
            if (!Preferences.Instance.BelleMexConfig.PriceGuideIsUsingNew)
                return;
            Preferences.Instance.BelleMexConfig.PriceGuideIsUsingNew = false;
            updatePriceGuideOption();

            if (preferencesWindow != null)
                preferencesWindow.IsChanged = true;
        });

        EventDelegate.Add(priceGuide_currentRadio_Tr.Find("RadioButton").GetComponent<SBButton>().onClick, () =>
        {
            if (Preferences.Instance.BelleMexConfig.PriceGuideIsUsingStock)
                return;
            Preferences.Instance.BelleMexConfig.PriceGuideIsUsingStock = true;
            updatePriceGuideOption();

            if (preferencesWindow != null)
                preferencesWindow.IsChanged = true;
        });

        EventDelegate.Add(priceGuide_lastSixMonthsRadio_Tr.Find("RadioButton").GetComponent<SBButton>().onClick,
            () =>
            {
                if (!Preferences.Instance.BelleMexConfig.PriceGuideIsUsingStock)
                    return;
                Preferences.Instance.BelleMexConfig.PriceGuideIsUsingStock = false;
                updatePriceGuideOption();

                if (preferencesWindow != null)
                    preferencesWindow.IsChanged = true;
            });

        // The stored size is written on every edit. Empty text is skipped, so clearing the field
        // keeps the last stored number.
        EventDelegate.Add(baseplate_SizeXInput.onChange, () =>
        {
            if (baseplate_SizeXInput.value != "")
                _basePlatePreferences.ManualStudSizeX.Value = int.Parse(baseplate_SizeXInput.value);

            if (preferencesWindow != null)
                preferencesWindow.IsChanged = true;
        });

        // Leaving or submitting the field redraws it from the stored value, so the box shows the
        // number that was actually saved.
        EventDelegate.Add(baseplate_SizeXInput.onDeselected, () => updateBaseplateOption());
        EventDelegate.Add(baseplate_SizeXInput.onSubmit, () => updateBaseplateOption());

        EventDelegate.Add(baseplate_SizeZInput.onChange, () =>
        {
            if (baseplate_SizeZInput.value != "")
                _basePlatePreferences.ManualStudSizeZ.Value = int.Parse(baseplate_SizeZInput.value);

            if (preferencesWindow != null)
                preferencesWindow.IsChanged = true;
        });

        EventDelegate.Add(baseplate_SizeZInput.onDeselected, () => updateBaseplateOption());
        EventDelegate.Add(baseplate_SizeZInput.onSubmit, () => updateBaseplateOption());

        // Removed again in OnDestroy.
        _basePlatePreferences.IsAutoSized.ValueChanged += BasePlateValueChanged;

        // The checkbox toggles flip the config value and mirror the result into the button. They
        // do not touch preferencesWindow.IsChanged.
        EventDelegate.Add(groundElevation_CheckBox.onClick, () =>
        {
            Preferences.Instance.BelleMexConfig.IsEnableAutoGroundElevation =
                !Preferences.Instance.BelleMexConfig.IsEnableAutoGroundElevation;
            groundElevation_CheckBox.IsChecked = Preferences.Instance.BelleMexConfig.IsEnableAutoGroundElevation; 
        });
        EventDelegate.Add(brickInserting_CheckBox.onClick, () =>
        {
            Preferences.Instance.BelleMexConfig.IsRepeatToInsertingBrick =
                !Preferences.Instance.BelleMexConfig.IsRepeatToInsertingBrick;
            brickInserting_CheckBox.IsChecked = Preferences.Instance.BelleMexConfig.IsRepeatToInsertingBrick;
        });
        EventDelegate.Add(autoRecovoery_CheckBox.onClick, () =>
        {
            Preferences.Instance.BelleMexConfig.IsEnableAutoRecovery =
                !Preferences.Instance.BelleMexConfig.IsEnableAutoRecovery;
            autoRecovoery_CheckBox.IsChecked = Preferences.Instance.BelleMexConfig.IsEnableAutoRecovery;
        });



        EventDelegate.Add(RunPartValidatorButton.onClick, () =>
        {
            Preferences.Instance.BelleMexConfig.RunPartValidatorOnLoad =
                !Preferences.Instance.BelleMexConfig.RunPartValidatorOnLoad;
            RunPartValidatorButton.IsChecked = Preferences.Instance.BelleMexConfig.RunPartValidatorOnLoad;
        });

        EventDelegate.Add(GroupSimilarIssuesButton.onClick, () =>
        {
            Preferences.Instance.BelleMexConfig.GroupSimilarIssues = !Preferences.Instance.BelleMexConfig.GroupSimilarIssues;
            GroupSimilarIssuesButton.IsChecked = Preferences.Instance.BelleMexConfig.GroupSimilarIssues;
        });

        EventDelegate.Add(PriceGuideFallbackOptionCheckBoxButton.onClick, () =>
        {
            Preferences.Instance.BelleMexConfig.IsEnabledPriceGuideFallBackOption = !Preferences.Instance.BelleMexConfig.IsEnabledPriceGuideFallBackOption;
            PriceGuideFallbackOptionCheckBoxButton.IsChecked = Preferences.Instance.BelleMexConfig.IsEnabledPriceGuideFallBackOption;
        });

        expandAll_DropDown.onChange += delegate (SBMenuItem menuItem)
        {
            Preferences.Instance.BelleMexConfig.ExpandAll = menuItem.name == "Expand all" ? true : false;

            if (preferencesWindow != null)
                preferencesWindow.IsChanged = true;
        };

        // preferencesWindow is used here without a null check, unlike the handlers above.
        preferencesWindow.OnCancel += HandleCancel;
    }

    /// <summary>
    /// Unsubscribes both handlers so the preference object and the window stop calling into this
    /// destroyed component.
    /// </summary>
    private void OnDestroy()
    {
        _basePlatePreferences.IsAutoSized.ValueChanged -= BasePlateValueChanged;
        preferencesWindow.OnCancel -= HandleCancel;
    }

    /// <summary>
    /// Zenject method injection supplies the baseplate preferences.
    /// </summary>
    [Inject]
    public void Init(IBasePlatePreferences basePlatePreferences)
    {
        _basePlatePreferences = basePlatePreferences;
    }
}
