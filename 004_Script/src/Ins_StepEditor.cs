/*
 * Holds the step editor's active model and current step, and announces changes to them through
 * static EventDelegate lists that other components subscribe to. The two properties set each
 * other: changing the model moves the current step into it, and changing the step makes its parent
 * model active. The class also positions a box highlight widget and moves selected parts into a
 * submodel with an undo entry.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Script.Services;
using Script.UndoRedo;
using Script.UndoRedo.InstMaker;
using UnityEngine;
using Zenject;

public class Ins_StepEditor : MonoBehaviour
{
    public static List<EventDelegate> onCurrentStepChanged = new List<EventDelegate>();
    public static List<EventDelegate> onCurrentStepModified = new List<EventDelegate>();

    public static List<EventDelegate> onActiveModelChanged = new List<EventDelegate>();
    public static List<EventDelegate> onPreActiveModelChanged = new List<EventDelegate>();
    
    public static Ins_StepEditor Current;

    [SerializeField] private UIWidget _boxHighlight;
    private LDrawModel m_ActiveModel;

    private LDrawStep m_CurrentStep;

    private Script.Services.ILoadedFileService _loadedFileService;
    private ISubmodelService _submodelService;

    public LDrawModel ActiveModel
    {
        get => m_ActiveModel;
        set
        {
            // The loaded file's active model is written before the equality check, so it is
            // updated even when this value is unchanged.
            _loadedFileService.LoadedFile.ActiveModel = value;
            if (this.m_ActiveModel == value)
            {
                return;
            }

            BelleMex.Instance.showAllBricks();
            // Listeners run while m_ActiveModel still holds the old model.
            EventDelegate.Execute(Ins_StepEditor.onPreActiveModelChanged);

            if (this.m_ActiveModel != value)
            {
                // m_ActiveModel is set before CurrentStep, so the nested ActiveModel assignment
                // from the CurrentStep setter sees an equal model and returns early. As a result,
                // onCurrentStepChanged fires before onActiveModelChanged.
                m_ActiveModel = value;
                if (this.CurrentStep == null || this.CurrentStep.ParentModel != value)
                {
                    // The new model must have at least one step.
                    CurrentStep = m_ActiveModel.Steps[0];
                }

                EventDelegate.Execute(Ins_StepEditor.onActiveModelChanged);
            }
        }
    }

    public LDrawStep CurrentStep
    {
        get => this.m_CurrentStep;
        set
        {
            if (this.m_CurrentStep == value)
            {
                return;
            }

            if (this.m_CurrentStep != null)
            {
                // Unhooks the old step so only the current step's sub-primitive changes raise
                // onCurrentStepModified.
                this.m_CurrentStep.onChangedSubPrimitive -= this.HandleCurrentStepDataChanged;
            }

            this.m_CurrentStep = value;

            // value must not be null, since its ParentModel is read. The step is stored first so
            // the ActiveModel setter's step check sees the new step.
            this.ActiveModel = value.ParentModel;

            if (this.m_CurrentStep != null)
            {
                this.m_CurrentStep.onChangedSubPrimitive += this.HandleCurrentStepDataChanged;
            }

            this.NotifyCurrentStepChanged();
        }
    }

	//SubPrimitive가 추가/변경/삭제되는때 호출됨.
	private void HandleCurrentStepDataChanged(LDrawPrimitive p)
    {
        this.NotifyCurrentStepModified();
    }

    public void NotifyCurrentStepChanged()
    {
        EventDelegate.Execute(Ins_StepEditor.onCurrentStepChanged);
    }

    public void NotifyCurrentStepModified()
    {
        EventDelegate.Execute(Ins_StepEditor.onCurrentStepModified);
    }

    private void Awake()
    {
        Current = this;
    }

    private void Start()
    {
        EventDelegate.Add(InstructionModeUIManager.onModeChanged, this.HandleInstructionModeChanged);
    }

    private void OnDestroy()
    {
        EventDelegate.Remove(InstructionModeUIManager.onModeChanged, this.HandleInstructionModeChanged);
    }

    private void HandleInstructionModeChanged()
    {
	    
	    // Acts only on entering StepEditor mode. With no active model yet, the first submodel of
	    // the loaded file becomes active.
	    if (InstructionModeUIManager.Current.Mode != InstructionModeUIManager.ModeT.StepEditor)
	    {
		    return;
	    }

	    if (this.ActiveModel == null)
	    {
		    ActiveModel = _loadedFileService.LoadedFile.SubModels[0];
	    }
    }

    public void ShowBoxHighlight(Vector2 position, Vector2 size)
    {
        this._boxHighlight.transform.position = position;
        this._boxHighlight.width = (int)size.x;
        this._boxHighlight.height = (int)size.y;
        this._boxHighlight.gameObject.SetActive(true);
    }

    public void HideHighlight()
    {
        this._boxHighlight.gameObject.SetActive(false);
    }

    public void MoveSelectedPartsIntoSubmodel(LDrawPart submodel)
    {
        // Fire-and-forget: the async move runs on and the caller does not wait for the dialog.
        DoMovePartsIntoSubmodel(SelectionManager.Instance.SelectingList, submodel, UndoType.NewAction).Forget();
    }

    async UniTask DoMovePartsIntoSubmodel(IEnumerable<LDrawPart> parts, LDrawPart submodel,  UndoType undoType)
    {
        var res = await _submodelService.MovePartsIntoSubmodelWithDialog(parts, submodel, undoType);
        // A false result leaves selection, thumbnails and undo history untouched.
        if (res == false)
        {
            return;
        }

        SelectionManager.Instance.clearSelection();
        // Drops the submodel's cached thumbnail so its next render shows the new contents.
        RenderTextureGenerator.ClearTextureCache((LDrawPart) submodel);

        NotifyCurrentStepModified();
        
        // The dummy action is marked as a sub-action so undo treats it as part of the move.
        if (undoType != UndoType.None)
        {
            var act = new Ins_PageDesign_UpdatePartDummyAction((LDrawPart)submodel);
            act.IsSubAction = true;
            UndoRedoManager.Instance.addAction(act);
        }
    }
    [Inject]
    public void Init(ILoadedFileService loadedFileService, ISubmodelService submodelService)
    {
        _loadedFileService = loadedFileService;
        _submodelService = submodelService;
    }
}
