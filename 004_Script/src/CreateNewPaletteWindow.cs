/*
 * Builds and runs a modal popup that asks for a new palette name and a palette type, then passes
 * both to a caller-supplied callback. The static Instantiate loads the prefab, fills in its text,
 * places it on the overlay panel and makes it draggable; Start then wires the Okay button, the
 * input field's submit and the Close button, and shows the overlay shadow, which OnDestroy hides
 * again. The optional textChecker callback decides whether a typed name is accepted; a rejected
 * name keeps the window open and shows an error line instead.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CreateNewPaletteWindow : MonoBehaviour {
	/// <summary>
	/// Callback signature for onSubmit: the entered name and the palette type chosen on the tab
	/// control.
	/// </summary>
	public delegate void StringPaletteTypeTDelegate(string text, PaletteTypeT type);
	/// <summary>
	/// Signature for textChecker: returns true when the given name may be used.
	/// </summary>
	public delegate Boolean StringBoolDelegate(string text);

    [SerializeField]
    private UIButton _learnMoreButton;
    [SerializeField]
    private string _learnMoreHelpArticleURL;

    public enum PaletteTypeT
    {
        Brick = 0,
        Submodel = 1
    }

    /// <summary>
    /// Passing null hides the error label; any other value, including an empty string, enables it
    /// and shows the text.
    /// </summary>
    public String ErrorMsg
    {
        set
        {
            UILabel errorMsgLabel = transform.Find("Panel").Find("ErrorMsg").GetComponent<UILabel>();
            if (value == null)
            {       
                errorMsgLabel.enabled = false;
            }
            else
            {
                errorMsgLabel.enabled = true;
            }
            errorMsgLabel.text = value;
        }
    }

    /// <summary>
    /// Sets both the placeholder and the current value, so the field opens pre-filled. Instantiate
    /// calls this before Start runs, so it uses whatever inputText refers to at that moment.
    /// </summary>
    public String DefaultText {
        set
        {
            inputText.defaultText = value;
            inputText.value = value;
        }
    }

    public String Title {
        set
        {
            transform.Find("Panel").Find("Title").Find("Label").GetComponent<UILabel>().text = value;
        }
    }

    /// <summary>
    /// Composite format where {0} is replaced by the rejected name; if it is null or empty, a fixed
    /// English sentence is used instead.
    /// </summary>
    public string textCheckerFailureMessageFormat = "{0} is already used.";
    public UIInput inputText;
	public StringPaletteTypeTDelegate onSubmit;
	public StringBoolDelegate textChecker;

    public String Message {
        set {
            transform.Find("Panel").Find("Label").GetComponent<UILabel>().text = value;
        }
    }

    /// <summary>
    /// Each text argument is applied only when non-empty, so the prefab's own texts remain
    /// otherwise.
    /// </summary>
    public static CreateNewPaletteWindow Instantiate(String label = "", String title = "", String defaultText = "")
    {
        GameObject obj = Instantiate(Resources.Load("UI Elements/CreateNewPaletteWindow")) as GameObject;
        CreateNewPaletteWindow window = obj.GetComponent<CreateNewPaletteWindow>();
        if (!String.IsNullOrEmpty(label))
        {
            window.Message = label;
        }
        if (!String.IsNullOrEmpty(title))
        {
            window.Title = title;
        }
        if (!String.IsNullOrEmpty(defaultText))
        {
            window.DefaultText = defaultText;
        }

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
        // Dragging is limited to the first UIRoot's panel.
        dragObj.panelRegion = UIRoot.list[0].GetComponent<UIPanel>();

        return window;
    }

    void OnClickOkay()
    {
        // If name new panel is editted then validate
        if (textChecker != null)
        {
            // A name passes if the checker accepts it or if it matches the default text ignoring
            // case and outer spaces. For example, with default "Palette 1", typing " palette 1 "
            // is accepted even if the checker rejects it.
            if (textChecker(inputText.value) || inputText.value.Trim().ToLower().Equals(inputText.defaultText.Trim().ToLower()))
            {
                if (onSubmit != null)
                {
                    // The active tab index is cast directly to the enum, so tab 0 gives Brick and
                    // tab 1 gives Submodel.
                    onSubmit(inputText.value, (PaletteTypeT)type_tabControl.ActivedTabIndex);
                }
                Destroy(gameObject);
            }
            else
            {
                if (String.IsNullOrEmpty(textCheckerFailureMessageFormat))
                {
                    ErrorMsg = inputText.value + " is already used.";
                }
                else {
                    ErrorMsg = String.Format(textCheckerFailureMessageFormat, inputText.value);
                }
            }
        }
        else
        {
            if (onSubmit != null)
            {
                onSubmit(inputText.value, (PaletteTypeT)type_tabControl.ActivedTabIndex);
            }
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Its active tab index selects the palette type passed to onSubmit.
    /// </summary>
    public SBTabControl type_tabControl;

    void OnDestroy()
    {
        // Undoes the tag added in Start; the shadow is likewise paired with ShowShadow there.
        UICamera.filterEventNotifyByTag.Remove("PopUpDialog");
        PanelForOverlay.HideShadow();
    }

	void Start () {
        UICamera.filterEventNotifyByTag.Add("PopUpDialog");
        // Rebinds inputText to the child field named textInputField, replacing any serialized
        // reference.
        inputText = transform.Find("Panel").Find("textInputField").GetComponent<UIInput>();
        inputText.selectAllTextOnFocus = true;
        inputText.isSelected = true;

        EventDelegate.Add(transform.Find("Panel").Find("Okay").GetComponent<UIButton>().onClick, OnClickOkay);

        // Pressing Enter in the field runs the same validation as the Okay button.
        EventDelegate.Add(inputText.onSubmit, OnClickOkay);
        transform.Find("Panel").Find("Title").Find("Close").GetComponent<UIEventListener>().onClick += (GameObject obj) =>
        {
            Destroy(gameObject);
        };

        EventDelegate.Add(_learnMoreButton.onClick, () => Application.OpenURL(_learnMoreHelpArticleURL));

        PanelForOverlay.ShowShadow();
	}
}
