using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The brick information panel; its views ask it what the selection holds.
/// </summary>
public class BrickInfoWidget : MonoBehaviour
{
    public static bool containsOnlySubmodels(List<LDrawPart> parts)
    {
        if (parts.Count == 0) return false;
        foreach (LDrawPart part in parts)
            if (!part.Model.IsUserLevelSubModel) return false;
        return true;
    }
}
