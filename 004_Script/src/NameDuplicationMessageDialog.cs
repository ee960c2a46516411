/*
 * Shows a modal notice about a duplicate name and, when the user dismisses it, hands the
 * caller-set Rename value back through onSubmit. Instantiate loads the prefab and places it on the
 * overlay panel, and Start wires the Okay and Close buttons and shows the shadow. OnDestroy
 * removes the event tag and hides the shadow.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class NameDuplicationMessageDialog : MonoBehaviour {
    public delegate void StringDelegate(String str);

    public StringDelegate onSubmit;

    /// <summary>
    /// Set by the caller through Rename and returned unchanged by OnClickOkay.
    /// </summary>
    private String rename;

    public static NameDuplicationMessageDialog Instantiate()
    {
        GameObject obj = Instantiate(Resources.Load("UI Elements/NameDuplicationMessageDialog")) as GameObject;
        NameDuplicationMessageDialog window = obj.GetComponent<NameDuplicationMessageDialog>();

        // if PanelForOverlay exists, attach this to it.
        GameObject PanelObj = GameObject.Find("PanelForOverlay");
        if (PanelObj != null)
        {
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

    public string Rename
    {
        get { return rename; }
        set { rename = value; }
    }

    public String Text
    {
        set
        {
            transform.Find("Panel").Find("descriptionLabel").GetComponent<UILabel>().text = value;
        }
    }

    /// <summary>
    /// Both Okay and Close end here, so onSubmit fires whichever way the dialog is dismissed.
    /// </summary>
    void OnClickOkay()
    {
        if (onSubmit != null)
        {
            onSubmit(rename);
        }
        Destroy(gameObject);
    }

    void OnDestroy()
    {
        UICamera.filterEventNotifyByTag.Remove("MessageDialog");
        PanelForOverlay.HideShadow();
    }

	void Start () {
        EventDelegate.Add(transform.Find("Panel").Find("Okay").GetComponent<UIButton>().onClick, OnClickOkay);

        UICamera.filterEventNotifyByTag.Add("MessageDialog");

        // This Close is a direct child of the root object, not of Panel as in the other dialogs.
        transform.Find("Close").GetComponent<UIEventListener>().onClick += (GameObject obj) =>
        {
            OnClickOkay();
        };

        PanelForOverlay.ShowShadow();
	}   
}
