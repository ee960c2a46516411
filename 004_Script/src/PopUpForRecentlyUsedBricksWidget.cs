/*
 * Fills the submenus of the Add to palette and Add all pinned to palette items shown for recently
 * used bricks. Start builds both submenus the same way: one entry per palette the user can add to,
 * then a separator, then a New Palette... entry, and only after that does it call init on each
 * parent item. The palette list is read once in Start through the injected PaletteDataBase, which
 * Init must supply first. The entry texts are what BrickTexture_Recent matches when a pick is
 * made.
 */
using UnityEngine;
using Zenject;

public class PopUpForRecentlyUsedBricksWidget : MonoBehaviour
{
    [SerializeField] private SBMenuItem_Style4 _addToPaletteMenuItem;
    [SerializeField] private SBMenuItem_Style4 _addAllPinnedToPaletteMenuItem;

    private PaletteDataBase _paletteDataBase;

    private void Start()
    {
        // The Master, Recent and New Parts palettes are never offered as targets.
        var excludedItemNames = new System.Collections.Generic.HashSet<BrickPalette>
        {
            _paletteDataBase.MasterPalette,
            _paletteDataBase.Recent,
            _paletteDataBase.NewParts
        };
        AddCustomPaletteMenuItems(_addToPaletteMenuItem, excludedItemNames);
        AddSeparatorMenuItem(_addToPaletteMenuItem);
        AddNewPaletteMenuItem(_addToPaletteMenuItem);

        AddCustomPaletteMenuItems(_addAllPinnedToPaletteMenuItem, excludedItemNames);
        AddSeparatorMenuItem(_addAllPinnedToPaletteMenuItem);
        AddNewPaletteMenuItem(_addAllPinnedToPaletteMenuItem);

        _addToPaletteMenuItem.init();
        _addAllPinnedToPaletteMenuItem.init();
    }

    private void AddCustomPaletteMenuItems(SBMenuItem_Style4 parentMenuItem,
        System.Collections.Generic.HashSet<BrickPalette> excludedPalettesSet)
    {
        foreach (var palette in _paletteDataBase.Palettes)
        {
            if (excludedPalettesSet.Contains(palette))
            {
                continue;
            }

            // Category, contest, submodel and My Collection palettes are skipped as well.
            if (palette.IsCategory)
            {
                continue;
            }

            if (palette.IsAContestPalette)
            {
                continue;
            }

            if (palette.IsASubmodelPalette)
            {
                continue;
            }

            if (palette.IsMyCollectionPalette)
            {
                continue;
            }

            var newMenuInfo = new SBMenuItemInfo(palette.Name, false, false);
            parentMenuItem.subItems.Add(newMenuInfo);
        }
    }

    private void AddSeparatorMenuItem(SBMenuItem_Style4 parentMenuItem)
    {
        // Uses the same constructor with empty text and the second flag set, which this widget
        // uses for a separator.
        var separatorInfo = new SBMenuItemInfo("", true, false);
        parentMenuItem.subItems.Add(separatorInfo);
    }

    private void AddNewPaletteMenuItem(SBMenuItem_Style4 parentMenuItem)
    {
        var newMenuInfo = new SBMenuItemInfo("New Palette...", false, true);
        // The text must stay New Palette..., because the selection handler compares against that
        // exact string to open the create dialog.
        newMenuInfo.Value = "New Palette...";
        parentMenuItem.subItems.Add(newMenuInfo);
    }

    [Inject]
    public void Init(PaletteDataBase paletteDataBase)
    {
        _paletteDataBase = paletteDataBase;
    }
}
