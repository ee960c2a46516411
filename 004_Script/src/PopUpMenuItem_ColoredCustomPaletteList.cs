/*
 * Fills this menu item's submenu with the names of user palettes that hold colored bricks. It
 * skips the master, recent and new-parts palettes, along with category, contest, submodel and
 * collection palettes, then calls init so the menu is built with them.
 */
using UnityEngine;

public class PopUpMenuItem_ColoredCustomPaletteList : MonoBehaviour
{
    void Start()
    {
        SBMenuItem_Style4 menu = this.GetComponent<SBMenuItem_Style4>();

        SBMenuItemInfo menu_info;
        int count = 0;

        foreach( BrickPalette p in PaletteDataBase.Instance.Palettes )
        {
            if( p != PaletteDataBase.Instance.MasterPalette &&
                    p != PaletteDataBase.Instance.Recent &&
                    p != PaletteDataBase.Instance.NewParts &&
                    !p.IsCategory &&
                    !p.IsAContestPalette &&
                    p.IsHavingColoredBricks &&
                    !p.IsASubmodelPalette &&
                    !p.IsMyCollectionPalette )
            {
                // Palette names are shown as they are, without translation.
                menu_info = new SBMenuItemInfo( p.Name, false );

                menu.subItems.Add( menu_info );
                count++;
            }
        }
        menu.init();
    }
}
