/*
 * Forwards a click to MenuHandler.Current.InvertSelection and does nothing when there is no
 * current handler.
 */
using UnityEngine;

public class Toolbar_Select_InvertSelection : MonoBehaviour
{
    public void OnClick()
    {
        if (MenuHandler.Current != null)
        {
            MenuHandler.Current.InvertSelection();
        }
    }
}
