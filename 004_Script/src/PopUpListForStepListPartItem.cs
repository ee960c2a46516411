/*
 * When the menu starts, sets the Hide, Show and Move To items of a step-list part menu from the
 * current selection. Hidden and visible flags are gathered over both the selected parts and the
 * other selectables. Hide is disabled when nothing visible is selected and Show when nothing
 * hidden is, so an empty selection disables both. Move To is enabled only when SelectingCount is
 * above zero.
 */
using UnityEngine;

public class PopUpListForStepListPartItem : MonoBehaviour
{
    SBMenuItem_Style3 menuItem_Hide;
    SBMenuItem_Style3 menuItem_Show;
    SBMenuItem_Style4 menuItem_MoveToStep;

    void Start()
    {
        this.menuItem_Hide = this.transform.Find( "FlowLayout" ).Find( "Hide" ).GetComponent<SBMenuItem_Style3>();
        this.menuItem_Show = this.transform.Find( "FlowLayout" ).Find( "Show" ).GetComponent<SBMenuItem_Style3>();
        this.menuItem_MoveToStep = this.transform.Find( "FlowLayout" ).Find( "MoveTo" ).GetComponent<SBMenuItem_Style4>();

        bool hidden = false;
        bool visible = false;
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

        // Non-part selectables count toward the same two flags.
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
        }
        if( !visible )
        {
            this.menuItem_Hide.IsDisable = true;
        }
        if( !hidden )
        {
            this.menuItem_Show.IsDisable = true;
        }

        if( SelectionManager.Instance.SelectingCount == 0 )
        {
            this.menuItem_MoveToStep.IsDisable = true;
        }
        else
        {
            this.menuItem_MoveToStep.IsDisable = false;
        }
    }
}
