using System;
using Newtonsoft.Json;
using UnityEngine;
using Zenject;

/// <summary>
/// Script for add to wanted list dialog.
/// </summary>
public class AddToWantedListDialog : MonoBehaviour
{
    /// <summary>
    /// Key name on player prefs value where to save option.
    /// </summary>
    private const string PlayerPrefKeyName = "AddToWantedListDialogConfig";

    /// <summary>
    /// Numbers are fixed because the saved option is stored in JSON as an integer.
    /// </summary>
    public enum OptionT
    {
        AllParts = 0,
        SelectedPartsOnly = 1
    }

    /// <summary>
    /// Data structure to hold settings for add to wanted list dialog.
    /// </summary>
    private class AddToWantedListDialogConfigData
    {
        public AddToWantedListDialog.OptionT SelectedOption;
    }

    /// <summary>
    /// UI Panel
    /// </summary>
    [SerializeField] private UIPanel _panelMain;

    /// <summary>
    /// UI Widget
    /// </summary>
    [SerializeField] private UIWidget _widgetMain;

    /// <summary>
    /// Button Proceed
    /// </summary>
    [SerializeField] private SBButton _buttonProceed;

    /// <summary>
    /// Button Cancel
    /// </summary>
    [SerializeField]
    private SBButton _buttonCancel;

    /// <summary>
    /// Button All Parts
    /// </summary>
    [SerializeField]
    private SBButton _buttonAllParts;

    /// <summary>
    /// Button Selected Parts Only
    /// </summary>
    [SerializeField]
    private SBButton _buttonSelectedPartsOnly;

    /// <summary>
    /// Event Listener Close
    /// </summary>
    [SerializeField]
    private UIEventListener _eventListenerClose;

    /// <summary>
    /// Selected option.
    /// </summary>
    private OptionT _selectedOption = OptionT.AllParts;

    /// <summary>
    /// Overlay Shadow Panel Root
    /// </summary>
    private OverlayShadowPanelRoot _overlayShadowPanelRoot;

    public Action<OptionT> OnProceed;

    public Action OnCancel;

    [Inject]
    public void Init(OverlayShadowPanelRoot overlayShadowPanelRoot)
    {
        _overlayShadowPanelRoot = overlayShadowPanelRoot;
    }

    /// <summary>
    /// Needs an object named "PanelForOverlay"; without one this throws. Injection must be done
    /// before Awake, since BlockUIInput uses the overlay root.
    /// </summary>
    protected void Awake()
    {
        // find overlay canvas and parent from it

        GameObject panelForOverlay = GameObject.Find("PanelForOverlay");
        transform.SetParent(panelForOverlay.transform);

        // set default local scale and position

        transform.localScale = Vector3.one;
        transform.localPosition = Vector3.zero;

        // block ui input on outside window

        BlockUIInput(panelForOverlay);

        // set draggable restrict to only inside the bounds region

        UIDragObject uiDragObject = GetComponent<UIDragObject>();

        uiDragObject.restrictWithinPanel = true;
        uiDragObject.contentRect = GetComponent<UIWidget>();
        uiDragObject.panelRegion = UIRoot.list[0].GetComponent<UIPanel>();

        // set panel depth to the highest on all studio ui

        _panelMain.depth = panelForOverlay.GetComponent<UIPanel>().depth + 2;
    }

    private void BlockUIInput(GameObject gameObjectForOverlay)
    {
        int overlayDepth = 0;

        if (gameObjectForOverlay != null)
        {
            overlayDepth = gameObjectForOverlay.GetComponent<UIPanel>().depth;
        }

        // One below the window's combined depth so the dimming sits under it, e.g. widget 5 and
        // overlay 100 give 104.
        int startShadeDepth = _widgetMain.depth + overlayDepth - 1;

        _overlayShadowPanelRoot.Show(startShadeDepth, tag, true);
    }

    /// <summary>
    /// Event handler for proceed/okay button on click.
    /// </summary>
    private void OnClickOkay()
    {
        OnProceed?.Invoke(_selectedOption);

        Destroy(gameObject);
    }

    /// <summary>
    /// Event handler for cancel button ok click.
    /// </summary>
    private void OnClickCancel()
    {
        OnCancel?.Invoke();

        Destroy(gameObject);
    }

    /// <summary>
    /// Pops one shadow to match the one pushed in Awake; closing in any way also saves the chosen
    /// option.
    /// </summary>
    void OnDestroy()
    {
        _overlayShadowPanelRoot.Hide();
        KeyboardShortCutManager.onKey -= HandleOnKey;
        Ins_KeyboardShortCutManager.onKey -= HandleOnKey;
        SaveToPlayerPrefs();
    }

    void Start()
    {
        LoadFromPlayerPrefs();
        InitEventHandler();
        UpdateComponent();
    }

    private void InitEventHandler()
    {
        EventDelegate.Add(_buttonProceed.onClick, OnClickOkay);
        EventDelegate.Add(_buttonCancel.onClick, OnClickCancel);

        _eventListenerClose.onClick += delegate (GameObject o)
        {
            OnClickCancel();
        };

        // Subscribes to only one shortcut manager, but both are unsubscribed on destroy, which is
        // harmless for the one never used.
        if (KeyboardShortCutManager.current != null)
        {
            KeyboardShortCutManager.onKey += HandleOnKey;
        }
        else if (Ins_KeyboardShortCutManager.current != null)
        {
            Ins_KeyboardShortCutManager.onKey += HandleOnKey;
        }

        // event handler for all parts/selected parts only

        EventDelegate.Add(_buttonAllParts.onClick, delegate()
        {
            _selectedOption = OptionT.AllParts;
            UpdateComponent();
        });

        EventDelegate.Add(_buttonSelectedPartsOnly.onClick, delegate ()
        {
            _selectedOption = OptionT.SelectedPartsOnly;
            UpdateComponent();
        });
    }

    /// <summary>
    /// Set component values.
    /// </summary>
    private void UpdateComponent()
    {
        _buttonAllParts.IsChecked = _selectedOption == OptionT.AllParts;
        _buttonSelectedPartsOnly.IsChecked = _selectedOption == OptionT.SelectedPartsOnly;
    }

    /// <summary>
    /// Marks every key as handled while the dialog is open, which stops other shortcuts. Keys
    /// pressed with modifiers are ignored.
    /// </summary>
    private void HandleOnKey(KeyCode keyCode)
    {
        KeyboardShortCutManager.IsKeyHandled = true;

        if (KeyboardShortCutManager.IsShift ||
            KeyboardShortCutManager.IsCommand ||
            KeyboardShortCutManager.IsCtrl ||
            KeyboardShortCutManager.IsAlt)
        {
            return;
        }

        switch (keyCode)
        {
            case KeyCode.Escape:
            case KeyCode.C:
            case KeyCode.N:
                OnClickCancel();
                break;

            case KeyCode.Y:
                OnClickOkay();
                break;
        }
    }

    /// <summary>
    /// Save settings to player prefs to reuse.
    /// </summary>
    private void SaveToPlayerPrefs()
    {
        AddToWantedListDialogConfigData configData = new AddToWantedListDialogConfigData
        {
            SelectedOption = _selectedOption
        };

        string configDataAsJson = JsonConvert.SerializeObject(configData);
        PlayerPrefs.SetString(PlayerPrefKeyName, configDataAsJson);
    }

    /// <summary>
    /// Load settings from player prefs.
    /// </summary>
    private void LoadFromPlayerPrefs()
    {
        // A missing key returns an empty string, which keeps the default of AllParts. Bad JSON is
        // logged and also leaves the default.
        string configDataAsJson = PlayerPrefs.GetString(PlayerPrefKeyName);

        if (string.IsNullOrEmpty(configDataAsJson))
        {
            return;
        }

        try
        {
            AddToWantedListDialogConfigData configData = JsonConvert.DeserializeObject<AddToWantedListDialogConfigData>(configDataAsJson);

            if (configData != null)
            {
                _selectedOption = configData.SelectedOption;
            }
        }
        catch (Exception exception)
        {
            Debug.LogException(exception);
        }
    }
}
