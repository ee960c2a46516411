/*
 * Keeps a grid of small colour tiles for the colours used in the current content, and rebuilds it
 * in Update while a rebuild is pending. The colour list comes from
 * ColorPalette_ContentColors.Current when it exists; otherwise it is gathered from the parts of
 * the loaded file's active sub-model and of the sub-models placed in the world. generateColorTiles
 * replaces the tiles, resizes the widget and reports the new height through onHeightChanged.
 * Clicking a tile reports its ColorTile through onColorSelected.
 */
using System.Collections.Generic;
using UnityEngine;

public class BuildingPalette_ColorPalette_ContentColors : MonoBehaviour {
    public delegate void VoidDelegate();
    public VoidDelegate onHeightChanged = null;

    public delegate void ColorTileDelegate(ColorTile colorTile);
    public ColorTileDelegate onColorSelected = null;

    public UIGrid gridLayout;

    /// <summary>
    /// The prefab is static, so it is shared by every instance and loaded from Resources only once.
    /// </summary>
    static GameObject ColorTileMiniPrefab = null;

    List<int> contentColors = new List<int>();

    void OnClickColor(GameObject obj)
    {
        // The click is handled only when NGUI reports touch ID -1, the left mouse button.
        if (UICamera.currentTouchID == -1)
        {
            if (onColorSelected != null)
            {
                // The listener sits on the "Tile" child, so the ColorTile is taken from its
                // parent.
                onColorSelected(obj.transform.parent.GetComponent<ColorTile>());
            }
        }
    }

    void generateColorTiles()
    {
        List<Transform> childList = this.gridLayout.GetChildList();
        foreach (var t in childList)
        {
            // DestroyImmediate removes the old tiles at once, so the Reposition call below does
            // not lay them out together with the new ones.
            DestroyImmediate(t.gameObject);
        }

        if (ColorTileMiniPrefab == null)
        {
            ColorTileMiniPrefab = Resources.Load("ColorTile_Mini") as GameObject;
        }

        foreach (int colorCode in contentColors)
        {
            var colorGO = GameObject.Instantiate(ColorTileMiniPrefab);
            colorGO.transform.SetParent(this.gridLayout.transform);
            colorGO.transform.localScale = Vector3.one;
            colorGO.transform.localPosition = Vector3.zero;
            // Each tile object is named after its colour code.
            colorGO.name = colorCode.ToString();

            UISprite thumbSprite = colorGO.transform.Find("Tile").GetComponent<UISprite>();
            thumbSprite.tag = "PopUpDialog";

            thumbSprite.depth = 6;

            colorGO.GetComponent<ColorTile>().LDrawColorCode = colorCode;

            thumbSprite.GetComponent<UIEventListener>().onClick = OnClickColor;
        }

        updateGridLayout();
    }

    void getChildComponents()
    {}

    void initEventHandler()
    {}

    void OnDestroy()
    {}

    /// <summary>
    /// The flag starts true, so the first Update that is not blocked by model loading rebuilds the
    /// grid.
    /// </summary>
    bool mIsNeedRegenerateColorTiles = true;

    public int Height
    {
        get { 
            // The first row is 32 high and each further row of six adds 22. With 0 to 6 colours
            // the height is 32, with 7 to 12 it is 54, and with 13 it is 76. Dividing count minus
            // one puts exactly six colours on one row, and C# integer division makes (0 - 1) / 6
            // equal to 0.
            return 32 + (22 * ((contentColors.Count - 1) / this.gridLayout.maxPerLine)); 
        }
    }

    void updateGridLayout()
    {
        // maxPerLine is set before Height reads it, so the height always uses six tiles per row.
        this.gridLayout.maxPerLine = 6;
        this.gridLayout.Reposition();

        this.GetComponent<UIWidget>().height = this.Height;

        if (onHeightChanged != null)
        {
            onHeightChanged();
        }
    }

    void Start()
    {
        getChildComponents();
        initEventHandler();
        generateColorTiles();
    }

    void Update()
    {
        if (mIsNeedRegenerateColorTiles == true)
        {
            // While a model is opening or loading, the flag stays set and the rebuild is tried
            // again next frame.
            if (GameWorld.Current != null && GameWorld.Current.IsOnOpenOrLoadingModel == true)
            {
                return;
            }

            if (ColorPalette_ContentColors.Current != null)
            {
                // The list from ColorPalette_ContentColors is used by reference, not copied.
                contentColors = ColorPalette_ContentColors.Current.contentColors;
            }
            else
            {
                contentColors = new List<int>();

                // MPD Color
                if (Script.Services.LoadedFileService.Instance.LoadedFile != null)
                {
                    foreach (LDrawModel subModel in Script.Services.LoadedFileService.Instance.LoadedFile.SubModels)
                    {
                        // Only the active model and sub-models that have parts assigned in the
                        // world contribute colours.
                        if (Script.Services.LoadedFileService.Instance.LoadedFile.ActiveModel == subModel
							|| subModel.IsHaveAssignedPartInWorld == true)
                        {
                            foreach (LDrawPart part in subModel.SubLDrawPartsList)
                            {
                                // Each colour is added once, in the order it is first seen. Colour
                                // code 16 is left out.
                                if (contentColors.Contains(part.ColorCode) == false)
                                {
                                    // Filter
                                    if (part.ColorCode != 16)
                                    {
										// Parts whose Model is a user-level sub-model are skipped,
										// while parts without a Model are kept.
										if (part.Model == null || (part.Model != null && part.Model.IsUserLevelSubModel == false)) // excepts User level sub models
										{
                                        	contentColors.Add(part.ColorCode);
										}
                                    }
                                }
                            }
                        }
                    }
                }
            }

            generateColorTiles();

            mIsNeedRegenerateColorTiles = false;
        }
    }

}
