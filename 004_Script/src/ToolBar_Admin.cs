/*
 * Opens the admin window when this toolbar button is clicked.
 */
using UnityEngine;

public class ToolBar_Admin : MonoBehaviour
{
    void OnClick()
    {
        AdminWindow.Instantiate();
    }
}
