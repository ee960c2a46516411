/*
 * When the menu starts, sets the state of a reference-image item menu from the current selection.
 * Show and Hide follow hidden and visible flags gathered over both the selected parts and the
 * selectables. The Lock check is taken from the first selectable and the Overlay check from the
 * first reference image; each item is disabled when no such object exists. Delete needs anything
 * selected. Rename needs exactly one selectable, no parts, and that selectable implementing
 * IRenameable.
 */
using UnityEngine;

public class PopUpListForStepListReferenceImageItem : MonoBehaviour
{
    [SerializeField]
    private SBMenuItem _menuItemShow;
    [SerializeField]
    private SBMenuItem _menuItemHide;
    [SerializeField]
    private SBMenuItem _menuItemLock;
    [SerializeField]
    private SBMenuItem _menuItemOverlay;
    [SerializeField]
    private SBMenuItem _menuItemDelete;
    [SerializeField]
    private SBMenuItem _menuItemRename;

    void Start()
    {
        bool hidden = false;
        bool visible = false;
        bool lockSet = false;
        bool locked = false;
        bool overlaySet = false;
        bool overlay = false;
        foreach( LDrawPart part in SelectionManager.Instance.SelectingList )
        {
            if( part.IsHided )
            {
                hidden = true;
            }
            else
            {
                visible = true;
            }
        }

        foreach( ISelectable selectable in SelectionManager.Instance.SelectingListSelectables )
        {
            if( selectable.IsHidden )
            {
                hidden = true;
            }
            else
            {
                visible = true;
            }
            // Only the first selectable decides the Lock check mark; later ones are not compared.
            if( !lockSet )
            {
                lockSet = true;
                locked = selectable.IsLocked;
            }
            if( !overlaySet )
            {
                // Selectables that are not reference images are skipped until one is found.
                if( selectable is ReferenceImage image )
                {
                    overlaySet = true;
                    overlay = image.IsOverlay;
                }
            }
        }

        _menuItemHide.IsDisable = !visible;
        _menuItemShow.IsDisable = !hidden;

        _menuItemLock.IsDisable = !lockSet;
        _menuItemLock.GetComponent<SBButton>().IsChecked = locked;

        _menuItemOverlay.IsDisable = !overlaySet;
        _menuItemOverlay.GetComponent<SBButton>().IsChecked = overlay;

        _menuItemDelete.IsDisable = SelectionManager.Instance.SelectingCount == 0 && SelectionManager.Instance.SelectingListSelectables.Count == 0;
        // For example, one renameable image and no parts enables Rename; adding a part or a second
        // image disables it.
        _menuItemRename.IsDisable = SelectionManager.Instance.SelectingCount != 0 || SelectionManager.Instance.SelectingListSelectables.Count != 1 ||
            !( SelectionManager.Instance.SelectingListSelectables[0] is IRenameable );
    }
}
