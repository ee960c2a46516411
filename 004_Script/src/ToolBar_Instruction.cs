/*
 * Passes a click on this toolbar object to MenuHandler's instruction-maker handler.
 */
using UnityEngine;

public class ToolBar_Instruction : MonoBehaviour
{
	private void OnClick()
	{
		MenuHandler.Current.HandleInstMaker();
	}
}
