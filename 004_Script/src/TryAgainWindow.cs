/*
 * Shows a modal retry prompt from a prefab, parented under PanelForOverlay, that reports the
 * user's choice through onSubmit and then destroys itself. Start wires the TryAgain button to
 * report true and the title-bar close button to report false. Cancel closes the window without
 * calling onSubmit. Start adds the PopUpMessage tag to UICamera's event filter and shows the
 * overlay shadow, and OnDestroy reverses both.
 */
using UnityEngine;

public class TryAgainWindow : MonoBehaviour {
    public TryAgainWindow.BoolDelegate onSubmit;

    /// <summary>
    /// An empty msg or title keeps the prefab's text; the window is reset to unit scale at the
    /// parent's centre, and dragging is kept within the first UIRoot's panel.
    /// </summary>
    public static TryAgainWindow Instantiate(string msg="", string title="") {
        GameObject tryAgainWindow = (GameObject)Object.Instantiate(
            Resources.Load("UI Elements/TryAgainWindow"));
        TryAgainWindow dialog = 
            tryAgainWindow.GetComponent<TryAgainWindow>();
        if (!string.IsNullOrEmpty(msg)) {
            dialog.Text = msg;
        }
        if (!string.IsNullOrEmpty(title)) {
            dialog.Title = title;
        }
        
        GameObject gameObjectForOverlay = 
            GameObject.Find("PanelForOverlay");
        if (gameObjectForOverlay != null) {
            tryAgainWindow.transform.SetParent(
                gameObjectForOverlay.transform);
        }
        tryAgainWindow.transform.localScale = Vector3.one;
        tryAgainWindow.transform.localPosition = Vector3.zero;
        
        UIDragObject uiDragObject = tryAgainWindow.GetComponent<UIDragObject>();
        uiDragObject.restrictWithinPanel = true;
        uiDragObject.contentRect = tryAgainWindow.GetComponent<UIWidget>();
        uiDragObject.panelRegion = 
            UIRoot.list[0].GetComponent<UIPanel>();
        
        return dialog;
    }

    /// <summary>
    /// Receives true for retry and false for closing through the title bar.
    /// </summary>
    public delegate void BoolDelegate(bool value);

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
        }
    }

    void OnClickOkay() {
        if (onSubmit != null) {
            onSubmit(true);
        }
        Destroy(gameObject);
    }

    void OnClickClose() {
        if (onSubmit != null) {
            onSubmit(false);
        }
        Destroy(gameObject);
    }

    /// <summary>
    /// Unlike the close button, Cancel gives the caller no callback.
    /// </summary>
    void OnClickCancel() {
        Destroy(gameObject);
    }

    /// <summary>
    /// Pairs with the tag and the shadow set in Start.
    /// </summary>
    void OnDestroy() {
        UICamera.filterEventNotifyByTag.Remove("PopUpMessage");
        PanelForOverlay.HideShadow();
    }
    
    void Start () {
        UICamera.filterEventNotifyByTag.Add("PopUpMessage");

        EventDelegate.Add(transform.Find("Panel").Find("TryAgain").
                GetComponent<UIButton>().onClick, 
            OnClickOkay);

        EventDelegate.Add(transform.Find("Panel").Find("Cancel").
                GetComponent<UIButton>().onClick, 
            OnClickCancel);
        
        transform.Find("Panel").Find("Title").Find("Close").
            GetComponent<UIEventListener>().
            onClick += delegate(GameObject obj) {
                OnClickClose();
            };
        
        PanelForOverlay.ShowShadow();
    }
}
