/*
 * Shows a modal dialog that lets the user choose one of the models that own the currently selected
 * parts, then reports the choice and whether Okay was pressed. Instantiate loads the prefab and
 * places it on the overlay panel. Start wires the buttons and fills the drop-down with each
 * distinct model from the selection. The drop-down's selection handler keeps selectingModel
 * current, and both buttons pass it to onSubmit before the dialog is destroyed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LinkSubModelWindow : MonoBehaviour {
    /// <summary>
    /// value is true for Okay and false for Cancel or Close; model is the model chosen in the
    /// drop-down.
    /// </summary>
    public delegate void BoolModelDelegate(Boolean value, LDrawModel model);
    public delegate void VoidDelegate();

    public BoolModelDelegate onSubmit;

    public static LinkSubModelWindow Instantiate()
    {
        GameObject obj = Instantiate(Resources.Load("UI Elements/LinkSubModelsWindow")) as GameObject;
        LinkSubModelWindow window = obj.GetComponent<LinkSubModelWindow>();

        // if PanelForOverlay exists, attach this to it.
        GameObject PanelObj = GameObject.Find("PanelForOverlay");
        if(PanelObj != null) {
            obj.transform.SetParent(PanelObj.transform);
        }
        obj.transform.localScale = Vector3.one;
        obj.transform.localPosition = Vector3.zero;

        // set UIDrag
        UIDragObject dragObj = obj.GetComponent<UIDragObject>();
        dragObj.restrictWithinPanel = true;
        dragObj.contentRect = obj.GetComponent<UIWidget>();
        dragObj.panelRegion = UIRoot.list[0].GetComponent<UIPanel>();

        return window;
    }

    void OnClickOkay()
    {
        if (onSubmit != null)
        {
            onSubmit(true, selectingModel);
        }
        Destroy(gameObject);
    }

    void OnClickNo()
    {
        if (onSubmit != null)
        {
            onSubmit(false, selectingModel);
        }
        Destroy(gameObject);
    }

    /// <summary>
    /// Holds the first model added when the list is filled, and later the user's pick.
    /// </summary>
    LDrawModel selectingModel = null;

    void OnDestroy()
    {
        UICamera.filterEventNotifyByTag.Remove("PopUpMessage");
        PanelForOverlay.HideShadow();
    }

	void Start () {
        UICamera.filterEventNotifyByTag.Add("PopUpMessage");
        UIButton okayButton = transform.Find("Panel").Find("Okay").GetComponent<UIButton>();
        UIButton cancelButton = transform.Find("Panel").Find("Cancel").GetComponent<UIButton>();

        EventDelegate.Add(okayButton.onClick, OnClickOkay);
        EventDelegate.Add(cancelButton.onClick, OnClickNo);
        // Closing from the title bar reports false, the same as Cancel.
        transform.Find("Panel").Find("Title").Find("Close").GetComponent<UIEventListener>().onClick += (GameObject obj) => {
            OnClickNo();
        };

        PanelForOverlay.ShowShadow();

        // fill submodels
        SBPopupListRoot dropdownRoot = transform.Find("Panel").Find("DropDownMenu").GetComponent<SBPopupListRoot>();

        // The set removes duplicates, so a model whose parts are selected many times appears once
        // in the list.
        HashSet<LDrawModel> modelHash = new HashSet<LDrawModel>();
        foreach(LDrawPart part in SelectionManager.Instance.SelectingList) {
            modelHash.Add(part.Model);
        }

        // subItems and subDatas are filled in step, so an item's index matches its model. The
        // default pick is whichever model the set enumerates first.
        foreach(LDrawModel model in modelHash) {
            dropdownRoot.subItems.Add(model.Description);
            dropdownRoot.subDatas.Add(model);
            if(selectingModel == null) {
                selectingModel = model;
            }
        }

        DropDownList dropdownList = transform.Find("Panel").Find("DropDownMenu").GetComponent<DropDownList>();
        // Expects at least one selected part, since selectingModel is read here without a null
        // check.
        dropdownList.targetLabel.text = selectingModel.Description;
        dropdownList.onItemSelect += delegate(SBMenuItem item) {
            selectingModel = item.mData as LDrawModel;
        };
	}
}
