using System.Collections.Generic;
using Script.Services;
using UnityEngine;

/// <summary>
/// The step editor viewport's commands: moving the selected parts between steps, submodel commands
/// on the selection, and dividing parts into steps from the ground up.
/// </summary>
public class Ins_StepEditor_Viewport_UI : MonoBehaviour
{
    /// <summary>
    /// How close (in LDraw units) the bottom of a part must be to the top of another for the first to
    /// rest on the second.
    /// </summary>
    private const float ContactTolerance = 2f;

    public static Ins_StepEditor_Viewport_UI Current;

    private void Awake()
    {
        Current = this;
    }

    private void OnDestroy()
    {
        if (Current == this)
            Current = null;
    }

    public void HandleCreateASubModel()
    {
        BelleMexWrapper.Instance.createSubmodel(new List<LDrawPart>(SelectionManager.Instance.SelectingList));
        Ins_StepEditor.Current.NotifyCurrentStepModified();
    }

    public void HandlePartsOutASubModel()
    {
        BelleMexWrapper.Instance.partsOutSubmodels(new List<LDrawPart>(SelectionManager.Instance.SelectingList));
        Ins_StepEditor.Current.NotifyCurrentStepModified();
    }

    public void HandleLinkSubmodels()
    {
        BelleMexWrapper.Instance.linkSelectingSubModels();
        Ins_StepEditor.Current.NotifyCurrentStepModified();
    }

    public static void MoveSelectingBrickToPrevStep(bool withNewStep)
    {
        MoveSelectingBrick(-1, withNewStep);
    }

    public static void MoveSelectingBrickToNextStep(bool withNewStep)
    {
        MoveSelectingBrick(1, withNewStep);
    }

    /// <summary>
    /// With withNewStep a step is made next to the current one for the parts.
    /// </summary>
    private static void MoveSelectingBrick(int direction, bool withNewStep)
    {
        var current = Ins_StepEditor.Current.CurrentStep;
        var steps = current.ParentModel.Steps;
        int index = steps.IndexOf(current);
        LDrawStep target;
        if (withNewStep)
        {
            target = new LDrawStep();
            BelleMexWrapper.Instance.insertStep(LoadedFileService.Instance.LoadedFile, current.ParentModel, direction < 0 ? index : index + 1, target, true);
        }
        else
        {
            if (index + direction < 0 || index + direction >= steps.Count)
                return;
            target = steps[index + direction];
        }
        MoveSelectedBricksToStep(target);
    }

    /// <summary>
    /// Adds the selected parts of the step's model to the end of the step, which becomes current.
    /// </summary>
    public static void MoveSelectedBricksToStep(LDrawStep step)
    {
        var parts = SelectionManager.Instance.SelectingList.FindAll(p => p.ParentStep != step && p.ParentStep != null && p.ParentStep.ParentModel == step.ParentModel);
        if (parts.Count == 0)
            return;
        var stepParts = step.SubParts;
        stepParts.AddRange(parts);
        BelleMexWrapper.Instance.updateStepInfo(step, stepParts);
        Ins_StepEditor.Current.CurrentStep = step;
    }

    /// <summary>
    /// Builds from the ground up (LDraw's y grows downwards), or from the top down: a part is ready
    /// once every part it rests on (or, top down, every part resting on it) is placed, and each step
    /// takes up to maxPartsPerStep ready parts, the lowest (highest) first. With isOnePartTypePerStep
    /// a step holds one kind of part only.
    /// </summary>
    public static List<List<LDrawPart>> DivideIntoSteps_ChunkByDownwardConnection(bool isBottomUp, int maxPartsPerStep, bool isOnePartTypePerStep, List<LDrawPart> parts)
    {
        var steps = new List<List<LDrawPart>>();
        if (parts == null || parts.Count == 0)
            return steps;
        var bounds = parts.ConvertAll(p => p.Model.getBounds(p.TransformMatrix));
        bool RestsOn(int a, int b) => Mathf.Abs(bounds[b].min.y - bounds[a].max.y) <= ContactTolerance
            && bounds[a].min.x < bounds[b].max.x && bounds[b].min.x < bounds[a].max.x
            && bounds[a].min.z < bounds[b].max.z && bounds[b].min.z < bounds[a].max.z;
        var dependencies = new List<List<int>>();
        for (int i = 0; i < parts.Count; i++)
        {
            var list = new List<int>();
            for (int j = 0; j < parts.Count; j++)
            {
                if (i != j && (isBottomUp ? RestsOn(i, j) : RestsOn(j, i)))
                    list.Add(j);
            }
            dependencies.Add(list);
        }

        var placed = new bool[parts.Count];
        int placedCount = 0;
        while (placedCount < parts.Count)
        {
            var ready = new List<int>();
            for (int i = 0; i < parts.Count; i++)
            {
                if (!placed[i] && dependencies[i].TrueForAll(j => placed[j]))
                    ready.Add(i);
            }
            if (ready.Count == 0)
            {
                for (int i = 0; i < parts.Count; i++)
                    if (!placed[i])
                        ready.Add(i);
            }
            ready.Sort((a, b) => isBottomUp ? bounds[b].max.y.CompareTo(bounds[a].max.y) : bounds[a].min.y.CompareTo(bounds[b].min.y));
            if (isOnePartTypePerStep)
            {
                var partName = parts[ready[0]].PartName;
                ready = ready.FindAll(i => parts[i].PartName == partName);
            }
            if (maxPartsPerStep > 0 && ready.Count > maxPartsPerStep)
                ready.RemoveRange(maxPartsPerStep, ready.Count - maxPartsPerStep);
            var step = new List<LDrawPart>();
            foreach (int i in ready)
            {
                placed[i] = true;
                step.Add(parts[i]);
            }
            placedCount += ready.Count;
            steps.Add(step);
        }
        return steps;
    }
}
