/*
 * Connects the main menu's exit, undo and redo buttons and its mode tabs to the instruction
 * editor, and keeps the tab and the loaded file's active model in step with the editing mode.
 * Start wires the button clicks, maps tab index 0 to step editing and 1 to page design, and
 * subscribes HandleModeChanged to the mode manager's change event. OnDestroy removes that
 * subscription. When the mode moves from page design to step editing, a step is taken from the
 * page view and the sub-model chain is rebuilt so the step editor opens on that step. Any other
 * entry into either mode makes the first sub-model active.
 */
using Infohazard.Core;
using Serilog;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using UnityEngine;
using Zenject;
using static EventDelegate;
using static Ins_StepEditor_SubModelSelectionDropDown;

public class Ins_MainMenu : MonoBehaviour
{

    private BelleMex _belleMex;
    private Preferences _preferences;
    private Script.Services.ILoadedFileService _loadFileService;

    /// <summary>
    /// Receives the loaded-file service that HandleModeChanged later reads the current file and its
    /// sub-models from.
    /// </summary>
    [Inject]
    public void Init(BelleMex belleMex, Script.Services.ILoadedFileService loadFileService)
    {
        _belleMex = belleMex;
        _loadFileService = loadFileService;
    }

    #region /// -------- Singleton -------- ///

    /// <summary>
    /// Assigned at the end of Start and cleared in OnDestroy, so it is null before this menu has
    /// started and after it is destroyed.
    /// </summary>
    public static Ins_MainMenu Current;

    #endregion


    #region /// -------- UI -------- ///

    #region Menu Buttons
    [SerializeField] private SBButton button_Exit = null;
    #endregion

    #region Tab
    [SerializeField] private SBTabControl m_TabControlForMode = null;
    #endregion

    #region Undo/Redo
    [SerializeField] private SBButton button_Undo = null;
    [SerializeField] private SBButton button_Redo = null;
    #endregion

    #endregion

    #region Engine Function

    /// <summary>
    /// Null when no file is loaded, because of the null-conditional access.
    /// </summary>
    private Ins_InsData CurrentLoadedModelInstructions => _loadFileService.LoadedFile?.InsData;

    private Ins_PageDesign_PageItem m_pageItem = null;

    [SerializeField]
    Ins_PageDesign_ToolBar _pageDesignToolBar;

    /// <summary>
    /// Runs on every onModeChanged event. It reads both Mode and PrevMode so it can tell a switch
    /// from page design apart from a load or create.
    /// </summary>
    private void HandleModeChanged()
    {
        // -------- StepEditor mode changed -------- //
        if (InstructionModeUIManager.Current.Mode == InstructionModeUIManager.ModeT.StepEditor)
        {
            // Keeps the tab in line with a mode that may have been changed elsewhere. Tab 0 is the
            // step editor, matching the mapping in Start.
            m_TabControlForMode.SetActiveTab(0, false);

            // switch from pageDesign to step Editor
            if (InstructionModeUIManager.Current.PrevMode == InstructionModeUIManager.ModeT.PageDesign)
            {
                if (Ins_StepEditor.Current != null)
                {
                    LDrawStep stepToView = null;
                    Ins_SerializedLDrawStep serializedStep = null;

                    // find a first valid step
                    if (Ins_PageDesign_PageView.Current.SelectingStepItemMeta == null)
                    {
                        // With no selected step item, the template's slots are scanned in order
                        // and the first one holding step data is taken. For example, slots [empty,
                        // stepA, stepB] give stepA. If every slot is empty, stepToView stays null
                        // and the step editor is left as it was.
                        for (int i = 0; i < Ins_PageDesign_PageView.Current.CurrentPageMeta.PageData.GetNumSlotsOfTemplate; i++)
                        {
                            if (Ins_PageDesign_PageView.Current.CurrentPageMeta.PageData.SlotDataList[i].StepItemData != null)
                            {
                                serializedStep = Ins_PageDesign_PageView.Current.CurrentPageMeta.PageData.SlotDataList[i].StepItemData.SerializedStep;
                                stepToView = serializedStep.LDrawStep;
                                break;
                            }
                        }
                    }

                    else
                    {
                        // serializedStep is read only when the selected item has a step, because
                        // its access path is needed below.
                        stepToView = Ins_PageDesign_PageView.Current.SelectingStepItemMeta.LDrawStep;
                        if (stepToView != null)
                        {
                            serializedStep = Ins_PageDesign_PageView.Current.SelectingStepItemMeta.CachedStepItemData.SerializedStep;
                        }
                    }

                    if (stepToView != null)
                    {
                        // should change drop down selection first.
                        if (stepToView.ParentModel != _loadFileService.LoadedFile.SubModels[0])
                        {
                            // The chain starts at the root sub-model with depth -1. Each part in
                            // the step's access path adds one link that is one level deeper, so a
                            // path of two parts ends at depth 1 on the step's own model.
                            SubModelInfo newInfo = new SubModelInfo(null, null, _loadFileService.LoadedFile.SubModels[0], -1);
                            foreach (LDrawPart accessPart in serializedStep.AccessPath)
                            {
                                newInfo = new SubModelInfo(newInfo, accessPart.ParentStep, accessPart.Model, newInfo.depth + 1);
                            }
                            Ins_StepEditor_SubModelSelectionDropDown.Current.m_CurrentSubModelInfo = newInfo;
                        }

                        // set switchable active model, and current step.
                        Ins_StepEditor.Current.ActiveModel = stepToView.ParentModel;
                        Ins_StepEditor.Current.CurrentStep = stepToView;
                    }
                }
            }

            // initialize when load or create project.
            else
            {
                // A load or create with no file leaves the active model untouched. Otherwise the
                // first sub-model becomes the active one.
                if (_loadFileService.LoadedFile != null)
                {
                    _loadFileService.LoadedFile.ActiveModel = _loadFileService.LoadedFile.SubModels[0];
                }
            }

        }

        // -------- PageDesign mode changed -------- //
        else if (InstructionModeUIManager.Current.Mode == InstructionModeUIManager.ModeT.PageDesign)
        {
            // Tab 1 is page design. Page design always works on the first sub-model.
            m_TabControlForMode.SetActiveTab(1, false);

            if (_loadFileService.LoadedFile != null)
            {
                _loadFileService.LoadedFile.ActiveModel = _loadFileService.LoadedFile.SubModels[0];
            }
        }

    }

    private void Start()
    {
        // The exit handler is added only when the button is assigned, and at click time it runs
        // only if a menu handler exists.
        if (button_Exit != null)
            EventDelegate.Add(button_Exit.onClick, () =>
            {
                if (Ins_MenuHandler.Current != null)
                    Ins_MenuHandler.Current.HandleExitInstMaker();
            });

        // Tab clicks only set the mode. The resulting onModeChanged event runs HandleModeChanged,
        // which sets the tab again.
        m_TabControlForMode.onActived += index =>
        {
            if (index == 0)
            {
                InstructionModeUIManager.Current.Mode = InstructionModeUIManager.ModeT.StepEditor;
            }
            else if (index == 1)
            {
                InstructionModeUIManager.Current.Mode = InstructionModeUIManager.ModeT.PageDesign;
            }
        };

        if (button_Undo != null)
        {
            EventDelegate.Add(button_Undo.onClick, () => UndoRedoManager.Instance.Undo());
        }

        if (button_Redo != null)
        {
            EventDelegate.Add(button_Redo.onClick, () => UndoRedoManager.Instance.Redo());
        }

        // This subscription is paired with the removal in OnDestroy, so a destroyed menu no longer
        // handles mode changes.
        EventDelegate.Add(InstructionModeUIManager.onModeChanged, HandleModeChanged);

        Current = this;
    }

    void OnDestroy()
    {
        EventDelegate.Remove(InstructionModeUIManager.onModeChanged, HandleModeChanged);
        Current = null;
    }

    /// <summary>
    /// Export is handed to the page design toolbar that is assigned in the inspector.
    /// </summary>
    public void OnClickExport()
    {
        _pageDesignToolBar.HandleClickExport();
    }

    #endregion

}
