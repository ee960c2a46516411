using System;
using System.Collections.Generic;
using Script.Services;
using Script.UI_Script.RightPanel.StepList;
using UnityEngine;
using Zenject;

/// <summary>
/// The step list of the right panel: which step new parts go to, and which steps the user selected,
/// in the model being edited. It holds a row for each step of that model, followed by a row for
/// each of the step's parts that the filter and the search list, then a row for each of the open
/// file's reference images; shown by step, the parts of later steps than the current one are put
/// away.
/// </summary>
public class StepList : MonoBehaviour
{
    [SerializeField] private StepList_PartItem partItemPrefab;

    private readonly List<LDrawStep> selectedStepItemSet = new List<LDrawStep>();
    private LDrawStep currentStep;
    // What the rows show: the model, then each step followed by its parts, then the reference images.
    private readonly List<object> shownRows = new List<object>();
    private (bool, LDrawStep) shownByStep;
    private readonly List<StepList_ReferenceImageItemMeta> referenceImageMetas = new List<StepList_ReferenceImageItemMeta>();
    private IReferenceImageService referenceImageService;
    private StepList_ReferenceImageItem_Factory referenceImageItemFactory;
    private StepListFilterConfig filterConfig;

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

    /// <summary>
    /// A click on a step's row makes it the current step and selects it alone; with Shift or
    /// Ctrl/Cmd it is added to, or taken out of, the selected steps.
    /// </summary>
    public void HandleOnClickStep(LDrawStep step)
    {
        currentStep = step;
        if (!(KeyboardShortCutManager.IsShift || KeyboardShortCutManager.IsCtrl || KeyboardShortCutManager.IsCommand))
            selectedStepItemSet.Clear();
        else if (selectedStepItemSet.Remove(step))
            return;
        selectedStepItemSet.Add(step);
    }

    /// <summary>
    /// Moves the selected parts of the model being edited to the end of its step at the index, or
    /// of a new last step when the index is past its steps.
    /// </summary>
    public void MoveSelectedPartsToStep(int index)
    {
        var model = EditingModel;
        var parts = SelectionManager.Instance.SelectingList.FindAll(p => p.ParentStep != null && p.ParentStep.ParentModel == model);
        if (model == null || parts.Count == 0)
            return;
        var step = index < model.Steps.Count ? model.Steps[index] : BelleMexWrapper.Instance.addEmptyStep();
        var stepParts = step.SubParts;
        stepParts.AddRange(parts.FindAll(p => p.ParentStep != step));
        BelleMexWrapper.Instance.updateStepInfo(step, stepParts);
    }

    /// <summary>
    /// Asks for a submodel's new name. An empty name is refused; a name that another model has is
    /// told (NameDuplicationMessageDialog) and the submodel takes it with a number added.
    /// </summary>
    public void RenameSubModel(LDrawModel model)
    {
        var window = TextInputWindow.Instantiate("New name", "Rename Submodel", model.FileName);
        window.textCheckerFailureMessageFormat = "The name is empty.";
        window.textChecker = text => text.Trim().Length > 0;
        window.onSubmit += text =>
        {
            text = text.Trim();
            var file = LoadedFileService.Instance.LoadedFile;
            if (text == model.FileName)
                return;
            if (text.ToLower() == model.FileName.ToLower() || file.IsNewSubModelFileName(text))
            {
                BelleMexWrapper.Instance.renameModel(model, text);
                return;
            }
            var dialog = NameDuplicationMessageDialog.Instantiate();
            dialog.Rename = file.NewSubModelName(text);
            dialog.Text = $"\"{text}\" is already used. The submodel is named \"{dialog.Rename}\".";
            dialog.onSubmit += name => BelleMexWrapper.Instance.renameModel(model, name);
        };
    }

    private void LateUpdate()
    {
        var model = EditingModel;
        bool isRebuilt = !IsShown(model);
        if (isRebuilt)
            BuildRows(model);
        var byStep = Preferences.Instance.BelleMexConfig.IsShowByStep;
        var state = (byStep, byStep ? CurrentStep : null);
        if (model != null && (isRebuilt && byStep || state != shownByStep))
            ShowByStep(model, byStep);
        shownByStep = state;
        foreach (var meta in referenceImageMetas)
        {
            if (meta.IsNeedUpdateState)
                meta.UpdateState();
        }
    }

    private bool IsShown(LDrawModel model)
    {
        if (shownRows.Count == 0 || shownRows[0] != model)
            return false;
        int i = 1;
        foreach (var step in model?.Steps ?? new List<LDrawStep>())
        {
            if (i >= shownRows.Count || shownRows[i++] != step)
                return false;
            foreach (var primitive in step.SubPrimitives)
            {
                if (primitive is LDrawPart part && IsListed(part) && (i >= shownRows.Count || shownRows[i++] != part))
                    return false;
            }
        }
        foreach (var image in referenceImageService.GetLoadedFileReferenceImages())
        {
            if (i >= shownRows.Count || shownRows[i++] != image)
                return false;
        }
        return i == shownRows.Count;
    }

    private void BuildRows(LDrawModel model)
    {
        foreach (Transform row in transform)
        {
            if (row.GetComponent<StepList_StepItem>() != null || row.GetComponent<StepList_PartItem>() != null || row.GetComponent<StepList_ReferenceImageItem>() != null)
                Destroy(row.gameObject);
        }
        shownRows.Clear();
        shownRows.Add(model);
        for (int i = 0; model != null && i < model.Steps.Count; i++)
        {
            var stepItem = new GameObject("Step " + (i + 1)).AddComponent<StepList_StepItem>();
            stepItem.transform.SetParent(transform, false);
            stepItem.Step = model.Steps[i];
            shownRows.Add(stepItem.Step);
            foreach (var part in stepItem.Step.SubParts.FindAll(IsListed))
            {
                var partItem = Instantiate(partItemPrefab, transform);
                partItem.Part = part;
                shownRows.Add(part);
            }
        }
        referenceImageMetas.Clear();
        foreach (var image in referenceImageService.GetLoadedFileReferenceImages())
        {
            var imageItem = referenceImageItemFactory.Create(transform);
            imageItem.ReferenceImageItemMeta = new StepList_ReferenceImageItemMeta(image);
            referenceImageMetas.Add(imageItem.ReferenceImageItemMeta);
            shownRows.Add(image);
        }
    }

    /// <summary>
    /// With the filter on, the parts that pass it are listed. A search lists the parts whose file
    /// name or description holds the keyword; a query lists the parts that fail its check
    /// ("=warning()" the catalogue's, "=!CurrentBuildingPalette()" the active palette's), another
    /// query leaves the list whole.
    /// </summary>
    private bool IsListed(LDrawPart part)
    {
        var keyword = StepList_SearchBox.SearchKeyword;
        if (part.Model == null)
            return true;
        if (filterConfig.IsOn && !(filterConfig.WithinTheSelectedBuildingPalette ? IsInActivePalette(part) : IsAvailableInCatalogue(part)))
            return false;
        if (keyword == "=warning()")
            return !IsAvailableInCatalogue(part);
        if (keyword == "=!CurrentBuildingPalette()")
            return !IsInActivePalette(part);
        return keyword == "" || keyword.StartsWith("=")
            || part.Model.FileName.IndexOf(keyword, StringComparison.OrdinalIgnoreCase) >= 0
            || (part.Model.Description ?? "").IndexOf(keyword, StringComparison.OrdinalIgnoreCase) >= 0;
    }

    /// <summary>
    /// As the colour palette's filter reads it: the active palette holds the part in its colour; a
    /// user-level submodel always passes.
    /// </summary>
    private static bool IsInActivePalette(LDrawPart part) =>
        part.Model.IsUserLevelSubModel || PaletteDataBase.Instance.ActiveBuildingPalette.Contains(part);

    /// <summary>
    /// As the colour palette's filter reads it: the meta info knows the part in its colour; a
    /// user-level submodel always passes.
    /// </summary>
    private static bool IsAvailableInCatalogue(LDrawPart part) =>
        part.Model.IsUserLevelSubModel || (part.Model.IsBLItem && BLBrickMetaInfoManager.Instance.GetMetaInfo(part.Model.ModelName) != null
        && BLBrickMetaInfoManager.Instance.GetColorInfo(part.Model.ModelName, ColorLibrary.Instance.GetBLColorIdFromLDrawId(part.ColorCode)) != null);

    /// <summary>
    /// Shown by step, the parts after the current step (the last one while none is chosen) are put
    /// away; otherwise every part that is not hidden is shown.
    /// </summary>
    private void ShowByStep(LDrawModel model, bool byStep)
    {
        int last = byStep && CurrentStep != null ? model.Steps.IndexOf(CurrentStep) : model.Steps.Count - 1;
        for (int i = 0; i < model.Steps.Count; i++)
        {
            foreach (var part in model.Steps[i].SubParts)
            {
                if (GameWorld.Current.LDrawPartToDrawableElementDic.TryGetValue(part, out var element) && element != null)
                    element.gameObject.SetActive(!part.IsHided && i <= last);
            }
        }
    }

    private void Awake()
    {
        current = this;
    }

    [Inject]
    public void Init(IReferenceImageService referenceImageService, StepList_ReferenceImageItem_Factory referenceImageItemFactory, StepListFilterConfig filterConfig)
    {
        this.referenceImageService = referenceImageService;
        this.referenceImageItemFactory = referenceImageItemFactory;
        this.filterConfig = filterConfig;
    }

    private void OnDestroy()
    {
        if (current == this)
            current = null;
    }
}
