/*
 * Builds and refreshes a color picker made of a row of color-family buttons and a scroll view of
 * color tiles grouped into category containers. drawColorTile(string) filters the color library by
 * search words. When the filter config is on, it also filters by the models of the selected parts,
 * and it stores the surviving colors per family in lastSearchResult. It then rebuilds the family
 * row and draws the tiles of the first family. Family buttons, category containers and tiles are
 * created once and cached by key; on each redraw the shown ones are parked under
 * ColorFinder.current.TempTrForHide before the needed ones are moved back. Update performs the
 * first draw once the library has loaded and retries price labels that had no data yet.
 */
using Script.BLObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using Object = UnityEngine.Object;
using Script.UI_Script.RightPanel.ColorPalette;
using Script.Services;
using Zenject;

public class ColorPaletteScrollViewPanel : MonoBehaviour {
  public delegate void ColorTileDelegate(ColorTile colorTile);
  public delegate void BoolIntDelegate(bool isOver, int colorCode);

  /// <summary>
  /// Prefabs are loaded from Resources on first use. Because they are static, every panel instance
  /// shares them and they are loaded at most once.
  /// </summary>
  private static GameObject ColorTilePrefab;
  private static GameObject ColorContainerPrefab;
  private static GameObject ColorFamilyPrefab;

  /// <summary>
  /// Caches keyed by category name, LDraw color code and family. Entries are never removed here, so
  /// a hidden object is reused on a later draw instead of being instantiated again.
  /// </summary>
  Dictionary<string, GameObject> colorCategoryNameToCotainerGODic = new Dictionary<string, GameObject>();
  Dictionary<int, GameObject> colorCodeToColorTileGODic = new Dictionary<int, GameObject>();
  Dictionary<StudioColor.ColorFamilyT, GameObject> colorFamilyTypeToGODic = new Dictionary<StudioColor.ColorFamilyT, GameObject>();

  /// <summary>
  /// Tiles whose price info was not available when drawn; Update retries them each frame and
  /// removes the ones that succeed.
  /// </summary>
  HashSet<ColorTile> updateTileSet_Price = new HashSet<ColorTile>();

  [SerializeField]
  ColorPaletteFilterConfig colorPaletteFilterConfig;

  // Child components.
  UIScrollView colorTileScrollView;
  UIFlow flowLayout_colorFamilies;
  UIFlow flowLayout_colorTiles;

  /// <summary>
  /// False means Update will redraw on its next frame. Update sets it to true after drawing, and
  /// OnHandleMetaInfoUpdated sets it back to false.
  /// </summary>
  bool isNeedRedraw;

  /// <summary>
  /// Matching colors per family from the last text search; only families with at least one match
  /// get a key.
  /// </summary>
  public Dictionary<StudioColor.ColorFamilyT, List<StudioColor>> lastSearchResult;
  public ColorTileDelegate onColorSelected;
  public BoolIntDelegate onHoverColor;
  UIScrollBar verticalScrollBar;

  /// <summary>
  /// Called by a container when it resizes: invalidating the scroll bounds and flagging both flows
  /// makes them recompute positions instead of keeping stale ones.
  /// </summary>
  void UpdateFlowLayout() {
    colorTileScrollView.InvalidateBounds();

    flowLayout_colorTiles.repositionNow = true;
    flowLayout_colorFamilies.repositionNow = true;
  }

  /// <summary>
  /// Clicking a family redraws its tiles from the cached result without filtering again, then
  /// scrolls the view back to its start.
  /// </summary>
  void OnSelectingColorFamily(ColorPalette_ColorFamily colorFamily) {
    drawColorTile(colorFamily, this.lastSearchResult);
    colorTileScrollView.ResetPosition();
  }

  /// <summary>
  /// Clears the existing dictionary rather than replacing it, so the same lastSearchResult instance
  /// is kept across searches.
  /// </summary>
  public void drawColorTile(string filterText) {
    if (this.lastSearchResult == null) {
      this.lastSearchResult = new Dictionary<StudioColor.ColorFamilyT, List<StudioColor>>();
    } else {
      this.lastSearchResult.Clear();
    }

    Dictionary<StudioColor.ColorFamilyT, List<StudioColor>> colorFamilyDic = ColorLibrary.Instance.ColorFamilyDic;
    List<LDrawModel> modelList = new List<LDrawModel>();
    // Collects the distinct models of the selected parts, skipping parts without a model; this is
    // done only when the filter is on.
    if (colorPaletteFilterConfig != null && colorPaletteFilterConfig.IsOn) {
      foreach (LDrawPart selectingPart in SelectionManager.Instance.SelectingList) {
        if (selectingPart.Model == null) {
          continue;
        }
        if (!modelList.Contains(selectingPart.Model)) {
          modelList.Add(selectingPart.Model);
        }
      }
    }

    string[] filterTextArr = null;
    if (!string.IsNullOrEmpty(filterText)) {
      // Splits on single spaces, so "trans  red" yields an empty entry, which the matching loop
      // skips.
      filterTextArr = filterText.Split(new char[] { ' ' });
    }

    foreach (StudioColor.ColorFamilyT colorFamilyT in colorFamilyDic.Keys) {
      foreach (StudioColor colorTile in colorFamilyDic[colorFamilyT]) {

        if (filterTextArr != null) {
          bool isColorNameMatch = true;

          // Every non-empty word must appear, case-insensitively, in the color name, nickname or
          // category name. For example, "trans red" keeps a color named "Trans Red" but drops one
          // named "Red" unless its category or nickname contains "trans".
          foreach (string keyWord in filterTextArr) {
            if (string.IsNullOrEmpty(keyWord)) {
              continue;
            }

            if (!colorTile.ColorName.ToLower().Contains(keyWord.ToLower())) {
              // A word fails only if both the nickname (when one exists) and the category name lack
              // it.
              if ((string.IsNullOrEmpty(colorTile.CategoryNickName) || !colorTile.CategoryNickName.ToLower().Contains(keyWord.ToLower()))
                && !colorTile.CategoryName.ToLower().Contains(keyWord.ToLower())) {
                isColorNameMatch = false;
              }
            }
          }

          if (!isColorNameMatch) {
            continue;
          }
        }

        // Handle filter.
        if (colorPaletteFilterConfig != null && colorPaletteFilterConfig.IsOn) {
          bool isFilterPass = true;

          // Each relevant model must accept the color. With no selected models the loop passes,
          // and only the catalog check after it applies.
          foreach (LDrawModel model in modelList) {
            // User-level submodels do not restrict the colors.
            if (model.IsUserLevelSubModel) {
              continue;
            }

            // Not bl item: hide all colors
            if (!model.IsBLItem) {
              isFilterPass = false;
              break;
            }

            // With a building palette that has colored bricks, only colors listed for this model's
            // file are allowed; the original filename is preferred over the current one.
            if (colorPaletteFilterConfig != null && colorPaletteFilterConfig.WithinTheSelectedBuildingPalette
              && PaletteDataBase.Instance.ActiveBuildingPalette.IsHavingColoredBricks) {
              string fileName = string.IsNullOrEmpty(model.OriginalFilename) ? model.FileName : model.OriginalFilename;
              if (PaletteDataBase.Instance.ActiveBuildingPalette.AvailableColorDic.ContainsKey(fileName)
                && PaletteDataBase.Instance.ActiveBuildingPalette.AvailableColorDic[fileName]
                .Contains(colorTile.LDrawColorCode)) {
                continue;
              }

              isFilterPass = false;
              break;
            }
            else if (colorPaletteFilterConfig != null && colorPaletteFilterConfig.IsOn) {
              // If meta info is not loaded yet, the color is rejected for now and the handler is
              // registered so a later meta-info update triggers a full redraw. Once meta info
              // exists, the color also needs BL color info for this model, looked up after
              // converting the LDraw code to a BL color id.
              if (BLBrickMetaInfoManager.Instance.GetMetaInfo(model.ModelName) == null) {

                EventDelegate.Add(model.onMetaInfoModified
                                , OnHandleMetaInfoUpdated);

                isFilterPass = false;
                break;
              }

              // BL's certain color available only.
              if (BLBrickMetaInfoManager.Instance.GetColorInfo(model.ModelName
                , ColorLibrary.Instance.GetBLColorIdFromLDrawId(colorTile.LDrawColorCode)) == null) {
                isFilterPass = false;
                break;
              }
            }
          }

          // Outside the building-palette mode, a color that passed must also be available in the
          // BL catalog.
          if (!colorPaletteFilterConfig.WithinTheSelectedBuildingPalette && isFilterPass) {
            isFilterPass = ColorLibrary.Instance.IsAvailableInBLCatalog(colorTile.LDrawColorCode);
          }

          if (!isFilterPass) {
            continue;
          }
        }


        // A family key is added only on its first match, so empty families never appear in the
        // family row.
        if (!lastSearchResult.ContainsKey(colorFamilyT)) {
          lastSearchResult.Add(colorFamilyT, new List<StudioColor>());
        }
        lastSearchResult[colorFamilyT].Add(colorTile);
      }
    }

    drawColorFamilies(lastSearchResult);

    // The first child of the family flow becomes the shown family. With no families it stays null,
    // and drawColorTile then only hides the current tiles.
    ColorPalette_ColorFamily favouriteFamily = null;

    List<Transform> childList = flowLayout_colorFamilies.GetChildList();
    foreach (Transform child in childList) {
      favouriteFamily = child.GetComponent<ColorPalette_ColorFamily>();
      break;
    }
    drawColorTile(favouriteFamily, this.lastSearchResult);
  }

  void OnHandleMetaInfoUpdated() {
    isNeedRedraw = false;
  }

  /// <summary>
  /// Shows the tiles of one family from searchResult, which must contain that family as a key. A
  /// new container is chosen whenever a color's category (nickname if set, otherwise the name)
  /// differs from the previous color's; a cached container is reused or a new one is instantiated.
  /// </summary>
  public void drawColorTile(ColorPalette_ColorFamily colorFamily
    , Dictionary<StudioColor.ColorFamilyT, List<StudioColor>> searchResult) {

    // Clearing here drops pending price retries from the previous draw, whose tiles may no longer
    // be shown.
    updateTileSet_Price.Clear();
    // Relocate all color tyles to be temp transform for rearrange them later.
    foreach (Transform child in flowLayout_colorTiles.GetChildList()) {
      child.SetParent(ColorFinder.current.TempTrForHide);
    }

    if (colorFamily == null) {
      return;
    }

    List<StudioColor> colorTileList = searchResult[colorFamily.LDrawColorFamily];

    GameObject containerGO = null;
    string categoryNickNameOrFamilyName = null;
    ColorTileContainerWidget container = null;
    List<ColorTileContainerWidget> flowContainers = new List<ColorTileContainerWidget>();

    if (ColorContainerPrefab == null) {
      ColorContainerPrefab = Resources.Load("ColorTileContainerPrefab") as GameObject;
    }
    if (ColorTilePrefab == null) {
      ColorTilePrefab = Resources.Load("ColorTile") as GameObject;
    }

    foreach (StudioColor colorTile in colorTileList) {
      // Create or bring container for result categories.
      // Categories: Solid, Transparent, Marble ...

      string categoryNickNameOrFamilyNameNew = string.IsNullOrEmpty(colorTile.CategoryNickName) ?
        colorTile.CategoryName : colorTile.CategoryNickName;
      if (categoryNickNameOrFamilyName != categoryNickNameOrFamilyNameNew) {
        categoryNickNameOrFamilyName = categoryNickNameOrFamilyNameNew;
        // A reused container first parks its old tiles, so only this draw's tiles are added back.
        if (colorCategoryNameToCotainerGODic.TryGetValue(categoryNickNameOrFamilyName, out containerGO)) {
          containerGO.transform.SetParent(flowLayout_colorTiles.transform);

          container = containerGO.GetComponent<ColorTileContainerWidget>();
          foreach (Transform child in container.getChildList()) {
            child.SetParent(ColorFinder.current.TempTrForHide);
          }
        }
        else {
          containerGO = UnityEngine.Object.Instantiate(ColorContainerPrefab);
          containerGO.transform.SetParent(flowLayout_colorTiles.transform);
          containerGO.transform.localScale = Vector3.one;
          // The object name is the category key, which OnCustomSortForColorCategory uses to order
          // containers.
          containerGO.name = categoryNickNameOrFamilyName;

          container = containerGO.GetComponent<ColorTileContainerWidget>();
          // Only the displayed title changes spelling; the cache key keeps the original name.
          container.setTitle(categoryNickNameOrFamilyName.Replace("Colours", "Colors"));
          container.onResizeWidget = UpdateFlowLayout;

          // Title colliders get the panel's tag, just as tiles and family buttons do.
          foreach (var boxCollider in containerGO.GetComponent<CollapsableWidget>().goTitle.GetComponentsInChildren<BoxCollider>()) {
            boxCollider.tag = this.gameObject.tag;
          }

          // Anchoring left and right to the scroll view's parent with zero offsets makes each
          // container stretch to the panel width.
          UIWidget containerWidget = containerGO.GetComponent<UIWidget>();
          containerWidget.leftAnchor.target = flowLayout_colorTiles.transform.parent;
          containerWidget.rightAnchor.target = flowLayout_colorTiles.transform.parent;
          containerWidget.leftAnchor.absolute = 0;
          containerWidget.rightAnchor.absolute = 0;
          containerWidget.topAnchor.absolute = 0;
          containerWidget.bottomAnchor.absolute = 0;

          colorCategoryNameToCotainerGODic.Add(categoryNickNameOrFamilyName, containerGO);
        }
        flowContainers.Add(container);
      }

      // Create or bring color tile.
      GameObject tileGO;
      // Tiles are cached by LDraw color code, so each color has a single tile object across
      // families and searches.
      if (colorCodeToColorTileGODic.TryGetValue(colorTile.LDrawColorCode, out tileGO)) {
        container.addTileGO(tileGO);
      }
      else {
        tileGO = UnityEngine.Object.Instantiate(ColorTilePrefab);
        tileGO.name = colorTile.LDrawColorCode.ToString();
        tileGO.tag = this.gameObject.tag;

        UIWidget colorTileWidget = tileGO.GetComponent<UIWidget>();
        colorTileWidget.leftAnchor.target = containerGO.transform;
        colorTileWidget.rightAnchor.target = containerGO.transform;
        colorTileWidget.leftAnchor.absolute = 0;
        colorTileWidget.rightAnchor.absolute = 0;

        // Tile depth.
        UISprite colorTileSprite = tileGO.transform.Find("Tile").GetComponent<UISprite>();
        // The sprite at depth 2 and the label at depth 3 keep the color name drawn above the
        // swatch.
        colorTileSprite.depth = 2;

        UILabel label = tileGO.transform.Find("Text").GetComponent<UILabel>();
        label.text = colorTile.ColorName;
        label.depth = 3;

        tileGO.GetComponent<ColorTile>().LDrawColorCode = colorTile.LDrawColorCode;
        // Hover and select handlers are wired only at creation, so each tile is subscribed once
        // and reused tiles keep their handlers.
        tileGO.GetComponent<ColorTile>().onHover += OnColorHover;
        tileGO.GetComponent<UIEventListener>().onSelect = OnColorSelected;

        container.addTileGO(tileGO);

        colorCodeToColorTileGODic.Add(colorTile.LDrawColorCode, tileGO);
      }


      // The price text is reset on every draw so a tile never keeps a price from an earlier
      // selection.
      var colorCode = tileGO.GetComponent<ColorTile>();
      colorCode.PriceStr = null;

      if (colorPaletteFilterConfig != null && colorPaletteFilterConfig.IsOn) {
        // Prices are looked up only when exactly one BL part is selected. If no price data exists
        // yet, the tile is queued for Update to retry.
        if (SelectionManager.Instance.SelectingCount == 1
          && SelectionManager.Instance.SelectingList[0].Model.IsBLItem
          && !UpdateColorTilePriceInfoString(colorCode
            , SelectionManager.Instance.SelectingList[0].Model.ModelName)) {
          updateTileSet_Price.Add(colorCode);
        }

        // A right inset of 32 leaves room for the sub-label with price marks. Without the filter,
        // the sub-label is hidden and the name uses the full width.
        colorCode.m_Label_Text.rightAnchor.absolute = -32;
        colorCode.m_Label_SubText.gameObject.SetActive(true);
      }
      else {
        colorCode.m_Label_Text.rightAnchor.absolute = 0;
        colorCode.m_Label_SubText.gameObject.SetActive(false);
      }
      colorCode.m_GO_CustomColor.SetActive(colorTile.IsCustomColor);
    }

    // Inner container layouts run first, then the outer flow is repositioned around their sizes.
    foreach (ColorTileContainerWidget container2 in flowContainers) {
      container2.UpdateFlowLayout();
    }

    flowLayout_colorTiles.Reposition();
  }

  /// <summary>
  /// Rebuilds the family row from the keys of searchResult, reusing cached buttons. Text, color and
  /// sprite are set only when a button is first created.
  /// </summary>
  void drawColorFamilies(Dictionary<StudioColor.ColorFamilyT, List<StudioColor>> searchResult) {
    // drawColorTile(string) is public and may run before Start, so child lookups are done here on
    // demand.
    if (flowLayout_colorFamilies == null) {
      getChildComponents();
    }

    foreach (Transform child in flowLayout_colorFamilies.GetChildList()) {
      // Hide previous child first.
      child.SetParent(ColorFinder.current.TempTrForHide);
    }

    if (ColorFamilyPrefab == null) {
      ColorFamilyPrefab = Resources.Load("ColorFamily") as GameObject;
    }

    foreach (StudioColor.ColorFamilyT colorType in searchResult.Keys) {
      GameObject colorFamilyGO;
      if (colorFamilyTypeToGODic.TryGetValue(colorType, out colorFamilyGO)) {
        colorFamilyGO.transform.SetParent(flowLayout_colorFamilies.transform);
      }
      else {
        colorFamilyGO = UnityEngine.Object.Instantiate(ColorFamilyPrefab);
        colorFamilyGO.transform.SetParent(flowLayout_colorFamilies.transform);
        colorFamilyGO.transform.localScale = Vector3.one;
        colorFamilyGO.tag = this.tag;

        ColorPalette_ColorFamily colorPaletteColorFamily = colorFamilyGO.GetComponent<ColorPalette_ColorFamily>();
        colorPaletteColorFamily.Text = "";
        colorPaletteColorFamily.LDrawColorFamily = colorType;

        // The All family gets a text label and a clear color, Neutral gets a white tint over a
        // black-and-white sprite, and every other family gets the library's color for it.
        if (colorPaletteColorFamily.LDrawColorFamily == StudioColor.ColorFamilyT.All) {
          colorPaletteColorFamily.Text = "All";
          colorPaletteColorFamily.Color = Color.clear;
        }
        else if (colorPaletteColorFamily.LDrawColorFamily == StudioColor.ColorFamilyT.Neutral) {
          colorPaletteColorFamily.Color = Color.white;
          colorPaletteColorFamily.SpriteName = "color-palette-bw";
        }
        else {
          colorPaletteColorFamily.Color = ColorLibrary.Instance.GetColorForFamily(colorType);
        }

        colorPaletteColorFamily.onSelected = OnSelectingColorFamily;

        colorFamilyTypeToGODic.Add(colorType, colorFamilyGO);
      }
    }

    // Repositioning is left to the flow through its repositionNow flag rather than done here.
    flowLayout_colorFamilies.repositionNow = true;

    resetScrollBarPosition();
  }

  /// <summary>
  /// Orders containers by the library's index for their category name: indices 2 and 5 give -3, so
  /// the first container sorts before the second.
  /// </summary>
  int OnCustomSortForColorCategory(Transform a, Transform b) {
    int indexForA = ColorLibrary.Instance.IndexOfCategoryNameForSort(a.name);
    int indexForB = ColorLibrary.Instance.IndexOfCategoryNameForSort(b.name);
    return (indexForA - indexForB);
  }

  /// <summary>
  /// Resolves children by fixed paths, so the hierarchy must contain these exact names.
  /// </summary>
  void getChildComponents() {
    Transform tr_ColorTilesScrollViewParent = transform.Find("ColorTilesScrollViewParent");
    colorTileScrollView = tr_ColorTilesScrollViewParent.Find("ColorTilesScrollView").GetComponent<UIScrollView>();
    flowLayout_colorTiles = colorTileScrollView.transform.Find("flowLayout").GetComponent<UIFlow>();

    flowLayout_colorFamilies = transform.Find("ColorFamiliesScrollViewParent").Find("ColorFamiliesScrollView").Find("flowLayout").GetComponent<UIFlow>();

    verticalScrollBar = tr_ColorTilesScrollViewParent.Find("OverlayPanelForScrollBar").Find("Scrollbar").GetComponent<UIScrollBar>();
  }

  /// <summary>
  /// A bar size of 1 with value 0 puts the scrollbar at its start. This does nothing until
  /// getChildComponents has found the bar.
  /// </summary>
  public void resetScrollBarPosition() {
    if (verticalScrollBar == null) {
      return;
    }

    verticalScrollBar.barSize = 1f;
    verticalScrollBar.value = 0;
  }

  /// <summary>
  /// The tile flow uses the custom category order instead of its default sorting.
  /// </summary>
  void Start() {
    getChildComponents();

    flowLayout_colorTiles.sorting = UIFlow.Sorting.Custom;
    flowLayout_colorTiles.onCustomSort = OnCustomSortForColorCategory;
  }

  /// <summary>
  /// The first draw waits for the color library to load and uses the finder's last keyword.
  /// </summary>
  void Update() {
    if (ColorLibrary.Instance.IsLoaded && !isNeedRedraw) {
      drawColorTile(ColorFinder.current.mLastKeyword);
      isNeedRedraw = true;
    }

    if (updateTileSet_Price.Count > 0) {
      // Finished tiles are collected and removed after the loop, because removing from a HashSet
      // while enumerating it throws.
      var updateDoneSet = new HashSet<ColorTile>();

      foreach (var colorTile in updateTileSet_Price) {
        if (UpdateColorTilePriceInfoString(colorTile
          , SelectionManager.Instance.SelectingList[0].Model.ModelName)) {
          updateDoneSet.Add(colorTile);
        }
      }

      foreach (var colorTile in updateDoneSet) {
        updateTileSet_Price.Remove(colorTile);
      }
    }
  }

  /// <summary>
  /// Looks up the BL price for the item number and for the tile's color converted to a BL color id.
  /// On success it writes the price in the default currency and the price marks, then returns true;
  /// it returns false when no data exists, so callers retry.
  /// </summary>
  bool UpdateColorTilePriceInfoString(ColorTile colorTile, string blItemNo) {
    BLBrickPriceInfo priceInfo = BLBrickMetaInfoManager.Instance.GetBLBrickPriceInfo(blItemNo
      , ColorLibrary.Instance.GetBLColorIdFromLDrawId(colorTile.LDrawColorCode));
    if (priceInfo != null) {
      var price = priceInfo.GetPrice();
      var marks = ColorLibrary.GetMarksForPrice((float)price);

      CurrencyInfo defaultCurrency = Preferences.Instance.BelleMexConfig.DefaultCurrency;

      colorTile.UpdatePriceInfoString(price, defaultCurrency);
      colorTile.m_Label_SubText.text = marks;
      return true;
    }
    return false;
  }

  void OnColorHover(bool isOver, int colorCode) {
    if (onHoverColor != null) {
      onHoverColor(isOver, colorCode);
    }
  }

  /// <summary>
  /// Deselection events also arrive here and are ignored.
  /// </summary>
  void OnColorSelected(GameObject obj, bool isSelected) {
    if (isSelected && (onColorSelected != null)) {
      onColorSelected(obj.GetComponent<ColorTile>());
    }
  }
}
