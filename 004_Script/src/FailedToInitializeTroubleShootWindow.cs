/*
 * Shows a confirmation dialog that offers to back up and clear the cache folder and reports Yes,
 * No, Cancel or More Info through caller-supplied callbacks. Instantiate loads the prefab, writes
 * the message (which includes the backup directory path), sizes the window to the text and lays
 * out the two buttons by their label widths, then places it on the overlay panel. Start wires the
 * buttons, the Close button and keyboard shortcuts from whichever shortcut manager is present.
 * OnDestroy removes the event tag, hides the shadow and unsubscribes from both managers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FailedToInitializeTroubleShootWindow : MonoBehaviour {
    public delegate void BoolDelegate(Boolean value);
    public delegate void VoidDelegate();

    /// <summary>
    /// Extra vertical pixels between message lines, used both as the label spacing and in the
    /// height arithmetic.
    /// </summary>
    private int SpaceY = 4;

    /// <summary>
    /// Receives true for Yes and false for No; Cancel and Close go to onCancel instead.
    /// </summary>
    public BoolDelegate onSubmit;
    public VoidDelegate onCancel;
    /// <summary>
    /// Called by the More Info button, which does not close the window.
    /// </summary>
    public VoidDelegate onMoreInfo;

    public static FailedToInitializeTroubleShootWindow Instantiate()
    {
        GameObject obj = Instantiate(Resources.Load("UI Elements/FailedToInitializeTroubleShootWindow")) as GameObject;
        FailedToInitializeTroubleShootWindow item = obj.GetComponent<FailedToInitializeTroubleShootWindow>();

        item.Text = "The system will delete the current cache folder after creating\n" +
                    "a backup folder to keep you from losing any custom parts\n" + 
                    "or palette data. The backup folder's location will be\n" +
                    StudioPathInfoManager.Instance.CachedAppDataBackupDirectory + ".\n" +
                    "Studio will relaunch after the process is completed.\n\n" +
                    "Do you want to proceed the process?";

        // Run after Text has been set, so button sizing happens once the message is in place.
        item.adjustLayout();

        // if PanelForOverlay exists, attach this to it.
        GameObject PanelObj = null;
        PanelObj = GameObject.Find("PanelForOverlay");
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

        // Only set when PanelForOverlay exists, as with the parenting above. Two levels above it
        // so the shadow drawn there sits underneath.
        if(PanelObj != null) {
            obj.transform.Find("Panel").GetComponent<UIPanel>().depth = PanelObj.GetComponent<UIPanel>().depth + 2;
        }

        return item;
    }

    /// <summary>
    /// Each assignment resizes the window to the new message.
    /// </summary>
    public String Text {
        set
        {
            transform.Find("Panel").Find("Msg").GetComponent<UILabel>().text = value;
            adjustHeight();
        }
    }

    void adjustHeight()
    {
        UILabel label = transform.Find("Panel").Find("Msg").GetComponent<UILabel>();

        label.spacingY = SpaceY;
        // Counts printed lines by dividing the label's printed height by the per-line height. For
        // example, a printed height of 108 with font size 14 and SpaceY 4 gives 108 / 18 = 6
        // lines.
        int height = Mathf.RoundToInt(label.printedSize.y / (label.fontSize + SpaceY));
        // The per-line step is always 14 + SpaceY regardless of fontSize; with 6 lines this gives
        // -60 - 6 * 18 = -168.
        label.bottomAnchor.absolute = -60 - height * (14 + SpaceY);
        // With 6 lines the window height becomes 120 + 108 + 16 = 244.
        GetComponent<UIWidget>().height = 120 + height * (14 + SpaceY) + 16;
        // Force Update Label
        label.text = label.text;
        // Makes the anchored children pick up the new bottom anchor and widget height.
        this.SendMessage("UpdateAnchors");
    }


    /// <summary>
    /// Sizes Yes and No from their label widths plus 40 pixels and places No 12 pixels to the left
    /// of Yes.
    /// </summary>
    void adjustLayout()
    {
        UIWidget YesButton = transform.Find("Panel").Find("Yes").GetComponent<UIWidget>();
        UIWidget NoButton = transform.Find("Panel").Find("No").GetComponent<UIWidget>();

        UILabel labelOfYesButton = YesButton.GetComponentInChildren<UILabel>();
        UILabel labelOfNoButton = NoButton.GetComponentInChildren<UILabel>();

        labelOfYesButton.UpdateNGUIText();
        // UpdateNGUIText above must run first so CalculatePrintedSize measures with this label's
        // font settings. For example, a 30-pixel label gives a left anchor of -70.
        YesButton.leftAnchor.absolute = -(int)(NGUIText.CalculatePrintedSize(labelOfYesButton.text).x + 10 + 30);

        // Continuing the example, No's right edge is at -82.
        NoButton.rightAnchor.absolute = YesButton.leftAnchor.absolute - 12;

        labelOfNoButton.UpdateNGUIText();
        // With a 20-pixel No label, its left anchor becomes -82 - 60 = -142.
        NoButton.leftAnchor.absolute = NoButton.rightAnchor.absolute - (int)(NGUIText.CalculatePrintedSize(labelOfNoButton.text).x + 10 + 30);
        this.SendMessage("UpdateAnchors");
    }

	void OnClickOkay()
    {
        if (onSubmit != null)
        {
            onSubmit(true);
        }
        Destroy(gameObject);
    }

    void OnClickNo()
    {
        if (onSubmit != null)
        {
            onSubmit(false);
        }
        Destroy(gameObject);
    }

    void OnClickMoreInfo()
    {
        if (onMoreInfo != null)
        {
            onMoreInfo();
        }
    }

    void OnClickCancel ()
    {
        if (onCancel != null)
        {
            onCancel();
        }
        Destroy(gameObject);
    }

    void OnDestroy()
    {
        UICamera.filterEventNotifyByTag.Remove("PopUpMessage");
        PanelForOverlay.HideShadow();

        KeyboardShortCutManager.onKey -= HandleOnKey;
        Ins_KeyboardShortCutManager.onKey -= HandleOnKey;
    }

	void Start () {
        UICamera.filterEventNotifyByTag.Add("PopUpMessage");
        UIButton okayButton = transform.Find("Panel").Find("Yes").GetComponent<UIButton>();
        UIButton cancelButton = transform.Find("Panel").Find("No").GetComponent<UIButton>();
        UIButton moreInfoButton = transform.Find("Panel").Find("MoreInfo").GetComponent<UIButton>();

        EventDelegate.Add(okayButton.onClick, OnClickOkay);
        EventDelegate.Add(cancelButton.onClick, OnClickNo);
        EventDelegate.Add(moreInfoButton.onClick, OnClickMoreInfo);
        transform.Find("Panel").Find("Title").Find("Close").GetComponent<UIEventListener>().onClick += (GameObject obj) => {
            OnClickCancel();
        };

        PanelForOverlay.ShowShadow();

        // Subscribes to only one manager, preferring KeyboardShortCutManager when both are
        // present.
        if (KeyboardShortCutManager.current != null)
        {
            KeyboardShortCutManager.onKey += HandleOnKey;
        }
        else if (Ins_KeyboardShortCutManager.current != null)
        {
            Ins_KeyboardShortCutManager.onKey += HandleOnKey;
        }
	}
        
    void HandleOnKey(KeyCode keyCode)
    {
        // Marks the key as consumed before the modifier check, so a key pressed with a modifier is
        // also swallowed while the dialog is open.
        KeyboardShortCutManager.IsKeyHandled = true;

        if (KeyboardShortCutManager.IsShift || KeyboardShortCutManager.IsCommand || KeyboardShortCutManager.IsCtrl || KeyboardShortCutManager.IsAlt)
            return;

        switch(keyCode)
        {
            case KeyCode.Escape:
            case KeyCode.C:
                OnClickCancel();
                break;

            case KeyCode.N:
                OnClickNo();
                break;

            case KeyCode.G:
                // The G key re-runs the height calculation without closing the dialog.
                adjustHeight();
                break;

            case KeyCode.Y:
                OnClickOkay();
                break;
        }
    }
}
