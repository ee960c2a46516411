/*
 * Drives the snap toggle button. A completed press flips UseSnapIn in the global Preferences
 * config, and the button shows Pressed while snapping is on by listening to onChangedSnapIn. Start
 * fetches the SBButton, subscribes and applies the current value once, and OnDestroy unsubscribes.
 * The tooltip text offers the opposite of the current setting.
 */
using UnityEngine;
using Script.Services;

public class ToolBar_Snap : MonoBehaviour
{
    [SerializeField]
    private string _helpLink = "https://help.example/hc/en-us/articles/5412087360919-Snap";
    
    private SBButton button;
    private bool isPressed = false;

    private void SetState(SBButtonColor.State state, bool immediate)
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
    /// A toggling release leaves the look to handleEvent, which reacts to the config change. The
    /// last check reads the parameter, false here, so a release that does not toggle returns the
    /// button to Normal.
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
                OnClickItem();
                return;
            }
            if (UICamera.currentScheme == UICamera.ControlScheme.Mouse && UICamera.hoveredObject == gameObject)
            {
                OnClickItem();
                return;
            }
        }

        if (!isPressed)
        {
            SetState(SBButtonColor.State.Normal, false);
        }
    }

    private void getComponents()
    {
        button = base.GetComponent<SBButton>();
    }
    
    private void OnClickItem()
    {
        Preferences.Instance.BelleMexConfig.UseSnapIn = !Preferences.Instance.BelleMexConfig.UseSnapIn;
    }

    /// <summary>
    /// Shared by Start and the change event, so the pressed look follows UseSnapIn rather than the
    /// last click.
    /// </summary>
    private void handleEvent()
    {
        if (Preferences.Instance.BelleMexConfig.UseSnapIn)
        {
            SetState(SBButtonColor.State.Pressed, false);
        }
        else
        {
            SetState(SBButtonColor.State.Normal, false);
        }
    }
    
    private void initEventHandler()
    {
        Preferences.Instance.BelleMexConfig.onChangedSnapIn += handleEvent;
    }
    
    private void OnDestroy()
    {
        Preferences.Instance.BelleMexConfig.onChangedSnapIn -= handleEvent;
    }
    
    private void Start()
    {
        getComponents();
        initEventHandler();
        handleEvent();
    }

    private void OnTooltip(bool isShow)
    {
        if (isShow)
        {
            if (Preferences.Instance.BelleMexConfig.UseSnapIn)
            {
                TooltipService.Instance.ShowTooltip("Turn off automatic part snapping", KeyboardShortcutItemT.ToggleSnap, _helpLink);
            }
            else
            {
                TooltipService.Instance.ShowTooltip("Turn on automatic part snapping", KeyboardShortcutItemT.ToggleSnap, _helpLink);
            }
        }
    }
}
