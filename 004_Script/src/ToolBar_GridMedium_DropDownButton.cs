/*
 * Drives a drop-down toolbar button whose popup list sets the grid type in preferences. Start
 * caches the SBButton and SBPopupListRoot and subscribes onSelectMenuItem to the list's
 * selection-with-history event. Hover and press messages switch the button's colour state. A
 * release that still counts as on this button opens the list.
 */
using System.Collections.Generic;
using UnityEngine;

public class ToolBar_GridMedium_DropDownButton : MonoBehaviour
{
	private SBButton button;

	private SBPopupListRoot popUpListRoot;

	/// <summary>
	/// Mirrors whether the last SetState call was Pressed. Hover changes are ignored while it is
	/// true.
	/// </summary>
	private bool isPressed;

	public void SetState(SBButtonColor.State state, bool immediate)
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
		if (!isPressed)
		{
			SetState((!isOver) ? SBButtonColor.State.Normal : SBButtonColor.State.Hover, false);
		}
	}

	/// <summary>
	/// The parameter shadows the field of the same name, so every isPressed inside this method
	/// reads the parameter. On release the list opens for the controller scheme whenever the touch
	/// ended on this object. For the mouse, the pointer must also still hover it. Any other release
	/// falls back to Normal.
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
			if (UICamera.currentScheme == UICamera.ControlScheme.Mouse && UICamera.hoveredObject == base.gameObject)
			{
				popUpListRoot.Show();
				return;
			}
			if (!isPressed)
			{
				SetState(SBButtonColor.State.Normal, false);
			}
		}
		else if (!isPressed)
		{
			SetState(SBButtonColor.State.Normal, false);
		}
	}

	/// <summary>
	/// Only the first entry of the history list is used, and an empty list does nothing.
	/// OriginalText must match one of the four keys exactly; any other text leaves GridType
	/// unchanged.
	/// </summary>
	private void onSelectMenuItem(List<SBMenuItem> menuItemList)
	{
		if (menuItemList.Count == 0)
		{
			return;
		}
		string text = menuItemList[0].OriginalText;
		if (text.Equals("Grid_Coarse"))
		{
			Preferences.Instance.BelleMexConfig.GridType = GridType.Coarse;
		}
		else if (text.Equals("Grid_Medium"))
		{
			Preferences.Instance.BelleMexConfig.GridType = GridType.Medium;
		}
		else if (text.Equals("Grid_Medium_Plate"))
		{
			Preferences.Instance.BelleMexConfig.GridType = GridType.Medium_Plate;
		}
		else if (text.Equals("Grid_Fine"))
		{
			Preferences.Instance.BelleMexConfig.GridType = GridType.Fine;
		}
	}

	private void initEventHandler()
	{
		popUpListRoot.onSelectMenuItemWithHistory += onSelectMenuItem;
	}

	private void getComponents()
	{
		button = GetComponent<SBButton>();
		popUpListRoot = GetComponent<SBPopupListRoot>();
	}

	private void Start()
	{
		getComponents();
		initEventHandler();
	}
}
