using UnityEngine;

/// <summary>
/// Hides its object a short delay after being set to tween (the pointer left a hover menu);
/// clearing IsSetToTween before then keeps it shown.
/// </summary>
public class SBActiveTween : MonoBehaviour
{
    public float delay = 0.3f;
    bool mIsSetToTween;
    float mElapsed;

    public bool IsSetToTween
    {
        get => mIsSetToTween;
        set
        {
            mIsSetToTween = value;
            mElapsed = 0f;
        }
    }

    void Update()
    {
        if (!mIsSetToTween) return;
        mElapsed += Time.deltaTime;
        if (mElapsed < delay) return;
        mIsSetToTween = false;
        gameObject.SetActive(false);
    }
}
