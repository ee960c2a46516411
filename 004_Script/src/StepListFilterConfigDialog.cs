/*
 * Edits a shared step list filter config in a small popup. The On/Off tabs toggle the filter, and
 * two mutually exclusive option buttons choose its mode. Every click writes straight into the
 * config object and then redraws all controls from it in UpdateComponents. Initialize must run
 * before Start, because Start reads the overlay root that Initialize stores and the click handlers
 * write to its config. When an overlay root is given, clicking the shadow behind the dialog closes
 * it: OnClosed is raised and the dialog is destroyed.
 */
using UnityEngine;

public class StepListFilterConfigDialog : MonoBehaviour
{
    /// <summary>
    /// Raised only from the shadow-click handler set up in Start, so a dialog opened without an
    /// overlay root never raises it.
    /// </summary>
    public System.Action OnClosed;

    [SerializeField] private UIPanel        uiPanelRoot;
    [SerializeField] private SBTabControl   tabControlOnOff;
    [SerializeField] private SBButton       buttonOn;
    [SerializeField] private SBButton       buttonOff;
    [SerializeField] private SBButton       buttonValidPartsInBL;
    [SerializeField] private SBButton       buttonWithinTheSelectedBuildingPalette;
    [SerializeField] private UIWidget       uiWidgetValidPartsInBL;
    [SerializeField] private UIWidget       uiWidgetWithinTheSelectedBuildingPalette;
    [SerializeField] private BoxCollider    boxColliderValidPartsInBL;
    [SerializeField] private BoxCollider    boxColliderWithinTheSelectedBuildingPalette;

    private Script.UI_Script.RightPanel.StepList.StepListFilterConfig _config;

    private OverlayShadowPanelRoot _overlayShadowPanelRoot;
    private OverlayShadowPanel     _overlayShadowPanel;

    /// <summary>
    /// Alpha given to the two option widgets while the filter is off, which dims them; 1.0 is used
    /// while it is on.
    /// </summary>
    private const float DisabledAlphaValue = 0.8f;
    private const float EnabledAlphaValue  = 1.0f;

    public void Initialize(
        Script.UI_Script.RightPanel.StepList.StepListFilterConfig config,
        OverlayShadowPanelRoot               overlayShadowPanelRoot = null)
    {
        this._config = config;
        this._overlayShadowPanelRoot = overlayShadowPanelRoot;
        this.UpdateComponents();
    }
    
    void Start()
    {
        if (this._overlayShadowPanelRoot != null) {
            // The shadow is shown one depth below the dialog's panel, so it draws behind the
            // dialog and receives clicks made outside it.
            this._overlayShadowPanel = this._overlayShadowPanelRoot.Show(this.uiPanelRoot.depth - 1, this.uiPanelRoot.gameObject.tag);
            this._overlayShadowPanel.OnClicked += () => {
                this._overlayShadowPanelRoot.Hide();
                this.OnClosed?.Invoke();
                Destroy(this.gameObject);
            };
        }
        this.InitEventHandler();
    }

    /// <summary>
    /// Hides the shadow whenever the dialog is destroyed, so the shadow does not stay on screen
    /// without it.
    /// </summary>
    private void OnDestroy() {
        if (this._overlayShadowPanel != null) {
            this._overlayShadowPanelRoot.Hide();
        }
    }

    private void InitEventHandler() {
        EventDelegate.Add(this.buttonOn.onClick, () => {
            this._config.IsOn = true;
            this.UpdateComponents();
        });
        EventDelegate.Add(this.buttonOff.onClick, () => {
            this._config.IsOn = false;
            this.UpdateComponents();
        });

        // The two mode buttons work as a radio pair: each sets its own flag and clears the other,
        // so at most one is true after any click.
        EventDelegate.Add(this.buttonValidPartsInBL.onClick, () => {
            this._config.AvailablePartsInBL = true;
            this._config.WithinTheSelectedBuildingPalette = false;
            this.UpdateComponents();
        });
        EventDelegate.Add(this.buttonWithinTheSelectedBuildingPalette.onClick, () => {
            this._config.AvailablePartsInBL = false;
            this._config.WithinTheSelectedBuildingPalette = true;
            this.UpdateComponents();
        });
    }

    private void OnClickOnOrOff() {
        this._config.IsOn = !this._config.IsOn;
        this.UpdateComponents();
    }

    private void UpdateComponents() {
        // Tab 0 stands for On and tab 1 for Off.
        this.tabControlOnOff.SetActiveTab(this._config.IsOn ? 0 : 1, true);

        // With the filter off, the option colliders are disabled so the options cannot be clicked,
        // and further down they are dimmed to 0.8 alpha.
        this.boxColliderValidPartsInBL.enabled                         = this._config.IsOn;
        this.boxColliderWithinTheSelectedBuildingPalette.enabled       = this._config.IsOn;

        this.buttonValidPartsInBL.IsChecked                            = this._config.AvailablePartsInBL;
        this.buttonWithinTheSelectedBuildingPalette.IsChecked          = this._config.WithinTheSelectedBuildingPalette;

        // Only a selected option is forced to the Pressed look; a cleared one gets no SetState
        // call here.
        if (this._config.AvailablePartsInBL) {
            this.buttonValidPartsInBL.SetState(SBButtonColor.State.Pressed);
        }
        if (this._config.WithinTheSelectedBuildingPalette) {
            this.buttonWithinTheSelectedBuildingPalette.SetState(SBButtonColor.State.Pressed);
        }

        this.uiWidgetValidPartsInBL.alpha                  = this._config.IsOn ? EnabledAlphaValue : DisabledAlphaValue;
        this.uiWidgetWithinTheSelectedBuildingPalette.alpha      = this._config.IsOn ? EnabledAlphaValue : DisabledAlphaValue;
    }
}
