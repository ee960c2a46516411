/*
 * Holds one clipboard that works in two modes, chosen by whether GameWorld.Current is set at call
 * time. With no game world it stores clones of the selected page-design item and pastes fresh
 * clones with a small cascading offset. With a game world it stores copies of the selected
 * LDrawParts, their centre and their source file. Paste places bricks at the hovered point or in
 * place, copies submodel definitions when the loaded file has changed, adds the bricks to a chosen
 * step and reselects them. Cut is a silent Copy followed by a delete; mirroredPaste works from the
 * live selection instead of the clipboard.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NUnit.Framework;
using Script;
using Script.Services;
using UnityEngine;

public class CopyNPasteManager
{
    public delegate void VoidDelegate();

    private static CopyNPasteManager _instance;
    private static readonly object syncRoot = new object();
    private readonly ILoadedFileService _loadFileService;
    /// <summary>
    /// Page-design clipboard, filled only while no game world is current.
    /// </summary>
    private List<Ins_IContentItemData> contentItemDataList;
    public VoidDelegate onChanged;
    public VoidDelegate onPasted;
    public VoidDelegate onPreparePasted;
    /// <summary>
    /// Loaded file at the time of the last brick copy. Paste compares it with the current one to
    /// decide whether submodel definitions must be copied as well.
    /// </summary>
    private LDrawFile originalFile;

    /// <summary>
    /// Cascade offsets for page-design pastes; each Copy resets them to zero.
    /// </summary>
    private float pasteOffsetX;
    private float pasteOffsetY;
    /// <summary>
    /// Brick clipboard holding LDrawPart copies whose transforms are in the space outside any
    /// edited submodel.
    /// </summary>
    private List<LDrawPrimitive> primitiveList;

    /// <summary>
    /// Mean position of the copied bricks; Paste() uses it to turn the hovered point into an
    /// offset.
    /// </summary>
    public Vector3 CenterPos { get; private set; } = Vector3.zero;

    /// <summary>
    /// The constructor is private, so instances come only from Instance. NUnit's Assert.IsTrue
    /// throws if the loaded-file service is missing.
    /// </summary>
    private CopyNPasteManager()
    {
        primitiveList = new List<LDrawPrimitive>();
        contentItemDataList = new List<Ins_IContentItemData>();
        _loadFileService = LoadedFileService.Instance;
        Assert.IsTrue(_loadFileService != null);
    }


    /// <summary>
    /// Looks at the clipboard of the current mode, so a brick copy reads as empty while no game
    /// world is current, and vice versa.
    /// </summary>
    public bool IsEmpty
    {
        get
        {
            if (GameWorld.Current != null)
                return primitiveList.Count == 0;
            return contentItemDataList.Count == 0;
        }
    }

    /// <summary>
    /// Created lazily on first access; the lock keeps two threads from each creating an instance.
    /// </summary>
    public static CopyNPasteManager Instance
    {
        get
        {
            lock (syncRoot)
            {
                if (_instance == null)
                    _instance = new CopyNPasteManager();
            }

            return _instance;
        }
    }


    /// <summary>
    /// Rebuilds the clipboard for the current mode. Unless ignoreEvent is set, it raises onChanged
    /// when something was copied.
    /// </summary>
    public void Copy(bool ignoreEvent = false)
    {
        // Resetting here makes the first paste after a copy start again one offset step away.
        pasteOffsetX = pasteOffsetY = 0;
        var copied = false;
        if (GameWorld.Current == null)
        {
            // Only the five selection types below are copied; any other type leaves the clipboard
            // empty and copied false.
            contentItemDataList.Clear();
            if (Ins_PageDesign_PageView.Current != null)
                switch (Ins_PageDesign_PageView.Current.SelectingComponentType)
                {
                    case Ins_PageDesign_PageView.SelectingComponentT.Text:
                        contentItemDataList.Add(Ins_PageDesign_PageView.Current.SelectingTextItemMeta.ItemData.Clone());
                        copied = true;
                        break;
                    case Ins_PageDesign_PageView.SelectingComponentT.Image:
                        contentItemDataList.Add(Ins_PageDesign_PageView.Current.SelectingImageItemMeta.ItemData.Clone());
                        copied = true;
                        break;
                    case Ins_PageDesign_PageView.SelectingComponentT.Arrow:
                        contentItemDataList.Add(Ins_PageDesign_PageView.Current.SelectingArrowItemMeta.ItemData.Clone());
                        copied = true;
                        break;
                    case Ins_PageDesign_PageView.SelectingComponentT.SizeGuide:
                        contentItemDataList.Add(Ins_PageDesign_PageView.Current.SelectingSizeGuideItemMeta.ItemData
                            .Clone());
                        copied = true;
                        break;
                    case Ins_PageDesign_PageView.SelectingComponentT.ColorGuide:
                        contentItemDataList.Add(Ins_PageDesign_PageView.Current.SelectingColorGuideItemMeta.ItemData
                            .Clone());
                        copied = true;
                        break;
                }
        }
        else
        {
            // Frees the generated meshes of the previous copies before the list is cleared.
            DisposeCachedPrimitives();

            var posXSum = 0f;
            var posYSum = 0f;
            var posZSum = 0f;
            // Remembered so that a paste into another file knows to copy submodel definitions.
            originalFile = _loadFileService.LoadedFile;
            foreach (var brick in SelectionManager.Instance.SortedSelectingList)
            {
                var newBrick = new LDrawPart(brick, brick.Model.IsFlexedFlexibleBrick, null, false);

                // Bricks inside an edited submodel are moved into outer space by the parent's
                // combined matrix. Paste later applies the inverse for the context it pastes into.
                if (SubModelEditingManager.Instance.IsEditingSubmodelOrAssembly)
                    newBrick.TransformMatrix = SubModelEditingManager.Instance.ParentCombinedTransformMatrix *
                                               newBrick.TransformMatrix;
                // LDraw colour 16 means "inherit from the parent". While an assembly is edited, it
                // is replaced with that part's colour so the copy no longer depends on its parent.
                if (AssemblyManager.Instance.EditingPart != null && newBrick.ColorCode == 16)
                    newBrick.ColorCode = AssemblyManager.Instance.EditingPart.ColorCode;
                copied = true;

                posXSum += newBrick.Position.x;
                posYSum += newBrick.Position.y;
                posZSum += newBrick.Position.z;
                primitiveList.Add(newBrick);
            }

            // Plain average of the positions. With an empty selection the count is zero, so each
            // component is 0/0, which is NaN.
            CenterPos = new Vector3(posXSum / primitiveList.Count, posYSum / primitiveList.Count,
                posZSum / primitiveList.Count);
        }

        if (!ignoreEvent & copied)
            onChanged?.Invoke();
    }

    /// <summary>
    /// Every entry is cast to LDrawPart, which holds because Copy only adds LDrawParts.
    /// </summary>
    private void DisposeCachedPrimitives()
    {
        foreach (var primitive in primitiveList) ((LDrawPart) primitive).Model.DisposeGeneratedMesh();

        primitiveList.Clear();
    }

    /// <summary>
    /// Copies without firing onChanged and removes the originals. It then fires onChanged once, if
    /// anything was selected.
    /// </summary>
    public void Cut()
    {
        var changed = false;
        if (GameWorld.Current == null)
        {
            if (Ins_PageDesign_PageView.Current != null)
            changed = Ins_PageDesign_PageView.Current.SelectingComponentType ==
                      Ins_PageDesign_PageView.SelectingComponentT.Text ||
                      Ins_PageDesign_PageView.Current.SelectingComponentType ==
                      Ins_PageDesign_PageView.SelectingComponentT.Image ||
                      Ins_PageDesign_PageView.Current.SelectingComponentType ==
                      Ins_PageDesign_PageView.SelectingComponentT.Arrow ||
                      Ins_PageDesign_PageView.Current.SelectingComponentType ==
                      Ins_PageDesign_PageView.SelectingComponentT.SizeGuide ||
                      Ins_PageDesign_PageView.Current.SelectingComponentType ==
                      Ins_PageDesign_PageView.SelectingComponentT.ColorGuide;
            // Copy must run before the delete, while the item is still selected.
            Copy(true);

            if (changed && Ins_MenuHandler.Current != null)
                Ins_MenuHandler.Current.HandleDelete(null);
        }
        else
        {
            changed = SelectionManager.Instance.SelectingCount != 0;
            Copy(true);
            // Removes the same selection that Copy just read.
            BelleMexWrapper.Instance.removeBricks(SelectionManager.Instance.SelectingList);
        }

        if (changed && onChanged != null) onChanged.Invoke();
    }

    /// <summary>
    /// Pastes the clipboard of the current mode. In page mode the return value is false whether or
    /// not items were added; brick mode returns the result of the overload below.
    /// </summary>
    public bool Paste(bool checkSelfReferenceV = true)
    {
        if (GameWorld.Current == null)
        {
            if (contentItemDataList.Count == 0)
                return false;

            if (Ins_PageDesign_PageView.Current != null)
            {
                // Each paste moves the copies 0.01 right and 0.01 down. When Y passes 0.1, X drops
                // to its lead over Y plus one step and Y restarts. With X = Y ≈ 0.11 this gives X
                // = 0.01, Y = 0, and the next wrap gives X = 0.02. Each diagonal run therefore
                // starts one step further right, until that start passes 0.1 and returns to 0.
                pasteOffsetX += 0.01f;
                pasteOffsetY += 0.01f;

                if (pasteOffsetY > 0.1f)
                {
                    pasteOffsetX = pasteOffsetX - pasteOffsetY + 0.01f;
                    pasteOffsetY = 0;

                    if (pasteOffsetX > 0.1f)
                        pasteOffsetX = 0;
                }

                foreach (var contentData in contentItemDataList)
                    if (contentData is Ins_TextItemData)
                    {
                        // Each paste adds a fresh clone, so the stored item stays unchanged for
                        // later pastes.
                        var textItemData = (contentData as Ins_TextItemData)?.Clone();
                        textItemData.ContentRect = new Rect(textItemData.ContentRect.x + pasteOffsetX,
                            textItemData.ContentRect.y - pasteOffsetY, textItemData.ContentRect.width,
                            textItemData.ContentRect.height);

                        Ins_PageDesign_PageView.Current.AddTextToSelectingSlot(textItemData);
                    }
                    else if (contentData is Ins_ImageItemData)
                    {
                        var imageItemData = (contentData as Ins_ImageItemData)?.Clone();
                        imageItemData.ContentRect = new Rect(imageItemData.ContentRect.x + pasteOffsetX,
                            imageItemData.ContentRect.y - pasteOffsetY, imageItemData.ContentRect.width,
                            imageItemData.ContentRect.height);

                        Ins_PageDesign_PageView.Current.AddImageToSelectingSlot(imageItemData, true);
                    }
                    else if (contentData is Ins_ArrowItemData)
                    {
                        var arrowData = (contentData as Ins_ArrowItemData)?.Clone();
                        // Arrows ignore the cascade counter and always move by a fixed (20, -20).
                        arrowData.ShiftPoints(new Vector2(20, -20));

                        Ins_PageDesign_PageView.Current.AddArrowToSelectingSlot(arrowData);
                    }
                    else if (contentData is Ins_SizeGuideItemData)
                    {
                        var sizeGuideData = (contentData as Ins_SizeGuideItemData)?.Clone();
                        sizeGuideData.ContentRect = new Rect(sizeGuideData.ContentRect.x + pasteOffsetX,
                            sizeGuideData.ContentRect.y - pasteOffsetY,
                            sizeGuideData.ContentRect.width, sizeGuideData.ContentRect.height);

                        Ins_PageDesign_PageView.Current.AddSizeGuideToSelectingPage(sizeGuideData);
                    }
                    else if (contentData is Ins_ColorGuideItemData)
                    {
                        var colorGuideData = (contentData as Ins_ColorGuideItemData)?.Clone();
                        colorGuideData.ContentRect = new Rect(colorGuideData.ContentRect.x + pasteOffsetX,
                            colorGuideData.ContentRect.y - pasteOffsetY,
                            colorGuideData.ContentRect.width, colorGuideData.ContentRect.height);

                        Ins_PageDesign_PageView.Current.AddColorGuideToSelectingPage(colorGuideData);
                    }
            }

            return false;
        }

        var pointingPosInSlot = true;
        var pasteOffsetInWorld = Vector3.zero;

        var currentViewport = ViewportsManager.Instance.CurrentViewport;
        // With no viewport the bricks go back in place, lowered by the coarse Y offset in the
        // overload.
        if (currentViewport == null) return Paste(pasteOffsetInWorld, checkSelfReferenceV, true);

        var viewportBrickControl = currentViewport.ViewportBrickControl;
        if (viewportBrickControl != null && viewportBrickControl.IsHover)
        {
            // Moves the copy's centre to the hovered hit point, then zeroes the axis the camera
            // looks along so the bricks keep their depth in that view. For example, in a front
            // view only x and y follow the cursor.
            pasteOffsetInWorld = viewportBrickControl.LastHittedPos - CenterPos;

            switch (ViewportsManager.Instance.CurrentViewportCameraOrientation)
            {
                case CameraOrientationT.Front:
                case CameraOrientationT.Back:
                    pasteOffsetInWorld.z = 0;
                    break;

                case CameraOrientationT.Left:
                case CameraOrientationT.Right:
                    pasteOffsetInWorld.x = 0;
                    break;

                case CameraOrientationT.Top:
                case CameraOrientationT.Bottom:
                    pasteOffsetInWorld.y = 0;
                    break;
            }

            // A hovered paste skips the coarse Y offset.
            pointingPosInSlot = false;
        }

        return Paste(pasteOffsetInWorld, checkSelfReferenceV, pointingPosInSlot);
    }

    /// <summary>
    /// Checks for self-reference, builds new parts from the clipboard, adds them to a step and
    /// selects them. onPreparePasted fires before the check, so a rejected paste raises it too.
    /// </summary>
    public bool Paste(Vector3 posOffset, bool checkSelfReferenceV = true, bool pasteWithYOffset = true)
    {
        onPreparePasted?.Invoke();
        if (checkSelfReferenceV && !BelleMex.Instance.isPossibleToPaste(primitiveList))
        {
            OkayWindow.Instantiate("Self referencing violation error. Don't copy a submodel to its submodel.", "Paste", false, null, 0);
            return false;
        }

        // Taken before clearSelection, because the fallback in GetStepToPasteInto reads the
        // selected parts' steps.
        var pasteStep = GetStepToPasteInto();
        SelectionManager.Instance.clearSelection();

        var newBrickList = new List<LDrawPart>();
        // One coarse grid unit, subtracted from positions below. The cross-file branch subtracts
        // it regardless of pasteWithYOffset.
        var yOffset = pasteWithYOffset ? Vector3.up * Extenstions.UnitValueY(GridType.Coarse) : Vector3.zero;


        // In the same file the submodels already exist, so parts are copied directly and flexible
        // bricks are regenerated.
        if (originalFile == _loadFileService.LoadedFile)
        {
            foreach (var primitive in primitiveList)
                if (primitive is LDrawPart brick)
                {
                    var newBrick = new LDrawPart(brick, false, null, true);
                    if (newBrick.Model.IsFlexedFlexibleBrick)
                        newBrick = FlexibleBrickManager.Instance.generateNewFlexibleLDrawPart(newBrick);

                    newBrick.Position = newBrick.Position - yOffset + posOffset;
                    // The inverse of the current editing context's matrix undoes what Copy
                    // applied. A copy taken in one submodel and pasted in another therefore keeps
                    // its outer placement.
                    newBrick.TransformMatrix = SubModelEditingManager.Instance.ParentCombinedTransformMatrix.inverse *
                                               newBrick.TransformMatrix;
                    newBrickList.Add(newBrick);
                }
        }
        else
        {
            // Maps each copied submodel's lowercase old file name to its new name, when the two
            // differ.
            var subPartNamesToChange = new Dictionary<string, string>();

            // Breadth-first walk over every submodel reachable from the copied parts. The set
            // keeps each model from being queued twice, and custom models met on the way are
            // registered with the loaded file.
            var copiedModels = new HashSet<LDrawModel>();
            var q = new Queue<LDrawModel>();
            foreach (var primitive in primitiveList)
                if (primitive is LDrawPart brick)
                {
                    if (brick.Model.IsSavedAsSubModel)
                        if (copiedModels.Add(brick.Model))
                            q.Enqueue(brick.Model);

                    if (brick.Model.IsCustomModelInIO)
                        _loadFileService.LoadedFile.AddCustomModel(brick.Model);
                }

            while (q.Count != 0)
            {
                var m = q.Dequeue();
                foreach (var b in m.SubLDrawPartsList)
                    if (b.Model.IsSavedAsSubModel)
                        if (copiedModels.Add(b.Model))
                            q.Enqueue(b.Model);
                        else
                            continue;
                    else if (b.Model.IsCustomModelInIO)
                        _loadFileService.LoadedFile.AddCustomModel(b.Model);
            }

            foreach (var model in copiedModels)
            {
                // Models for generated meshes or strings get no new definition.
                if (model.IsModelForGeneratedMesh || model.IsModelForGeneratedString) continue;

                LDrawModel newModel = null;
                // Models with an original file name are regenerated as flexible models; all others
                // are copied into the loaded file.
                if (!string.IsNullOrEmpty(model.OriginalFilename))
                    newModel = FlexibleBrickManager.Instance.generateNewFlexibleLDrawModel(model);
                else
                    newModel = new LDrawModel(_loadFileService.LoadedFile, model, false, true);

                if (newModel.FileName.ToLower() != model.FileName.ToLower())
                    subPartNamesToChange.Add(model.FileName.ToLower(), newModel.FileName);
                ModelLibrary.Instance.addSubModel(newModel, false);
            }

            foreach (var primitive in primitiveList)
                if (primitive is LDrawPart b)
                {
                    // Renames a part that points at a copied submodel, looking the name up in
                    // lowercase.
                    var newBrick = new LDrawPart(b, false, null, true);
                    var m = newBrick.Model;
                    if (m != null && m.IsSavedAsSubModel)
                        if (subPartNamesToChange.ContainsKey(newBrick.PartName.ToLower()))
                            newBrick.PartName = subPartNamesToChange[newBrick.PartName.ToLower()];

                    if (newBrick.Model.IsSavedAsSubModel)
                    {
                        // Model is cleared and read back after the rename. The model obtained that
                        // way seeds a second walk, which renames every nested submodel reference
                        // the same way.
                        newBrick.Model = null;
                        q.Clear();
                        q.Enqueue(newBrick.Model);
                        while (q.Count != 0)
                        {
                            m = q.Dequeue();

                            foreach (var subBrick in m.SubLDrawPartsList)
                                if (subBrick.Model.IsSavedAsSubModel)
                                {
                                    if (!subPartNamesToChange.TryGetValue(subBrick.PartName.ToLower(),
                                        out var newModelName))
                                        newModelName = subBrick.PartName;
                                    subBrick.PartName = newModelName;

                                    subBrick.Model = null;
                                    // IsValidAssignPart marks the models this walk has already
                                    // visited, so it queues each nested model at most once.
                                    if (!subBrick.Model.IsValidAssignPart)
                                    {
                                        subBrick.Model.IsValidAssignPart = true;
                                        q.Enqueue(subBrick.Model);
                                    }
                                }
                        }
                    }

                    newBrick.Position = newBrick.Position - Vector3.up * Extenstions.UnitValueY(GridType.Coarse) + posOffset;
                    newBrick.TransformMatrix = SubModelEditingManager.Instance.ParentCombinedTransformMatrix.inverse *
                                               newBrick.TransformMatrix;

                    newBrickList.Add(newBrick);
                }
        }

        // Without a chosen step, the wrapper's default placement is used.
        if (pasteStep != null)
            BelleMexWrapper.Instance.addBricks(pasteStep, newBrickList);
        else
            BelleMexWrapper.Instance.addBricks(newBrickList);

        SelectionManager.Instance.addToSelection(newBrickList, false);
        MenuHandler.HandleAddSelectedBricksToRecent();

        // Without a current viewport the cursor is treated as not hovering, as in Paste().
        if (ViewportsManager.Instance.CurrentViewport == null ||
            !ViewportsManager.Instance.CurrentViewport.ViewportBrickControl.IsHover)
            SelectionManager.Instance.PointingPosInWorld = SelectionManager.Instance.CenterOfSelectingList;

        onPasted?.Invoke();

        return true;
    }

    /// <summary>
    /// Picks the highest-index step of the edited model. It looks first among the steps selected in
    /// the step list, then among the steps of the selected parts; for example, selected steps 2 and
    /// 5 give 5. Returns null when neither yields a step.
    /// </summary>
    private static LDrawStep GetStepToPasteInto()
    {
        var editingModel = BelleMex.Instance.CurrentStep.ParentModel;
        LDrawStep pastStep = null;

        var selectedStepItemSet = StepList.current;
        if (selectedStepItemSet != null)
            foreach (var step in selectedStepItemSet.SelectedStepItemSet)
                if (step.ParentModel == editingModel)
                    if (pastStep == null || step.Index > pastStep.Index)
                        pastStep = step;

        if (pastStep != null)
            return pastStep;


        foreach (var selectingPart in SelectionManager.Instance.SelectingList)
        {
            var selectedStep = selectingPart.ParentStep;
            if (selectedStep.ParentModel == editingModel)
                if (pastStep == null || selectedStep.Index > pastStep.Index)
                    pastStep = selectedStep;
        }

        return pastStep;
    }

    /// <summary>
    /// Adds mirrored copies of the current selection beside it and selects them. The side is set by
    /// the axis KeyboardShortCutManager relates to the up arrow in the current view; the clipboard
    /// is not used.
    /// </summary>
    public void mirroredPaste()
    {
        var relativeAxis = KeyboardShortCutManager.getRelativeAxisForRotation(KeyCode.UpArrow);

        if (SelectionManager.Instance.SelectingCount == 0) return;

        if (Application.platform == RuntimePlatform.OSXEditor)
            MirroringInfoManager.Instacne.loadMirroredPartInfoFromLocal(null);
        // Snapshot taken before clearSelection empties the live list.
        var tempList = new List<LDrawPart>(SelectionManager.Instance.SelectingList);
        var newBrickList = new List<LDrawPart>();
        var originalBounds = SelectionManager.Instance.getBoundsOfSelectingBricks();

        SelectionManager.Instance.clearSelection();
        for (var i = 0; i < tempList.Count; i++)
        {
            // Each part is mirrored about the right edge of the original bounds. For any axis not
            // handled below, that copy is used as it is.
            var mirroredPart = MirroringInfoManager.Instacne.GetMirroredPart(tempList[i], originalBounds.max.x,
                Matrix4x4.identity, Matrix4x4.identity);

            if (relativeAxis.x == -1)
            {
                var newPos = mirroredPart.Position;
                // Moves the copy from the right side to the left: with bounds x 0..4, a copy
                // spanning 4..8 moves to -4..0.
                mirroredPart.Position = new Vector3(newPos.x - originalBounds.size.x * 2f, newPos.y, newPos.z);
            }
            else if (relativeAxis.z == 1)
            {
                var newPos = mirroredPart.Position;
                // Turns the copy 180° about the vertical line through (max.x, min.z), then pushes
                // it 2 × size.z forward. With bounds x 0..4 and z 0..2, a point at (6, 1) becomes
                // (2, 1) relative, (-2, -1) after the turn, and finally (2, 3), beyond max.z.
                newPos = Quaternion.Euler(0, 180, 0) * new Vector3(newPos.x - originalBounds.max.x, newPos.y,
                    newPos.z - originalBounds.min.z);
                var newRot = Quaternion.Euler(0, 180, 0) * mirroredPart.Rotation;

                mirroredPart.TransformMatrix = Matrix4x4.TRS(new Vector3(newPos.x + originalBounds.max.x, newPos.y,
                    newPos.z + originalBounds.min.z + originalBounds.size.z * 2f), newRot, Vector3.one);
            }
            else if (relativeAxis.z == -1)
            {
                var newPos = mirroredPart.Position;
                // The same turn without the push, so the point (6, 1) ends at (2, -1), in front of
                // min.z.
                newPos = Quaternion.Euler(0, 180, 0) * new Vector3(newPos.x - originalBounds.max.x, newPos.y,
                    newPos.z - originalBounds.min.z);
                var newRot = Quaternion.Euler(0, 180, 0) * mirroredPart.Rotation;

                mirroredPart.TransformMatrix = Matrix4x4.TRS(
                    new Vector3(newPos.x + originalBounds.max.x, newPos.y, newPos.z + originalBounds.min.z), newRot,
                    Vector3.one);
            }


            newBrickList.Add(mirroredPart);
        }

        // Added with the default placement, unlike Paste, which chooses a step.
        BelleMexWrapper.Instance.addBricks(newBrickList);
        SelectionManager.Instance.addToSelection(newBrickList, false);

        if (onPasted != null) onPasted();
    }
}
