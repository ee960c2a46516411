/*
 * Sets the state of the reference-image submenu once when it starts. Overlay is enabled only when
 * a ReferenceImage is selected, and its checkmark mirrors that image's overlay flag. Lock and
 * Scale are enabled when any selectable is selected, and the lock checkmark mirrors the first
 * one's lock state.
 */
using System.Linq;
using UnityEngine;

/*************************************************************
 * simple script to disable/enable some menu items according to selected objects
 *************************************************************/

public class PopUpForViewport_ReferenceImageSubMenu : MonoBehaviour
{
    //SubMenus in the main WPFContextMenu
#pragma warning disable IDE0044
    [SerializeField] private SBMenuItem_Style4 _lockMenuItem;
    [SerializeField] private SBMenuItem_Style4 _overlayMenuItem;
#pragma warning restore IDE0044
    [SerializeField] private SBMenuItem_Style4 _scaleMenuItem;

    //methods--------------------------------------

    //disable some menu items according to selected objects
    void Start()
    {
        // refrence image overlay
        var referenceImage = SelectionManager.Instance.SelectingListSelectables.OfType<ReferenceImage>().FirstOrDefault();
        // No null checks are made on the serialized items, so all three must be assigned in the
        // inspector or Start throws.
        var callbackCheckUI = _overlayMenuItem.GetComponent<SBButton>();
        if (referenceImage == null)
        {
            _overlayMenuItem.disable();
            callbackCheckUI.IsChecked = false;
        }
        else
        {
            callbackCheckUI.IsChecked = referenceImage.IsOverlay;
        }

        // refrence image lock
        ISelectable referenceImage1 = SelectionManager.Instance.SelectingListSelectables.FirstOrDefault();
        SBButton callbackCheckUI1 = _lockMenuItem.GetComponent<SBButton>();
        if (referenceImage1 == null)
        {
            _lockMenuItem.disable();
            callbackCheckUI1.IsChecked = false;
        }
        else
        {
            callbackCheckUI1.IsChecked = referenceImage1.IsLocked;
        }

        if (referenceImage1 == null)
        {
            _scaleMenuItem.disable();
        }
    }
}
