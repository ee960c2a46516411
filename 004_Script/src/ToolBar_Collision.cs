/*
 * Toolbar toggle for the collision check preference. A click flips the preference. The handler
 * registered in Start on the preference's change event then sets the button pressed or normal to
 * match, and Start also sets the initial look. The tooltip offers to turn the check off or on
 * depending on its current value and passes a help link.
 */
using Script.Services;
using UnityEngine;

public class ToolBar_Collision : MonoBehaviour
{
    [SerializeField] private string _helpLink = "https://help.example/articles/collision";
	private SBButton button;
	private bool isPressed;

	/// <summary>
	/// Unlike the clone button, nothing here touches a collider, so the button keeps reacting in
	/// every state.
	/// </summary>
	private void SetState(SBButtonColor.State state, bool immediate)
	{
		button.SetState(state, immediate);
		if (state == SBButtonColor.State.Pressed)
		{
			isPressed = true;
		}
		else
		{
			isPressed = false;
		}
	}

	private void OnHover(bool isOver)
	{
		if (isPressed == false)
		{
			SetState(isOver ? SBButtonColor.State.Hover : SBButtonColor.State.Normal, false);
		}
	}

	private void OnPress(bool isPressed)
	{
		if (isPressed)
		{
			SetState(SBButtonColor.State.Pressed, false);
		}
		else
		{
			// If the release is not a click on this button, the button shows the preference again. The
			// press handler's own argument is used here, not the field, and it is always false in
			// this branch.
			if (UICamera.currentTouch.current == gameObject)
			{
				if (UICamera.currentScheme == UICamera.ControlScheme.Controller)
				{
					OnClickItem();
				}
				else if (UICamera.currentScheme == UICamera.ControlScheme.Mouse && UICamera.hoveredObject == gameObject)
				{
					OnClickItem();
				}
				else if (isPressed == false)
				{
					HandleChangeCollisionCheck();
				}
			}
			else if (isPressed == false)
			{
				HandleChangeCollisionCheck();
			}
		}
	}

	private void getComponents()
	{
		button = GetComponent<SBButton>();
	}

	/// <summary>
	/// Only the preference changes here; the button's look is updated by HandleChangeCollisionCheck
	/// through the change event.
	/// </summary>
	private void OnClickItem()
	{
		Preferences.Instance.BelleMexConfig.UseCollisionCheck = !Preferences.Instance.BelleMexConfig.UseCollisionCheck;
	}

	private void HandleChangeCollisionCheck()
	{
		if (Preferences.Instance.BelleMexConfig.UseCollisionCheck)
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
		EventDelegate.Add(Preferences.Instance.BelleMexConfig.onChangedCollisionCheck, HandleChangeCollisionCheck);
	}

	private void OnDestroy()

	{
		EventDelegate.Remove(Preferences.Instance.BelleMexConfig.onChangedCollisionCheck, HandleChangeCollisionCheck);
	}

	private void Start()
	{
		getComponents();
		initEventHandler();

		if (Preferences.Instance.BelleMexConfig.UseCollisionCheck)
		{
			SetState(SBButtonColor.State.Pressed, false);
		}
		else
		{
			SetState(SBButtonColor.State.Normal, false);
		}
	}

	/// <summary>
	/// Nothing is done when the tooltip is asked to hide.
	/// </summary>
	private void OnTooltip(bool isShow)
	{
		if (!isShow)
		{
			return;
		}

		if (Preferences.Instance.BelleMexConfig.UseCollisionCheck)
		{
			TooltipService.Instance.ShowTooltip("Turn off collision detection", KeyboardShortcutItemT.None, _helpLink);
		}
		else
		{
			TooltipService.Instance.ShowTooltip("Turn on collision detection", KeyboardShortcutItemT.None, _helpLink);
		}
	}
}
