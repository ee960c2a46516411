/*
 * Enables the Move To item only when at least one item is selected, checked once when the menu
 * starts.
 */
using UnityEngine;

public class PopUpPrefForInsViewport_MoveTo : MonoBehaviour
{
    SBMenuItem_Style4 menuItem_MoveToStep;

    void Start()
    {
        this.menuItem_MoveToStep = this.transform.Find( "FlowLayout" ).Find( "MoveTo" ).GetComponent<SBMenuItem_Style4>();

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
