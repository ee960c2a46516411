// Stand-in for NGUI: buttons, toggles, bars and text inputs keep their state and run their EventDelegate lists; nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

public class UIButtonColor : MonoBehaviour
{
    public enum State { Normal, Hover, Pressed, Disabled }

    protected State mState;

    // The widget that shows the state's colour; this object's own when none is set.
    public GameObject tweenTarget;
    public Color hover = new Color(0.88f, 0.78f, 0.59f);
    public Color pressed = new Color(0.72f, 0.64f, 0.48f);
    public Color disabledColor = Color.grey;
    Color mDefaultColor = Color.white;

    public Color defaultColor
    {
        get => mDefaultColor;
        set { mDefaultColor = value; if (mState == State.Normal) ApplyColor(); }
    }

    public State state
    {
        get => mState;
        set => SetState(value, false);
    }

    public virtual void SetState(State state, bool instant)
    {
        mState = state;
        // The instant flag is ignored, so the colour changes at once; NGUI fades to the new colour
        // over time unless instant is set.
        ApplyColor();
    }

    void ApplyColor()
    {
        UIWidget w = (tweenTarget != null ? tweenTarget : gameObject).GetComponent<UIWidget>();
        if (w != null)
            w.color = mState == State.Hover ? hover : mState == State.Pressed ? pressed : mState == State.Disabled ? disabledColor : mDefaultColor;
    }
}

public class UIButton : UIButtonColor
{
    public List<EventDelegate> onClick = new List<EventDelegate>();
    public string hoverSprite, pressedSprite, disabledSprite;
    string mNormalSprite;

    public string normalSprite
    {
        get => mNormalSprite;
        set { mNormalSprite = value; if (mState == State.Normal) SetState(State.Normal, true); }
    }

    // The target sprite shows the state's sprite, where one is named.
    public override void SetState(State state, bool instant)
    {
        base.SetState(state, instant);
        string name = state == State.Hover ? hoverSprite : state == State.Pressed ? pressedSprite : state == State.Disabled ? disabledSprite : normalSprite;
        UISprite sprite = (tweenTarget != null ? tweenTarget : gameObject).GetComponent<UISprite>();
        if (sprite != null && !string.IsNullOrEmpty(name))
            sprite.spriteName = name;
    }

    // A disabled button turns its collider off and ignores clicks.
    public bool isEnabled
    {
        get
        {
            // With no collider at all this button counts as enabled. NGUI's isEnabled is false
            // then, and it also accepts an enabled 2D collider.
            Collider c = GetComponent<Collider>();
            return enabled && (c == null || c.enabled);
        }
        set
        {
            Collider c = GetComponent<Collider>();
            if (c != null) c.enabled = value;
            else enabled = value;
            SetState(value ? State.Normal : State.Disabled, false);
        }
    }

    void OnClick()
    {
        if (isEnabled) EventDelegate.Execute(onClick);
    }
}

public class UIToggle : MonoBehaviour
{
    public List<EventDelegate> onChange = new List<EventDelegate>();
    [SerializeField] bool mValue;

    public bool value
    {
        get => mValue;
        set => Set(value);
    }

    public void Set(bool state, bool notify = true)
    {
        if (mValue == state) return;
        mValue = state;
        if (notify) EventDelegate.Execute(onChange);
    }

    void OnClick()
    {
        if (enabled) Set(!mValue);
    }
}

public class UIProgressBar : MonoBehaviour
{
    public List<EventDelegate> onChange = new List<EventDelegate>();
    [SerializeField] float mValue = 1f;

    public float value
    {
        get => mValue;
        set => Set(value);
    }

    public void Set(float value, bool notify = true)
    {
        value = Mathf.Clamp01(value);
        if (mValue == value) return;
        mValue = value;
        if (notify) EventDelegate.Execute(onChange);
    }
}

public class UISlider : UIProgressBar { }

public class UIScrollBar : UISlider
{
    [SerializeField] float mSize = 1f;

    public float barSize
    {
        get => mSize;
        set => mSize = Mathf.Clamp01(value);
    }
}

public class UIInput : MonoBehaviour
{
    public enum Validation { None, Integer, Float, Alphanumeric, Username, Name, Filename }
    public enum OnReturnKey { Default, Submit, NewLine }
    public delegate char OnValidate(string text, int charIndex, char addedChar);

    public UILabel label;
    public Color defaultColor = new Color(0.7f, 0.7f, 0.7f);
    public Color activeTextColor = Color.white;
    public Validation validation;
    public OnValidate onValidate;
    public OnReturnKey onReturnKey;
    public bool selectAllTextOnFocus = true;
    public List<EventDelegate> onChange = new List<EventDelegate>();
    public List<EventDelegate> onSubmit = new List<EventDelegate>();
    public List<EventDelegate> onSelected = new List<EventDelegate>();
    public List<EventDelegate> onDeselected = new List<EventDelegate>();
    [SerializeField] string mValue = "";
    [SerializeField] string mDefaultText = "";

    public string value
    {
        get => mValue;
        set => Set(value);
    }

    public string text
    {
        get => mValue;
        set => Set(value);
    }

    public string defaultText
    {
        get => mDefaultText;
        set
        {
            mDefaultText = value;
            UpdateLabel();
        }
    }

    public bool isSelected
    {
        get => UICamera.selectedObject == gameObject;
        set
        {
            if (value) UICamera.selectedObject = gameObject;
            else if (isSelected) UICamera.selectedObject = null;
        }
    }

    public void Set(string value, bool notify = true)
    {
        // The validation setting and onValidate are not applied to the new text here; NGUI's Set
        // runs the text through its validation before storing it.
        value ??= "";
        if (mValue == value) return;
        mValue = value;
        UpdateLabel();
        if (notify) EventDelegate.Execute(onChange);
    }

    public void RemoveFocus()
    {
        isSelected = false;
    }

    // The label shows the value, or the default text in the default color while empty and unselected.
    void UpdateLabel()
    {
        if (label == null) return;
        bool empty = mValue.Length == 0 && !isSelected;
        label.text = empty ? mDefaultText : mValue;
        label.color = empty ? defaultColor : activeTextColor;
    }

    void OnSelect(bool selected)
    {
        UpdateLabel();
        EventDelegate.Execute(selected ? onSelected : onDeselected);
    }

    void OnKey(KeyCode key)
    {
        if ((key == KeyCode.Return || key == KeyCode.KeypadEnter) && onReturnKey != OnReturnKey.NewLine) EventDelegate.Execute(onSubmit);
    }
}
