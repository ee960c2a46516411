using System.Collections.Generic;
using Script.Services;
using UnityEngine;

/// <summary>
/// The step list of the right panel: which step new parts go to, and which steps the user selected,
/// in the model being edited.
/// </summary>
public class StepList : MonoBehaviour
{
    private readonly List<LDrawStep> selectedStepItemSet = new List<LDrawStep>();
    private LDrawStep currentStep;

    public static StepList current { get; private set; }

    public ICollection<LDrawStep> SelectedStepItemSet => selectedStepItemSet;

    /// <summary>
    /// The chosen step, or null when none is chosen in the model being edited.
    /// </summary>
    public LDrawStep CurrentStep
    {
        get => currentStep != null && currentStep.ParentModel == EditingModel ? currentStep : null;
        set => currentStep = value;
    }

    private static LDrawModel EditingModel
    {
        get
        {
            var editingPart = AssemblyManager.Instance?.EditingPart ?? SubModelEditingManager.Instance?.EditingPart;
            return editingPart != null ? editingPart.Model : LoadedFileService.Instance?.LoadedFile?.ActiveModel;
        }
    }

    public int SelectedStepItemSetCount() => selectedStepItemSet.Count;

    public void clearSelctingStepList() => selectedStepItemSet.Clear();

    /// <summary>
    /// Moves the current step by a number of steps (from the last step when none is chosen) and
    /// selects it alone.
    /// </summary>
    public void MoveCurrentStep(int delta)
    {
        var steps = EditingModel?.Steps;
        if (steps == null || steps.Count == 0)
            return;
        var index = CurrentStep != null ? steps.IndexOf(CurrentStep) : steps.Count - 1;
        currentStep = steps[Mathf.Clamp(index + delta, 0, steps.Count - 1)];
        selectedStepItemSet.Clear();
        selectedStepItemSet.Add(currentStep);
    }

    /// <summary>
    /// A click on a selectable's row selects it; with Shift or Ctrl/Cmd it is added to, or taken
    /// out of, the selection.
    /// </summary>
    public void HandleOnClickSelectable(ISelectable selectable)
    {
        var selectionManager = SelectionManager.Instance;
        clearSelctingStepList();
        if (KeyboardShortCutManager.IsShift || KeyboardShortCutManager.IsCtrl || KeyboardShortCutManager.IsCommand)
        {
            if (selectable.IsSelected)
                selectionManager.RemoveFromSelection(selectable);
            else
                selectionManager.AddToSelection(selectable);
            return;
        }
        selectionManager.clearSelection();
        selectionManager.AddToSelection(selectable);
    }

    private void Awake()
    {
        current = this;
    }

    private void OnDestroy()
    {
        if (current == this)
            current = null;
    }
}
