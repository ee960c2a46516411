/*
 * Shows a modal update prompt from a prefab under PanelForOverlay, with "Update now" and "Not now"
 * buttons that call onSubmit or onCancel and then destroy the window. Setting Text resizes the
 * window to fit the message through adjustHeight. Start wires the buttons, treats the title-bar
 * close button as cancel, adds the PopUpMessage event filter tag and shows the overlay shadow.
 * OnDestroy removes the tag and hides the shadow.
 */
using UnityEngine;

public class UpdateCancelWindow : MonoBehaviour {
    public UpdateCancelWindow.VoidDelegate onSubmit;
    public UpdateCancelWindow.VoidDelegate onCancel;

    /// <summary>
    /// An empty msg or title keeps the prefab's texts; a non-empty msg also triggers the height
    /// adjustment.
    /// </summary>
    public static UpdateCancelWindow Instantiate(string msg="", string title="") {
        GameObject updateCancelWindow = (GameObject)Object.Instantiate(
            Resources.Load("UI Elements/UpdateCancelWindow"));
        UpdateCancelWindow dialog = 
            updateCancelWindow.GetComponent<UpdateCancelWindow>();
        if (!string.IsNullOrEmpty(msg)) {
            dialog.Text = msg;
        }
        if (!string.IsNullOrEmpty(title)) {
            dialog.Title = title;
        }
        
        GameObject gameObjectForOverlay = 
            GameObject.Find("PanelForOverlay");
        if (gameObjectForOverlay != null) {
            updateCancelWindow.transform.SetParent(
                gameObjectForOverlay.transform);
        }
        updateCancelWindow.transform.localScale = Vector3.one;
        updateCancelWindow.transform.localPosition = Vector3.zero;
        
        UIDragObject uiDragObject = updateCancelWindow.GetComponent<UIDragObject>();
        uiDragObject.restrictWithinPanel = true;
        uiDragObject.contentRect = updateCancelWindow.GetComponent<UIWidget>();
        uiDragObject.panelRegion = 
            UIRoot.list[0].GetComponent<UIPanel>();
        
        return dialog;
    }

    public delegate void VoidDelegate();

    public string Title {
        set {
            transform.Find("Panel").Find("Title").Find("Label").
                GetComponent<UILabel>().text = value;
        }
    }

    public string Text {
        set {
            transform.Find("Panel").Find("Msg").
                GetComponent<UILabel>().text = value;
            adjustHeight();
        }
    }

    /// <summary>
    /// Button captions; the child names looked up here must match the prefab's buttons.
    /// </summary>
    public string CancelText {
        set {
            transform.Find("Panel").Find("Not now").Find("Label").
                GetComponent<UILabel>().text = value;
        }
    }

    public string UpdateNowText {
        set {
            transform.Find("Panel").Find("Update now").Find("Label").
                GetComponent<UILabel>().text = value;
        }
    }
    
    /// <summary>
    /// Estimates the line count at 45 characters per line and 14 units per line. For example, 100
    /// characters give ceil(100/45)=3 lines, a bottom anchor of -60-42=-102 and a window height of
    /// 120+42+10=172. An empty message gives 0 lines and leaves only the fixed 130-unit height.
    /// </summary>
    void adjustHeight() { 
        UILabel msg = transform.Find("Panel").Find("Msg").
            GetComponent<UILabel>();
        msg.maxLineCount = (int)Mathf.Ceil(msg.text.Length/45f);
        msg.bottomAnchor.absolute = -60-msg.maxLineCount*14;
        GetComponent<UIWidget>().height = 120+msg.maxLineCount*14+10;
        // Lets anchored children recompute their positions against the new sizes.
        SendMessage("UpdateAnchors");
    }
    
    void OnClickOkay() {
        if (onSubmit != null) {
            onSubmit();
        }
        Destroy(gameObject);
    }
    
    /// <summary>
    /// Also used by the title-bar close button, so closing counts as cancel.
    /// </summary>
    void OnClickCancel() {
        if (onCancel != null) {
            onCancel();
        }
        Destroy(gameObject);
    }
    
    void OnDestroy() {
        UICamera.filterEventNotifyByTag.Remove("PopUpMessage");
        PanelForOverlay.HideShadow();
    }
    
    void Start () {
        UICamera.filterEventNotifyByTag.Add("PopUpMessage");
        
        EventDelegate.Add(transform.Find("Panel").Find("Update now").
                GetComponent<UIButton>().onClick, 
            OnClickOkay);
        
        EventDelegate.Add(transform.Find("Panel").Find("Not now").
                GetComponent<UIButton>().onClick, 
            OnClickCancel);
        
        transform.Find("Panel").Find("Title").Find("Close").
            GetComponent<UIEventListener>().
            onClick += delegate(GameObject obj) {
                OnClickCancel();
            };
        
        PanelForOverlay.ShowShadow();
    }
}
