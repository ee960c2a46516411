/*
 * Builds a box outline from twelve bar transforms sized to fit a given bounds. Instantiate loads
 * the "BorderGenerator" resource once, caches it in the static Prefab and clones it; the caller
 * then sets thickness, color and bounds before calling Generate. Generate tints the material and
 * places four top bars, four bottom bars and four vertical posts in local space, so the outline is
 * centered on the generator's own transform.
 */
using UnityEngine;

public class BorderGenerator : MonoBehaviour {
    public float thickness;
    public Color color;
    public Bounds bounds;
    public Transform TopFront;
    public Transform TopBack;
    public Transform TopLeft;
    public Transform TopRight;
    public Transform BottomFront;
    public Transform BottomBack;
    public Transform BottomLeft;
    public Transform BottomRight;
    public Transform LeftBack;
    public Transform LeftFront;
    public Transform RightFront;
    public Transform RightBack;
    public Material BorderMaterial;

    public static GameObject Prefab = null;

    public static BorderGenerator Instantiate() {
        if (Prefab == null) {
            Prefab = Resources.Load("BorderGenerator") as GameObject;
        }

        return Instantiate(Prefab).GetComponent<BorderGenerator>();
    }

    public void Generate() {
        // Changes the Material object itself, so every renderer that shares it takes this color.
        BorderMaterial.color = color;
        float halfThickness = thickness / 2;
        Vector3 halfBounds = bounds.size / 2;

        // Each bar is inset by half its thickness so its outer face lies on the bounds; for size
        // (10,4,6) and thickness 1, TopFront sits at (0, 1.5, 2.5).
        TopFront.localPosition = new Vector3(0, halfBounds.y - halfThickness, halfBounds.z - halfThickness);
        TopBack.localPosition = new Vector3(0, halfBounds.y - halfThickness, -halfBounds.z + halfThickness);
        TopLeft.localPosition = new Vector3(-halfBounds.x + halfThickness, halfBounds.y - halfThickness, 0);
        TopRight.localPosition = new Vector3(halfBounds.x - halfThickness, halfBounds.y - halfThickness, 0);

        BottomFront.localPosition = new Vector3(0, -(halfBounds.y - halfThickness), halfBounds.z - halfThickness);
        BottomBack.localPosition = new Vector3(0, -(halfBounds.y - halfThickness), -halfBounds.z + halfThickness);
        BottomLeft.localPosition = new Vector3(-halfBounds.x + halfThickness, -(halfBounds.y - halfThickness), 0);
        BottomRight.localPosition = new Vector3(halfBounds.x - halfThickness, -(halfBounds.y - halfThickness), 0);

        // The length leaves out both corners, which the vertical posts fill: 10 - 2 = 8 in the
        // example above.
        BottomBack.localScale = BottomFront.localScale = TopBack.localScale = TopFront.localScale = new Vector3(bounds.size.x - thickness * 2, thickness, thickness);

        BottomRight.localScale = BottomLeft.localScale = TopRight.localScale = TopLeft.localScale = new Vector3(bounds.size.z - thickness * 2, thickness, thickness);

        LeftBack.localPosition = new Vector3(-halfBounds.x + halfThickness, 0, -halfBounds.z + halfThickness);
        LeftFront.localPosition = new Vector3(-halfBounds.x + halfThickness, 0, halfBounds.z - halfThickness);
        RightFront.localPosition = new Vector3(halfBounds.x - halfThickness, 0, halfBounds.z - halfThickness);
        RightBack.localPosition = new Vector3(halfBounds.x - halfThickness, 0, -halfBounds.z + halfThickness);
        
        LeftBack.localScale = LeftFront.localScale = RightFront.localScale = RightBack.localScale = new Vector3(thickness, bounds.size.y, thickness);
    }
}
