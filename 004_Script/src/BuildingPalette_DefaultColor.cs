/*
 * When NGUI asks for a tooltip, shows one with the current building palette colour's name.
 */
using UnityEngine;

public class BuildingPalette_DefaultColor : MonoBehaviour {

	void Start()
	{}

	void OnTooltip(bool isShow)
	{
		if (isShow == true)
		{
            Script.Services.TooltipService.Instance.ShowTooltip("Palette color: " + BelleMex.Instance.BuildingPaletteColor.ColorName, KeyboardShortcutItemT.None, null);
		}
	}
}
