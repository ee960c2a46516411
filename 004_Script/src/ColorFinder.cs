using UnityEngine;

/// <summary>
/// The floating color finder of the color palette: a searchable panel of color tiles. A chosen
/// tile goes to onColorSelected; applying the cheapest color raises onCheapestColorSelected.
/// Tiles filtered out are parked under TempTrForHide.
/// </summary>
public class ColorFinder : MonoBehaviour
{
    public delegate void ColorTileDelegate(ColorTile colorTile);
    public delegate void VoidDelegate();

    public static ColorFinder current;

    public ColorPaletteScrollViewPanel colorPaletteScrollView;
    public ColorFinder_CheapestColor cheapestColor;
    public UIEventListener eventListerner_CPFilter;
    public Transform tempTrForHide;
    public string mLastKeyword;
    public ColorTileDelegate onColorSelected;
    public VoidDelegate onCheapestColorSelected;

    public Transform TempTrForHide => tempTrForHide;

    public bool IsHide
    {
        get => !gameObject.activeSelf;
        set => gameObject.SetActive(!value);
    }

    /// <summary>
    /// Starts hidden; the caller shows it.
    /// </summary>
    public static ColorFinder Instantiate()
    {
        GameObject overlay = GameObject.Find("PanelForOverlay");
        GameObject go = Instantiate(Resources.Load("ColorFinder"), overlay != null ? overlay.transform : null) as GameObject;
        go.transform.localScale = Vector3.one;
        go.transform.localPosition = Vector3.zero;
        current = go.GetComponent<ColorFinder>();
        current.IsHide = true;
        return current;
    }

    // The finder of scene 1 is there from the start, hidden until the current colour is clicked.
    void Awake()
    {
        current = this;
        IsHide = true;
    }

    void Start()
    {
        if (colorPaletteScrollView != null) colorPaletteScrollView.onColorSelected += tile => onColorSelected?.Invoke(tile);
        if (cheapestColor != null) cheapestColor.onClickApply += () => onCheapestColorSelected?.Invoke();
        if (eventListerner_CPFilter != null) eventListerner_CPFilter.onSubmit += OnChangeSearchText;
    }

    void OnChangeSearchText(GameObject labelGo)
    {
        mLastKeyword = labelGo.GetComponent<UILabel>().text;
        if (colorPaletteScrollView == null) return;
        colorPaletteScrollView.drawColorTile(mLastKeyword);
        colorPaletteScrollView.resetScrollBarPosition();
    }

    void OnDestroy()
    {
        if (current == this) current = null;
    }
}
