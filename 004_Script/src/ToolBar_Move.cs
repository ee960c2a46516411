/*
 * Runs the toolbar toggle for Move tool mode. A click flips IsOn and writes Move. Turning it off
 * writes Select, but only if Move was still the current mode. The onChangedToolMode handler syncs
 * IsOn from ToolMode, and while the mode is Move it clears the action palettes and opens the move
 * tool when something is selected. Zenject's Init supplies the dependencies, and Start subscribes
 * to the event.
 */
using Script.UI_Script.ActionPalette;
using Zenject;
using UnityEngine;

public class ToolBar_Move : MonoBehaviour
{
	[SerializeField]
	private BoxCollider _boxCollider;

	[SerializeField]
	private SBButton _button;

	private bool _isOn;

	/// <summary>
	/// True while the button is shown as Pressed; hover styling is skipped then.
	/// </summary>
	private bool _isPressed;

	private Preferences _preferences;

	private SelectionManager _selectionManager;

	private IActionPaletteService _actionPaletteService;

	[Inject]
	public void Init(IActionPaletteService actionPaletteService, Preferences preferences, SelectionManager selectionManager)
	{
		_actionPaletteService = actionPaletteService;
		_preferences = preferences;
		_selectionManager = selectionManager;
	}

	private bool IsOn
	{
		get
		{
			return _isOn;
		}
		// The setter updates the visuals only when the value changes.
		set
		{
			if (_isOn != value)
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
	}

	/// <summary>
	/// From off, IsOn becomes true and ToolMode becomes Move. From on, IsOn becomes false, and
	/// ToolMode returns to Select only if it is still Move, so a different tool chosen meanwhile is
	/// kept.
	/// </summary>
	private void ToggleItem()
	{
		IsOn = !IsOn;
		if (_isOn)
		{
			_preferences.BelleMexConfig.ToolMode = ToolModeT.Move;
		}
		else if (_preferences.BelleMexConfig.ToolMode == ToolModeT.Move)
		{
			_preferences.BelleMexConfig.ToolMode = ToolModeT.Select;
		}
	}

	private void SetState(SBButtonColor.State state, bool immediate)
	{
		_button.SetState(state, immediate);
		_isPressed = state == SBButtonColor.State.Pressed;
		_boxCollider.enabled = !(state == SBButtonColor.State.Disabled);
	}

	private void OnHover(bool isOver)
	{
		if (!_isPressed)
		{
			SetState((!isOver) ? SBButtonColor.State.Normal : SBButtonColor.State.Hover, false);
		}
	}

	/// <summary>
	/// Only a mouse release over this object toggles. A release that ended elsewhere restores
	/// Normal only when the toggle is off.
	/// </summary>
	private void OnPress(bool isDown)
	{
		if (isDown)
		{
			SetState(SBButtonColor.State.Pressed, false);
		}
		else if (UICamera.currentTouch.current == base.gameObject)
		{
			if (UICamera.currentScheme == UICamera.ControlScheme.Mouse && UICamera.hoveredObject == base.gameObject)
			{
				ToggleItem();
			}
		}
		else if (!_isOn)
		{
			SetState(SBButtonColor.State.Normal, false);
		}
	}

	/// <summary>
	/// Existing palettes are always destroyed. The move tool appears only when SelectingCount is
	/// above zero, so with an empty selection the mode is on but no palette is shown.
	/// </summary>
	private void ShowMoveTool()
	{
		_actionPaletteService.DestroyAllActionPalettes();
		if (_selectionManager.SelectingCount > 0)
		{
			_actionPaletteService.ActivateMoveTool();
		}
	}

	/// <summary>
	/// Runs on every tool-mode change. While the mode is Move, each event rebuilds the palette from
	/// the current selection.
	/// </summary>
	private void HandleToolModeChanged()
	{
		IsOn = _preferences.BelleMexConfig.ToolMode == ToolModeT.Move;
		if (IsOn)
		{
			ShowMoveTool();
		}
	}

	private void InitEventHandler()
	{
		_preferences.BelleMexConfig.onChangedToolMode += HandleToolModeChanged;
	}

	private void OnDestroy()
	{
		_preferences.BelleMexConfig.onChangedToolMode -= HandleToolModeChanged;
	}

	private void Start()
	{
		InitEventHandler();
		IsOn = false;
	}
}
