/*
 * Holds one static, shared snap-in blink: SetFlagToBlink enables it, Start begins a run only when
 * enabled, each Update advances m_Cnt by blinkSpeed, and GetColor fades alpha as 1 - m_Cnt while a
 * run is active.
 */
using UnityEngine;

internal class SnapInEffect
{
    private const float blinkSpeed = 0.2f;
    private static bool m_isBlinkForSnapIn = false;
    private static bool m_isBlinkForSpanInStarted = false;
    private static float m_Cnt = 0.0f;
    private static readonly int m_TotalBlinkCount = 1;
    private static int m_CurrentBlinkCount = 1;

    public static void Start()
    {
        if (m_isBlinkForSnapIn)
        {

            m_Cnt = 0.0f;
            m_CurrentBlinkCount = 1;
            m_isBlinkForSpanInStarted = true;
        }
    }

    public static void SetFlagToBlink(bool bValue)
    {
        m_isBlinkForSnapIn = bValue;
    }

    /// <summary>
    /// Outside a run the color is left untouched.
    /// </summary>
    public static void GetColor(ref Color color)
    {
        if (m_isBlinkForSpanInStarted)
        {

            float value = m_Cnt;
            color.a = 1.0f - value;
        }
    }

    /// <summary>
    /// m_Cnt passes 1 after about six calls at 0.2 each; since m_TotalBlinkCount is 1, that first
    /// pass ends the run and resets m_Cnt.
    /// </summary>
    public static void Update()
    {
        if (m_isBlinkForSpanInStarted)
        {
            m_Cnt += blinkSpeed;

            if (m_Cnt > 1)
            {
                if (m_CurrentBlinkCount >= m_TotalBlinkCount)
                {
                    m_isBlinkForSpanInStarted = false;
                }
                else
                {
                    m_CurrentBlinkCount += 1;
                }

                m_Cnt = 0.0f;
            }
        }
    }
}
