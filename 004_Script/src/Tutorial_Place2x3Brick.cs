using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lays out the Plate 2 x 3 with a Brick 1 x 2 beside it; completes once a Brick 1 x 2 stands on
/// the plate.
/// </summary>
public class Tutorial_Place2x3Brick : Tutorial_Step
{
    protected override void ConfigureInitialState()
    {
        BuildSnail(1);
        AddParts(new List<LDrawPart> { CreatePart(Brick1x2, Red, new Vector3(80, 0, 0)) });
    }

    public override bool CheckMissionIsCompleted()
    {
        // The plate is 40 x 60 LDU, turned so its long side runs along X; its top is at y = -8.
        return FindParts(Brick1x2).Exists(part =>
            Mathf.Abs(part.Position.y + 8f) < 1f && Mathf.Abs(part.Position.x) <= 30f && Mathf.Abs(part.Position.z) <= 20f);
    }
}
