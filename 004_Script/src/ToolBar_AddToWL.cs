/*
 * Forwards a click on this toolbar button to the menu handler as the "Add to Wanted List"
 * selection.
 */
using UnityEngine;
using System.Collections.Generic;

public class ToolBar_AddToWL : MonoBehaviour
{
    void OnClick()
    {
        if (MenuHandler.Current != null)
        {
            MenuHandler.Current.handleMenuSelection("Add to Wanted List", null, false);
        }
    }
}
