/*
 * Builds a collapsible grid of favorite color tiles from
 * Preferences.ColorPalette.MyFavoriteColors, followed by an "add" tile. The add tile stores the
 * indicator's current color and each tile's right-click menu deletes it; both edit the preference
 * list and call Notify, and the grid is rebuilt on onMyFavoriteColorsChanged. Column count and
 * widget height follow the right panel width, and height changes are reported through
 * onHeightChanged.
 */
using UnityEngine;

public class ColorPalette_MyFavoriteColors : MonoBehaviour {
    public delegate void VoidDelegate();

    public delegate void ColorTileDelegate(ColorTile colorTile);

    public static ColorPalette_MyFavoriteColors Current;

    public VoidDelegate onHeightChanged;

    public ColorTileDelegate onColorSelected;

    private UISprite uiSprite_Collapse;

    private UIGrid gridLayout;

    private CollapsableWidget collapsableWidget;

    private static GameObject ColorTileMiniPrefab = null;

    private void OnSelectMenuItem(SBMenuItem menuItem) { }

    private void OnClickColor(GameObject obj) {
        // In NGUI touch ID -1 is the left mouse button; right clicks open the tile's popup menu
        // instead.
        if (UICamera.currentTouchID == -1 && onColorSelected != null) {
            // The listener sits on the Tile child, so the ColorTile is read from its parent.
            onColorSelected(obj.transform.parent.GetComponent<ColorTile>());
        }
    }

    private void OnClickAddColor(GameObject obj) {
        var pref = Preferences.Instance.ColorPalette;
        var colorCode = CP_ColorIndicator.Current.CurrentColorCode;

        // A duplicate code is ignored and no Notify is sent.
        if (!pref.MyFavoriteColors.Contains(colorCode)) {
            pref.MyFavoriteColors.Add(colorCode);
            pref.Notify();
        }
    }

    private void OnClickDelete(ColorTile colorTile) {
        var pref = Preferences.Instance.ColorPalette;
        // Removing a code that isn't in the list changes nothing, but Notify is still sent.
        pref.MyFavoriteColors.Remove(colorTile.LDrawColorCode);
        pref.Notify();
    }

    private void OnClickCollapseButton(GameObject obj) {
        collapsableWidget.OnClickCollapseButton(obj);
        if (collapsableWidget.isCollapsed) {
            uiSprite_Collapse.spriteName = "expand-collapsed";
        }
        else {
            uiSprite_Collapse.spriteName = "expand-down";
        }

        if (onHeightChanged != null) {
            onHeightChanged();
        }
    }

    private void generateColorTiles() {
        var childList = gridLayout.GetChildList();
        for (int i = 0; i < childList.Count; i++) {
            // DestroyImmediate removes the old tiles at once, so the grid doesn't count them when
            // it repositions in this same frame.
            DestroyImmediate(childList[i].gameObject);
        }

        var pref = Preferences.Instance.ColorPalette;
        // Loaded once and cached in a static field shared by all instances.
        if (ColorTileMiniPrefab == null) {
            ColorTileMiniPrefab = Resources.Load("ColorTile_Mini") as GameObject;
        }


        foreach (var colorCode in pref.MyFavoriteColors) {
            var cp = Instantiate(ColorTileMiniPrefab);
            cp.transform.SetParent(this.gridLayout.transform);
            cp.transform.localScale = Vector3.one;
            cp.transform.localPosition = Vector3.zero;
            cp.name = colorCode.ToString();

            var tile = cp.transform.Find("Tile").GetComponent<UISprite>();
            tile.depth = 6;
            cp.GetComponent<ColorTile>().LDrawColorCode = colorCode;
            cp.GetComponent<ColorTile>().onClickDelete += OnClickDelete;
            // Right click opens the tile's menu, whose selection ColorTile turns into
            // onClickDelete.
            tile.GetComponent<SBPopupListRoot>().openOn = SBPopupListRoot.OpenOn.RightClick;
            tile.GetComponent<UIEventListener>().onClick = OnClickColor;
        }

        // The add tile is created last, so it always ends the grid.
        var add_GO = Instantiate(Resources.Load("ColorTileAddColor")) as GameObject;
        add_GO.transform.SetParent(this.gridLayout.transform);
        add_GO.transform.localScale = Vector3.one;
        add_GO.transform.localPosition = Vector3.zero;
        add_GO.GetComponent<UIEventListener>().onClick = OnClickAddColor;

        updateGridLayout();
    }

    private void updateGridLayout() {
        if (Preferences.Instance.LayoutInfo.IsRightPanelMinimized) {
            return;
        }

        // Integer division by the 22-pixel cell. Example: RightWidth 276 gives (276 - 56) / 22 =
        // 10 per line; widths under 78 give 0, and the update stops.
        gridLayout.maxPerLine = (Preferences.Instance.LayoutInfo.RightWidth - 56) / 22;
        if (gridLayout.maxPerLine == 0) {
            return;
        }
        gridLayout.Reposition();

        // Rows are 1 + count / maxPerLine, at 22 pixels each, plus 24. Example: 9 favorites plus
        // the add tile fit one row (68? no, 1 row: 46); 10 favorites with 10 per line give 2 rows,
        // 68.
        GetComponent<CollapsableWidget>()
            .ChangeOriginalHeight((1 + Preferences.Instance.ColorPalette.MyFavoriteColors.Count / gridLayout.maxPerLine) * 22
                                  + 24);
        if (onHeightChanged != null) {
            onHeightChanged();
        }
    }

    private void getChildComponents() {
        collapsableWidget = GetComponent<CollapsableWidget>();
        uiSprite_Collapse = transform.Find("Title").Find("Icon_Collapse").GetComponent<UISprite>();
        gridLayout = transform.Find("Container").Find("Grid").GetComponent<UIGrid>();
    }

    private void initEventHandler() {
        uiSprite_Collapse.GetComponent<UIEventListener>().onClick += OnClickCollapseButton;
        Preferences.Instance.LayoutInfo.onChangedRightPanelSize += updateGridLayout;
        Preferences.Instance.ColorPalette.onMyFavoriteColorsChanged += generateColorTiles;
    }

    private void Start() {
        // Children must be found before handlers are hooked and tiles built.
        getChildComponents();
        initEventHandler();
        generateColorTiles();
        Current = this;
    }

    private void OnDestroy() {
        Preferences.Instance.LayoutInfo.onChangedRightPanelSize -= updateGridLayout;
        Preferences.Instance.ColorPalette.onMyFavoriteColorsChanged -= generateColorTiles;
    }
}
