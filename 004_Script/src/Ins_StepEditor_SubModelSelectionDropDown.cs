/*
 * Drives the dropdown that picks which model of the loaded file the step editor shows. It keeps a
 * chain of SubModelInfo records so the user can return to the parent model and its step.
 * OnHandlePreActiveModelChanged records the current step before a switch.
 * OnHandleActiveModelChanged then refreshes the list and label and pushes a new SubModelInfo,
 * linked to the previous one and carrying that step. ReturnToParent pops one level, restoring the
 * parent model and the remembered step, or falls back to the first submodel when no parent record
 * exists.
 */
using System;
using UnityEngine;

public class Ins_StepEditor_SubModelSelectionDropDown : MonoBehaviour {
    /// <summary>
    /// Set in Start and cleared in OnDestroy; the viewport's return button reaches the dropdown
    /// through it.
    /// </summary>
    public static Ins_StepEditor_SubModelSelectionDropDown Current;
    public SubModelInfo m_CurrentSubModelInfo;
    private LDrawStep prevStep;
    public void ReturnToParent() {
        // This local shadows the prevStep field; the field is only written at the end, from the
        // editor's current step.
        LDrawStep prevStep = null;
        // With no record, or a record whose parent is null, the target is the main model at index
        // 0. A record still supplies the step to go back to; otherwise CurrentStep becomes null.
        if (this.m_CurrentSubModelInfo == null || this.m_CurrentSubModelInfo.parentModelInfo == null) {
            if(this.m_CurrentSubModelInfo != null) {
                prevStep = this.m_CurrentSubModelInfo.parentStep;
            }
            Ins_StepEditor.Current.ActiveModel = Script.Services.LoadedFileService.Instance.LoadedFile.SubModels[0];
            Ins_StepEditor.Current.CurrentStep = prevStep;
            this.m_CurrentSubModelInfo = null;
        } else {
            prevStep = this.m_CurrentSubModelInfo.parentStep;
            LDrawModel parentModel = this.m_CurrentSubModelInfo.parentModelInfo.model;
            // The record is replaced by its parent before ActiveModel is set, so the change
            // handler sees a matching model and does not push a new record.
            this.m_CurrentSubModelInfo = this.m_CurrentSubModelInfo.parentModelInfo;
            Ins_StepEditor.Current.ActiveModel = parentModel;
            Ins_StepEditor.Current.CurrentStep = prevStep;

        }
        this.prevStep = Ins_StepEditor.Current.CurrentStep;
    }
    private void OnSelectMenuItem(SBMenuItem item) {
        if(item.mData != null) {
            // The record attached to the menu item replaces the current one before the switch;
            // items without data keep the current record.
            this.m_CurrentSubModelInfo = item.mData as SubModelInfo;
        }
        // The "Main Model" entry maps to index 0. Other entries are matched by file name from
        // index 1 on, and a name with no match leaves the active model unchanged.
        if (item.OriginalText.Equals("Main Model")) {
            Ins_StepEditor.Current.ActiveModel = Script.Services.LoadedFileService.Instance.LoadedFile.SubModels[0];
        } else {
            for (int i = 1; i < Script.Services.LoadedFileService.Instance.LoadedFile.SubModels.Count; i++) {
                if (Script.Services.LoadedFileService.Instance.LoadedFile.SubModels[i].FileName.Equals(item.OriginalText)) {
                    Ins_StepEditor.Current.ActiveModel = Script.Services.LoadedFileService.Instance.LoadedFile.SubModels[i];
                    break;
                }
            }
        }
    }
    private void OnHandleActiveModelChanged() {
        this.UpdateList();
        // A null active model is replaced with the main model before the label is set; the list
        // was already rebuilt above.
        if (Ins_StepEditor.Current.ActiveModel == null) {
            Ins_StepEditor.Current.ActiveModel = Script.Services.LoadedFileService.Instance.LoadedFile.SubModels[0];
        }
        if (Ins_StepEditor.Current.ActiveModel == Script.Services.LoadedFileService.Instance.LoadedFile.SubModels[0]) {
            this.transform.Find("name").GetComponent<UILabel>().text = "Main Model";
        } else {
            this.transform.Find("name").GetComponent<UILabel>().text = Ins_StepEditor.Current.ActiveModel.FileName;
        }
        // The main model gets no record. Switching to any other model pushes a record whose parent
        // is the current one (or null at the top) and whose step is the one saved before the
        // switch, so ReturnToParent can walk back.
        if (this.m_CurrentSubModelInfo == null) {
            if (Ins_StepEditor.Current.ActiveModel != Script.Services.LoadedFileService.Instance.LoadedFile.SubModels[0]) {
                this.m_CurrentSubModelInfo = new SubModelInfo(null, this.prevStep, Ins_StepEditor.Current.ActiveModel, 0);
            }
        } else if (this.m_CurrentSubModelInfo.model != Ins_StepEditor.Current.ActiveModel) {
            this.m_CurrentSubModelInfo = new SubModelInfo(this.m_CurrentSubModelInfo, this.prevStep, Ins_StepEditor.Current.ActiveModel, 0);
        }
    }
    /// <summary>
    /// The list offers the main model and the file's other models by file name.
    /// </summary>
    private void UpdateList() {
        var subItems = this.GetComponent<SBPopupListRoot>().subItems;
        subItems.Clear();
        subItems.Add("Main Model");
        for (int i = 1; i < Script.Services.LoadedFileService.Instance.LoadedFile.SubModels.Count; i++) {
            subItems.Add(Script.Services.LoadedFileService.Instance.LoadedFile.SubModels[i].FileName);
        }
    }
    private void OnHandlePreActiveModelChanged()
    {
        // Runs before the active model changes, so prevStep holds the step of the model being
        // left.
        this.prevStep = Ins_StepEditor.Current.CurrentStep;
    }

    void Start() {
        Ins_StepEditor_SubModelSelectionDropDown.Current = this;
        this.GetComponent<SBPopupListRoot>().onSelectMenuItem += this.OnSelectMenuItem;
        EventDelegate.Add(Ins_StepEditor.onActiveModelChanged, OnHandleActiveModelChanged);
        EventDelegate.Add(Ins_StepEditor.onPreActiveModelChanged, OnHandlePreActiveModelChanged);
        this.UpdateList();

    }
    private void OnDestroy() {
        EventDelegate.Remove(Ins_StepEditor.onActiveModelChanged, OnHandleActiveModelChanged);
        EventDelegate.Remove(Ins_StepEditor.onPreActiveModelChanged, OnHandlePreActiveModelChanged);
        Ins_StepEditor_SubModelSelectionDropDown.Current = null;
        
    }
}
