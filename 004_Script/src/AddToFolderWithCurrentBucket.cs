/*
 * Builds the entries of a menu that lists palette folders, plus a "New Palette..." action, when
 * the component starts. Submodel palettes are listed first, and only when every selected part
 * belongs to a user-level submodel. Ordinary palettes come next, then the My Collection palette if
 * it exists. Each group that adds entries is followed by a separator, and menu.init() runs only
 * after all entries are added.
 */
using UnityEngine;

public class AddToFolderWithCurrentBucket : MonoBehaviour {

    void Start() {
        SBMenuItem_Style4 menu = GetComponent<SBMenuItem_Style4>();
        SBMenuItemInfo newItem;

        // Starts true, so an empty selection also counts as all submodels and shows the submodel
        // palettes.
        bool selectingPartsAreUserLevelSubmodels = true;
        foreach (LDrawPart pi in SelectionManager.Instance.SelectingList) {
            if (!pi.Model.IsUserLevelSubModel) {
                selectingPartsAreUserLevelSubmodels = false;
                break;
            }
        }

        int itemCount = 0;
        if (selectingPartsAreUserLevelSubmodels) {

            // Only submodel palettes pass this filter; the built-in palettes, categories and
            // contest palettes are left out.
            foreach (BrickPalette folder in PaletteDataBase.Instance.Palettes) {
                if (folder != PaletteDataBase.Instance.MasterPalette &&
                    folder != PaletteDataBase.Instance.Recent &&
                    folder != PaletteDataBase.Instance.NewParts &&
                    !folder.IsCategory &&
                    !folder.IsAContestPalette &&
                    folder.IsASubmodelPalette) {

                    newItem = new SBMenuItemInfo(folder.Name, false, false);

                    menu.subItems.Add(newItem);
                    itemCount++;
                }
            }

            if (itemCount > 0) {
                newItem = new SBMenuItemInfo("", true, false); // separator
                menu.subItems.Add(newItem);
            }
            // Reset so the next separator depends only on whether the ordinary-palette loop adds
            // entries.
            itemCount = 0;
        } // if (selectingPartsAreUserLevelSubmodels) {


        // The same filter, inverted for submodel palettes, and it also skips My Collection, which
        // gets its own entry below.
        foreach (BrickPalette folder in PaletteDataBase.Instance.Palettes) {
            if (folder != PaletteDataBase.Instance.MasterPalette &&
                folder != PaletteDataBase.Instance.Recent &&
                folder != PaletteDataBase.Instance.NewParts &&
                !folder.IsCategory &&
                !folder.IsAContestPalette &&
                !folder.IsASubmodelPalette &&
				!folder.IsMyCollectionPalette) {

                newItem = new SBMenuItemInfo(folder.Name, false, false);

                menu.subItems.Add(newItem);
                itemCount++;
            }
        }

        if (itemCount > 0) {
            newItem = new SBMenuItemInfo("", true, false); // separator
            menu.subItems.Add(newItem);
        }

		// my collection palette
		if (PaletteDataBase.Instance.MyCollection != null) {
			// Unlike the folder entries, this one passes a fourth argument of true.
			newItem = new SBMenuItemInfo(PaletteDataBase.Instance.MyCollection.Name, false, false, true);
			menu.subItems.Add(newItem);

			newItem = new SBMenuItemInfo("", true, false); // separator
			menu.subItems.Add(newItem);
		}

        // add new palette button
        newItem = new SBMenuItemInfo("New Palette...", false, true);
        newItem.Value = "New Palette...";
        menu.subItems.Add(newItem);

        // Must come after every subItems.Add so the menu is built from the finished list.
        menu.init();
    }
}
