/*
 * Records the rotation of each lever in the laid-out snail. The check passes once any lever
 * differs from its recorded rotation by more than one degree.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Completes once a feeler's lever has been angled.
/// </summary>
public class Tutorial_Hinge : Tutorial_Step
{
    private Dictionary<LDrawPart, Quaternion> m_initialRotations;

    protected override void ConfigureInitialState()
    {
        BuildSnail(5, Red, Black);
        m_initialRotations = new Dictionary<LDrawPart, Quaternion>();
        // If no lever is found, the record is empty and the step never completes.
        foreach (LDrawPart lever in FindParts(FeelerLever))
            m_initialRotations[lever] = lever.Rotation;
    }

    public override bool CheckMissionIsCompleted()
    {
        foreach (var pair in m_initialRotations)
        {
            if (IsRotated(pair.Key, pair.Value))
                return true;
        }
        return false;
    }
}
