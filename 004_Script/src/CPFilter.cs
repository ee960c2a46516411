/*
 * Wraps a color palette's text filter and optional filter-settings button. Start wires the input's
 * change and submit events and the button click. Every text change, including a clear from
 * OnClickDelete, is passed on to the onSubmit handler of this object's UIEventListener, while
 * pressing Return raises OnSubmit. Clicking the filter button spawns a settings dialog as a child,
 * places it under the button, and on close saves the config, notifies it and refreshes the
 * button's checked state.
 */
using System;
using Script.UI_Script.RightPanel.ColorPalette;
using UnityEngine;

public class CPFilter : MonoBehaviour {
    public Action OnSubmit;
    
    public SBButton filterButton;

    public UIInput filterTextInput;

    [SerializeField] private GameObject colorPaletteFilterConfigPrefab;

    [SerializeField] private ColorPaletteFilterConfig colorPaletteFilterConfig;

    private void HandleSearchTextSubmit() { 
        OnSubmit?.Invoke();
    }

    private void OnChangeFilterText() {
        // Needs a UIEventListener on this GameObject; when its onSubmit is unset, text changes are
        // passed on nowhere.
        if (GetComponent<UIEventListener>().onSubmit != null) {
            GetComponent<UIEventListener>().onSubmit(filterTextInput.gameObject);
        }
    }

    public void SetFocus(bool boolValue) {
        filterTextInput.isSelected = boolValue;
    }

    /// <summary>
    /// Clears both the input value and its label, but unlike OnClickDelete it does not pass the
    /// change on to the listener.
    /// </summary>
    public void ResetText() {
        filterTextInput.value = "";
        filterTextInput.GetComponent<UILabel>().text = "";
    }

    private void OnClickDelete() {
        filterTextInput.value = "";
        filterTextInput.GetComponent<UILabel>().text = "";
        OnChangeFilterText();
    }

    private void Start() {
        this.UpdateFilterButton();

        EventDelegate.Add(this.filterTextInput.onChange, this.OnChangeFilterText);
        // Return submits the input, so its onSubmit fires and HandleSearchTextSubmit raises
        // OnSubmit.
        this.filterTextInput.onReturnKey = UIInput.OnReturnKey.Submit;
        EventDelegate.Add(this.filterTextInput.onSubmit, this.HandleSearchTextSubmit);
        if(filterButton != null) {
            EventDelegate.Add(this.filterButton.onClick, OnClickFilterButton);
        }
    }

    private void UpdateFilterButton() {
        if (filterButton != null) {
            // The button's checked look mirrors the config's IsOn, so colorPaletteFilterConfig
            // must be assigned whenever filterButton is.
            filterButton.IsChecked = this.colorPaletteFilterConfig.IsOn;
        }
    }
    
    private void OnClickFilterButton() {
        if (this.colorPaletteFilterConfigPrefab != null) {
            ColorPaletteFilterConfigDialog colorPaletteFilterConfigDialog = Instantiate(this.colorPaletteFilterConfigPrefab, this.transform)
                .GetComponent<ColorPaletteFilterConfigDialog>();

            // Despite its name this point is in local space: the button's local position plus its
            // bottom-right corner, which is index 3 in NGUI's corner order.
            Vector3 worldBottomRight = this.filterButton.transform.localPosition + this.filterButton.GetComponent<UIWidget>().localCorners[3];
            // Subtracting the dialog's own top-right corner (index 2) puts that corner on the
            // button's bottom-right, so the dialog hangs below the button, aligned to its right
            // edge.
            colorPaletteFilterConfigDialog.transform.localPosition = worldBottomRight - colorPaletteFilterConfigDialog.GetComponent<UIWidget>().localCorners[2];
            
            colorPaletteFilterConfigDialog.Initialize(this.colorPaletteFilterConfig, OverlayShadowPanelRoot.Current);
            // On close the config is saved first, then its change is announced, then the button's
            // checked state is refreshed from it.
            colorPaletteFilterConfigDialog.OnClosed += () => {
                this.colorPaletteFilterConfig.SaveToPlayerPrefs();
                this.colorPaletteFilterConfig.NotifyChanged();
                this.UpdateFilterButton();
            };
        }
    }
}
