/*
 * Drives the step list's filter button, whose checked look mirrors the injected filter config. A
 * click opens the config dialog beside the button and passes it the same config object. Edits in
 * the dialog change that object at once. It is saved and OnChanged is raised only when the dialog
 * reports OnClosed, and that event refreshes the button through the subscription made in Start.
 */
using UnityEngine;
using Zenject;

public class StepList_Filter : MonoBehaviour
{
    [SerializeField]
    private GameObject stepListFilterConfigPrefab;
    [SerializeField]
    private SBButton   filterButton;

    private OverlayShadowPanelRoot _overlayShadowPanelRoot;
    private Script.UI_Script.RightPanel.StepList.StepListFilterConfig        _stepListFilterConfig;

    [Inject]
    public void Init(Script.UI_Script.RightPanel.StepList.StepListFilterConfig filterConfig, OverlayShadowPanelRoot overlayShadowPanelRoot) {
        this._stepListFilterConfig = filterConfig;
        this._overlayShadowPanelRoot = overlayShadowPanelRoot;
    }

    void Start()
    {
        this.UpdateFilterButton();
        if (this.filterButton != null) {
            EventDelegate.Add(this.filterButton.onClick, this.OnClickFilterButton);
        }
        this._stepListFilterConfig.OnChanged += () => {
            this.UpdateFilterButton();
        };
    }

    private void UpdateFilterButton() {
        if (this.filterButton != null) {
            this.filterButton.IsChecked = this._stepListFilterConfig.IsOn;
        }
    }

    private void OnClickFilterButton() {
        if (this.stepListFilterConfigPrefab != null) {
            // The dialog is created under this object's parent, so it shares the button's
            // coordinate space and the local positions below can be combined.
            StepListFilterConfigDialog configDialog = GameObject.Instantiate<GameObject>(this.stepListFilterConfigPrefab, this.transform.parent).GetComponent<StepListFilterConfigDialog>();

            // In NGUI's corner order, index 3 is bottom-right and index 2 is top-right. The
            // dialog's top-right corner therefore lands on the button's bottom-right corner, and
            // the dialog opens below the button, right-aligned.
            var topLeftCorner                                = filterButton.transform.localPosition + this.filterButton.GetComponent<UIWidget>().localCorners[3];
            configDialog.transform.localPosition             = topLeftCorner - configDialog.GetComponent<UIWidget>().localCorners[2];
            configDialog.Initialize(this._stepListFilterConfig, this._overlayShadowPanelRoot);
            configDialog.OnClosed += () => {
                this._stepListFilterConfig.SaveToPlayerPrefs();
                this._stepListFilterConfig.NotifyChanged();
            };
        }
    }
}
