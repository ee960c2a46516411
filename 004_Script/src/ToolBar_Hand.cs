/*
 * Runs the toolbar button for the Hand tool mode, and also switches to Hand while Space, either
 * Shift key or the middle mouse button is held. Zenject supplies the preferences through Init.
 * Start subscribes to tool-mode changes so the button's pressed look follows ToolMode. OnEnable
 * syncs the look and hooks a key check into UICamera's pre-update. OnDisable unhooks that check
 * and turns an active Hand mode back into Select.
 */
using Zenject;
using UnityEngine;

public class ToolBar_Hand : MonoBehaviour
{
	private Preferences _preferences;

	[SerializeField]
	private SBButton _button;

	[SerializeField]
	private BoxCollider _boxCollider;

	private bool _isOn;

	[Inject]
	public void Init(Preferences preferences)
	{
		_preferences = preferences;
	}

	/// <summary>
	/// The setter reapplies the visual state on every assignment, even when the value does not
	/// change.
	/// </summary>
	private bool IsOn
	{
		get
		{
			return _isOn;
		}
		set
		{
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

	/// <summary>
	/// Hover styling is skipped while Hand is on or the button is disabled.
	/// </summary>
	private void OnHover(bool isOver)
	{
		if (!IsOn && _boxCollider.enabled)
		{
			SetState((!isOver) ? SBButtonColor.State.Normal : SBButtonColor.State.Hover, false);
		}
	}

	/// <summary>
	/// Press-down shows Pressed. A release activates Hand only if the touch ended on this object,
	/// through the controller or with the mouse still hovering. Release does not reset the look
	/// here; the next tool-mode change or hover does that.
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
			if (UICamera.currentScheme == UICamera.ControlScheme.Mouse && UICamera.hoveredObject == base.gameObject)
			{
				OnClickItem();
			}
		}
	}

	private void OnClickItem()
	{
		IsOn = true;
		_preferences.BelleMexConfig.ToolMode = ToolModeT.Hand;
	}

	/// <summary>
	/// Resets the mouse cursor to Normal on every tool-mode change, not only on changes to or from
	/// Hand.
	/// </summary>
	private void HandleChangeToolMode()
	{
		IsOn = _preferences.BelleMexConfig.ToolMode == ToolModeT.Hand;
		MouseCursorManager.Current.UpdateState(MouseCursorManager.MouseState.Normal);
	}

	/// <summary>
	/// Key-down switches to Hand, and key-up always switches to Select, whatever mode was active
	/// before. For example, pressing Space in Move mode gives Hand, and releasing it gives Select,
	/// not Move. The check is skipped while a popup dialog is showing.
	/// </summary>
	private void HandlePreUpdate()
	{
		if (UICamera.IsPopUpDialogDisplaying)
		{
			return;
		}
		if (Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.LeftShift) || Input.GetKeyDown(KeyCode.RightShift) || Input.GetKeyDown(KeyCode.Mouse2))
		{
			_preferences.BelleMexConfig.ToolMode = ToolModeT.Hand;
		}
		else if (Input.GetKeyUp(KeyCode.Space) || Input.GetKeyUp(KeyCode.LeftShift) || Input.GetKeyUp(KeyCode.RightShift) || Input.GetKeyUp(KeyCode.Mouse2))
		{
			_preferences.BelleMexConfig.ToolMode = ToolModeT.Select;
		}
	}

	/// <summary>
	/// Leaving Hand here keeps the mode from staying on after the button is disabled.
	/// </summary>
	private void OnDisable()
	{
		if (_preferences.BelleMexConfig.ToolMode == ToolModeT.Hand)
		{
			_preferences.BelleMexConfig.ToolMode = ToolModeT.Select;
		}
		UICamera.OnPreUpdate -= HandlePreUpdate;
	}

	private void OnDestroy()
	{
		_preferences.BelleMexConfig.onChangedToolMode -= HandleChangeToolMode;
	}

	private void Start()
	{
		_preferences.BelleMexConfig.onChangedToolMode += HandleChangeToolMode;
	}

	private void OnEnable()
	{
		HandleChangeToolMode();
		UICamera.OnPreUpdate += HandlePreUpdate;
	}
}
