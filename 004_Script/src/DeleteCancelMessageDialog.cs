/*
 * Shows a modal two-choice dialog for a delete confirmation and reports the choice, together with
 * a caller-set string, through onSubmit. Only one instance can exist at a time: the static current
 * field is set by Instantiate and cleared in OnDestroy, and Instantiate returns null while another
 * instance is alive. Start wires the Delete, Cancel and Close buttons and the Escape and Return
 * keys, and every path ends by destroying the dialog.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DeleteCancelMessageDialog : MonoBehaviour {
    /// <summary>
    /// isYes is true for the Delete button or Return and false for Cancel, Close or Escape;
    /// strValue is the StrValue set by the caller.
    /// </summary>
    public delegate void BoolStringDelegate(Boolean isYes, String strValue);
    public BoolStringDelegate onSubmit;
    public delegate void VoidDelegate();

    /// <summary>
    /// The live dialog, if any; it blocks new instances until OnDestroy clears it.
    /// </summary>
    private static DeleteCancelMessageDialog current = null;    

    public static DeleteCancelMessageDialog Instantiate()
    {
        if (current != null)
        {
            // Callers must handle null, which means a dialog is already open and no new one was
            // made.
            return null;
        }

        GameObject obj = Instantiate(Resources.Load("UI Elements/DeleteCancelMessageDialog")) as GameObject;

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
        
        return (current = obj.GetComponent<DeleteCancelMessageDialog>());
    }

    /// <summary>
    /// Passed back unchanged through onSubmit so the caller can tell which item the answer refers
    /// to.
    /// </summary>
    string strValue;

    public string StrValue
    {
        get { return strValue; }
        set { strValue = value; }
    }

    public String Text{
        set
        {
            transform.Find("Panel").Find("descriptionLabel").GetComponent<UILabel>().text = value;
        }
    }

    public String TextInYesBtn
    {
        set
        {
            transform.Find("Panel").Find("Delete").Find("Label").GetComponent<UILabel>().text = value;
        }
    }

    /// <summary>
    /// Receives every key reported by UICamera while the dialog is alive; keys other than Escape
    /// and Return are ignored.
    /// </summary>
    void OnKey(GameObject obj, KeyCode keycode)
    {
        if (keycode == KeyCode.Escape)
        {
            OnClickCancel();
        }
        else if (keycode == KeyCode.Return)
        {
            OnClickYes();
        }
    }

    void OnClickYes()
    {
        if (onSubmit != null)
        {
            onSubmit(true, strValue);
        }
        Destroy(gameObject);
    }
    void OnClickCancel()
    {
        if (onSubmit != null)
        {
            onSubmit(false, strValue);
        }
        Destroy(gameObject);
    }

    void OnDestroy()
    {
        // Unsubscribing here keeps the static UICamera.onKey event from calling into a destroyed
        // dialog.
        UICamera.onKey -= OnKey;
        UICamera.filterEventNotifyByTag.Remove("MessageDialog");
        current = null;
        PanelForOverlay.HideShadow();
    }

	void Start () {
        EventDelegate.Add(transform.Find("Panel").Find("Delete").GetComponent<UIButton>().onClick, OnClickYes);
        EventDelegate.Add(transform.Find("Panel").Find("Cancel").GetComponent<UIButton>().onClick, OnClickCancel);
        // Closing from the title bar reports a cancel, so onSubmit still fires, with isYes false.
        transform.Find("Panel").Find("Title").Find("Close").GetComponent<UIEventListener>().onClick += (GameObject obj) => 
        {
            OnClickCancel();
        };
        UICamera.onKey += OnKey;
        UICamera.filterEventNotifyByTag.Add("MessageDialog");

        PanelForOverlay.ShowShadow();
	}
}
