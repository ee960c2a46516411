/*
 * Shows the current color as a tinted tile, a name label and a material badge. It listens to
 * BelleMex's current-color event, SelectionManager's selection changes and
 * PrimitivesColorChangedSignal on the project SignalBus. The selection and signal handlers only
 * set a dirty flag, and Update rebuilds the display once when it is set. With nothing selected it
 * shows BelleMex's current color; otherwise it shows the color shared by the selected parts, or
 * "Multiple Colors". Start publishes the instance through the static Current, and OnDestroy
 * unhooks the subscriptions.
 */
using System;
using Newtonsoft.Json.Linq;
using UnityEngine;

using Script.StudioZenject.Signals.Model;
using Zenject;

public class CP_ColorIndicator : MonoBehaviour {
    public delegate void VoidDelegate();

    /// <summary>
    /// Set at the end of Start; ColorPalette_MyFavoriteColors reads CurrentColorCode through it
    /// when adding a favorite.
    /// </summary>
    public static CP_ColorIndicator Current;

    private SignalBus _signalBus;
    
    /// <summary>
    /// Last code accepted by setColor; the "Multiple Colors" display leaves it at the previous
    /// value.
    /// </summary>
    private int currentColorCode;

    private UILabel label;

    private GameObject material_GO;

    public VoidDelegate onClicked;

    private UISprite sprite_Background;

    private UISprite sprite_Tile;

    /// <summary>
    /// Write-only; before Start has found the background sprite, assignments are ignored.
    /// </summary>
    public string BackGroundSpriteName {
        set {
            if (sprite_Background != null) {
                sprite_Background.spriteName = value;
            }
        }
    }

    public int CurrentColorCode => currentColorCode;

    /// <summary>
    /// Message sent by the UI event system when this object is clicked; CP_CurrentColor subscribes
    /// to onClicked to toggle the color finder.
    /// </summary>
    private void OnClick() {
        if (onClicked != null) {
            onClicked();
        }
    }
    private void Start () {
       
        // The child paths ColorTile/Color, ColorTile/Material and Label must exist; if one is
        // missing, Start throws before any subscription is made.
        sprite_Tile = transform.Find("ColorTile").Find("Color").GetComponent<UISprite>();
        sprite_Background = transform.GetComponent<UISprite>();
        label = transform.Find("Label").GetComponent<UILabel>();
        material_GO = transform.Find("ColorTile").Find("Material").gameObject;

        BelleMex.Instance.onChangedCurrentColor += this.OnSelectColor;
        EventDelegate.Add(SelectionManager.Instance.onChanged, OnSelectionChanged);

        this._signalBus = ProjectContext.Instance.Container.Resolve<SignalBus>();
        // 쓰면안되는데...
        this._signalBus.Subscribe<PrimitivesColorChangedSignal>(HandlePrimitivesColorChanged);
        
        Current = this;
    }
        

    private void OnDestroy() {
        if (BelleMex.Instance != null) {
            BelleMex.Instance.onChangedCurrentColor -= this.OnSelectColor;    
        }
                
        EventDelegate.Remove(SelectionManager.Instance.onChanged, OnSelectionChanged);
        this._signalBus?.TryUnsubscribe<PrimitivesColorChangedSignal>(this.HandlePrimitivesColorChanged);
    }

    private void HandlePrimitivesColorChanged() {
        mIsNeedToUpdateIndicator = true;
    }
    
    public void updateColor() {
        mIsNeedToUpdateIndicator = true;
    }

    private void OnSelectionChanged() {
        mIsNeedToUpdateIndicator = true;
    }

    private void OnSelectColor(int colorCode) {
        setColor(colorCode);
    }

    /// <summary>
    /// Codes with no studio color change nothing, not even currentColorCode.
    /// </summary>
    public void setColor(int colorCode) {
        var studioColor = ColorLibrary.Instance.GetStudioColorForLDrawCode(colorCode);
        if (studioColor == null) return;
        
        currentColorCode = colorCode;

        sprite_Tile.color = ColorLibrary.Instance.GetColorForLDrawCode(colorCode);
        label.text = ColorLibrary.Instance.GetStudioColorForLDrawCode(colorCode).ColorName;

        // A setColor call from outside is provisional: the next Update recomputes from the
        // selection and may overwrite it.
        mIsNeedToUpdateIndicator = true;
    }

    /// <summary>
    /// Starts true so the first Update paints the indicator.
    /// </summary>
    private bool mIsNeedToUpdateIndicator = true;

    private void Update () {
        if (mIsNeedToUpdateIndicator) {
            mIsNeedToUpdateIndicator = false;
            if (SelectionManager.Instance.SelectingCount == 0) {
                setColor(BelleMex.Instance.CurrentLDrawColor.LDrawColorCode);
                updateMaterial(BelleMex.Instance.CurrentLDrawColor.LDrawColorCode);
            }
            else {
                // -1 means no eligible part seen yet, -2 means conflicting colors. Example:
                // selected codes 4, 4 give 4; codes 4, 1 give -2 and the loop stops at the second
                // part.
                int primitivesColor = -1;
                foreach (var selectedLDrawPart in SelectionManager.Instance.SelectingList) {
                    // Parts with no model, or whose model is not a user-level submodel, take part;
                    // parts in user-level submodels are skipped.
                    if (selectedLDrawPart.Model == null || !selectedLDrawPart.Model.IsUserLevelSubModel) { 
                        if (primitivesColor == -1) {
                            primitivesColor = selectedLDrawPart.ColorCode;
                        }
                        else if (primitivesColor != selectedLDrawPart.ColorCode) {
                            primitivesColor = -2;
                            break;
                        }
                    }
                }

                // Every selected part was skipped, so fall back to the current color.
                if (primitivesColor == -1) {
                    setColor(BelleMex.Instance.CurrentLDrawColor.LDrawColorCode);
                }
                else if (primitivesColor == -2) {
                    // Tinted with the color of code 0; currentColorCode keeps its previous value.
                    sprite_Tile.color = ColorLibrary.Instance.GetColorForLDrawCode(0);
                    label.text = "Multiple Colors";
                }
                else {
                    setColor(primitivesColor);
                }

                // The -1 and -2 sentinels are negative, so updateMaterial hides the badge for
                // both, even though -1 shows the current color above.
                updateMaterial(primitivesColor);
            }
        }
    }

    /// <summary>
    /// Shows a badge sprite for the color's category, or hides it for negative codes, unknown codes
    /// and categories with no badge.
    /// </summary>
    private void updateMaterial(int colorCode) {
        if (material_GO == null) {
            return;
        }

        if (colorCode < 0) {
            material_GO.SetActive(false);
            return;
        }

        var studioColor = ColorLibrary.Instance.GetStudioColorForLDrawCode(colorCode);
        if (studioColor == null) {
            material_GO.SetActive(false);
            return;
        }
        
        
        // 이건 명심해야합니다.
        // designMaterial 로 돌리지 마셈.
        if (material_GO != null) {
            if (studioColor.CategoryName.Equals("Transparent Colors")) {
                material_GO.SetActive(true);
                material_GO.GetComponent<UISprite>().spriteName = "Material_Trans";
            }
            else if (studioColor.CategoryName.Equals("Glitter Colors")) {
                material_GO.SetActive(true);
                material_GO.GetComponent<UISprite>().spriteName = "Material_Glitter";
            }
            else if (studioColor.CategoryName.Equals("Chrome Colors")) {
                material_GO.SetActive(true);
                material_GO.GetComponent<UISprite>().spriteName = "Material_Chrome";
            }
            else if (studioColor.CategoryName.Equals("Metallic Colors")) {
                material_GO.SetActive(true);
                material_GO.GetComponent<UISprite>().spriteName = "Material_Metallic";
            }
            else if (studioColor.CategoryName.Equals("Pearl Colors")) {
                material_GO.SetActive(true);
                material_GO.GetComponent<UISprite>().spriteName = "Material_Pearl";
            }
            else if (studioColor.CategoryName.Equals("Rubber Colors")) {
                material_GO.SetActive(true);
                material_GO.GetComponent<UISprite>().spriteName = "Material_Rubber";
            }
            else if (studioColor.CategoryName.Equals("Speckle Colors")) {
                material_GO.SetActive(true);
                // Within the speckle category two codes have their own sprites; all others use the
                // generic one.
                if (colorCode == 133) {
                    material_GO.GetComponent<UISprite>().spriteName = "Material_Speckle_Gold";
                }
                else if (colorCode == 75) {
                    material_GO.GetComponent<UISprite>().spriteName = "Material_Speckle_Copper";
                }
                else {
                    material_GO.GetComponent<UISprite>().spriteName = "Material_Speckle";
                }
            }
            else {
                // Categories with no badge hide it.
                material_GO.SetActive(false);
            }
        }
    }
    
    
}
