/*
 * Labels a category popup's delete item from the palette of the bucket library above the popup's
 * parent: Hide all for the master palette, Restore all for hidden parts, disabled for category,
 * contest or collection palettes, otherwise Delete all.
 */
using UnityEngine;

public class PopUpForBuildingPaletteCategoryItem : MonoBehaviour
{
	public SBMenuItem_Style4 deleteMenuItem;

	void Start()
	{
		var bucket_lib = transform.GetComponentInParent<SBPopUpList>().Parent.GetComponentInParent<IBucketLibraryInstance>();
		deleteMenuItem.MainText = "Delete all";

		if (bucket_lib.BrickPaletteInstance == PaletteDataBase.Instance.MasterPalette)
		{
			deleteMenuItem.MainText = "Hide all";
		}
		else if (bucket_lib.BrickPaletteInstance == PaletteDataBase.Instance.HiddenParts)
		{
			deleteMenuItem.MainText = "Restore all";
		}
		else if (bucket_lib.BrickPaletteInstance.IsCategory || bucket_lib.BrickPaletteInstance.IsAContestPalette || bucket_lib.BrickPaletteInstance.IsMyCollectionPalette)
		{
			deleteMenuItem.disable();
		}
	}
}
