/*
 * Shows the user's favourite colours from Preferences.Instance.ColorPalette.MyFavoriteColors as a
 * grid, followed by an add button. The add button appends the current building palette colour if
 * it is missing, and a tile's delete callback removes its colour. Both call Notify, and the
 * onMyFavoriteColorsChanged subscription then rebuilds the grid. Tile clicks go out through
 * onColorSelected and height changes through onHeightChanged.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class BuildingPalette_ColorPalette_MyFavoriteColors : MonoBehaviour {
    public delegate void VoidDelegate();
    public VoidDelegate onHeightChanged = null;

    public delegate void ColorTileDelegate(ColorTile colorTile);
    public ColorTileDelegate onColorSelected = null;

    UISprite uiSprite_Collapse;

    public UIGrid gridLayout;

    /// <summary>
    /// The prefab is static, so it is shared by every instance and loaded from Resources only once.
    /// </summary>
    static GameObject ColorTileMiniPrefab = null;

    void OnClickColor(GameObject obj)
    {
        // Selection reacts only to touch ID -1, the left mouse button.
        if (UICamera.currentTouchID == -1)
        {
            if (onColorSelected != null)
            {
                onColorSelected(obj.transform.parent.GetComponent<ColorTile>());
            }
        }
    }

    void OnClickAddColor(GameObject obj)
    {
        ColorPalettePref colorPalette = Preferences.Instance.ColorPalette;
        int selectedColorCode = BelleMex.Instance.BuildingPaletteColor.LDrawColorCode;

        // Duplicates are never added, so clicking twice with the same colour leaves the list
        // unchanged and sends no notification.
        if (colorPalette.MyFavoriteColors.Contains(selectedColorCode) == false)
        {
            colorPalette.MyFavoriteColors.Add(selectedColorCode);
            colorPalette.Notify();
        }
    }

	void OnClickDelete(ColorTile colorTile)
	{
		ColorPalettePref colorPalette = Preferences.Instance.ColorPalette;
		// Notify makes the onMyFavoriteColorsChanged subscribers, including this grid, rebuild.
		colorPalette.MyFavoriteColors.Remove(colorTile.LDrawColorCode);
		colorPalette.Notify();
	}

    void generateColorTiles()
    {
        List<Transform> childList = this.gridLayout.GetChildList();
        for (int i = 0; i < childList.Count; i++)
        {
            // This also removes the add button from the previous build.
            DestroyImmediate(childList[i].gameObject);
        }

        ColorPalettePref colorPalette = Preferences.Instance.ColorPalette;

        if (ColorTileMiniPrefab == null)
        {
            ColorTileMiniPrefab = Resources.Load("ColorTile_Mini") as GameObject;
        }

        foreach (int colorCode in colorPalette.MyFavoriteColors)
        {
            var colorGO = GameObject.Instantiate(ColorTileMiniPrefab);
            colorGO.transform.SetParent(this.gridLayout.transform);
            colorGO.transform.localScale = Vector3.one;
            colorGO.transform.localPosition = Vector3.zero;
            colorGO.name = colorCode.ToString();

            UISprite thumbSprite = colorGO.transform.Find("Tile").GetComponent<UISprite>();
            thumbSprite.tag = "PopUpDialog";

            thumbSprite.depth = 6;

            colorGO.GetComponent<ColorTile>().LDrawColorCode = colorCode;
			// The delete handler is attached to each new tile. Old tiles are destroyed rather than
			// reused.
			colorGO.GetComponent<ColorTile>().onClickDelete += new ColorTile.ColorTileDelegate(OnClickDelete);

            // A left click selects the colour through the listener below, while the popup list
            // opens on right click.
            thumbSprite.GetComponent<SBPopupListRoot>().openOn = SBPopupListRoot.OpenOn.RightClick; // click to make color default color
            thumbSprite.GetComponent<UIEventListener>().onClick = OnClickColor;
        }

        // Add Color Button
        GameObject addColorButton = GameObject.Instantiate(Resources.Load("ColorTileAddColor")) as GameObject;
        // The add button is created last, so it always follows the favourites in the grid.
        addColorButton.transform.SetParent(this.gridLayout.transform);
        addColorButton.transform.localScale = Vector3.one;
        addColorButton.transform.localPosition = Vector3.zero;
        addColorButton.tag = "PopUpDialog";
        addColorButton.GetComponent<UIEventListener>().onClick = OnClickAddColor;

        updateGridLayout();
    }

    public int Height
    {
        get
        {
            // The add button counts as one more tile, so the full count is divided by six. Five
            // favourites plus the button fit one row (32), and six favourites need two rows (54).
            return 32 + (22 * (Preferences.Instance.ColorPalette.MyFavoriteColors.Count / this.gridLayout.maxPerLine));
        }
    }

    void updateGridLayout()
    {
        this.gridLayout.maxPerLine = 6;
        this.gridLayout.Reposition();

        this.GetComponent<UIWidget>().height = this.Height;

        if (onHeightChanged != null)
        {
            onHeightChanged();
        }
    }

    void getChildComponents()
    {}

    void initEventHandler()
    {
        // Every change to the favourites list rebuilds the tiles. OnDestroy removes this handler.
        Preferences.Instance.ColorPalette.onMyFavoriteColorsChanged += this.generateColorTiles;
    }

    void Start()
    {
        getChildComponents();
        initEventHandler();
        generateColorTiles();
    }

    void OnDestroy()
    {
        Preferences.Instance.ColorPalette.onMyFavoriteColorsChanged -= this.generateColorTiles;
    }

}
