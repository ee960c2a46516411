using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lays out a selected Brick 1 x 2; completes once it has been turned.
/// </summary>
public class Tutorial_RotateABrick : Tutorial_Step
{
    private LDrawPart m_brick;
    private Quaternion m_initialRotation;

    protected override void ConfigureInitialState()
    {
        m_brick = CreatePart(Brick1x2, Red, Vector3.zero);
        AddParts(new List<LDrawPart> { m_brick });
        m_initialRotation = m_brick.Rotation;
        SelectionManager.Instance.addToSelection(m_brick);
    }

    public override bool CheckMissionIsCompleted()
    {
        return IsRotated(m_brick, m_initialRotation);
    }
}
