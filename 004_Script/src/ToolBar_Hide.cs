/*
 * Runs the Hide toolbar button and the toggle that hides or shows the current selection. A click
 * sets IsHideOn and switches ToolMode to Hide. The tool-mode handler subscribed in Start then
 * calls PerformHide. PerformHide gathers selected parts, the parts inside selected steps and other
 * selected selectables. It hides them all unless every one is already hidden, and in that case it
 * shows them. Zenject's Init supplies the services before Start, and Start publishes the instance
 * as Current.
 */
using Script.Services;
using Script.UndoRedo;
using Zenject;
using UnityEngine;

public class ToolBar_Hide : MonoBehaviour
{
	public static ToolBar_Hide Current;

	private BoxCollider boxCollider;

	private SBButton button;

	/// <summary>
	/// True while the last SetState call was Pressed. Hover changes are blocked while it is set.
	/// </summary>
	private bool isPressed;

	private bool m_isHideOn;

	private Preferences _preferences;

	private BelleMexWrapper _belleMexWrapper;

	private ISelectableHidingService _selectableHidingService;

	/// <summary>
	/// The setter changes the visuals only when the value really changes.
	/// </summary>
	public bool IsHideOn
	{
		get
		{
			return m_isHideOn;
		}
		set
		{
			if (m_isHideOn != value)
			{
				m_isHideOn = value;
				if (m_isHideOn)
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

	private void SetState(SBButtonColor.State state, bool immediate)
	{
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
		if (!isPressed && boxCollider.enabled)
		{
			SetState((!isOver) ? SBButtonColor.State.Normal : SBButtonColor.State.Hover, false);
		}
	}

	/// <summary>
	/// On release the look is first restored from m_isHideOn. Then a release that ended on this
	/// object, through the controller or with the mouse still hovering, counts as a click.
	/// </summary>
	private void OnPress(bool isPressed)
	{
		if (isPressed)
		{
			SetState(SBButtonColor.State.Pressed, false);
			return;
		}
		SetState(m_isHideOn ? SBButtonColor.State.Pressed : SBButtonColor.State.Normal, false);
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

	private void getComponents()
	{
		button = GetComponent<SBButton>();
		boxCollider = GetComponent<BoxCollider>();
	}

	private void OnClickItem()
	{
		IsHideOn = true;
		_preferences.BelleMexConfig.ToolMode = ToolModeT.Hide;
	}

	public void PerformHide()
	{
		// Starts as true, meaning "everything is already hidden". Any visible part or selectable
		// clears it, which chooses hide over show.
		bool flag = true;
		System.Collections.Generic.List<LDrawPart> list = new System.Collections.Generic.List<LDrawPart>();
		list.AddRange(SelectionManager.Instance.SelectingList);
		System.Collections.Generic.List<ISelectable> selectingListSelectables = SelectionManager.Instance.SelectingListSelectables;
		// Parts of the selected steps are added as well, but only LDrawPart primitives, and only
		// when a step list exists.
		if (StepList.current != null)
		{
			foreach (LDrawStep selectedStepItem in StepList.current.SelectedStepItemSet)
			{
				System.Collections.Generic.List<LDrawPrimitive> subPrimitives = selectedStepItem.SubPrimitives;
				foreach (LDrawPrimitive item in subPrimitives)
				{
					if (item is LDrawPart)
					{
						list.Add(item as LDrawPart);
					}
				}
			}
		}
		foreach (LDrawPart item2 in list)
		{
			if (!item2.IsHided)
			{
				flag = false;
			}
		}
		foreach (ISelectable item3 in selectingListSelectables)
		{
			if (!item3.IsHidden)
			{
				flag = false;
			}
		}
		// When both collections are empty, nothing is hidden or shown.
		if (list.Count != 0 || selectingListSelectables.Count != 0)
		{
			if (!flag)
			{
				// When hideBricks returns true, the selectable change is recorded as a SubAction.
				// Otherwise it is recorded as a new undo action.
				bool flag2 = _belleMexWrapper.hideBricks(list);
				_selectableHidingService.SetSelectablesHidden(selectingListSelectables, true, flag2 ? UndoType.SubAction : UndoType.NewAction);
				// The selection is cleared after hiding but left alone after showing.
				SelectionManager.Instance.clearSelection();
			}
			else
			{
				bool flag3 = _belleMexWrapper.showBricks(list);
				_selectableHidingService.SetSelectablesHidden(selectingListSelectables, false, flag3 ? UndoType.SubAction : UndoType.NewAction);
			}
		}
	}

	/// <summary>
	/// Every tool-mode change event that finds ToolMode set to Hide runs PerformHide again.
	/// </summary>
	private void HandleOnchangedToolMode()
	{
		IsHideOn = _preferences.BelleMexConfig.ToolMode == ToolModeT.Hide;
		if (IsHideOn)
		{
			PerformHide();
		}
	}

	private void OnDestroy()
	{
		_preferences.BelleMexConfig.onChangedToolMode -= HandleOnchangedToolMode;
	}

	private void Start()
	{
		getComponents();
		_preferences.BelleMexConfig.onChangedToolMode += HandleOnchangedToolMode;
		Current = this;
	}

	[Inject]
	public void Init(Preferences preferences, BelleMexWrapper belleMexWrapper, ISelectableHidingService selectableHidingService)
	{
		_preferences = preferences;
		_belleMexWrapper = belleMexWrapper;
		_selectableHidingService = selectableHidingService;
	}
}
