/*
 * Records a BuildingPalette activity, with the replace-tab button as its entry point, whenever
 * OnClick runs on this component.
 */
using Script.ActivityTracking;
using Script.PriviNex.Analytics;
using UnityEngine;

public class ActivityTrackingScript_BuildingPalette_ReplaceTabButton : MonoBehaviour
{
    void OnClick() {
        EventTrackingHelper.Instance.TrackActivity("BuildingPalette", new EntryPoint("BuildingPalette", "BuildingPalette_ReplaceTabButton"));
    }
}
