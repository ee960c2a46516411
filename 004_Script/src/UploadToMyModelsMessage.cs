/*
 * Shows a single confirmation that a model was uploaded, with a button that opens a web page and a
 * close button that dismisses it. Instantiate reuses the open instance in current or builds a new
 * one from a prefab under PanelForOverlay. ModelName then writes the message and resizes the
 * window. Start looks up the controls, wires the buttons, adds the PopUpDialog event filter tag
 * and shows the overlay shadow, and OnDestroy undoes these and clears current.
 */
using UnityEngine;

public class UploadToMyModelsMessage : MonoBehaviour
{
    private          UIButton                         dismissButton;
    private          UIButton                         goViewButton;
    private          UILabel                          label;
    public static UploadToMyModelsMessage             current;
    public        UploadToMyModelsMessage.VoidDelegate onGoView;

    /// <summary>
    /// Returns the existing message if one is open, so repeated uploads do not stack windows.
    /// </summary>
    public static UploadToMyModelsMessage Instantiate()
    {
        if (current != null)
            return current;

        var dialog =
            (GameObject)Instantiate(Resources.Load("UI Elements/UploadToMyBaseplateMessage"));
        var dialogScript =
            dialog.GetComponent<UploadToMyModelsMessage>();

        var gameObjectForOverlay = GameObject.Find("PanelForOverlay");
        if (gameObjectForOverlay != null)
            dialog.transform.SetParent(gameObjectForOverlay.transform);
        dialog.transform.localScale = Vector3.one;
        dialog.transform.localPosition = Vector3.zero;

        var uiDragObject = dialog.GetComponent<UIDragObject>();
        uiDragObject.restrictWithinPanel = true;
        uiDragObject.contentRect = dialog.GetComponent<UIWidget>();
        uiDragObject.panelRegion =
            UIRoot.list[0].GetComponent<UIPanel>();

        current = dialogScript;

        return dialogScript;
    }

    public delegate void VoidDelegate();

    public string ModelName
    {
        set
        {
            // The setter usually runs before Start, so the label is looked up here on demand.
            if (label == null)
                getComponents();
            label.text = "\"" + value + "\" was successfully uploaded to My Studio.";
            adjustHeight();
        }
    }

    /// <summary>
    /// Uses the same 45-characters-per-line estimate as the other dialogs without the extra 10
    /// units: 90 characters give 2 lines, an anchor of -88 and a height of 148.
    /// </summary>
    private void adjustHeight()
    {
        var msg = transform.Find("Panel").Find("Msg").GetComponent<UILabel>();
        msg.maxLineCount = (int)Mathf.Ceil(msg.text.Length / 45f);
        msg.bottomAnchor.absolute = -60 - msg.maxLineCount * 14;
        GetComponent<UIWidget>().height = 120 + msg.maxLineCount * 14;
        SendMessage("UpdateAnchors");
    }

    /// <summary>
    /// Opens the web page in the browser and closes the message.
    /// </summary>
    private void OnGoView()
    {
        Application.OpenURL("https://www.modelhub.example/v2/build/baseplate.page");

        Destroy(gameObject);
    }

    private void OnDismiss()
    {
        Destroy(gameObject);
    }

    private void OnDestroy()
    {
        UICamera.filterEventNotifyByTag.Remove("PopUpDialog");
        current = null;
        PanelForOverlay.HideShadow();
    }

    private void getComponents()
    {
        var panel = transform.Find("Panel");
        label = panel.Find("Msg").GetComponent<UILabel>();
        goViewButton = panel.Find("Okay").GetComponent<UIButton>();
    }

    private void initEventHandler()
    {
        EventDelegate.Add(goViewButton.onClick, OnGoView);

        // The title-bar close button only dismisses the message.
        transform.Find("Panel").Find("Title").Find("Close").
            GetComponent<UIEventListener>().
            onClick += delegate { OnDismiss(); };
    }

    private void Start()
    {
        getComponents();
        initEventHandler();

        UICamera.filterEventNotifyByTag.Add("PopUpDialog");
        PanelForOverlay.ShowShadow();
    }
}
