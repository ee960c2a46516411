/*
 * Decides which pointer the editor shows and sets it with Unity's Cursor.SetCursor. UpdateState
 * turns a request into CursorState. A request for Normal is resolved from the dragging flag, the
 * tool mode and, for the select tool, the build or other selection mode; any other request is
 * taken as given. Objects registered through SubscribeToUseDedicatedCursor mark the pointer as
 * over the viewport, and with none registered most states collapse to None. Preference, dragging
 * and hover events wired in Start re-run UpdateState and are removed in OnDestroy.
 */
using System.Collections.Generic;
using Script.StudioZenject;
using Studio.UI.Handler;
using UnityEngine;
using Zenject;
using StudioMode = Script.StudioZenject.StudioMode;

/// <summary>
/// Picks the pointer for the active tool, selection mode and drag state. The texture is only
/// applied in Update when the state or the hovered object changes, so changes made during a frame cost one SetCursor
/// call.
/// </summary>
public class MouseCursorManager : MonoBehaviour, ICursorHandler<MouseCursorManager.MouseState>
{
    /// <summary>
    /// Textures set on the component; UpdateCursor passes each to Cursor.SetCursor for its matching
    /// state, and cursorForCameraPan serves both Camera_Pan and DraggingComponent.
    /// </summary>
    public Texture2D cursorByColor;
    public Texture2D cursorByConnected;
    public Texture2D cursorByDefaultCursor;
    public Texture2D cursorByDefaultSelect;
    public Texture2D cursorByType;
    public Texture2D cursorByTypeColor;
    public Texture2D cursorSelectAndRotate;
    
    public Texture2D cursorForCameraPan;
    public Texture2D cursorForCloneTool;
    public Texture2D cursorForDraggingBrick;
    public Texture2D cursorForEyeDropper;
    public Texture2D cursorForFlexibleElementTool;
    public Texture2D cursorForHandDefault;
    public Texture2D cursorForHandGrab;
    public Texture2D cursorForHideTool;
    public Texture2D cursorForLink;
    public Texture2D cursorForMoveTool;
    public Texture2D cursorForHingeTool;
    public Texture2D cursorForPaintBucket;
    public Texture2D cursorForResize_DiagonalLeftTop;
    public Texture2D cursorForResize_DiagonalRightTop;
    public Texture2D cursorForResize_Horizontal;
    public Texture2D cursorForResize_Vertical;
    public Texture2D cursorForRotationBrick;
    public Texture2D cursorForRulerTool;
    public Texture2D cursorForSnapTool;
    public Texture2D cursorForTextEdit;
    public Texture2D cursorForTutorial_NotAllowed;

    /// <summary>
    /// Order matters: UpdateState keeps every state from Resize_Horizontal through TextEdit outside
    /// the viewport by comparing enum values, so inserting a member inside that range changes which
    /// states survive.
    /// </summary>
    public enum MouseState
    {
        None,
        Normal,
        Link,
        SelectByColor,
        SelectByType,
        SelectByTypeColor,
        SelectByConnected,
        SelectAndRotate,
        DraggingBrick,
        RotatingBrick,
        PaintBucket,
        EyeDropper,
        MoveTool,
        HingeTool,
        CloneTool,
        HideTool,
        RulerTool,
        ConnectTool,
        FlexibleElementTool,
        Camera_Pan,
        /// <summary>
        /// Camera_Rotate has no case in UpdateCursor, so switching to it keeps whichever pointer
        /// was shown before.
        /// </summary>
        Camera_Rotate,
        Resize_Horizontal,
        Resize_Vertical,
        Resize_DiagonalLeftTop,
        Resize_DiagonalRightTop,
        Tutorial_NotAllowed,
        DraggingComponent,
        TextEdit,
        Hand_Default,
        Hand_Grab,
    }


    /// <summary>
    /// Setting raises the redraw flag only when the value actually changes, so repeated UpdateState
    /// calls with the same result do no cursor work.
    /// </summary>
    public MouseState CursorState
    {
        get
        {
            return _cursorState;
        }

        private set
        {
            if (_cursorState != value)
            {
                _cursorState = value;
                _isNeedUpdateCursor = true;                
            }
        }
    }

    /// <summary>
    /// True while at least one subscriber is registered; the set holds each subscriber once, so
    /// repeated subscriptions need only one unsubscribe.
    /// </summary>
    private bool IsInViewportArea
    {
        get
        {
            return _dedicatedCursorSubscriberSet.Count > 0;
        }
    }

    private readonly HashSet<object> _dedicatedCursorSubscriberSet = new HashSet<object>();

    /// <summary>
    /// Starts at Normal with the redraw flag clear, so nothing is drawn until UpdateState yields a
    /// different state or a hover event sets the flag.
    /// </summary>
    private MouseState _cursorState = MouseState.Normal;
    private Preferences _preferences;
    private SelectionManager _selectionManager;
    private StudioMode _studioMode;

    private bool _isNeedUpdateCursor = false;

    /// <summary>
    /// Zenject injection entry; it also publishes this instance through Current.
    /// </summary>
    [Inject]
    public void Init(
        Preferences preferences,
        SelectionManager selectionManager,
        StudioMode studioMode)
    {
        _preferences = preferences;
        _selectionManager = selectionManager;
        _studioMode = studioMode;
        Current = this;
    }

    /// <summary>
    /// Adds or removes the caller from the viewport set, then recomputes the state, since entering
    /// or leaving the viewport can turn None into a tool state or back.
    /// </summary>
    public void SubscribeToUseDedicatedCursor(bool isSubscription, object subscriber)
    {
        if (isSubscription)
            _dedicatedCursorSubscriberSet.Add(subscriber);
        else
            _dedicatedCursorSubscriberSet.Remove(subscriber);
        UpdateState(MouseState.Normal);
    }

    /// <summary>
    /// Re-derives the state from context rather than forcing the Normal pointer.
    /// </summary>
    public void ResetState() => UpdateState(MouseState.Normal);

    /// <summary>
    /// Normal means derive the state from context, while any other value is used verbatim. Either
    /// way, the viewport rule at the end runs last.
    /// </summary>
    public void UpdateState(MouseState state = MouseState.Normal)
    {
        if (state == MouseState.Normal)
        {
            // Dragging a brick overrides whichever tool is active.
            if(_selectionManager.IsOnDraggingBrick)
            {
                CursorState = MouseState.DraggingBrick;
            }
            else
            {
            // Tool modes not listed here leave CursorState as it was.
            switch (_preferences.BelleMexConfig.ToolMode)
            {
                case ToolModeT.Hinge:
                    {
                        CursorState = MouseState.HingeTool;
                    }
                    break;
                case ToolModeT.Move:
                    {
                        CursorState = MouseState.MoveTool;
                    }
                    break;
                case ToolModeT.Clone:
                    {
                        CursorState = MouseState.CloneTool;
                    }
                    break;
                case ToolModeT.Hide:
                    {
                        CursorState = MouseState.HideTool;
                    }
                    break;
                case ToolModeT.ConnectTool:
                    {
                        CursorState = MouseState.ConnectTool;
                    }
                    break;
                case ToolModeT.FlexibleElementTool:
                    {
                        CursorState = MouseState.FlexibleElementTool;
                    }
                    break;
                case ToolModeT.EyeDropper:
                    {
                        CursorState = MouseState.EyeDropper;
                    }
                    break;
                case ToolModeT.PaintBucket:
                    {
                        CursorState = MouseState.PaintBucket;
                    }
                    break;
                case ToolModeT.Ruler:
                    {
                        CursorState = MouseState.RulerTool;
                    }
                    break;
                case ToolModeT.Hand:
                    {
                        // The hand tool shows a grabbing hand only while the UI camera reports a
                        // drag.
                        CursorState = UICamera.isDragging ? MouseState.Hand_Grab : MouseState.Hand_Default;
                    }
                    break;
                    case ToolModeT.Select:
                {
                    // Build mode reads SelectionMode; every other mode reads Ins_SelectionMode.
                    var selectionMode = _studioMode == StudioMode.Build ? _preferences.BelleMexConfig.SelectionMode : _preferences.BelleMexConfig.Ins_SelectionMode;
                    switch (selectionMode) {
							case SelectionModeType.Default:
                            CursorState= MouseState.Normal;
                            break;
						case SelectionModeType.Color:
							CursorState = MouseState.SelectByColor;
							break;
						case SelectionModeType.ColorNType:
							CursorState = MouseState.SelectByTypeColor;
							break;
						case SelectionModeType.Connected:
							CursorState = MouseState.SelectByConnected;
							break;
						case SelectionModeType.Type:
							CursorState = MouseState.SelectByType;
							break;
						case SelectionModeType.Rotate:
							CursorState = MouseState.SelectAndRotate;
							break;
						default:
                            break;
                    }
                    break;
                }
                    
                default:
                    break;
            }
            }
        }
        else
        {
            CursorState = state;
        }

        // Outside the viewport only Link and the states from Resize_Horizontal through TextEdit
        // survive, which also covers Tutorial_NotAllowed and DraggingComponent. For example,
        // MoveTool with no subscribers becomes None, while Resize_Vertical stays.
        if (!IsInViewportArea && CursorState != MouseState.Link 
            && (CursorState < MouseState.Resize_Horizontal || CursorState > MouseState.TextEdit))
        {
            CursorState = MouseState.None;
        }
    }

    /// <summary>
    /// Sets the pointer for CursorState with a per-texture hotspot in pixels from the top-left.
    /// Hovering a UI label flagged as a link overrides every state with the link pointer.
    /// </summary>
    void UpdateCursor()
    {
        if (UICamera.hoveredObject != null && 
            UICamera.hoveredObject.GetComponent<UILabel>() != null && 
            UICamera.hoveredObject.GetComponent<UILabel>().mIsALink)
        {
            Cursor.SetCursor(cursorForLink, new Vector2(11, 6), CursorMode.Auto);
            return;
        }
        
        switch (CursorState)
        {
            // None shows the plain default pointer rather than hiding it.
            case MouseState.None:
                {
                    Cursor.SetCursor(cursorByDefaultCursor, new Vector2(4, 1), CursorMode.Auto);
                }
                break;
            case MouseState.Link:
                {
                    Cursor.SetCursor(cursorForLink, new Vector2(11, 6), CursorMode.Auto);
                }
                break;
            case MouseState.Normal:
                {
                    Cursor.SetCursor(cursorByDefaultSelect, new Vector2(4, 1), CursorMode.Auto);
                }
                break;
            case MouseState.SelectByColor:
                {
                    Cursor.SetCursor(cursorByColor, new Vector2(4, 1), CursorMode.Auto);
                }
                break;
            case MouseState.SelectByTypeColor:
                {
                    Cursor.SetCursor(cursorByTypeColor, new Vector2(4, 1), CursorMode.Auto);
                }
                break;
            case MouseState.SelectByConnected:
                {
                    Cursor.SetCursor(cursorByConnected, new Vector2(4, 1), CursorMode.Auto);
                }
                break;
            case MouseState.SelectByType:
                {
                    Cursor.SetCursor(cursorByType, new Vector2(4, 1), CursorMode.Auto);
                }
                break;
            case MouseState.SelectAndRotate:
                {
                    Cursor.SetCursor(cursorSelectAndRotate, new Vector2(4, 1), CursorMode.Auto);
                }
                break;
            case MouseState.TextEdit:
                {
                    Cursor.SetCursor(cursorForTextEdit, new Vector2(15, 15), CursorMode.Auto);
                }
                break;
            case MouseState.RotatingBrick:
                {
                    Cursor.SetCursor(cursorForRotationBrick, new Vector2(4, 1), CursorMode.Auto);
                }
                break;
            case MouseState.DraggingBrick:
                {
                    Cursor.SetCursor(cursorForDraggingBrick, new Vector2(8, 8), CursorMode.Auto);
                }
                break;
            case MouseState.PaintBucket:
                {
                    Cursor.SetCursor(cursorForPaintBucket, new Vector2(8, 8), CursorMode.Auto);
                }
                break;
            case MouseState.EyeDropper:
                {
                    Cursor.SetCursor(cursorForEyeDropper, new Vector2(7, 23), CursorMode.Auto);
                }
                break;
            case MouseState.MoveTool:
                {
                    Cursor.SetCursor(cursorForMoveTool, new Vector2(4, 1), CursorMode.Auto);
                }
                break;
            case MouseState.HingeTool:
                {
                    Cursor.SetCursor(cursorForHingeTool, new Vector2(4, 1), CursorMode.Auto);
                }
                break;
            case MouseState.CloneTool:
                {
                    Cursor.SetCursor(cursorForCloneTool, new Vector2(4, 1), CursorMode.Auto);
                }
                break;
            case MouseState.HideTool:
                {
                    Cursor.SetCursor(cursorForHideTool, new Vector2(4, 1), CursorMode.Auto);
                }
                break;
            case MouseState.RulerTool:
                {
                    Cursor.SetCursor(cursorForRulerTool, new Vector2(4, 1), CursorMode.Auto);
                }
                break;
            case MouseState.ConnectTool:
                {
                    Cursor.SetCursor(cursorForSnapTool, new Vector2(4, 1), CursorMode.Auto);
                }
                break;
            case MouseState.FlexibleElementTool:
                {
                    Cursor.SetCursor(cursorForFlexibleElementTool, new Vector2(4, 1), CursorMode.Auto);
                }
                break;
            case MouseState.Camera_Pan:
            case MouseState.DraggingComponent:
                {
                    Cursor.SetCursor(cursorForCameraPan, new Vector2(15, 15), CursorMode.Auto);
                }
                break;
            case MouseState.Resize_Horizontal:
                {
                    Cursor.SetCursor(cursorForResize_Horizontal, new Vector2(15, 15), CursorMode.Auto);
                }
                break;
            case MouseState.Resize_Vertical:
                {
                    Cursor.SetCursor(cursorForResize_Vertical, new Vector2(15, 15), CursorMode.Auto);
                }
                break;
            case MouseState.Resize_DiagonalLeftTop:
                {
                    Cursor.SetCursor(cursorForResize_DiagonalLeftTop, new Vector2(15, 15), CursorMode.Auto);
                }
                break;
            case MouseState.Resize_DiagonalRightTop:
                {
                    Cursor.SetCursor(cursorForResize_DiagonalRightTop, new Vector2(15, 15), CursorMode.Auto);
                }
                break;
            case MouseState.Tutorial_NotAllowed:
                {
                    Cursor.SetCursor(cursorForTutorial_NotAllowed, new Vector2(4, 1), CursorMode.Auto);
                }
                break;
            case MouseState.Hand_Default:
                {
                    Cursor.SetCursor(cursorForHandDefault, new Vector2(14, 10), CursorMode.Auto);
                }
                break;
            case MouseState.Hand_Grab:
                {
                    Cursor.SetCursor(cursorForHandGrab, new Vector2(14, 10), CursorMode.Auto);
                }
                break;
            // States without a case, such as Camera_Rotate, leave the current pointer unchanged.
            default:
                break;
        }
    }

    void HandleSelectionModeOrToolModeChanged()
    {
        UpdateState(MouseState.Normal);
    }

    void HandleDraggingStateChanged()
    {
        UpdateState(MouseState.Normal);
    }
    
    /// <summary>
    /// Forces a redraw even when the state stays the same, because the link-label override in
    /// UpdateCursor depends on the hovered object rather than on CursorState.
    /// </summary>
    private void HandleOnOver(GameObject obj, bool isOver)
    {
        _isNeedUpdateCursor = true;
        
        UpdateState(MouseState.Normal);
    }

    /// <summary>
    /// Side handles pick the axis with the larger offset, and a tie gives vertical, e.g. (3,-2)
    /// gives horizontal. Corner handles use the sign of x·y: zero or negative, e.g. (1,-1), gives
    /// DiagonalLeftTop, and positive, e.g. (-2,-3), gives DiagonalRightTop.
    /// </summary>
    public static MouseState GetResizeMouseState(Vector2 offset, bool isSideHandle)
    {
        if (isSideHandle)
        {
            if (Mathf.Abs(offset.x) > Mathf.Abs(offset.y))
                return MouseState.Resize_Horizontal;

            return MouseState.Resize_Vertical;
        }

        if ((offset.x * offset.y) <= 0)
            return MouseState.Resize_DiagonalLeftTop;

        return MouseState.Resize_DiagonalRightTop;
    }

    /// <summary>
    /// Each of the five handlers added here re-runs UpdateState(Normal); OnDestroy removes the same
    /// five.
    /// </summary>
    private void initEventHandler()
    {
        EventDelegate.Add(_selectionManager.onChangeDraggingState, HandleDraggingStateChanged);
        _preferences.BelleMexConfig.onChangedSelectionMode += HandleSelectionModeOrToolModeChanged;
        _preferences.BelleMexConfig.onChangedInsSelectionMode += HandleSelectionModeOrToolModeChanged;
        _preferences.BelleMexConfig.onChangedToolMode += HandleSelectionModeOrToolModeChanged;
        UICamera.onHover += HandleOnOver;
    }

    /// <summary>
    /// Undoes initEventHandler so the static UICamera.onHover and the preference events stop
    /// calling into a destroyed component.
    /// </summary>
    private void OnDestroy()
    {
        EventDelegate.Remove(_selectionManager.onChangeDraggingState, HandleDraggingStateChanged);
        _preferences.BelleMexConfig.onChangedSelectionMode -= HandleSelectionModeOrToolModeChanged;
        _preferences.BelleMexConfig.onChangedInsSelectionMode -= HandleSelectionModeOrToolModeChanged;
        _preferences.BelleMexConfig.onChangedToolMode -= HandleSelectionModeOrToolModeChanged;
        UICamera.onHover -= HandleOnOver;
    }
    
    /// <summary>
    /// Registers handlers and computes the first state; injection must have set _preferences and
    /// _selectionManager before this runs.
    /// </summary>
    void Start()
    {
        Current = this;
        initEventHandler();
        UpdateState(MouseState.Normal);
    }

    /// <summary>
    /// ICursorHandler entry point; passes the request straight to UpdateState.
    /// </summary>
    public void UpdateDesiredCursor(MouseState state) => UpdateState(state);

    /// <summary>
    /// Applies at most one cursor change per frame, however many state changes happened since the
    /// last one.
    /// </summary>
    void Update()
    {
        if (_isNeedUpdateCursor)
        {
            UpdateCursor();
            _isNeedUpdateCursor = false;
        }
    }

    /// <summary>
    /// Second injection entry, which sets only the selection manager.
    /// </summary>
    [Inject]
    public void Init(SelectionManager selectionManager)
    {
        this._selectionManager = selectionManager;
    }

    // Use for providing interface
    public static MouseCursorManager Current;
    
}
