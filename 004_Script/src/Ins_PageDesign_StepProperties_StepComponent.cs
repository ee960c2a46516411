/*
 * Edits the visibility of a selected step's step number, parts list and submodel preview, and
 * mirrors those flags into a set of tab controls and buttons. When the page view's selection turns
 * to a step preview, HandleOnChangeSelectingComponent swaps the tracked step data, moving the
 * onStepLayoutChanged subscription from the old item to the new one, then calls UpdateContents.
 * Click handlers only call the wrapper; the panel redraws through the layout-change events it
 * subscribes to, not from the handlers themselves. InitEventHandlers and CleanUp must stay paired
 * so no static subscription outlives the panel.
 */
using System.Collections.Generic;
using UnityEngine;

public class Ins_PageDesign_StepProperties_StepComponent : Base_PageDesign_Property {
	public SBButton m_Button_Revert;
	public SBButton m_Button_UpdateGlobal;
	public SBButton m_Button_StepNumberVisible_On;
	public SBButton m_Button_StepNumberVisible_Off;
	public SBTabControl m_TabControl_StepNumberVisible;
	public SBButton m_Button_StepNumberConfig;
	public SBButton m_Button_PartsListVisible_On;
	public SBButton m_Button_PartsListVisible_Off;
	public SBTabControl m_TabControl_PartsListVisible;
	public SBButton m_Button_PartsListConfig;
	public SBButton m_Button_SubModelVisible_On;
	public SBButton m_Button_SubModelVisible_Off;
	public SBTabControl m_TabControl_SubModelVisible;
	public SBButton m_Button_SubModelConfig;
	public GameObject m_GameObject_Submodel;

	/// <summary>
	/// Null until a step preview has been selected; it also owns this panel's onStepLayoutChanged
	/// subscription, which must be removed before the field is replaced.
	/// </summary>
	private Ins_StepItemData _currentStepItemData;

	/// <summary>
	/// Reads the current selection directly, so a step selected earlier is shown without waiting
	/// for the next selection-changed event.
	/// </summary>
	public override void Start() {
		HandleOnChangeSelectingComponent();

		base.Start();
	}

	/// <summary>
	/// UpdateContents returns at once if no step is tracked yet, so this is harmless on the first
	/// enable.
	/// </summary>
	void OnEnable() {
		UpdateContents();
	}

	protected override void InitEventHandlers() {
		Ins_PageDesign_PageView.onChangedSelectingComponent += HandleOnChangeSelectingComponent;
		EventDelegate.Add(Ins_StyleData.onChangedStepLayout, UpdateContents);

		// Revert passes true for the second argument and no layout data, keeping the step's
		// current three visibility flags unchanged.
		EventDelegate.Add(this.m_Button_Revert.onClick, delegate () {
			_belleMexWrapper.Ins_PageDesign_StepItem_ChangeComponentVisibility(_currentStepItemData, true, _currentStepItemData.IsShowStepNumber, _currentStepItemData.IsShow_PartList, _currentStepItemData.IsShowSubmodelPreview);
		});
		// Pushes this step's three flags and its parent slot's layout into the current style data,
		// with true as the final argument.
		EventDelegate.Add(this.m_Button_UpdateGlobal.onClick, delegate () {
			_belleMexWrapper.Ins_PageDesign_Style_Step_Components(CurrentStyleData, _currentStepItemData, _currentStepItemData.IsShowStepNumber, _currentStepItemData.IsShow_PartList, _currentStepItemData.IsShowSubmodelPreview, _currentStepItemData.ParentSlotItemData.StepItem_LayoutData, true);
		});
		// Each visibility button rewrites one flag and passes the other two through unchanged;
		// this one sends false for the step number and its Off partner sends true.
		EventDelegate.Add(this.m_Button_StepNumberVisible_On.onClick, delegate () {
			_belleMexWrapper.Ins_PageDesign_StepItem_ChangeComponentVisibility(_currentStepItemData, false, false, _currentStepItemData.IsShow_PartList, _currentStepItemData.IsShowSubmodelPreview, _currentStepItemData.ParentSlotItemData.StepItem_LayoutData);
		});
		EventDelegate.Add(this.m_Button_StepNumberVisible_Off.onClick, delegate () {
			_belleMexWrapper.Ins_PageDesign_StepItem_ChangeComponentVisibility(_currentStepItemData, false, true, _currentStepItemData.IsShow_PartList, _currentStepItemData.IsShowSubmodelPreview, _currentStepItemData.ParentSlotItemData.StepItem_LayoutData);
		});
		// The config buttons move the page view selection to one component; UpdateContents enables
		// each only while its component is shown.
		EventDelegate.Add(this.m_Button_StepNumberConfig.onClick, delegate () {
			Ins_PageDesign_PageView.Current.SetSelectedComponent(Ins_PageDesign_PageView.SelectingComponentT.StepNumber);
		});

		EventDelegate.Add(this.m_Button_PartsListVisible_On.onClick, delegate () {
			_belleMexWrapper.Ins_PageDesign_StepItem_ChangeComponentVisibility(_currentStepItemData, false, _currentStepItemData.IsShowStepNumber, false, _currentStepItemData.IsShowSubmodelPreview, _currentStepItemData.ParentSlotItemData.StepItem_LayoutData);
		});
		EventDelegate.Add(this.m_Button_PartsListVisible_Off.onClick, delegate () {
			_belleMexWrapper.Ins_PageDesign_StepItem_ChangeComponentVisibility(_currentStepItemData, false, _currentStepItemData.IsShowStepNumber, true, _currentStepItemData.IsShowSubmodelPreview, _currentStepItemData.ParentSlotItemData.StepItem_LayoutData);
		});
		EventDelegate.Add(this.m_Button_PartsListConfig.onClick, delegate () {
			Ins_PageDesign_PageView.Current.SetSelectedComponent(Ins_PageDesign_PageView.SelectingComponentT.PartList);
		});

		EventDelegate.Add(this.m_Button_SubModelVisible_On.onClick, delegate () {
			_belleMexWrapper.Ins_PageDesign_StepItem_ChangeComponentVisibility(_currentStepItemData, false, _currentStepItemData.IsShowStepNumber, _currentStepItemData.IsShow_PartList, false, _currentStepItemData.ParentSlotItemData.StepItem_LayoutData);
		});
		EventDelegate.Add(this.m_Button_SubModelVisible_Off.onClick, delegate () {
			_belleMexWrapper.Ins_PageDesign_StepItem_ChangeComponentVisibility(_currentStepItemData, false, _currentStepItemData.IsShowStepNumber, _currentStepItemData.IsShow_PartList, true, _currentStepItemData.ParentSlotItemData.StepItem_LayoutData);
		});
		EventDelegate.Add(this.m_Button_SubModelConfig.onClick, delegate () {
			Ins_PageDesign_PageView.Current.SetSelectedComponent(Ins_PageDesign_PageView.SelectingComponentT.SubmodelPreview);
		});
	}

	/// <summary>
	/// Mirrors InitEventHandlers and also drops the per-step subscription, which InitEventHandlers
	/// never adds.
	/// </summary>
	protected override void CleanUp() {
		Ins_PageDesign_PageView.onChangedSelectingComponent -= HandleOnChangeSelectingComponent;
		EventDelegate.Remove(Ins_StyleData.onChangedStepLayout, UpdateContents);

		if (_currentStepItemData != null) {
			_currentStepItemData.onStepLayoutChanged -= UpdateContents;
		}
	}

	private void UpdateContents() {
		if (_currentStepItemData == null)
			return;

		// Revert and UpdateGlobal are enabled only while the step overrides the global style.
		if (!_currentStepItemData.IsStepComponentsUseGlobalStyle) {
			this.m_Button_Revert.isEnabled = true;
			this.m_Button_UpdateGlobal.isEnabled = true;
		} else {
			this.m_Button_Revert.isEnabled = false;
			this.m_Button_UpdateGlobal.isEnabled = false;
		}

		// Tab 0 is used when the component is shown and tab 1 when it is hidden, for all three
		// components.
		if (_currentStepItemData.IsShowStepNumber) {
			m_TabControl_StepNumberVisible.SetActiveTab(0, true);
			this.m_Button_StepNumberConfig.isEnabled = true;
		} else {
			m_TabControl_StepNumberVisible.SetActiveTab(1, true);
			this.m_Button_StepNumberConfig.isEnabled = false;
		}

		if (_currentStepItemData.IsShow_PartList) {
			m_TabControl_PartsListVisible.SetActiveTab(0, true);
			this.m_Button_PartsListConfig.isEnabled = true;
		} else {
			m_TabControl_PartsListVisible.SetActiveTab(1, true);
			this.m_Button_PartsListConfig.isEnabled = false;
		}

		if (_currentStepItemData.IsShowSubmodelPreview) {
			m_TabControl_SubModelVisible.SetActiveTab(0, true);
			this.m_Button_SubModelConfig.isEnabled = true;
		} else {
			m_TabControl_SubModelVisible.SetActiveTab(1, true);
			this.m_Button_SubModelConfig.isEnabled = false;
		}

		// The submodel row stays hidden when no step is selected or the step belongs to the first
		// entry of SubModels; a step inside any later submodel shows it.
		if (Ins_PageDesign_PageView.Current.SelectingStepItemMeta == null || Ins_PageDesign_PageView.Current.SelectingStepItemMeta.LDrawStep.ParentModel == _loadedFileService.LoadedFile.SubModels[0]) {
			m_GameObject_Submodel.SetActive(false);
		} else {
			m_GameObject_Submodel.SetActive(true);
		}
	}

	private void HandleOnChangeSelectingComponent() {
		// Unsubscribes before the early returns below, so the old item loses its handler even when
		// the new selection is not a step preview; the field itself keeps the old item.
		if (_currentStepItemData != null) {
			_currentStepItemData.onStepLayoutChanged -= UpdateContents;
		}

		if (Ins_PageDesign_PageView.Current == null || Ins_PageDesign_PageView.Current.SelectingStepItemMeta == null) {
			return;
		}

		if (Ins_PageDesign_PageView.Current.SelectingComponentType != Ins_PageDesign_PageView.SelectingComponentT.StepPrview) {
			return;
		}

		Ins_PageDesign_StepItemMeta stepItemMeta = Ins_PageDesign_PageView.Current.SelectingStepItemMeta;
		if (stepItemMeta == null)
			return;
		// If ContentsItemData is null, the previous item stays tracked and is subscribed again; if
		// it is not an Ins_StepItemData, the cast yields null and the panel stops tracking any
		// step.
		if (stepItemMeta.ContentsItemData != null) {
			_currentStepItemData = stepItemMeta.ContentsItemData as Ins_StepItemData;
		}
		if (_currentStepItemData != null) {
			_currentStepItemData.onStepLayoutChanged += UpdateContents;
		}

		// Runs even when nothing is tracked; UpdateContents then returns without touching the
		// controls.
		UpdateContents();
	}
}
