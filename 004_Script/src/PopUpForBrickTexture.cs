/*
 * Labels the popup's Delete item from the static palette set before it opens: Hide for the master
 * palette, Restore for hidden parts, disabled for category, meta-category, contest or collection
 * palettes, and left as is for custom parts.
 */
using UnityEngine;

public class PopUpForBrickTexture : MonoBehaviour
{
	/// <summary>
	/// Static, so it is set before the popup exists; OnDestroy clears it.
	/// </summary>
	public static BucketItem CurrentItem { get; set; } = null;
	public static BrickPalette CurrentPalette { get; set; }

	void OnDestroy()
	{
		CurrentItem = null;
	}

	void Start()
	{
		SBMenuItem_Style4 menuItem = transform.Find("FlowLayout").Find("Delete").GetComponent<SBMenuItem_Style4>();
		menuItem.mValue = "Delete";

		if ( CurrentPalette != PaletteDataBase.Instance.CustomParts)
			if (CurrentPalette == PaletteDataBase.Instance.MasterPalette)
			{
				menuItem.MainText = "Hide";
				return;
			}
			else if (CurrentPalette == PaletteDataBase.Instance.HiddenParts)
			{
				menuItem.MainText = "Restore";
				return;
			}
			else if (CurrentPalette.IsCategory || CurrentItem != null && CurrentItem.ParentCategory != null && CurrentItem.ParentCategory.IsMetaCategory
				|| CurrentPalette.IsAContestPalette || CurrentPalette.IsMyCollectionPalette)
			{
				menuItem.disable();
				return;
			}
	}
}
