/*
 * Turns NGUI hover and press messages into colour states on SBButtonColor, and fires onClicked
 * when a press ends on the button. SetState alone sets the collider, the colour and the isPressed
 * flag that OnHover checks.
 */
using UnityEngine;

public class TabBar_NextTab : MonoBehaviour
{
	public VoidDelegate onClicked;
	SBButtonColor buttonColor;
	BoxCollider boxCollider;
	/// <summary>
	/// True only while the last SetState was Pressed; OnClickItem clears it.
	/// </summary>
	bool isPressed;

	public delegate void VoidDelegate();

	public void SetState(SBButtonColor.State state, bool immediate)
	{
		// A Disabled button loses its collider, so it stops receiving hover and press messages;
		// every other state turns the collider back on.
		if (state == SBButtonColor.State.Disabled)
		{
			boxCollider.enabled = false;
		}
		else
		{
			boxCollider.enabled = true;
		}

		buttonColor.SetState(state, immediate);

		if (state == SBButtonColor.State.Pressed)
		{
			isPressed = true;
		}
		else
		{
			isPressed = false;
		}
	}

	void OnHover(bool isOver)
	{
		if (isPressed || !boxCollider.enabled)
			return;
		SetState(isOver ? SBButtonColor.State.Hover : SBButtonColor.State.Normal, false);
	}

	void OnPress(bool isPressed)
	{
		if (isPressed)
		{
			SetState(SBButtonColor.State.Pressed, false);

		}
		else
		{
			// On release, the isPressed tested in this block is the parameter, which is false
			// here, so each branch that does not click resets the button to Normal.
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
				else if (!isPressed)
				{
					SetState(SBButtonColor.State.Normal, false);
				}
			}
			else if (!isPressed)
			{
				SetState(SBButtonColor.State.Normal, false);
			}
		}
	}

	void getComponents()
	{
		buttonColor = GetComponent<SBButtonColor>();
		boxCollider = GetComponent<BoxCollider>();
	}

	void OnClickItem()
	{
		isPressed = false;
		if (onClicked != null)
		{
			onClicked.Invoke();
		}
	}

	#region life cycle
	void handleEvent()
	{

	}

	void initEventHandler()
	{

	}

	void Start()
	{
		getComponents();
		initEventHandler();
		handleEvent();
	}

	#endregion life cycle
}
