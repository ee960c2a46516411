using UnityEngine;

/// <summary>
/// NGUI button with a checked flag (check boxes, radio and toggle buttons): a checked button keeps
/// the pressed look. Clicks do not toggle it; the owner sets IsChecked.
/// </summary>
public class SBButton : UIButton
{
    [SerializeField] bool mIsChecked;

    public bool IsChecked
    {
        get => mIsChecked;
        set
        {
            mIsChecked = value;
            if (mState != State.Disabled) SetState(value ? State.Pressed : State.Normal, true);
        }
    }

    public override void SetState(State state, bool instant = false)
    {
        // Hover and release fall back to the pressed look while checked.
        if (mIsChecked && state == State.Normal || mIsChecked && state == State.Hover) state = State.Pressed;
        base.SetState(state, instant);
    }
}
