/*
 * Passes a click on this toolbar object to MenuHandler's mosaic import handler.
 */
using UnityEngine;

public class ToolBar_Mosaic : MonoBehaviour
{
	private void OnClick()
	{
		MenuHandler.Current.HandleImportMosaic(null, false);
	}
}
