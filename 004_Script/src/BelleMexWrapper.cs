/*
 * Wraps the editing operations of BelleMex so that a single call changes the model, can push a
 * matching undo action to UndoRedoManager, and tells a connected CollaborationManager. Most
 * methods read the state that undo needs before calling BelleMex, such as old colors, old names or
 * the parts about to be removed, and fill in the action's result afterwards. Every collaborator
 * message goes through the Collaboration property, so all of them are skipped when no session is
 * connected. The instruction-maker methods express each change as a redo closure and an undo
 * closure over new and old values, and run redo once to make the change. The nested action classes
 * replay such closures or call BelleMex directly.
 */
using System.Collections.Generic;
using System.Linq;
using Script.Services;
using UnityEngine;

/// <summary>
/// The editing entry the UI calls. Each member does its work through BelleMex and, as asked,
/// records the undo action (isExecuteReconciliation / useUndo) and tells the collaborators
/// (isSendToCollaborators).
/// </summary>
public class BelleMexWrapper
{
    /// <summary>
    /// Makes every model change here; the closures recorded for flipping and moving steps call it
    /// again on undo and redo.
    /// </summary>
    private readonly BelleMex _belleMex;
    /// <summary>
    /// Read at call time for removals, unlinking and the active model's part list, so it always
    /// refers to the file open at that moment.
    /// </summary>
    private readonly ILoadedFileService _loadedFileService;
    /// <summary>
    /// Used only for assembly parts: it makes the part's own copy and marks the part as the one
    /// being edited.
    /// </summary>
    private readonly AssemblyManager _assemblyManager;

    /// <summary>
    /// Assigned by the constructor, so it refers to the last wrapper built.
    /// </summary>
    public static BelleMexWrapper Instance { get; private set; }

    public BelleMexWrapper(BelleMex belleMex, ILoadedFileService loadedFileService, AssemblyManager assemblyManager)
    {
        _belleMex = belleMex;
        _loadedFileService = loadedFileService;
        _assemblyManager = assemblyManager;
        Instance = this;
    }

    /// <summary>
    /// The manager only while it reports a connection, otherwise null, so each Collaboration?. call
    /// below does nothing when offline.
    /// </summary>
    private static CollaborationManager Collaboration =>
        CollaborationManager.current != null && CollaborationManager.current.isConnected ? CollaborationManager.current : null;

    /// <summary>
    /// With no UndoRedoManager the action is dropped; the change stays applied but cannot be
    /// undone.
    /// </summary>
    private static void Record(IUndoAction action)
    {
        UndoRedoManager.Instance?.addAction(action);
    }

    #region File

    public void newEmptyModel()
    {
        _belleMex.newEmptyModel();
    }

    /// <summary>
    /// A recovered autosave (doAutoSaveCloseTab) opens as modified and stays out of the recent list.
    /// </summary>
    public void openModelByPath(string modelPath, bool doAutoSaveCloseTab = false)
    {
        // The last argument is the inverse of doAutoSaveCloseTab: true for a normal open, false
        // for a recovered autosave.
        _belleMex.openModelByPath(modelPath, doAutoSaveCloseTab, null, !doAutoSaveCloseTab);
    }

    public void saveModelToLocalFileSystem()
    {
        _belleMex.saveModelToLocalFileSystem();
    }

    public void saveModelToLocalFileSystem(string filePath)
    {
        _belleMex.saveModelToLocalFileSystem(filePath);
    }

    #endregion

    #region Bricks

    public void addBrick(LDrawPart part, bool useUndo = true)
    {
        // The model changes first, so the action and the message describe a part that is already
        // in place.
        _belleMex.addBrick(part);
        if (useUndo)
            Record(new AddBricksAction(part));
        // Sent whether or not undo is recorded; useUndo affects only the undo history.
        Collaboration?.addBrick(part);
    }

    public void addBricks(List<LDrawPart> partList, bool useUndo = true)
    {
        _belleMex.addBricks(partList);
        if (useUndo)
            Record(new AddBricksAction(partList));
        Collaboration?.addBricks(partList);
    }

    /// <summary>
    /// A null step adds to the current step.
    /// </summary>
    public void addBricks(LDrawStep step, List<LDrawPart> partList, bool isExecuteReconciliation = true, bool isSendToCollaborators = true)
    {
        if (step == null)
            _belleMex.addBricks(partList);
        else
            _belleMex.addBricks(step, partList);
        // The two flags are independent: one controls the undo record, the other the message. A
        // caller can therefore apply the change alone by passing false for both.
        if (isExecuteReconciliation)
            Record(new AddBricksAction(partList));
        if (isSendToCollaborators)
            Collaboration?.addBricks(partList);
    }

    public void insertBrick(LDrawStep step, LDrawPart part, int index, bool isExecuteReconciliation = true, bool isSendToCollaborators = true)
    {
        // index is a position within step; the undo action is built from the part alone, just as
        // for addBrick.
        _belleMex.insertBrick(step, part, index);
        if (isExecuteReconciliation)
            Record(new AddBricksAction(part));
        // Collaborators get the part without the step or index.
        if (isSendToCollaborators)
            Collaboration?.insertBrick(part);
    }

    public LDrawStep removeBrick(LDrawPart part, bool isExecuteReconciliation = true, bool isDestroyPartGameObject = true, bool isSendToCollaborators = true)
    {
        // Built before BelleMex removes the part, so it sees the part as it was; null when undo is
        // off.
        var action = isExecuteReconciliation ? new RemoveBricksAction(part) : null;
        // The step BelleMex returns is passed back to the caller unchanged.
        var step = _belleMex.removeBrick(_loadedFileService.LoadedFile, part, isDestroyPartGameObject);
        if (action != null)
            Record(action);
        // The action, which may be null, travels with the message.
        if (isSendToCollaborators)
            Collaboration?.deleteBricks(new List<LDrawPart> { part }, action);
        return step;
    }

    /// <summary>
    /// True when any part was removed.
    /// </summary>
    public bool removeBricks(List<LDrawPart> partList, bool isExecuteReconciliation = true, bool isDestroyPartGameObject = true, bool isSendToCollaborators = true)
    {
        // Parts with no parent step are skipped. If none remain, nothing is removed, recorded or
        // sent, and the result is false. Example: of three parts, one with no step, two are
        // removed and the action holds those two.
        var parts = partList.Where(p => p.ParentStep != null).ToList();
        if (parts.Count == 0)
            return false;
        var action = isExecuteReconciliation ? new RemoveBricksAction(parts) : null;
        // The filtered list, not partList, drives the removal, the action and the message alike.
        _belleMex.removeBricks(_loadedFileService.LoadedFile, parts, isDestroyPartGameObject);
        if (action != null)
            Record(action);
        if (isSendToCollaborators)
            Collaboration?.deleteBricks(parts, action);
        return true;
    }

    public void translateSelectingBricks(LDrawPart pointingPart, Vector3 newPos, bool isNeedToSave = true)
    {
        // With isNeedToSave false the move is not recorded. A later call with true then records
        // everything since the initial transforms, so several moves become one undo step.
        _belleMex.translateSelectingBricks(pointingPart, newPos);
        if (isNeedToSave)
            RecordSelectionTransform();
    }

    public void translateSelectingBricks(LDrawPart pointingPart, Matrix4x4 newTransform, bool isNeedToSave = true)
    {
        // Same as the overload above, but with a full matrix instead of a position.
        _belleMex.translateSelectingBricks(pointingPart, newTransform);
        if (isNeedToSave)
            RecordSelectionTransform();
    }

    /// <summary>
    /// Records the move of the selection from where it stood when picked up.
    /// </summary>
    private void RecordSelectionTransform()
    {
        var selection = SelectionManager.Instance;
        var parts = selection.SelectingList.ToList();
        // Each part starts from its saved initial transform; a part with none saved uses its
        // current matrix and so counts as unmoved.
        var from = parts.Select(p => selection.InitialTransformMap.TryGetValue(p, out var m) ? m : p.TransformMatrix).ToList();
        var to = parts.Select(p => p.TransformMatrix).ToList();
        // If nothing moved, no empty undo entry is added, the initial transforms are kept and
        // collaborators are not told.
        if (from.SequenceEqual(to))
            return;
        Record(new TransformBricksAction(parts, from, to));
        // Resets the initial transforms to the new positions, so the next move is recorded from
        // here and not again from the old start.
        selection.updateInitialTransform();
        Collaboration?.updateBricksTransform(parts);
    }

    public void translateBricks(List<LDrawPart> partList, List<Matrix4x4> transformList, bool useUndo = true)
    {
        // Old matrices are read before any assignment. transformList must have at least as many
        // entries as partList and is matched to it by index.
        var from = partList.Select(p => p.TransformMatrix).ToList();
        for (int i = 0; i < partList.Count; i++)
            partList[i].TransformMatrix = transformList[i];
        // Each distinct model that holds a moved part and is saved as a submodel is marked
        // modified once; parts with no step are left out.
        foreach (var model in partList.Where(p => p.ParentStep != null).Select(p => p.ParentStep.ParentModel).Distinct())
            if (model != null && model.IsSavedAsSubModel)
                model.notifyModified();
        // The action takes the caller's transformList itself as the new state.
        if (useUndo)
            Record(new TransformBricksAction(partList, from, transformList));
        Collaboration?.updateBricksTransform(partList);
    }

    public void rotateBricks(List<LDrawPart> partList, Vector3 axis, float degree, Vector3 center, bool useUndo = true)
    {
        // Built before the rotation and given the resulting matrices by UpdateToTransform
        // afterwards, so one action spans the whole change.
        var action = new TransformBricksAction(partList);
        _belleMex.rotateBricks(partList, axis, degree, center);
        action.UpdateToTransform(partList);
        // A step without undo (a drag's) keeps the selection's initial transforms, from which the drag's end records it.
        if (useUndo)
        {
            Record(action);
            SelectionManager.Instance?.updateInitialTransform();
        }
        Collaboration?.updateBricksTransform(partList);
    }

    public void AlignSelectingBricks(BelleMex.AlignDirectionT direction, bool useUndo = true)
    {
        // Works on a snapshot of the selection; an empty selection returns before anything is
        // built, recorded or sent.
        var parts = SelectionManager.Instance.SelectingList.ToList();
        if (parts.Count == 0)
            return;
        var action = new TransformBricksAction(parts);
        _belleMex.alignSelectingBricks(direction);
        action.UpdateToTransform(parts);
        if (useUndo)
            Record(action);
        // Unlike in rotateBricks, the initial transforms are updated here even when no undo is
        // recorded.
        SelectionManager.Instance.updateInitialTransform();
        Collaboration?.updateBricksTransform(parts);
    }

    public void snapInSelectedBricks()
    {
        // Snapshot of the selection, taken before snapping, used for the action and the message.
        var parts = SelectionManager.Instance.SelectingList.ToList();
        var action = new TransformBricksAction(parts);
        _belleMex.snapInSelectedBricks();
        action.UpdateToTransform(parts);
        // Always recorded; this operation has no undo switch.
        Record(action);
        Collaboration?.updateBricksTransform(parts);
    }

    /// <summary>
    /// Turns every part of the active model about the model's center.
    /// </summary>
    public void RotateModelOrientation(Vector3 direction, bool useUndo = true)
    {
        // The active model's part list is read before the turn; the action is built from it before
        // BelleMex moves the parts and is updated afterwards.
        var file = _loadedFileService.LoadedFile;
        var parts = file.ActiveModel.SubLDrawPartsList;
        var action = new TransformBricksAction(parts);
        _belleMex.RotateModelOrientation(file, file.ActiveModel, direction);
        action.UpdateToTransform(parts);
        if (useUndo)
            Record(action);
        Collaboration?.updateBricksTransform(parts);
    }

    #endregion

    #region Color and visibility

    public void setCurrentColor(int colorCode)
    {
        _belleMex.setCurrentColor(colorCode);
    }

    public void changeBrickColor(LDrawPart part, int colorCode, bool useUndo = true)
    {
        // The old color is read before the change so that undo can restore it.
        int fromColorCode = part.ColorCode;
        _belleMex.changeBrickColor(part, colorCode);
        if (useUndo)
            Record(new ChangeColorBricksAction(part, fromColorCode, colorCode));
        // Collaborators get a one-part list, the same shape as the batch call uses.
        Collaboration?.changeBricksColor(new List<LDrawPart> { part }, colorCode);
    }

    public void changeBricksColor(List<LDrawPart> partList, int colorCode, bool useUndo = true)
    {
        // Old colors are kept per part in partList order, so undo can restore mixed colors even
        // though the new color is shared.
        var fromColorCodes = partList.Select(p => p.ColorCode).ToList();
        _belleMex.changeBricksColor(partList, colorCode);
        if (useUndo)
            Record(new ChangeColorBricksAction(partList, fromColorCodes, colorCode));
        Collaboration?.changeBricksColor(partList, colorCode);
    }

    /// <summary>
    /// Each part gets the color at its own index.
    /// </summary>
    public void changeBricksColor(List<LDrawPart> partList, List<int> colorCodes, bool useUndo = true)
    {
        var fromColorCodes = partList.Select(p => p.ColorCode).ToList();
        // One BelleMex call and one message per part, since each part can get a different color;
        // colorCodes must be at least as long as partList. Example: two parts set to 4 and 15
        // produce two messages.
        for (int i = 0; i < partList.Count; i++)
        {
            _belleMex.changeBrickColor(partList[i], colorCodes[i]);
            Collaboration?.changeBricksColor(new List<LDrawPart> { partList[i] }, colorCodes[i]);
        }
        // Recorded once after the loop, covering every part.
        if (useUndo)
            Record(new ChangeColorBricksAction(partList, fromColorCodes, colorCodes));
    }

    /// <summary>
    /// True when any part was hidden.
    /// </summary>
    public bool hideBricks(List<LDrawPart> partList, bool useUndo = true)
    {
        // Only parts not already hidden are hidden and recorded, so undo shows exactly those.
        // Example: of three parts with one already hidden, two are hidden, and undo leaves the
        // third still hidden.
        var parts = partList.Where(p => !p.IsHided).ToList();
        if (parts.Count == 0)
            return false;
        _belleMex.hideBricks(parts);
        if (useUndo)
            Record(new HideBricksAction(parts, true));
        return true;
    }

    public bool showBricks(List<LDrawPart> partList, bool useUndo = true)
    {
        // The mirror of hideBricks: only hidden parts are shown and recorded, and false means
        // nothing changed.
        var parts = partList.Where(p => p.IsHided).ToList();
        if (parts.Count == 0)
            return false;
        _belleMex.showBricks(parts);
        if (useUndo)
            Record(new HideBricksAction(parts, false));
        return true;
    }

    public List<LDrawPart> showAllBricks(bool useUndo = true)
    {
        // BelleMex reports which parts it showed. A null or empty result records nothing and is
        // returned as it is.
        var shown = _belleMex.showAllBricks();
        if (useUndo && shown != null && shown.Count > 0)
            Record(new HideBricksAction(shown, false));
        return shown;
    }

    public bool showAllBricksInSubModel(LDrawModel model)
    {
        // Neither recorded nor sent to collaborators.
        return _belleMex.showAllBricksInSubModel(model);
    }

    /// <summary>
    /// Hides every other part of the active model.
    /// </summary>
    public void showOnlySelectedBricks(List<LDrawPart> partList, bool useUndo = true)
    {
        // A set makes the membership test constant-time while scanning every part of the model.
        var selected = new HashSet<LDrawPart>(partList);
        var others = _loadedFileService.LoadedFile.ActiveModel.SubLDrawPartsList.Where(p => !selected.Contains(p)).ToList();
        // Shows the chosen parts first, then hides the rest. Each call filters and records on its
        // own, so up to two undo actions are added.
        showBricks(partList, useUndo);
        hideBricks(others, useUndo);
    }

    #endregion

    #region Steps

    public LDrawStep addEmptyStep(bool useUndo = true)
    {
        // BelleMex may return null; then nothing is recorded or sent, and null is returned.
        var step = _belleMex.addEmptyStep();
        if (useUndo && step != null)
            Record(new AddStepAction(step));
        if (step != null)
            Collaboration?.insertStep(step);
        return step;
    }

    public void addStep(LDrawStep step, bool useUndo = true)
    {
        _belleMex.addStep(step);
        if (useUndo)
            Record(new AddStepAction(step));
        Collaboration?.insertStep(step);
    }

    /// <summary>
    /// Unlike addStep, this defaults to no undo record.
    /// </summary>
    public void insertStep(int index, LDrawStep step, bool useUndo = false, bool isSendToCollaborators = true)
    {
        _belleMex.insertStep(index, step);
        if (useUndo)
            Record(new AddStepAction(step));
        if (isSendToCollaborators)
            Collaboration?.insertStep(step);
    }

    public void insertStep(LDrawFile targetFile, LDrawModel model, int index, LDrawStep step, bool useUndo = false, bool isSendToCollaborators = true)
    {
        // The same as the overload above, but for a given file and model rather than the current
        // ones.
        _belleMex.insertStep(targetFile, model, index, step);
        if (useUndo)
            Record(new AddStepAction(step));
        if (isSendToCollaborators)
            Collaboration?.insertStep(step);
    }

    public void removeStep(LDrawStep step, bool useUndo = true)
    {
        // Built before the step is removed. Collaborators are told whether or not undo is on.
        var action = useUndo ? new RemoveStepAction(step) : null;
        _belleMex.removeStep(step);
        if (action != null)
            Record(action);
        Collaboration?.deleteSteps(new List<LDrawStep> { step });
    }

    public void removeSteps(ICollection<LDrawStep> stepList, bool isExecuteReconciliation = true)
    {
        // A list copy of the collection, shared by the action, the removal and the message.
        var steps = stepList.ToList();
        var action = isExecuteReconciliation ? new RemoveStepsAction(steps) : null;
        _belleMex.removeSteps(steps);
        if (action != null)
            Record(action);
        Collaboration?.deleteSteps(steps);
    }

    public void mergeSteps(List<LDrawStep> stepList)
    {
        // The parts of every step are gathered before the merge, and the action is tied to the
        // first step; stepList must not be empty.
        var parts = stepList.SelectMany(s => s.SubParts).ToList();
        var action = new UpdateStepInfoAction(stepList[0], parts);
        _belleMex.mergeSteps(stepList);
        Record(action);
        Collaboration?.mergeSteps(stepList);
    }

    public void flipSteps(List<LDrawStep> stepList)
    {
        // A private copy, so the recorded closures keep these steps even if the caller's list
        // changes later.
        var steps = stepList.ToList();
        _belleMex.flipSteps(steps);
        // Flipping the same steps again puts them back.
        Record(new PageDesignAction(() => _belleMex.flipSteps(steps), () => _belleMex.flipSteps(steps)));
    }

    public void changeStepIndex(LDrawStep step, int index)
    {
        // The position before the move, for undo. Example: a step at 2 moved to 5 goes to 5 on
        // redo and back to 2 on undo.
        int oldIndex = step.ParentModel.Steps.IndexOf(step);
        _belleMex.changeStepIndex(step, index);
        Record(new PageDesignAction(() => _belleMex.changeStepIndex(step, index), () => _belleMex.changeStepIndex(step, oldIndex)));
    }

    public void updateStepInfo(LDrawStep step, List<LDrawPart> partList, bool useUndo = true)
    {
        // Built from the step and the new parts before the update; null when undo is off, while
        // collaborators are told either way.
        var action = useUndo ? new UpdateStepInfoAction(step, partList) : null;
        _belleMex.updateStepInfo(step, partList);
        if (action != null)
            Record(action);
        Collaboration?.updateStepInfo(step, partList);
    }

    #endregion

    #region Submodels

    public void createSubmodel(List<LDrawPart> partList)
    {
        // Null or empty input does nothing at all.
        if (partList == null || partList.Count == 0)
            return;
        // Built from the chosen parts before BelleMex groups them into the new submodel.
        var action = new CreateSubmodelAction(partList);
        var newPart = _belleMex.CreateSubmodel(partList, out var emptySteps);
        // If BelleMex produces no part, the action is dropped unrecorded and nothing is sent.
        if (newPart == null)
            return;
        action.updateCreatedSubmodel(newPart, emptySteps);
        Record(action);
        Collaboration?.createSubModel(newPart, partList);
        // Steps left empty by the move are removed last, directly through BelleMex, so they are
        // neither a separate undo entry nor a separate message.
        if (emptySteps != null && emptySteps.Count > 0)
            _belleMex.removeSteps(emptySteps);
    }

    public void renameModel(LDrawModel model, string newName, bool useUndo = true)
    {
        var action = useUndo ? new RenameModelAction(model, newName) : null;
        // The old name is read before the rename. Collaborators hear only of a real change, though
        // undo is recorded either way.
        string oldName = model.FileName;
        _belleMex.renameModel(model, newName);
        if (action != null)
            Record(action);
        if (oldName != newName)
            Collaboration?.renameSubModel(model, newName);
    }

    public void linkAPartToSubModel(LDrawPart part, LDrawModel newSubModel, bool useUndo = true)
    {
        // The part's model before linking. The unlink action type records old and new models for
        // linking too.
        var oldModel = part.Model;
        _belleMex.linkAPartToSubModel(part, newSubModel);
        if (useUndo)
            Record(new UnlinkSubmodelAction(part, oldModel, newSubModel));
        Collaboration?.linkSubModel(part, newSubModel);
    }

    /// <summary>
    /// Links the selected submodel parts whose contents match to one model.
    /// </summary>
    public void linkSelectingSubModels(bool useUndo = true)
    {
        // Only selected parts whose model is a user-level submodel take part.
        var parts = SelectionManager.Instance.SelectingList.Where(p => p.Model != null && p.Model.IsUserLevelSubModel).ToList();
        // oldModels and newModels line up with parts by index, read before and after linking.
        var oldModels = parts.Select(p => p.Model).ToList();
        _belleMex.linkSubModels(_loadedFileService.LoadedFile, parts);
        var newModels = parts.Select(p => p.Model).ToList();
        if (useUndo)
            Record(new UnlinkSubmodelsAction(parts, oldModels, newModels));
        // Only parts whose model actually changed are sent, one message each.
        for (int i = 0; i < parts.Count; i++)
            if (oldModels[i] != newModels[i])
                Collaboration?.linkSubModel(parts[i], newModels[i]);
    }

    /// <summary>
    /// Gives the part a copy of its submodel of its own.
    /// </summary>
    public LDrawModel unlinkSubModel(LDrawPart part, bool useUndo = true)
    {
        var oldModel = part.Model;
        // BelleMex returns the part's new copy, which is recorded against the old model and
        // returned.
        var newModel = _belleMex.unlinkFromSubModel(_loadedFileService.LoadedFile, part);
        if (useUndo)
            Record(new UnlinkSubmodelAction(part, oldModel, newModel));
        Collaboration?.unlinkSubModel(part, oldModel, newModel);
        return newModel;
    }

    public List<LDrawStep> partsOutSubmodel(LDrawPart part, bool preserveSteps = true, bool recursivePartsout = false, bool useUndo = true)
    {
        // preserveSteps is fixed into the action now; the resulting steps are added once BelleMex
        // returns them.
        var action = useUndo ? new PartsOutSubModelAction(part, preserveSteps) : null;
        // The third argument is true here and false in the batch below, which clears the selection
        // itself once after its loop.
        var steps = _belleMex.partsOutSubmodel(part, preserveSteps, true, recursivePartsout);
        action?.updatePartsOutedStep(steps);
        if (action != null)
            Record(action);
        Collaboration?.partsOutSubModel(part, steps, preserveSteps, recursivePartsout, action);
        return steps;
    }

    public void partsOutSubmodels(List<LDrawPart> partList, bool preserveSteps = true, bool recursivePartsout = false, bool useUndo = true)
    {
        // Only parts whose model is saved as a submodel are processed.
        var parts = partList.Where(p => p.Model != null && p.Model.IsSavedAsSubModel).ToList();
        // One action collects every part's resulting steps and is recorded once after the loop.
        var action = useUndo ? new PartsOutSubModelsAction(parts, preserveSteps) : null;
        foreach (var part in parts)
        {
            var steps = _belleMex.partsOutSubmodel(part, preserveSteps, false, recursivePartsout);
            action?.updatePartsOutedStep(part, steps);
            Collaboration?.partsOutSubModel(part, steps, preserveSteps, recursivePartsout, action);
        }
        // The selection is cleared once after all parts, then the single action is recorded.
        SelectionManager.Instance.clearSelection();
        if (action != null)
            Record(action);
    }

    public void editSubmodel(List<LDrawPart> partPath)
    {
        // No model data changes here, so only collaborators are told and nothing is recorded.
        Collaboration?.editSubModel(partPath);
    }

    public void endEditingSubmodel()
    {
        Collaboration?.editSubModelEnd();
    }

    #endregion

    #region Flexible elements and assemblies

    public void ActivateFlexibleBrick(LDrawPart part, bool isSendToCollaborators = true)
    {
        // Not recorded for undo.
        FlexibleBrickManager.Instance.ActivateFlexibleBrick(part);
        if (isSendToCollaborators)
            Collaboration?.EditFlexibleElement(part);
    }

    /// <summary>
    /// The first edit gives the part a copy of the assembly of its own.
    /// </summary>
    public void EditAssemblyBrick(LDrawPart part, bool isSendToCollaborators = true)
    {
        // A part whose model is not yet a modified assembly brick gets its copy on this first edit
        // only; later edits reuse it.
        bool isFirstEdit = !part.Model.IsModifiedAssemblyBrick;
        if (isFirstEdit)
            _assemblyManager.generateNewAssemblyLDrawPart(part);
        // Setting the editing part notifies the submodel editing manager, but only when the part
        // differs from the current one.
        _assemblyManager.EditingPart = part;
        if (isSendToCollaborators)
            Collaboration?.editAssembly(part, isFirstEdit);
    }

    #endregion

    #region Instruction maker page design

    /// <summary>
    /// Applies a page design change and, when asked, records it; undo and redo set the values back
    /// the same way, and the data raises its own change events.
    /// </summary>
    private static void DoPageDesignChange(System.Action redo, System.Action undo, bool useUndo = true)
    {
        // redo runs now, so the same closure both makes the change and repeats it on redo.
        redo();
        if (useUndo)
            Record(new PageDesignAction(redo, undo));
    }

    public void Ins_PageDesign_AddContentItem(Ins_SlotItemData slot, Ins_IContentItemData data, bool useUndo, bool isUserAction)
    {
        DoPageDesignChange(() =>
        {
            slot.AddContentData(data);
            // A BOM item also enters BOMManager on add and leaves it by ID on undo, keeping the
            // registry in step with the slot.
            if (data is Ins_BOMItemData bom)
                BOMManager.Instance.Register(bom);
            slot.NotifySlotDataChanged();
        }, () =>
        {
            slot.RemoveContentData(data);
            if (data is Ins_BOMItemData bom)
                BOMManager.Instance.UnRegister(bom.ID);
            slot.NotifySlotDataChanged();
        }, useUndo);
        // Only user actions on an open file mark it modified; undo does not clear the flag.
        if (isUserAction && _loadedFileService.LoadedFile != null)
            _loadedFileService.LoadedFile.IsModified = true;
    }

    public void Ins_PageDesign_DeleteContentItem(Ins_SlotItemData slot, Ins_IContentItemData data, bool notifyChange = true, bool useUndo = true)
    {
        DoPageDesignChange(() =>
        {
            slot.RemoveContentData(data);
            // notifyChange applies only to the delete and its redo; undo always notifies the slot.
            if (notifyChange)
                slot.NotifySlotDataChanged();
        }, () =>
        {
            slot.AddContentData(data);
            slot.NotifySlotDataChanged();
        }, useUndo);
    }

    public Ins_PageItemData Ins_PageDesign_AddEmptyPage(int index, bool recordUndo)
    {
        var insData = Ins_InsData.Current;
        // The first add happens here rather than through DoPageDesignChange, because it creates
        // the page; redo reinserts that same page object.
        var page = insData.AddNewEmptyPage(index);
        if (recordUndo)
            Record(new PageDesignAction(() =>
            {
                // Reinserts at the index first asked for.
                insData.InsertEmptyPage(index, page);
                insData.NotifyPageDataChanged();
            }, () =>
            {
                insData.RemoveEmptyPage(page, false);
                insData.NotifyPageDataChanged();
            }));
        return page;
    }

    public void Ins_PageDesign_PageItem_ChangeLock(List<Ins_PageItemData> pages, bool isLocked, bool useUndo)
    {
        // A copy of the list plus each page's own lock state, so undo restores mixed states.
        // Example: pages that were locked and unlocked, all set locked, return to locked and
        // unlocked.
        var pageList = new List<Ins_PageItemData>(pages);
        var before = pageList.Select(p => p.IsLocked).ToList();
        DoPageDesignChange(() => pageList.ForEach(p => p.IsLocked = isLocked),
            () => { for (int i = 0; i < pageList.Count; i++) pageList[i].IsLocked = before[i]; }, useUndo);
    }

    public void Ins_PageDesign_PageItem_ResizeSlots(Ins_PageItemData page, int resizeBarIndex, float offset, bool useUndo)
    {
        // resizeBarIndex must be a valid index into ResizebarList.
        var resizeBar = page.ResizebarList[resizeBarIndex];
        float before = resizeBar.offset;
        DoPageDesignChange(() => { resizeBar.offset = offset; page.NotifySlotSizeChanged(); },
            () => { resizeBar.offset = before; page.NotifySlotSizeChanged(); }, useUndo);
    }

    public void Ins_PageDesign_ChangeImageItem(Ins_ImageItemData data, Rect rect, float rotation, bool isFlipedH, bool isFlipedV, float opacity, byte[] image)
    {
        // A snapshot of all six values, including the old image bytes, restored together on undo;
        // this change is always recorded.
        var before = (data.ContentRect, data.Rotation, data.IsFliped_H, data.IsFliped_V, data.Opacity, data.CachedImageData);
        void Set(Rect r, float rot, bool h, bool v, float o, byte[] img)
        {
            data.ContentRect = r;
            data.Rotation = rot;
            data.IsFliped_H = h;
            data.IsFliped_V = v;
            data.Opacity = o;
            data.CachedImageData = img;
        }
        DoPageDesignChange(() => Set(rect, rotation, isFlipedH, isFlipedV, opacity, image),
            () => Set(before.Item1, before.Item2, before.Item3, before.Item4, before.Item5, before.Item6));
    }

    public void Ins_PageDesign_ChangeArrowItem(Ins_ArrowItemData data, List<Vector2> points)
    {
        // Fresh list copies on every set keep the stored point lists separate from the item's own
        // list.
        var before = new List<Vector2>(data.PointList);
        DoPageDesignChange(() => data.PointList = new List<Vector2>(points), () => data.PointList = new List<Vector2>(before));
    }

    public void Ins_PageDesign_BOMItem_Translate(Ins_BOMItemData data, Rect rect, bool useUndo)
    {
        // Any move marks the rect as customized; undo restores the flag as it was.
        var before = (data.ContentRect, data.IsUsingCustomizedContentRect);
        DoPageDesignChange(() => { data.IsUsingCustomizedContentRect = true; data.ContentRect = rect; },
            () => { data.IsUsingCustomizedContentRect = before.Item2; data.ContentRect = before.Item1; }, useUndo);
    }

    /// <summary>
    /// The item has already gone from one step inside fromDepth to one step inside toDepth, and the
    /// neighbour it swapped with now holds its former depth; undo swaps them back.
    /// </summary>
    public void Ins_PageDesign_BOMItem_ChangeDepth(Ins_BOMItemData data, int fromDepth, int toDepth, bool useUndo)
    {
        RecordDepthChange(data, fromDepth, toDepth, d => d.Depth, (d, depth) => d.Depth = depth, useUndo);
    }

    public void Ins_PageDesign_SizeGuide_ChangeDepth(Ins_SizeGuideItemData data, int fromDepth, int toDepth, bool useUndo)
    {
        RecordDepthChange(data, fromDepth, toDepth, d => d.Depth, (d, depth) => d.Depth = depth, useUndo);
    }

    private static void RecordDepthChange<T>(T data, int fromDepth, int toDepth, System.Func<T, int> getDepth, System.Action<T, int> setDepth, bool useUndo)
        where T : class, Ins_IContentItemData
    {
        // step is the direction of the move, before is the depth one step from fromDepth toward
        // toDepth, and after is the item's depth now. Example: fromDepth 2, toDepth 5, item now at
        // 4: step 1, before 3, after 4.
        int step = toDepth > fromDepth ? 1 : -1;
        int before = fromDepth + step, after = getDepth(data);
        // Other items of the same type in the slot now at depth before. With no slot the list is
        // empty, and only the item's own depth is replayed.
        var neighbours = data.ParentSlotItemData?.ContentDataList.OfType<T>().Where(d => d != data && getDepth(d) == before).ToList()
            ?? new List<T>();
        // The depths have already changed, so nothing is set here; with useUndo false the call
        // does nothing.
        if (useUndo)
            Record(new PageDesignAction(() =>
            {
                // Redo puts the item at after and the neighbours at before, and undo swaps them.
                // Example: redo gives item 4 and neighbours 3; undo gives neighbours 4 and item 3.
                setDepth(data, after);
                neighbours.ForEach(d => setDepth(d, before));
            }, () =>
            {
                neighbours.ForEach(d => setDepth(d, after));
                setDepth(data, before);
            }));
    }

    public void Ins_PageDesign_DeleteCalloutArrow(Ins_CallOutItemData callout, Ins_CalloutArrowItemData arrow)
    {
        DoPageDesignChange(() => callout.RemoveCalloutArrow(arrow), () => callout.AddCalloutArrow(arrow));
    }

    public void Ins_PageDesign_StepItem_MoveStepPreview(Ins_StepItemData data, Vector3 targetPosOffset, bool isForced, bool useUndo)
    {
        // The old offset and forced flag, both restored on undo.
        var before = (data.TargetPosOffset, data.IsForcedTargetPosOffset);
        DoPageDesignChange(() => { data.IsForcedTargetPosOffset = isForced; data.TargetPosOffset = targetPosOffset; },
            () => { data.IsForcedTargetPosOffset = before.Item2; data.TargetPosOffset = before.Item1; }, useUndo);
    }

    /// <summary>
    /// Reverting goes back to the global style; otherwise the step shows its own components, laid
    /// out as given.
    /// </summary>
    public void Ins_PageDesign_StepItem_ChangeComponentVisibility(Ins_StepItemData data, bool revertToGlobal, bool isShowStepNumber,
        bool isShowPartList, bool isShowSubmodelPreview, Ins_StepItem_LayoutData layoutData = null)
    {
        var slot = data.ParentSlotItemData;
        // A snapshot of the four flags and the slot's layout. The slot may be null, in which case
        // its layout is left alone both ways.
        var before = (data.IsStepComponentsUseGlobalStyle, data.IsShowStepNumber, data.IsShow_PartList, data.IsShowSubmodelPreview, slot?.StepItem_LayoutData);
        DoPageDesignChange(() =>
        {
            // Reverting sets only the global flag and clears the slot's layout, leaving the show
            // flags as they were.
            if (revertToGlobal)
            {
                data.IsStepComponentsUseGlobalStyle = true;
                if (slot != null)
                    slot.StepItem_LayoutData = null;
                return;
            }
            data.IsShowStepNumber = isShowStepNumber;
            data.IsShow_PartList = isShowPartList;
            data.IsShowSubmodelPreview = isShowSubmodelPreview;
            if (slot != null)
                slot.StepItem_LayoutData = layoutData;
        }, () =>
        {
            data.IsShowStepNumber = before.Item2;
            data.IsShow_PartList = before.Item3;
            data.IsShowSubmodelPreview = before.Item4;
            // Undo restores every snapshot value, whichever branch redo took.
            data.IsStepComponentsUseGlobalStyle = before.Item1;
            if (slot != null)
                slot.StepItem_LayoutData = before.Item5;
        });
    }

    /// <summary>
    /// Makes the step's components the style of every step that follows the global style.
    /// </summary>
    public void Ins_PageDesign_Style_Step_Components(Ins_StyleData style, Ins_StepItemData data, bool isShowStepNumber, bool isShowPartList,
        bool isShowSubmodelPreview, Ins_StepItem_LayoutData layoutData, bool useUndo)
    {
        var slot = data.ParentSlotItemData;
        // The snapshot covers both the global style and this step's own flag and slot layout.
        var before = (style.IsShowStepNumber, style.IsShow_PartList, style.IsShowSubmodelPreview, style.StepItemLayoutData,
            data.IsStepComponentsUseGlobalStyle, slot?.StepItem_LayoutData);
        DoPageDesignChange(() =>
        {
            style.IsShowStepNumber = isShowStepNumber;
            style.IsShow_PartList = isShowPartList;
            style.IsShowSubmodelPreview = isShowSubmodelPreview;
            // A null layoutData keeps the style's current layout.
            if (layoutData != null)
                style.StepItemLayoutData = layoutData;
            // The step itself now follows the global style it has just set.
            data.IsStepComponentsUseGlobalStyle = true;
            if (slot != null)
                slot.StepItem_LayoutData = null;
        }, () =>
        {
            style.IsShowStepNumber = before.Item1;
            style.IsShow_PartList = before.Item2;
            style.IsShowSubmodelPreview = before.Item3;
            style.StepItemLayoutData = before.Item4;
            data.IsStepComponentsUseGlobalStyle = before.Item5;
            if (slot != null)
                slot.StepItem_LayoutData = before.Item6;
        }, useUndo);
    }

    public void Ins_PageDesign_StepItem_ChangePartSizeGuide(Ins_SizeGuideItemData data, bool useGlobalStyle, Rect rect, bool useBackground,
        Color bgColor, bool useBorder, Color borderColor, int borderThickness, int borderRadius, string fontFamily, FontStyle fontStyle,
        int fontSize, Color fontColor, Vector4 paddingInMili, Vector2 assemblyMarginInMili, Ins_StyleHelper.LengthUnitT paddingUnit,
        bool useLengthIndicator, bool useLengthBackground, Color lengthBgColor, bool useLengthBorder, Color lengthBorderColor,
        int lengthBorderThickness, string lengthFontFamily, FontStyle lengthFontStyle, int lengthFontSize, Color lengthFontColor)
    {
        // Cloned before any change and again after all of them; the two clones are the undo and
        // redo states, kept apart from data, which changes later.
        var before = data.Clone();
        // Applied directly, with no undo switch, so this change is always recorded.
        data.IsPartSizeGuideUseGlobalStyle = useGlobalStyle;
        data.ContentRect = rect;
        data.IsPartSizeGuideUseBackground = useBackground;
        data.PartSizeGuideBgColor = bgColor;
        data.IsPartSizeGuideUseBorder = useBorder;
        data.PartSizeGuideBorderColor = borderColor;
        data.PartSizeGuideBorderThickness = borderThickness;
        data.PartSizeGuideBorderRadius = borderRadius;
        data.PartSizeGuideFontFamily = fontFamily;
        data.PartSizeGuideFontStyle = fontStyle;
        data.PartSizeGuideFontSize = fontSize;
        data.PartSizeGuideFontColor = fontColor;
        data.PartSizeGuidePaddingInMili = paddingInMili;
        data.PartSizeGuideAssemblyMarginInMili = assemblyMarginInMili;
        data.PaddingUnit = paddingUnit;
        data.IsPartSizeGuideUseLengthIndicator = useLengthIndicator;
        data.IsPartSizeGuideUseLengthBackground = useLengthBackground;
        data.PartSizeGuideLengthBgColor = lengthBgColor;
        data.IsPartSizeGuideUseLengthBorder = useLengthBorder;
        data.PartSizeGuideLengthBorderColor = lengthBorderColor;
        data.PartSizeGuideLengthBorderThickness = lengthBorderThickness;
        data.PartSizeGuideLengthFontFamily = lengthFontFamily;
        data.PartSizeGuideLengthFontStyle = lengthFontStyle;
        data.PartSizeGuideLengthFontSize = lengthFontSize;
        data.PartSizeGuideLengthFontColor = lengthFontColor;
        var after = data.Clone();
        // Undo and redo copy a clone back into the same data object, so references to it stay
        // valid.
        Record(new PageDesignAction(() => CopyPartSizeGuide(after, data), () => CopyPartSizeGuide(before, data)));
    }

    private static void CopyPartSizeGuide(Ins_SizeGuideItemData from, Ins_SizeGuideItemData to)
    {
        // Copies exactly the fields the method above sets; a field added to one must be added to
        // the other, or undo and redo would leave it as it is.
        to.IsPartSizeGuideUseGlobalStyle = from.IsPartSizeGuideUseGlobalStyle;
        to.ContentRect = from.ContentRect;
        to.IsPartSizeGuideUseBackground = from.IsPartSizeGuideUseBackground;
        to.PartSizeGuideBgColor = from.PartSizeGuideBgColor;
        to.IsPartSizeGuideUseBorder = from.IsPartSizeGuideUseBorder;
        to.PartSizeGuideBorderColor = from.PartSizeGuideBorderColor;
        to.PartSizeGuideBorderThickness = from.PartSizeGuideBorderThickness;
        to.PartSizeGuideBorderRadius = from.PartSizeGuideBorderRadius;
        to.PartSizeGuideFontFamily = from.PartSizeGuideFontFamily;
        to.PartSizeGuideFontStyle = from.PartSizeGuideFontStyle;
        to.PartSizeGuideFontSize = from.PartSizeGuideFontSize;
        to.PartSizeGuideFontColor = from.PartSizeGuideFontColor;
        to.PartSizeGuidePaddingInMili = from.PartSizeGuidePaddingInMili;
        to.PartSizeGuideAssemblyMarginInMili = from.PartSizeGuideAssemblyMarginInMili;
        to.PaddingUnit = from.PaddingUnit;
        to.IsPartSizeGuideUseLengthIndicator = from.IsPartSizeGuideUseLengthIndicator;
        to.IsPartSizeGuideUseLengthBackground = from.IsPartSizeGuideUseLengthBackground;
        to.PartSizeGuideLengthBgColor = from.PartSizeGuideLengthBgColor;
        to.IsPartSizeGuideUseLengthBorder = from.IsPartSizeGuideUseLengthBorder;
        to.PartSizeGuideLengthBorderColor = from.PartSizeGuideLengthBorderColor;
        to.PartSizeGuideLengthBorderThickness = from.PartSizeGuideLengthBorderThickness;
        to.PartSizeGuideLengthFontFamily = from.PartSizeGuideLengthFontFamily;
        to.PartSizeGuideLengthFontStyle = from.PartSizeGuideLengthFontStyle;
        to.PartSizeGuideLengthFontSize = from.PartSizeGuideLengthFontSize;
        to.PartSizeGuideLengthFontColor = from.PartSizeGuideLengthFontColor;
    }

    #endregion

    /// <summary>
    /// A change given by what redo and undo do: a page design change, which sets the values of one
    /// side, or a change of the steps' order.
    /// </summary>
    private class PageDesignAction : UndoAction
    {
        /// <summary>
        /// Called on redo and undo; the closures capture the objects and values from the time they
        /// were recorded.
        /// </summary>
        private readonly System.Action _redo;
        private readonly System.Action _undo;

        public PageDesignAction(System.Action redo, System.Action undo)
        {
            _redo = redo;
            _undo = undo;
        }

        public override void undo() => _undo();
        public override void redo() => _redo();
    }

    /// <summary>
    /// Hiding or showing parts; undo does the other.
    /// </summary>
    private class HideBricksAction : UndoAction
    {
        private readonly List<LDrawPart> _parts;
        private readonly bool _hide;

        public HideBricksAction(List<LDrawPart> parts, bool hide)
        {
            // An own copy of the list, so later changes to the caller's list do not alter what
            // undo touches.
            _parts = new List<LDrawPart>(parts);
            _hide = hide;
        }

        /// <summary>
        /// Undo applies the opposite of what was done; redo repeats it.
        /// </summary>
        public override void undo() => Apply(!_hide);
        public override void redo() => Apply(_hide);

        private void Apply(bool hide)
        {
            setEditingPart();
            // Calls BelleMex directly rather than the wrapper, whose hideBricks and showBricks
            // would record another action.
            if (hide)
                BelleMex.Instance.hideBricks(_parts);
            else
                BelleMex.Instance.showBricks(_parts);
        }
    }
}
