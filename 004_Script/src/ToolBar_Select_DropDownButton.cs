/*
 * Handles the select tool's drop-down button. A completed press opens its pop-up list, and the
 * chosen menu item either sets the selection mode or inverts the selection. Start fetches the
 * SBButton and SBPopupListRoot from this same game object and subscribes to the list's item event,
 * so both components must be present there.
 */
using UnityEngine;

public class ToolBar_Select_DropDownButton : MonoBehaviour
{
    private SBButton button;
    private SBPopupListRoot popUpListRoot;
    private bool isPressed = false;
    
    /// <summary>
    /// Public because the pop-up list resets this button to Normal when it closes.
    /// </summary>
    public void SetState(SBButtonColor.State state, bool immediate)
    {
        button.SetState(state, immediate);

        if (state == SBButtonColor.State.Pressed)
        {
            isPressed = true;
            return;
        }
        isPressed = false;
    }
    
    private void OnHover(bool isOver)
    {
        if (!isPressed)
        {
            SetState(isOver ? SBButtonColor.State.Hover : SBButtonColor.State.Normal, false);
        }
    }
    
    /// <summary>
    /// A controller release opens the list while the touch is still on this object, and a mouse
    /// release also needs the pointer still hovering it. Opening returns early and leaves the
    /// button pressed. In the last check isPressed is the parameter, already false here, so every
    /// other release returns the button to Normal.
    /// </summary>
    private void OnPress(bool isPressed)
    {
        if (isPressed)
        {
            SetState(SBButtonColor.State.Pressed, false);
            return;
        }

        if (UICamera.currentTouch.current == base.gameObject)
        {
            if (UICamera.currentScheme == UICamera.ControlScheme.Controller)
            {
                popUpListRoot.Show();
                return;
            }
            if (UICamera.currentScheme == UICamera.ControlScheme.Mouse && UICamera.hoveredObject == gameObject)
            {
                popUpListRoot.Show();
                return;
            }
        }

        if (!isPressed)
        {
            SetState(SBButtonColor.State.Normal, false);
        }
    }

    /// <summary>
    /// Items are matched on OriginalText with a case-sensitive ordinal comparison, so a renamed
    /// entry would no longer match, and unmatched text does nothing. Invert Selection falls back to
    /// Ins_MenuHandler.Current when MenuHandler.Current is null.
    /// </summary>
    private void onSelectMenuItem(SBMenuItem menuItem)
    {
        if (menuItem.OriginalText.Equals("Default Select"))
        {
            Preferences.Instance.BelleMexConfig.SelectionMode = SelectionModeType.Default;
            return;
        }
        if (menuItem.OriginalText.Equals("By Color"))
        {
            Preferences.Instance.BelleMexConfig.SelectionMode = SelectionModeType.Color;
            return;
        }
        if (menuItem.OriginalText.Equals("By Type"))
        {
            Preferences.Instance.BelleMexConfig.SelectionMode = SelectionModeType.Type;
            return;
        }
        if (menuItem.OriginalText.Equals("By Type and Color"))
        {
            Preferences.Instance.BelleMexConfig.SelectionMode = SelectionModeType.ColorNType;
            return;
        }
        if (menuItem.OriginalText.Equals("By Connected"))
        {
            Preferences.Instance.BelleMexConfig.SelectionMode = SelectionModeType.Connected;
            return;
        }
        if (menuItem.OriginalText.Equals("Invert Selection"))
        {
            if (MenuHandler.Current != null)
            {
                MenuHandler.Current.InvertSelection();
            }
            else
            {
                Ins_MenuHandler.Current.InvertSelection();
            }

            return;
        }
        
        if (menuItem.OriginalText.Equals("Rotate"))
        {
            Preferences.Instance.BelleMexConfig.SelectionMode = SelectionModeType.Rotate;
            return;
        }
    }

    private void initEventHandler()
    {
        popUpListRoot.onSelectMenuItem += onSelectMenuItem;
    }

    private void getComponents()
    {
        button = base.GetComponent<SBButton>();
        popUpListRoot = base.GetComponent<SBPopupListRoot>();
    }
    
    private void Start()
    {
        getComponents();
        initEventHandler();
    }
}
