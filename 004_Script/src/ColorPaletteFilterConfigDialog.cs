using Script.UI_Script.RightPanel.ColorPalette;
using UnityEngine;

/// <summary>
/// Filter settings popup of the color list: on or off, and either the colors available in
/// BrickLink or those within the selected building palette. It edits the shared config directly;
/// the opener saves it when the popup closes.
/// </summary>
public class ColorPaletteFilterConfigDialog : MonoBehaviour
{
    public System.Action OnClosed;

    [SerializeField] private UIPanel        uiPanelRoot;
    [SerializeField] private SBTabControl   tabControlOnOff;
    [SerializeField] private SBButton       buttonOn;
    [SerializeField] private SBButton       buttonOff;
    [SerializeField] private SBButton       buttonAvailableColorsInBL;
    [SerializeField] private SBButton       buttonWithinTheSelectedBuildingPalette;
    [SerializeField] private UIWidget       uiWidgetAvailableColorsInBL;
    [SerializeField] private UIWidget       uiWidgetWithinTheSelectedBuildingPalette;

    private ColorPaletteFilterConfig _config;
    private OverlayShadowPanelRoot _overlayShadowPanelRoot;
    private OverlayShadowPanel _overlayShadowPanel;

    public void Initialize(ColorPaletteFilterConfig config, OverlayShadowPanelRoot overlayShadowPanelRoot = null)
    {
        this._config = config;
        this._overlayShadowPanelRoot = overlayShadowPanelRoot;
        this.UpdateComponents();
    }

    /// <summary>
    /// A click on the shadow below the panel closes the dialog.
    /// </summary>
    void Start()
    {
        if (this._overlayShadowPanelRoot != null) {
            this._overlayShadowPanel = this._overlayShadowPanelRoot.Show(this.uiPanelRoot.depth - 1, this.uiPanelRoot.gameObject.tag);
            this._overlayShadowPanel.OnClicked += () => {
                this._overlayShadowPanelRoot.Hide();
                this._overlayShadowPanel = null;
                this.OnClosed?.Invoke();
                Destroy(this.gameObject);
            };
        }
        EventDelegate.Add(this.buttonOn.onClick, this.OnClickOnOrOff);
        EventDelegate.Add(this.buttonOff.onClick, this.OnClickOnOrOff);
        // The two filter modes exclude each other.
        EventDelegate.Add(this.buttonAvailableColorsInBL.onClick, () => this.SetMode(true));
        EventDelegate.Add(this.buttonWithinTheSelectedBuildingPalette.onClick, () => this.SetMode(false));
    }

    private void OnDestroy() {
        if (this._overlayShadowPanel != null) {
            this._overlayShadowPanelRoot.Hide();
        }
    }

    private void OnClickOnOrOff() {
        this._config.IsOn = !this._config.IsOn;
        this.UpdateComponents();
    }

    private void SetMode(bool availableColorsInBL) {
        this._config.AvailableColorsInBL = availableColorsInBL;
        this._config.WithinTheSelectedBuildingPalette = !availableColorsInBL;
        this.UpdateComponents();
    }

    /// <summary>
    /// With the filter off, the mode buttons take no clicks and are drawn faded.
    /// </summary>
    private void UpdateComponents() {
        this.tabControlOnOff.SetActiveTab(this._config.IsOn ? 0 : 1, true);
        this.buttonAvailableColorsInBL.isEnabled = this._config.IsOn;
        this.buttonWithinTheSelectedBuildingPalette.isEnabled = this._config.IsOn;
        this.buttonAvailableColorsInBL.IsChecked = this._config.AvailableColorsInBL;
        this.buttonWithinTheSelectedBuildingPalette.IsChecked = this._config.WithinTheSelectedBuildingPalette;
        this.uiWidgetAvailableColorsInBL.alpha = this._config.IsOn ? 1f : 0.8f;
        this.uiWidgetWithinTheSelectedBuildingPalette.alpha = this._config.IsOn ? 1f : 0.8f;
    }
}
