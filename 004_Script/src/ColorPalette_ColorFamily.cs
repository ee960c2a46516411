/*
 * A color-family button holds a family type, a display color on its sprite and a label; clicking
 * it raises onSelected with itself so the panel can show that family's tiles. The panel sets Text
 * and SpriteName right after instantiating, possibly before Start, so those accessors look up the
 * child Sprite and Label on demand.
 */
using UnityEngine;

public class ColorPalette_ColorFamily : MonoBehaviour {
    public delegate void ColorFamilyDelegate(ColorPalette_ColorFamily colorFamily);
    public ColorFamilyDelegate onSelected;

    /// <summary>
    /// Starts clear, so assigning Color.clear, as the All family does, hits the unchanged check and
    /// leaves the sprite's color untouched.
    /// </summary>
    Color color = Color.clear;

    // Child components.
    UISprite sprite;
    UILabel label;

    public string Text {
        get {
            if (label == null) {
                getComponents();
            }

            return label.text;
        }

        set {
            if (label == null) {
                getComponents();
            }

            label.text = value;
        }
    }

    StudioColor.ColorFamilyT colorFamilyT;
    public StudioColor.ColorFamilyT LDrawColorFamily {
        get {
            return this.colorFamilyT;
        }

        set {
            if (this.colorFamilyT == value) {
                return;
            }

            this.colorFamilyT = value;
        }
    }

    public Color Color {
        get {
            return color;
        }

        set {
            if (color == value) {
                return;
            }

            color = value;

            sprite.color = color;
        }
    }

    public string SpriteName {
        set {
            if (sprite == null) {
                getComponents();
            }

            sprite.spriteName = value;
        }
    }

    /// <summary>
    /// Only true raises onSelected; setting false does nothing.
    /// </summary>
    public bool IsSelect {
        set {
            if (value && (onSelected != null)) {
                onSelected(this);
            }
        }
    }

    public void OnClick() {
        IsSelect = true;
    }

    void getComponents() {
        sprite = transform.Find("Sprite").GetComponent<UISprite>();
        label = transform.Find("Label").GetComponent<UILabel>();
    }

    void Start() {
        getComponents();
    }
}
