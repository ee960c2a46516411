/*
 * A palette tile for one LDraw color code. Setting LDrawColorCode tints the Tile/Color sprite,
 * shows a material badge chosen by MaterialSpriteName and sets the tooltip text. The tile also
 * passes on popup menu selections as onClickDelete and hover as onHover with its code, and keeps a
 * price line that its tooltip appends to the label text.
 */
using System;
using UnityEngine;

public class ColorTile : MonoBehaviour {
    public delegate void ColorTileDelegate(ColorTile colorTile);

    public delegate void BoolIntDelegate(bool isOver, int colorCode);

    [SerializeField]
    private ToolTipText _tooltip;
    private int colorCode;
    public GameObject m_GO_CustomColor;

    public UILabel m_Label_Text;

    public UILabel m_Label_SubText;

    private GameObject material_GO;

    public ColorTileDelegate onClickDelete;

    public BoolIntDelegate onHover;

    public string PriceStr;

    private UISprite uiSpriteTile;

    public ColorTile(int colorCode) {
        this.colorCode = colorCode;
    }

    /// <summary>
    /// The setter refreshes the tile right away, and that may happen before Start.
    /// </summary>
    public int LDrawColorCode {
        get => colorCode;
        set {
            colorCode = value;
            updateTile();
        }
    }

    /// <summary>
    /// Returns null for categories with no badge; within the speckle category two codes have their
    /// own sprites.
    /// </summary>
    public static string MaterialSpriteName(StudioColor studioColor) {
        // 이건 명심해야함. desigMaterial 로 돌리지 마라간다.
        if (studioColor.CategoryName.Equals("Transparent Colors")) {
            return "Material_Trans";
        }
        if (studioColor.CategoryName.Equals("Glitter Colors")) {
            return "Material_Glitter";
        }
        if (studioColor.CategoryName.Equals("Chrome Colors")) {
            return "Material_Chrome";
        }
        if (studioColor.CategoryName.Equals("Metallic Colors")) {
            return "Material_Metallic";
        }
        if (studioColor.CategoryName.Equals("Pearl Colors")) {
            return "Material_Pearl";
        }
        if (studioColor.CategoryName.Equals("Rubber Colors")) {
            return "Material_Rubber";
        }
        if (studioColor.CategoryName.Equals("Speckle Colors")) {
            if (studioColor.LDrawColorCode == 133) {
                return "Material_Speckle_Gold";
            }
            if (studioColor.LDrawColorCode == 75) {
                return "Material_Speckle_Copper";
            }
            return "Material_Speckle";
        }

        return null;
    }

    private void updateTile() {
        // Looked up lazily so the setter works before Start; the lookup repeats on each update if
        // there is no Material child.
        if (material_GO == null) {
            getChildComponents();
        }

        var studioColor = ColorLibrary.Instance.GetStudioColorForLDrawCode(colorCode);
        // The tint is set before the null check, so an unknown code still tints the tile but
        // leaves the badge and tooltip as they were.
        uiSpriteTile.color = ColorLibrary.Instance.GetColorForLDrawCode(colorCode);
        if (studioColor == null) return;
        
        if (material_GO != null) {
            string materialSpriteName = MaterialSpriteName(studioColor);
            if (materialSpriteName == null) {
                material_GO.SetActive(false);
            }
            else {
                material_GO.SetActive(true);
                material_GO.GetComponent<UISprite>().spriteName = materialSpriteName;
            }
        }
        
        if (_tooltip != null) {
            _tooltip.Message = studioColor.ColorName;
        }
       
    }

    public void SetColorLabelText(string colorStr) {
        if (m_Label_Text != null) {
            m_Label_Text.text = colorStr;
        }
    }

    /// <summary>
    /// Any item chosen in the tile's popup menu is treated as a delete.
    /// </summary>
    private void OnSelectMenuItem(SBMenuItem item) {
        if (onClickDelete != null) {
            onClickDelete(this);
        }
    }

    private void getChildComponents() {
        var tileT = transform.Find("Tile");
        if (tileT != null) {
            uiSpriteTile = tileT.Find("Color").GetComponent<UISprite>();
            var materialT = tileT.Find("Material");
            if (materialT != null) {
                material_GO = materialT.gameObject;
            }
        }
    }

    private void Start() {
        // Needs a Tile child, or Start throws.
        var tileTooltip = transform.Find("Tile").GetComponent<SBPopupListRoot>();
        if (tileTooltip != null) {
            tileTooltip.onSelectMenuItem += OnSelectMenuItem;
        }
    }

    private void OnHover(bool isOver) {
        if (onHover != null) {
            onHover(isOver, colorCode);
        }
    }

    public void UpdatePriceInfoString(double price, CurrencyInfo currencyInfo) {
        // A negative price marks missing sales data.
        if (price < 0) {
            PriceStr = "Price: Not enough sales data";
        }
        else {
            // Converted by exRate and shown with up to three decimals. Example: price 0.1234,
            // exRate 1, code "EUR" gives "Price: 0.123 EUR".
            PriceStr = string.Format("Price: {0:0.###} {1}", price * currencyInfo.exRate, currencyInfo.code);
        }
    }


    /// <summary>
    /// Only showing is handled; the label text is combined with the price line when one has been
    /// set.
    /// </summary>
    private void OnTooltip(bool isShow) {
        if (isShow) {
            if (PriceStr != null) {
                Script.Services.TooltipService.Instance.ShowTooltip(m_Label_Text.text + ", " + PriceStr);
            }
            else {
                Script.Services.TooltipService.Instance.ShowTooltip(m_Label_Text.text);
            }
        }
    }
}
