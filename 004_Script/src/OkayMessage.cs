/*
 * Shows a modal message with a single Okay button and tells the caller when it is dismissed.
 * Instantiate loads the prefab and places it on the overlay panel. Start adds the event tag, wires
 * Okay and Close to the same handler and shows the shadow, and OnDestroy undoes the tag and the
 * shadow.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class OkayMessage : MonoBehaviour {
    public delegate void VoidDelegate();

    /// <summary>
    /// Called once when the message is dismissed by Okay or by Close.
    /// </summary>
    public VoidDelegate onSubmit;

    public static OkayMessage Instantiate()
    {
        GameObject obj = Instantiate(Resources.Load("UI Elements/OkayMessage")) as GameObject;
        OkayMessage window = obj.GetComponent<OkayMessage>();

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

    public String Text {
        set
        {
            transform.Find("Panel").Find("descriptionLabel").GetComponent<UILabel>().text = value;
        }
    }

    void OnClickOkay()
    {
        if (onSubmit != null)
        {
            onSubmit();
        }
        Destroy(gameObject);
    }

    void OnDestroy()
    {
        UICamera.filterEventNotifyByTag.Remove("PopUpMessage");
        PanelForOverlay.HideShadow();
    }

	void Start () {
        UICamera.filterEventNotifyByTag.Add("PopUpMessage");
        EventDelegate.Add(transform.Find("Panel").Find("Okay").GetComponent<UIButton>().onClick, OnClickOkay);
        // Close reuses OnClickOkay, so closing from the title bar also fires onSubmit.
        transform.Find("Panel").Find("Close").GetComponent<UIEventListener>().onClick += (GameObject obj) =>
        {
            OnClickOkay();
        };

        PanelForOverlay.ShowShadow();
	}
}
