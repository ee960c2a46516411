/*
 * Keeps two check boxes in sync with the building palette filter settings, refreshing them on
 * start and on each change event until the object is destroyed.
 */
using UnityEngine;

public class PopUpForBuildingPaletteFilter : MonoBehaviour
{
    void Start()
    {
        UpdateCheckMenuItems();
        Preferences.Instance.BelleMexConfig.onChangedBuildingPaletteFilterOption += UpdateCheckMenuItems;
    }
    void OnDestroy()
    {
        Preferences.Instance.BelleMexConfig.onChangedBuildingPaletteFilterOption -= UpdateCheckMenuItems;
    }
    void UpdateCheckMenuItems()
    {
        SBMenuItem_Style_TextWithCheckBox[] items = this.transform.Find( "FlowLayout" ).GetComponentsInChildren<SBMenuItem_Style_TextWithCheckBox>();
        // The first two check boxes under "FlowLayout", in child order, show the inverse of the
        // hide-decorated and hide-unavailable-color settings.
        items[0].IsChecked = !Preferences.Instance.BelleMexConfig.IsHideDecoratedInBuildingPalette;
        items[1].IsChecked = !Preferences.Instance.BelleMexConfig.IsHideUnavailableColorInBuildingPalette;
    }
}
