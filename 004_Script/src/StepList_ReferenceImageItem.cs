/*
 * A row in the step list that shows one reference image, with a title label, colors and lock,
 * hide, overlay and trash buttons. Assigning ReferenceImageItemMeta links the row and its meta
 * both ways; the meta then watches the image and flags a refresh, and its UpdateState calls
 * UpdateAll here to redraw icons, text and colors. The row's buttons act on this image alone,
 * through a one-element sequence, while the context menu acts on the whole current selection.
 * Hover events from the row and its four buttons meet in one handler that decides which icons show
 * and which color state applies. Zenject supplies the services through Init, and Start registers
 * the event handlers.
 */
using System.Collections.Generic;
using System.Linq;
using Script.Preference;
using Script.Services;
using Script.Supports;
using Script.UndoRedo;
using UnityEngine;
using Zenject;

public class StepList_ReferenceImageItem : MonoBehaviour
{
    #region Fields

    [SerializeField]
    private SBButton          _lockButton;
    [SerializeField]
    private SBButton          _hideButton;
    [SerializeField]
    private SBButton          _trashButton;
    [SerializeField]
    private SBButton          _overlayButton;
    [SerializeField]
    private UILabel           _titleLabel;
    [SerializeField]
    private SBButtonColor     _backgroundColor;
    [SerializeField]
    private SBButtonColor     _titleLabelColor;

    /// <summary>
    /// True while the pointer is over the row or any of its buttons; UpdateActionIcons shows every
    /// action button while this is set.
    /// </summary>
    private bool                                       _isHover;
    /// <summary>
    /// Set in Start after the handlers are registered and cleared in OnDestroy; UpdateAll does
    /// nothing until it is set.
    /// </summary>
    private bool                                       _isStarted;
    private StepList_ReferenceImageItemMeta            _referenceImageItemMeta;

    private IReferenceImageService _referenceImageService;
    private ISelectableHidingService _selectableHidingService;
    private BelleMexWrapper _belleMexWrapper;
    private LockReferenceImageDialog.Factory _lockReferenceImageDialogFactory;
    private IReferenceImagePreferences _referenceImagePreferences;
    private IRenameableService _renameableService;
    /// <summary>
    /// Holds just this row's image, so the single-image button handlers can call services that take
    /// a collection; it is rebuilt whenever the meta changes and is null when there is none.
    /// </summary>
    private IEnumerable<ReferenceImage> _referenceImagesEnumerable;
    
    #endregion
    
    public ReferenceImage ReferenceImage => _referenceImageItemMeta?.ReferenceImage;
    
    public StepList_ReferenceImageItemMeta ReferenceImageItemMeta
    {
        get => _referenceImageItemMeta;
        // Keeps the row–meta link two-way: the old meta is detached only if it still points at
        // this row, so a meta already taken over by another row keeps that link; the new meta is
        // then attached and flagged for a refresh.
        set
        {
            if (_referenceImageItemMeta == value)
                return;

            if (_referenceImageItemMeta != null && _referenceImageItemMeta.StepItem == this) 
                _referenceImageItemMeta.StepItem = null;

            _referenceImageItemMeta = value;

            if (_referenceImageItemMeta != null)
            {
                _referenceImageItemMeta.StepItem = this;
                _referenceImageItemMeta.IsNeedUpdateState = true;
                // The image is read when this line runs, so the sequence keeps the image of the
                // meta being assigned.
                _referenceImagesEnumerable = Enumerable.Repeat(ReferenceImage, 1);
            }
            else
            {
                _referenceImagesEnumerable = null;
            }
        }
    }
    
    #region Public Methods and Operators

    /// <summary>
    /// Returns false before Start, which leaves the meta's IsNeedUpdateState set so the refresh is
    /// tried again; after Start it redraws icons, text and colors and returns true.
    /// </summary>
    public bool UpdateAll()
    {
        if (!_isStarted)
        {
            return false;
        }
        
        UpdateActionIcons();
        UpdateText();
        UpdateButtonAndTextColor();

        return true;
    }
    
    private void UpdateText()
    {
        // A custom name takes priority; when it is null or empty, the default name is shown
        // instead. For example, a custom name of "" shows DefaultName.
        var        name = ReferenceImage.CustomName;
        
        if (string.IsNullOrEmpty(name))
            name = ReferenceImage.DefaultName;
        
        _titleLabel.text = name;
    }

    private void UpdateActionIcons()
    {
        // Each toggle button is visible while the row is hovered or while its state is on, so a
        // locked image keeps its lock icon without hover; IsChecked mirrors the state.
        _lockButton.gameObject.SetActive(_isHover || ReferenceImage.IsLocked);
        _lockButton.IsChecked = ReferenceImage.IsLocked;

        _hideButton.gameObject.SetActive(_isHover || ReferenceImage.IsHidden);
        _hideButton.IsChecked = ReferenceImage.IsHidden;

        _overlayButton.gameObject.SetActive(_isHover || ReferenceImage.IsOverlay);
        _overlayButton.IsChecked = ReferenceImage.IsOverlay;

        // The trash button has no persistent state, so it shows only on hover.
        _trashButton.gameObject.SetActive(_isHover);
    }
    
    public void UpdateButtonAndTextColor()
    {
        // Selected images use the Pressed look and all others use Normal; hover colors are set
        // separately in OnHoverSelfOrChild.
        if (ReferenceImage.IsSelected)
        {
            _backgroundColor.SetState(SBButtonColor.State.Pressed, false);
            _titleLabelColor.SetState(SBButtonColor.State.Pressed, false);
        }
        else
        {
            _backgroundColor.SetState(SBButtonColor.State.Normal, false);
            _titleLabelColor.SetState(SBButtonColor.State.Normal, false);
        }
    }

    #endregion
    
    #region Event Handlers

    private void OnClick()
    {
        StepList.current.HandleOnClickSelectable(ReferenceImage);
    }

    private void OnDoubleClick()
    {
        // Moves the orbit pivot of the current viewport's camera to the image's position.
        MenuHandler.Current.HandleSetAsOrigin(ViewportsManager.Instance.CurrentViewport.ViewportCameraRig.OrbitControl, ReferenceImage.Position);
    }

    private void OnSelectMenuItem(List<SBMenuItem> itemHistory)
    {
        var topItem = itemHistory[0];
        bool isModified;

        // The last entry in the history is the chosen leaf item; its original text picks the
        // action below.
        var menuText = itemHistory[itemHistory.Count - 1].OriginalText;

        switch (menuText)
        {
            case "Copy":
                break;
            case "Rename":
                // Only the first renameable object in the selection is renamed; the dialog starts
                // with its current custom name, and the new name is recorded as a new undo action
                // on submit.
                var renameable = SelectionManager.Instance.SelectingListSelectables.OfType<IRenameable>().FirstOrDefault();
                if (renameable != null)
                {
                    var textDialog = TextInputWindow.Instantiate("New name", "Rename Object", renameable.CustomName, 0);
                    textDialog.onSubmit += delegate (string text)
                    {
                        _renameableService.SetCustomName(renameable, text, Script.UndoRedo.UndoType.NewAction);
                    };
                }
                break;
            case "Delete":
                // Bricks and reference images in the selection are handled together; if the brick
                // call changed anything, the image change joins that undo step as a SubAction
                // rather than starting a NewAction.
                isModified = _belleMexWrapper.removeBricks(SelectionManager.Instance.SelectingList);
                _referenceImageService.RemoveReferenceImages(SelectionManager.Instance.SelectingListSelectables.OfType<ReferenceImage>(), isModified ? UndoType.SubAction : UndoType.NewAction);
                break;
            case "Hide":
                // Hide and Show follow the same pattern as Delete: if the brick call changed
                // anything, the hiding change joins that undo step as a SubAction.
                isModified = _belleMexWrapper.hideBricks(SelectionManager.Instance.SelectingList);
                _selectableHidingService.SetSelectablesHidden(SelectionManager.Instance.SelectingListSelectables, true, isModified ? UndoType.SubAction : UndoType.NewAction);
                break;
            case "Show":
                isModified = _belleMexWrapper.showBricks(SelectionManager.Instance.SelectingList);
                _selectableHidingService.SetSelectablesHidden(SelectionManager.Instance.SelectingListSelectables, false, isModified ? UndoType.SubAction : UndoType.NewAction);
                break;
            case "Lock":
                var selectablesList = SelectionManager.Instance.SelectingListSelectables;
                // The first selected object's lock state decides the direction for the whole
                // selection. For example, if it is unlocked, every selected object is set to
                // locked. When locking and the ShowLockExplanation preference is on, the dialog is
                // opened with the list instead of locking directly.
                var isLocked = selectablesList[0].IsLocked;
                if (!isLocked && _referenceImagePreferences.ShowLockExplanation.Value)
                    _lockReferenceImageDialogFactory.Create(selectablesList);
                else
                    _selectableHidingService.SetSelectablesLocked(selectablesList, !isLocked);
                break;
            case "Overlay":
                var imageList = SelectionManager.Instance.SelectingListSelectables.OfType<ReferenceImage>();
                // As with Lock, the first image's overlay state decides the new state for all
                // selected images.
                var isOverlay = imageList.First().IsOverlay;
                _referenceImageService.SetReferenceImageOverlay(imageList, !isOverlay);
                break;
        }
    }

    private void OnHandleMetaInfoModified()
    {
        ReferenceImageItemMeta.IsNeedUpdateState = true;
    }

    private void OnToggleLock()
    {
        // Only locking goes through the explanation dialog while the preference is on; unlocking
        // always calls the service directly.
        if (!ReferenceImage.IsLocked && _referenceImagePreferences.ShowLockExplanation.Value)
        {
            _lockReferenceImageDialogFactory.Create(_referenceImagesEnumerable);
        }
        else
        {
            _selectableHidingService.SetSelectablesLocked(_referenceImagesEnumerable, !ReferenceImage.IsLocked);
        }
    }

    private void OnClickDelete()
    {
        // The selection is cleared before this image alone is removed.
        SelectionManager.Instance.clearSelection();
        _referenceImageService.RemoveReferenceImages(_referenceImagesEnumerable);
    }

    private void OnToggleHide()
    {
        _selectableHidingService.SetSelectablesHidden(_referenceImagesEnumerable, !ReferenceImage.IsHidden);
    }

    private void OnToggleOverlay()
    {
        _referenceImageService.SetReferenceImageOverlay(_referenceImagesEnumerable, !ReferenceImage.IsOverlay);
    }

    /// <summary>
    /// Serves both the row and its four buttons. When the pointer moves from the row onto a button,
    /// the row reports a hover-out; the current touch is then checked against the row and every
    /// button, and if it is still on one of them, hover is kept so the icons stay visible. Only
    /// when the pointer is over none of them are the colors reset and the pointed object cleared.
    /// </summary>
    private void OnHoverSelfOrChild(GameObject obj, bool isOver)
    {
        // for [Unity Editor] Hot Reloaded in Unity playing
        if (gameObject == null)
            return;

        if (isOver && ReferenceImageItemMeta != null)
        {
            // Entering the row reports this image as the pointed object, with a zero position.
            SelectionManager.Instance.PointingBrickInfo = new PointingBrickInfo(ReferenceImage, Vector3.zero);
        }
        else if (UICamera.currentTouch == null 
                 || UICamera.currentTouch.current != gameObject
                 && UICamera.currentTouch.current != _lockButton.gameObject 
                 && UICamera.currentTouch.current != _hideButton.gameObject
                 && UICamera.currentTouch.current != _trashButton.gameObject
                 && UICamera.currentTouch.current != _overlayButton.gameObject)
        {
            _backgroundColor.SetState(SBButtonColor.State.Normal, false);
            _titleLabelColor.SetState(SBButtonColor.State.Normal, false);
            SelectionManager.Instance.PointingBrickInfo = new PointingBrickInfo();
        }
        else
        {
            // The pointer left one element but is still over the row or one of its buttons, so the
            // row counts as hovered.
            isOver = true;
        }

        _isHover = isOver;

        if (ReferenceImageItemMeta != null)
        {
            if (isOver)
            {
                _backgroundColor.SetState(SBButtonColor.State.Hover, false);
                _titleLabelColor.SetState(SBButtonColor.State.Hover, false);
            }
            else
            {
                // Without hover, the color falls back to the selection look, which is the same
                // rule as UpdateButtonAndTextColor.
                if (ReferenceImage.IsSelected)
                {
                    _backgroundColor.SetState(SBButtonColor.State.Pressed, false);
                    _titleLabelColor.SetState(SBButtonColor.State.Pressed, false);
                }
                else
                {
                    _backgroundColor.SetState(SBButtonColor.State.Normal, false);
                    _titleLabelColor.SetState(SBButtonColor.State.Normal, false);
                }
            }
        }

        UpdateActionIcons();
    }

    private void OnHover(bool isOver)
    {
        // The row's own hover event goes through the shared handler, with the row itself as the
        // object.
        OnHoverSelfOrChild(gameObject, isOver);
    }
    
    #endregion

    #region Unity Methods
    
    /// <summary>
    /// Button clicks go to the single-image handlers and menu picks go to OnSelectMenuItem. Button
    /// hovers are routed into the same handler as the row, so hovering a button keeps the whole row
    /// hovered.
    /// </summary>
    private void InitEventHandler()
    {
        EventDelegate.Add(_lockButton.onClick, OnToggleLock);
        EventDelegate.Add(_hideButton.onClick, OnToggleHide);
        EventDelegate.Add(_trashButton.onClick, OnClickDelete);
        EventDelegate.Add(_overlayButton.onClick, OnToggleOverlay);

        GetComponent<SBPopupListRoot>().onSelectMenuItemWithHistory += OnSelectMenuItem;
        
        _lockButton.GetComponent<UIEventListener>().onHover    += OnHoverSelfOrChild;
        _hideButton.GetComponent<UIEventListener>().onHover    += OnHoverSelfOrChild;
        _trashButton.GetComponent<UIEventListener>().onHover   += OnHoverSelfOrChild;
        _overlayButton.GetComponent<UIEventListener>().onHover += OnHoverSelfOrChild;
    }

    private void Start()
    {
        // Handlers are registered before _isStarted is set, so UpdateAll runs only once the row is
        // wired up.
        InitEventHandler();

        _isStarted = true;
    }

    private void OnDestroy()
    {
        // Clearing the meta unlinks it from this row, and the meta then unsubscribes from the
        // image's events.
        ReferenceImageItemMeta = null;
        _isStarted = false;
    }
    
    /// <summary>
    /// Zenject calls this to supply the services used by the click and menu handlers.
    /// </summary>
    [Inject]
    public void Init(IReferenceImageService referenceImageService, ISelectableHidingService selectableHidingService, 
        BelleMexWrapper belleMexWrapper, LockReferenceImageDialog.Factory lockReferenceImageDialogFactory,
        IReferenceImagePreferences referenceImagePreferences, IRenameableService renameableService)
    {
        _referenceImageService = referenceImageService;
        _selectableHidingService = selectableHidingService;
        _belleMexWrapper = belleMexWrapper;
        _lockReferenceImageDialogFactory = lockReferenceImageDialogFactory;
        _referenceImagePreferences = referenceImagePreferences;
        _renameableService = renameableService;
    }
    #endregion
}
