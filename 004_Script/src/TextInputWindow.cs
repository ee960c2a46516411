/*
 * Shows a modal text-entry dialog from a prefab, places it under an overlay panel, and passes the
 * entered text to onSubmit once it passes an optional textChecker. Instantiate creates the object
 * and fills its labels through the setters. Start then finds the input field and wires the Okay
 * button and the field's submit to OnClickOkay, makes the title-bar close button destroy the
 * window, and turns on the shared overlay shadow. While the window is open, the PopUpDialog tag
 * sits in UICamera's event filter, and OnDestroy removes it and hides the shadow, so the window
 * must be destroyed to undo Start's global changes.
 */
using UnityEngine;

public class TextInputWindow : MonoBehaviour {
    
    /// <summary>
    /// Format for the rejection message, where {0} receives the entered text; when this is null or
    /// empty, a fixed message is built instead.
    /// </summary>
    public string textCheckerFailureMessageFormat = "{0} is already used.";
    /// <summary>
    /// Validator run by OnClickOkay; returning false keeps the window open and shows an error, and
    /// when null any text is accepted.
    /// </summary>
    public TextInputWindow.StringBoolDelegate textChecker;
    /// <summary>
    /// Receives the accepted text just before the window is destroyed.
    /// </summary>
    public TextInputWindow.StringDelegate onSubmit;

    public UIInput inputText;

    /// <summary>
    /// Empty arguments leave the prefab's own texts in place; overlayIndex 0 parents under
    /// PanelForOverlay and any other value uses PanelForOverlayDepth1.
    /// </summary>
    public static TextInputWindow Instantiate(string label="",
        string title="",
        string defaultText="",
        int overlayIndex=0) {
        GameObject textInputWindow = (GameObject)Object.Instantiate(
            Resources.Load("UI Elements/TextInputWindow"));
        TextInputWindow textInputWindowScript = 
            textInputWindow.GetComponent<TextInputWindow>();
        
        if (!string.IsNullOrEmpty(label)) {
            textInputWindowScript.Message = label;
        }
        
        if (!string.IsNullOrEmpty(title)) {
            textInputWindowScript.Title = title;
        }
        
        if (!string.IsNullOrEmpty(defaultText)) {
            textInputWindowScript.DefaultText = defaultText;
        }
        
        GameObject gameObjectForOverlay=null;
        if (overlayIndex == 0) {
            gameObjectForOverlay = GameObject.Find("PanelForOverlay");
        } else {
            gameObjectForOverlay = 
                GameObject.Find("PanelForOverlayDepth1");
        }
        
        if (gameObjectForOverlay != null) {
            textInputWindow.transform.SetParent(
                gameObjectForOverlay.transform);
        }
        // Reset after reparenting so the window sits at scale 1 in the centre of its parent,
        // whether or not an overlay panel was found.
        textInputWindow.transform.localScale = Vector3.one;
        textInputWindow.transform.localPosition = Vector3.zero;
        
        // Dragging is kept within the first UIRoot's panel, so the prefab must carry UIDragObject
        // and UIWidget components.
        UIDragObject uiDragObject = textInputWindow.GetComponent<UIDragObject>();
        uiDragObject.restrictWithinPanel = true;
        uiDragObject.contentRect = textInputWindow.GetComponent<UIWidget>();
        uiDragObject.panelRegion = UIRoot.list[0].GetComponent<UIPanel>();
        return textInputWindowScript;
    }

    public delegate bool StringBoolDelegate(string text);

    public delegate void StringDelegate(string text);

    /// <summary>
    /// A null value hides the error label; any other value, including an empty string, shows it.
    /// </summary>
    public string ErrorMsg {
        set {
            UILabel uiLabel = transform.Find("Panel").Find("ErrorMsg").
                GetComponent<UILabel>();
            if (value != null) {
                uiLabel.enabled = true;
            }
            else {
                uiLabel.enabled = false;
            }
            
            uiLabel.text = value;
        }
    }

    /// <summary>
    /// Sets both the placeholder and the current value, so the field opens pre-filled with this
    /// text.
    /// </summary>
    public string DefaultText {
        set {
            inputText.defaultText = value;
            inputText.value = value;
        }
    }

    public string Title {
        set {
            transform.Find("Panel").Find("Title").Find("Label").
                GetComponent<UILabel>().text = value;
        }
    }

    public string Message {
        set {
            transform.Find("Panel").Find("Label").
                GetComponent<UILabel>().text = value;
        }
    }

    /// <summary>
    /// Text equal to the default text, ignoring case and surrounding spaces, is accepted even if
    /// textChecker rejects it; for example, default "Box" and entry " box " pass. On rejection the
    /// window stays open and shows the error message.
    /// </summary>
    void OnClickOkay() {
        if (textChecker != null) {
            if (textChecker(inputText.value) 
                || inputText.value.Trim().ToLower().Equals(inputText.defaultText.Trim().ToLower())) {
                if (onSubmit != null) {
                    onSubmit(inputText.value);
                }
                Destroy(gameObject);
            }
            else {
                if (string.IsNullOrEmpty(textCheckerFailureMessageFormat)) {
                    ErrorMsg = inputText.value + " is already used.";
                }
                else {
                    ErrorMsg = string.Format(
                        textCheckerFailureMessageFormat, 
                        inputText.value);
                }
            }
        }
        else {
            if (onSubmit != null) {
                onSubmit(inputText.value);
            }
            Destroy(gameObject);
        }   
    }

    /// <summary>
    /// Undoes the filter tag and the shadow added in Start, however the window was closed.
    /// </summary>
    void OnDestroy() {
        UICamera.filterEventNotifyByTag.Remove("PopUpDialog");
        PanelForOverlay.HideShadow();
    }

    /// <summary>
    /// Runs after Instantiate has returned, so the caller has already had the chance to set the
    /// delegates.
    /// </summary>
    void Start () {
        UICamera.filterEventNotifyByTag.Add("PopUpDialog");

        inputText = transform.Find("Panel").Find("textInputField").
            GetComponent<UIInput>();
        inputText.selectAllTextOnFocus = true;
        // Focuses the field with its text selected, so typing replaces the default text.
        inputText.isSelected = true;

        EventDelegate.Add(transform.Find("Panel").Find("Okay").
                GetComponent<UIButton>().onClick, 
            OnClickOkay);
        // Pressing submit in the field behaves the same as clicking Okay.
        EventDelegate.Add(inputText.onSubmit, 
            OnClickOkay);

        // Closing through the title bar destroys the window without calling onSubmit.
        transform.Find("Panel").Find("Title").Find("Close").
            GetComponent<UIEventListener>().
            onClick += delegate(GameObject obj) {
                Destroy(gameObject);
            };

        PanelForOverlay.ShowShadow();
    }
}
