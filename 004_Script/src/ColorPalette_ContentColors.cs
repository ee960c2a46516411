/*
 * Shows one mini tile per distinct color used by parts in the loaded file, inside a collapsible
 * grid whose height follows the panel width. Part additions and removals, model-open completion
 * and primitive-color signals only set a flag; Update rebuilds the color list and tiles once no
 * model is opening or loading. Init must run before Start, because Start subscribes on the
 * injected signal bus. Clicking a tile raises onColorSelected, and layout or collapse changes
 * raise onHeightChanged.
 */
using UnityEngine;
using System.Collections.Generic;

using Object = UnityEngine.Object;
using Zenject;
using Script.StudioZenject.Signals.Model;

public class ColorPalette_ContentColors : MonoBehaviour {
  /// <summary>
  /// Set in Start to the most recently started instance.
  /// </summary>
  public static ColorPalette_ContentColors Current;

  static GameObject ColorTileMiniPrefab;
  SignalBus _signalBus;

  public List<int> contentColors = new List<int>();

  /// <summary>
  /// Starts true so the first Update builds the color list.
  /// </summary>
  bool mIsNeedRegenerateColorTiles = true;

  public delegate void ColorTileDelegate(ColorTile colorTile);
  public ColorTileDelegate onColorSelected;

  public delegate void VoidDelegate();
  public VoidDelegate onHeightChanged;

  // Child components.
  CollapsableWidget collapsableWidget;
  UISprite uiSprite_Collapse;
  UIGrid gridLayout;

  void OnClickColor(GameObject obj) {
    // Only touch id -1 passes. The listener sits on the Tile sprite, so the ColorTile component is
    // read from its parent.
    if (UICamera.currentTouchID == -1 && (onColorSelected != null)) {
      onColorSelected(obj.transform.parent.GetComponent<ColorTile>());
    }
  }

  void OnClickCollapseButton(GameObject obj) {
    collapsableWidget.OnClickCollapseButton(obj);
    if (collapsableWidget.isCollapsed) {
      uiSprite_Collapse.spriteName = "expand-collapsed";
    } else {
      uiSprite_Collapse.spriteName = "expand-down";
    }

    if (onHeightChanged != null) {
      onHeightChanged();
    }
  }

  /// <summary>
  /// DestroyImmediate removes the old tiles at once; Destroy would defer removal to the end of the
  /// frame, and Reposition would still count them.
  /// </summary>
  void generateColorTiles() {
    var childList = gridLayout.GetChildList();

    for (var i = 0; i < childList.Count; ++i) {
      Object.DestroyImmediate(childList[i].gameObject);
    }

    if (ColorTileMiniPrefab == null) {
      ColorTileMiniPrefab = Resources.Load("ColorTile_Mini") as GameObject;
    }

    foreach (int colorCode in contentColors) {
      GameObject tileGO = Object.Instantiate(ColorTileMiniPrefab);
      tileGO.transform.SetParent(gridLayout.transform);
      tileGO.transform.localScale = Vector3.one;
      tileGO.transform.localPosition = Vector3.zero;
      tileGO.name = colorCode.ToString();

      // Tile depth.
      UISprite colorTileSprite = tileGO.transform.Find("Tile").GetComponent<UISprite>();
      colorTileSprite.depth = 6;

      tileGO.GetComponent<ColorTile>().LDrawColorCode = colorCode;

      colorTileSprite.GetComponent<UIEventListener>().onClick = OnClickColor;
    }
    updateGridLayout();
  }

  void getChildComponents() {
    collapsableWidget = GetComponent<CollapsableWidget>();
    uiSprite_Collapse = transform.Find("Title").Find("Icon_Collapse").GetComponent<UISprite>();
    gridLayout = transform.Find("Container").Find("Grid").GetComponent<UIGrid>();
  }

  void initEventHandler() {
    uiSprite_Collapse.GetComponent<UIEventListener>().onClick += OnClickCollapseButton;
    GameWorld.Current.onAddedPart += (LDrawPart part) => { mIsNeedRegenerateColorTiles = true; };
    GameWorld.Current.onRemovedPart += (LDrawStep step, LDrawPart part) => { mIsNeedRegenerateColorTiles = true; };

    BelleMex.Instance.onCompleteOpenModel += HandleNeedRegenerateColorTiles;
    Preferences.Instance.LayoutInfo.onChangedRightPanelSize += updateGridLayout;
    _signalBus.Subscribe<PrimitivesColorChangedSignal>(HandleNeedRegenerateColorTiles);
  }

  void OnDestroy() {
    if (BelleMex.Instance != null) {
      BelleMex.Instance.onCompleteOpenModel -= HandleNeedRegenerateColorTiles;
    }
    Preferences.Instance.LayoutInfo.onChangedRightPanelSize -= updateGridLayout;
    _signalBus?.TryUnsubscribe<PrimitivesColorChangedSignal>(HandleNeedRegenerateColorTiles);
  }

  void HandleNeedRegenerateColorTiles() {
    mIsNeedRegenerateColorTiles = true;
  }

  void updateGridLayout() {
    if (Preferences.Instance.LayoutInfo.IsRightPanelMinimized) {
      return;
    }

    // Tiles are 22 wide after 56 of margin: a width of 300 gives 244 / 22 = 11 per line. Widths
    // under 78 give 0, which returns before the height division below.
    gridLayout.maxPerLine = ((int)Preferences.Instance.LayoutInfo.RightWidth - 56) / 22;
    if (gridLayout.maxPerLine == 0) {
      return;
    }

    gridLayout.Reposition();

    CollapsableWidget collapsable = GetComponent<CollapsableWidget>();
    // Rows times 22, plus 24 for the title: 23 colors at 11 per line give 1 + 22/11 = 3 rows and a
    // height of 90. With no colors, -1/11 truncates to 0, giving one row and a height of 46.
    collapsable.ChangeOriginalHeight((1 + ((contentColors.Count - 1) / gridLayout.maxPerLine)) * 22 + 24);
    GetComponent<UIWidget>().height = collapsable.originalHeight;

    if (onHeightChanged != null) {
      onHeightChanged();
    }
  }

  void Start() {
    getChildComponents();
    initEventHandler();
    generateColorTiles();

    Current = this;
  }

  void Update() {
    if (mIsNeedRegenerateColorTiles) {
      // While a model opens or loads, this waits; the flag stays set, so the rebuild happens
      // afterward.
      if (GameWorld.Current != null && GameWorld.Current.IsOnOpenOrLoadingModel) {
        return;
      }

      contentColors.Clear();
      var loadedFile = Script.Services.LoadedFileService.Instance.LoadedFile;
      if (loadedFile != null) {
        foreach (LDrawModel subModel in loadedFile.SubModels) {
          // Only the active model and submodels with parts placed in the world count. Color code
          // 16 and parts whose model is a user-level submodel are skipped, and each code is listed
          // once.
          if (loadedFile.ActiveModel == subModel || subModel.IsHaveAssignedPartInWorld) {
            foreach (LDrawPart part in subModel.SubLDrawPartsList) {
              if (!contentColors.Contains(part.ColorCode) && part.ColorCode != 16) {
                if (part.Model == null || !part.Model.IsUserLevelSubModel) {
                  contentColors.Add(part.ColorCode);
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

  [Inject]
  public void Init(SignalBus signalBus) {
    _signalBus = signalBus;
  }

}
