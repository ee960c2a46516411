/*
 * Holds one placed brick's color, size in cells, price, part name, position and rotation.
 */
using UnityEngine;
using Color = UnityEngine.Color;

public class BrickPixel
{
    public Color originalColor;
    public int ldrawColorCodeCIE;

    public bool isTransparent;

    public short nWidth;

    public short nHeight;

    public double UnitPrice;

    public string partName;

    public Vector2 brickPos;

    public bool IsRotated;
    public bool isPartTopLeft = true;

    public bool isLargePart()
    {
        // Any side above one counts as large, so 1x2 is large but 1x1 is not.
        if (nWidth > 1 || nHeight > 1)
        {
            return true;
        }

        return false;
    }
}
