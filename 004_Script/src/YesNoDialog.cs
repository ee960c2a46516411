/*
 * Base class for modal yes/no dialogs, configured from YesNoDialogInitializationData and reporting
 * through OnSubmit (true for yes, false for no) and OnCancel. Init with the data sets the texts,
 * which size the message area and lay out the two buttons. Start then parents the dialog under the
 * chosen overlay panel, raises the injected shadow that blocks input beneath it, and wires the
 * buttons and keyboard shortcuts. Each choice invokes its event and destroys the dialog.
 * Subclasses add controls by overriding InitEventHandler and calling the base.
 */
using Cysharp.Threading.Tasks;
using JetBrains.Annotations;
using Script.UI_Script;
using Script.UI_Script.PopUpDialog;
using UnityEngine;
using Zenject;

public class YesNoDialog : MonoBehaviour
{
    [SerializeField]
    protected UILabel _labelTitle;
    [SerializeField]
    protected UILabel _labelMsg;
    [SerializeField]
    protected UILabel _labelYes;
    [SerializeField]
    protected UILabel _labelNo;
    [SerializeField]
    protected UIWidget _widgetMain;
    [SerializeField]
    protected UIWidget _widgetYes;
    [SerializeField]
    protected UIWidget _widgetNo;
    [SerializeField]
    protected UIButton _buttonYes;
    [SerializeField]
    protected UIButton _buttonNo;
    [SerializeField]
    protected UIPanel _panelMain;
    [SerializeField]
    protected UIEventListener _eventListenerClose;

	/// <summary>
	/// Injected through Init; Start and OnDestroy both use it.
	/// </summary>
	protected OverlayShadowPanelRoot _overlayShadowPanelRoot;

	[CanBeNull]
	public event System.Action<bool> OnSubmit;
	[CanBeNull]
	public event System.Action OnCancel;

	/// <summary>
	/// Extra units between message lines, also added to each line's height in AdjustHeight.
	/// </summary>
	protected int SpaceY;
	/// <summary>
	/// Set from the initialization data; any value other than PanelForOverlay selects
	/// PanelForOverlayDepth1.
	/// </summary>
	protected PanelForOverlayT PanelForOverlay;
	protected bool _centerAlign;

	[Inject]
	public void Init(OverlayShadowPanelRoot overlayShadowPanelRoot)
	{
		_overlayShadowPanelRoot = overlayShadowPanelRoot;
	}

	/// <summary>
	/// Expects Init with the data to have run first, because PanelForOverlay and _centerAlign are
	/// read here.
	/// </summary>
	protected virtual void Start()
    {
		AdjustLayout();
	    
	    GameObject gameObjectForOverlay = null;
	    if (PanelForOverlay == PanelForOverlayT.PanelForOverlay) {
		    gameObjectForOverlay = GameObject.Find("PanelForOverlay");
	    }
	    else {
		    gameObjectForOverlay = 
			    GameObject.Find("PanelForOverlayDepth1");
	    }
	    
	    if (gameObjectForOverlay != null) {
		    transform.SetParent(
			    gameObjectForOverlay.transform);
	    }
	    transform.localScale = Vector3.one;
	    transform.localPosition = Vector3.zero;
	    
	    BlockUIInput(gameObjectForOverlay);
	    
	    UIDragObject uiDragObject = GetComponent<UIDragObject>();
	    uiDragObject.restrictWithinPanel = true;
	    uiDragObject.contentRect = GetComponent<UIWidget>();
	    uiDragObject.panelRegion = UIRoot.list[0].GetComponent<UIPanel>();

        if (_centerAlign)
        {
            _labelMsg.alignment = NGUIText.Alignment.Center;
        }

		// Keeps the dialog's panel two depths above the overlay panel.
		_panelMain.depth = gameObjectForOverlay.GetComponent<UIPanel>().depth + 2;

	    InitEventHandler();
    }

	protected void BlockUIInput(GameObject gameObjectForOverlay)
	{
		var overlayDepth = 0;
		if (gameObjectForOverlay != null) {
			overlayDepth = gameObjectForOverlay.GetComponent<UIPanel>().depth;
		}
		var wallDepth = _widgetMain.depth + overlayDepth - 1;
		_overlayShadowPanelRoot.Show(wallDepth, tag, true);
	}

	/// <summary>
	/// SpaceY is assigned first because the Text setter's height calculation reads it; this must
	/// run before Start to affect the overlay choice and the alignment.
	/// </summary>
	public void Init(YesNoDialogInitializationData initializationData)
	{
		SpaceY = initializationData.SpaceY;
		Text = initializationData.Text;
		Title = initializationData.Title;
		YesText = initializationData.YesText;
		NoText = initializationData.NoText;
		_centerAlign = initializationData.CenterAlign;
        PanelForOverlay = initializationData.PanelForOverlay;
		AdjustLayout();
	}

    protected string Title 
    {
	    set => _labelTitle.text = value;
    }

    protected string Text 
    {
		set {
			_labelMsg.text = value;
			AdjustHeight();
		}
    }

    protected string YesText 
    {
	    set => _labelYes.text = value;
    }

    protected string NoText 
    {
	    set => _labelNo.text = value;
    }

	/// <summary>
	/// Counts lines for each newline-separated segment at 45 characters per line. For example,
	/// segments of 50 and 10 characters give 2+1=3 lines; with SpaceY 2 each line takes 16 units,
	/// so the bottom anchor is -108 and the height is 120+48+16=184. An empty message still counts
	/// as one line.
	/// </summary>
	protected void AdjustHeight() 
    {
		var numLine = 0;
		foreach (var line in _labelMsg.text.Split('\n')) 
        {
			numLine += (int)Mathf.Ceil(line.Length/45f);
		}
		_labelMsg.maxLineCount = Mathf.Max(1, numLine);
		_labelMsg.bottomAnchor.absolute = -60 - _labelMsg.maxLineCount * (14+SpaceY);
		_widgetMain.height = 120 + _labelMsg.maxLineCount * (14+SpaceY) + 16;
		_labelMsg.spacingY = SpaceY;
		SendMessage("UpdateAnchors");
	}

	/// <summary>
	/// Places the Yes button at the right and the No button 12 units to its left, each as wide as
	/// its printed caption plus 40. The remainder is added to keep offsets even, so a 51-unit
	/// caption gives -91, adjusted to -92.
	/// </summary>
	protected void AdjustLayout()
	{
		// Loads the label's font settings into NGUIText so that CalculatePrintedSize measures with
		// them.
		_labelYes.UpdateNGUIText();
		_widgetYes.leftAnchor.absolute = -(int)(NGUIText.CalculatePrintedSize(_labelYes.text).x + 10 + 30);
		_widgetYes.leftAnchor.absolute += _widgetYes.leftAnchor.absolute%2;
		_widgetNo.rightAnchor.absolute = _widgetYes.leftAnchor.absolute - 12;

		_labelNo.UpdateNGUIText();
		_widgetNo.leftAnchor.absolute = _widgetNo.rightAnchor.absolute - (int)(NGUIText.CalculatePrintedSize(_labelNo.text).x + 10 + 30);
		_widgetNo.leftAnchor.absolute += _widgetNo.leftAnchor.absolute%2;
		SendMessage("UpdateAnchors");
	}

    protected void OnClickOkay()
    {
        OnSubmit?.Invoke(true);

	    Destroy(gameObject);
    }

    protected void OnClickNo()
    {
	    OnSubmit?.Invoke(false);
	    
	    Destroy(gameObject);
    }

    protected void OnClickCancel()
    {
		OnCancel?.Invoke();
        Destroy(gameObject);
    }

    /// <summary>
    /// Removing the handler from the manager it was never added to does nothing.
    /// </summary>
    protected void OnDestroy()
    {
	    _overlayShadowPanelRoot.Hide();
	    
	    KeyboardShortCutManager.onKey -= HandleOnKey;
	    Ins_KeyboardShortCutManager.onKey -= HandleOnKey;
    }

    protected virtual void InitEventHandler()
    {
        EventDelegate.Add(_buttonYes.onClick, OnClickOkay);

        EventDelegate.Add(_buttonNo.onClick, OnClickNo);

        _eventListenerClose.onClick += delegate(GameObject obj) {
	        OnClickCancel();
        };
        
        // Subscribes to only one manager, preferring KeyboardShortCutManager when both exist.
        if (KeyboardShortCutManager.current != null) {
	        KeyboardShortCutManager.onKey += 
		        HandleOnKey;
        }else if(Ins_KeyboardShortCutManager.current != null){
	        Ins_KeyboardShortCutManager.onKey += HandleOnKey;
        }
    }
    
    /// <summary>
    /// Marks each key as handled, including ignored ones. Nothing happens while a modifier is held;
    /// Y answers yes, N answers no, and Escape or C cancels.
    /// </summary>
    protected void HandleOnKey(KeyCode keyCode) {
        KeyboardShortCutManager.IsKeyHandled = true;
        
        if (KeyboardShortCutManager.IsShift || 
            KeyboardShortCutManager.IsCommand || 
            KeyboardShortCutManager.IsCtrl || 
            KeyboardShortCutManager.IsAlt) {
            return;
        }
        
        switch (keyCode) {
            case KeyCode.Y: 
                OnClickOkay();
                break;
            case KeyCode.N: 
                OnClickNo();
                break;
            case KeyCode.Escape: 
                OnClickCancel();
                break;
            case KeyCode.C: 
                OnClickCancel();
                break;
            default:
                break;
        }
    }
}
