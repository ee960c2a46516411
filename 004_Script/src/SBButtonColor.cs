using UnityEngine;

/// <summary>
/// NGUI button tint with a checked flag: a checked button keeps the pressed look.
/// </summary>
public class SBButtonColor : UIButtonColor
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

    public override void SetState(State state, bool instant = false) => base.SetState(state, instant);
}
