/*
 * Holds one color's id or code and name under three naming schemes.
 */
using UnityEngine;

public class ColorMappingInfo
{
    public int blColorId;
    public string blColorName;
    public int lddColorCode;
    public string lddColorName;
    public int ldrawColorCode;
    public string ldrawColorName;
}
