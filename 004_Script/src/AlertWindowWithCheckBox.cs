/*
 * Loads a modal alert from a Resources prefab with a title, a message and one checkbox, and
 * reports the result through onSubmit as (isYes, isChecked). Awake looks up the child labels and
 * buttons by fixed child names and wires the handlers. Start shows the overlay shadow and adds the
 * "PopUpMessage" event filter tag, and OnDestroy undoes both. Okay, or the title's Close button as
 * cancel, calls onSubmit and then destroys the window.
 */
using UnityEngine;
using System.Collections.Generic;

public class AlertWindowWithCheckBox : MonoBehaviour
{
    public delegate void BoolBoolDelegate(bool isYes, bool isChecked);
    public BoolBoolDelegate onSubmit;

    // instantiate dialog window

    public static AlertWindowWithCheckBox Instantiate(string msg = "", string title = "", string checkBoxMsg = "", bool checkBoxValue = false)
    {
        // The prefab path under Resources is fixed.
        GameObject prefab = Resources.Load("UI Elements/AlertWindowWithCheckBox") as GameObject;
        // For an active prefab, Awake runs during Instantiate, so the label references are set
        // before the setters below use them.
        GameObject go = Instantiate(prefab) as GameObject;
        AlertWindowWithCheckBox dialog = go.GetComponent<AlertWindowWithCheckBox>();

        // Empty arguments keep the text already in the prefab.
        if (!string.IsNullOrEmpty(msg))
            dialog.setMessage(msg);

        if (!string.IsNullOrEmpty(title))
            dialog.setTitle(title);

        if (!string.IsNullOrEmpty(checkBoxMsg))
            dialog.setCheckBoxMessage(checkBoxMsg);

        // Always applied, so the sprite matches isChecked even when the default false is passed.
        dialog.setCheckBoxValue(checkBoxValue);

        var panelForOverlay = GameObject.Find("PanelForOverlay");

        // If the overlay panel is missing, the window stays at the scene root.
        if (panelForOverlay != null)
            go.transform.SetParent(panelForOverlay.transform);
        
        // Reset after parenting, because SetParent keeps the world position by default and would
        // leave an arbitrary local offset and scale.
        go.transform.localScale = Vector3.one;
        go.transform.localPosition = Vector3.zero;

        return dialog;
    }

    private UILabel uiTitle;
    private UILabel uiMessage;
    private UILabel uiCheckBoxMessage;
    private UISprite uiCheckBoxValue;

    private bool isChecked;

    private UIEventListener uiCheckBoxEventListener;
    private UIButton uiOkay;

    void getChildComponents()
    {
        // Every lookup below assumes the prefab hierarchy Panel/Title/Label, Msg, CheckBox/Label,
        // CheckBox/Value and Okay; a renamed child would fail here.
        Transform panel = transform.Find("Panel");
        uiTitle = panel.transform.Find("Title").Find("Label").GetComponent<UILabel>();
        uiMessage = panel.transform.Find("Msg").GetComponent<UILabel>();

        Transform checkBox = panel.transform.Find("CheckBox");
        uiCheckBoxMessage = checkBox.Find("Label").GetComponent<UILabel>();
        uiCheckBoxValue = checkBox.Find("Value").GetComponent<UISprite>();
        uiCheckBoxEventListener = checkBox.Find("Value").GetComponent<UIEventListener>();

        uiOkay = panel.transform.Find("Okay").GetComponent<UIButton>();
    }

    void initEventHandler()
    {
        EventDelegate.Add(uiOkay.onClick, OnClickOkay);

        uiCheckBoxEventListener.onClick += delegate(GameObject obj)
        {
            toggleCheckBox();
        };

        // The Close button counts as a cancel, not as Okay.
        transform.Find("Panel").Find("Title").Find("Close").GetComponent<UIEventListener>().onClick += delegate(GameObject obj)
        {
            OnClickCancel();
        };        
    }

    void setTitle(string value)
    {
        uiTitle.text = value;
    }

    void setMessage(string value)
    {
        uiMessage.text = value;

        adjustHeight();
    }

    void setCheckBoxMessage(string value)
    {
        uiCheckBoxMessage.text = value;

        adjustHeight();
    }

    /// <summary>
    /// The flag and the sprite name are set together, so the shown state always matches what
    /// onSubmit reports.
    /// </summary>
    void setCheckBoxValue(bool value)
    {
        isChecked = value;

        if (isChecked == true)
        {
            uiCheckBoxValue.spriteName = "checkbox-checked";
        }
        else
        {
            uiCheckBoxValue.spriteName = "checkbox-unchecked";
        }
    }

    void toggleCheckBox()
    {
        setCheckBoxValue(!isChecked);
    }

    /// <summary>
    /// Height is 140 plus 14 for each started block of 45 message characters. For example, 100
    /// characters gives ceil(2.23)=3 and 140+42=182. Only the message length counts, even when the
    /// call comes from setCheckBoxMessage.
    /// </summary>
    void adjustHeight()
    {
        GetComponent<UIWidget>().height = 140 + (int)Mathf.Ceil(uiMessage.text.Length / 45f) * 14;
    }

    void OnClickOkay()
    {
        if (onSubmit != null)
            onSubmit(true, isChecked);


        Destroy(gameObject);
    }

    void OnClickCancel()
    {
        // Cancel still passes the current checkbox state, with isYes false.
        if (onSubmit != null)
            onSubmit(false, isChecked);

        // Destroying the window runs OnDestroy, which removes the tag and hides the shadow.
        Destroy(gameObject);
    }

    void OnDestroy()
    {
        UICamera.filterEventNotifyByTag.Remove("PopUpMessage");

        PanelForOverlay.HideShadow();
    }

    void Awake()
    {
        getChildComponents();

        initEventHandler();
    }

    void Start()
    {
        // Added here and removed in OnDestroy, so each window that starts adds one entry and
        // removes one.
        UICamera.filterEventNotifyByTag.Add("PopUpMessage");
        
        PanelForOverlay.ShowShadow();
    }
}
