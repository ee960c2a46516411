/*
 * Asks the user to confirm locking a given set of selectable items, and on Okay locks them through
 * the hiding service as one new undo action. Zenject creates the dialog through its Factory and
 * calls Init with the preferences, the hiding service, the shadow panel and the items. Awake then
 * parents the dialog under the depth-1 overlay panel and shows the shadow just beneath it, and
 * Start wires the buttons and keyboard shortcuts. A Don't Show Again toggle flips a stored
 * preference, and OnDestroy hides the shadow and drops the key handler.
 */
using Script.Preference;
using Script.Preference.PreferenceTypes;
using Script.Services;
using Script.UndoRedo;
using System.Collections.Generic;
using UnityEngine;
using Zenject;

public class LockReferenceImageDialog : MonoBehaviour
{
    /// <summary>
    /// The factory takes the items to lock; Zenject passes them on to Init as selectableList.
    /// </summary>
    public class Factory : PlaceholderFactory<IEnumerable<ISelectable>, LockReferenceImageDialog> { }

    [SerializeField]
    private UIButton _buttonOkay;
    [SerializeField]
    private UIButton _buttonCancel;
    [SerializeField]
    private SBButton _buttonDontShowAgain;
    [SerializeField]
    private SBButton _buttonClose;
    [SerializeField]
    private UIDragObject _dragObject;
    [SerializeField]
    private UIWidget _widget;

    private IReferenceImagePreferences _referenceImagePreferences;
    private ISelectableHidingService _selectableHidingService;
    private OverlayShadowPanelRoot _overlayShadowPanelRoot;
    /// <summary>
    /// The items to lock, as given to the factory.
    /// </summary>
    private IEnumerable<ISelectable> _selectableList;

    private const string k_OverlayRootGameObjectName = "PanelForOverlayDepth1";
    private GameObject _gameObjectForOverlay;

    /// <summary>
    /// Zenject calls this before Awake runs, and Awake relies on _overlayShadowPanelRoot being set
    /// here.
    /// </summary>
    [Inject]
    public void Init(
        IReferenceImagePreferences referenceImagePreferences,
        ISelectableHidingService selectableHidingService,
        OverlayShadowPanelRoot overlayShadowPanelRoot,
        IEnumerable<ISelectable> selectableList)
    {
        _referenceImagePreferences = referenceImagePreferences;
        _selectableHidingService = selectableHidingService;
        _overlayShadowPanelRoot = overlayShadowPanelRoot;
        _selectableList = selectableList;
    }

    private void Awake()
    {
        // Find PanelForOverlay if it exists and set parent to it
        _gameObjectForOverlay = GameObject.Find(k_OverlayRootGameObjectName);
        if (_gameObjectForOverlay != null)
        {
            transform.SetParent(_gameObjectForOverlay.transform);
        }

        transform.localScale = Vector3.one;
        transform.localPosition = Vector3.zero;

        // The Overlay shadow panel is associated with the UIRoot so we need to push up our depths by the depth of our
        // parent panel.
        int parentPanelDepth = 0;
        if (_gameObjectForOverlay != null)
        {
            parentPanelDepth = _gameObjectForOverlay.GetComponent<UIPanel>().depth;
        }
        // One below the dialog's effective depth, so the shadow draws under it. For example,
        // widget depth 5 under a parent panel at depth 10 gives 14.
        int panelDepth = _widget.depth + parentPanelDepth - 1;

        _overlayShadowPanelRoot.Show(panelDepth, tag, true);

        // Set up view dragging
        _dragObject.restrictWithinPanel = true;
        _dragObject.contentRect = _widget;
        _dragObject.panelRegion = UIRoot.list[0].GetComponent<UIPanel>();
    }

    private void Start()
    {
        EventDelegate.Add(_buttonClose.onClick, HandleCancel);
        EventDelegate.Add(_buttonOkay.onClick, HandleOkay);
        EventDelegate.Add(_buttonCancel.onClick, HandleCancel);
        EventDelegate.Add(_buttonDontShowAgain.onClick, HandleClickDontShowAgain);

        // The checkbox shows the inverse of ShowLockExplanation: checked means the explanation is
        // turned off.
        _buttonDontShowAgain.IsChecked = !_referenceImagePreferences.ShowLockExplanation.Value;
        KeyboardShortCutManager.onKey += HandleOnKey;
    }

    private void HandleOnKey(KeyCode keyCode)
    {
        // Marks the key as consumed before the modifier check, so modified keys are also swallowed
        // while the dialog is open.
        KeyboardShortCutManager.IsKeyHandled = true;

        if (KeyboardShortCutManager.IsShift || KeyboardShortCutManager.IsCommand || KeyboardShortCutManager.IsCtrl || KeyboardShortCutManager.IsAlt)
            return;

        switch (keyCode)
        {
            case KeyCode.Escape:
            case KeyCode.C:
            case KeyCode.N:
                HandleCancel();
                break;

            case KeyCode.Y:
            case KeyCode.Return:
                HandleOkay();
                break;
        }
    }

    private void OnDestroy()
    {
        _overlayShadowPanelRoot.Hide();
        KeyboardShortCutManager.onKey -= HandleOnKey;
    }

    private void HandleOkay()
    {
        // Unsubscribing right away keeps a further key press from reaching the handler before
        // Destroy takes effect. OnDestroy removes it again, and removing a handler that is already
        // gone does nothing.
        KeyboardShortCutManager.onKey -= HandleOnKey;
        _selectableHidingService.SetSelectablesLocked(_selectableList, true, UndoType.NewAction);

        Destroy(gameObject);
    }

    private void HandleCancel()
    {
        KeyboardShortCutManager.onKey -= HandleOnKey;
        Destroy(gameObject);
    }

    private void HandleClickDontShowAgain()
    {
        // Re-reads the value after Toggle, so the checkbox follows the stored preference.
        _referenceImagePreferences.ShowLockExplanation.Toggle();
        _buttonDontShowAgain.IsChecked = !_referenceImagePreferences.ShowLockExplanation.Value;
    }
}
