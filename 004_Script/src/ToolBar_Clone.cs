/*
 * Toolbar toggle for the clone tool mode. A click only sets the tool mode preference. The mode
 * change event then runs HandleChangeToolMode, which syncs the button and, while clone mode is on,
 * copies the selection, pastes it and starts dragging the pasted bricks. Services come from
 * Zenject through Init, and Start subscribes to the event that OnDestroy removes.
 */
using Studio;
using UnityEngine;
using Zenject;

public class ToolBar_Clone : MonoBehaviour
{
	public static ToolBar_Clone Current;
	private BoxCollider boxCollider;
	private SBButton button;

	private bool isPressed;
	private bool m_isCloneOn;
	private Preferences _preferences;
	private BelleMex _belleMex;
	private SelectionManager _selectionManager;

	/// <summary>
	/// Setting the current value again does nothing, so repeated mode events don't restart the
	/// button's state change.
	/// </summary>
	public bool IsCloneOn
	{
		get => m_isCloneOn;

		set
		{
			if (m_isCloneOn == value)
			{
				return;
			}

			m_isCloneOn = value;

			if (m_isCloneOn)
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
		// The collider is off only in the Disabled state, which also stops OnHover from changing
		// the look.
		if (state == SBButtonColor.State.Disabled)
		{
			boxCollider.enabled = false;
		}
		else
		{
			boxCollider.enabled = true;
		}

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
		if (isPressed == false && boxCollider.enabled)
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
			// On release the button returns to the toggle's state, and the press counts as a click
			// only if the touch still targets this object and, with a mouse, the pointer is still
			// over it.
			SetState(m_isCloneOn ? SBButtonColor.State.Pressed : SBButtonColor.State.Normal, false);

			if (UICamera.currentTouch.current == gameObject)
			{
				if (UICamera.currentScheme == UICamera.ControlScheme.Controller)
				{
					OnClickItem();
				}
				else if (UICamera.currentScheme == UICamera.ControlScheme.Mouse)
				{
					if (UICamera.hoveredObject == gameObject)
					{
						OnClickItem();
					}
				}
			}
		}
	}

	private void getComponents()
	{
		button = GetComponent<SBButton>();
		boxCollider = GetComponent<BoxCollider>();
	}


	private void OnClickItem()
	{
		IsCloneOn = true;
		_preferences.BelleMexConfig.ToolMode = ToolModeT.Clone;
	}

	/// <summary>
	/// Returns without cloning when nothing is selected or the selection cannot be pasted; the
	/// paste check receives a copy of the selection list.
	/// </summary>
	public void PerformClone()
	{
		if (_selectionManager.SelectingCount == 0)
		{
			return;
		}

		if (_belleMex.isPossibleToPaste(new System.Collections.Generic.List<LDrawPrimitive>(_selectionManager.SelectingList)) == false)
		{
			return;
		}

		CopyNPasteManager.Instance.Copy(false);
		if (CopyNPasteManager.Instance.Paste(false) == true)
		{
			// After a successful paste the first selected brick becomes the dragged one, and the
			// start hit and pointing positions both start at the selection's centre, so the drag
			// begins with no offset.
			_selectionManager.DraggingBrick = _selectionManager.SelectingList[0];
			_selectionManager.StartHitPosInWorld = _selectionManager.CenterOfSelectingList;
			_selectionManager.StartBrickPosInWorld = _selectionManager.DraggingBrick.Position;
			_selectionManager.PointingPosInWorld = _selectionManager.StartHitPosInWorld;
			_selectionManager.IsOnDraggingBrick = true;
			_selectionManager.IsOnDraggingBrickByPaste = true;
		}
	}

	private void HandleChangeToolMode()
	{
		IsCloneOn = _preferences.BelleMexConfig.ToolMode == ToolModeT.Clone;
		if (IsCloneOn)
		{
			PerformClone();
		}
	}

	private void OnDestroy()
	{
		_preferences.BelleMexConfig.onChangedToolMode -= HandleChangeToolMode;
	}

	private void Start()
	{
		getComponents();

		_preferences.BelleMexConfig.onChangedToolMode += HandleChangeToolMode;

		Current = this;
	}

	[Inject]
	public void Init(
		Preferences preferences,
		BelleMex belleMex,
		SelectionManager selectionManager)
	{
		_preferences = preferences;
		_belleMex = belleMex;
		_selectionManager = selectionManager;
	}
}
