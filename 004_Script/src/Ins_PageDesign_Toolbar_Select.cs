/*
 * Drives a toolbar toggle that switches the tool mode to Select. It mirrors the shared
 * preferences: it is shown pressed while the tool mode is Select and normal otherwise. Input
 * arrives through OnHover and OnPress. A release counts as a click only under conditions that
 * depend on the current control scheme. A click writes Select mode and default selection mode into
 * the config. The onChangedToolMode subscription, added in Start and removed in OnDestroy, keeps
 * the button in sync when the mode is changed elsewhere.
 */
using UnityEngine;
using Zenject;

public class Ins_PageDesign_Toolbar_Select : MonoBehaviour
{
    private Preferences _preferences;
    
    [SerializeField] private SBButton _button;
    [SerializeField] private BoxCollider _boxCollider;

    private bool _isOn;

    [Inject]
    public void Init(Preferences preferences)
    {
        _preferences = preferences;
    }

    private bool IsOn
    {
        get => _isOn;
        set
        {
            // Stores the flag, then shows the toggle as Pressed when on and Normal when off,
            // without an immediate transition.
            _isOn = value;
            if (_isOn)
            {
                SetState(SBButtonColor.State.Pressed, false);
            }
            else
            {
                SetState(SBButtonColor.State.Normal, false);
            }
        }
    }

    private void SetState(SBButtonColor.State state, bool immediate)
    {
        // The collider is disabled only in the Disabled state, so a disabled button stops
        // receiving input; every other state re-enables it.
        if (state == SBButtonColor.State.Disabled)
        {
            _boxCollider.enabled = false;
        }
        else
        {
            _boxCollider.enabled = true;
        }
        _button.SetState(state, immediate);
    }

    private void OnHover(bool isOver)
    {
        // While the toggle is on, hover is ignored so the Pressed look is not replaced by Hover or
        // Normal.
        if (IsOn)
            return;
        
        if (_boxCollider.enabled)
            SetState(isOver ? SBButtonColor.State.Hover : SBButtonColor.State.Normal, false);
    }

    private void OnPress(bool isPressed)
    {
        if (isPressed)
        {
            SetState(SBButtonColor.State.Pressed, false);
        }
        else
        {
            // With a controller, a release counts as a click if the touch is still on this object.
            // With a mouse, the pointer must also still hover it. Any other scheme never clicks
            // here.
            switch (UICamera.currentScheme)
            {
                case UICamera.ControlScheme.Controller:
                    if (UICamera.currentTouch.current == gameObject)
                    {
                        OnClickItem();
                    }
                    break;
                case UICamera.ControlScheme.Mouse:
                    if (UICamera.currentTouch.current == gameObject && UICamera.hoveredObject == gameObject)
                    {
                        OnClickItem();
                    }
                    break;
            }
        }
    }

    private void OnClickItem()
    {
        IsOn = true;

        _preferences.BelleMexConfig.ToolMode = ToolModeT.Select;
        _preferences.BelleMexConfig.Ins_SelectionMode = SelectionModeType.Default;
    }

    private void HandleChangeToolMode()
    {
        IsOn = (_preferences.BelleMexConfig.ToolMode == ToolModeT.Select);
        // Every sync also resets the mouse cursor to its normal state.
        MouseCursorManager.Current.UpdateState(MouseCursorManager.MouseState.Normal);
    }
    
    private void OnDestroy()
    {
        _preferences.BelleMexConfig.onChangedToolMode -= HandleChangeToolMode;
    }
    
    private void OnEnable()
    {
        // Re-syncs the pressed look with the current tool mode each time the object is enabled.
        HandleChangeToolMode();
    }
    
    void Start()
    {
        HandleChangeToolMode();
        _preferences.BelleMexConfig.onChangedToolMode += HandleChangeToolMode;
    }
}
