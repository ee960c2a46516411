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
    private readonly BelleMex _belleMex;
    private readonly ILoadedFileService _loadedFileService;
    private readonly AssemblyManager _assemblyManager;

    public static BelleMexWrapper Instance { get; private set; }

    public BelleMexWrapper(BelleMex belleMex, ILoadedFileService loadedFileService, AssemblyManager assemblyManager)
    {
        _belleMex = belleMex;
        _loadedFileService = loadedFileService;
        _assemblyManager = assemblyManager;
        Instance = this;
    }

    private static CollaborationManager Collaboration =>
        CollaborationManager.current != null && CollaborationManager.current.isConnected ? CollaborationManager.current : null;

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
        _belleMex.addBrick(part);
        if (useUndo)
            Record(new AddBricksAction(part));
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
        if (isExecuteReconciliation)
            Record(new AddBricksAction(partList));
        if (isSendToCollaborators)
            Collaboration?.addBricks(partList);
    }

    public void insertBrick(LDrawStep step, LDrawPart part, int index, bool isExecuteReconciliation = true, bool isSendToCollaborators = true)
    {
        _belleMex.insertBrick(step, part, index);
        if (isExecuteReconciliation)
            Record(new AddBricksAction(part));
        if (isSendToCollaborators)
            Collaboration?.insertBrick(part);
    }

    public LDrawStep removeBrick(LDrawPart part, bool isExecuteReconciliation = true, bool isDestroyPartGameObject = true, bool isSendToCollaborators = true)
    {
        var action = isExecuteReconciliation ? new RemoveBricksAction(part) : null;
        var step = _belleMex.removeBrick(_loadedFileService.LoadedFile, part, isDestroyPartGameObject);
        if (action != null)
            Record(action);
        if (isSendToCollaborators)
            Collaboration?.deleteBricks(new List<LDrawPart> { part }, action);
        return step;
    }

    /// <summary>
    /// True when any part was removed.
    /// </summary>
    public bool removeBricks(List<LDrawPart> partList, bool isExecuteReconciliation = true, bool isDestroyPartGameObject = true, bool isSendToCollaborators = true)
    {
        var parts = partList.Where(p => p.ParentStep != null).ToList();
        if (parts.Count == 0)
            return false;
        var action = isExecuteReconciliation ? new RemoveBricksAction(parts) : null;
        _belleMex.removeBricks(_loadedFileService.LoadedFile, parts, isDestroyPartGameObject);
        if (action != null)
            Record(action);
        if (isSendToCollaborators)
            Collaboration?.deleteBricks(parts, action);
        return true;
    }

    public void translateSelectingBricks(LDrawPart pointingPart, Vector3 newPos, bool isNeedToSave = true)
    {
        _belleMex.translateSelectingBricks(pointingPart, newPos);
        if (isNeedToSave)
            RecordSelectionTransform();
    }

    public void translateSelectingBricks(LDrawPart pointingPart, Matrix4x4 newTransform, bool isNeedToSave = true)
    {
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
        var from = parts.Select(p => selection.InitialTransformMap.TryGetValue(p, out var m) ? m : p.TransformMatrix).ToList();
        var to = parts.Select(p => p.TransformMatrix).ToList();
        if (from.SequenceEqual(to))
            return;
        Record(new TransformBricksAction(parts, from, to));
        selection.updateInitialTransform();
        Collaboration?.updateBricksTransform(parts);
    }

    public void translateBricks(List<LDrawPart> partList, List<Matrix4x4> transformList, bool useUndo = true)
    {
        var from = partList.Select(p => p.TransformMatrix).ToList();
        for (int i = 0; i < partList.Count; i++)
            partList[i].TransformMatrix = transformList[i];
        foreach (var model in partList.Where(p => p.ParentStep != null).Select(p => p.ParentStep.ParentModel).Distinct())
            if (model != null && model.IsSavedAsSubModel)
                model.notifyModified();
        if (useUndo)
            Record(new TransformBricksAction(partList, from, transformList));
        Collaboration?.updateBricksTransform(partList);
    }

    public void rotateBricks(List<LDrawPart> partList, Vector3 axis, float degree, Vector3 center, bool useUndo = true)
    {
        var action = new TransformBricksAction(partList);
        _belleMex.rotateBricks(partList, axis, degree, center);
        action.UpdateToTransform(partList);
        if (useUndo)
            Record(action);
        SelectionManager.Instance?.updateInitialTransform();
        Collaboration?.updateBricksTransform(partList);
    }

    public void AlignSelectingBricks(BelleMex.AlignDirectionT direction, bool useUndo = true)
    {
        var parts = SelectionManager.Instance.SelectingList.ToList();
        var action = new TransformBricksAction(parts);
        _belleMex.alignSelectingBricks(direction);
        action.UpdateToTransform(parts);
        if (useUndo)
            Record(action);
        SelectionManager.Instance.updateInitialTransform();
        Collaboration?.updateBricksTransform(parts);
    }

    public void snapInSelectedBricks()
    {
        var parts = SelectionManager.Instance.SelectingList.ToList();
        var action = new TransformBricksAction(parts);
        _belleMex.snapInSelectedBricks();
        action.UpdateToTransform(parts);
        Record(action);
        Collaboration?.updateBricksTransform(parts);
    }

    /// <summary>
    /// Turns every part of the active model about the model's center.
    /// </summary>
    public void RotateModelOrientation(Vector3 direction, bool useUndo = true)
    {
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
        int fromColorCode = part.ColorCode;
        _belleMex.changeBrickColor(part, colorCode);
        if (useUndo)
            Record(new ChangeColorBricksAction(part, fromColorCode, colorCode));
        Collaboration?.changeBricksColor(new List<LDrawPart> { part }, colorCode);
    }

    public void changeBricksColor(List<LDrawPart> partList, int colorCode, bool useUndo = true)
    {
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
        for (int i = 0; i < partList.Count; i++)
        {
            _belleMex.changeBrickColor(partList[i], colorCodes[i]);
            Collaboration?.changeBricksColor(new List<LDrawPart> { partList[i] }, colorCodes[i]);
        }
        if (useUndo)
            Record(new ChangeColorBricksAction(partList, fromColorCodes, colorCodes));
    }

    /// <summary>
    /// True when any part was hidden.
    /// </summary>
    public bool hideBricks(List<LDrawPart> partList, bool useUndo = true)
    {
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
        var shown = _belleMex.showAllBricks();
        if (useUndo && shown != null && shown.Count > 0)
            Record(new HideBricksAction(shown, false));
        return shown;
    }

    public bool showAllBricksInSubModel(LDrawModel model)
    {
        return _belleMex.showAllBricksInSubModel(model);
    }

    /// <summary>
    /// Hides every other part of the active model.
    /// </summary>
    public void showOnlySelectedBricks(List<LDrawPart> partList, bool useUndo = true)
    {
        var selected = new HashSet<LDrawPart>(partList);
        var others = _loadedFileService.LoadedFile.ActiveModel.SubLDrawPartsList.Where(p => !selected.Contains(p)).ToList();
        showBricks(partList, useUndo);
        hideBricks(others, useUndo);
    }

    #endregion

    #region Steps

    public LDrawStep addEmptyStep(bool useUndo = true)
    {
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
        _belleMex.insertStep(targetFile, model, index, step);
        if (useUndo)
            Record(new AddStepAction(step));
        if (isSendToCollaborators)
            Collaboration?.insertStep(step);
    }

    public void removeStep(LDrawStep step, bool useUndo = true)
    {
        var action = useUndo ? new RemoveStepAction(step) : null;
        _belleMex.removeStep(step);
        if (action != null)
            Record(action);
        Collaboration?.deleteSteps(new List<LDrawStep> { step });
    }

    public void removeSteps(ICollection<LDrawStep> stepList, bool isExecuteReconciliation = true)
    {
        var steps = stepList.ToList();
        var action = isExecuteReconciliation ? new RemoveStepsAction(steps) : null;
        _belleMex.removeSteps(steps);
        if (action != null)
            Record(action);
        Collaboration?.deleteSteps(steps);
    }

    public void mergeSteps(List<LDrawStep> stepList)
    {
        var parts = stepList.SelectMany(s => s.SubParts).ToList();
        var action = new UpdateStepInfoAction(stepList[0], parts);
        _belleMex.mergeSteps(stepList);
        Record(action);
        Collaboration?.mergeSteps(stepList);
    }

    public void flipSteps(List<LDrawStep> stepList)
    {
        _belleMex.flipSteps(stepList);
    }

    public void updateStepInfo(LDrawStep step, List<LDrawPart> partList, bool useUndo = true)
    {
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
        if (partList == null || partList.Count == 0)
            return;
        var newPart = _belleMex.CreateSubmodel(partList, out var emptySteps);
        if (newPart == null)
            return;
        Record(new AddBricksAction(newPart));
        Collaboration?.createSubModel(newPart, partList);
        if (emptySteps != null && emptySteps.Count > 0)
            _belleMex.removeSteps(emptySteps);
    }

    public void renameModel(LDrawModel model, string newName, bool useUndo = true)
    {
        var action = useUndo ? new RenameModelAction(model, newName) : null;
        string oldName = model.FileName;
        _belleMex.renameModel(model, newName);
        if (action != null)
            Record(action);
        if (oldName != newName)
            Collaboration?.renameSubModel(model, newName);
    }

    public void linkAPartToSubModel(LDrawPart part, LDrawModel newSubModel, bool useUndo = true)
    {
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
        var parts = SelectionManager.Instance.SelectingList.Where(p => p.Model != null && p.Model.IsUserLevelSubModel).ToList();
        var oldModels = parts.Select(p => p.Model).ToList();
        _belleMex.linkSubModels(_loadedFileService.LoadedFile, parts);
        var newModels = parts.Select(p => p.Model).ToList();
        if (useUndo)
            Record(new UnlinkSubmodelsAction(parts, oldModels, newModels));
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
        var newModel = _belleMex.unlinkFromSubModel(_loadedFileService.LoadedFile, part);
        if (useUndo)
            Record(new UnlinkSubmodelAction(part, oldModel, newModel));
        Collaboration?.unlinkSubModel(part, oldModel, newModel);
        return newModel;
    }

    public List<LDrawStep> partsOutSubmodel(LDrawPart part, bool preserveSteps = true, bool recursivePartsout = false, bool useUndo = true)
    {
        var action = useUndo ? new PartsOutSubModelAction(part, preserveSteps) : null;
        var steps = _belleMex.partsOutSubmodel(part, preserveSteps, true, recursivePartsout);
        if (action != null)
            Record(action);
        Collaboration?.partsOutSubModel(part, steps, preserveSteps, recursivePartsout, action);
        return steps;
    }

    public void partsOutSubmodels(List<LDrawPart> partList, bool preserveSteps = true, bool recursivePartsout = false, bool useUndo = true)
    {
        var parts = partList.Where(p => p.Model != null && p.Model.IsSavedAsSubModel).ToList();
        var action = useUndo ? new PartsOutSubModelsAction(parts, preserveSteps) : null;
        foreach (var part in parts)
        {
            var steps = _belleMex.partsOutSubmodel(part, preserveSteps, false, recursivePartsout);
            Collaboration?.partsOutSubModel(part, steps, preserveSteps, recursivePartsout, action);
        }
        SelectionManager.Instance.clearSelection();
        if (action != null)
            Record(action);
    }

    public void editSubmodel(List<LDrawPart> partPath)
    {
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
        FlexibleBrickManager.Instance.ActivateFlexibleBrick(part);
        if (isSendToCollaborators)
            Collaboration?.EditFlexibleElement(part);
    }

    /// <summary>
    /// The first edit gives the part a copy of the assembly of its own.
    /// </summary>
    public void EditAssemblyBrick(LDrawPart part, bool isSendToCollaborators = true)
    {
        bool isFirstEdit = !part.Model.IsModifiedAssemblyBrick;
        if (isFirstEdit)
            _assemblyManager.generateNewAssemblyLDrawPart(part);
        _assemblyManager.EditingPart = part;
        if (isSendToCollaborators)
            Collaboration?.editAssembly(part, isFirstEdit);
    }

    #endregion

    /// <summary>
    /// Hiding or showing parts; undo does the other.
    /// </summary>
    private class HideBricksAction : UndoAction
    {
        private readonly List<LDrawPart> _parts;
        private readonly bool _hide;

        public HideBricksAction(List<LDrawPart> parts, bool hide)
        {
            _parts = new List<LDrawPart>(parts);
            _hide = hide;
        }

        public override void undo() => Apply(!_hide);
        public override void redo() => Apply(_hide);

        private void Apply(bool hide)
        {
            setEditingPart();
            if (hide)
                BelleMex.Instance.hideBricks(_parts);
            else
                BelleMex.Instance.showBricks(_parts);
        }
    }
}
