/*
 * Pairs two connectivity infos and lazily computes the distance between their world positions,
 * using -1 to mean "not computed". ScreenDistance starts as that same world distance unless a
 * value is set.
 */
using UnityEngine;

public class ConnectivityTestCase
{
    public ConnectivityInfo connInfoFrom;
    public ConnectivityInfo connInfoTo;

    float m_screenDistance = -1;

    public float ScreenDistance
    {
        get {
            if (m_screenDistance < 0)
                m_screenDistance = (connInfoFrom.connectivity.Position - connInfoTo.connectivity.Position).magnitude;
            return m_screenDistance;
        }
        set {
            m_screenDistance = value;
        }
    }

    float m_worldDistance = -1;
    public float WorldDistance
    {
        get {
            if (m_worldDistance < 0)
                m_worldDistance = (connInfoFrom.connectivity.Position - connInfoTo.connectivity.Position).magnitude;
            return m_worldDistance;
        }
    }
}
