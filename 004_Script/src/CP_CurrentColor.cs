/*
 * Opens and closes the shared ColorFinder panel from the primary color indicator. Start finds the
 * indicator and subscribes to its click, and each click creates or attaches to
 * ColorFinder.current, then flips its visibility and the indicator's background. A color chosen in
 * the finder is passed to onColorSelected and then flips visibility again.
 */
using UnityEngine;

public class CP_CurrentColor : MonoBehaviour {
    public delegate void ColorTileDelegate(ColorTile colorTile);

    public static CP_CurrentColor Current;

    private ColorFinder colorFinder;

    private CP_ColorIndicator colorIndicator;

    public ColorTileDelegate onColorSelected;

    public void OnClickCurrentColor() {
        InstantiateColorFinder();
        if (colorFinder != null) {
            ToggleShowHide();
        }
    }

    private void InstantiateColorFinder() {
        // The finder is created if needed and hooked up as soon as ColorFinder.current exists.
        if (ColorFinder.current == null) {
            ColorFinder.Instantiate();
        }
        // Hooked only once: after this colorFinder is non-null, so later clicks don't add
        // duplicate handlers.
        if (colorFinder == null && ColorFinder.current != null) {
            colorFinder = ColorFinder.current;
            colorFinder.onColorSelected += OnColorSelected;
            colorFinder.onCheapestColorSelected += ToggleShowHide;
        }
    }

    private void ToggleShowHide() {
        // The background is white while the finder is hidden and dark gray while it is shown.
        colorFinder.IsHide = !colorFinder.IsHide;
        if (colorFinder.IsHide) {
            colorIndicator.BackGroundSpriteName = "background_white";
        }
        else {
            colorIndicator.BackGroundSpriteName = "background_darkGray";
        }
    }

    private void OnFinishTween(bool isCollapsed) {
        // Sends UpdateAnchors to this object and its children, such as RightPanelFlowLayout, so
        // they reflow.
        BroadcastMessage("UpdateAnchors", SendMessageOptions.DontRequireReceiver);
    }

    private void OnColorSelected(ColorTile colorTile) {
        if (onColorSelected != null) {
            onColorSelected(colorTile);
        }

        OnClickCurrentColor();
    }

    private void initEventHandler() {
        transform.Find("DefaultWidget").Find("PrimaryColor").GetComponent<CP_ColorIndicator>().onClicked +=
            OnClickCurrentColor;
    }

    private void Start() {
        colorIndicator = transform.Find("DefaultWidget").Find("PrimaryColor").GetComponent<CP_ColorIndicator>();
        initEventHandler();

        Current = this;
    }
}
